/*
 * Callable graph node that writes its text input to the Unity console with Debug.Log.
 */
using FlowCanvas.Nodes;
using UnityEngine;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_DebugLog : CallableActionNode<string>
  {
        public override void Invoke(string Text)
        {
            Debug.Log(Text);
            return;
        }

    }
}
