/*
 * Holds the hub's fixed colours for strategy buttons, level text and mode-dependent panels. Byte
 * channel values are divided by 255 to get Unity's 0–1 floats; for example, 125f/255f gives about
 * 0.49. Each ModeAdjustedColor field is built once from three colours, and these mostly repeat the
 * button colours listed above them.
 */
using UnityEngine;

namespace Beltato
{
    public static class HUBColors
    {
        /// <summary>
        /// Each Normal/Selected pair gives a button its resting colour and its selected colour for
        /// Learn, Simulate and Apply.
        /// </summary>
        public static readonly Color LearnNormalStrategyButtonColor = new Color(0f, 125f/ 255f,  164f/ 255f, 1f);
        public static readonly Color LearnSelectedStrategyButtonColor = new Color(51f/ 255f, 151f/ 255f,  182f/ 255f, 1f);
        public static readonly Color SimulateNormalStrategyButtonColor = new Color(12f/ 255f, 66f/ 255f,  77f/ 255f, 1f);
        public static readonly Color SimulateSelectedStrategyButtonColor = new Color(58f/ 255f, 91f/ 255f,  97f/ 255f, 1f);
        public static readonly Color ApplyNormalStrategyButtonColor = new Color(38f/ 255f, 39f/ 255f,  41f/ 255f, 1f);
        public static readonly Color ApplySelectedStrategyButtonColor = new Color(72f/ 255f, 73f/ 255f,  77f/ 255f, 1f);

        public static readonly Color EnabledLevelTextColor = new Color(187f/ 255f, 208f/ 255f,  234f/ 255f, 1f);
        /// <summary>
        /// Disabled level text is grey, and 191f/255f gives it an alpha of about 0.75, so it is
        /// partly transparent.
        /// </summary>
        public static readonly Color DisabledLevelTextColor = new Color(159f/ 255f, 159f/ 255f,  159f/ 255f, 191f/ 255f);

        /// <summary>
        /// These three colours are, in order, LearnNormal, SimulateNormal and ApplyNormal from
        /// above. HighlightModeAdjustedColor repeats the three Selected colours in the same order.
        /// </summary>
        public static readonly ModeAdjustedColor SlideInPanelModeAdjustedColor =
            new ModeAdjustedColor(new Color(0f, 125f / 255f, 164f / 255f, 1.0f), 
                                        new Color(12f / 255f, 66f / 255f, 77f / 255f, 1.0f),
                                        new Color(38f / 255f, 39f / 255f, 41f / 255f, 1.0f));
        public static readonly ModeAdjustedColor HighlightModeAdjustedColor =
            new ModeAdjustedColor(new Color(51f / 255f, 151f / 255f, 182f / 255f, 1.0f),
                                        new Color(58f / 255f, 91f / 255f, 97f / 255f, 1.0f),
                                        new Color(72f / 255f, 73f / 255f, 77f / 255f, 1.0f));
        /// <summary>
        /// Only the first colour matches a button colour here; the other two are not used by any
        /// field above.
        /// </summary>
        public static readonly ModeAdjustedColor BackgroundStripesModeAdjustedColor =
            new ModeAdjustedColor(new Color(0f, 125f / 255f, 164f / 255f, 1.0f),
                                        new Color(65f / 255f, 89f / 255f, 115f / 255f, 1.0f),
                                        new Color(27f / 255f, 28f / 255f, 33f / 255f, 1.0f));
        public static readonly ModeAdjustedColor BackgroundExpandModeAdjustedColor =
            new ModeAdjustedColor(new Color(106f / 255f, 122f / 255f, 128f / 255f, 1.0f),
                                        new Color(13f / 255f, 66f / 255f, 78f / 255f, 1.0f),
                                        new Color(47f / 255f, 55f / 255f, 73f / 255f, 1.0f));
    }
}
