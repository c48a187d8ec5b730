/*
 * Callable graph node that plays the named FMOD event once through GameSounds.PlayOneShot.
 */
using UnityEngine;
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;


    public class PPHD_Node_ScreenShake : CallableActionNode<string>
    {
        public override void Invoke(string FmodEventName)
        {
            GameSounds.Instance.PlayOneShot(FmodEventName);
            return;
        }
    }
