/*
 * Debug action asset, created from the DebugActions/GodMode menu, whose ExecuteAction currently
 * only calls the base hook.
 */
using UnityEngine;

namespace DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActions
{
    [CreateAssetMenu(fileName = "God Mode", menuName = "DebugActions/GodMode")]
    public class GodModeDebugAction: DebugAction
    {
        public override void ExecuteAction()
        {
            base.ExecuteAction();
           
        }
    }
}
