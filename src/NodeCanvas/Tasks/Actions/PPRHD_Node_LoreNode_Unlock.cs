/*
 * Callable graph node that calls GameGlobal's AutoSave with the save tag passed in.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;
using Core;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_LoreNode_Unlock : CallableActionNode<string>
    {
        public override void Invoke(string saveTag)
        {
            GameGlobal.Instance.AutoSave(saveTag);
        }
    }
}
