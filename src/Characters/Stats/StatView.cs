/*
 * Binds one stat row made of name, level slider, upgrade button, cost and state label. Setup
 * caches the button and slider from children on first use, points the button at the character's
 * upgrade, and rebuilds the row through UpdateValues whenever the stat's state or level changes or
 * the upgrade resource amount changes. The state and level subscriptions skip their current value
 * while the resource one does not, and all of them live in the caller's disposables.
 */
using Extensions;
using Inventory;
using Localization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Characters.Stats
{
    public class StatView : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _name;
        [SerializeField] private TextMeshProUGUI _description;
        [SerializeField] private TextMeshProUGUI _upgradeCost;
        [SerializeField] private TextMeshProUGUI _state;
        [SerializeField] private Color _valuesColor = Color.white;
        private Button _upgradeButton;
        private Slider _slider;
        
        public StatView Setup(CharacterStat stat, IGameResource upgradeResource, CompositeDisposable disposables)
        {
            var character = Character.Current;
            var statType = stat.Type;
            var maxLevel = stat.Config.MaxLevel;
            var isPerk = maxLevel == 1;
            
            _name.text = statType.Localized();
            if (_upgradeButton is null)
                _upgradeButton = GetComponentInChildren<Button>();
            _upgradeButton.SetListener(() => character.TryUpgrade(statType, false));
            if (_slider is null)
                _slider = GetComponentInChildren<Slider>();
            _slider.maxValue = maxLevel;
          
            stat.State.SkipLatestValueOnSubscribe().Subscribe(_ => UpdateValues()).AddTo(disposables);
            stat.Level.SkipLatestValueOnSubscribe().Subscribe(_ => UpdateValues()).AddTo(disposables);
            upgradeResource.AmountRx.Subscribe(_ => UpdateValues()).AddTo(disposables);

            return this;

            void UpdateValues()
            {
                // Locked stats hide the whole row; any other state shows it.
                if (stat.State.Value == StatState.Locked)
                {
                    this.Deactivate();
                    return;
                }
                
                this.Activate();
                
                var level = stat.Level.Value;
                var stateIsMax = level == maxLevel;
                _slider.value = level;
                
                _upgradeButton.SetActive(!stateIsMax);
                _upgradeCost.SetActive(!stateIsMax);

                if (_description)
                    _description.text = stat.GetLocalizedDescription(false, _valuesColor);

                // At max level the button and cost are hidden, and the label shows one fixed text
                // for perks and another for multi-level stats.
                if (stateIsMax)
                {
                    _state.Activate().text = isPerk ? "تم الشراء" : "الحد الأقصى";
                }
                else
                {
                    // An unbought perk shows no label; otherwise the label reads level over max,
                    // such as 2 / 5.
                    if (isPerk && level == 0)
                        _state.Deactivate();
                    else
                        _state.Activate().text = $"{level} / {maxLevel}";
                    var canBeUpgraded = character.CanBeUpgraded(statType, false, out var value);
                    // Sets the component's enabled flag to the check result; the cost from
                    // CanBeUpgraded is shown either way, red-tagged when the upgrade is not
                    // possible.
                    _upgradeButton.enabled = canBeUpgraded;
                    _upgradeCost.text = canBeUpgraded ? value.ToString() : value.ToString().AddRedColorTag();
                    _upgradeCost.Deactivate().Activate();
                }
            }
        }
    }
}
