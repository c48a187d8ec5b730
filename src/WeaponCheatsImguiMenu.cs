/*
 * Stores the player inventory singleton in Start, on top of the base window's key toggle.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class WeaponCheatsImguiMenu : PprhdImguiBaseWindow
{
    private PPRHD_player_inventory _inventory;

    void Start()
    {
        _inventory = Singleton<PPRHD_player_inventory>.Instance;
    }
}
