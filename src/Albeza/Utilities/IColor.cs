/*
 * Anything with a Unity Color that can be read and written.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IColor
    {
        Color color { get; set; }
    }
}
