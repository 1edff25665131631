/*
 * Builds the colour sets for an information card: four line colours (text, label, first value,
 * second value) and a text/background pair. Each set is chosen by a ModeType switch. Every call
 * creates a new struct instance and fills it field by field, so the values are never shared or
 * cached. The parameterless overloads just pass the current mode on to the overloads that take a
 * mode.
 */
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Information card colours; the parameterless overloads read the current mode from
    /// BeltatoBackend.instance.
    /// </summary>
    public static class InformationPanelColors
    {
        public static InfoCardInformationPanel.LineColorsStruct GetLineColorsByMode()
        {
            return GetLineColorsByMode(BeltatoBackend.instance.CurrentMode);
        }

        /// <summary>
        /// Any value other than LEARN, SIMULATE or COMPETE, NONE included, falls to the default and
        /// gets the all-white set.
        /// </summary>
        public static InfoCardInformationPanel.LineColorsStruct GetLineColorsByMode(ModeType p_modeType)
        {
            switch(p_modeType)
            {
                case ModeType.LEARN: return GetLearnColors();
                case ModeType.SIMULATE: return GetSimulateColors();
                case ModeType.COMPETE: return GetCompeteColors();
                default: return GetNoneColors();
            }
        }

        public static InfoCardInformationPanel.BeltaToColorsStruct GetBeltaToColorsByMode()
        {
            return GetBeltaToColorsByMode(BeltatoBackend.instance.CurrentMode);
        }

        public static InfoCardInformationPanel.BeltaToColorsStruct GetBeltaToColorsByMode(ModeType p_modeType)
        {
            InfoCardInformationPanel.BeltaToColorsStruct beltaToColorsStruct = new InfoCardInformationPanel.BeltaToColorsStruct();
            // This switch has no default, so NONE or any other unlisted mode returns the struct
            // with its fields left at their default values.
            switch(p_modeType)
            {
                case ModeType.LEARN:
                {
                    beltaToColorsStruct.colorText = new Color(245f/255f, 249f/255f, 251f/255f);
                    beltaToColorsStruct.colorBackground = new Color(65f/255f, 89f/255f, 115f/255f);
                    break;
                }
                // SIMULATE uses exactly the same pair as LEARN.
                case ModeType.SIMULATE:
                {
                    beltaToColorsStruct.colorText = new Color(245f/255f, 249f/255f, 251f/255f);
                    beltaToColorsStruct.colorBackground = new Color(65f/255f, 89f/255f, 115f/255f);
                    break;
                }
                case ModeType.COMPETE:
                {
                    // The COMPETE background (49,64,83) is the same colour as the COMPETE line
                    // label below.
                    beltaToColorsStruct.colorText = new Color(182f/255f, 203f/255f, 229f/255f);
                    beltaToColorsStruct.colorBackground = new Color(49f/255f, 64f/255f, 83f/255f);
                    break;
                }
            }
            return beltaToColorsStruct;
        }

        /// <summary>
        /// Learn and Simulate use the same dark text colour and differ only in their light label
        /// and value shades. The three shades get lighter from label to second value.
        /// </summary>
        private static InfoCardInformationPanel.LineColorsStruct GetLearnColors()
        {
            InfoCardInformationPanel.LineColorsStruct lineColorsStruct = new InfoCardInformationPanel.LineColorsStruct();
            lineColorsStruct.colorText = new Color(66f/255f, 90f/255f, 116f/255f);
            lineColorsStruct.colorLabel = new Color(172f/255f, 194f/255f, 212f/255f);
            lineColorsStruct.colorFirstValue = new Color(194f/255f, 213f/255f, 227f/255f);
            lineColorsStruct.colorSecondValue = new Color(217f/255f, 233f/255f, 242f/255f);
            return lineColorsStruct;
        }

        private static InfoCardInformationPanel.LineColorsStruct GetSimulateColors()
        {
            InfoCardInformationPanel.LineColorsStruct lineColorsStruct = new InfoCardInformationPanel.LineColorsStruct();
            lineColorsStruct.colorText = new Color(66f/255f, 90f/255f, 116f/255f);
            lineColorsStruct.colorLabel = new Color(166f/255f, 198f/255f, 209f/255f);
            lineColorsStruct.colorFirstValue = new Color(172f/255f, 205f/255f, 215f/255f);
            lineColorsStruct.colorSecondValue = new Color(178f/255f, 212f/255f, 222f/255f);
            return lineColorsStruct;
        }

        private static InfoCardInformationPanel.LineColorsStruct GetCompeteColors()
        {
            InfoCardInformationPanel.LineColorsStruct lineColorsStruct = new InfoCardInformationPanel.LineColorsStruct();
            lineColorsStruct.colorText = new Color(187f/255f, 208f/255f, 234f/255f);
            // The divisor here is the int 255, but because 83f is a float the division is still
            // done in floating point, giving the same result as 255f.
            lineColorsStruct.colorLabel = new Color(49f / 255f, 64f / 255f, 83f / 255);
            lineColorsStruct.colorFirstValue = new Color(47f/255f, 59f/255f, 75f/255f);
            lineColorsStruct.colorSecondValue = new Color(44f/255f, 53f/255f, 66f/255f);
            return lineColorsStruct;
        }

        /// <summary>
        /// Gives plain white for all four roles. This set is returned only through the default
        /// branch.
        /// </summary>
        private static InfoCardInformationPanel.LineColorsStruct GetNoneColors()
        {
            InfoCardInformationPanel.LineColorsStruct lineColorsStruct = new InfoCardInformationPanel.LineColorsStruct();
            lineColorsStruct.colorText = new Color(1f, 1f, 1f);
            lineColorsStruct.colorLabel = new Color(1f, 1f, 1f);
            lineColorsStruct.colorFirstValue = new Color(1f, 1f, 1f);
            lineColorsStruct.colorSecondValue = new Color(1f, 1f, 1f);
            return lineColorsStruct;
        }
    }
}
