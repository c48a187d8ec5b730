/*
 * Adds sounds and feedback to a TMP dropdown. Value changes play the click sound. Clicks and
 * submits play either the click or the locked sound, and show a notification when the dropdown
 * itself is switched off. Every LateUpdate matches an optional background's colour to whether the
 * dropdown can be used, writing it only when that changes.
 */
using UI;
using UI.Navigation;
using Zenject;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

// Keyboard/controller commits are Submit, not pointer clicks, so this hook handles both.
[RequireComponent(typeof(TMP_Dropdown))]
public class MELDEVO_Dropdown : MonoBehaviour, IPointerClickHandler, ISubmitHandler
{
    [Inject] private IUINotification _uiNotification;

    [FMODUnity.EventRef]
    [SerializeField] private string _clickSfx = "event:/SFX/UI/Select";
    [FMODUnity.EventRef]
    [SerializeField] private string _lockedClickSfx = "";
    [SerializeField] private string _lockedMessageToken = "options_can_change_in_menu";
    [SerializeField] private Image _background;
    [SerializeField] private Color _disabledColor = Color.gray;
    private TMP_Dropdown _dropdown;
    private Color _enabledColor;
    /// <summary>
    /// Nullable so that null means not yet applied, which forces the next Refresh to paint.
    /// </summary>
    private bool? _wasInteractable;

    private void Awake()
    {
        _dropdown = GetComponent<TMP_Dropdown>();
        _dropdown.onValueChanged.AddListener(_ => PlaySfx(_clickSfx));

        // Adds a NavigationTarget only when none exists, so a hand-configured one is kept.
        if (!TryGetComponent(out NavigationTarget _)) gameObject.AddComponent<NavigationTarget>();
        // Whatever colour the background has at Awake becomes the enabled colour.
        if (_background != null) _enabledColor = _background.color;
    }

    private void OnEnable()
    {
        // Clearing the cache makes Refresh repaint on every enable, even when the state matches
        // the last one seen.
        _wasInteractable = null;
        Refresh();
    }

    private void LateUpdate() => Refresh();

    public void OnPointerClick(PointerEventData eventData)
    {
        // Only the left button counts; other buttons make no sound.
        if (eventData.button == PointerEventData.InputButton.Left) PlayClick();
    }

    public void OnSubmit(BaseEventData eventData) => PlayClick();

    private void PlayClick()
    {
        // IsInteractable also reflects parent canvas groups, while the message test checks only
        // the dropdown's own flag. So a canvas-group lock plays the locked sound but shows no
        // message.
        PlaySfx(_dropdown.IsInteractable() ? _clickSfx : _lockedClickSfx);
        if (!_dropdown.interactable && !string.IsNullOrEmpty(_lockedMessageToken))
            _uiNotification?.Show(_lockedMessageToken, FeedbackColor.White);
    }

    private void PlaySfx(string sfx)
    {
        // An empty event path, the default for the locked sound, plays nothing.
        if (!string.IsNullOrEmpty(sfx)) GameSounds.Instance.PlayOneShot(sfx);
    }

    // Options controls use canvas group modifiers, so visual state follows the dropdown itself.
    private void Refresh()
    {
        if (_background == null) return;
        bool interactable = _dropdown.IsInteractable();
        if (_wasInteractable == interactable) return;
        _wasInteractable = interactable;
        _background.color = interactable ? _enabledColor : _disabledColor;
    }
}
