/*
 * Subclass of PprhdImguiBaseWindow that finds the scene's PPRHD_combat_director on Start.
 */
using UnityEngine;

public class CombatDirectorImguiMenu : PprhdImguiBaseWindow {
    private PPRHD_combat_director _pprhdCombatDirector;

    private void Start() {
        _pprhdCombatDirector = FindObjectOfType<PPRHD_combat_director>();
    }
}
