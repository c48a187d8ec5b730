/*
 * Flow node that, when RegisterEvents is entered, looks up the flashlight ability in the player
 * ability manager singleton. It forwards that ability's start and end events to the FlashLightOn
 * and FlashLightOff outputs.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.DialogueTrees;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_Ability_Flashlight : FlowControlNode
    {
        public FlowInput RegisterEvents;
        public FlowOutput FlashLightOn;
        public FlowOutput FlashLightOff;
        protected override void RegisterPorts()
        {
            FlashLightOn = AddFlowOutput("FlashLightOn", "FlashLightOn");
            FlashLightOff = AddFlowOutput("FlashLightOff", "FlashLightOff");

            RegisterEvents = AddFlowInput("RegisterEvents", flow =>
            {
                var ability = DALDELOR.Scripts.ToolsEngine.Singleton<PPRHD_player_ability_manager>.Instance.Get(AbilityType.Flashlight);
                // If no flashlight ability is found, the null-conditional and the early return
                // leave nothing subscribed. Both listeners call their outputs on the flow captured
                // at registration time.
                ability?.OnAbilityStarted.AddListener(() => { flow.Call(FlashLightOn); }, false);
                if (ability == null) return;
                ability.OnAbilityEnded.AddListener(() => { flow.Call(FlashLightOff); }, false);
            });
        }
    }
}
