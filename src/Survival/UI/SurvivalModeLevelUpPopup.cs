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

        [SerializeField] private float _selectDelay = 0.5f;

        private RewardsContainerView _rewardsView;
        private float _openedTime = 0;

        public override bool CanBeClosedByPressedBack => false;

        public SurvivalModeLevelUpPopup Open(List<RewardConfig> rewards)
        {
            return base.Open(new object[0]);
        }

        protected override void OnUpdate()
        {
            // Unscaled, so it keeps counting while time scale is zero.
            _openedTime += Time.unscaledDeltaTime;
        }
    }
}
