/*
 * Maps an app mode (ModeType) to the colors and materials the UI draws with. Colors holds per-mode
 * switches for backgrounds, headers and body elements, while small static classes group fixed
 * colors or ModeAdjustedColor instances by screen area. ModeAdjustedColor, MaterialMatchedToMode
 * and several parameterless helpers read BeltatoBackend.instance.CurrentMode, so the backend must
 * exist before they are called; the overloads that take a ModeType do not read it. Values built as
 * Color32 from bytes are returned as Color, so each byte is divided by 255, e.g. 128 becomes about
 * 0.502.
 */
using UnityEngine;
using UnityEngine.Events;
using System;

namespace Beltato
{
    /// <summary>
    /// Methods here keep no state and build a new value on each call. Where a switch has a default
    /// branch, COMPETE and any other mode without its own case, such as ACTIVITY, fall into it and
    /// take that branch's color.
    /// </summary>
    public static class Colors 
    {
        public static Color background(ModeType p_mode)
        {
            switch (p_mode)
            {
                
                case ModeType.LEARN:
                {
                    // Returned as Color, the bytes 76, 126, 143 become about 0.298, 0.494 and
                    // 0.561.
                    return new Color32(76, 126, 143, 255);
                }
                case ModeType.SIMULATE:
                {
                    return new Color32(26, 80, 89, 255);
                }
                
                // COMPETE shares the default branch, so ACTIVITY and any other mode get this same
                // background.
                case ModeType.COMPETE:
                default:
                {
                    return new Color32(34, 38, 48, 255);
                }
            }
        }

        public static Color ui_background(ModeType p_menuTabType)
        {
            switch (p_menuTabType)
            {
                // Only LEARN and SIMULATE have their own case here; COMPETE, ACTIVITY and every
                // other mode fall to this default and get black.
                default:
                {
                    return Color.black;
                }
                case ModeType.LEARN:
                {
                    return new Color32(47, 111, 133, 255);
                }
                case ModeType.SIMULATE:
                {
                    return new Color32(12, 66, 78, 255);
                }
            }
        }

        /// <summary>
        /// Gives the same result as ui_header_button and ui_header_toggle_highlight for every mode:
        /// white for LEARN and SIMULATE, otherwise the RGB bytes 187, 208, 233.
        /// </summary>
        public static Color ui_header_text(ModeType p_menuTabType)
        {
            switch (p_menuTabType)
            {
                case ModeType.LEARN:
                case ModeType.SIMULATE:
                {
                    return Color.white;
                }
                case ModeType.COMPETE:
                default:
                {
                    return new Color32(187, 208, 233, 255);
                }
            }
        }

        public static Color ui_header_button(ModeType p_menuTabType)
        {
            switch (p_menuTabType)
            {
                case ModeType.LEARN:
                case ModeType.SIMULATE:
                {
                    return Color.white;
                }
                case ModeType.COMPETE:
                default:
                {
                    return new Color32(187, 208, 233, 255);
                }
            }
        }

        /// <summary>
        /// Ignores p_menuTabType and returns black for every mode.
        /// </summary>
        public static Color ui_header_button_text(ModeType p_menuTabType)
        {
            return Color.black;
        }

        /// <summary>
        /// Unlike the other header helpers, each of the three named modes gets its own toggle color
        /// here.
        /// </summary>
        public static Color ui_header_toggle(ModeType p_menuTabType)
        {
            switch (p_menuTabType)
            {
                case ModeType.LEARN:
                {
                    return new Color32(135, 199, 214, 255);
                }
                case ModeType.SIMULATE:
                {
                    return new Color32(106, 186, 186, 255);
                }
                case ModeType.COMPETE:
                default:
                {
                    return new Color32(95, 109, 135, 255);
                }
            }
        }

        public static Color ui_header_toggle_highlight(ModeType p_menuTabType)
        {
            switch (p_menuTabType)
            {
                case ModeType.LEARN:
                case ModeType.SIMULATE:
                {
                    return Color.white;
                }
                case ModeType.COMPETE:
                default:
                {
                    return new Color32(187, 208, 233, 255);
                }
            }
        }

