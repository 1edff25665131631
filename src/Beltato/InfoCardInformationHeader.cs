/*
 * Drives the header line of an info card: a label background plus two field texts, each over its
 * own background. InitializeLine writes both values into their texts and caches them, applies one
 * text color and three background colors from the panel's line-colors struct, then activates the
 * object. DoTypeTextAnimation uses the cached strings to reveal each field over its own length,
 * and the Set...Value methods update the text and the cache together. The alpha setters fade texts
 * and backgrounds while keeping their current tint.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

namespace Beltato
{
    public class InfoCardInformationHeader : MonoBehaviour
    {
        //Backgrounds
        //---------------------------------------------
        [SerializeField]
        private Renderer _labelBackground;
        [SerializeField]
        private Renderer _firstFieldBackground;
        [SerializeField]
        private Renderer _secondFieldBackground;

        //Texts
        //---------------------------------------------
        [SerializeField]
        private TextMeshPro _firstFieldText;
        [SerializeField]
        private TextMeshPro _secondFieldText;

        //Strings
        //---------------------------------------------
        private string _firstFieldString;
        private string _secondFieldString;

        /// <summary>
        /// Values are stored as given. DoTypeTextAnimation reads their Length, so it needs non-null
        /// strings stored here or through the setters first.
        /// </summary>
        public void InitializeLine(string p_firstValue, string p_secondValue, InfoCardInformationPanel.LineColorsStruct p_colors)
        {
            _firstFieldText.text = p_firstValue;
            _firstFieldString = p_firstValue;           

            _secondFieldText.text = p_secondValue;
            _secondFieldString = p_secondValue;

            SetTextColor(p_colors.colorText);
            SetBackgroundColor(p_colors.colorLabel, p_colors.colorFirstValue, p_colors.colorSecondValue);

            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Keeps the cache in step with the text, so the next animation step types this value
        /// instead of the previous one.
        /// </summary>
        public void SetFirstValue(string p_firstValue)
        {
            _firstFieldText.text = p_firstValue;
            _firstFieldString = p_firstValue;
        }

        public void SetSecondValue(string p_secondValue)
        {
            _secondFieldText.text = p_secondValue;
            _secondFieldString = p_secondValue;
        }

        public void SetTextColor(Color p_colorText)
        {
            _firstFieldText.color = p_colorText;
            _secondFieldText.color = p_colorText;
        }

        public void SetLineColors(InfoCardInformationPanel.LineColorsStruct p_colors)
        {
            SetTextColor(p_colors.colorText);
            SetBackgroundColor(p_colors.colorLabel, p_colors.colorFirstValue, p_colors.colorSecondValue);
        }

        /// <summary>
        /// Each background gets its own color, unlike the single text color shared by both fields.
        /// Renderer.material makes a per-renderer copy, so objects sharing the material asset keep
        /// their colors.
        /// </summary>
        public void SetBackgroundColor(Color p_colorLabel, Color p_colorFirstValue, Color p_colorSecondValue)
        {
            _labelBackground.material.color = p_colorLabel;
            _firstFieldBackground.material.color = p_colorFirstValue;
            _secondFieldBackground.material.color = p_colorSecondValue;
        }  

        public void SetWorldPosition(Vector3 p_position)
        {
            transform.position = p_position;
        }

        public void SetLocalPosition(Vector3 p_position)
        {
            transform.localPosition = p_position;
        }

        /// <summary>
        /// World-space height of the label background's bounds, including the header's scale.
        /// </summary>
        public float GetLineHeight()
        {
            return _labelBackground.bounds.size.y;
        }

        /// <summary>
        /// Reveals a prefix of each field. At p_progress 0.5, a 6-character field shows floor(3) =
        /// 3 characters; at 1 or above, the whole string shows. A negative p_progress gives a
        /// negative length, which Remove rejects.
        /// </summary>
        public void DoTypeTextAnimation(float p_progress)
        {
            int l_currentLength;

            l_currentLength = Mathf.FloorToInt(p_progress * _firstFieldString.Length);
            _firstFieldText.text = l_currentLength < _firstFieldString.Length ? _firstFieldString.Remove(l_currentLength) : _firstFieldString;

            l_currentLength = Mathf.FloorToInt(p_progress * _secondFieldString.Length);
            _secondFieldText.text = l_currentLength < _secondFieldString.Length ? _secondFieldString.Remove(l_currentLength) : _secondFieldString;
        }

        /// <summary>
        /// Only alpha changes; the RGB set by SetTextColor stays.
        /// </summary>
        public void SetTextsAlpha(float p_alpha)
        {
            _firstFieldText.color = new Color(_firstFieldText.color.r, _firstFieldText.color.g, _firstFieldText.color.b, p_alpha);
            _secondFieldText.color = new Color(_secondFieldText.color.r, _secondFieldText.color.g, _secondFieldText.color.b, p_alpha);
        }

        /// <summary>
        /// Fades all three backgrounds by the same alpha while each keeps its own RGB, so the
        /// separate label and field colors survive the fade.
        /// </summary>
        public void SetBackgroundAlpha(float p_alpha)
        {
            _labelBackground.material.color = new Color(_labelBackground.material.color.r, _labelBackground.material.color.g, _labelBackground.material.color.b, p_alpha);

            _firstFieldBackground.material.color = new Color(_firstFieldBackground.material.color.r, _firstFieldBackground.material.color.g, _firstFieldBackground.material.color.b, p_alpha);
            _secondFieldBackground.material.color = new Color(_secondFieldBackground.material.color.r, _secondFieldBackground.material.color.g, _secondFieldBackground.material.color.b, p_alpha);
        }
    }
}
