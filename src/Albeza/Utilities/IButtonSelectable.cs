using System;

using UnityEngine.EventSystems;

namespace Albeza.Utilities
{


    /// <summary>
    /// Exposes the Unity Selectable so that it can take part in navigation.
    /// </summary>
    public interface IButtonSelectable : ISelectable
    {
        /// <summary>
        /// Action que é disparada ao selecionar o Toggle
        /// </summary>
        event Action<BaseEventData> onSelect;

        /// <summary>
        /// Action que é disparada ao deselecionar o Toggle
        /// </summary>
        event Action<BaseEventData> onDeselect;

        UnityEngine.UI.Selectable selectable { get; }
    }
}
