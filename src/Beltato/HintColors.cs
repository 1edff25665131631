/*
 * Fixed colour sets for the hint balloons, each a HintColorSet of background, border and text
 * colour, built once as static readonly values.
 */
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// The colour sets of the hint balloons: background, its border and the text.
    /// </summary>
    public static class HintColors
    {
        public struct HintColorSet
        {
            public Color background;
            public Color backgroundBorder;
            public Color text;

            public HintColorSet(Color p_background, Color p_backgroundBorder, Color p_text)
            {
                background = p_background;
                backgroundBorder = p_backgroundBorder;
                text = p_text;
            }
        }

        /// <summary>
        /// Channels are 0–255 values divided by 255, since Color takes floats from 0 to 1; the
        /// three-argument Color has alpha 1.
        /// </summary>
        public static readonly HintColorSet YellowHint = new HintColorSet(new Color(242 / 255f, 211 / 255f, 131 / 255f), new Color(0xD0 / 255f, 0xBE / 255f, 0x12 / 255f), Color.black);
        public static readonly HintColorSet BlueHint = new HintColorSet(new Color(0x00 / 255f, 0x4a / 255f, 0x97 / 255f), new Color(74f / 255f, 130f / 255f, 148f / 255f), Color.white);
        public static readonly HintColorSet GreenHint = new HintColorSet(new Color(0x02 / 255f, 0xC4 / 255f, 0x3D / 255f), new Color(0x02 / 255f, 0x94 / 255f, 0x2E / 255f), Color.white);
        /// <summary>
        /// Here the channels are given directly as 0–1 floats.
        /// </summary>
        public static readonly HintColorSet BlackHint = new HintColorSet(new Color(0.13f, 0.15f, 0.2f), Color.black, Color.white);
        /// <summary>
        /// The background is black at half alpha and the border has alpha 0, so no border shows.
        /// </summary>
        public static readonly HintColorSet TransparentBlackHint = new HintColorSet(new Color(0f, 0f, 0f, 0.5f), new Color(0f, 0f, 0f, 0f), Color.white);
    }
}
