/*
 * Draws a four-arm crosshair on a CanvasGroup. Arms are spread by a distance, colored by ammo
 * state or by a given color, and the whole rect can be rotated. Visibility depends on two inputs:
 * the _shown flag set by ShowCrossHair and the injected DisableCrosshair option, which is observed
 * from Start. Alpha is 1 only when the crosshair is shown and the option is off. Start must run
 * before the other calls, because it caches _canvasGroup and _image; it also creates the flight
 * bar under this object's parent.
 */
using Options;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class MELDEVO_UI_Crosshair : DALDELOR.Scripts.ToolsEngine.Singleton<MELDEVO_UI_Crosshair>
{
    [Inject] private IGameOptions _gameOptions;

    [SerializeField]
    private RectTransform up;
    [SerializeField]
    private RectTransform down;
    [SerializeField]
    private RectTransform left;
    [SerializeField]
    private RectTransform right;

    private CanvasGroup _canvasGroup;

    // Флаг «прицел должен быть виден», независимо от настройки:
    // Show(true) ставит его, Show(false) сбрасывает.
    private bool _shown;

    public Image _image;

    private void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();
        _canvasGroup.alpha = 0f;
        _image = GetComponentInChildren<Image>();

        // AddTo(this) ties the subscription to this component, so it is disposed when the object
        // is destroyed.
        _gameOptions.DisableCrosshair
            .Subscribe(HandleDisableCrosshair)
            .AddTo(this);

        MELDEVO_UI_GhostFlightBar.Create(transform.parent);
    }

    public void UpdateCrossHairSize(int distance)
    {
        // The arms move symmetrically around the center. For example, distance 25 puts up at
        // (0,25), down at (0,-25), left at (-25,0) and right at (25,0).
        up.localPosition = new Vector3(0f, (float)distance, 0f);
        down.localPosition = new Vector3(0f, (float)(-distance), 0f);
        left.localPosition = new Vector3((float)(-distance), 0f, 0f);
        right.localPosition = new Vector3((float)distance, 0f, 0f);
    }

    // Белый - патроны есть, красный - патронов нет.
    public void UpdateCrossHaisColor(bool hasAmmo)
    {
        // _image is the first Image found by GetComponentInChildren, which also searches this
        // object, so only that one graphic changes here. ColorCrosshair colors all four arms
        // instead.
        _image.color = hasAmmo ? Color.white : Color.red;
    }

    public void ReturnDefaultCrosshairSize()
    {
        UpdateCrossHairSize(25);
    }

    private void HandleDisableCrosshair(bool disabled)
    {
        // Both conditions are needed: the option being turned off does not reveal a crosshair that
        // ShowCrossHair(false) has hidden.
        if (!disabled && _shown)
        {
            _canvasGroup.alpha = 1;
        }
        else
        {
            _canvasGroup.alpha = 0;
        }
    }

    public void ShowCrossHair(bool show)
    {
        if (show)
        {
            _shown = true;

            // _shown is set even while the option hides the crosshair, so turning the option off
            // later makes it appear.
            if (!_gameOptions.DisableCrosshair.Value)
            {
                _canvasGroup.alpha = 1;
            }
        }
        else
        {
            _shown = false;

            _canvasGroup.alpha = 0;
        }
    }

    public void ColorCrosshair(Color color)
    {
        up.GetComponent<Image>().color = color;
        down.GetComponent<Image>().color = color;
        left.GetComponent<Image>().color = color;
        right.GetComponent<Image>().color = color;
    }

    public void RotateCrosshair(float degrees)
    {
        // Rotate is relative, so repeated calls add up; 10 twice gives 20 degrees.
        GetComponent<RectTransform>().Rotate(Vector3.forward, degrees);
    }

    public void RotateCrosshair(bool restore)
    {
        // Passing false does nothing.
        if (restore)
        {
            // Rotation is reset to identity first, so the 45-degree turn below always lands on the
            // same diagonal pose whatever rotations came before.
            GetComponent<RectTransform>().rotation = Quaternion.identity;
            GetComponent<RectTransform>().Rotate(Vector3.forward, 45f);
        }
    }
}
