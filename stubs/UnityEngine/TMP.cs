// Stand-in for TextMeshPro's uGUI text, input field and dropdown, with their meaning in Unity: text is kept,
// events fire as TMP's do, and the field's and dropdown's own text components show their values.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = string.Empty;

        public string text
        {
            get => m_text;
            set
            {
                m_text = value ?? string.Empty;
                SetVerticesDirty();
            }
        }

        /// <summary>
        /// Does nothing here and ignores both arguments, while TextMeshPro rebuilds the text's mesh
        /// at once.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private TMP_Text m_TextComponent;
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();

        public TMP_Text textComponent { get => m_TextComponent; set => m_TextComponent = value; }

        public string text
        {
            get => m_Text;
            set => SetTextWithoutNotify(value);
        }

        public void SetTextWithoutNotify(string input)
        {
            m_Text = input ?? string.Empty;
            if (m_TextComponent != null) m_TextComponent.text = m_Text;
        }

        /// <summary>Selects this field in the EventSystem.</summary>
        public void ActivateInputField() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private TMP_Text m_CaptionText;
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        public List<OptionData> options => m_Options;
        public TMP_Text captionText { get => m_CaptionText; set => m_CaptionText = value; }
        public int value { get => m_Value; set => Set(value, true); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        private void Set(int input, bool sendCallback)
        {
            if (m_Options.Count == 0) return;
            int clamped = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (clamped == m_Value) return;
            m_Value = clamped;
            RefreshShownValue();
            if (sendCallback) onValueChanged.Invoke(m_Value);
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void AddOptions(List<string> optionList)
        {
            foreach (string option in optionList) m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
                m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text : string.Empty;
        }
    }
}
