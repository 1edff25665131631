// Stand-in for the Unity engine: UnityEngine.UI Slider, Scrollbar, Toggle, ToggleGroup, Dropdown and
// ScrollRect. Each keeps its value, clamped as the engine clamps it, and calls its onValueChanged
// listeners when the value changes. Nothing is drawn and nothing scrolls by itself.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set { m_MaxValue = value; Set(m_Value); }
        }

        public virtual float value
        {
            get { return m_Value; }
            set { Set(value); }
        }

        public float normalizedValue
        {
            get { return m_MinValue == m_MaxValue ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
            set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
        }

        private void Set(float p_input)
        {
            float __new = Mathf.Clamp(p_input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_WholeNumbers)
                __new = Mathf.Round(__new);
            if (m_Value == __new)
                return;
            m_Value = __new;
            m_OnValueChanged?.Invoke(__new);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float m_Value;
        [SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public float value
        {
            get { return m_Value; }
            set
            {
                float __new = Mathf.Clamp01(value);
                if (m_Value == __new)
                    return;
                m_Value = __new;
                m_OnValueChanged?.Invoke(__new);
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;
        [SerializeField] private ToggleEvent m_OnValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_Group != null && m_IsOn)
                    m_Group.NotifyToggleOn(this);
            }
        }

        /// <summary>Turning a toggle on turns off the others of its group; a group that allows no switch-off keeps one on.</summary>
        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;
                if (!value && m_Group != null && !m_Group.allowSwitchOff && m_Group.IsOnlyToggleOn(this))
                    return;
                m_IsOn = value;
                if (m_IsOn && m_Group != null)
                    m_Group.NotifyToggleOn(this);
                m_OnValueChanged?.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // This stub ignores the event data, so any pointer button flips the toggle, whereas
            // Unity's Toggle reacts only to a left-button click.
            if (IsActive() && IsInteractable())
                isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> _toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        internal void NotifyToggleOn(Toggle p_toggle)
        {
            _toggles.RemoveAll(t => t == null || t.group != this);
            if (!_toggles.Contains(p_toggle))
                _toggles.Add(p_toggle);
            foreach (var __toggle in _toggles.ToArray())
            {
                if (__toggle != p_toggle && __toggle.isOn)
                {
                    bool __allow = allowSwitchOff;
                    allowSwitchOff = true;
                    __toggle.isOn = false;
                    allowSwitchOff = __allow;
                }
            }
        }

        internal bool IsOnlyToggleOn(Toggle p_toggle)
        {
            _toggles.RemoveAll(t => t == null || t.group != this);
            return !_toggles.Exists(t => t != p_toggle && t.isOn);
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_Text = text;
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private float m_AlphaFadeSpeed = 0.15f;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value; RefreshShownValue(); }
        }

        public float alphaFadeSpeed
        {
            get { return m_AlphaFadeSpeed; }
            set { m_AlphaFadeSpeed = value; }
        }

        /// <summary>The chosen option: kept within the options; with no options a new value is ignored.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0)
                    return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged?.Invoke(m_Value);
            }
        }

        public void AddOptions(List<string> options)
        {
            foreach (var __option in options)
                m_Options.Add(new OptionData(__option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            if (m_CaptionText != null)
                m_CaptionText.text = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value].text ?? "" : "";
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public bool vertical { get; set; } = true;

        public float scrollSensitivity { get; set; } = 1f;

        public Vector2 velocity { get; set; }

        /// <summary>The scrolled rect: as in a scene, a child of the view.</summary>
        public RectTransform content
        {
            // With no content set, this stub creates a child named Content under this object and
            // keeps it, whereas Unity returns null until content is assigned.
            get { return m_Content != null ? m_Content : (m_Content = Child("Content")); }
            set { m_Content = value; }
        }

        public RectTransform viewport
        {
            // With no viewport set, this stub creates a child named Viewport and keeps it, whereas
            // Unity returns null here and uses the scroll rect's own RectTransform as the view.
            get { return m_Viewport != null ? m_Viewport : (m_Viewport = Child("Viewport")); }
            set { m_Viewport = value; }
        }

        private RectTransform Child(string p_name)
        {
            var __child = new GameObject(p_name, typeof(RectTransform));
            __child.transform.SetParent(transform, false);
            return (RectTransform)__child.transform;
        }

        public Vector2 normalizedPosition
        {
            // In this stub the position is only a stored value that starts at (0, 1) and is not
            // tied to content or viewport, and setting it raises onValueChanged at once; Unity
            // works the position out from where the content sits, and setting it moves the
            // content.
            get { return m_NormalizedPosition; }
            set
            {
                if (m_NormalizedPosition == value)
                    return;
                m_NormalizedPosition = value;
                m_OnValueChanged?.Invoke(value);
            }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { normalizedPosition = new Vector2(m_NormalizedPosition.x, value); }
        }

        public void StopMovement()
        {
            velocity = Vector2.zero;
        }
    }
}
