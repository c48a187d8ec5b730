/*
 * Pure graph node with no inputs that returns the shared PPRHD_Game instance from the Singleton
 * helper.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;
using DALDELOR.Scripts.ToolsEngine;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_GetGameRef : PureFunctionNode<PPRHD_Game>
    {
        public override PPRHD_Game Invoke()
        {
            return Singleton<PPRHD_Game>.Instance;
        }
    }
}
