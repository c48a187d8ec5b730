/*
 * Flow-graph function node that deactivates the GameObject of each active AIAgent found, then
 * returns null.
 */
using FlowCanvas.Nodes;
using AI.Agents;
using UnityEngine;

public class MELDEVO_Node_DisableAllAis : CallableFunctionNode<string>
{
    public override string Invoke()
    {
        foreach (AIAgent p in Object.FindObjectsOfType<AIAgent>())
        {
            p.gameObject.SetActive(false);
        }
        
        return null;
    }
}
