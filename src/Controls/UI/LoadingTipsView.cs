/*
 * Shows random localized tips while active, replacing the tip every _tipDurationInSec unscaled
 * seconds or when NextTip is pressed, and fades each new tip in. The object deactivates itself at
 * injection, so Update does not run until ShowNewTip activates it. Hide stops the rotation again.
 */
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using Localization;
using TMPro;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Controls.UI
{
    public class LoadingTipsView: MonoBehaviour
    {
        [Inject] private IInput _input;
        [SerializeField] private string _tipsPrefix = "funny_text";
        [SerializeField] private List<string> _customTips = new();
        [SerializeField] private float _tipDurationInSec = 5f;
        [SerializeField] private TMP_Text _tipText;
        [SerializeField] private CanvasGroup _canvasGroup;
        
        List<string> _tipsTokes;
        private int _currentTipIndex = -1;
        private float _lastTipDuration; 
        [Inject]
        private void Construct()
        {
            gameObject.Deactivate();
        }

        private void Update()
        {
            _lastTipDuration += Time.unscaledDeltaTime;
            if (_lastTipDuration >= _tipDurationInSec ||
                _input?.GetKeyDown(GameKey.NextTip) == true)
            {
                ShowNewTip();
            }
        }

        public void ShowNewTip()
        {
            // Tokens are collected on first use: every localization token starting with
            // _tipsPrefix, then the custom tips, which are also passed through
            // LocalizationService.Localized.
            if (_tipsTokes == null)
            {
                _tipsTokes = LocalizationService.LocalizationContainer.GetAllTokensWithPrefix(_tipsPrefix);
                _tipsTokes.AddRange(_customTips);
            }
            
            if (_tipsTokes.Count == 0)
            {
                _tipText.Deactivate();
                return;
            }

            var randomIndex = -1;
            // Draws again until the index differs from the last one, unless there is only one tip.
            // For example, with 3 tips after index 1, it settles on 0 or 2.
            do
            {
                randomIndex = Random.Range(0, _tipsTokes.Count);
            } while (randomIndex == _currentTipIndex && _tipsTokes.Count > 1);
            
            randomIndex = Mathf.Clamp(randomIndex, 0, _tipsTokes.Count - 1);
            _currentTipIndex = randomIndex;
            _tipText.Activate();
            _tipText.text = LocalizationService.Localized(_tipsTokes[_currentTipIndex]);
            _lastTipDuration = 0;
            gameObject.Activate();
            _canvasGroup.alpha = 0;
            // SetUpdate(true) makes the 3-second fade ignore Time.timeScale.
            _canvasGroup.DOFade(1, 3).SetUpdate(true);
        }

        public void Hide()
        {
            _canvasGroup.alpha = 0;
            gameObject.Deactivate();
        }
    }
}
