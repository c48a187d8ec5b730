/*
 * Flow-graph action node that passes its tag string to GameGlobal's AutoSave.
 */
using ParadoxNotion.Design;
using UnityEngine;

using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Services;
using NodeCanvas.Framework;
using UnityEngine.Video;

using DALDELOR.Scripts.ToolsEngine;
using Core;

public class PPRHD_Node_Save : CallableActionNode<string>
{
    public override void Invoke(string saveTag)
    {
        GameGlobal.Instance.AutoSave(saveTag);
    }
}
