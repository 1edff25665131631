/*
 * Wraps a Unity Selectable; the neighbours in four directions, which are also INavigation, and the
 * navigation mode are write-only.
 */
using UnityEngine.UI;

namespace Albeza.Utilities.Navigations
{
    public interface INavigation
    {
        UnityEngine.UI.Selectable selectable { get; }

        INavigation selectOnUp { set; }
        INavigation selectOnDown { set; }
        INavigation selectOnLeft { set; }
        INavigation selectOnRight { set; }

        Navigation.Mode mode { set; }
    }
}
