/*
 * Debug window that, after its base update, calls UpdateBehaviour every frame on each debug action
 * asset assigned in the inspector, so those actions can poll input.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActions;
using UnityEngine;
using Zenject;

namespace DALDELOR.Scripts.ToolsEngine.ImguiWindows
{
    public class DebugActionsImguiMenu : PprhdImguiBaseWindow
    {
        [SerializeField] private List<DebugAction> debugActions = new();

        protected override void Update()
        {
            base.Update();

            foreach (var debugAction in debugActions)
            {
                debugAction.UpdateBehaviour();
            }
        }
    }
}
