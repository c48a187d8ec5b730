/*
 * Callable graph node that opens the shared LoadingScreen instance when it is invoked.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;
using UI;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_LoadingScreen : CallableActionNode<string>
    {
       

        public override void Invoke(string Text)
        {
            LoadingScreen.Instance.Open();
        }

    }
}