        /// <summary>
        /// LEARN's bytes reappear as ui_body_element_text_highlight's LEARN color, and the default
        /// bytes as its default color.
        /// </summary>
        public static Color ui_body_element_background(ModeType p_menuTab)
        {
            switch (p_menuTab)
            {
                case ModeType.LEARN:
                {
                    return new Color32(98, 160, 185, 255);
                }
                case ModeType.SIMULATE:
                {
                    return new Color32(63, 103, 115, 255);
                }
                case ModeType.COMPETE:
                default:
                {
                    return new Color32(48, 54, 73, 255);
                }
            }
        }

        /// <summary>
        /// Color32(255, 255, 255, 255) converts to the same value as Color.white, so this matches
        /// ui_header_toggle_highlight in every mode; listing ACTIVITY next to COMPETE leads to the
        /// same branch the default would.
        /// </summary>
        public static Color ui_body_element_background_highlight(ModeType p_menuTab)
        {
            switch (p_menuTab)
            {
                case ModeType.LEARN:
                case ModeType.SIMULATE:
                {
                    return new Color32(255, 255, 255, 255);
                }
                case ModeType.COMPETE:
                case ModeType.ACTIVITY:
                default:
                {
                    return new Color32(187, 208, 233, 255);
                }
            }
        }

        public static Color ui_body_element_text(ModeType p_menuTab, bool p_opacity = false)
        {
            // p_opacity picks the alpha byte: true gives 128, about 0.502 after conversion to
            // Color, and false gives full 255; the RGB depends only on the mode.
            var __alpha = p_opacity ? (byte)128 : (byte)255;
            switch (p_menuTab)
            {
                case ModeType.LEARN:
                case ModeType.SIMULATE:
                {
                    return new Color32(255, 255, 255, __alpha);
                }
                // COMPETE has no case here, so it takes this branch together with ACTIVITY and any
                // other mode.
                case ModeType.ACTIVITY:
                default:
                {
                    return new Color32(187, 208, 233, __alpha);
                }
            }
        }

        public static Color ui_body_element_text_highlight(ModeType p_menuTab, bool p_opacity = false)
        {
            // Same alpha rule as ui_body_element_text, so a highlighted and a plain label dim
            // together when p_opacity is true.
            var __alpha = p_opacity ? (byte)128 : (byte)255;
            switch (p_menuTab)
            {
                case ModeType.LEARN:
                {
                    return new Color32(98, 160, 185, __alpha);
                }
                case ModeType.SIMULATE:
                {
                    return new Color32(64, 106, 114, __alpha);
                }
                case ModeType.ACTIVITY:
                default:
                {
                    return new Color32(48, 54, 73, __alpha);
                }
            }
        }

        /// <summary>
        /// Does not depend on the mode; only the alpha changes with p_opacity, 128 or 255.
        /// </summary>
        public static Color ui_body_element_text_locked(bool p_opacity = false)
        {
            var __alpha = p_opacity ? (byte)128 : (byte)255;
            return new Color32(255,255,177,__alpha);
        }
    }

    /// <summary>
    /// [Serializable] lets Unity store the three materials below inside whatever component holds
    /// this object, so they are assigned in the inspector.
    /// </summary>
    [Serializable]
    public class MaterialMatchedToMode
    {
        [SerializeField] private Material ApplyModeMaterial;
        [SerializeField] private Material LearnModeMaterial;
        [SerializeField] private Material SimulateModeMaterial;

        /// <summary>
        /// Reads the current mode from BeltatoBackend.instance, so the backend must exist before
        /// this is called.
        /// </summary>
        public Material MaterialByMode()
        {
            return MaterialByMode(BeltatoBackend.instance.CurrentMode);
        }

        /// <summary>
        /// LEARN and SIMULATE get their own material; COMPETE and any other mode fall to
        /// ApplyModeMaterial. A field left unassigned in the inspector is returned as null.
        /// </summary>
        public Material MaterialByMode(ModeType p_mode)
        {
            switch (p_mode)
            {
                case ModeType.LEARN:
                {
                    return LearnModeMaterial;
                }
                case ModeType.SIMULATE:
                {
                    return SimulateModeMaterial;
                }
                default:
                {
                    return ApplyModeMaterial;
                }
            }
        }
    }

    /// <summary>
    /// Holds one color per mode in a three-slot array and picks a slot by casting the ModeType to
    /// int. The constructor puts p_learn in slot 0, p_simulate in 1 and p_apply in 2, so a mode
    /// gets the matching argument only when its enum value equals that slot.
    /// </summary>
    public class ModeAdjustedColor
    {
        private Color[] _arrayColors;

