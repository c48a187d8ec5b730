/*
 * Shows a set of reward cards, reusing card instances through a pool of child views. It forwards
 * the chosen reward as a one-element list. Construct must create the pool before Show uses it.
 * Each Show pushes the previously shown cards back into the pool and pops one card per reward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Configs;
using Extensions;
using UnityEngine;

namespace Items
{
    public class RewardsContainerView : BaseBehaviour
    {
        [SerializeField] private List<RewardView> _views;
        private ChildrenPool<RewardView> _viewPool;
        
        private Action<List<RewardConfig>> _onSelected;
        
        protected override void Construct()
        {
            // The pool is built before base.Construct runs.
            _viewPool = new ChildrenPool<RewardView>(this);
            
            base.Construct();
        }

        public void Show(List<RewardConfig> rewards, Action<List<RewardConfig>> onSelected)
        {
            _onSelected = onSelected;

            // Earlier cards return to the pool before new ones are taken, so repeated Show calls
            // can reuse the same instances.
            _viewPool.Push(_views);
            
            rewards
                .Select(r => _viewPool.Pop().Setup(r, OnRewardSelected))
                .AddTo(_views);
        }

        /// <summary>
        /// Wraps the single clicked reward in a new list for the stored callback.
        /// </summary>
        private void OnRewardSelected(RewardView rewardView) => _onSelected(new List<RewardConfig> {rewardView.Reward});
    }
}
