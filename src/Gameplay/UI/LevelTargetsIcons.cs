/*
 * An editor-created asset that maps each LevelStateTarget.Type to a visible sprite and an optional
 * hidden-state sprite. Get returns the first entry whose type matches, or null when none does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gameplay.UI
{
    [CreateAssetMenu(fileName = "LevelTargetsIcons", menuName = "DALDELOR/LevelTargetsIcons")]
    public class LevelTargetsIcons : ScriptableObject
    {
        [SerializeField] private List<TargetIcon> _targetIcons;

        public TargetIcon Get(LevelStateTarget.Type type)
        {
            return _targetIcons.Find(icon => icon.Type == type);
        }

        [Serializable]
        public class TargetIcon
        {
            public LevelStateTarget.Type Type;
            public Sprite Icon;
            public Sprite IconHidden;
        }
    }
}
