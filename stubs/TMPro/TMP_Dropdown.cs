// Stand-in for TMPro.TMP_Dropdown: a list of options and the chosen index; a new index raises onValueChanged and shows the option in captionText.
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
            public string text;
            public OptionData() { }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        int m_Value;
        public List<OptionData> options = new List<OptionData>();
        public TMP_Text captionText;
        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value
        {
            get { return m_Value; }
            set { SetValue(value, true); }
        }

        // As in Unity: with no options, or the same index, nothing changes.
        void SetValue(int input, bool sendCallback)
        {
            if (input == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(input, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void RefreshShownValue()
        {
            if (captionText == null) return;
            captionText.text = m_Value >= 0 && m_Value < options.Count ? options[m_Value].text ?? "" : "";
        }
    }
}
