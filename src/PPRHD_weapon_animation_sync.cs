/*
 * Forwards calls from an object under a weapon to the weapon found among its parents and to the
 * player feedback singleton: camera shakes, the reload sound, and clearing the fired state.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class PPRHD_weapon_animation_sync : MonoBehaviour
{
    private PPRHD_WPN_Base _myWpnShootable;

    private void Start()
    {
        _myWpnShootable = GetComponentInParent<PPRHD_WPN_Base>();
    }

    public void CustomSetFiredFalse_()
    {
        _myWpnShootable.CustomSetFiredFalse(transform);
    }

    private void PlayReloadSound()
    {
        // Plays nothing unless the parent weapon is a PPRHD_WPN_Shootable.
        if (_myWpnShootable is PPRHD_WPN_Shootable shootable)
        {
            GameSounds.Instance.PlayOneShot(shootable.ReloadSound, Vector3.zero, false);
        }
    }

    public void ShakeSmall()
    {
        Singleton<PPRHD_player_feedback>.Instance.ShakeSmall();
    }

    public void ShakeMid()
    {
        Singleton<PPRHD_player_feedback>.Instance.ShakeMid(1f);
    }
}
