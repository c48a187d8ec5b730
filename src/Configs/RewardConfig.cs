/*
 * Reward item whose drop weight follows a curve over the current character's level progress.
 */
using System.Collections.Generic;
using System.Linq;
using EnhancedEditor;
using Extensions;
using Items;
using UnityEngine;

namespace Configs
{
    public class RewardConfig :  ItemConfig<RewardConfig>, IRandomizedByWeight
    {
        [SerializeField] bool _canDropAgain;
        [SerializeField] List<ItemType> _lockedBy;
        [SerializeField] AnimationCurve _chanceCurve = AnimationCurve.Linear(0, 0, 1, 1);

        public float Chance => _chanceCurve.Evaluate(Characters.Character.Current.LevelsProgress);
        public float RandomWeight => Chance;
        /// <summary>
        /// Available when the reward may repeat or has not been applied yet, its chance is
        /// positive, and every type in _lockedBy is already applied; an empty list places no lock.
        /// </summary>
        public bool IsAvailable => (_canDropAgain || !ItemType.IsApplied()) 
                                   && Chance > 0 
                                   && (_lockedBy.Count() == 0 || _lockedBy.All(t => t.IsApplied()));
    }
}
