/*
 * Collects text styling options for a hint as a fluent builder: each setter writes one field and
 * returns the same instance, so calls chain, e.g. new
 * HintTextStyle().UseLargeFontSize().UseBoldFontStyle(), and a later call to the same kind of
 * setter overwrites an earlier one.
 */
using UnityEngine;

public class HintTextStyle {
           
    /// <summary>
    /// Nullable so that a style with no SetTextColor call carries null, which is distinct from any
    /// real color.
    /// </summary>
    public Color? _textColorOverride;
    public Beltato.HintManager.TextSizeType _textSize;
    public Beltato.HintManager.TextModifierType _textModifier;
    public Beltato.HintManager.TextAlignmentType _textAlignment;
    public bool _animateText;
    
    //set font sze type
    public HintTextStyle UseSmallFontSize() { _textSize = Beltato.HintManager.TextSizeType.SMALL; return this; }
    public HintTextStyle UseRegularFontSize() { _textSize = Beltato.HintManager.TextSizeType.REGULAR; return this; }
    public HintTextStyle UseLargeFontSize() { _textSize = Beltato.HintManager.TextSizeType.LARGE; return this; }
    public HintTextStyle UseVeryLargeFontSize() { _textSize = Beltato.HintManager.TextSizeType.VERY_LARGE; return this; }

    //set font style type
    public HintTextStyle UseRegularFontStyle() { _textModifier = Beltato.HintManager.TextModifierType.REGULAR; return this; }
    public HintTextStyle UseBoldFontStyle() { _textModifier = Beltato.HintManager.TextModifierType.BOLD; return this; }
        
    //set color
    public HintTextStyle SetTextColor(Color color) { _textColorOverride = color; return this; }
        
    //set animate
    public HintTextStyle SetAnimateText(bool animate) { _animateText = animate; return this; }
        
}
