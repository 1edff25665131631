/*
 * Holds fixed colours for portfolio shapes and their info text in activated, selected and
 * deactivated states, exposed as readonly statics that are built once.
 */
using UnityEngine;

namespace Beltato
{
    public static class CompetePortfolioColors
    {
        /// <summary>
        /// Activated and selected shapes share one light colour, which SelectedInfoColor also uses;
        /// the deactivated shape and info colours are equal to each other.
        /// </summary>
        public static readonly Color ActivatedShapeColor = new Color(
            0.7333333333333333f,
            0.8156862745098039f,
            0.9176470588235294f);
        public static readonly Color SelectedShapeColor = new Color(
            0.7333333333333333f,
            0.8156862745098039f,
            0.9176470588235294f);
        public static readonly Color DeactivatedShapeColor = new Color(
            0.36470588235294116f,
            0.4392156862745098f,
            0.4980392156862745f);
        /// <summary>
        /// Activated info text is opaque black, because the three-argument constructor leaves alpha
        /// at 1.
        /// </summary>
        public static readonly Color ActivatedInfoColor = new Color(
            0f,
            0f,
            0f);
        public static readonly Color SelectedInfoColor = new Color(
            0.7333333333333333f,
            0.8156862745098039f,
            0.9176470588235294f);
        public static readonly Color DeactivatedInfoColor = new Color(
            0.36470588235294116f,
            0.4392156862745098f,
            0.4980392156862745f);
    }
}
