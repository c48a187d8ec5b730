/*
 * Plays a UI sound when the control on the same object is used, throttled to at most ten sounds
 * per second. Awake adds a NavigationTarget if missing and then hooks the first matching control
 * type; Toggle and MELDEVO_Dropdown objects get no hook here.
 */
using FMODUnity;
using TMPro;
using UI.Navigation;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ui {
    public class MELDEVO_UI_ClickSfx : MonoBehaviour {
        private int MAX_CLICKS_PER_SECOND = 10;

        [EventRef]
        public string clickSound = "event:/SFX/UI/Select";

        private float _lastClickTime;

        public bool PlayOnClick { get; set; } = true;

        /// <summary>
        /// Control types are checked in order, and the first match returns. A TMP_Dropdown plays on
        /// both value change and pointer click, so opening the list also makes a sound.
        /// </summary>
        protected virtual void Awake() {
            if (!TryGetComponent(out NavigationTarget _)) {
                gameObject.AddComponent<NavigationTarget>();
            }

            if (TryGetComponent(out Button button)) {
                button.onClick.AddListener(() => OnButtonClicked());
                return;
            }

            if (TryGetComponent(out Toggle _)) {
                return;
            }

            if (TryGetComponent(out Dropdown dropdown)) {
                dropdown.onValueChanged.AddListener(_ => OnButtonClicked());
                return;
            }

            if (TryGetComponent(out MELDEVO_Dropdown _)) {
                return;
            }

            if (TryGetComponent(out TMP_Dropdown tmpDropdown)) {
                tmpDropdown.onValueChanged.AddListener(_ => OnButtonClicked());

                var entry = new EventTrigger.Entry { eventID = EventTriggerType.PointerClick };
                entry.callback.AddListener(_ => OnButtonClicked());
                var trigger = gameObject.GetComponent<EventTrigger>();
                if (trigger == null) {
                    trigger = gameObject.AddComponent<EventTrigger>();
                }
                trigger.triggers.Add(entry);
                return;
            }

            if (TryGetComponent(out Slider slider)) {
                // The slider range is split into ten bands, and the rolling sound plays only when
                // the value enters a different band. With a range of 0 to 1, moving from 0.25 to
                // 0.29 stays in band 2 and is silent, while 0.31 enters band 3 and plays.
                var currentDivision = getCurrentDivision();
                slider.onValueChanged.AddListener(_ => {
                    var newDivision = getCurrentDivision();
                    if (currentDivision == newDivision) {
                        return;
                    }
                    currentDivision = newDivision;
                    OnButtonClicked("event:/SFX/UI/RollingNumber");
                });

                int getCurrentDivision() {
                    var diff = slider.maxValue - slider.minValue;
                    return Mathf.FloorToInt((slider.value - slider.minValue) * 10 / diff);
                }
            }
        }

        /// <summary>
        /// Uses unscaled real time, so throttling also works during pause. At ten per second,
        /// clicks closer than 0.1 s apart are dropped. A supplied sound overrides clickSound.
        /// </summary>
        private void OnButtonClicked(string sound = null) {
            if (!PlayOnClick) {
                return;
            }

            var now = Time.realtimeSinceStartup;
            if (now - _lastClickTime < 1f / MAX_CLICKS_PER_SECOND) {
                return;
            }
            _lastClickTime = now;

            var soundToPlay = !string.IsNullOrEmpty(sound) ? sound : clickSound;
            GameSounds.Instance.PlayOneShot(soundToPlay, Vector3.zero);
        }
    }
}
