/*
 * Recolors a list of UI Images, either with a color looked up by name in a serialized list of
 * named tints or with a color passed in directly, and sets them all back to white when the
 * component starts. Names are matched exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Tint
{
    [ExecuteInEditMode]
    public class SkillNodeUITint : MonoBehaviour
    {
        [SerializeField] private List<Image> _tintElements;
        [SerializeField] private List<TintSetup> _tints;

        [Serializable]
        public class TintSetup
        {
            public string Name;
            public Color Color = Color.white;
        }

        [NonSerialized] private string _preview;
        private Dictionary<Graphic, Color> _originalColors;

        private void Start()
        {
            Reset();
        }

        public void Apply(string name)
        {
            // List.Find returns the first entry with an exactly equal name, so if two tints share
            // a name the earlier one wins.
            TintSetup tint = _tints.Find(t => t.Name == name);
            if (tint != null)
            {
                Apply(tint.Color);
            }
            else
            {
                // If no tint has that name, the images keep whatever color they already had.
                Debug.LogWarning($"Tint {name} not found");
            }
        }

        public void Apply(Color tintColor)
        {
            foreach (var t in _tintElements)
            {
                t.color = tintColor;
            }
        }

        /// <summary>
        /// Unity also calls a MonoBehaviour method named Reset in the editor when the component is
        /// added or reset from the inspector, so this whitening runs there too, as well as from
        /// Start.
        /// </summary>
        public void Reset()
        {
            _preview = null;
            foreach (var t in _tintElements)
            {
                t.color = Color.white;
            }
        }

        private IEnumerable<string> GetAllTints() => _tints.Select(t => t.Name);
    }
}
