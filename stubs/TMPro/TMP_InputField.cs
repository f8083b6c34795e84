// Stand-in for the TextMeshPro text plug-in (TMPro): the text input field; with no keyboard, its text changes only when set.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] protected string m_Text = "";
        [SerializeField] protected int m_CharacterLimit;

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();

        public bool isFocused { get; private set; }

        // Setting the text cuts it to the character limit and reports a change.
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit)
                    value = value.Substring(0, m_CharacterLimit);
                if (m_Text == value)
                    return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        // 0 is no limit.
        public int characterLimit
        {
            get { return m_CharacterLimit; }
            set
            {
                m_CharacterLimit = Math.Max(0, value);
                text = m_Text;
            }
        }

        public void ActivateInputField()
        {
            isFocused = true;
        }
    }
}
