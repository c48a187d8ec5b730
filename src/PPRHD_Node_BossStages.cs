/*
 * Flow node that, on Register Stages, finds a PPRHD_BossStages object in the scene and listens to
 * its stage-start event. It fires OnStageStarted with a new Flow whenever the started stage equals
 * StageNumber. A StageNumber of -1, the default, never fires.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using UnityEngine;

public class PPRHD_Node_BossStages : FlowControlNode
{
    FlowCanvas.ValueInput<int> StageNumber;

    FlowCanvas.FlowOutput OnStageStarted;
    protected override void RegisterPorts()
    {
        AddFlowInput("Register Stages", (flow) =>
        {
            Object.FindAnyObjectByType<PPRHD_BossStages>().OnBossStageStarted.AddListener((i) => BossStagesChanges(i));
        });

        StageNumber = AddValueInput<int>("StageNumber", "StageNumber").SetDefaultAndSerializedValue(-1);
        OnStageStarted = AddFlowOutput("OnStageStarted", "OnStageStarted");
    }

    public void BossStagesChanges(int i)
    {
        if (i == StageNumber.value)
        {
            if (StageNumber.value != -1)
            {
                OnStageStarted.Call(new Flow());
            }
        }
    }
}
