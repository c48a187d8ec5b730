/*
 * Flow-graph action node that plays a one-shot sound event either at the player camera or at a
 * given position. When positionIsPlayer is true, any position passed in is ignored.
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

public class PPRHD_Node_PlaySound : CallableActionNode<string, Vector3, bool>
{
    public override void Invoke(
        string 
            FmodEventName = "event:/SFX/PROTOTYPE/Level/HordeSound",
        Vector3 position = default, bool positionIsPlayer = false)
    {
        if (positionIsPlayer)
        {
            // This uses the camera's position, not the position of the player body.
            GameSounds.Instance.PlayOneShot(FmodEventName,Singleton<PPRHD_player_locomotion_rb>.Instance.PlayerCamera.transform.position);
        }
        else
        {
            if (position != Vector3.zero)
            {
                GameSounds.Instance.PlayOneShot(FmodEventName, position);
            }
            else
            {
                GameSounds.Instance.PlayOneShot(FmodEventName, new Vector3());
            }
        }
    }
}
