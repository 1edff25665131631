/*
 * Holds the settings for one hint: pivot, color, text style, camera, animation timing, pivot
 * spacing and replacement strings. A HintTextStyle is built from the class constants, or supplied
 * by the caller, and is then adjusted through setters that write into that style's fields. Values
 * not passed to a constructor keep their field initializers: 0.5 for the animation text time and
 * 50 for pivot spacing.
 */
namespace Beltato {

    using UnityEngine;

    public class HintOptions {

        // Defaults
        private const HintManager.PivotType defaultPivotType = HintManager.PivotType.CENTER;
        private const HintManager.ColorType defaultColorType = HintManager.ColorType.YELLOW;
        private const HintManager.TextModifierType defaultTextModifier = HintManager.TextModifierType.REGULAR;
        private const HintManager.TextSizeType defaultTextSize = HintManager.TextSizeType.REGULAR;
        private const HintManager.TextAlignmentType defaultTextAlignment = HintManager.TextAlignmentType.CENTER;
        private const bool defaultAnimateText = true;

        /// <summary>
        /// Returns a new style filled from the constants above. The color override is the default
        /// of a nullable Color, which is null, meaning no override.
        /// </summary>
        public static HintTextStyle GetDefaultHintTextStyle() {
            return new HintTextStyle {
                _textSize = defaultTextSize,
                _textModifier = defaultTextModifier,
                _textAlignment = defaultTextAlignment,
                _textColorOverride = default,
                _animateText = defaultAnimateText
            };
        }

        public bool useOldLogicPosition = false;

        private HintTextStyle _hintTextStyle;
        private HintManager.PivotType _pivotType;
        private HintManager.ColorType _colorType;
        private Camera _camera;
        private string[] _stringArgs;
        public bool loopAnimation = true;

        /// <summary>
        /// Read back through GetAnimationTextTime. It starts at 0.5 unless SetAnimationTextTime
        /// changes it.
        /// </summary>
        private float _animationTextTime = 0.5f;
        private float _pivotSpacing = 50;

        /// <summary>
        /// Starts from the default style and then replaces only the alignment and the animate flag.
        /// Text size and modifier keep their defaults, and the camera stays null until SetCamera is
        /// called.
        /// </summary>
        public HintOptions(HintManager.PivotType p_pivotType = defaultPivotType, HintManager.ColorType p_colorType = defaultColorType, HintManager.TextAlignmentType p_textAlignmentType = defaultTextAlignment, bool p_animateText = defaultAnimateText) {
            _pivotType = p_pivotType;
            _colorType = p_colorType;
            _hintTextStyle = GetDefaultHintTextStyle();
            _hintTextStyle._textAlignment = p_textAlignmentType;
            _hintTextStyle._animateText = p_animateText;
            _camera = null;
        }
        /// <summary>
        /// Uses the given style as it is instead of a default one. The camera keeps its field
        /// default of null.
        /// </summary>
        public HintOptions(HintManager.PivotType p_pivotType, HintManager.ColorType p_colorType, HintTextStyle hintStyle) {
            _pivotType = p_pivotType;
            _colorType = p_colorType;
            _hintTextStyle = hintStyle;
        }

        #region Setters

        public void SetAnimationTextTime(float p_time) {
            _animationTextTime = p_time;
        }

        public float GetAnimationTextTime() {
            return _animationTextTime;
        }

        public void SetCamera(Camera p_camera) {
            _camera = p_camera;
        }

        /// <summary>
        /// Replaces the whole style, so earlier calls to SetTextAlligmentType, SetAnimateText or
        /// SetTextColorOverride no longer apply.
        /// </summary>
        public void SetTextStyle(HintTextStyle textStyle) {
            _hintTextStyle = textStyle;
        }

        public void SetPivotType(HintManager.PivotType p_pivotType) {
            _pivotType = p_pivotType;
        }

        public void SetColorType(HintManager.ColorType p_colorType) {
            _colorType = p_colorType;
        }

        /// <summary>
        /// Changes only the alignment field of the current style and keeps its other settings.
        /// </summary>
        public void SetTextAlligmentType(HintManager.TextAlignmentType p_textAlignmentType) {
            _hintTextStyle._textAlignment = p_textAlignmentType;
        }

        public void SetAnimateText(bool p_animateText) {
            _hintTextStyle._animateText = p_animateText;
        }

        public void SetPivotSpacing(float p_spacing) {
            _pivotSpacing = p_spacing;
        }

        public void SetTextReplacers(string[] p_stringArgs) {
            _stringArgs = p_stringArgs;
        }

        #endregion

        #region Getters

        public Camera GetCamera() {
            return _camera;
        }

        /// <summary>
        /// Returns null if SetTextReplacers was never called, or was last called with null.
        /// </summary>
        public string[] GetTextReplacers() {
            if (_stringArgs != null) {
                return _stringArgs;
            } else {
                return null;
            }
        }

        public HintTextStyle GetTextStyle() {
            return _hintTextStyle;
        }

        public HintManager.PivotType GetPivotType() {
            return _pivotType;
        }

        public HintManager.ColorType GetColorType() {
            return _colorType;
        }

        /// <summary>
        /// A null result means no override color is set in the current style.
        /// </summary>
        public Color? GetTextColorOverride() {
            return _hintTextStyle._textColorOverride;
        }
        public void SetTextColorOverride(Color? color) {
            _hintTextStyle._textColorOverride = color;
        }
        public HintManager.TextAlignmentType GetTextAlligmentType() {
            return _hintTextStyle._textAlignment;
        }

        public bool GetAnimateText() {
            return _hintTextStyle._animateText;
        }

        public float GetPivotSpacing() {
            return _pivotSpacing;
        }

        #endregion

    }
}
