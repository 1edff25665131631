/*
 * Sprite renderer with a write-only sprite and an enabled flag that can be read.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface ISpriteRenderer
    {
        Sprite sprite { set; }
        bool enabled { get; set; }
    }

}
