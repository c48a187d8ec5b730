/*
 * Flow node that fires its unnamed output as soon as In is entered. It then starts a UnityTimer
 * for Time seconds (default 2.2) and fires Done when the timer completes. Cancel stops the stored
 * timer and fires Canceled.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityTimer;

namespace NodeCanvas.Tasks.Actions
{
    [Color("42f548")]
    public class PPRHD_Delay : FlowControlNode
    {
        private Timer _timer;

        protected override void RegisterPorts()
        {
            var time = AddValueInput<float>("Time").SetDefaultAndSerializedValue(2.200f);

            var Out = AddFlowOutput(" ");

            var Done = AddFlowOutput("Done");
            var Canceled = AddFlowOutput("Canceled");

            var In = AddFlowInput("In", (f) =>
            {
                Out.Call(f);

                // Each entry overwrites _timer, so Cancel reaches only the timer started by the
                // latest entry.
                _timer = Timer.Register(
                  duration: time.value,
                  onComplete: () => Done.Call(f)
                );
            });

            var Cancel = AddFlowInput("Cancel", (f) =>
            {
                _timer?.Cancel();
                Canceled.Call(f);
            });
        }
    }
}
