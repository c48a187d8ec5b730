/*
 * Flow-graph node that drives the UI's psycho mode. It passes the start and stop sprite lists and
 * the Time input on to PPRHD_UI. Every entry fires Done at once. Every entry except StartPsycho
 * also adds a one-shot listener on OnPsycoModeEndedRelay, so TDone fires once when the UI next
 * reports that psycho mode has ended. StartPsycho passes -1 as its time, while the other starts
 * pass Time. SingleSwitchFast and TimedPsycho pass true as the fourth argument. TimedPsycho reuses
 * the start sprites when no stop sprites were set.
 */
using System.Collections.Generic;
using ParadoxNotion.Design;
using UnityEngine;

using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Services;
using NodeCanvas.Framework;
using UnityEngine.Video;

using DALDELOR.Scripts.ToolsEngine;
using UnityEngine.AI;
using NodeCanvas.Framework.Internal;
using UnityEngine.UI;
using UnityEngine.Windows;

public class PPRHD_Node_PsychoMode : FlowControlNode
{
    public FlowInput StartPsycho;
    public FlowInput StopPsycho;
    public FlowInput TimedPsycho;
    public FlowInput SingleSwitch;
    public FlowInput SingleSwitchFast;
    public ValueInput<float> Time;
    public FlowOutput Done;

    protected override void RegisterPorts()
    {
        var startSprites = AddValueInput<List<Sprite>>("StartOrSingleUseSprites");
        var stopSprites = AddValueInput<List<Sprite>>("StopSprites");
        Done = AddFlowOutput("Done");
        FlowOutput TDone = AddFlowOutput("TDone");

        StartPsycho = AddFlowInput("StartPsycho", (flow => 
        {
            Singleton<PPRHD_UI>.Instance.StartPsychoMode(-1f, startSprites.value, null, false, false);

            flow.Call(Done);
        }));
        
        StopPsycho = AddFlowInput("StopPsycho", (flow => 
        {
            Singleton<PPRHD_UI>.Instance.StopPsychoMode(stopSprites.value);
            // AddOnce means each call adds one listener that is removed after it fires. Calling
            // several entries before the end event therefore fires TDone once per call.
            Singleton<PPRHD_UI>.Instance.OnPsycoModeEndedRelay.AddOnce(() => flow.Call(TDone));

            flow.Call(Done);
        }));

        SingleSwitch = AddFlowInput("SingleSwitch", flow =>
        {
            Singleton<PPRHD_UI>.Instance.StartPsychoMode(Time.value, startSprites.value, stopSprites.value);
            Singleton<PPRHD_UI>.Instance.OnPsycoModeEndedRelay.AddOnce(() => flow.Call(TDone));
            
            flow.Call(Done);
        });
        
        SingleSwitchFast = AddFlowInput("SingleSwitchFast", flow =>
        {
            Singleton<PPRHD_UI>.Instance.StartPsychoMode(Time.value, startSprites.value, stopSprites.value, true);
            Singleton<PPRHD_UI>.Instance.OnPsycoModeEndedRelay.AddOnce(() => flow.Call(TDone));
            
            flow.Call(Done);
        });
        
        TimedPsycho = AddFlowInput("TimedPsycho", flow =>
        {
            // isDefaultValue is true when the StopSprites port was left at its default. In that
            // case the same sprites are used for both start and stop.
            var stopSprite = stopSprites.isDefaultValue ? startSprites.value : stopSprites.value; 
            Singleton<PPRHD_UI>.Instance.StartPsychoMode(Time.value, startSprites.value, stopSprite, true, false);
            Singleton<PPRHD_UI>.Instance.OnPsycoModeEndedRelay.AddOnce(() => flow.Call(TDone));
            
            flow.Call(Done);
        });

        // Time is registered after the handlers above, but those handlers read the Time field when
        // they run rather than at registration, so the order is harmless.
        Time = AddValueInput<float>("Time").SetDefaultAndSerializedValue(1);
    }
}
