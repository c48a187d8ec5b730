/*
 * Extends the item card with a reward config and a button that reports this card to a selection
 * callback. The reward is first passed to the base Setup as an item, so title, icon and
 * description are filled before Reward is set.
 */
using System;
using Configs;
using Extensions;
using UnityEngine.UI;

namespace Items
{
    public class RewardView : ItemView
    {
        private Button _button;
    
        public RewardConfig Reward { get; private set; }

        public RewardView Setup(RewardConfig reward, Action<RewardView> onSelected)
        {
            Setup(reward);
            
            Reward = reward;
            
            // The button is looked up once and then reused on later Setup calls.
            _button ??= GetComponentInChildren<Button>();
            // The lambda captures this view, so the callback receives the card that was clicked.
            _button.SetListener(() => onSelected(this));
            
            return this;
        }
    }
}
