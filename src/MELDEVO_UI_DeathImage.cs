/*
 * Shows a full-screen frame made of a sprite over an optional background image, each with an
 * optional SimpleShaker that is switched on with it. OnAwake caches the components and hides
 * everything. Callers pick a sprite with PickSprite, then call ShowFrame, and Hide turns it all
 * off. The background is darkened by a stepped random flicker that is recomputed on each ShowFrame
 * call. The flicker therefore only moves if ShowFrame keeps being called.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Кадр поверх экрана: картинка из списка и фон под ней со своим цветом.
/// </summary>
[RequireComponent(typeof(Image))]
public class MELDEVO_UI_DeathImage : DALDELOR.Scripts.ToolsEngine.Singleton<MELDEVO_UI_DeathImage>
{
    public List<Sprite> sprites = new List<Sprite>();

    [Tooltip("фон кадра, лежит в иерархии прямо перед картинкой")]
    [SerializeField]
    private Image _background;

    [Tooltip("насколько фон темнеет в случайные моменты как помехи, 0 без мерцания")]
    [SerializeField]
    [Range(0f, 1f)]
    private float _backgroundFlicker = 0.35f;

    [Tooltip("смен яркости фона в секунду")]
    [SerializeField]
    private float _flickerFps = 30f;

    private Image _image;
    private SimpleShaker _shaker;
    private SimpleShaker _backgroundShaker;

    /// <summary>
    /// Starting at -1 means the first Flicker call always rolls a new value, because the computed
    /// step is never negative.
    /// </summary>
    private int _flickerStep = -1;
    /// <summary>
    /// Holds the current brightness multiplier, which lies between 1 - _backgroundFlicker and 1.
    /// </summary>
    private float _flicker = 1;

    protected override void OnAwake()
    {
        _image = GetComponent<Image>();

        // The shakers are optional and stay null when the component is absent; every use checks
        // for null.
        TryGetComponent(out _shaker);
        if (_background != null)
        {
            _background.TryGetComponent(out _backgroundShaker);
        }

        Hide();
    }

    /// <summary>
    /// Случайная картинка из списка; при пустом списке картинки нет.
    /// </summary>
    public void PickSprite()
    {
        // The int overload of Random.Range excludes its upper bound, so the index runs from 0 to
        // Count-1.
        _image.sprite = sprites.Count > 0
            ? sprites[Random.Range(0, sprites.Count)]
            : null;
    }

    /// <summary>
    /// Показать кадр: картинка берёт свой цвет, фон - свой.
    /// </summary>
    public void ShowFrame(Color background, Color picture)
    {
        if (_background != null)
        {
            _background.color = Flicker(background);
            _background.enabled = true;
            EnableShaker(_backgroundShaker);
        }

        _image.color = picture;
        // The picture stays hidden when no sprite was picked; an Image without a sprite would
        // otherwise draw a solid rectangle.
        _image.enabled = _image.sprite != null;
        EnableShaker(_shaker);
    }

    public void Hide()
    {
        if (_background != null)
            _background.enabled = false;

        _image.enabled = false;

        if (_shaker != null)
            _shaker.enabled = false;

        if (_backgroundShaker != null)
            _backgroundShaker.enabled = false;
    }

    private static void EnableShaker(SimpleShaker shaker)
    {
        if (shaker != null && !shaker.enabled)
            shaker.enabled = true;
    }

    // Затемнение фона ступеньками: новая яркость _flickerFps раз в секунду.
    private Color Flicker(Color color)
    {
        // A zero or negative strength or rate turns flicker off and returns the color unchanged.
        if (!(_backgroundFlicker > 0f) || !(_flickerFps > 0f))
            return color;

        // Time is cut into steps of 1/_flickerFps seconds. At 30 fps and an unscaled time of 1.05
        // the step is 31, and every call within that step reuses the same multiplier. Unscaled
        // time keeps the flicker moving while timeScale is 0.
        int step = Mathf.FloorToInt(Time.unscaledTime * _flickerFps);
        if (step != _flickerStep)
        {
            _flickerStep = step;
            // With the default 0.35 the multiplier falls between 0.65 and 1.
            _flicker = Random.Range(1f - _backgroundFlicker, 1f);
        }

        // Only RGB is scaled; alpha stays as the caller passed it.
        color.r *= _flicker;
        color.g *= _flicker;
        color.b *= _flicker;

        return color;
    }
}
