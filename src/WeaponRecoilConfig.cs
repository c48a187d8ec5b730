/*
 * Asset holding weapon recoil settings: vertical and horizontal ranges, a DOTween ease and a
 * duration.
 */
using DG.Tweening;
using Extensions;
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponRecoilConfig",
    menuName = "DALDELOR/WeaponRecoilConfig")]
public class WeaponRecoilConfig :  Configs.ConfigScriptableObject<WeaponRecoilConfig>
{
    public FloatRange VerticalRange;
    public FloatRange HorizontalRange;
    public Ease Ease;
    public float Duration;

    /// <summary>
    /// Sets vertical 3 to 5, horizontal -1 to 1, OutBack and 0.1, then calls TrySetDirty on the
    /// asset.
    /// </summary>
    private void ResetToPistolValues()
    {
        VerticalRange = new FloatRange(3, 5);
        HorizontalRange = new FloatRange(-1, 1);
        Ease = Ease.OutBack;
        Duration = .1f;
        this.TrySetDirty();
    }
}