        public ModeAdjustedColor(Color p_learn, Color p_simulate, Color p_apply)
        {
            // The array is sized for exactly three modes here and is never resized or reassigned
            // afterwards.
            _arrayColors = new Color[3];
            _arrayColors[0] = p_learn;
            _arrayColors[1] = p_simulate;
            _arrayColors[2] = p_apply;
        }

        /// <summary>
        /// Reads the backend's current mode, so BeltatoBackend.instance must exist before this is
        /// called.
        /// </summary>
        public Color ColorByMode()
        {
            return ColorByMode(BeltatoBackend.instance.CurrentMode);
        }

        /// <summary>
        /// No switch or bounds check: a mode whose integer value is below 0 or above 2 makes the
        /// array access throw IndexOutOfRangeException.
        /// </summary>
        public Color ColorByMode(ModeType p_whichMode)
        {
            return _arrayColors[(int)p_whichMode];
        }
    }


    public static class SecurityInfoCardColors
    {
        /// <summary>
        /// Hex components are divided by 255f to reach the 0..1 range Color expects, e.g. 0xBA /
        /// 255f is about 0.729; the three-argument Color constructor sets alpha to 1.
        /// </summary>
        public static readonly ModeAdjustedColor InfoLabelModeAdjustedColor = new ModeAdjustedColor(new Color(0.2f, 0.2f, 0.2f)             ,                 //Learn 
                                                                                                    new Color(0.117647059f, 0.117647059f, 0.117647059f),  //Simulate                        
                                                                                                    new Color(0xBA / 255f, 0xD0 / 255f, 0xED / 255f));    //Apply
        /// <summary>
        /// Learn and Simulate share one RGB value; only the Apply slot differs.
        /// </summary>
        public static readonly ModeAdjustedColor GridLabelGreenModeAdjustedColor = new ModeAdjustedColor(new Color(0x02 / 255f, 0x94 / 255f, 0x2E / 255f, 1f),   //Learn 
                                                                                                        new Color(0x02 / 255f, 0x94 / 255f, 0x2E / 255f, 1f),   //Simulate         
                                                                                                        new Color(0x02 / 255f, 0xC4 / 255f, 0x3D / 255f, 1f));  //Apply
        /// <summary>
        /// All three slots hold the same colors as CardButtonPlaybackColor, slot for slot.
        /// </summary>
        public static readonly ModeAdjustedColor GridLabelRedModeAdjustedColor = new ModeAdjustedColor(new Color(0xA1 / 255f, 0x2E / 255f, 0x25 / 255f, 1f),    //Learn
                                                                                                      new Color(0xA1 / 255f, 0x2E / 255f, 0x25 / 255f, 1f),    //Simulate
                                                                                                      new Color(0xDE / 255f, 0x43 / 255f, 0x38 / 255f, 1f));   //Apply
    }

    public static class InfoCardColors
    {
        /// <summary>
        /// Returns the background color of the used InfoCard by the Current App Mode
        /// </summary>
        public static Color GetBackgroundColorByMode()
        {
            // Forwards BeltatoBackend.instance.CurrentMode to the overload, so the backend must
            // exist first.
            return GetBackgroundColorByMode(BeltatoBackend.instance.CurrentMode);
        }

        public static Color GetBackgroundShadowDefaultColor()
        {
            // Mode-independent: each RGB channel is 150 / 255, about 0.588, with alpha 1.
            return new Color(150f / 255f, 150f / 255f, 150f / 255f);
        }

        public static Color GetBackgroundColorByMode(ModeType p_currentMode)
        {
            // Starts as black and is replaced only for LEARN, SIMULATE or COMPETE, so ACTIVITY and
            // any other mode get black.
            var __color = Color.black;

            switch(p_currentMode)
            {
                case ModeType.LEARN:
                    // 0xF5, 0xF9 and 0xFB divided by 255 give about 0.961, 0.976 and 0.984.
                    __color = new Color(0xF5 / 255f, 0xF9 / 255f, 0xFB / 255f);
                break;

                case ModeType.SIMULATE:
                    __color = new Color(0x7F / 255f, 0xA6 / 255f, 0xB3 / 255f);
                break;

                case ModeType.COMPETE:
                    __color = new Color(0x23 / 255f, 0x25 / 255f, 0x2B / 255f);
                break;
            }

            return __color;
        }
    }

