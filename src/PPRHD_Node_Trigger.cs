using ParadoxNotion.Design;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Services;
using NodeCanvas.Framework;
using DALDELOR.Scripts.WeltebexSpline;

public class PPRHD_Node_Trigger : FlowControlNode
{
    public ValueInput<PPRHD_Trigger> PPRHD_Trigger;
    private FlowOutput OnTriggerEnter;

    protected override void RegisterPorts()
    {
        OnTriggerEnter = AddFlowOutput("OnTriggerEnter");
        PPRHD_Trigger = AddValueInput<PPRHD_Trigger>("PPRHD_Trigger");
        
        AddFlowInput("Register Trigger", flow =>
        {
            // Each call adds another listener, so registering twice fires OnTriggerEnter twice per
            // enter. Every later enter reuses the flow captured here.
            PPRHD_Trigger.value.OnEnterRelay.AddListener(() => { OnTriggerEnterFunc(flow); });
        });
    }

    void OnTriggerEnterFunc(Flow flow)
    {
        OnTriggerEnter.Call(flow);
    }
}
