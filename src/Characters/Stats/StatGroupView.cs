/*
 * Shows a stat group header only while at least one of its stats can be acted on. Setup localises
 * the header, re-evaluates visibility once immediately and again on every later state change of
 * the group's stats, and the subscriptions live in the caller's disposables.
 */
using System.Collections.Generic;
using Extensions;
using Localization;
using TMPro;
using UniRx;
using UnityEngine;
using System.Linq;

namespace Characters.Stats
{
    public class StatGroupView : MonoBehaviour
    {
        public StatGroupView Setup(StatGroup group, List<CharacterStat> statsByGroup, CompositeDisposable disposables)
        {
            // A None group is hidden and gets no subscriptions, so it stays hidden.
            if (group == StatGroup.None)
            {
                gameObject.SetActive(false);
                return this;
            }
            
            GetComponentInChildren<TextMeshProUGUI>().text = group.Localized();
            foreach (var characterStat in statsByGroup)
                characterStat.State.SkipLatestValueOnSubscribe()
                    .Subscribe(_ => UpdateActivity())
                    .AddTo(disposables);

            UpdateActivity();
            
            return this;

            void UpdateActivity()
            {
                // An empty list hides the group, since Any is false.
                var hasAvailableStats = statsByGroup.Any(s => s.State.Value is StatState.Ready or StatState.Available);
                gameObject.SetActive(hasAvailableStats);
            }
        }
    }
}
