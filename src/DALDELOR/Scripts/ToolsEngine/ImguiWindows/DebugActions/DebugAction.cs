/*
 * Base asset type for debug actions, with empty virtual hooks for executing, drawing a menu and
 * per-frame updates.
 */
using UnityEngine;

namespace DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActions
{
    public class DebugAction : ScriptableObject
    {
        public virtual void ExecuteAction()
        {
        }

        public virtual void DrawMenu()
        {
        }

        public virtual void UpdateBehaviour()
        {
        }
    }
}
