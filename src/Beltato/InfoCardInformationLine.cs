/*
 * One row of an info card, made of a label and two value fields, each text over its own background
 * renderer. InitializeLine fills the texts and colors and then activates the row; the setters
 * replace single parts later. Each text is also kept as a string so DoTypeTextAnimation can reveal
 * it as a growing prefix. The alpha setters fade texts and backgrounds separately and record the
 * last value for the matching getters.
 */
using TMPro;
using UnityEngine;
using Beltato.Optimization;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato
{
    public class InfoCardInformationLine : MonoBehaviour
    {

        #region Private properties
        
        [SerializeField]
        private Renderer _labelBackground;

        [SerializeField]
        private Renderer _firstFieldBackground;

        [SerializeField]
        private Renderer _secondFieldBackground;

        [SerializeField]
        private TextMeshPro _labelText;
        
        [SerializeField]
        private TextMeshPro _firstFieldText;

        [SerializeField]
        private TextMeshPro _secondFieldText;

        /// <summary>
        /// The full texts are kept apart from what the TextMeshPro components show, because the
        /// typing animation overwrites the displayed text with prefixes.
        /// </summary>
        private string _labelString;
        private string _firstFieldString;
        private string _secondFieldString;

        /// <summary>
        /// These hold the last values passed to SetTextsAlpha and SetBackgroundAlpha; colors set
        /// through SetTextColor or SetBackgroundColor do not update them.
        /// </summary>
        private float _textAlpha;
        private float _backgroundAlpha;
        #endregion
        
        #region Public states
        public enum LineType
        {
            CUMULATIVE_RETURN,
            GAIN, 
            PERIODIC_RETURN,
            RISK,
            SHARPE_RATIO
        }
        #endregion

        #region Public API

        public void InitializeLine(InfoCardInformationPanel.LineDataStruct p_lineData, InfoCardInformationPanel.LineColorsStruct p_colors)
        {
            _labelText.text = p_lineData.label;
            _labelString = p_lineData.label;
            // Missing values become empty strings, so the typing animation has a length to work
            // with and shows nothing for those fields.
            _firstFieldText.text = p_lineData.firstValue ?? string.Empty;
            _firstFieldString = p_lineData.firstValue ?? string.Empty;
            _secondFieldText.text = p_lineData.secondValue ?? string.Empty;
            _secondFieldString = p_lineData.secondValue ?? string.Empty;
            SetTextColor(p_colors.colorText);
            SetBackgroundColor(p_colors.colorLabel, p_colors.colorFirstValue, p_colors.colorSecondValue);
            // The row is activated last, after its content and colors are in place.
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Changes the displayed label and the stored label string, so a later typing animation
        /// shows the new text.
        /// </summary>
        public void SetLabel(string p_label)
        {
            _labelText.text = p_label;
            _labelString = p_label;
        }

        public void SetFirstColumnValue(string p_firstValue)
        {
            _firstFieldText.text = p_firstValue;
            _firstFieldString = p_firstValue;
        }

        public void SetSecondColumnValue(string p_secondValue)
        {
            _secondFieldText.text = p_secondValue;
            _secondFieldString = p_secondValue;
        }

        public void SetLineColors(InfoCardInformationPanel.LineColorsStruct p_colors)
        {
            SetTextColor(p_colors.colorText);
            SetBackgroundColor(p_colors.colorLabel, p_colors.colorFirstValue, p_colors.colorSecondValue);
        }
        
        public void SetTextColor(Color p_colorText)
        {
            // Assigns the whole color, including its alpha, which replaces any fade applied
            // earlier with SetTextsAlpha.
            _labelText.color = p_colorText;
            _firstFieldText.color = p_colorText;
            _secondFieldText.color = p_colorText;
        }

        public void SetBackgroundColor(Color p_colorLabel, Color p_colorFirstValue, Color p_colorSecondValue)
        {
            // Renderer.material gives this renderer its own material instance, so recoloring one
            // row does not change other renderers that share the asset.
            _labelBackground.material.color = p_colorLabel;
            _firstFieldBackground.material.color = p_colorFirstValue;
            _secondFieldBackground.material.color = p_colorSecondValue;
        }

        public Vector3 SetWorldPosition(Vector3 p_position)
        {
            // Returns the value of the assignment expression, which is the position passed in.
            return transform.position =  p_position;
        }

        public Vector3 SetLocalPosition(Vector3 p_position)
        {
            return transform.localPosition =  p_position;
        }

        public float GetLineHeight()
        {
            // Uses the world-space bounds of the label background, so the height includes the
            // row's scale.
            return _labelBackground.bounds.size.y;
        }

        public void DoTypeTextAnimation(float p_progress)
        {
            // Shows the first floor(progress × length) characters of each text, with each text
            // scaled by its own length. For "Risk" at 0.5, i is 2 and the label reads "Ri"; at 1
            // or above, the full text is shown. Progress should be at least 0, because a negative
            // index makes Remove throw.
            int i = Mathf.FloorToInt(p_progress * _labelString.Length);
            _labelText.text = i < _labelString.Length ? _labelString.Remove(i) : _labelString;
            i = Mathf.FloorToInt(p_progress * _firstFieldString.Length);
            _firstFieldText.text = i < _firstFieldString.Length ? _firstFieldString.Remove(i) : _firstFieldString;
            i = Mathf.FloorToInt(p_progress * _secondFieldString.Length);
            _secondFieldText.text = i < _secondFieldString.Length ? _secondFieldString.Remove(i) : _secondFieldString;
        }

        public void SetTextsAlpha(float p_alpha)
        {
            _textAlpha = p_alpha;
            _labelText.color = new Color(_labelText.color.r, _labelText.color.g, _labelText.color.b, p_alpha);
            _firstFieldText.color = new Color(_firstFieldText.color.r, _firstFieldText.color.g, _firstFieldText.color.b, p_alpha);
            _secondFieldText.color = new Color(_secondFieldText.color.r, _secondFieldText.color.g, _secondFieldText.color.b, p_alpha);
        }

        public void SetBackgroundAlpha(float p_alpha)
        {
            _backgroundAlpha = p_alpha;
            // Each background keeps its RGB and takes the new alpha; the text fields are left
            // unchanged.
            _labelBackground.material.color = new Color(_labelBackground.material.color.r, _labelBackground.material.color.g, _labelBackground.material.color.b, p_alpha);
            _firstFieldBackground.material.color = new Color(_firstFieldBackground.material.color.r, _firstFieldBackground.material.color.g, _firstFieldBackground.material.color.b, p_alpha);
            _secondFieldBackground.material.color = new Color(_secondFieldBackground.material.color.r, _secondFieldBackground.material.color.g, _secondFieldBackground.material.color.b, p_alpha);
        }

        public float GetTextsAlpha()
        {
            return _textAlpha;
        }
        public float GetBackgroundAlpha()
        {
            return _backgroundAlpha;
        }
        #endregion

    }
}
