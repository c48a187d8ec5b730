/*
 * Flow node with three entry points that set off an explosion group in order, in random order, or
 * all at once. Each entry fires the unnamed output immediately, registers a one-shot AllDone
 * callback that fires Done, and then starts the explosions.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.DialogueTrees;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_ExplosionGroup : FlowControlNode
    {
        protected override void RegisterPorts()
        {
            var Group = AddValueInput<PPRHD_explosionGroup>("ExplosionGroup");
            var Done = AddFlowOutput("Done");
            var DoneNoWait = AddFlowOutput(" ");
            var InOrder = AddFlowInput("InOrder", flow =>
            {
                DoneNoWait.Call(flow);
                // The callback is registered before the explosions start, so a group that finishes
                // during the call still reaches Done. If AllDone is null, Done is not fired.
                Group.value.AllDone?.AddOnce(() => { Done.Call(flow); });
                Group.value.ExplodeAllOneByOneInOrder();
            });

            var InRandom = AddFlowInput("InRandom", flow =>
            {
                DoneNoWait.Call(flow);
                Group.value.AllDone?.AddOnce(() => { Done.Call(flow); });
                Group.value.ExplodeAllOneByOneInRandom();
            });

            var AllAtOnce = AddFlowInput("AllAtOnce", flow =>
            { 
                DoneNoWait.Call(flow);
                Group.value.AllDone?.AddOnce(() => { Done.Call(flow); });
                Group.value.ExplodeAllAtOnce(); 
            });
        }
    }
}
