/*
 * Debug action asset, created from the DebugActions/GiveAllWeapons menu, whose ExecuteAction
 * currently only calls the base hook.
 */
using UnityEngine;

namespace DALDELOR.Scripts.ToolsEngine.ImguiWindows.DebugActions
{
    [CreateAssetMenu(fileName = "Give All Weapons", menuName = "DebugActions/GiveAllWeapons")]
    public class GiveAllWeaponsDebugAction: DebugAction
    {
        public override void ExecuteAction()
        {
            base.ExecuteAction();
         
        }
    }
}
