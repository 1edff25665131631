using System;

using UnityEngine;

using Albeza.Utilities.Navigations;

namespace Albeza.Utilities
{
    /// <summary>
    /// isToggled reports the toggle state, and onToggleClick passes the new state.
    /// </summary>
    public interface IToggle : IButtonSelectable
    {
        /// <summary>
        /// Retorna se o toggle em questão está selecionado
        /// </summary>
        bool isToggled { get; }

        /// <summary>
        /// Action que é disparada ao clicar no Toggle
        /// </summary>
        event Action<bool> onToggleClick;
    }
}
