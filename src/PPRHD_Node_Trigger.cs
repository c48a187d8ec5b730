/*
 * Flow-graph node that, once registered, fires OnTriggerEnter every time the connected trigger's
 * OnEnterRelay fires.
 */
using ParadoxNotion.Design;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Services;
using NodeCanvas.Framework;

public class PPRHD_Node_Trigger : FlowControlNode
{
    public ValueInput<MELDEVO_Trigger> MELDEVO_Trigger;
    private FlowOutput OnTriggerEnter;

    protected override void RegisterPorts()
    {
        OnTriggerEnter = AddFlowOutput("OnTriggerEnter");
        MELDEVO_Trigger = AddValueInput<MELDEVO_Trigger>("PPRHD_Trigger");
        
        AddFlowInput("Register Trigger", flow =>
        {
            // Each call to Register Trigger adds another listener. Registering twice makes every
            // enter fire the output twice.
            MELDEVO_Trigger.value.OnEnterRelay.AddListener(() => { OnTriggerEnterFunc(flow); });
        });
    }

    void OnTriggerEnterFunc(Flow flow)
    {
        OnTriggerEnter.Call(flow);
    }
}
