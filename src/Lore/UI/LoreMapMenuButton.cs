/*
 * Opens the lore map behind a full-screen fade when its child button is clicked. It shows a marker
 * while the lore service reports newly unlocked nodes, refreshing it at construction and on every
 * unlock or discovery event.
 */
using Extensions;
using UI;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Lore.UI
{
    public class LoreMapMenuButton : BaseBehaviour
    {
        [Inject] private FadePanelWholeGame _fadePanelWholeGame;
        [Inject] private ILoreService _loreService;
        [Inject] private LoreMap _loreMap;

        [SerializeField] private GameObject _newlyMark;

        protected override void Construct()
        {
            GetComponentInChildren<Button>().SetListener(() =>
            {
                // The map opens inside the fade's callback rather than immediately.
                _fadePanelWholeGame.FadeInOut(() => { _loreMap.Open(); });
            });

            _loreService.OnNodeUnlocked.Subscribe(_ => UpdateMark()).AddTo(this);
            _loreService.OnNodeDiscovered.Subscribe(_ => UpdateMark()).AddTo(this);
            UpdateMark();
        }

        private void UpdateMark()
        {
            _newlyMark.SetActive(_loreService.HasNewlyUnlockedNodes);
        }
    }
}
