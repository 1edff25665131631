/*
 * Turns a period's state into the background and text colours for the period slide bar. Each call
 * returns a new struct, and its two fields are always set to the same colour.
 */
using UnityEngine;

namespace Beltato
{
    public static class PeriodSlideBarColors
    {
        public static PeriodSlideBar.PeriodColorsStruct GetPeriodColor(PeriodData.PeriodStateType p_state)
        {
            PeriodSlideBar.PeriodColorsStruct periodColors = new PeriodSlideBar.PeriodColorsStruct();
            // SELECTED is opaque white, ACTIVATED is half-transparent white and DEACTIVATED is
            // half-transparent black. Any other state leaves both fields at their default values.
            switch(p_state)
            {
                case PeriodData.PeriodStateType.SELECTED:
                    periodColors.background = new Color(1f, 1f, 1f, 1f);
                    periodColors.text = new Color(1f, 1f, 1f, 1f);
                    break;
                case PeriodData.PeriodStateType.ACTIVATED:
                    periodColors.background = new Color(1f, 1f, 1f, 0.5f);
                    periodColors.text = new Color(1f, 1f, 1f, 0.5f);
                    break;
                case PeriodData.PeriodStateType.DEACTIVATED:
                    periodColors.background = new Color(0f, 0f, 0f, 0.5f);
                    periodColors.text = new Color(0f, 0f, 0f, 0.5f);
                    break;
            }
            return periodColors;
        }
    }
}
