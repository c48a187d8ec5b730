/*
 * Serializable presentation data for one character type: its menu sprite, preview object, and the
 * leg's sprite, material, kick sound event and kick puff material, all exposed read-only.
 */
using DG.Tweening;
using FMODUnity;
using Extensions;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

namespace Characters
{
    [System.Serializable]
    public class CharacterConfig
    {
        [SerializeField] private CharacterType _type;
        [SerializeField] private Sprite _sprite;
        [SerializeField] private GameObject _preview;
        [SerializeField] private Sprite legSprite;
        [SerializeField] private Material _legMaterial;
        /// <summary>
        /// EventRef marks this string as an FMOD event path, so the inspector shows an event picker
        /// for it.
        /// </summary>
        [SerializeField, EventRef] private string _legKickSound;
        [SerializeField] private Material _legKickPuffMaterial;
        
        public CharacterType Type => _type;
        public Sprite Sprite => _sprite;
        public GameObject Preview => _preview;
        public Sprite LegSprite => legSprite;
        public Material LegMaterial => _legMaterial;
        public string LegKickSound => _legKickSound;
        public Material LegKickPuffMaterial => _legKickPuffMaterial;
    }
}
