/*
 * A full-screen color overlay controlled through CanvasGroup alpha. Flash sets a color and fades
 * the alpha out frame by frame, while Tint sets a steady color. Construct runs at Zenject
 * injection: it caches the components and activates the parent. FlashScreen holds the running
 * fade, so a new call stops the old one first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class MELDEVO_UI_Flash : MonoBehaviour
{
    private Coroutine FlashScreen;

    private CanvasGroup _canvasGroup;

    private float initialAlpha = 0.5f;

    private Image _image;

    public Color PickUpColor = Color.white;

    public Color DamageColor = Color.red;

    public Color HealColor = Color.green;

    [Inject]
    private void Construct()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _image = GetComponent<Image>();

        transform.parent.gameObject.SetActive(true);
    }

    public void Flash(Color color, float speed = 1)
    {
        if (FlashScreen != null)
        {
            StopCoroutine(FlashScreen);
        }

        // Starting a new flash replaces any fade already running.
        FlashScreen = StartCoroutine(FlashScreenCoroutine(color, speed));
    }

    /// <summary>
    /// Фоновый оттенок экрана: цвет сразу, без затухания.
    /// </summary>
    public void Tint(Color color)
    {
        if (FlashScreen != null)
        {
            StopCoroutine(FlashScreen);
        }

        // The color's alpha goes to the CanvasGroup and the image is made opaque, so opacity is
        // set in one place.
        _canvasGroup.alpha = color.a;
        color.a = 1f;
        _image.color = color;
    }

    /// <summary>
    /// The fade uses scaled deltaTime, so it stops while timeScale is 0. With alpha 0.5, a speed of
    /// 1 takes about 0.5 s and a speed of 2 about 0.25 s.
    /// </summary>
    private IEnumerator FlashScreenCoroutine(Color color, float speed)
    {
        _canvasGroup.alpha = color.a;
        // Here the image keeps the color's alpha too, and the CanvasGroup multiplies it in, so an
        // alpha of 0.5 starts at 0.25 effective opacity.
        _image.color = color;

        while (_canvasGroup.alpha > 0f)
        {
            _canvasGroup.alpha -= Time.deltaTime * speed;
            yield return null;
        }

        StopCoroutine(FlashScreen);
    }
}
