/*
 * Binds a slider to the level states: moving the slider runs the chosen state, and each change of
 * the current state index moves the slider and its label. Backspace plays a select sound and
 * closes the popup.
 */
using Gameplay;
using TMPro;
using UI.Base;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Options.UI
{
    public class DevOptionsPopup : BaseWindow<DevOptionsPopup>
    {
        [Inject] private ILevelStates _levelStates;
        
        [SerializeField] private Slider _levelStateSlider;
        [SerializeField] private Toggle _skipFadeAnimations;
        [SerializeField] private TextMeshProUGUI _levelStateSliderValue;

        protected override void Construct()
        {
            base.Construct();

            var statesTotal = _levelStates.TotalStates;
            _levelStateSlider.maxValue = statesTotal;
            
            // The slider's float value is truncated to an int state index.
            _levelStateSlider.onValueChanged.AddListener(s => _levelStates.RunState((int)s));

            _levelStates.CurrentStateIndex.Subscribe(s =>
            {
                // Set without notification, so following the current state does not call RunState
                // again.
                _levelStateSlider.SetValueWithoutNotify(s);
                _levelStateSliderValue.text = s.ToString();
            }).AddTo(this);
        }

        protected override void OnUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Backspace))
            {
                Sfx.UI_Select.PlayOneShot();
                Close();
            }
        }
    }
}
