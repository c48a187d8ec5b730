using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the level's secret image in place of the default one when the level has one.
/// </summary>
public class UiSpriteSwitcher : MonoBehaviour
{
    [SerializeField] private Image _image;

    public void SetSecretSprite(Sprite sprite)
    {
        if (sprite != null)
        {
            _image.sprite = sprite;
        }
    }
}
