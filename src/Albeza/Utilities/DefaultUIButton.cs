/*
 * Extends Unity's Button so that selection and deselection are also raised as C# events, and hands
 * back the button itself as its Selectable for callers that hold only the interfaces.
 */
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Beltato.Hub;

namespace Albeza.Utilities
{
    /// <summary>
    /// A Unity button that the game's controllers reach through their interfaces.
    /// </summary>
    public class DefaultUIButton : Button, IButton, IButtonSelectable, IGameObject
    {
        public event Action<BaseEventData> onSelect;
        public event Action<BaseEventData> onDeselect;

        public Selectable selectable => this;

        public void SetActive(bool p_active)
        {
            gameObject.SetActive(p_active);
        }

        /// <summary>
        /// Base handling runs before the event, so listeners are called after Unity has processed
        /// the selection.
        /// </summary>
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
