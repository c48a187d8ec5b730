/*
 * Shows one weapon entry in the selection list. Setup fills the icon, a one-based slot number and
 * the ammo text, and SetEquipped sets a target scale that Update eases toward every frame. The
 * ammo text follows the inventory resource's reactive amount and is coloured by a gradient over
 * the fill fraction. That subscription is added to the caller's disposables, so the caller
 * controls its lifetime.
 */
using Inventory;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class PPRHD_UI_WeaponSelectionItem : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private TMP_Text slot;
    [SerializeField] private TMP_Text ammo;
    [SerializeField] private Gradient ammoGradient;
    [SerializeField] private RectTransform rectTransform;
    [SerializeField] private float scaleSpeed = 8f;

    public PPRHD_weapon_type WeaponType { get; private set; }

    private Vector3 _targetScale = Vector3.one;

    public void SetEquipped(bool isEquipped)
    {
        _targetScale = isEquipped ? Vector3.one * 1.5f : Vector3.one;
    }

    private void Update()
    {
        if (rectTransform == null)
            return;

        // The lerp factor scales with unscaled frame time, so the entry still animates while
        // timeScale is zero. With scaleSpeed 8 at 60 fps, each frame closes about 13% of the
        // remaining gap.
        rectTransform.localScale = Vector3.Lerp(rectTransform.localScale, _targetScale, Time.unscaledDeltaTime * scaleSpeed);
    }

    public void Setup(PPRHD_WPN_Base weapon, IPlayerInventory playerInventory, CompositeDisposable disposables)
    {
        WeaponType = weapon.myWeaponType;

        if (icon != null)
            icon.sprite = weapon.Sprite;

        if (slot != null)
            slot.text = (weapon.slotNumber + 1).ToString();

        if (weapon.infiniteAmmo)
        {
            if (ammo != null)
                ammo.text = "∞";
        }
        else
        {
            var ammoResource = playerInventory.Get(weapon.myAmmoType);
            var max = ammoResource.MaxAmount;

            ammoResource.AmountRx
                .Subscribe(amount =>
                {
                    if (ammo != null)
                    {
                        ammo.text = $"{Mathf.RoundToInt(amount)}/{Mathf.RoundToInt(max)}";
                        // The gradient input is amount/max, so 15 of 60 gives 0.25. A max of zero
                        // maps to 0 to avoid dividing by zero, and max is read once in Setup.
                        ammo.color = ammoGradient.Evaluate(max > 0 ? amount / max : 0f);
                    }
                })
                .AddTo(disposables);
        }
    }
}
