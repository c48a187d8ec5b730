// Stand-in for TMPro.TMP_Dropdown (TextMesh Pro): keeps its options; value clamps and raises onValueChanged; the caption shows the chosen option.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField]
            private string m_Text;

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get => m_Text;
                set => m_Text = value;
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField]
        private TMP_Text m_CaptionText;

        [SerializeField]
        private List<OptionData> m_Options = new List<OptionData>();

        [SerializeField]
        private int m_Value;

        [SerializeField]
        private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private bool _expanded;

        public bool IsExpanded => _expanded;

        public List<OptionData> options
        {
            get => m_Options;
            set
            {
                m_Options = value ?? new List<OptionData>();
                RefreshShownValue();
            }
        }

        public DropdownEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public int value
        {
            get => m_Value;
            set => SetValue(value, true);
        }

        public void SetValueWithoutNotify(int input)
        {
            SetValue(input, false);
        }

        private void SetValue(int input, bool sendCallback)
        {
            if (m_Options.Count == 0)
            {
                return;
            }
            var clamped = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (clamped == m_Value)
            {
                return;
            }
            m_Value = clamped;
            RefreshShownValue();
            if (sendCallback)
            {
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>
        /// Sets only the caption text. TMP_Dropdown's version also sets the caption image and shows
        /// the placeholder when no option is chosen.
        /// </summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText == null)
            {
                return;
            }
            m_CaptionText.text = m_Options.Count > 0 && m_Value >= 0 && m_Value < m_Options.Count
                ? m_Options[m_Value].text ?? string.Empty
                : string.Empty;
        }

        /// <summary>
        /// Only clears the flag, which nothing here ever sets, so IsExpanded stays false.
        /// TMP_Dropdown's Hide also closes and destroys the open list.
        /// </summary>
        public void Hide()
        {
            _expanded = false;
        }

        public void AddOptions(List<string> options)
        {
            foreach (var option in options)
            {
                m_Options.Add(new OptionData(option));
            }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