    public static class SecurityGroupColors
    {
        /// <summary>
        /// Only the Simulate entry uses the three-argument constructor; its alpha is still 1, like
        /// the other two.
        /// </summary>
        public static readonly ModeAdjustedColor SecurityGroupColor = new ModeAdjustedColor(new Color(0x00 / 255f, 0x7D / 255f, 0xA4 / 255f, 1f), //Learn
                                                                                            new Color(0x0C / 255f,0x42 / 255f,0x4D / 255f), //Simulate
                                                                                            new Color(0xBB / 255f, 0xD0 / 255f, 0xEA / 255f, 1f)); //Apply
    }

    /// <summary>
    /// Fixed colors for every mode; unlike the ModeAdjustedColor fields they never read the
    /// backend.
    /// </summary>
    public static class GridColors
    {
        /// <summary>
        /// Same RGB bytes as the Apply slot of GridLabelGreenModeAdjustedColor.
        /// </summary>
        public static readonly Color LongPositionColor = new Color(0x02 / 255f, 0xC4 / 255f, 0x3D / 255f, 1f);
        /// <summary>
        /// 255 / 255f is exactly 1, so the red channel is at full strength.
        /// </summary>
        public static readonly Color ShortPositionColor = new Color(255 / 255f, 0x43 / 255f, 0x38 / 255f, 1f);

        public static readonly Color LongPositionUnrealizedGainColor = new Color(0x03 / 255f, 0xF0 / 255f, 0x4A / 255f, 1f);
        /// <summary>
        /// Same RGB bytes as the Learn and Simulate slots of GridLabelRedModeAdjustedColor.
        /// </summary>
        public static readonly Color ShortPositionUnrealizedGainColor = new Color(0xA1 / 255f, 0x2E / 255f, 0x25 / 255f, 1f);

        /// <summary>
        /// 200f / 255f is about 0.784; red and blue are 0 and alpha defaults to 1.
        /// </summary>
        public static readonly Color PositiveUnrealizedGainTextColor = new Color(0f, 200f/255f, 0f);
        public static readonly Color NegativeUnrealizedGainTextColor = new Color(255f/255f, 86f/255f, 86f/255f);
    }

    public static class TimeSliderColors
    {
        /// <summary>
        /// Always reads BeltatoBackend.instance.CurrentMode and has no ModeType overload. RGB stays
        /// 60, 60, 60 and only alpha changes: 100 for SIMULATE (about 0.39 as a Color), 85 for
        /// LEARN (about 0.33), and 255 for COMPETE and every other mode. It returns Color32, so a
        /// caller that needs a Color gets the divide-by-255 conversion.
        /// </summary>
        public static Color32 GetHandlerSelectButtonColorByMode()
        {
            switch(BeltatoBackend.instance.CurrentMode)
            {
                case ModeType.SIMULATE:
                    return new Color32(60, 60, 60, 100);

                case ModeType.LEARN:
                    return new Color32(60, 60, 60, 85);

                case ModeType.COMPETE:
                    return new Color32(60, 60, 60, (byte)255);

                default :
                    return new Color32(60, 60, 60, (byte)255);
            }
        }

        /// <summary>
        /// Learn and Simulate share one color; every slot has alpha 0.9.
        /// </summary>
        public static readonly ModeAdjustedColor ReticleAdjustedColor = new ModeAdjustedColor(new Color(74f / 255f, 130f / 255f, 148f / 255f, 0.9f),   //Learn
                                                                                              new Color(74f / 255f, 130f / 255f, 148f / 255f, 0.9f),  //Simulate
                                                                                              new Color(47f / 255f, 55f / 255f, 73f / 255f, 0.9f));  //Apply
    }

    public static class EquityColors
    {
        /// <summary>
        /// Learn is black and Apply white; Simulate gets 16, 22 and 47 each divided by 255.
        /// </summary>
        public static readonly ModeAdjustedColor EquityTextModeAdjustedColor = new ModeAdjustedColor(Color.black,                                    //Learn
                                                                                                     new Color(16f / 255f, 22f / 255f, 47f / 255f), //Simulate
                                                                                                     Color.white);                                  //Apply

