/*
 * Fills one row of an info card from a LineUIDataStruct: a label plus three nullable numbers, each
 * shown as text. The line type chooses the number format, the currency prefix, the "%" suffix and
 * the colour of each value. InitializeLine writes the texts, colours the columns, resets the scale
 * and activates the object. The setters let callers overwrite single texts afterwards.
 * SetTextsAlpha fades every text and the ruler while keeping their RGB, and records the alpha for
 * GetTextsAlpha.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    public class LeaderboardsInfoCardInformationLine : MonoBehaviour
    {
        [SerializeField] private Image _background;
        [SerializeField] private Image _ruler;

        [SerializeField] private Text _labelText;
        [SerializeField] private Text _firstFieldText;
        [SerializeField] private Text _secondFieldText;
        [SerializeField] private Text _thirdFieldText;

        /// <summary>
        /// Holds the last alpha passed to SetTextsAlpha. Only GetTextsAlpha reads it, and nothing
        /// here applies it again.
        /// </summary>
        private float _textAlpha;

        public void InitializeLine(LeaderboardsInfoCard.LineUIDataStruct p_lineData)
        {
            _labelText.text = p_lineData.label;

            string firstValueText = String.Empty;
            string secondValueText = String.Empty;
            string thirdValueText = String.Empty;

            LeaderboardsInfoCard.UILineType lineType = p_lineData.lineType;

            // For GAIN, values are rounded to whole numbers with group separators, and the
            // currency symbol is prefixed only when the value exists. With a comma-grouping
            // culture, 1234.6 becomes the symbol followed by "1,235", and null gives a bare "-".
            if (lineType == LeaderboardsInfoCard.UILineType.GAIN)
            {
                if (p_lineData.secondValue != null)
                    secondValueText = BeltatoBackend.instance.UserManager.GetCurrencySymbol();
                if (p_lineData.thirdValue != null)
                    thirdValueText = BeltatoBackend.instance.UserManager.GetCurrencySymbol();

                secondValueText += p_lineData.secondValue != null ? ((float)p_lineData.secondValue).ToString("###,###,###,##0") : "-";
                thirdValueText +=  p_lineData.thirdValue != null ? ((float)p_lineData.thirdValue).ToString("###,###,###,##0") : "-";
            }
            else
            {
                // For all other types, values get two decimals: 3.456 becomes "3.46" and null
                // becomes "-".
                secondValueText += p_lineData.secondValue != null ? ((float)p_lineData.secondValue).ToString("0.00") : "-";
                thirdValueText +=  p_lineData.thirdValue != null ? ((float)p_lineData.thirdValue).ToString("0.00") : "-";
            }
            
            // The first value uses the default float ToString, so 12 shows as "12". It gets no
            // prefix, suffix or colour.
            firstValueText += p_lineData.firstValue != null ? ((float)p_lineData.firstValue).ToString() : "-";
            
            // "%" is added only to non-null values, so a "-" never gains a suffix. SHARPE_RATIO,
            // BETA and GAIN values are shown without it.
            if(p_lineData.secondValue != null)
            {
                if(lineType == LeaderboardsInfoCard.UILineType.CUMULATIVE_RETURN || 
                    lineType == LeaderboardsInfoCard.UILineType.RISK || 
                    lineType == LeaderboardsInfoCard.UILineType.ALPHA || 
                    lineType == LeaderboardsInfoCard.UILineType.PERIODIC_RETURN ||
                    lineType == LeaderboardsInfoCard.UILineType.MRAP)
                {
                    secondValueText += "%";
                }
            }

            // This is the same list minus MRAP, so an MRAP row's third value has no "%" and is
            // coloured neutral below.
            if(p_lineData.thirdValue != null)
            {
                if (lineType == LeaderboardsInfoCard.UILineType.CUMULATIVE_RETURN || 
                    lineType == LeaderboardsInfoCard.UILineType.ALPHA || 
                    lineType == LeaderboardsInfoCard.UILineType.RISK || 
                    lineType == LeaderboardsInfoCard.UILineType.PERIODIC_RETURN)
                {
                    thirdValueText += "%";
                }
            }
            
            _firstFieldText.text = firstValueText;
			_secondFieldText.text = secondValueText;
            _thirdFieldText.text = thirdValueText;

            // Return-like types are coloured by sign. RISK and BETA are always neutral. A type not
            // listed here leaves the text colours as they were. These colours carry their own
            // alpha, so they replace any fade applied earlier by SetTextsAlpha.
            switch (lineType)
            {
                case LeaderboardsInfoCard.UILineType.CUMULATIVE_RETURN:
                case LeaderboardsInfoCard.UILineType.GAIN:
                case LeaderboardsInfoCard.UILineType.PERIODIC_RETURN:
                case LeaderboardsInfoCard.UILineType.SHARPE_RATIO:
                case LeaderboardsInfoCard.UILineType.ALPHA:
                    _secondFieldText.color = GetColorForValue(p_lineData.secondValue);
                    _thirdFieldText.color = GetColorForValue(p_lineData.thirdValue);
                    break;

                case LeaderboardsInfoCard.UILineType.MRAP:
                    _secondFieldText.color = GetColorForValue(p_lineData.secondValue);
                    _thirdFieldText.color = LeaderboardsColors.colorNeutral;
                    break;

                case LeaderboardsInfoCard.UILineType.RISK:
                case LeaderboardsInfoCard.UILineType.BETA:
                    _secondFieldText.color = LeaderboardsColors.colorNeutral;
                    _thirdFieldText.color = LeaderboardsColors.colorNeutral;
                    break;
            }

            // The scale is reset before the row is shown, so the row appears at full size whatever
            // scale it had before.
            ResetTransformValues();
            
            gameObject.SetActive(true);
        }

        /// <summary>
        /// Null and zero are neutral, positive values use the positive colour, and anything else
        /// uses the negative colour: for example, -0.5 is negative.
        /// </summary>
        private Color GetColorForValue(float? p_value)
        {
            if (p_value == null) return LeaderboardsColors.colorNeutral;
            if (p_value > 0) return LeaderboardsColors.colorPositive;
            if (p_value == 0) return LeaderboardsColors.colorNeutral;
            
            return LeaderboardsColors.colorNegative;
        }

        private void ResetTransformValues()
        {
            transform.localScale = Vector3.one;
        }

        public void SetLabel(string p_label)
        {
            _labelText.text = p_label;
        }

        public void SetFirstColumnValue(string p_firstValue)
        {
            _firstFieldText.text = p_firstValue;
        }

        public void SetSecondColumnValue(string p_secondValue)
        {
            _secondFieldText.text = p_secondValue;
        }
        
        public void SetThirdColumnValue(string p_thirdValue)
        {
            _thirdFieldText.text = p_thirdValue;
        }

        /// <summary>
        /// Only the alpha channel changes, so the colours chosen by InitializeLine stay intact. The
        /// ruler fades too, but the background does not.
        /// </summary>
        public void SetTextsAlpha(float p_alpha)
        {
            _textAlpha = p_alpha;

            _labelText.color = new Color(_labelText.color.r, _labelText.color.g, _labelText.color.b, p_alpha);
            _firstFieldText.color = new Color(_firstFieldText.color.r, _firstFieldText.color.g, _firstFieldText.color.b, p_alpha);
            _secondFieldText.color = new Color(_secondFieldText.color.r, _secondFieldText.color.g, _secondFieldText.color.b, p_alpha);
            _thirdFieldText.color = new Color(_thirdFieldText.color.r, _thirdFieldText.color.g, _thirdFieldText.color.b, p_alpha);
            
            SetRulerAlpha(p_alpha);
        }

        public void SetRulerAlpha(float p_alpha)
        {
            _ruler.color = new Color(_ruler.color.r, _ruler.color.g, _ruler.color.b, p_alpha);
        }

        public float GetTextsAlpha()
        {
            return _textAlpha;
        }

        /// <summary>
        /// Returns the position that was assigned, so callers can chain the call.
        /// </summary>
        public Vector3 SetLocalPosition(Vector3 p_position)
        {
            return transform.localPosition = p_position;
        }

        /// <summary>
        /// The height comes from the background's RectTransform, so the row's height follows
        /// however the background is sized.
        /// </summary>
        public float GetLineHeight()
        {
            return _background.GetComponent<RectTransform>().rect.height;
        }
    }
}
