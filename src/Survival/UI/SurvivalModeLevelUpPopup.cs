using System.Collections.Generic;
using Items;
using Configs;
using UI.Base;
using Progress;
using UniRx;
using UnityEngine;
using Zenject;
using DG.Tweening;
using FMODUnity;

namespace Survival.UI
{
    /// <summary>
    /// Level-up window that cannot be closed with back.
    /// </summary>
    public class SurvivalModeLevelUpPopup : BaseWindow<SurvivalModeLevelUpPopup>
    {
        [Inject] private ISurvivalMode _survivalMode;
        [Inject] private IRewardsService _rewardsService;

        [SerializeField] private float _selectDelay = 0.5f;

        [SerializeField] private RewardsContainerView _rewardsView;
        private float _openedTime = 0;

        public override bool CanBeClosedByPressedBack => false;

        public SurvivalModeLevelUpPopup Open(List<RewardConfig> rewards)
        {
            _openedTime = 0;
            // Shown once the window is active: a card finds its button among the active children.
            base.Open(new object[0]);
            _rewardsView.Show(rewards, OnRewardSelected);
            return this;
        }

        private void OnRewardSelected(List<RewardConfig> rewards)
        {
            // A pick before the select delay has passed is ignored.
            if (_openedTime < _selectDelay) return;
            _rewardsService.ApplyRewards(rewards);
            Close();
        }

        protected override void OnUpdate()
        {
            // Unscaled, so it keeps counting while time scale is zero.
            _openedTime += Time.unscaledDeltaTime;
        }
    }
}