        public static readonly Color EquitySandboxTextColor = Color.black;

        /// <summary>
        /// Because the BusinessObjectColor is a int and the BusinessObject colors is a predefined set,
        /// It is used converted to index to access this array directly and avoid Color Switches for each BusinessObject.
        /// </summary>
        private static readonly Color _blue = new Color(0x00 / 255f, 0x4a / 255f, 0x97 / 255f);
        private static readonly Color _cyan = new Color(185f / 255f, 206f / 255f, 149f / 255f);
        /// <summary>
        /// The numerators are ints but the 255f divisor makes each division floating-point, so 133
        /// / 255f is about 0.522 rather than 0.
        /// </summary>
        private static readonly Color _purple = new Color(133 / 255f, 71 / 255f, 173 / 255f);
        private static readonly Color _magenta = new Color(248f / 255f, 167f / 255f, 215f / 255f);
        private static readonly Color _orange = new Color(255 / 255f, 161 / 255f, 104 / 255f);
        private static readonly Color _yellow = new Color(242 / 255f, 211 / 255f, 131 / 255f);
        private static readonly Color _brown = new Color(109 / 255f, 93 / 255f, 53 / 255f);

        /// <summary>
        /// The enum's integer value is used as the index, so reordering this array or the enum
        /// changes which color each value maps to.
        /// </summary>
        private static readonly Color[] _businessObjectColors = new Color[]
        {
            _orange, _cyan, _brown, _blue, _purple, _yellow, _magenta
        };

        public static Color ConvertBusinessObjectColorToColor(BusinessObjectColor p_businessObjectColor)
        {
            // Casts the enum to int and indexes the seven-entry array directly; a value outside
            // 0..6 throws IndexOutOfRangeException.
            return EquityColors._businessObjectColors[(int)p_businessObjectColor];
        }
    }

    public static class SandboxViewColors
    {
        public static readonly ModeAdjustedColor TopPanelElementAdjustedColor = new ModeAdjustedColor(Color.black,                                                         //Learn
                                                                                                      Color.white,                                                          //Simulate
                                                                                                      new Color(0xBB / 255f, 0xD0 / 255f, 0xEA / 255f, 1f));               //Apply
    }

    public static class StackedTileColors
    {
        /// <summary>
        /// Simulate and Apply both get white; only Learn differs.
        /// </summary>
        public static readonly ModeAdjustedColor CompanyNameTextModeAdjustedColor = new ModeAdjustedColor(Color.black,                                                         //Learn
                                                                                                           Color.white,                                                       //Simulate
                                                                                                           Color.white);                                                      //Apply
    }

    public static class FrontViewColors
    {
        /// <summary>
        /// Holds the same three colors as SandboxViewColors.TopPanelElementAdjustedColor, but as a
        /// separate instance.
        /// </summary>
        public static readonly ModeAdjustedColor TopPanelElementAdjustedColor = new ModeAdjustedColor(Color.black,                                                         //Learn
                                                                                                      Color.white,                                                          //Simulate
                                                                                                      new Color(0xBB / 255f, 0xD0 / 255f, 0xEA / 255f, 1f));               //Apply
    }
    
    public static class CardColors
    {
        /// <summary>
        /// Mode-independent; Color32(0, 0, 0, 255) converts to the same value as Color.black.
        /// </summary>
        public static readonly Color CardRulerSandboxColor = new Color32(0, 0, 0, 255);

        public static readonly ModeAdjustedColor CardDateTextModeAdjustedColor = new ModeAdjustedColor(Color.black,                                                         //Learn 
                                                                                                       Color.white,                                                         //Simulate
                                                                                                       new Color(0xBB / 255f, 0xD0 / 255f, 0xEA / 255f, 1f));              //Apply

        /// <summary>
        /// Black for Learn and Simulate, white for Apply.
        /// </summary>
        public static readonly ModeAdjustedColor CardRulerFrontViewColor = new ModeAdjustedColor(Color.black,                                                               //Learn
                                                                                                  Color.black,                                                               //Simulate
                                                                                                  Color.white);                                                              //Apply
        
