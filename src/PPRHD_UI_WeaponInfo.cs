/*
 * Weapon HUD panel that is shown and hidden through its CanvasGroup alpha, with ammo texts filled
 * by UpdateInfo.
 */
using DALDELOR.Scripts.ToolsEngine;
using TMPro;
using UnityEngine;

public class PPRHD_UI_WeaponInfo : Singleton<PPRHD_UI_WeaponInfo>
{
    public TextMeshProUGUI WeaponNameDisplay;
    public TextMeshProUGUI AmmoCounter, AmmoCounterMax;
    CanvasGroup _canvasGroup;

    public bool shown;
    // Start is called before the first frame update
    void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        // Starts hidden until ShowWeaponInfo(true) is called.
        _canvasGroup.alpha = 0;
    }

    public void ShowWeaponInfo(bool show)
    {
        // The shown field mirrors the alpha for callers; only alpha changes, so raycast and
        // interaction settings stay as they are.
        if (show)
        {
            shown = true;
            _canvasGroup.alpha = 1;
        }
        else
        {
            shown = false;
            _canvasGroup.alpha = 0;
        }
    }

    public void UpdateInfo(string WeaponName, int currentAmmo, int maxAmmo, PPRHD_ResourceType resourceType)
    {
        // A maxAmmo of -1 marks unlimited ammo: the current counter is hidden and both texts read
        // ∞, leaving AmmoCounterMax visible.
        if (maxAmmo != -1)
        {
            AmmoCounter.gameObject.SetActive(true);
            AmmoCounter.text = currentAmmo.ToString();
            AmmoCounterMax.text = maxAmmo.ToString();
        }
        else
        {
            AmmoCounter.gameObject.SetActive(false);
            AmmoCounter.text = "∞";
            AmmoCounterMax.text = "∞";
        }
    }
}
