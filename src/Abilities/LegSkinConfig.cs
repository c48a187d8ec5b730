/*
 * Serializable description of a leg skin: its id, sprite, FMOD event reference for the kick sound,
 * and a localized display name.
 */
using System;
using FMODUnity;
using Localization;
using UnityEngine;

namespace Abilities
{
    [Serializable]
    public class LegSkinConfig
    {
        [SerializeField] private Sprite _sprite;
        [SerializeField] private string _id;

        [SerializeField, EventRef] private string _kickSound;

        public string Id => _id;
        public Sprite Sprite => _sprite;
        public string KickSound => _kickSound;

        public string LocalizedName
        {
            get
            {
                // The lookup uses the lower-cased id and falls back to the raw id when no
                // translation exists.
                if (!LocalizationService.TryGetLocalized(_id.ToLower(), out string name))
                {
                    return _id;
                }
                
                return name;
            }
        }
    }
}
