/*
 * Debug action asset, created from the DebugActions/HealToFull menu, whose ExecuteAction currently
 * only calls the base hook.
 */
using UnityEngine;

namespace DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActions
{
    [CreateAssetMenu(fileName = "Heal To Full", menuName = "DebugActions/HealToFull")]
    public class HealDebugAction: DebugAction
    {
        public override void ExecuteAction()
        {
            base.ExecuteAction();
            
        }
    }
}