        public static readonly ModeAdjustedColor CardButtonPlaybackColor = new ModeAdjustedColor(new Color(0xA1 / 255f, 0x2E / 255f, 0x25 / 255f, 1f),              //Learn
                                                                                                new Color(0xA1 / 255f, 0x2E / 255f, 0x25 / 255f, 1f),              //Simulate
                                                                                                new Color(0xDE / 255f, 0x43 / 255f, 0x38 / 255f, 1f));             //Apply 

        /// <summary>
        /// Holds the same three colors as CardButtonPlaybackColor, in a separate instance.
        /// </summary>
        public static readonly ModeAdjustedColor CardButtonPlaybackDisabledColor = new ModeAdjustedColor(new Color(0xA1 / 255f, 0x2E / 255f, 0x25 / 255f, 1f),        //Learn
                                                                                                         new Color(0xA1 / 255f, 0x2E / 255f, 0x25 / 255f, 1f),        //Simulate
                                                                                                         new Color(0xDE / 255f, 0x43 / 255f, 0x38 / 255f, 1f));       //Apply 


        /// <summary>
        /// Reads the backend's current mode and forwards it to the overload below.
        /// </summary>
        public static Color GetBackgroundColorByMode()
        {
            return GetBackgroundColorByMode(BeltatoBackend.instance.CurrentMode);
        }

        public static Color GetBackgroundColorByMode(ModeType p_modeType)
        {
            // Stays black for ACTIVITY and any other mode, since the default branch leaves it
            // unchanged.
            var __color = Color.black;

            switch(p_modeType)
            {
                case ModeType.LEARN:
                // Each named mode's color here has the same RGB bytes as the first stripe
                // GetStrippedBackgroundColors returns for that mode.
                __color = new Color(0xFC / 255f, 0xFD / 255f, 0xFF / 255f);
                break;

                case ModeType.SIMULATE:
                __color = new Color(0x60 / 255f, 0x86 / 255f, 0x99 / 255f);
                break;

                case ModeType.COMPETE:
                __color = new Color(0x29 / 255f, 0x2C / 255f, 0x35 / 255f);
                break;

                default:
                break;
            }

            return __color;
        }

        /// <summary>
        /// Mode-independent pair; the first color has the same bytes as GetSandboxBackgroundColor.
        /// </summary>
        public static void GetStrippedBackgroundColorsSandbox(out Color p_firstBackground, out Color p_secondBackground)
        {
            p_firstBackground = new Color(0xE6 / 255f, 0xE0 / 255f, 0xB8 / 255f);
            p_secondBackground = new Color(0xF9 / 255f, 0xF3 / 255f, 0xCA / 255f);
        }

        /// <summary>
        /// Reads the backend's current mode, so BeltatoBackend.instance must exist before this is
        /// called.
        /// </summary>
        public static void GetStrippedBackgroundColors(out Color p_firstBackground, out Color p_secondBackground)
        {
            GetStrippedBackgroundColors(BeltatoBackend.instance.CurrentMode, out p_firstBackground, out p_secondBackground);
        }

        /// <summary>
        /// Every branch assigns both out parameters, as C# requires before returning; the default
        /// branch does so with black and white. For the named modes the two stripes are close, e.g.
        /// LEARN goes from 0xFC, 0xFD, 0xFF to 0xEE, 0xF6, 0xF9.
        /// </summary>
        public static void GetStrippedBackgroundColors(ModeType p_modeType, out Color p_firstBackground, out Color p_secondBackground)
        {
            switch(p_modeType)
            {
                case ModeType.LEARN:
                    p_firstBackground = new Color32(0xFC, 0xFD, 0xFF, 255);
                    p_secondBackground = new Color32(0xEE, 0xF6, 0xF9, 255);
                break;

                case ModeType.SIMULATE:
                    p_firstBackground = new Color32(0x60, 0x86, 0x99, 255);
                    p_secondBackground = new Color32(0x57, 0x82, 0x95, 255);
                break;

                case ModeType.COMPETE:
                    p_firstBackground = new Color32(0x29, 0x2C, 0x35, 255);
                    p_secondBackground = new Color32(0x25, 0x28, 0x31, 255);
                break;

                default:
                    p_firstBackground = Color.black;
                    p_secondBackground = Color.white;
                break;
            }
        }

        public static Color GetSandboxBackgroundColor()
        {
            return new Color(0xE6 / 255f, 0xE0 / 255f, 0xB8 / 255f);
        }

    }

}
