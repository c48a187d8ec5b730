/*
 * One difficulty option in the popup. Setup records its difficulty, sets its label, routes clicks
 * to the given callback and follows the shared selection property to toggle its highlight and a
 * simulated hover.
 */
using Extensions;
using Localization;
using TMPro;
using UI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Difficulties.UI
{
    public class DifficultyPopupButton : BaseBehaviour
    {
        [SerializeField] private GameObject _selected;

        public DifficultyType Difficulty { get; private set; }

        public DifficultyPopupButton Setup(DifficultyType difficulty, IReadOnlyReactiveProperty<DifficultyType> current, System.Action<DifficultyType> onSelect)
        {
            Difficulty = difficulty;

            // AddTo ties the subscription to this component, so it ends when the popup destroys
            // the button. The current value arrives on subscribe, so the initial highlight is set
            // at once.
            current.Subscribe(x =>
            {
                _selected.SetActive(x == Difficulty);

                if (x == Difficulty) ButtonExtensions.SimulateHover(gameObject);
                else
                    ButtonExtensions.SimulateHoverExit(gameObject);
            }).AddTo(this);

            GetComponentInChildren<TextMeshProUGUI>().text = Difficulty.Localized();
            // The callback receives this button's own difficulty.
            GetComponentInChildren<Button>().SetListener(() => onSelect(Difficulty));

            return this;
        }
    }
}
