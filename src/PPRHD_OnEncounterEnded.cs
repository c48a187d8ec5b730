/*
 * Event node that, once per node after the graph owner's Start, fires OnGameLoaded if the last
 * loaded save tag equals the encounter object's name followed by "_ended". This lets a graph
 * restore an encounter's finished state after a load.
 */
using ParadoxNotion.Design;
using FlowCanvas;
using FlowCanvas.Nodes;
using NodeCanvas.Framework;
using EncounterManager;
using DALDELOR.Scripts.ToolsEngine;
using Core;


public class PPRHD_OnEncounterEnded : EventNode
{
    private ValueInput<Encounter> Encounter;
    private FlowOutput OnGameLoaded;

    bool called;

    protected override void RegisterPorts() {
        Encounter = AddValueInput<Encounter>("Encounter");
        OnGameLoaded = AddFlowOutput("OnGameLoaded");
    }


    public override void OnPostGraphStarted() {

        // If the owner has not run Start yet, the check is deferred to its Start event. Otherwise
        // it runs right away.
        if ((graphAgent is GraphOwner) && !((GraphOwner)graphAgent).startCalled) {
            var owner = graphAgent as GraphOwner;
            owner.onMonoBehaviourStart += OnStartCallback;
        }
        else {
            OnStartCallback();
        }
    }


    void OnStartCallback() {

        if ( !called && flowGraph.isRunning) {
            // This flag is never cleared, so restarting the graph does not repeat the check.
            called = true;
            if (GameGlobal.Instance.LastLoadedSaveTag == Encounter.value.gameObject.name + "_ended")
            {
                // A fresh Flow is created because this event has no incoming flow to continue.
                OnGameLoaded.Call(new Flow());
            }
        }
    }


}
