/*
 * Gives portfolio colours in two forms: ModeAdjustedColor fields built from three fixed colours,
 * and a switch that returns one colour for a given mode. The parameterless GetColorByMode passes
 * the backend's current mode to the overload that takes a mode.
 */
using UnityEngine;

namespace Beltato
{
    public static class PortfolioColors
    {
        /// <summary>
        /// The first colour is opaque black and the last is white. Each of the three has alpha 1.
        /// </summary>
        public static readonly ModeAdjustedColor PortfolioTextModeAdjustedColor = new ModeAdjustedColor(
            new Color(0f, 0f, 0f),
            new Color(0.0627451f, 0.08627451f, 0.18431373f),
            new Color(1f, 1f, 1f));

        /// <summary>
        /// Reads the mode from BeltatoBackend.instance, so it must not be called before that
        /// instance exists.
        /// </summary>
        public static Color GetColorByMode()
        {
            return PortfolioColors.GetColorByMode(BeltatoBackend.instance.CurrentMode);
        }

        public static Color GetColorByMode(ModeType p_modeType)
        {
            switch (p_modeType)
            {
                // The LEARN and SIMULATE values equal HUBColors' LearnNormal and SimulateNormal
                // button colours; for example, 0.490196 is 125/255. The COMPETE value equals
                // CompetePortfolioColors' activated shape colour.
                case ModeType.LEARN: return new Color(0f, 0.49019607843137253f, 0.6431372549019608f);
                case ModeType.SIMULATE: return new Color(0.047058823529411764f, 0.25882352941176473f, 0.30196078431372547f);
                case ModeType.COMPETE: return new Color(0.7333333333333333f, 0.8156862745098039f, 0.9176470588235294f);
                // NONE or any unlisted mode returns pure red instead of a themed colour.
                default: return Color.red;
            }
        }

        public static readonly ModeAdjustedColor PortfolioCumReturnModeAdjustedColor = new ModeAdjustedColor(
            new Color(0.827451f, 0.88235295f, 0.92941177f, 1f),
            new Color(0.57254905f, 0.7294118f, 0.78039217f, 1f),
            new Color(0.17254902f, 0.20784314f, 0.25490198f, 1f));
        public static readonly Color PercentageNeutralUnrealizedGainTextColor =
            new Color(1f, 1f, 1f);
        /// <summary>
        /// Each channel is 200/255, about 0.78, so this is an opaque light grey.
        /// </summary>
        public static readonly Color GainLossNeutralUnrealizedGainTextColor =
            new Color(200f / 255f, 200f / 255f, 200f / 255f);
    }
}
