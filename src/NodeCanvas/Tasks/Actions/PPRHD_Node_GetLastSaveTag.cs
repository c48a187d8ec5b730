/*
 * Pure graph node that returns GameGlobal's LastLoadedSaveTag, read again on every evaluation.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;
using Core;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_GetLastSaveTag : PureFunctionNode<string>
    {
        public override string Invoke()
        {
            return GameGlobal.Instance.LastLoadedSaveTag;
        }
    }
}
