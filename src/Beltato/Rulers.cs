/*
 * Lays out and fades the axis rulers of a card chart: a horizontal and a vertical axis bar, each
 * with a name label, a pool of tick lines with percentage labels along each axis, and optional
 * benchmark meter quads. Initialize must run first, because it fills the axis-name lookup and the
 * per-quad alpha and renderer lists that the update and fade methods index. UpdateRulers, or
 * either per-axis update, turns a value range into tick values at a power-of-two step, places the
 * pooled RulerData entries, formats their labels and shades the meters. The Show, Hide, Set and
 * Fade methods only change visibility and alpha, mostly through tweens. The last SetAlpha value is
 * reused by the next update for ticks that are not fading.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Beltato.Optimization.Render;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Owns a fixed pool of ruler entries for each axis. Updates reuse these entries: they enable
    /// the ones needed for the current tick values and disable the rest, so the pool size caps how
    /// many ticks can show.
    /// </summary>
    public class Rulers : MonoBehaviour
    {
        [Serializable]
        public class RulerTextData
        {
            public Card.AxisValueType axisValueType;
            public string axisName;
        }

        /// <summary>
        /// Chooses the ruler length in Initialize. LEADERBOARDS also gives both axis bars a fixed
        /// dark color in InitializeMaterialsForView.
        /// </summary>
        public enum RulerType
        {
            DEFAULT,
            LEADERBOARDS
        }

        /// <summary>
        /// Selects which axis the private alpha helpers act on. HORIZONTAL also selects the risk
        /// meters and VERTICAL the return meters.
        /// </summary>
        public enum DirectionType
        {
            HORIZONTAL,
            VERTICAL
        }

        /// <summary>
        /// Ruler length for each ruler type. It is used as the bar thickness offset when ticks are
        /// hidden near an axis, and as the meter quad thickness.
        /// </summary>
        public const float DEFAULT_RULERS_LENGHT = 0.5775f;
        public const float LEADERBOARDS_RULERS_LENGHT = 0.49f;

        /// <summary>
        /// Shared buffer for tick labels, cleared before each label. Its maximum capacity of 16
        /// characters means an append that would make a longer label throws.
        /// </summary>
        private StringBuilder _rulerText = new StringBuilder(0, 16);

        /// <summary>
        /// Space reserved per label character and before the label when sizing vertical ruler
        /// lines. SetVerticalRulersOffsetXText switches both to zero or back, and Initialize
        /// restores these defaults.
        /// </summary>
        private float _VerticalRulerCharacterOffsetX = 0.075f;
        private float _VerticalRulerTextInitialOffsetX = 0.09f;

        /// <summary>
        /// Caps the axis bar alpha: SetAxisAlpha multiplies the requested alpha by this value, so a
        /// fully faded-in bar has alpha 0.7.
        /// </summary>
        private const float _maxBarAlpha = 0.7f;

        /// <summary>
        /// Filled in the inspector. Each axisValueType must appear once, because Dictionary.Add in
        /// Initialize throws on a duplicate key.
        /// </summary>
        public RulerTextData[] axisRulerNames;
        /// <summary>
        /// Pooled tick entries for each axis. UpdateHorizontalRulers reads elements 0 and 1 of the
        /// horizontal pool to measure the step width, and UpdateVerticalRulers does the same with
        /// the vertical pool, so the benchmark meters need at least two entries in each.
        /// </summary>
        [SerializeField] private List<RulerData> _listHorizontalRulerData;
        [SerializeField] private List<RulerData> _listVerticalRulerData;
        /// <summary>
        /// Meter quads, one per tick segment plus one for the segment past the last tick. Index i
        /// pairs with the same index in the alpha and renderer lists.
        /// </summary>
        [SerializeField] private List<GameObject> _listRiskMeter;
        [SerializeField] private List<GameObject> _listReturnMeter;
        [SerializeField] private Renderer _rendererHorizontalBar;
        [SerializeField] private Renderer _rendererVerticalBar;
        [SerializeField] private Transform _transformHorizontalBar;
        [SerializeField] private Transform _transformVerticalBar;
        [SerializeField] private TextMesh _textHorizontal;
        [SerializeField] private TextMesh _textVertical;
        [SerializeField] private Transform _transformHorizontalRulersParent;
        [SerializeField] private Transform _transformVerticalRulersParent;
        [SerializeField] private Transform _transformHorizontalTextsParent;
        [SerializeField] private Transform _transformVerticalTextsParent;
        /// <summary>
        /// Per-mode materials: the ruler set gives the dotted line and the zero-line set gives the
        /// solid line.
        /// </summary>
        [SerializeField] private MaterialMatchedToMode _modeMaterialsRuler;
        [SerializeField] private MaterialMatchedToMode _modeMaterialsZeroLine;

        /// <summary>
        /// Base alpha of each meter quad, as computed by GetRiskReturnQuadAlpha during an update.
        /// SetAxisAlpha multiplies it by the fade alpha, so a meter keeps its gradient while the
        /// whole axis fades.
        /// </summary>
        private List<float> _listRiskMeterAlpha;
        private List<float> _listReturnMeterAlpha;

        /// <summary>
        /// Overall fade level set by SetAlpha. It starts at 0 until SetAlpha runs, and updates
        /// apply it to ticks that are not being faded out.
        /// </summary>
        private float _currentAlpha;
        private Dictionary<Card.AxisValueType, string> _dictAxisNames;

        /// <summary>
        /// Layout offsets set from outside and read by the next vertical or horizontal update.
        /// </summary>
        private float _verticalRulersOffsetX;
        private float _verticalRulersOffsetY;
        private float _rulersHorizontalPositionY;
        /// <summary>
        /// Range band that keeps the tick step stable. The step is recomputed only when the visible
        /// range leaves [min, max]. The max is a power of two times 0.0625, and the min is half of
        /// it.
        /// </summary>
        private float _maxYRange;
        private float _minYRange;
        private float _maxXRange;
        private float _minXRange;

        /// <summary>
        /// Chosen per mode and view in InitializeMaterialsForView. UpdateVerticalRulers reassigns
        /// them when a pooled entry gains or loses the zero label.
        /// </summary>
        private Material _materialRulerDotted;
        private Material _materialRulerFull;

        /// <summary>
        /// Benchmark values from the setters, in the same units as the axis scaling. They are read
        /// only while the meters are enabled.
        /// </summary>
        private bool _showBenchmarkMarkers;
        private float _benchmarkRisk;
        private float _benchmarkReturn;
        /// <summary>
        /// Set once from the ruler type in Initialize and returned by GetRulersLength.
        /// </summary>
        private float _rulerLength;

        private List<Renderer> _listRenderersRiskMeter;
        private List<Renderer> _listRenderersReturnMeter;

        public RulerType CurrentRulerType { get; private set; }

        /// <summary>
        /// Tick values from the last vertical update, kept so UpdateVerticalRulersLines can
        /// re-enable the same number of entries.
        /// </summary>
        private List<float> _listVerticalRulersValues = new List<float>();

        #region Public Methods
        /// <summary>
        /// Prepares shared state: the axis-name lookup, cleared benchmarks, ruler length, zeroed
        /// meter alphas and cached meter renderers. It reads the Count of both meter lists
        /// directly, so both must be assigned before it runs.
        /// </summary>
        public void Initialize(RulerType p_rulerType = RulerType.DEFAULT)
        {
            CurrentRulerType = p_rulerType;
            _dictAxisNames = new Dictionary<Card.AxisValueType, string>();
            // A duplicate axisValueType throws here, and ChangeRulerType throws for any type that
            // was never added.
            for (int i = 0; i < axisRulerNames.Length; i++)
            {
                _dictAxisNames.Add(axisRulerNames[i].axisValueType, axisRulerNames[i].axisName);
            }

            _showBenchmarkMarkers = false;
            _benchmarkRisk = 0.0f;
            _benchmarkReturn = 0.0f;

            _rulerLength = CurrentRulerType == RulerType.DEFAULT ? DEFAULT_RULERS_LENGHT : LEADERBOARDS_RULERS_LENGHT;

            // The alpha lists get one 0 entry per meter quad, so later indexed assignments during
            // updates stay in range.
            _listRiskMeterAlpha = new List<float>(_listRiskMeter.Count);
            _listReturnMeterAlpha = new List<float>(_listReturnMeter.Count);
            for (int i = 0; i < _listRiskMeter.Count; i++)
            {
                _listRiskMeterAlpha.Add(0.0f);
            }
            for (int i = 0; i < _listReturnMeter.Count; i++)
            {
                _listReturnMeterAlpha.Add(0.0f);
            }

            // Restores the label spacing defaults in case SetVerticalRulersOffsetXText set them to
            // zero before a re-initialize.
            _VerticalRulerCharacterOffsetX = 0.075f;
            _VerticalRulerTextInitialOffsetX = 0.09f;

            // Caches each quad's Renderer so the per-frame alpha updates avoid calling
            // GetComponent.
            InitializeListRiskReturnRenderers();
        }

        /// <summary>
        /// Builds renderer lists parallel to the meter object lists, one GetComponent result per
        /// quad, in the same order.
        /// </summary>
        private void InitializeListRiskReturnRenderers()
        {
            if (_listRiskMeter != null)
            {
                _listRenderersRiskMeter = new List<Renderer>(_listRiskMeter.Count);
                for (int i = 0; i < _listRiskMeter.Count; i++)
                {
                    _listRenderersRiskMeter.Add(_listRiskMeter[i].GetComponent<Renderer>());
                }
            }

            if (_listReturnMeter != null)
            {
                _listRenderersReturnMeter = new List<Renderer>(_listReturnMeter.Count);
                for (int i = 0; i < _listReturnMeter.Count; i++)
                {
                    _listRenderersReturnMeter.Add(_listReturnMeter[i].GetComponent<Renderer>());
                }
            }
        }

        /// <summary>
        /// Sets the two axis name labels from the lookup built in Initialize. A type missing from
        /// axisRulerNames throws KeyNotFoundException.
        /// </summary>
        public void ChangeRulerType(Card.AxisValueType p_axisValueTypeX, Card.AxisValueType p_axisValueTypeY)
        {
            _textHorizontal.text = _dictAxisNames[p_axisValueTypeX];
            _textVertical.text = _dictAxisNames[p_axisValueTypeY];
        }

        /// <summary>
        /// Uses the backend's current mode.
        /// </summary>
        public void InitializeMaterialsForView(View.ViewType p_viewType)
        {
            InitializeMaterialsForView(p_viewType, BeltatoBackend.instance.CurrentMode);
        }

        /// <summary>
        /// Picks dotted and solid ruler materials and the label color for a mode. Sandbox view
        /// always uses the LEARN materials and the sandbox label color. Vertical entries choose
        /// their material by their current label, so the zero line is only recognized after an
        /// update has written "0%".
        /// </summary>
        public void InitializeMaterialsForView(View.ViewType p_viewType, ModeType p_modeType)
        {
            _materialRulerDotted = _modeMaterialsRuler.MaterialByMode(p_modeType);
            _materialRulerFull = _modeMaterialsZeroLine.MaterialByMode(p_modeType);

            // Leaderboard rulers give both bars the same fixed dark color regardless of mode.
            if (CurrentRulerType == RulerType.LEADERBOARDS)
            {
                _rendererVerticalBar.material.color = new Color(0.11764706f, 0.1254902f, 0.14901961f); 
                _rendererHorizontalBar.material.color = new Color(0.11764706f, 0.1254902f, 0.14901961f);
            }

            Color rulerTextColor = CardColors.CardRulerFrontViewColor.ColorByMode(p_modeType);
            if (p_viewType == View.ViewType.SANDBOX_VIEW)
            {
                _materialRulerDotted = _modeMaterialsRuler.MaterialByMode(ModeType.LEARN);
                _materialRulerFull = _modeMaterialsZeroLine.MaterialByMode(ModeType.LEARN);
                rulerTextColor = CardColors.CardRulerSandboxColor;
            }

            for (int i = 0; i < _listVerticalRulerData.Count; i++)
            {
                // A vertical entry showing "0%" gets the solid zero-line material; all other
                // vertical entries get the dotted one.
                if (_listVerticalRulerData[i].GetRulerText() != "0%")
                {
                    _listVerticalRulerData[i].rulerRenderer.material = _materialRulerDotted;
                    // The dotted texture's horizontal tiling depends on the screen shape: 250
                    // repeats when the main camera aspect is at least 1.7, otherwise 194.
                    if (Camera.main.aspect >= 1.7f)
                    {
                        _listVerticalRulerData[i].rulerRenderer.material.mainTextureScale = new Vector2(250, 1);
                    }
                    else
                    {
                        _listVerticalRulerData[i].rulerRenderer.material.mainTextureScale = new Vector2(194, 1);
                    }
                }
                else
                {
                    _listVerticalRulerData[i].rulerRenderer.material = _materialRulerFull;
                }
                _listVerticalRulerData[i].SetRulerTextColor(rulerTextColor);
            }

            // Horizontal ticks always use the solid material.
            for (int i = 0; i < _listHorizontalRulerData.Count; i++)
            {
                _listHorizontalRulerData[i].rulerRenderer.material = _materialRulerFull;
                _listHorizontalRulerData[i].SetRulerTextColor(rulerTextColor);
            }
        }

        /// <summary>
        /// Computes the x-axis ticks for the range [p_minScaling, p_maxScaling], places and labels
        /// the pooled entries, fades intermediate ticks near a step change, then sizes the risk
        /// meters. For example, min -3 and max 7 give a range of 10, a band of [8, 16], a step of 2
        /// and ticks -2, 0, 2, 4, 6.
        /// </summary>
        public void UpdateHorizontalRulers(float p_minScaling, float p_maxScaling, Card.AxisValueType p_axisTypeX, Card.AxisValueType p_axisTypeY, Vector2 p_cardSize)
        {
            float scaleRange = p_maxScaling - p_minScaling;
            // Hysteresis: the band is kept while the range stays inside it, so small zoom changes
            // don't change the step. On the first call both fields are 0, so any positive range
            // triggers a recompute.
            if (scaleRange > _maxXRange || scaleRange < _minXRange)
            {
                _maxXRange = FindMaxRange(scaleRange, 0.0625f);
                _minXRange = _maxXRange / 2;
            }
            
            // A quarter of the band minimum, so between four and eight ticks span the range before
            // clipping.
            float step = _minXRange / 4;
            // Rounds min to the first multiple of step at or above it. C# % keeps the dividend's
            // sign, so -3 % 2 = -1 gives -2, and 3 % 2 = 1 gives 2, which the next check bumps to
            // 4.
            float initialRuleMeasureValue = p_minScaling - (p_minScaling % step);
            if (initialRuleMeasureValue < p_minScaling)
            {
                initialRuleMeasureValue += step;
            }
            List<float> listHorizontalRulersValues = new List<float>();
            // do-while always adds at least one value, even when the first multiple already
            // exceeds max.
            do
            {
                float ruleMeasureValue = initialRuleMeasureValue;
                listHorizontalRulersValues.Add(ruleMeasureValue);

                initialRuleMeasureValue += step;
            } while (initialRuleMeasureValue < p_maxScaling);

            // Fraction of the band left above the current range, scaled by 10. It drops below 1
            // only when the range is within a tenth of the band width under the max. For example,
            // range 15.5 in [8, 16] gives 0.5 / 8 / 0.1 = 0.625.
            float alpha = (_maxXRange - scaleRange) / (_maxXRange - _minXRange) / 0.1f;
            List<float> listRulersToFade = new List<float>();

            // Near a step change, the coarser step of max / 4 is computed. Ticks that also fall on
            // it stay at full alpha, and the others use the fraction above. With step 2 and coarse
            // step 4, ticks 2, 6, 10 and 14 fade while 0, 4, 8 and 12 remain.
            if (alpha < 1.0f)
            {
                step = _maxXRange / 4;
                initialRuleMeasureValue = p_minScaling - (p_minScaling % step);
                if (initialRuleMeasureValue < p_minScaling)
                {
                    initialRuleMeasureValue += step;
                }
                do
                {
                    float ruleMeasureValue = initialRuleMeasureValue;
                    listRulersToFade.Add(ruleMeasureValue);

                    initialRuleMeasureValue += step;
                } while (initialRuleMeasureValue < p_maxScaling);
                
            }

            // Half the first entry's local y scale, used as the y of every horizontal tick.
            float verticalBarSize = _listHorizontalRulerData[0].transform.localScale.y / 2.0f;
            // Resets the parent's x to 0 and its y to the stored offset, overriding the x and y
            // that SetHorizontalBarScaleAndPosition placed there.
            _transformHorizontalRulersParent.localPosition = new Vector3(0.0f, _rulersHorizontalPositionY, _transformHorizontalRulersParent.localPosition.z);
            _transformHorizontalTextsParent.localPosition = new Vector3(0.0f, _transformHorizontalTextsParent.localPosition.y, _transformHorizontalTextsParent.localPosition.z);

            for (int i = 0; i < _listHorizontalRulerData.Count; i++)
            {
                float finalPositionX;
                // Only the first values.Count pool entries are used. Ticks beyond the pool size
                // are not drawn, and unused entries are disabled.
                if (i < listHorizontalRulersValues.Count)
                {
                    _listHorizontalRulerData[i].EnableRuler();
                    // The tick x comes from AUtilities.GetRelativeNewPosition, given the value,
                    // the scaling range and the card's half-width bounds.
                    finalPositionX = AUtilities.GetRelativeNewPosition(listHorizontalRulersValues[i], p_minScaling, p_maxScaling, -p_cardSize.x / 2.0f, p_cardSize.x / 2.0f);
                    _listHorizontalRulerData[i].SetRulerPosition(new Vector2(finalPositionX, verticalBarSize));
                    // Label precision grows as the range shrinks. At 4 or more, values are rounded
                    // to integers. At 2 or more, one decimal; at 0.06 or more, two; below that,
                    // three. Exact zero always prints "0%". The N formats use the current
                    // culture's separators.
                    _rulerText.Length = 0;
                    string decimalResult = string.Empty;
                    if (Mathf.Abs(scaleRange) >= 4.0f)
                    {
                        _rulerText = _rulerText.Append(Mathf.Round(listHorizontalRulersValues[i]) + "%");
                    }
                    else if (Mathf.Abs(scaleRange) >= 2.0f)
                    {
                        decimalResult = listHorizontalRulersValues[i] != 0.0f ? listHorizontalRulersValues[i].ToString("N1") : "0";
                        _rulerText = _rulerText.Append(decimalResult + "%");
                    }
                    else if (Mathf.Abs(scaleRange) >= 0.06f)
                    {
                        decimalResult = listHorizontalRulersValues[i] != 0.0f ? listHorizontalRulersValues[i].ToString("N2") : "0";
                        _rulerText = _rulerText.Append(decimalResult + "%");
                    }
                    else
                    {
                        decimalResult = listHorizontalRulersValues[i] != 0.0f ? listHorizontalRulersValues[i].ToString("N3") : "0";
                        _rulerText = _rulerText.Append(decimalResult + "%");
                    }

                    _listHorizontalRulerData[i].SetRulerText(_rulerText.ToString());
                    _listHorizontalRulerData[i].SetRulerTextPosition(new Vector2(finalPositionX, _transformHorizontalRulersParent.localPosition.y + 0.3f));

                    // Fading ticks get the fraction as their alpha directly. Other ticks get the
                    // overall fade level, so a fading tick is not dimmed further by SetAlpha.
                    if (alpha < 1.0f)
                    {
                        // The coarse tick lookup compares floats by exact equality.
                        if (!listRulersToFade.Contains(listHorizontalRulersValues[i]))
                        {
                            Color tempColor = _listHorizontalRulerData[i].rulerTextRenderer.material.color;
                            _listHorizontalRulerData[i].rulerTextRenderer.material.SetColor("_Color", new Color(tempColor.r, tempColor.g, tempColor.b, alpha));
                            _listHorizontalRulerData[i].rulerRenderer.material.SetFloat("_Alpha", alpha);
                        }
                        else
                        {
                            Color tempColor = _listHorizontalRulerData[i].rulerTextRenderer.material.color;
                            _listHorizontalRulerData[i].rulerTextRenderer.material.SetColor("_Color", new Color(tempColor.r, tempColor.g, tempColor.b, _currentAlpha));
                            _listHorizontalRulerData[i].rulerRenderer.material.SetFloat("_Alpha", _currentAlpha);
                        }
                    }
                    else
                    {
                        Color tempColor = _listHorizontalRulerData[i].rulerTextRenderer.material.color;
                        _listHorizontalRulerData[i].rulerTextRenderer.material.SetColor("_Color", new Color(tempColor.r, tempColor.g, tempColor.b, _currentAlpha));
                        _listHorizontalRulerData[i].rulerRenderer.material.SetFloat("_Alpha", _currentAlpha);
                    }
                }
                else
                {
                    _listHorizontalRulerData[i].DisableRuler();
                }

                // Any enabled tick whose world x lies left of the vertical bar's local x plus half
                // the ruler length is turned off again, including ones just positioned.
                float haxisOffsetY = _rendererVerticalBar.transform.localPosition.x + _rulerLength / 2.0f;
                if (_listHorizontalRulerData[i].transform.position.x < haxisOffsetY)
                {
                    _listHorizontalRulerData[i].DisableRuler();
                }
            }

            // Risk meters shade each tick segment lying above the benchmark risk, with one extra
            // quad for the stretch from the last tick to the right edge.
            if (_showBenchmarkMarkers)
            {

                // World width of one tick step, measured between entries 0 and 1. It assumes both
                // entries were positioned by this update.
                float ruleScale = _listHorizontalRulerData[1].transform.position.x - _listHorizontalRulerData[0].transform.position.x;
                // Meters start one ruler length in from the card's left edge, past the vertical
                // bar, and end at the right edge.
                float rulersStart = -p_cardSize.x * 0.5f + GetRulersLength();
                float rulersEnd = p_cardSize.x * 0.5f;

                for (int i = 0; i < _listRiskMeter.Count; i++)
                {
                    // Quad i covers the segment ending at tick i. Quad values.Count covers the
                    // tail after the last tick, and any higher quads are hidden.
                    if (i <= listHorizontalRulersValues.Count)
                    {
                        Vector3 quadPosition = Vector3.zero;
                        Vector3 quadScale = Vector3.zero;

                        float finalScaling = 1.0f;
                        // Example with step 2, ticks -2 to 6 and benchmark 3. Quads for ticks -2,
                        // 0 and 2 stay empty. The tick-4 quad is half width, 1 - (3 - 2) / 2 =
                        // 0.5. The tick-6 quad is full, and the tail runs from 6 to the right
                        // edge.
                        if (i < listHorizontalRulersValues.Count && listHorizontalRulersValues[i] > _benchmarkRisk)
                        {
                            if (_benchmarkRisk > listHorizontalRulersValues[i] - step)
                            {
                                finalScaling = 1.0f - (_benchmarkRisk - (listHorizontalRulersValues[i] - step)) / step;
                            }

                            // For the first segment, or one reaching past the meter start, the
                            // multiply below makes the width ruleScale times the fraction. That
                            // width is then clamped so the quad never extends left of rulersStart.
                            if (i == 0 || _listHorizontalRulerData[i].transform.position.x - ruleScale < rulersStart)
                            {
                                finalScaling *= ruleScale / (_listHorizontalRulerData[i].transform.position.x - rulersStart);
                                quadScale = new Vector3((_listHorizontalRulerData[i].transform.position.x - rulersStart) * finalScaling, (GetRulersLength()), 1.0f);
                                if (_listHorizontalRulerData[i].transform.position.x - quadScale.x < rulersStart)
                                {
                                    quadScale.x = _listHorizontalRulerData[i].transform.position.x - rulersStart;
                                }
                                // Centers each quad half its width left of the tick, at the
                                // horizontal bar's height, 0.01 toward negative z from the bar.
                                quadPosition = new Vector3(_listHorizontalRulerData[i].transform.position.x - quadScale.x * 0.5f, _transformHorizontalBar.position.y, _transformHorizontalBar.position.z - 0.01f);
                            }
                            else
                            {
                                quadScale = new Vector3(ruleScale * finalScaling, (GetRulersLength()), 1.0f);
                                quadPosition = new Vector3(_listHorizontalRulerData[i].transform.position.x - quadScale.x * 0.5f, _transformHorizontalBar.position.y, _transformHorizontalBar.position.z - 0.01f);
                            }
                        }
                        else if (i == listHorizontalRulersValues.Count && listHorizontalRulersValues[i - 1] + step > _benchmarkRisk)
                        {
                            // Tail quad, shown only when the benchmark lies below the next step
                            // beyond the last tick. A benchmark between the last tick and max
                            // shades the part from it to the right edge, with width (max -
                            // benchmark) / step steps. A benchmark at or past max gives no quad.
                            if (_benchmarkRisk > listHorizontalRulersValues[i - 1])
                            {
                                if (_benchmarkRisk < p_maxScaling)
                                {
                                    finalScaling = (p_maxScaling - _benchmarkRisk) / step  * ruleScale;
                                    quadScale = new Vector3(finalScaling, (GetRulersLength()), 1.0f);
                                    quadPosition = new Vector3(rulersEnd - quadScale.x * 0.5f, _transformHorizontalBar.position.y, _transformHorizontalBar.position.z - 0.01f);
                                }
                                else
                                {
                                    quadScale = Vector3.zero;
                                }
                            }
                            else
                            {
                                // Benchmark at or below the last tick: the tail covers everything
                                // from the last tick to the right edge.
                                quadScale = new Vector3(rulersEnd - _listHorizontalRulerData[i - 1].transform.position.x, (GetRulersLength()), 1.0f);
                                quadPosition = new Vector3(_listHorizontalRulerData[i - 1].transform.position.x + quadScale.x * 0.5f, _transformHorizontalBar.position.y, _transformHorizontalBar.position.z - 0.01f);
                            }
                        }
                        else
                        {
                            quadScale = Vector3.zero;
                        }

                        Color riskMeterColor = _listRenderersRiskMeter[i].material.color;
                    
                        // The gradient alpha is keyed to the segment's starting value, which is
                        // the tick minus step, or the last tick for the tail. It is then
                        // multiplied by the fade level.
                        if (i < listHorizontalRulersValues.Count)
                        {
                            _listRiskMeterAlpha[i] = GetRiskReturnQuadAlpha(step, _benchmarkRisk, listHorizontalRulersValues[i] - step);
                        }
                        else
                        {
                            _listRiskMeterAlpha[i] = GetRiskReturnQuadAlpha(step, _benchmarkRisk, listHorizontalRulersValues[i - 1]);
                        }

                        riskMeterColor.a = (_listRiskMeterAlpha[i] * _currentAlpha);
                        _listRenderersRiskMeter[i].material.color = riskMeterColor;

                        _listRiskMeter[i].transform.localScale = quadScale;
                        _listRiskMeter[i].transform.position = quadPosition;

                        // Zero or negative width deactivates the quad, so unused segments are
                        // hidden, not drawn at zero size.
                        if (_listRiskMeter[i].transform.localScale.x <= 0.0f)
                        {
                            _listRiskMeter[i].SetActive(false);
                        }
                        else
                        {
                            _listRiskMeter[i].SetActive(true);
                        }

                    }
                    else
                    {
                        _listRiskMeter[i].SetActive(false);
                    }

                }
            }
            else
            {
                // With the meters off, every risk quad is collapsed and deactivated on each
                // update.
                for (int i = 0; i < _listRiskMeter.Count; i++)
                {
                    _listRiskMeter[i].transform.localScale = Vector3.zero;
                    _listRiskMeter[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Vertical counterpart of the horizontal update. It uses the same band, step and fade
        /// logic. It also resizes each line to leave room for its left-side label and swaps
        /// zero-line styling as pooled entries gain or lose value 0. The tick values are kept in a
        /// field for UpdateVerticalRulersLines.
        /// </summary>
        public void UpdateVerticalRulers(float p_minScaling, float p_maxScaling, Card.AxisValueType p_axisTypeX, Card.AxisValueType p_axisTypeY, Vector2 p_cardSize)
        {
            float scaleRange = p_maxScaling - p_minScaling;
            if (scaleRange > _maxYRange || scaleRange < _minYRange)
            {
                _maxYRange = FindMaxRange(scaleRange, 0.0625f);
                _minYRange = _maxYRange / 2;
            }

            float step = _minYRange / 4;
            float initialRuleMeasureValue = p_minScaling - (p_minScaling % step);
            if (initialRuleMeasureValue < p_minScaling)
            {
                initialRuleMeasureValue += step;
            }
            _listVerticalRulersValues = new List<float>();
            do
            {
                float ruleMeasureValue = initialRuleMeasureValue;
                _listVerticalRulersValues.Add(ruleMeasureValue);

                initialRuleMeasureValue += step;
            } while (initialRuleMeasureValue < p_maxScaling);

            float alpha = (_maxYRange - scaleRange) / (_maxYRange - _minYRange) / 0.1f;
            List<float> listRulersToFade = new List<float>();
            if (alpha < 1.0f)
            {
                step = _maxYRange / 4;
                initialRuleMeasureValue = p_minScaling - (p_minScaling % step);
                if(initialRuleMeasureValue < p_minScaling)
                {
                    initialRuleMeasureValue += step;
                }
                do
                {
                    float ruleMeasureValue = initialRuleMeasureValue;
                    listRulersToFade.Add(ruleMeasureValue);

                    initialRuleMeasureValue += step;
                } while (initialRuleMeasureValue < p_maxScaling);
            }

            for (int i = 0; i < _listVerticalRulerData.Count; i++)
            {
                if (i < _listVerticalRulersValues.Count)
                {
                    _listVerticalRulerData[i].EnableRuler();
                    float finalPositionX;
                    // Captures whether this entry showed "0%" before its label is rewritten, so
                    // the style swap below runs only when the zero status changes.
                    bool line = _listVerticalRulerData[i].GetRulerText() == "0%";
                    _rulerText.Length = 0;
                    if (Mathf.Abs(scaleRange) >= 4.0f)
                    {
                        _rulerText = _rulerText.Append(Mathf.Round(_listVerticalRulersValues[i]) + "%");
                    }
                    else if (Mathf.Abs(scaleRange) >= 2.0f)
                    {
                        string decimalResult = _listVerticalRulersValues[i] != 0.0f ? _listVerticalRulersValues[i].ToString("N1") : "0";
                        _rulerText = _rulerText.Append(decimalResult + "%");
                    }
                    else if (Mathf.Abs(scaleRange) >= 0.06f)
                    {
                        string decimalResult = _listVerticalRulersValues[i] != 0.0f ? _listVerticalRulersValues[i].ToString("N2") : "0";
                        _rulerText = _rulerText.Append(decimalResult + "%");
                    }
                    else
                    {
                        string decimalResult = _listVerticalRulersValues[i] != 0.0f ? _listVerticalRulersValues[i].ToString("N3") : "0";
                        _rulerText = _rulerText.Append(decimalResult + "%");
                    }
                    
                    _listVerticalRulerData[i].SetRulerText(_rulerText.ToString());

                    // Label length drives the layout. With the default offsets, "12%" reserves
                    // 0.09 + 0.075 × 3 = 0.315 on each side. The line width becomes card width
                    // minus (offset X + 0.63), and it is centered 0.315 plus half offset X to the
                    // right.
                    int textLength = _listVerticalRulerData[i].GetRulerText().Length;
                    float newWidth = p_cardSize.x - (_verticalRulersOffsetX + (_VerticalRulerTextInitialOffsetX + _VerticalRulerCharacterOffsetX * textLength) * 2);
                    _listVerticalRulerData[i].transform.localScale = new Vector3(newWidth, _listVerticalRulerData[i].transform.localScale.y, _listVerticalRulerData[i].transform.localScale.z);

                    // Despite its name, finalPositionX is the tick's y, mapped into the card's
                    // half-height bounds, and it is shifted by the vertical offset.
                    finalPositionX = AUtilities.GetRelativeNewPosition(_listVerticalRulersValues[i], p_minScaling, p_maxScaling, -p_cardSize.y / 2, p_cardSize.y / 2);

                    float horizontalOffsetX = _verticalRulersOffsetX / 2.0f  + _VerticalRulerTextInitialOffsetX + _VerticalRulerCharacterOffsetX * textLength;
                    _listVerticalRulerData[i].SetRulerPosition(new Vector2(horizontalOffsetX, finalPositionX + _verticalRulersOffsetY));

                    // The label sits at the left card edge plus offset X and the reserved text
                    // space, at the tick's height.
                    float textOffsetX = -p_cardSize.x / 2 + _verticalRulersOffsetX + _VerticalRulerTextInitialOffsetX + _VerticalRulerCharacterOffsetX * textLength;
                    float textOffsetY = finalPositionX + _verticalRulersOffsetY;
                    _listVerticalRulerData[i].SetRulerTextPosition(new Vector2(textOffsetX, textOffsetY));

                    // An entry that was the zero line but now holds a nonzero value goes back to
                    // the thin 0.025 dotted style. An entry newly holding 0 gets the solid
                    // material and a 0.028 thickness.
                    if (line && !(_listVerticalRulersValues[i] == 0.0f))
                    {
                        _listVerticalRulerData[i].transform.localScale = new Vector3(_listVerticalRulerData[i].transform.localScale.x, 0.025f, _listVerticalRulerData[i].transform.localScale.z);
                        _listVerticalRulerData[i].rulerRenderer.material = _materialRulerDotted;
                        if (Camera.main.aspect >= 1.7f)
                        {
                            _listVerticalRulerData[i].rulerRenderer.material.mainTextureScale = new Vector2(250, 1);
                        }
                        else
                        {
                            _listVerticalRulerData[i].rulerRenderer.material.mainTextureScale = new Vector2(194, 1);
                        }
                    }
                    else if (!line && _listVerticalRulersValues[i] == 0.0f)
                    {
                        _listVerticalRulerData[i].transform.localScale = new Vector3(_listVerticalRulerData[i].transform.localScale.x, 0.028f, _listVerticalRulerData[i].transform.localScale.z);
                        _listVerticalRulerData[i].rulerRenderer.material = _materialRulerFull;
                    }

                    if (alpha < 1.0f)
                    {
                        if (!listRulersToFade.Contains(_listVerticalRulersValues[i]))
                        {
                            Color tempColor = _listVerticalRulerData[i].rulerTextRenderer.material.color;
                            _listVerticalRulerData[i].rulerTextRenderer.material.SetColor("_Color", new Color(tempColor.r, tempColor.g, tempColor.b, alpha));
                            _listVerticalRulerData[i].rulerRenderer.material.SetFloat("_Alpha", alpha);
                        }
                        else
                        {
                            Color tempColor = _listVerticalRulerData[i].rulerTextRenderer.material.color;
                            _listVerticalRulerData[i].rulerTextRenderer.material.SetColor("_Color", new Color(tempColor.r, tempColor.g, tempColor.b, _currentAlpha));
                            _listVerticalRulerData[i].rulerRenderer.material.SetFloat("_Alpha", _currentAlpha);
                        }
                    }
                    else
                    {
                        Color tempColor = _listVerticalRulerData[i].rulerTextRenderer.material.color;
                        _listVerticalRulerData[i].rulerTextRenderer.material.SetColor("_Color", new Color(tempColor.r, tempColor.g, tempColor.b, _currentAlpha));
                        _listVerticalRulerData[i].rulerRenderer.material.SetFloat("_Alpha", _currentAlpha);
                    }
                }
                else
                {
                    _listVerticalRulerData[i].DisableRuler();
                }

                // Ticks whose world y falls below the horizontal bar's local y plus half the ruler
                // length are hidden.
                float vaxisOffsetY = _rendererHorizontalBar.transform.localPosition.y + _rulerLength / 2.0f;
                if (_listVerticalRulerData[i].transform.position.y < vaxisOffsetY)
                {
                    _listVerticalRulerData[i].DisableRuler();
                }
            }

            // Return meters shade the region below the benchmark return, one quad per segment
            // ending at each tick, plus a top quad above the last tick.
            if (_showBenchmarkMarkers)
            {
                // World height of one tick step, from vertical entries 0 and 1.
                float ruleScale = _listVerticalRulerData[1].transform.position.y - _listVerticalRulerData[0].transform.position.y;
                float rulersStart = -p_cardSize.y * 0.5f + GetRulersLength();
                float rulersEnd = p_cardSize.y * 0.5f;

                for (int i = 0; i < _listReturnMeter.Count; i++)
                {
                    if (i <= _listVerticalRulersValues.Count)
                    {
                        Vector3 quadPosition = Vector3.zero;
                        Vector3 quadScale = Vector3.zero;

                        float finalScaling = 1.0f;
                        // A segment qualifies when its lower tick, the tick minus step, is below
                        // the benchmark. With ticks -2 to 6, step 2 and benchmark 3: the segments
                        // ending at -2, 0 and 2 are full, the one ending at 4 is half filled from
                        // 2 to 3, and the top quad is empty.
                        if (i < _listVerticalRulersValues.Count && _listVerticalRulersValues[i] - step < _benchmarkReturn)
                        {
                            if (_listVerticalRulersValues[i] > _benchmarkReturn)
                            {
                                // If the segment crosses the meter start, the value at rulersStart
                                // is worked out. That value is min plus the ruler length converted
                                // to value units, ruleScale per step. The quad then rises from
                                // rulersStart to the benchmark, and it is empty when the benchmark
                                // is at or below min.
                                if (_listVerticalRulerData[i].transform.position.y - ruleScale < rulersStart)
                                {
                                    if (_benchmarkReturn > p_minScaling)
                                    {
                                        float ratio = (GetRulersLength() * step) / ruleScale;
                                        float startRuler = p_minScaling + ratio;
                                        finalScaling = (_benchmarkReturn - startRuler) / step * ruleScale;
                                        quadScale = new Vector3(GetRulersLength(), finalScaling, 1.0f);
                                        quadPosition = new Vector3(_transformVerticalBar.position.x, rulersStart + quadScale.y * 0.5f, _transformVerticalBar.position.z - 0.01f);
                                    }
                                    else
                                    {
                                        quadScale = Vector3.zero;
                                    }
                                }
                                else
                                {
                                    // Fills the fraction of the segment below the benchmark,
                                    // starting one step below the tick.
                                    finalScaling = (_benchmarkReturn - (_listVerticalRulersValues[i] - step)) / step;
                                    quadScale = new Vector3(GetRulersLength(), (ruleScale * finalScaling), 1.0f);
                                    quadPosition = new Vector3(_transformVerticalBar.position.x, _listVerticalRulerData[i].transform.position.y - ruleScale + quadScale.y * 0.5f, _transformVerticalBar.position.z - 0.01f);
                                }
                            }
                            else
                            {
                                // Whole segment below the benchmark: a full step tall, trimmed so
                                // it starts no lower than rulersStart.
                                quadScale = new Vector3(GetRulersLength(), ruleScale, 1.0f);
                                if (_listVerticalRulerData[i].transform.position.y - quadScale.y < rulersStart)
                                {
                                    quadScale.y = _listVerticalRulerData[i].transform.position.y - rulersStart;
                                }
                                quadPosition = new Vector3(_transformVerticalBar.position.x, _listVerticalRulerData[i].transform.position.y - quadScale.y * 0.5f, _transformVerticalBar.position.z - 0.01f);
                            }
                        }
                        else if (i == _listVerticalRulersValues.Count && _benchmarkReturn > _listVerticalRulersValues[i - 1])
                        {
                            // Top quad. When the benchmark lies within one step above the last
                            // tick, the height works out to ruleScale times the fraction above the
                            // last tick. That height is capped at the card's top edge; otherwise
                            // the quad fills to the edge.
                            if (_listVerticalRulersValues[i - 1] + step > _benchmarkReturn)
                            {
                                finalScaling = (_benchmarkReturn - _listVerticalRulersValues[i - 1]) / step;
                                finalScaling *= ruleScale / (rulersEnd - _listVerticalRulerData[i - 1].transform.position.y);
                                quadScale = new Vector3(GetRulersLength(), (rulersEnd - _listVerticalRulerData[i - 1].transform.position.y) * finalScaling, 1.0f);
                                if(_listVerticalRulerData[i - 1].transform.position.y + quadScale.y > rulersEnd)
                                {
                                    quadScale.y = rulersEnd - _listVerticalRulerData[i - 1].transform.position.y;
                                }
                                quadPosition = new Vector3(_transformVerticalBar.position.x, _listVerticalRulerData[i - 1].transform.position.y + quadScale.y * 0.5f, _transformVerticalBar.position.z - 0.01f);
                            }
                            else
                            {
                                quadScale = new Vector3(GetRulersLength(), rulersEnd - _listVerticalRulerData[i - 1].transform.position.y, 1.0f);
                                quadPosition = new Vector3(_transformVerticalBar.position.x, _listVerticalRulerData[i - 1].transform.position.y + quadScale.y * 0.5f, _transformVerticalBar.position.z - 0.01f);
                            }
                        }
                        else
                        {
                            quadScale = Vector3.zero;
                        }
                        
                        Color returnMeterColor = _listRenderersReturnMeter[i].material.color;

                        // The values are negated so the gradient grows downward, stronger the
                        // further a segment lies below the benchmark. The top quad uses the next
                        // step above the last tick.
                        if (i < _listVerticalRulersValues.Count)
                        {
                            _listReturnMeterAlpha[i] = GetRiskReturnQuadAlpha(step, -_benchmarkReturn, -_listVerticalRulersValues[i]);
                            returnMeterColor.a = (_listReturnMeterAlpha[i] * _currentAlpha);
                        }
                        else
                        {
                            _listReturnMeterAlpha[i] = GetRiskReturnQuadAlpha(step, -_benchmarkReturn, -(_listVerticalRulersValues[i - 1] + step));
                            returnMeterColor.a = (_listReturnMeterAlpha[i] * _currentAlpha);
                        }

                        _listRenderersReturnMeter[i].material.color = returnMeterColor;

                        _listReturnMeter[i].transform.localScale = quadScale;
                        _listReturnMeter[i].transform.position = quadPosition;

                        // Zero height deactivates the quad.
                        if (_listReturnMeter[i].transform.localScale.y <= 0.0f)
                        {
                            _listReturnMeter[i].SetActive(false);
                        }
                        else
                        {
                            _listReturnMeter[i].SetActive(true);
                        }

                    }
                    else
                    {
                        _listReturnMeter[i].SetActive(false);
                    }
                }
            }
            else
            {
                for (int i = 0; i < _listReturnMeter.Count; i++)
                {
                    _listReturnMeter[i].transform.localScale = Vector3.zero;
                    _listReturnMeter[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Update the Vertical Rulers when the Horizontal Bar starts to show/hide
        /// </summary>
        public void UpdateVerticalRulersLines(bool p_horizontalBarEnabled)
        {
            // Re-enables every pooled entry that has a current tick value, then hides those below
            // the horizontal bar. The cutoff is half a ruler length above the bar's center when
            // the bar is shown, and half a ruler length below it when hidden.
            float haxisOffsetY = p_horizontalBarEnabled ? _rendererHorizontalBar.transform.localPosition.y + _rulerLength / 2.0f : _rendererHorizontalBar.transform.localPosition.y - _rulerLength / 2.0f;
            for (int i = 0; i < _listVerticalRulerData.Count; i++)
            {
                if (i < _listVerticalRulersValues.Count)
                {
                    _listVerticalRulerData[i].EnableRuler();
                }
                if (_listVerticalRulerData[i].transform.position.y < haxisOffsetY)
                {
                    _listVerticalRulerData[i].DisableRuler();
                }
            }
        }

        /// <summary>
        /// Runs the vertical update before the horizontal one. The two share only the label buffer
        /// and the fade level.
        /// </summary>
        public void UpdateRulers(Vector2 p_minScaling, Vector2 p_maxScaling, Card.AxisValueType p_axisTypeX, Card.AxisValueType p_axisTypeY, Vector2 p_cardSize)
        {
            UpdateVerticalRulers(p_minScaling.y, p_maxScaling.y, p_axisTypeX, p_axisTypeY, p_cardSize);
            UpdateHorizontalRulers(p_minScaling.x, p_maxScaling.x, p_axisTypeX, p_axisTypeY, p_cardSize);
        }

        /// <summary>
        /// Takes effect at the next update; meters are not redrawn here.
        /// </summary>
        public void EnableBenchmarkMarkers()
        {
            _showBenchmarkMarkers = true;
        }

        public void DisableBenchmarkMarkers()
        {
            _showBenchmarkMarkers = false;
        }

        /// <summary>
        /// Stored only and read by the next horizontal update. The return setter works the same way
        /// for the vertical update.
        /// </summary>
        public void SetBenchmarkRiskValue(float p_benchmarkRisk)
        {
            _benchmarkRisk = p_benchmarkRisk;
        }

        public void SetBenchmarkReturnValue(float p_benchmarkReturn)
        {
            _benchmarkReturn = p_benchmarkReturn;
        }

        /// <summary>
        /// Gives a meter quad alpha between 0.2 and 0.5 that rises by whole steps away from the
        /// benchmark. It spreads 0.3 over a number of rulers derived from the step and a threshold
        /// of 10. With step 2, benchmark 3 and segment starts 2, 4, 10, 12: ratio 1, n = ceil(9 /
        /// 2) = 5, alpha 0.2, 0.26, 0.44, then 0.5 from the cap.
        /// </summary>
        private float GetRiskReturnQuadAlpha(float p_ruleScale, float p_initialValue, float p_currentValue)
        {
            // Distance from the benchmark to the next step boundary, taking the absolute value so
            // negated return inputs give the same result.
            float ratio = p_ruleScale - Mathf.Abs(p_initialValue % p_ruleScale);
            int numberOfFutureRuler;
            if (ratio > 10)
            {
                numberOfFutureRuler = 1;
            }
            else
            {
                numberOfFutureRuler = Mathf.CeilToInt((10 - ratio) / p_ruleScale);
            }
            float alphaRatio = 0.3f / numberOfFutureRuler;

            // Whole steps from the benchmark, truncated toward zero. Segments at or below the
            // benchmark clamp to 0, the minimum alpha.
            int currentRuler = (int)((p_currentValue - p_initialValue + p_ruleScale) / p_ruleScale);
            if (currentRuler < 0)
            {
                currentRuler = 0;
            }
            float alpha = 0.2f + currentRuler * alphaRatio;
            if (alpha > 0.5f)
            {
                alpha = 0.5f;
            }

            return alpha;
        }

        /// <summary>
        /// Activates the x-axis bar, label, lines and texts. Unless immediate, it starts all alphas
        /// at 0 and tweens them to 1 over 0.5 seconds. The tween sets raw alpha, not scaled by the
        /// current fade level.
        /// </summary>
        public void ShowXAxisBar(bool p_imediate = true)
        {
            _transformHorizontalRulersParent.gameObject.SetActive(true);
            _transformHorizontalTextsParent.gameObject.SetActive(true);
            _transformHorizontalBar.gameObject.SetActive(true);
            _textHorizontal.gameObject.SetActive(true);

            if (!p_imediate)
            {
                SetAxisAlpha(DirectionType.HORIZONTAL, 00.0f);
                SetRulerLinesAlpha(DirectionType.HORIZONTAL, 0.0f);
                SetRulerTextsAlpha(DirectionType.HORIZONTAL, 00.0f);

                RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                    StartNewTween(0.0f, 1.0f, 0.5f, EaseType.LINEAR, (p_value) => {
                        SetAxisAlpha(DirectionType.HORIZONTAL, p_value);
                        SetRulerLinesAlpha(DirectionType.HORIZONTAL, p_value);
                        SetRulerTextsAlpha(DirectionType.HORIZONTAL, p_value);
                    });
            }
            else
            {
                SetAxisAlpha(DirectionType.HORIZONTAL, 1.0f);
                SetRulerLinesAlpha(DirectionType.HORIZONTAL, 1.0f);
                SetRulerTextsAlpha(DirectionType.HORIZONTAL, 1.0f);
            }
        }

        /// <summary>
        /// Same as ShowXAxisBar for the y axis and its parents.
        /// </summary>
        public void ShowYAxisBar(bool p_imediate = true)
        {
            _transformVerticalRulersParent.gameObject.SetActive(true);
            _transformVerticalTextsParent.gameObject.SetActive(true);
            _transformVerticalBar.gameObject.SetActive(true);
            _textVertical.gameObject.SetActive(true);

            if (!p_imediate)
            {
                SetAxisAlpha(DirectionType.VERTICAL, 0.0f);
                SetRulerLinesAlpha(DirectionType.VERTICAL, 0.0f);
                SetRulerTextsAlpha(DirectionType.VERTICAL, 00.0f);

                RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                    StartNewTween(0.0f, 1.0f, 0.5f, EaseType.LINEAR, (p_value) => {
                        SetAxisAlpha(DirectionType.VERTICAL, p_value);
                        SetRulerLinesAlpha(DirectionType.VERTICAL, p_value);
                        SetRulerTextsAlpha(DirectionType.VERTICAL, p_value);
                    });
            }
            else
            {
                SetAxisAlpha(DirectionType.VERTICAL, 1.0f);
                SetRulerLinesAlpha(DirectionType.VERTICAL, 1.0f);
                SetRulerTextsAlpha(DirectionType.VERTICAL, 1.0f);
            }
        }

        /// <summary>
        /// Always activates the bar and label at alpha 0 first. With a positive duration it tweens
        /// to 1 whatever p_enabled is, and only the completion callback applies p_enabled to
        /// activity and final alpha. Without a duration only the alpha is set, and both objects
        /// stay active.
        /// </summary>
        public void SetRulerVerticalBar(bool p_enabled, float p_duration)
        {
            SetAxisAlpha(DirectionType.VERTICAL, 0.0f);

            _transformVerticalBar.gameObject.SetActive(true);
            _textVertical.gameObject.SetActive(true);

            if (p_duration > 0.0f)
            {
                RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                    StartNewTween(0.0f, 1.0f, p_duration, EaseType.LINEAR, (p_value) => {
                        SetAxisAlpha(DirectionType.VERTICAL, p_value);
                    }, 

                    () => {
                        _transformVerticalBar.gameObject.SetActive(p_enabled);
                        _textVertical.gameObject.SetActive(p_enabled);
                        SetAxisAlpha(DirectionType.VERTICAL, p_enabled ? 1.0f : 0.0f);
                    });
            }
            else
            {
                SetAxisAlpha(DirectionType.VERTICAL, p_enabled ? 1.0f : 0.0f);
            }
        }

        /// <summary>
        /// Horizontal version of SetRulerVerticalBar, but it always starts a tween, even for a
        /// non-positive duration.
        /// </summary>
        public void SetRulerHorizontalBar(bool p_enabled, float p_duration)
        {
            SetAxisAlpha(DirectionType.HORIZONTAL, 0.0f);

            _transformHorizontalBar.gameObject.SetActive(true);
            _textHorizontal.gameObject.SetActive(true);

            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                StartNewTween(0.0f, 1.0f, p_duration, EaseType.LINEAR, (p_value) => {
                    SetAxisAlpha(DirectionType.HORIZONTAL, p_value);
                },

                () => {
                    _transformHorizontalBar.gameObject.SetActive(p_enabled);
                    _textHorizontal.gameObject.SetActive(p_enabled);
                    SetAxisAlpha(DirectionType.HORIZONTAL, p_enabled ? 1.0f : 0.0f);
                });
        }

        /// <summary>
        /// Activates the vertical line parent and tweens line alpha from 0 to 1. On completion,
        /// p_enabled sets the parent's activity and the final alpha.
        /// </summary>
        public void SetVerticalRulerLines(bool p_enabled, float p_duration)
        {
            _transformVerticalRulersParent.gameObject.SetActive(true);

            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                StartNewTween(0.0f, 1.0f, p_duration, EaseType.LINEAR, (p_value) => {
                    SetRulerLinesAlpha(DirectionType.VERTICAL, p_value);
                },

                () => {
                    _transformVerticalRulersParent.gameObject.SetActive(p_enabled);
                    SetRulerLinesAlpha(DirectionType.VERTICAL, p_enabled ? 1.0f : 0.0f);
                });
        }

        public void SetHorizontalRulerLines(bool p_enabled, float p_duration)
        {
            _transformHorizontalRulersParent.gameObject.SetActive(true);

            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                StartNewTween(0.0f, 1.0f, p_duration, EaseType.LINEAR, (p_value) => {
                    SetRulerLinesAlpha(DirectionType.HORIZONTAL, p_value);
                },

                () => {
                    _transformHorizontalRulersParent.gameObject.SetActive(p_enabled);
                    SetRulerLinesAlpha(DirectionType.HORIZONTAL, p_enabled ? 1.0f : 0.0f);
                });
        }

        /// <summary>
        /// Sets label alpha to 0 and activates the parent. A positive duration tweens in and
        /// applies p_enabled at the end. Otherwise the final alpha is set at once and the parent
        /// stays active.
        /// </summary>
        public void SetVerticalRulerLinesText(bool p_enabled, float p_duration)
        {
            SetRulerTextsAlpha(DirectionType.VERTICAL, 0.0f);

            _transformVerticalTextsParent.gameObject.SetActive(true);

            if (p_duration > 0.0f)
            {
                RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                    StartNewTween(0.0f, 1.0f, p_duration, EaseType.LINEAR, (p_value) => {
                        SetRulerTextsAlpha(DirectionType.VERTICAL, p_value);
                    },

                    () => {
                        _transformVerticalTextsParent.gameObject.SetActive(p_enabled);
                        SetRulerTextsAlpha(DirectionType.VERTICAL, p_enabled ? 1.0f : 0.0f);
                    });
            }
            else
            {
                SetRulerTextsAlpha(DirectionType.VERTICAL, p_enabled ? 1.0f : 0.0f);
            }
            
        }

        /// <summary>
        /// Horizontal label version. Like SetRulerHorizontalBar, it always uses a tween.
        /// </summary>
        public void SetHorizontalRulerLinesText(bool p_enabled, float p_duration)
        {
            SetRulerTextsAlpha(DirectionType.HORIZONTAL, 0.0f);

            _transformHorizontalTextsParent.gameObject.SetActive(true);

            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                StartNewTween(0.0f, 1.0f, p_duration, EaseType.LINEAR, (p_value) => {
                    SetRulerTextsAlpha(DirectionType.HORIZONTAL, p_value);
                },

                () => {
                    _transformHorizontalTextsParent.gameObject.SetActive(p_enabled);
                    SetRulerTextsAlpha(DirectionType.HORIZONTAL, p_enabled ? 1.0f : 0.0f);
                });
        }

        /// <summary>
        /// The animated path fades all x-axis parts from 1 to 0 over 0.5 seconds before
        /// deactivating them. The immediate path deactivates at once and leaves their alphas
        /// unchanged.
        /// </summary>
        public void HideXAxisBar(bool p_imediate)
        {
            if (!p_imediate)
            {
                RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                    StartNewTween(1.0f, 0.0f, 0.5f, EaseType.LINEAR, (p_value) => {
                        SetAxisAlpha(DirectionType.HORIZONTAL, p_value);
                        SetRulerLinesAlpha(DirectionType.HORIZONTAL, p_value);
                        SetRulerTextsAlpha(DirectionType.HORIZONTAL, p_value);
                    },

                    () => {
                        _transformHorizontalRulersParent.gameObject.SetActive(false);
                        _transformHorizontalTextsParent.gameObject.SetActive(false);
                        _transformHorizontalBar.gameObject.SetActive(false);
                        _textHorizontal.gameObject.SetActive(false);
                    });
            }
            else
            {
                _transformHorizontalRulersParent.gameObject.SetActive(false);
                _transformHorizontalTextsParent.gameObject.SetActive(false);
                _transformHorizontalBar.gameObject.SetActive(false);
                _textHorizontal.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Same as HideXAxisBar for the y axis.
        /// </summary>
        public void HideYAxisBar(bool p_imediate)
        {
            if (!p_imediate)
            {
                RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                    StartNewTween(1.0f, 0.0f, 0.5f, EaseType.LINEAR, (p_value) => {
                        SetAxisAlpha(DirectionType.VERTICAL, p_value);
                        SetRulerLinesAlpha(DirectionType.VERTICAL, p_value);
                        SetRulerTextsAlpha(DirectionType.VERTICAL, p_value);
                    },

                    () => {
                        _transformVerticalRulersParent.gameObject.SetActive(false);
                        _transformVerticalTextsParent.gameObject.SetActive(false);
                        _transformVerticalBar.gameObject.SetActive(false);
                        _textVertical.gameObject.SetActive(false);
                    });
            }
            else
            {
                _transformVerticalRulersParent.gameObject.SetActive(false);
                _transformVerticalTextsParent.gameObject.SetActive(false);
                _transformVerticalBar.gameObject.SetActive(false);
                _textVertical.gameObject.SetActive(false);
            }
        }

        public Renderer GetHorizontalBlackBarRenderer()
        {
            return _rendererHorizontalBar;
        }

        public Renderer GetVerticalBlackBarRenderer()
        {
            return _rendererVerticalBar;
        }

        /// <summary>
        /// Depends on the ruler type chosen in Initialize.
        /// </summary>
        public float GetRulersLength()
        {
            return _rulerLength;
        }

        /// <summary>
        /// Doubles the step from 0.0625 until it is strictly greater than the range. For example, a
        /// range of 10 gives 16. A range of zero or below returns 0.0625 at once.
        /// </summary>
        private float FindMaxRange(float p_scaleRange, float p_step = 0.0625f)
        {
            if (p_step > p_scaleRange)
            {
                return p_step;
            }
            p_step += p_step;

            return FindMaxRange(p_scaleRange, p_step);
        }

        /// <summary>
        /// Places the x-axis bar and moves its label and the ruler parent to the same local x and
        /// y. The next horizontal update puts the ruler parent back at x 0 and the stored y.
        /// </summary>
        public void SetHorizontalBarScaleAndPosition(Vector3 p_scale, Vector3 p_position)
        {
            _transformHorizontalBar.localScale = p_scale;
            _transformHorizontalBar.localPosition = new Vector3(p_position.x, p_position.y, _transformHorizontalBar.localPosition.z);
            _textHorizontal.transform.localPosition = new Vector3(p_position.x, p_position.y, _textHorizontal.transform.localPosition.z);
            // Puts the label 0.03 toward negative z from the bar in world space.
            _textHorizontal.transform.position = new Vector3(_textHorizontal.transform.position.x, _textHorizontal.transform.position.y, _transformHorizontalBar.position.z - 0.03f);

            _transformHorizontalRulersParent.transform.localPosition = new Vector3(p_position.x, p_position.y, _transformHorizontalRulersParent.transform.localPosition.z);
        }

        /// <summary>
        /// Uses the horizontal bar's local z for the vertical bar and label, and centers the label
        /// at half the ruler length.
        /// </summary>
        public void SetVerticalBarScaleAndPosition(Vector3 p_scale, Vector3 p_position)
        {
            _transformVerticalBar.localScale = p_scale;
            _transformVerticalBar.localPosition = new Vector3(p_position.x, p_position.y, _transformHorizontalBar.localPosition.z);
            _textVertical.transform.localPosition = new Vector3(p_position.x, GetRulersLength() / 2, _transformHorizontalBar.localPosition.z);
            _textVertical.transform.position = new Vector3(_textVertical.transform.position.x, _textVertical.transform.position.y, _transformHorizontalBar.position.z - 0.03f);
        }

        public void SetRulersHorizontalPositionY(float p_offset)
        {
            _rulersHorizontalPositionY = p_offset;
        }

        public void SetVerticalRulersOffsetX(float p_offset)
        {
            _verticalRulersOffsetX = p_offset;
        }

        /// <summary>
        /// Turning label spacing off makes vertical lines span the full width minus offset X, with
        /// labels at the left edge.
        /// </summary>
        public void SetVerticalRulersOffsetXText(bool p_enabled)
        {
            _VerticalRulerCharacterOffsetX = p_enabled ? 0.075f : 0.0f;
            _VerticalRulerTextInitialOffsetX = p_enabled ? 0.09f : 0.0f;
        }

        public void SetVerticalRulersOffsetY(float p_positionY)
        {
            _verticalRulersOffsetY = p_positionY;
        }

        #region FADE
        /// <summary>
        /// Tweens the overall fade level from its current value to 1, so a fade started mid-way
        /// continues without a jump. The callback runs when the tween completes.
        /// </summary>
        public void FadeIn(float p_duration = 0.4f, Action p_fadeCallback = null)
        {
            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                StartNewTween(_currentAlpha, 1.0f, p_duration, EaseType.LINEAR, (p_value) => {
                    SetAlpha(p_value);
                }, p_fadeCallback);
        }

        public void FadeOut(float p_duration = 0.4f, Action p_fadeCallback = null)
        {
            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().
                StartNewTween(_currentAlpha, 0.0f, p_duration, EaseType.LINEAR, SetAlpha, p_fadeCallback);
        }

        /// <summary>
        /// Stores the fade level for later updates. A positive value activates the whole object and
        /// applies it to bars, labels, lines and texts on both axes. Zero or below only deactivates
        /// the object and leaves the part alphas as they were.
        /// </summary>
        public void SetAlpha(float p_alpha)
        {
            _currentAlpha = p_alpha;
            if (_currentAlpha > 0.0f)
            {
                this.gameObject.SetActive(true);
                SetAxisAlpha(DirectionType.VERTICAL, p_alpha);
                SetRulerLinesAlpha(DirectionType.VERTICAL, p_alpha);
                SetRulerTextsAlpha(DirectionType.VERTICAL, p_alpha);

                SetAxisAlpha(DirectionType.HORIZONTAL, p_alpha);
                SetRulerLinesAlpha(DirectionType.HORIZONTAL, p_alpha);
                SetRulerTextsAlpha(DirectionType.HORIZONTAL, p_alpha);
            }
            else
            {
                this.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Applies alpha to one axis: the bar at 0.7 × alpha, the name label at full alpha, and
        /// each meter quad at its stored gradient alpha × alpha. Renderers are turned off only at
        /// exactly 0.
        /// </summary>
        private void SetAxisAlpha(DirectionType p_directionType, float p_alpha)
        {
            Renderer rendererAxisBar = p_directionType == DirectionType.HORIZONTAL ? _rendererHorizontalBar : _rendererVerticalBar;
            TextMesh axisBarText = p_directionType == DirectionType.HORIZONTAL ? _textHorizontal : _textVertical;
            List<Renderer> listImageRendererAlpha = p_directionType == DirectionType.HORIZONTAL ? _listRenderersRiskMeter : _listRenderersReturnMeter;
            List<float> listImageAlpha = p_directionType == DirectionType.HORIZONTAL ? _listRiskMeterAlpha : _listReturnMeterAlpha;

            rendererAxisBar.material.color = new Color(rendererAxisBar.material.color.r, rendererAxisBar.material.color.g, rendererAxisBar.material.color.b, p_alpha * _maxBarAlpha);

            axisBarText.color = new Color(axisBarText.color.r, axisBarText.color.g, axisBarText.color.b, p_alpha);

            Color tempColor = Color.white;
            // Before Initialize runs, the renderer list is null and the meters are skipped.
            if (listImageRendererAlpha != null)
            {
                for (int i = 0; i < listImageRendererAlpha.Count; i++)
                {
                    tempColor = listImageRendererAlpha[i].material.color;
                    listImageRendererAlpha[i].material.color = new Color(tempColor.r, tempColor.g, tempColor.b, listImageAlpha[i] * p_alpha);
                }
            }

            rendererAxisBar.enabled = !(p_alpha == 0.0f);
            axisBarText.GetComponent<Renderer>().enabled = !(p_alpha == 0.0f);

            if (listImageRendererAlpha != null)
            {
                for (int i = 0; i < listImageRendererAlpha.Count; i++)
                {
                    listImageRendererAlpha[i].enabled = !(p_alpha == 0.0f);
                }
            }
        }

        /// <summary>
        /// Drives the ruler line shader's _Alpha value for one axis, then disables every line
        /// renderer at exactly zero. This includes entries an update left disabled, which only
        /// renderer state tracks.
        /// </summary>
        private void SetRulerLinesAlpha(DirectionType p_directionType, float p_alpha)
        {
            List<RulerData> listRulerData = p_directionType == DirectionType.HORIZONTAL ? _listHorizontalRulerData : _listVerticalRulerData;

            for (int i = 0; i < listRulerData.Count; i++)
            {
                Color tempColor = listRulerData[i].rulerTextRenderer.material.color;
                listRulerData[i].rulerRenderer.material.SetFloat("_Alpha", p_alpha);
            }

            for (int i = 0; i < listRulerData.Count; i++)
            {
                listRulerData[i].rulerRenderer.enabled = !(p_alpha == 0.0f);
            }
        }

        /// <summary>
        /// Sets the alpha of the _Color shader property on each tick label for one axis, keeping
        /// its RGB, and hides label renderers at exactly zero.
        /// </summary>
        private void SetRulerTextsAlpha(DirectionType p_directionType, float p_alpha)
        {
            List<RulerData> listRulerData = p_directionType == DirectionType.HORIZONTAL ? _listHorizontalRulerData : _listVerticalRulerData;

            for (int i = 0; i < listRulerData.Count; i++)
            {
                Color tempColor = listRulerData[i].rulerTextRenderer.material.color;
                listRulerData[i].rulerTextRenderer.material.SetColor("_Color", new Color(tempColor.r, tempColor.g, tempColor.b, p_alpha));
            }

            for (int i = 0; i < listRulerData.Count; i++)
            {
                listRulerData[i].rulerTextRenderer.enabled = !(p_alpha == 0.0f);
            }
        }

        #endregion
        #endregion
    }
}
