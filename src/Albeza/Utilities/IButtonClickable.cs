/*
 * Exposes a Unity UI Button click event that can be read or replaced.
 */
using UnityEngine.UI;

namespace Albeza.Utilities
{
    public interface IButtonClickable
    {
        Button.ButtonClickedEvent onClick { get; set; }
    }
}
