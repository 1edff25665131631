/*
 * Navigable UI text raising select and deselect events, each passing the event data and the
 * IUITextSelectable involved.
 */
using System;

using UnityEngine.EventSystems;

using Albeza.Utilities.Navigations;

namespace Albeza.Utilities
{
    public interface IUITextSelectable : IUIText, IUIElementNavigation
    {
        event Action<BaseEventData, IUITextSelectable> onSelect;
        event Action<BaseEventData, IUITextSelectable> onDeselect;
    }
}
