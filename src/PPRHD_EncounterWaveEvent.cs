/*
 * Event node that turns an encounter's wave start and completion events into OnWaveStarted and
 * OnWaveEnded outputs for one chosen wave, matched by number or by tag. It subscribes four
 * listeners when the graph starts and keeps the delegates and the encounter in fields. When the
 * graph stops it removes exactly those delegates. A WaveNumber of -1 or an empty WaveTag turns
 * that kind of match off.
 */
using System.Collections.Generic;
using FlowCanvas;
using FlowCanvas.Nodes;
using UnityEngine.Events;
using Zenject;

public class PPRHD_EncounterWaveEvent : EventNode
{
    FlowCanvas.ValueInput<EncounterManager.Encounter> Encounter;
    FlowCanvas.ValueInput<int> WaveNumber;
    FlowCanvas.ValueInput<string> WaveTag;

    FlowCanvas.FlowOutput OnWaveStarted;
    FlowCanvas.FlowOutput OnWaveEnded;

    FlowCanvas.ValueOutput<List<PPRHD_AI_Health>> AiHealths;

    /// <summary>
    /// Remembers which encounter was subscribed, so OnGraphStoped unsubscribes from that encounter
    /// even if the Encounter input has changed since.
    /// </summary>
    EncounterManager.Encounter subscribedEncounter;
    /// <summary>
    /// The stored delegates are what RemoveListener needs, because a newly written lambda would not
    /// match the registered one.
    /// </summary>
    UnityAction<int> waveCompletedListener;
    UnityAction<string> waveCompletedByTagListener;
    UnityAction<int> waveStartedListener;
    UnityAction<string> waveStartedByTagListener;

    protected override void RegisterPorts()
    {
        Encounter = AddValueInput<EncounterManager.Encounter>("Encounter", "Encounter");
        WaveNumber = AddValueInput<int>("WaveNumber", "WaveNumber").SetDefaultAndSerializedValue(-1);
        WaveTag = AddValueInput<string>("WaveTag", "WaveTag");

        OnWaveStarted = AddFlowOutput("OnWaveStarted", "OnWaveStarted");
        OnWaveEnded = AddFlowOutput("OnWaveEnded", "OnWaveEnded");

        AiHealths = AddValueOutput<List<PPRHD_AI_Health>>("SpawnedEnemiesHealth", "SpawnedEnemiesHealth", () =>
                {
                    // Returns null while no encounter is assigned; otherwise it returns the
                    // encounter's list for its current wave, read at evaluation time.
                    if (Encounter.value)
                    {
                        return Encounter.value.CurrentWaveSpawnedEnemiesHealths;
                    }
                    return null;
                });
    }

    public override void OnGraphStarted()
    {
        base.OnGraphStarted();

        // Subscription uses the input's value at graph start, so assigning a different Encounter
        // later has no effect until the graph restarts.
        if (Encounter.value != null)
        {
            subscribedEncounter = Encounter.value;
            Encounter.value.OnWaveCompleted.AddListener(waveCompletedListener = (int waveNumber) =>
            {
                // WaveNumber is read when the event arrives, so changing it mid-run retargets the
                // node. If the encounter raises both the number and tag events for one wave and
                // both match, the output fires once for each event.
                if (waveNumber == WaveNumber.value && WaveNumber.value != -1)
                {
                    // Each call starts a new Flow, because an event has no incoming flow to
                    // continue.
                    OnWaveEnded.Call(new Flow());
                }
            });

            Encounter.value.OnWaveCompletedByTag.AddListener(waveCompletedByTagListener = (string waveTag) =>
            {
                if (waveTag == WaveTag.value && WaveTag.value != "")
                {
                    OnWaveEnded.Call(new Flow());
                }
            });

            Encounter.value.OnWaveStarted.AddListener(waveStartedListener = (int waveNumber) =>
            {
                if (waveNumber == WaveNumber.value && WaveNumber.value != -1)
                {
                    OnWaveStarted.Call(new Flow());
                }
            });

            Encounter.value.OnWaveStartedByTag.AddListener(waveStartedByTagListener = (string waveTag) =>
            {
                if (waveTag == WaveTag.value && WaveTag.value != "")
                {
                    OnWaveStarted.Call(new Flow());
                }
            });
        }
    }

    public override void OnGraphStoped()
    {
        if (subscribedEncounter != null)
        {
            subscribedEncounter.OnWaveCompleted.RemoveListener(waveCompletedListener);
            subscribedEncounter.OnWaveCompletedByTag.RemoveListener(waveCompletedByTagListener);
            subscribedEncounter.OnWaveStarted.RemoveListener(waveStartedListener);
            subscribedEncounter.OnWaveStartedByTag.RemoveListener(waveStartedByTagListener);
        }
        subscribedEncounter = null;

        base.OnGraphStoped();
    }
}
