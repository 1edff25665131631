using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Albeza.Utilities
{
    /// <summary>
    /// A Unity toggle that also tells apart a click (onToggleClick, with the new value) from a
    /// value set by code (onValueChanged only).
    /// </summary>
    public class DefaultUIToggle : Toggle, IToggle
    {
        public event Action<bool> onToggleClick;
        public event Action<BaseEventData> onSelect;
        public event Action<BaseEventData> onDeselect;

        public bool isToggled => isOn;

        public Selectable selectable => this;

        public override void OnPointerClick(PointerEventData p_eventData)
        {
            if (IsActive() && IsInteractable())
            {
                base.OnPointerClick(p_eventData);
                onToggleClick?.Invoke(isOn);
            }
        }

        public override void OnSelect(BaseEventData p_eventData)
        {
            base.OnSelect(p_eventData);
            onSelect?.Invoke(p_eventData);
        }

        public override void OnDeselect(BaseEventData p_eventData)
        {
            base.OnDeselect(p_eventData);
            onDeselect?.Invoke(p_eventData);
        }
    }
}
