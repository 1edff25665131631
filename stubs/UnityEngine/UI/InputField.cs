// Stand-in for the Unity engine: UnityEngine.UI InputField. No keyboard types into it: the game sets
// its text. Setting the text shows it in the text component and calls onValueChanged's listeners when
// it changes; the field is focused while selected, and losing the focus calls onEndEdit's listeners.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public enum ContentType
        {
            Password = 7,
            Pin = 8
        }

        public enum LineType
        {
            SingleLine = 0,
            MultiLineNewline = 2
        }

        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private Text m_TextComponent;
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public SubmitEvent onEndEdit
        {
            get { return m_OnEndEdit; }
            set { m_OnEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool readOnly { get; set; }

        public LineType lineType { get; set; }

        public ContentType contentType { get; set; }

        public int caretWidth { get; set; } = 1;

        public bool isFocused { get; private set; }

        /// <summary>The text that shows the value: as in a scene, a Text on a child of the field.</summary>
        public Text textComponent
        {
            get
            {
                if (m_TextComponent == null)
                {
                    var __child = new GameObject("Text", typeof(RectTransform));
                    __child.transform.SetParent(transform, false);
                    m_TextComponent = __child.AddComponent<Text>();
                }
                return m_TextComponent;
            }
            set { m_TextComponent = value; }
        }

        public string text
        {
            get { return m_Text; }
            set
            {
                string __value = value ?? string.Empty;
                if (lineType == LineType.SingleLine)
                    __value = __value.Replace("\n", "");
                if (__value == m_Text)
                    return;
                m_Text = __value;
                textComponent.text = contentType == ContentType.Password || contentType == ContentType.Pin ? new string('*', m_Text.Length) : m_Text;
                m_OnValueChanged?.Invoke(m_Text);
            }
        }

        public void ActivateInputField()
        {
            if (IsActive() && IsInteractable())
                isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused)
                return;
            isFocused = false;
            m_OnEndEdit?.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }
    }
}
