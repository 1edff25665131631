/*
 * UI image that combines position, size and GameObject access with sprite, alpha, color and
 * enabled state.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IUIImage : IPosition2D, IDimensions2D, IGameObject
    {
        Sprite sprite { get; set; }
        float alpha { get; set; }
        Color imageColor { get; set; }

        bool enabled { get; set; }
    }
}
