/*
 * Holds the leaderboard colours: mutable static fields for rows and for positive, neutral and
 * negative values, plus small functions that pick one of two colours from a flag. Color values
 * stored in Color32 fields, and Color32 values returned as Color, pass through Unity's implicit
 * conversion between float 0–1 channels and byte 0–255 channels.
 */
using UnityEngine;

namespace Beltato
{
    public static class LeaderboardsColors
    {
        public static Color32 colorPlayer = new Color32(0, 74, 153, 255);
        /// <summary>
        /// These are Color values assigned to Color32 fields, so each channel is scaled to a byte
        /// when the field is set. Alpha 1 becomes 255.
        /// </summary>
        public static Color32 colorPositive = new Color(0.00784314f, 0.769324f, 0.239216f);
        public static Color32 colorNeutral = new Color(0.733333f, 0.815686f, 0.917647f);
        public static Color32 colorNegative = new Color(1, 0.282353f, 0.282353f);

        public static class InfoCard
        {
            public static Color32 colorText = new Color32(178, 198, 233, 255);
            public static Color32 colorDisabledText = new Color32(51, 55, 71, 255);
        }


        public static Color GetToggleColor(bool p_value)
        {
            return p_value ? new Color(0.73333333f, 0.81568627f, 0.91764706f)
                           : new Color(0.105882354f, 0.10980392f, 0.12941177f);
        }

        public static Color GetToggleHeaderColor(bool p_value)
        {
            return p_value ? new Color(0.73333333f, 0.81568627f, 0.91764706f)
                           : new Color(0.21960784f, 0.23529412f, 0.30980393f);
        }

        /// <summary>
        /// Returns the inverse of GetToggleColor: true gives the dark colour and false gives the
        /// light one, so the label stands out against the toggle's own colour.
        /// </summary>
        public static Color GetToggleLabelColor(bool p_value)
        {
            return LeaderboardsColors.GetToggleColor(!p_value);
        }

        public static Color GetLeaderboardLineColor(bool p_isDark)
        {
            // The Color32 result is converted back to a float Color; for example, 31 becomes about
            // 0.12.
            return p_isDark ? new Color32(31, 35, 45, 255)
                            : new Color32(37, 42, 54, 255);
        }

        public static Color GetLeaderboardPageBusinessObjectColor(bool p_isPlayer)
        {
            return p_isPlayer ? new Color32(0x09, 0x4C, 0x97, 255)
                              : new Color32(0xBB, 0xD0, 0xEA, 255);
        }
    }
}
