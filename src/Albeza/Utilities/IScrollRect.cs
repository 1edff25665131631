/*
 * Scroll view position exposed as a normalized Vector2 that can be read and written.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IScrollRect
    {
        Vector2 normalizedPosition { get; set; }
    }
}
