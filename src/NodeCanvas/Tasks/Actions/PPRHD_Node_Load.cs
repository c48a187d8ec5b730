/*
 * Event node that fires Game loaded once per node after the owner's Start has run, and exposes the
 * last loaded save tag on Save Tag. If the graph starts before its GraphOwner's Start, the node
 * waits for the onMonoBehaviourStart event; otherwise it fires right away.
 */
using FlowCanvas;
using FlowCanvas.Nodes;
using ParadoxNotion.Design;
using UnityEngine;
using NodeCanvas.Framework;
using Core;

namespace NodeCanvas.Tasks.Actions
{
    public class PPRHD_Node_Load : EventNode
    {
        FlowCanvas.FlowOutput gameLoaded;
        string saveTag;
        bool called;

        protected override void RegisterPorts()
        {
            gameLoaded = AddFlowOutput("Game loaded");
            AddValueOutput<string>("Save Tag", () => { return saveTag; });
        }

        public override void OnPostGraphStarted()
        {
            if (graphAgent is GraphOwner)
            {
                var owner = graphAgent as GraphOwner;
                if (!owner.startCalled)
                { owner.onMonoBehaviourStart += OnStartCallback; return; }
            }

            OnStartCallback();
        }

        void OnStartCallback()
        {
            // The called flag stops a second start callback from firing the output again. The
            // output also fires only while the graph is running.
            if (!called && flowGraph.isRunning)
            {
               called = true;
                saveTag = GameGlobal.Instance.LastLoadedSaveTag;
                gameLoaded.Call(new Flow());
            }
        }

        void LoadGameNode(string s)
        {
            saveTag = s;
            gameLoaded.Call(new Flow());
        }
    }
}
