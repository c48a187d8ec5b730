/*
 * Shows the otherworlder sprite when the player's locomotion singleton reports that character
 * type, and the blood sprite otherwise. UpdateIcon runs at Start and can be called again.
 */
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;
using UnityEngine.UI;
using Characters;

public class MELDEVO_BloodSlider : MonoBehaviour
{
    public Sprite bloodSprite;
    public Sprite otherworlderSprite;
    public Image iconImage;

    void Start()
    {
        // Initial check
        UpdateIcon();
    }

    // Call this when character is switched
    public void UpdateIcon()
    {
        if (iconImage == null) return;
            
        // A missing player counts as not otherworlder, so blood is the default.
        bool isOtherworlder = Singleton<PPRHD_player_locomotion_rb>.Instance != null && 
                             Singleton<PPRHD_player_locomotion_rb>.Instance.CharacterType == CharacterType.Otherworlder;
            
        iconImage.sprite = isOtherworlder ? otherworlderSprite : bloodSprite;
    }
}
