/*
 * Shows a character portrait and localized name next to subtitles, plus a skip-key hint that fades
 * in and out. A subtitle key selects the first config in the list whose sub_keys contain it, and
 * TryForceHide hides the portrait when any config lists the key among its forced endings. The hint
 * fades through a CanvasGroup that is found or added on the hint view. Only one fade runs at a
 * time, because the running tween is killed before a new one starts.
 */
using Controls.UI;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SubsPortrait : MonoBehaviour
{
    [SerializeField] private GameObject _subPortrait;
    [SerializeField] private RawImage _image;
    [SerializeField] private TMP_Text _charaterName;
    [SerializeField] private List<SubsPortraitsSO> configs;

    [SerializeField] private HoldKeyView _skipHint;
    [SerializeField] private float _skipHintFadeDuration = 0.3f;

    private CanvasGroup _skipHintGroup;
    private Tween _skipHintTween;
    private bool _isSkipHintShown;

    private void Awake()
    {
        if (_skipHint == null)
            return;

        var group = ResolveSkipHintGroup();
        // Starts the hint transparent, so it doesn't flash before the first ShowSkipHint.
        group.alpha = 0f;

        HideSkipHintAfterInit();
    }

    /// <summary>
    /// Hides the hint at the end of the frame, unless the component was destroyed or ShowSkipHint
    /// has opened the hint in the meantime.
    /// </summary>
    private async void HideSkipHintAfterInit()
    {
        await UniTask.WaitForEndOfFrame();

        if (this == null || _skipHint == null || _isSkipHintShown)
            return;

        _skipHint.Hide();
    }

    private void Start()
    {
        // The portrait stays hidden until a subtitle key with a matching config arrives.
        _subPortrait.SetActive(false);
    }

    /// <summary>
    /// Shows skip-key hint with smooth fade.
    /// </summary>
    public void ShowSkipHint(System.Action onSkip)
    {
        if (_skipHint == null)
            return;

        var group = ResolveSkipHintGroup();
        KillSkipHintFade();

        _isSkipHintShown = true;

        // Only reset alpha on a fresh show.
        if (!_skipHint.gameObject.activeSelf)
            group.alpha = 0f;

        _skipHint.Show(onSkip);
        // SetUpdate(true) runs the fade in unscaled time, so the hint still appears while the game
        // is paused.
        _skipHintTween = group.DOFade(1f, _skipHintFadeDuration).SetUpdate(true);
    }

    /// <summary>
    /// Hides skip-key hint with smooth fade when player cannot skip anymore.
    /// </summary>
    public void HideSkipHint()
    {
        if (_skipHint == null)
            return;

        // The flag is cleared even when the view is already inactive, so a pending
        // HideSkipHintAfterInit still goes ahead with its hide.
        _isSkipHintShown = false;

        // An inactive view needs no fade-out.
        if (!_skipHint.gameObject.activeSelf)
            return;

        KillSkipHintFade();

        // Hide the view once the fade completes.
        _skipHintTween = ResolveSkipHintGroup()
            .DOFade(0f, _skipHintFadeDuration)
            .SetUpdate(true)
            .OnComplete(() => _skipHint.Hide());
    }

    private CanvasGroup ResolveSkipHintGroup()
    {
        // The group is cached after the first call, and a CanvasGroup is added when the hint view
        // has none.
        if (_skipHintGroup == null && !_skipHint.TryGetComponent(out _skipHintGroup))
            _skipHintGroup = _skipHint.gameObject.AddComponent<CanvasGroup>();

        return _skipHintGroup;
    }

    private void KillSkipHintFade()
    {
        _skipHintTween?.Kill();
        _skipHintTween = null;
    }

    private void OnDestroy()
    {
        KillSkipHintFade();
    }

    public bool HasPortrait(string subs_key) => FindConfig(subs_key) != null;

    public void ShowPortraitIfExist(string subs_key)
    {
        var config = FindConfig(subs_key);

        if (config != null)
        {
            _image.texture = config.Character;
            _charaterName.text = LocalizationService.Localized(config.CharacterName);
        }
        
        // Deactivates the portrait when no config matches, so the previous speaker's portrait
        // doesn't stay on screen.
        _subPortrait.SetActive(config != null);
    }

    private SubsPortraitsSO FindConfig(string subs_key)
    {
        foreach (var config in configs)
        {
            // Null configs and configs without keys are skipped; when several configs share a key,
            // the first one in list order wins.
            if (config != null && config.sub_keys != null && config.sub_keys.Contains(subs_key))
                return config;
        }

        return null;
    }

    /// <summary>
    /// Hides portrait if the ending phrase is in the list of force-ending phrases.
    /// Returns true if portrait was force-hidden, false otherwise.
    /// Checks all configs, not just the one with the matching sub_key.
    /// </summary>
    public bool TryForceHide(string subs_key)
    {
        foreach (var config in configs)
        {
            if (config != null && config.forceEndings != null && config.forceEndings.Contains(subs_key))
            {
                _subPortrait.SetActive(false);
                return true;
            }
        }
        return false;
    }
}
