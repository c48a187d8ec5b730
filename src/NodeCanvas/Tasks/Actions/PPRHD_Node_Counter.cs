/*
 * Flow node that counts entries into In, firing CountedOnce on every entry and CountedFull when
 * the count equals CountTo. It can show optional progress messages with how many entries remain.
 * On completion it plays a sound for the secret_revealed key, or otherwise shows the custom or
 * default completion message. MinusCount decrements without going below zero, Reset sets the count
 * back to zero, and CountNumber exposes the current value.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using DALDELOR.Scripts.ToolsEngine;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_Counter : FlowControlNode
    {
        public FlowCanvas.ValueInput<int> CountTo;

        FlowCanvas.FlowOutput CountedFull;
        FlowCanvas.FlowOutput CountedOnce;
        FlowCanvas.ValueInput<bool> ShowMessage;
        FlowCanvas.ValueInput<string> CustomMessage;

        /// <summary>
        /// Lives on the node instance, so it persists across entries until Reset or MinusCount
        /// changes it.
        /// </summary>
        int count = 0;
        protected override void RegisterPorts()
        {
            AddFlowInput("In", Count);
            AddFlowInput("MinusCount", MinusCount);
            AddFlowInput("Reset", Reset);

            CountTo = AddValueInput<int>("CountTo", "CountTo");
            ShowMessage = AddValueInput<bool>("ShowMessage", "ShowMessage");
            CustomMessage = AddValueInput<string>("CustomMessage", "CustomMessage");

            CountedFull = AddFlowOutput("CountedFull", "CountedFull");
            CountedOnce = AddFlowOutput("CountedOnce", "CountedOnce");
            AddValueOutput("CountNumber", () => count);
        }
    
        void Reset(Flow f)
        {
            count = 0;
        }

        void Count(Flow f)
        {
            count++;
            CountedOnce.Call(f);

            
            // Progress example: with CountTo 5, the second entry shows 3 followed by the localized
            // more_to_go text. No progress message is shown on the completing entry.
            if (ShowMessage.value&&count!=CountTo.value)
            {
                Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay((CountTo.value - count).ToString() + " " + Localization.LocalizationService.Localized("more_to_go"), false, true);
            }

            // The test is exact equality, so CountedFull fires again only after MinusCount or
            // Reset brings the count back below CountTo.
            if (count == CountTo.value)
            {
                if(CustomMessage.value == "secret_revealed")
                {
                    PPRHD_Music.Instance.PlaySound("event:/SFX/UI/SecretAppearSomewhere", default(Vector3));
                }
                else
                {
                    // An empty custom message falls back to the sequence_complete key.
                    if (CustomMessage.value == "")
                    {
                        Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay("sequence_complete", false, true);
                    }
                    else
                    {
                        Singleton<PPRHD_player_feedback>.Instance.DrawMessageGameplay(CustomMessage.value, false, true);
                    }
                }
                
                CountedFull.Call(f);
            }
        }

        void MinusCount(Flow f)
        {
            count--;
            if (count < 0)
                count = 0;
        }
    }
}
