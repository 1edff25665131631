/*
 * Maps a ModeType to an opaque background colour through one switch, with separate colours for
 * LEARN and SIMULATE.
 */
using UnityEngine;

namespace Beltato
{
    public static class BeltatoBackgroundColors
    {
        public static Color GetBackgroundColorByMode(ModeType p_mode)
        {
            switch(p_mode)
            {
                // Channels are floats in the 0–1 range, and the three-argument Color constructor
                // sets alpha to 1.
                case ModeType.LEARN: return new Color(0.14901960784313725f, 0.44313725490196076f, 0.5254901960784314f);
                case ModeType.SIMULATE: return new Color(0.03137254901960784f, 0.27450980392156865f, 0.3137254901960784f);
                default: /* COMPETE or NONE */ return new Color(0.13333333333333333f, 0.14509803921568629f, 0.19607843137254902f);
            }
        }
    }
}
