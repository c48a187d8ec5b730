/*
 * Adds hover and press behaviour to a UI button on top of a click-sound base class. Entering plays
 * a hover sound and tweens the scale up, and leaving tweens it back. Locking swaps the button's
 * color block so every state shows the disabled color, and unlocking restores the block captured
 * in Start. Disabling kills the scale tween and resets the hover and press state.
 */
using DG.Tweening;
using FMODUnity;
using ui;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class PPRHD_UI_Button : MELDEVO_UI_ClickSfx, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
    [Inject]
    private IGameGlobal _gameGlobal;
    
    [SerializeField] private bool scaleOnHighlight = true;
    [SerializeField] private float scaleOnHighlightAmount = 1.2f;
    [SerializeField] private float duration = 0.15f;
    [EventRef] public string hoverSound = "event:/SFX/UI/Scroll";

    [SerializeField] private bool disableIfConsole;
    
    private Vector3 _originalScale;
    private Button _button;
    private bool _isLocked = false;
    private bool _isPressed = false;
    private bool _isHovered = false;

    private Tween _scaleTween;

    private ColorBlock _originalColors;

    protected override void Awake()
    {
        _originalScale = transform.localScale;

        if (disableIfConsole)
        {
            // _gameGlobal must already be injected when Awake runs, and on consoles the object
            // then deactivates itself.
            if (_gameGlobal.IsThisConsole())
            {
                gameObject.SetActive(false);
            }
        }
        
        base.Awake();
    }

    private void Start()
    {
        if (GetComponent<Button>())
        {
            _button = GetComponent<Button>();
        }

        if (_button)
        {
            _originalColors = _button.colors;
            // Applies any lock set before Start, because SetLocked cannot change colors while
            // _button is still unassigned.
            SetButtonLockedVisual(_isLocked);
        }
    }

    private void OnDisable()
    {
        if (scaleOnHighlight)
        {
            // Scale is reset whenever the button is hovered or mid-tween, so re-enabling never
            // starts at the enlarged size.
            if (_isHovered ||  _scaleTween != null && _scaleTween.IsActive())
            {
                transform.DOKill();
                transform.localScale = _originalScale;
            }
        }
        
        _scaleTween = null;
        _isHovered = false;
        _isPressed = false;
        
        // Toggling interactable off and back on makes the Selectable re-run its state transition.
        if (TryGetComponent<Button>(out var button) && button.interactable)
        {
            button.interactable = false;
            button.interactable = true;
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Guards against repeated enter events replaying the sound and restarting the tween.
        if (_isHovered) return;

        _isHovered = true;
        GameSounds.Instance.PlayOneShot(hoverSound, Vector3.zero);

        if (scaleOnHighlight)
        {
            transform.DOKill();
            // SetUpdate(true) runs the tween on unscaled time, so it still animates when timeScale
            // is zero.
            _scaleTween = transform.DOScale(_originalScale * scaleOnHighlightAmount, duration)
                .SetEase(Ease.OutQuad).SetUpdate(true);
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        _isPressed = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // Clears the selection only if the press started here, so dragging out of a pressed button
        // leaves nothing selected.
        if (_isPressed && EventSystem.current.currentSelectedGameObject == gameObject)
        {
            EventSystem.current.SetSelectedGameObject(null);
        }

        _isPressed = false;
        _isHovered = false;

        if (scaleOnHighlight)
        {
            transform.DOKill();
            _scaleTween = transform.DOScale(_originalScale, duration)
                .SetEase(Ease.OutQuad).SetUpdate(true);
        }
    }

    public bool IsLocked()
    {
        return _isLocked;
    }

    public void SetLocked(bool locked)
    {
        _isLocked = locked;
        SetButtonLockedVisual(locked);
    }

    private void SetButtonLockedVisual(bool locked)
    {
        if (!_button)
            return;

        if (locked)
        {
            // Apply locked color
            ColorBlock colors = _originalColors;
            Color color = colors.disabledColor;
            colors.normalColor = color;
            colors.highlightedColor = color; 
            colors.pressedColor = color;
            colors.selectedColor = color;
            _button.colors = colors;
        }
        else
        {
            _button.colors = _originalColors;
        }
    }
}
