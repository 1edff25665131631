/*
 * Shows a portfolio value beside a benchmark value and colours the portfolio field by whether it
 * beats the benchmark. SetValues formats both numbers and stores them. HighlightColors later
 * compares that stored pair, so SetValues must run first for the colours to match the shown
 * values. HighlightColors and UnhilightColors both change the portfolio text and background from
 * their current colours, through one tween service created on first use, or set them at once when
 * the duration is zero.
 */
using UnityEngine;
using Albeza;
using Beltato.Optimization.Render;
using UnityEngine.UI;

namespace Beltato
{
    public class GraphViewField : MonoBehaviour
    {
        #region PUBLIC_VARIABLES

        #region ATTRIBUTES
        [SerializeField]
        private Button _infoButton;

        [Header("Portfolio")]
        [SerializeField]
        private Text _portfolioValueText;
        [SerializeField]
        private Image _portfolioValueBackground;
        [Header("Benchmark")]
        [SerializeField]
        private Text _benchmarkValueText;
        [SerializeField]
        private Image _benchmarkValueBackground;
        /// <summary>
        /// When true, a portfolio above the benchmark counts as better; when false, a lower
        /// portfolio is better. HighlightColors uses this to choose green or red.
        /// </summary>
        [SerializeField]
        private bool _isGreaterBetter;
        /// <summary>
        /// Target background for UnhilightColors; HighlightColors replaces it with green or red
        /// whenever the two values differ.
        /// </summary>
        [SerializeField]
        private Color _originalPortfolioBackgroundColor;
        #endregion

        #endregion

        #region PRIVATE_VARIABLES
        #region ATTRIBUTES
        
        /// <summary>
        /// Created on the first animated colour change and reused by later ones; stays null if
        /// every call passes a zero duration.
        /// </summary>
        private Albeza.TweenService.ITweenService _tweenService;

        private float _portfolioValue;
        private float _benchmarkValue;
        private string _textFormat;

        private Color _greenColor = new Color(40f / 255f, 200f / 255f, 93f / 255f, 1f);
        private Color _redColor = new Color(1f, 67f / 255f, 56f / 255f, 1f);
        private Color _defaultTextColor = new Color(62f / 255f, 84f / 255f, 89f / 255f, 1f);
        #endregion
        #endregion

        #region PUBLIC_API

        public void SetValues(float p_portfolioValue, float p_benchmarkValue, string p_textFormat, bool p_usePercentage = false)
        {
            _portfolioValue = p_portfolioValue;
            _benchmarkValue = p_benchmarkValue;
            _textFormat = p_textFormat;

            // Only this exact format string adds the currency symbol; any other format is printed
            // as given, with an optional percent sign. Example: 1234567 becomes the symbol plus
            // 1,234,567 in a culture that groups digits with commas.
            if (_textFormat  == "###,###,###,###") {
                _portfolioValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + _portfolioValue.ToString(_textFormat);
                _benchmarkValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + _benchmarkValue.ToString(_textFormat);
                // A format made only of # placeholders prints nothing for zero, so zero is written
                // as an explicit 0 after the symbol.
                if (_portfolioValue == 0)
                {
                    _portfolioValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + "0";
                }
                if (_benchmarkValue == 0)
                {
                    _benchmarkValueText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + "0";
                }
            }
            else
            {
                // Example: 12.5 with format 0.0 and p_usePercentage true shows 12.5%.
                string postfix = (p_usePercentage ? "%" : string.Empty);
                _portfolioValueText.text = _portfolioValue.ToString(_textFormat) + postfix;
                _benchmarkValueText.text = _benchmarkValue.ToString(_textFormat) + postfix;
            }

        }
        public void UnhilightColors(float p_transitionDuration)
        {
            // Start colours are read now, so the blend begins from whatever is showing, even
            // partway through an earlier highlight.
            Color __backgroundStartColor = _portfolioValueBackground.color;
            Color __backgroungFinalColor = _originalPortfolioBackgroundColor;
            Color __textStartColor = _portfolioValueText.color;
            Color __finalTextColor = _defaultTextColor;
            if (p_transitionDuration != 0)
            {
                if (_tweenService == null)
                {
                    _tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                }
                // The tween steps from 0 to 1 over the duration with cubic ease-out, and each step
                // lerps the text and the background between the captured start and target colours.
                _tweenService.StartNewTween(0, 1, p_transitionDuration, EaseType.CUBIC_OUT, (float p_step) =>
                {
                    _portfolioValueText.color = Color.Lerp(__textStartColor, __finalTextColor, p_step);
                    _portfolioValueBackground.color = Color.Lerp(__backgroundStartColor, __backgroungFinalColor, p_step);
                });
            }
            else
            {
                _portfolioValueText.color = __finalTextColor;
                _portfolioValueBackground.color = __backgroungFinalColor;
            }
        }
        public void HighlightColors(float p_transitionDuration)
        {
            Color __backgroundStartColor = _portfolioValueBackground.color;
            Color __backgroungFinalColor = _originalPortfolioBackgroundColor;
            Color __textStartColor = _portfolioValueText.color;
            Color __finalTextColor = Color.white;

            // Equal values change neither colour, so any earlier highlight stays visible.
            if (_portfolioValue != _benchmarkValue)
            {
                // Example: with _isGreaterBetter false, a portfolio of 5 against a benchmark of 8
                // counts as better and gets the green background; with it true, the same pair gets
                // red.
                if ((_isGreaterBetter && _portfolioValue > _benchmarkValue) ||
                    (!_isGreaterBetter && _portfolioValue < _benchmarkValue))
                {
                    __backgroungFinalColor = _greenColor;
                }
                else
                {
                    __backgroungFinalColor = _redColor;
                }

                if (p_transitionDuration != 0)
                {
                    if (_tweenService == null)
                    {
                        _tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                    }
                    _tweenService.StartNewTween(0, 1, p_transitionDuration, EaseType.CUBIC_OUT, (float p_step) =>
                    {
                        _portfolioValueText.color = Color.Lerp(__textStartColor, __finalTextColor, p_step);
                        _portfolioValueBackground.color = Color.Lerp(__backgroundStartColor, __backgroungFinalColor, p_step);
                    });
                }
                else
                {
                    _portfolioValueText.color = __finalTextColor;
                    _portfolioValueBackground.color = __backgroungFinalColor;
                }
            }

        }

        #endregion
        #region PRIVATE_AND_PROTECTED_API
        #endregion
    }
}
