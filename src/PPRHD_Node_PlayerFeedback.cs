/*
 * Flow-graph node with two entry points. One shows a story message: Out fires at once, and Done
 * fires after the display time has passed. The other plays the secret-found sound and fires both
 * outputs straight away.
 */
using ParadoxNotion.Design;
using UnityEngine;

using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Services;
using NodeCanvas.Framework;
using UnityEngine.Video;

using DALDELOR.Scripts.ToolsEngine;
using UnityEngine.AI;
using UnityEngine.Serialization;

public class PPRHD_Node_PlayerFeedback : FlowControlNode
{
    protected override void RegisterPorts()
    {
        // Out has an empty name. It fires as soon as the message starts, while Done waits.
        var Out = AddFlowOutput("");
        var Done = AddFlowOutput("Done");

        ValueInput<string> storyText = AddValueInput<string>("MessageText");
        ValueInput<bool> shakeText = AddValueInput<bool>("MessageShake");
        ValueInput<float> timeToShowText = AddValueInput<float>("time2ShowText").SetDefaultAndSerializedValue(4.5f);

        AddFlowInput("PrintMessageText", flow =>
        {
            {
                Singleton<PPRHD_player_feedback>.Instance.DrawMessageStory(storyText.value, shakeText.value, timeToShowText.value);
                Out.Call(flow);
                // The delay reads time2ShowText again, so Done fires after the same 4.5 s default
                // the message was shown with. The PPRHD_UI singleton is given to UnityTimer as the
                // timer's owner.
                UnityTimer.Timer.Register(timeToShowText.value, () => Done.Call(flow), null, false, false,
                    Singleton<PPRHD_UI>.Instance);
            }
            
        });
        
        AddFlowInput("SecretRevealed", flow =>
        {
            // There is no wait on this path, so Done follows Out immediately.
            PPRHD_Music.Instance.PlaySound("event:/SFX/UI/SecretAppearSomewhere");
            Out.Call(flow);
            Done.Call(flow);
        });
    }
}
