/*
 * Drives a vertical date slider whose lines stand for environment dates, laid out from the top
 * line at +BoundPosition down to the bottom line at -BoundPosition. The vertical position of the
 * handler maps to a fractional step. ShowSlider reads the period dictionaries into key steps
 * (analysis start and end, trading end) and builds pooled lines plus one band per calendar year.
 * UpdateLines and UpdateKeyDates then use those steps to highlight lines, size the observation and
 * trading fills, set the out-of-bounds state and recolor the reticle. Pointer events registered by
 * ListenSliderEvents and trackpad drags both move the handler and raise events whose step is
 * offset by _stepsToIgnore. AInitialize must run first, because it creates the tween services, the
 * mode labels and the line list.
 */
using System;
using System.Collections.Generic;
using Beltato.Optimization.Render;
using Beltato.Static;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;
using EventTriggerType = UnityEngine.EventSystems.EventTriggerType;

namespace Beltato
{
    public class TimePerspectiveSlider : MonoBehaviour
    {
        /// <summary>
        /// The anchored y of the top line, negated for the bottom line. The handler is clamped to
        /// this range, and GetSliderStep maps positions within it back to steps.
        /// </summary>
        private const float BoundPosition = 600f;
        /// <summary>
        /// Filled by UpdateKeyDates with a month count rounded to one decimal, for example 6 gives
        /// "6 Months".
        /// </summary>
        private const string PeriodTextFormat = "{0} Months";
        /// <summary>
        /// Shown as the handler description in modes that fall to the default branch of
        /// UpdateKeyDates, when the handler rounds to the last line.
        /// </summary>
        private const string LastestDateHandlerText = "TODAY";

        #region Nested types

        /// <summary>
        /// A key date paired with the index of its line in _listSliderLines; UpdatePeriodKeySteps
        /// builds these from the period records.
        /// </summary>
        public class PeriodKeyStep
        {
            public int step;
            public DateTime date;
        }

        /// <summary>
        /// One per environment date shown on the slider. Its step equals its index in
        /// _listSliderLines, and its image and rectTransform belong to a pooled object that
        /// HideSlider returns.
        /// </summary>
        public class SliderLine
        {
            public int step;
            public LineState state;
            public DateTime date;
            public Image image;
            public RectTransform rectTransform;

            public enum LineState
            {
                INSIDE_PERIOD,
                OUTSIDE_PERIOD
            }
        }

        /// <summary>
        /// Line widths written to sizeDelta.x: ResetLine applies SHORT and UpdateLines widens the
        /// analysis-end line to WIDE.
        /// </summary>
        private enum LineSizeType
        {
            SHORT = 40,
            LONG = 72,
            WIDE = 100
        }

        #endregion

        #region Serialize fields

        /// <summary>
        /// SetAlpha fades the whole slider through this group, and the group accepts input only at
        /// full alpha.
        /// </summary>
        [SerializeField]
        CanvasGroup _alphaGroup;

        [SerializeField] private RectTransform _sliderRect;

        /// <summary>
        /// Tinted as one set by UpdateReticleColors; HideReticle fades every part except index 0.
        /// </summary>
        [Header("Handler")] [SerializeField] List<MaskableGraphic> _reticleParts;
        [SerializeField] private Image _reticleBackgroundImage;
        [SerializeField] private Text _handlerDateText;
        [SerializeField] private Text _handlerDescriptionText;
        /// <summary>
        /// Parent of the yearly bands created in CreateSliderLines; UpdateKeyDates shows it only in
        /// modes without observation and trading panels.
        /// </summary>
        [SerializeField] private RectTransform _rectAreaParent;
        /// <summary>
        /// Marker placed on the earliest environment date in SIMULATE mode and moved back and forth
        /// horizontally by IndicatorArrowAnimation.
        /// </summary>
        [SerializeField] private RectTransform _indicatorArrow;

        /// <summary>
        /// Banner whose text and vertical position EnableOutOfBoundsMessage sets, placed above the
        /// top line for a bad start or below the bottom line for a bad trading end.
        /// </summary>
        [SerializeField] RectTransform _outOfBoundsMessage;
        /// <summary>
        /// Target reticle color while _outOfBounds is true.
        /// </summary>
        [SerializeField] Color _outOfBoundsColor;

        /// <summary>
        /// The rect spans from the top line to the analysis-end line, and the fill inside it covers
        /// the stretch from analysis start to analysis end.
        /// </summary>
        [Header("Observation")] [SerializeField]
        private RectTransform _observationRect;

        [SerializeField] private RectTransform _observationFill;
        [SerializeField] private Text _observationText;

        /// <summary>
        /// The rect spans down from the analysis-end line, and the fill covers the stretch up to
        /// the trading end.
        /// </summary>
        [Header("Trading")] [SerializeField] private RectTransform _tradingRect;
        [SerializeField] private RectTransform _tradingFill;
        [SerializeField] private Text _tradingText;

        [Header("Inputs")] [SerializeField] private Transform _sliderHandlerCollider;
        [SerializeField] private Transform _leftInputCollider;

        /// <summary>
        /// The handler itself: its anchored y is the slider position that every step computation
        /// reads.
        /// </summary>
        [SerializeField] private EventTrigger _dateSliderHandler;
        /// <summary>
        /// A second pointer area that shares the handler's drag entries and also jumps the handler
        /// on pointer down.
        /// </summary>
        [SerializeField] EventTrigger _leftEventListener;
        [SerializeField] private EventTrigger _handlerButtonSelectCard;
        [SerializeField] private Color _enabledButtonColor;

        #endregion

        #region Bools

        /// <summary>
        /// Set per mode by UpdateLines; while true, HandleButtonSelectCard ignores clicks.
        /// </summary>
        public bool outOfBounds => _outOfBounds;

        #endregion

        #region Ints

        /// <summary>
        /// Number of environment dates dropped from the front in SELECT_DATE mode. It is added back
        /// to every step reported outward, so listeners receive indices into the full date list.
        /// </summary>
        public int stepsToIgnore => _stepsToIgnore;

        #endregion

        #region Properties

        public TimePerspectiveView.SliderModeType sliderModeType => _sliderModeType;
        // The grouping rule the slider targets, read when a sandbox collection is handed on; nothing sets one.
        public object targetGroupRuleType;

        #endregion

        #region Privates

        /// <summary>
        /// Converts UI screen positions into world points for the trackpad colliders.
        /// </summary>
        private Camera _cameraUI;
        private Color _disabledButtonColor;
        /// <summary>
        /// True from a drag start to its finish; a select click during this time is ignored.
        /// </summary>
        private bool _isDragging;
        private bool _outOfBounds;
        private int _stepsToIgnore;

        private TimePeriodVO _timePeriodVO;

        /// <summary>
        /// Index in this list equals the line's step, and the list is ordered from the top line
        /// down.
        /// </summary>
        private List<SliderLine> _listSliderLines;
        private List<TimePerspectiveRectArea> _listRectArea;

        /// <summary>
        /// Key steps from the previous update. ResetOldLines uses them to restore the lines it last
        /// styled, then replaces them with the current set.
        /// </summary>
        private Dictionary<TimePerspectiveView.DateType, PeriodKeyStep> _dictKeyStepsRecorded;
        /// <summary>
        /// Rebuilt as a new dictionary on every UpdatePeriodKeySteps call. A missing key is read as
        /// -1 for analysis steps and 9999 for trading end, which the mode logic treats as "not
        /// set".
        /// </summary>
        private Dictionary<TimePerspectiveView.DateType, PeriodKeyStep> _dictKeySteps;
        private Dictionary<TimePerspectiveView.SliderModeType, string> _dictHandlerText;

        private TimePerspectiveView.SliderModeType _sliderModeType;

        #endregion

        #region Tween services

        /// <summary>
        /// Each animation gets its own service, so fading the message does not touch the reticle
        /// tween or the arrow loop.
        /// </summary>
        ITweenService _outOfBoundsTweenService;
        ITweenService _outOfBoundsMessageTweenService;
        ITweenService _indicatorArrowTweenService;

        #endregion

        #region Actions & events

        /// <summary>
        /// Raised when the select button is clicked while the slider is in bounds and not being
        /// dragged.
        /// </summary>
        public event Action onSelectCardButtonClick;
        /// <summary>
        /// Carries the fractional handler step plus _stepsToIgnore on every handler move.
        /// </summary>
        public event Action<float> onHandlerDragMoveCardsByStep;
        public event Action<float, TimePerspectiveView.SliderModeType> onHandlerDragMoveCardsStart;
        public event Action<float, TimePerspectiveView.SliderModeType> onHandlerDragMoveCardsFinish;

        #endregion

        #region Initializers

        /// <summary>
        /// Prepares the slider before ShowSlider: creates the three tween services, the mode labels
        /// and an empty line list, hides the slider and arrow, and resets the reticle and button to
        /// their in-bounds colors.
        /// </summary>
        public void AInitialize(DateTime p_cardCurrentDate, Camera p_cameraUI)
        {
            _outOfBoundsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _outOfBoundsMessageTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _indicatorArrowTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            // UpdateKeyDates looks up labels by mode in this map, so it has to exist before any
            // slider is shown.
            InitializeListSlideModeData();
            _listSliderLines = new List<SliderLine>();
            // Starts empty so the first ResetOldLines reads no key steps from an earlier run.
            _dictKeyStepsRecorded = new Dictionary<TimePerspectiveView.DateType, PeriodKeyStep>();
            // The slider starts invisible and non-interactable until a caller raises its alpha.
            SetAlpha(0f);
            SetIndicatorArrowAlpha(0f);
            DisableOutOfBoundsMessage();

            _outOfBounds = false;
            _cameraUI = p_cameraUI;

            // UpdateReticleColors tweens from whatever color is current, so this sets the starting
            // point to the enabled state.
            _handlerButtonSelectCard.GetComponent<Image>().color = _enabledButtonColor;
            _handlerButtonSelectCard.GetComponent<CanvasGroup>().alpha = 1f;
            _disabledButtonColor = TimeSliderColors.GetHandlerSelectButtonColorByMode();

            for (int i = 0; i < _reticleParts.Count; i++)
                _reticleParts[i].color = Color.white;

            _reticleBackgroundImage.color = TimeSliderColors.ReticleAdjustedColor.ColorByMode();
        }

        #endregion

        #region Show & hide

        /// <summary>
        /// Returns every pooled line and year band and empties both lists so a later ShowSlider
        /// starts clean, then stops the looping arrow tween.
        /// </summary>
        public void HideSlider()
        {
            if (_listSliderLines != null)
            {
                for (int i = 0; i < _listSliderLines.Count; i++)
                {
                    var x = _listSliderLines[i];
                    PoolManager.Instance.Despawn(PoolManager.PoolType.TIME_PERSPECTIVE_SLIDER_LINE, x.rectTransform.gameObject);
                }

                _listSliderLines.Clear();
            }

            if (_listRectArea != null)
            {
                for (int i = 0; i < _listRectArea.Count; i++)
                {
                    var x = _listRectArea[i];
                    PoolManager.Instance.Despawn(PoolManager.PoolType.TIME_RECT_TEMPLATE, x.gameObject);
                }

                _listRectArea.Clear();
            }

            _indicatorArrowTweenService.CancelTween();
        }

        /// <summary>
        /// Fades the button, the reticle parts after index 0 and the reticle background from alpha
        /// 1 to 0 over 0.2 seconds on a new tween service, then runs the callback once the tween
        /// completes.
        /// </summary>
        public void HideReticle(Action p_callback)
        {
            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(1f, 0f, 0.2f,
                EaseType.CUBIC_OUT, p_value =>
                {
                    _handlerButtonSelectCard.GetComponent<CanvasGroup>().alpha = p_value;
                    for (int i = 1; i < _reticleParts.Count; i++)
                    {
                        Color color = _reticleParts[i].color;
                        color.a = p_value;
                        _reticleParts[i].color = color;
                    }

                    _reticleBackgroundImage.color = new Color(_reticleBackgroundImage.color.r,
                        _reticleBackgroundImage.color.g, _reticleBackgroundImage.color.b, p_value);
                }, () => { p_callback?.Invoke(); }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// Builds the slider for one mode. It stores the mode and period, derives key steps from
        /// the period dictionaries, trims dates before the current period in SELECT_DATE mode, and
        /// hands the remaining dates to CreateSliderLines with the card date as the handler's
        /// starting position.
        /// </summary>
        public void ShowSlider(TimePeriodVO p_timePeriodVO, Dictionary<TimePeriodType, TimePeriodVO> p_dictDates,
            DateTime p_cardDate, TimePerspectiveView.SliderModeType p_sliderModeType,
            CompetitionHUDManager.TimeRangeType p_timeRangeType = CompetitionHUDManager.TimeRangeType.PORTFOLIO_INCEPTION)
        {
            _sliderModeType = p_sliderModeType;
            _timePeriodVO = p_timePeriodVO;
            UpdatePeriodKeySteps(p_dictDates);

            _leftEventListener.gameObject.SetActive(true);

            // Copied so that RemoveAll below removes dates only from this local list and leaves
            // the period record's list unchanged.
            var __listEnvironmentDates =
                new List<DateTime>(
                    _timePeriodVO.dictListEnvironmentDates[_timePeriodVO.currentPeriod.analysisFrequencyType]);

            // Both fields now hold the same dictionary, so the first ResetOldLines restores the
            // range covered by the current key steps.
            _dictKeyStepsRecorded = _dictKeySteps;

            switch (p_sliderModeType)
            {
                case TimePerspectiveView.SliderModeType.SELECT_DATE:
                    var __ticksToIgnore = _timePeriodVO.currentPeriod.startDate.Ticks;
                    // RemoveAll returns how many dates it dropped. For example, with weekly dates
                    // whose current period starts on the eleventh date, 10 dates are removed, and
                    // slider step 0 is reported outward as environment step 10.
                    _stepsToIgnore = __listEnvironmentDates.RemoveAll(p_dateTime => p_dateTime.Ticks < __ticksToIgnore);
                    break;

                default:
                    _stepsToIgnore = 0;
                    break;
            }

            // The earliest environment date is passed on only for the SIMULATE indicator arrow.
            CreateSliderLines(p_cardDate, _timePeriodVO.GetEarliestEnvironmentDate(), __listEnvironmentDates);
        }

        #endregion

        #region Update

        /// <summary>
        /// Redraws an already shown slider after the periods change: it rebuilds the key steps,
        /// restyles the lines without forcing a reticle recolor, and refreshes the labels.
        /// </summary>
        public void UpdateSelectedPeriod(Dictionary<TimePeriodType, TimePeriodVO> p_dictDates)
        {
            UpdatePeriodKeySteps(p_dictDates);
            UpdateLines(false);
            UpdateKeyDates();
        }

        #endregion

        #region Slider line

        /// <summary>
        /// Spawns one line per date, spaced evenly from top to bottom, groups the line positions by
        /// year to size one labelled band per year, and then positions the handler and refreshes
        /// all dependent visuals.
        /// </summary>
        private void CreateSliderLines(DateTime p_sliderStartDate, DateTime p_earliestEnvironmentDate,
            List<DateTime> p_listEnvironmentDates)
        {
            var __numberOfEnvironmentDates = p_listEnvironmentDates.Count;
            // Spacing between neighbouring lines. For example, a height of 1200 with 5 dates gives
            // 300, placing the lines at 600, 300, 0, -300 and -600. The list must hold at least
            // one date, because index 0 is read right below.
            float __verticalStep = _sliderRect.rect.height / (__numberOfEnvironmentDates - 1);
            var __dictYearPositions = new Dictionary<int, List<float>>();
            __dictYearPositions.Add(p_listEnvironmentDates[0].Year, new List<float>());

            for (int i = 0; i < __numberOfEnvironmentDates; i++)
            {
                var __sliderLine = new SliderLine();
                __sliderLine.step = i;
                __sliderLine.date = p_listEnvironmentDates[i];
                __sliderLine.rectTransform = PoolManager.Instance.Spawn(PoolManager.PoolType.TIME_PERSPECTIVE_SLIDER_LINE)
                    .GetComponent<RectTransform>();
                __sliderLine.rectTransform.SetParent(_sliderRect);
                __sliderLine.rectTransform.localScale = Vector2.one;
                // The first and last lines are pinned exactly to the bounds, while the lines
                // between them use the computed spacing.
                __sliderLine.rectTransform.anchoredPosition = i == 0
                    ? new Vector2(0f, BoundPosition)
                    : i < __numberOfEnvironmentDates - 1
                        ? new Vector2(0f, BoundPosition - __verticalStep * i)
                        : new Vector2(0f, -BoundPosition);
                __sliderLine.image = __sliderLine.rectTransform.GetComponent<Image>();
                // Lines start with their images hidden; UpdateLines enables only the analysis-end
                // line.
                __sliderLine.image.enabled = false;

                int __year = __sliderLine.date.Year;
                if (!__dictYearPositions.ContainsKey(__year))
                    __dictYearPositions.Add(__year, new List<float>());

                // Lines are created from the top down, so for each year the first recorded y is
                // its highest line and the last recorded y is its lowest.
                __dictYearPositions[__year].Add(__sliderLine.rectTransform.anchoredPosition.y);

                _listSliderLines.Add(__sliderLine);
            }

            _listRectArea = new List<TimePerspectiveRectArea>();
            foreach (var __current in __dictYearPositions.Keys)
            {
                TimePerspectiveRectArea __areaRect = PoolManager.Instance
                    .Spawn(PoolManager.PoolType.TIME_RECT_TEMPLATE)
                    .GetComponent<TimePerspectiveRectArea>();
                __areaRect.text = __current.ToString();
                __areaRect.rectTransform.SetParent(_rectAreaParent, false);

                Vector2 __anchorPosition = __areaRect.rectTransform.anchoredPosition;
                // The band's top edge sits half a line height below the year's first line.
                __anchorPosition.y = __dictYearPositions[__current][0] - _listSliderLines[0].rectTransform.sizeDelta.y / 2f;
                __areaRect.rectTransform.anchoredPosition = __anchorPosition;

                Vector2 __sizeDelta = __areaRect.rectTransform.sizeDelta;
                // A year with several lines spans from its first line to its last line, minus half
                // a line height. For example, lines at 300 and -300 with a line height of 4 give
                // 598, while a year with a single line gets exactly one line height.
                if (__dictYearPositions[__current].Count > 1)
                    __sizeDelta.y = Mathf.Abs(__dictYearPositions[__current][__dictYearPositions[__current].Count - 1] -
                                              __dictYearPositions[__current][0]) -
                                    _listSliderLines[0].rectTransform.sizeDelta.y / 2f;
                else
                    __sizeDelta.y = _listSliderLines[0].rectTransform.sizeDelta.y;

                __areaRect.rectTransform.sizeDelta = __sizeDelta;
                // Clearing both horizontal offsets puts the band's left and right edges on its
                // anchors.
                __areaRect.rectTransform.offsetMin = new Vector2(0f, __areaRect.rectTransform.offsetMin.y);
                __areaRect.rectTransform.offsetMax = new Vector2(0f, __areaRect.rectTransform.offsetMax.y);

                _listRectArea.Add(__areaRect);
            }

            // Moves the handler and the arrow to the end of their parents' child lists, so they
            // draw over siblings spawned earlier.
            _dateSliderHandler.transform.SetAsLastSibling();
            _indicatorArrow.transform.SetAsLastSibling();

            // The handler is positioned first because UpdateLines, UpdateHandlerText and
            // UpdateKeyDates all read the rounded step from the handler's position.
            SetSliderPositionByDate(p_sliderStartDate);
            ResetAllLines();
            // Every line was just restyled to its default look, so this forced pass applies the
            // key-step styling and always recolors the reticle.
            UpdateLines(true);
            UpdateHandlerText();
            UpdateKeyDates();

            // Runs after the handler has been placed, because the handler collider follows the
            // handler's position.
            InitializeTrackpadInputColliders();

            if (BeltatoBackend.instance.CurrentMode == ModeType.SIMULATE)
            {
                InitializeIndicatorArrow(p_earliestEnvironmentDate);
                IndicatorArrowAnimation();
            }
        }

        #endregion

        #region Slider modes

        /// <summary>
        /// Description labels per mode, shown under the handler. The two select modes share one
        /// label, and UpdateKeyDates indexes this map by the current mode.
        /// </summary>
        private void InitializeListSlideModeData()
        {
            _dictHandlerText = new Dictionary<TimePerspectiveView.SliderModeType, string>
            {
                {TimePerspectiveView.SliderModeType.SELECT_EARLIEST_DATE, "HISTORICAL DATA"},
                {TimePerspectiveView.SliderModeType.SELECT_DATE, "HISTORICAL DATA"},
                {TimePerspectiveView.SliderModeType.SET_START_DATE, "OBSERVATION START"},
                {TimePerspectiveView.SliderModeType.SET_TRADING_PERIOD, "OBSERVATION END"}
            };
        }

        #endregion

        #region Trackpad colliders

        /// <summary>
        /// Places the left collider at the world point 5 units in front of the UI camera that
        /// corresponds to the left listener's position, rotated to match the camera. It then aligns
        /// the handler collider the same way.
        /// </summary>
        private void InitializeTrackpadInputColliders()
        {
            var __leftPosition = _cameraUI.ScreenToWorldPoint(
                new Vector3(_leftEventListener.transform.position.x, _leftEventListener.transform.position.y, 5f));

            _leftInputCollider.position = __leftPosition;
            _leftInputCollider.eulerAngles = _cameraUI.transform.eulerAngles;

            UpdateHandlerSliderColliderPosition();
        }

        private void UpdateHandlerSliderColliderPosition()
        {
            // Same conversion for the handler, with x shifted right by a sixth of the handler's
            // width; this runs after every handler move.
            var __trackpadHandlerPosition = _cameraUI.ScreenToWorldPoint(
                new Vector3(
                    _dateSliderHandler.transform.position.x +
                    _dateSliderHandler.GetComponent<RectTransform>().sizeDelta.x / 6f,
                    _dateSliderHandler.transform.position.y, 5f));

            _sliderHandlerCollider.position = __trackpadHandlerPosition;
            _sliderHandlerCollider.eulerAngles = _cameraUI.transform.eulerAngles;
        }

        #endregion

        #region Key dates & lines

        /// <summary>
        /// Writes the handler description and, in the panel modes, the observation and trading
        /// month labels. Step counts are converted by /52*12 and rounded to one decimal: an
        /// analysis start at 0 and end at 26 gives 6 months. Missing keys take the sentinels -1 and
        /// 9999, which enter these differences unchanged.
        /// </summary>
        void UpdateKeyDates()
        {
            var __analysisStartStep = _dictKeySteps.ContainsKey(TimePerspectiveView.DateType.ANALYSIS_START)
                ? _dictKeySteps[TimePerspectiveView.DateType.ANALYSIS_START].step
                : -1;

            var __analysisEndStep = _dictKeySteps.ContainsKey(TimePerspectiveView.DateType.ANALYSIS_END)
                ? _dictKeySteps[TimePerspectiveView.DateType.ANALYSIS_END].step
                : -1;

            var __tradingEndStep = _dictKeySteps.ContainsKey(TimePerspectiveView.DateType.TRADING_END)
                ? _dictKeySteps[TimePerspectiveView.DateType.TRADING_END].step
                : 9999;

            switch (_sliderModeType)
            {
                case TimePerspectiveView.SliderModeType.SELECT_EARLIEST_DATE:
                    _handlerDescriptionText.text = _dictHandlerText[_sliderModeType];

                    // Child 1 of the observation fill holds the labels that are hidden when the
                    // fill gets too short.
                    var __observationTextsOne = _observationFill.GetChild(1).GetComponentsInChildren<Text>();
                    var __observationDeltaOne = System.Math.Round(((__analysisEndStep - __analysisStartStep) / 52f) * 12f, 1);
                    var __tradingDeltaOne = System.Math.Round(((__tradingEndStep - __analysisEndStep) / 52f) * 12f, 1);

                    // The labels become transparent once the fill is shorter than twice the
                    // observation text height, and are restored otherwise.
                    if (_observationFill.rect.height < _observationText.rectTransform.rect.height * 2f)
                    {
                        foreach (var __text in __observationTextsOne)
                            __text.color = new Color(__text.color.r, __text.color.g, __text.color.b, 0f);
                    }
                    else
                    {
                        foreach (var __text in __observationTextsOne)
                            __text.color = new Color(__text.color.r, __text.color.g, __text.color.b, 255f);
                    }

                    _observationRect.gameObject.SetActive(true);
                    _tradingRect.gameObject.SetActive(true);
                    _observationText.transform.parent.gameObject.SetActive(true);
                    _tradingText.transform.parent.gameObject.SetActive(true);
                    _rectAreaParent.gameObject.SetActive(false);
                    _observationText.text = string.Format(PeriodTextFormat, __observationDeltaOne);
                    _tradingText.text = string.Format(PeriodTextFormat, __tradingDeltaOne);
                    break;

                case TimePerspectiveView.SliderModeType.SET_START_DATE:
                    _handlerDescriptionText.text = _dictHandlerText[_sliderModeType];

                    var __observationTexts = _observationFill.GetChild(1).GetComponentsInChildren<Text>();

                    if (_observationFill.rect.height < _observationText.rectTransform.rect.height * 2f)
                    {
                        foreach (var __text in __observationTexts)
                            __text.color = new Color(__text.color.r, __text.color.g, __text.color.b, 0f);
                    }
                    else
                    {
                        foreach (var __text in __observationTexts)
                            __text.color = new Color(__text.color.r, __text.color.g, __text.color.b, 255f);
                    }

                    var __observationDelta = System.Math.Round((__analysisEndStep - __analysisStartStep) / 52f * 12,
                        1);
                    var __tradingDelta =
                        System.Math.Round((__tradingEndStep - __analysisEndStep) / 52f * 12, 1);
                    _observationRect.gameObject.SetActive(true);
                    _tradingRect.gameObject.SetActive(true);
                    _observationText.transform.parent.gameObject.SetActive(true);
                    _tradingText.transform.parent.gameObject.SetActive(true);
                    _rectAreaParent.gameObject.SetActive(false);
                    // Only this mode clamps the displayed months at zero, for example when the
                    // start step passes the end step.
                    _observationText.text = string.Format(PeriodTextFormat, Mathf.Max(0, (float)__observationDelta));
                    _tradingText.text = string.Format(PeriodTextFormat, Mathf.Max(0, (float)__tradingDelta));
                    break;

                case TimePerspectiveView.SliderModeType.SET_TRADING_PERIOD:
                    _handlerDescriptionText.text = _dictHandlerText[_sliderModeType];

                    var __observationDuration = System.Math.Round((__analysisEndStep - __analysisStartStep) / 52f * 12, 1);
                    var __tradingDuration = System.Math.Round((__tradingEndStep - __analysisEndStep) / 52f * 12, 1);

                    _observationRect.gameObject.SetActive(true);
                    _tradingRect.gameObject.SetActive(true);
                    // The observation label shows only when an analysis start exists, and the
                    // trading label only when a trading end exists.
                    _observationText.transform.parent.gameObject.SetActive(__analysisStartStep != -1);
                    _tradingText.transform.parent.gameObject.SetActive(__tradingEndStep != 9999);
                    _rectAreaParent.gameObject.SetActive(false);
                    _observationText.text = string.Format(PeriodTextFormat, __observationDuration);
                    _tradingText.text = string.Format(PeriodTextFormat, __tradingDuration);
                    break;

                default:
                    // The label switches to TODAY once the rounded handler step lands on a line
                    // whose date is not earlier than the last line's date.
                    if (_listSliderLines[GetSliderRoundStep()].date.Ticks <
                        _listSliderLines[_listSliderLines.Count - 1].date.Ticks)
                        _handlerDescriptionText.text = _dictHandlerText[_sliderModeType];
                    else
                        _handlerDescriptionText.text = LastestDateHandlerText;

                    _observationRect.gameObject.SetActive(false);
                    _tradingRect.gameObject.SetActive(false);
                    _rectAreaParent.gameObject.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// Restores the previously styled lines, then, per mode, computes _outOfBounds, widens the
        /// analysis-end line and sizes the observation and trading rects and fills from line
        /// positions. It sets the arrow's visibility and, when needed, tweens the reticle colors
        /// and shows or hides the out-of-bounds banner.
        /// </summary>
        private void UpdateLines(bool p_forceUpdateEverything)
        {
            ResetOldLines();
            // In SET_TRADING_PERIOD mode the banner is managed only by the block at the end of
            // this method.
            if (_sliderModeType != TimePerspectiveView.SliderModeType.SET_TRADING_PERIOD)
                DisableOutOfBoundsMessage();

            // Kept so the reticle is recolored only when the bounds state actually changes, unless
            // the caller forces it.
            var __previousOutOfBounds = _outOfBounds;

            int __analysisStartStep = _dictKeySteps.ContainsKey(TimePerspectiveView.DateType.ANALYSIS_START)
                ? _dictKeySteps[TimePerspectiveView.DateType.ANALYSIS_START].step
                : -1;

            int __analysisEndStep = _dictKeySteps.ContainsKey(TimePerspectiveView.DateType.ANALYSIS_END)
                ? _dictKeySteps[TimePerspectiveView.DateType.ANALYSIS_END].step
                : -1;

            int __tradingEndStep = _dictKeySteps.ContainsKey(TimePerspectiveView.DateType.TRADING_END)
                ? _dictKeySteps[TimePerspectiveView.DateType.TRADING_END].step
                : 9999;

            int __analysisStartIndex;
            Vector2 __size;

            switch (_sliderModeType)
            {
                case TimePerspectiveView.SliderModeType.SELECT_EARLIEST_DATE:
                    // In bounds only when the analysis starts on the first line. A missing start
                    // (-1) counts as out of bounds and falls back to index 0 for sizing.
                    _outOfBounds = __analysisStartStep != 0;
                    __analysisStartIndex = __analysisStartStep != -1 ? __analysisStartStep : 0;

                    // __analysisEndStep is used directly as a line index, so this mode needs an
                    // ANALYSIS_END key.
                    __size = _listSliderLines[__analysisEndStep].rectTransform.sizeDelta;
                    __size.x = (float)LineSizeType.WIDE;
                    _listSliderLines[__analysisEndStep].rectTransform.sizeDelta = __size;
                    _listSliderLines[__analysisEndStep].image.color = Color.white;
                    _listSliderLines[__analysisEndStep].image.enabled = true;

                    __size = _observationRect.sizeDelta;
                    // Height from the top line down to the analysis-end line; for example, top 600
                    // and end line at 0 give 600.
                    __size.y = _listSliderLines[0].rectTransform.anchoredPosition.y -
                               _listSliderLines[__analysisEndStep].rectTransform.anchoredPosition.y;
                    _observationRect.sizeDelta = __size;
                    // This reduces to startY - endY because the rect height equals 600 - endY. For
                    // example, a start line at 300 and an end line at 0 give 300 + (600 - 600) =
                    // 300, clamped at 0.
                    __size.y = Mathf.Max(0,
                        _listSliderLines[__analysisStartIndex].rectTransform.anchoredPosition.y +
                        (_observationRect.sizeDelta.y - BoundPosition));
                    _observationFill.sizeDelta = __size;

                    __size = _tradingRect.sizeDelta;
                    // Height from the analysis-end line to the trading-end line, which needs a
                    // TRADING_END key to index; the fill takes the same height.
                    __size.y = _listSliderLines[__analysisEndStep].rectTransform.anchoredPosition.y -
                               _listSliderLines[__tradingEndStep].rectTransform.anchoredPosition.y;
                    _tradingRect.sizeDelta = __size;
                    _tradingFill.sizeDelta = _tradingRect.sizeDelta;
                    break;

                case TimePerspectiveView.SliderModeType.SET_START_DATE:
                    // A start after the end marks the slider out of bounds and measures the fill
                    // from the top line, so it fills the whole observation rect.
                    if (__analysisStartStep > __analysisEndStep)
                    {
                        _outOfBounds = true;
                        __analysisStartIndex = 0;
                    }
                    else
                    {
                        // Otherwise the rule matches SELECT_EARLIEST_DATE: any start other than
                        // the first line is out of bounds.
                        _outOfBounds = __analysisStartStep != 0;
                        __analysisStartIndex = __analysisStartStep != -1 ? __analysisStartStep : 0;
                    }

                    __size = _listSliderLines[__analysisEndStep].rectTransform.sizeDelta;
                    __size.x = (float)LineSizeType.WIDE;
                    _listSliderLines[__analysisEndStep].rectTransform.sizeDelta = __size;
                    _listSliderLines[__analysisEndStep].image.color = Color.white;
                    _listSliderLines[__analysisEndStep].image.enabled = true;

                    __size = _observationRect.sizeDelta;
                    __size.y = _listSliderLines[0].rectTransform.anchoredPosition.y -
                               _listSliderLines[__analysisEndStep].rectTransform.anchoredPosition.y;
                    _observationRect.sizeDelta = __size;
                    __size.y = Mathf.Max(0,
                        _listSliderLines[__analysisStartIndex].rectTransform.anchoredPosition.y -
                        _listSliderLines[__analysisEndStep].rectTransform.anchoredPosition.y);
                    // Fill equals the distance from the start line down to the end line, clamped
                    // at 0.
                    _observationFill.sizeDelta = __size;

                    __size = _tradingRect.sizeDelta;
                    __size.y = _listSliderLines[__analysisEndStep].rectTransform.anchoredPosition.y -
                               _listSliderLines[__tradingEndStep].rectTransform.anchoredPosition.y;
                    _tradingRect.sizeDelta = __size;
                    _tradingFill.sizeDelta = __size;
                    break;

                case TimePerspectiveView.SliderModeType.SET_TRADING_PERIOD:
                    // Out of bounds whenever the analysis start or the trading end is missing. No
                    // line is widened in this mode.
                    _outOfBounds = __analysisStartStep == -1 || __tradingEndStep == 9999;
                    __analysisStartIndex = __analysisStartStep != -1 ? __analysisStartStep : 0;

                    __size = _observationRect.sizeDelta;
                    __size.y = _listSliderLines[0].rectTransform.anchoredPosition.y -
                               _listSliderLines[__analysisEndStep].rectTransform.anchoredPosition.y;
                    _observationRect.sizeDelta = __size;
                    // Same reduction as in SELECT_EARLIEST_DATE, giving |startY - endY|.
                    __size.y = Mathf.Max(0,
                        Mathf.Abs(_listSliderLines[__analysisStartIndex].rectTransform.anchoredPosition.y +
                                  (_observationRect.sizeDelta.y - BoundPosition)));
                    _observationFill.sizeDelta = __size;

                    __size = _tradingRect.sizeDelta;
                    // The trading rect always reaches the bottom line. Its fill stops at the
                    // trading-end line, or at the bottom line when no trading end is set.
                    __size.y = _listSliderLines[__analysisEndStep].rectTransform.anchoredPosition.y -
                               _listSliderLines[_listSliderLines.Count - 1].rectTransform.anchoredPosition.y;
                    _tradingRect.sizeDelta = __size;

                    var __tradingEndIndex = __tradingEndStep != 9999 ? __tradingEndStep : _listSliderLines.Count - 1;

                    __size.y = Mathf.Max(0,
                        Mathf.Abs(_listSliderLines[__tradingEndIndex].rectTransform.anchoredPosition.y -
                                  _listSliderLines[__analysisEndStep].rectTransform.anchoredPosition.y));
                    _tradingFill.sizeDelta = __size;
                    break;

                default:
                    _outOfBounds = false;
                    break;
            }

            // In the select modes the arrow shows only once the handler has left the first line;
            // in every other mode it stays hidden.
            if (_sliderModeType == TimePerspectiveView.SliderModeType.SELECT_DATE ||
                _sliderModeType == TimePerspectiveView.SliderModeType.SELECT_EARLIEST_DATE)
                SetIndicatorArrowAlpha(GetSliderRoundStep() == 0 ? 0f : 1f);
            else
                SetIndicatorArrowAlpha(0f);

            // Recoloring and banner updates happen when the bounds state flips, when forced, or
            // whenever the analysis start lies after the analysis end.
            if ((__previousOutOfBounds != _outOfBounds) | p_forceUpdateEverything ||
                __analysisStartStep > __analysisEndStep)
            {
                UpdateReticleColors();

                if (_sliderModeType == TimePerspectiveView.SliderModeType.SET_TRADING_PERIOD)
                {
                    if (__analysisStartStep == -1)
                        EnableOutOfBoundsMessage(TimePerspectiveView.DateType.ANALYSIS_START);

                    if (__tradingEndStep == 9999)
                        EnableOutOfBoundsMessage(TimePerspectiveView.DateType.TRADING_END);

                    // With both keys present, the banner is hidden even if one of the checks above
                    // just showed it.
                    if (__tradingEndStep != 9999 && __analysisStartStep != -1)
                        DisableOutOfBoundsMessage();
                }

                // SELECT_DATE mode shows the start banner only for a start after the end; its
                // _outOfBounds stays false.
                if (_sliderModeType == TimePerspectiveView.SliderModeType.SELECT_DATE)
                {
                    if (__analysisStartStep > __analysisEndStep)
                        EnableOutOfBoundsMessage(TimePerspectiveView.DateType.ANALYSIS_START);
                    else
                        DisableOutOfBoundsMessage();
                }
            }
        }

        /// <summary>
        /// Converts the period dictionary into line steps. An analysis period supplies both
        /// analysis keys; without one, the trading start stands in as the analysis end. A trading
        /// period also supplies the trading end.
        /// </summary>
        private void UpdatePeriodKeySteps(Dictionary<TimePeriodType, TimePeriodVO> p_datesDict)
        {
            // A fresh instance each time leaves _dictKeyStepsRecorded holding the previous set,
            // which ResetOldLines needs in order to clear the old styling.
            _dictKeySteps = new Dictionary<TimePerspectiveView.DateType, PeriodKeyStep>();

            if (p_datesDict.ContainsKey(TimePeriodType.ANALYSIS))
            {
                var __analysisStartPeriod = new PeriodKeyStep();
                __analysisStartPeriod.date = p_datesDict[TimePeriodType.ANALYSIS].currentPeriod.startDate;
                __analysisStartPeriod.step = p_datesDict[TimePeriodType.ANALYSIS].currentPeriod.startStep;
                _dictKeySteps.Add(TimePerspectiveView.DateType.ANALYSIS_START, __analysisStartPeriod);

                var __analysisEndPeriod = new PeriodKeyStep();
                __analysisEndPeriod.date = p_datesDict[TimePeriodType.ANALYSIS].currentPeriod.endDate;
                __analysisEndPeriod.step = p_datesDict[TimePeriodType.ANALYSIS].currentPeriod.endStep;
                _dictKeySteps.Add(TimePerspectiveView.DateType.ANALYSIS_END, __analysisEndPeriod);
            }
            else if (p_datesDict.ContainsKey(TimePeriodType.TRADING))
            {
                var __analysisEndPeriod = new PeriodKeyStep();
                __analysisEndPeriod.date = p_datesDict[TimePeriodType.TRADING].currentPeriod.startDate;
                __analysisEndPeriod.step = p_datesDict[TimePeriodType.TRADING].currentPeriod.startStep;
                _dictKeySteps.Add(TimePerspectiveView.DateType.ANALYSIS_END, __analysisEndPeriod);
            }

            if (p_datesDict.ContainsKey(TimePeriodType.TRADING))
            {
                var __tradingEndPeriod = new PeriodKeyStep();
                __tradingEndPeriod.date = p_datesDict[TimePeriodType.TRADING].currentPeriod.endDate;
                __tradingEndPeriod.step = p_datesDict[TimePeriodType.TRADING].currentPeriod.endStep;
                _dictKeySteps.Add(TimePerspectiveView.DateType.TRADING_END, __tradingEndPeriod);
            }
        }

        private void ResetOldLines()
        {
            var __analysisStartStep = _dictKeyStepsRecorded.ContainsKey(TimePerspectiveView.DateType.ANALYSIS_START)
                ? _dictKeyStepsRecorded[TimePerspectiveView.DateType.ANALYSIS_START].step
                : -1;

            var __tradingEndStep = _dictKeyStepsRecorded.ContainsKey(TimePerspectiveView.DateType.TRADING_END)
                ? _dictKeyStepsRecorded[TimePerspectiveView.DateType.TRADING_END].step
                : 9999;

            var __analysisStartIndex = __analysisStartStep != -1 ? __analysisStartStep : 0;
            var __tradingEndIndex = __tradingEndStep != 9999 ? __tradingEndStep : _listSliderLines.Count - 1;

            if (_sliderModeType == TimePerspectiveView.SliderModeType.SELECT_DATE)
            {
                __analysisStartIndex = 0;
                __tradingEndIndex -= _stepsToIgnore;
            }

            for (int i = 0; i <= __tradingEndIndex - __analysisStartIndex; i++)
                ResetLine(__analysisStartIndex + i);

            _dictKeyStepsRecorded = _dictKeySteps;
        }

        private void ResetAllLines()
        {
            for (int i = 0; i < _listSliderLines.Count; i++)
                ResetLine(i);
        }

        private void ResetLine(int p_index)
        {
            var __color = Color.white;
            __color.a = 30f / 255f;
            var __size = Vector2.zero;
            __size.x = (float)LineSizeType.SHORT;
            __size.y = _listSliderLines[0].rectTransform.rect.height;
            _listSliderLines[p_index].rectTransform.sizeDelta = __size;
            _listSliderLines[p_index].image.color = __color;
        }

        #endregion

        #region Coloring & fading

        /// <summary>
        /// Snapshots the current button and reticle colors, then blends them toward the enabled or
        /// out-of-bounds targets over 0.2 seconds. Each frame computes current + (target - current)
        /// * t, so at t = 0.5 each color sits halfway, and a restarted tween begins from wherever
        /// the colors are.
        /// </summary>
        private void UpdateReticleColors()
        {
            var __currentButtonColor = _handlerButtonSelectCard.GetComponent<Image>().color;
            var __currentReticleColor = new List<Color>();
            for (int i = 0; i < _reticleParts.Count; i++)
                __currentReticleColor.Add(_reticleParts[i].color);

            Color __finalButtonColor = _outOfBounds ? _disabledButtonColor : _enabledButtonColor;
            Color __finalReticleColor = _outOfBounds ? _outOfBoundsColor : Color.white;

            _outOfBoundsTweenService.StartNewTween(0f, 1f, 0.2f, EaseType.CUBIC_OUT, p_value =>
            {
                _handlerButtonSelectCard.GetComponent<Image>().color = __currentButtonColor +
                                                                       (__finalButtonColor - __currentButtonColor) *
                                                                       p_value;
                for (int i = 0; i < _reticleParts.Count; i++)
                    _reticleParts[i].color = __currentReticleColor[i] +
                                             (__finalReticleColor - __currentReticleColor[i]) * p_value;
            });
        }

        #endregion

        #region Handler text

        /// <summary>
        /// Shows the date of the line the handler rounds to, formatted as day, abbreviated month
        /// name and four-digit year with the current culture, such as "05 Mar 2021".
        /// </summary>
        private void UpdateHandlerText()
        {
            _handlerDateText.text = _listSliderLines[GetSliderRoundStep()].date.ToString("dd MMM yyyy");
        }

        #endregion

        #region Generic alpha

        /// <summary>
        /// The group accepts input only when alpha is exactly 1. In SIMULATE mode the arrow takes
        /// the same alpha.
        /// </summary>
        public void SetAlpha(float p_alpha)
        {
            _alphaGroup.alpha = p_alpha;
            _alphaGroup.interactable = _alphaGroup.alpha == 1f;

            if (BeltatoBackend.instance.CurrentMode == ModeType.SIMULATE)
                SetIndicatorArrowAlpha(p_alpha);
        }

        #endregion

        #region Out of bounds message

        /// <summary>
        /// Sets the banner text, places it 640 above or below the center (just outside the ±600
        /// lines) and fades it from its current alpha to 1. ANALYSIS_END returns early and shows
        /// nothing.
        /// </summary>
        private void EnableOutOfBoundsMessage(TimePerspectiveView.DateType p_outOufBoundsDateType)
        {
            var __text = string.Empty;
            switch (p_outOufBoundsDateType)
            {
                case TimePerspectiveView.DateType.TRADING_END:
                    __text = "TRADING PERIOD END\nOUT OF BOUNDS";
                    _outOfBoundsMessage.anchoredPosition = new Vector2(0f, -640f);
                    break;

                case TimePerspectiveView.DateType.ANALYSIS_START:
                    __text = "OBSERVATION START\nOUT OF BOUNDS";
                    _outOfBoundsMessage.anchoredPosition = new Vector2(0, 640f);
                    break;

                case TimePerspectiveView.DateType.ANALYSIS_END:
                    return;
            }

            _outOfBoundsMessage.GetComponent<CanvasGroup>().interactable = true;
            _outOfBoundsMessage.GetComponentInChildren<Text>().text = __text;

            float __alphaCurrent = _outOfBoundsMessage.GetComponent<CanvasGroup>().alpha;
            _outOfBoundsMessageTweenService.StartNewTween(__alphaCurrent, 1, 0.2f, EaseType.CUBIC_IN_OUT, p_value =>
            {
                _outOfBoundsMessage.GetComponent<CanvasGroup>().alpha = p_value;
            });
        }

        /// <summary>
        /// Fades from the current alpha to 0 and turns off interaction only after the fade
        /// completes.
        /// </summary>
        private void DisableOutOfBoundsMessage()
        {
            float __alphaCurrent = _outOfBoundsMessage.GetComponent<CanvasGroup>().alpha;
            _outOfBoundsMessageTweenService.StartNewTween(__alphaCurrent, 0, 0.2f, EaseType.CUBIC_IN_OUT, p_value =>
            {
                _outOfBoundsMessage.GetComponent<CanvasGroup>().alpha = p_value;
            }, () => { _outOfBoundsMessage.GetComponent<CanvasGroup>().interactable = false; });
        }

        #endregion

        #region Event listeners

        /// <summary>
        /// Registers all pointer handlers, clearing the old ones first so repeated calls do not
        /// stack duplicate entries.
        /// </summary>
        public void ListenSliderEvents()
        {
            ClearSliderEvents();

            EventTrigger.Entry __entry6 = new EventTrigger.Entry();
            __entry6.eventID = EventTriggerType.BeginDrag;
            __entry6.callback.AddListener(HandleDragSliderHandlerStarted);
            _dateSliderHandler.triggers.Add(__entry6);

            EventTrigger.Entry __entry3 = new EventTrigger.Entry();
            __entry3.eventID = EventTriggerType.Drag;
            __entry3.callback.AddListener(HandleDraggingSliderHandler);
            _dateSliderHandler.triggers.Add(__entry3);

            EventTrigger.Entry __entry7 = new EventTrigger.Entry();
            __entry7.eventID = EventTriggerType.PointerDown;
            __entry7.callback.AddListener(HandleDraggingSliderHandler);

            // The left area reuses the handler's Drag entry and adds PointerDown with the same
            // callback, so pressing anywhere there moves the handler to the pointer's height.
            _leftEventListener.triggers.Add(__entry3);
            _leftEventListener.triggers.Add(__entry7);

            EventTrigger.Entry __entry4 = new EventTrigger.Entry();
            __entry4.eventID = EventTriggerType.EndDrag;
            __entry4.callback.AddListener(HandleDragSliderHandlerFinished);
            _dateSliderHandler.triggers.Add(__entry4);

            EventTrigger.Entry __entry5 = new EventTrigger.Entry();
            __entry5.eventID = EventTriggerType.PointerUp;
            __entry5.callback.AddListener(HandleDragSliderHandlerFinished);
            // The left area also reuses the handler's EndDrag entry, and PointerUp reports the
            // finish as well.
            _leftEventListener.triggers.Add(__entry4);
            _leftEventListener.triggers.Add(__entry5);

            EventTrigger.Entry __entry2 = new EventTrigger.Entry();
            __entry2.eventID = EventTriggerType.PointerClick;
            __entry2.callback.AddListener(HandleButtonSelectCard);

            _handlerButtonSelectCard.triggers.Add(__entry2);
        }

        /// <summary>
        /// Removes every entry from all three triggers, including entries added elsewhere.
        /// </summary>
        public void ClearSliderEvents()
        {
            _dateSliderHandler.triggers.Clear();
            _handlerButtonSelectCard.triggers.Clear();
            _leftEventListener.triggers.Clear();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// Acts only on drags whose target is one of the two trackpad colliders; any other target
        /// is ignored.
        /// </summary>
        public void HandleSliderTrackpadDrag(DragInfo p_dragInfo)
        {
            if (p_dragInfo.target.transform != null)
            {
                if ((p_dragInfo.target.transform == _leftInputCollider) ||
                    (p_dragInfo.target.transform == _sliderHandlerCollider))
                    HandleTrackpadDragSliderHandler(p_dragInfo);
            }
        }

        /// <summary>
        /// Maps the absolute mouse height onto the slider instead of applying a delta. At 75% of
        /// the screen height, (0.75 - 0.5) * 1.28205 * 1200 ≈ 384.6; the middle of the screen gives
        /// 0. The result is then clamped to ±600.
        /// </summary>
        public void HandleDraggingSliderHandler(BaseEventData p_eventData)
        {
            RectTransform __handlerRect = _dateSliderHandler.GetComponent<RectTransform>();
            Vector3 __anchorPosition = __handlerRect.anchoredPosition;

            float __delta = (Input.mousePosition.y / Screen.height - 0.5f) * 1.28205f;

            __anchorPosition.y = __delta * 1200f;

            if (__anchorPosition.y > BoundPosition)
                __anchorPosition.y = BoundPosition;
            else if (__anchorPosition.y < -BoundPosition)
                __anchorPosition.y = -BoundPosition;

            __handlerRect.anchoredPosition = __anchorPosition;
            UpdateHandlerSliderColliderPosition();
            DragToCardBySliderStep();
        }

        /// <summary>
        /// UPDATE moves the handler by three times the vertical screen delta, clamped to ±600.
        /// START and FINISH set the dragging flag and raise the same start and finish events as the
        /// pointer handlers.
        /// </summary>
        private void HandleTrackpadDragSliderHandler(DragInfo p_dragInfo)
        {
            switch (p_dragInfo.phase)
            {
                case GesturePhaseType.UPDATE:
                    RectTransform __handlerRect = _dateSliderHandler.GetComponent<RectTransform>();
                    Vector3 __anchorPosition = __handlerRect.anchoredPosition;

                    __anchorPosition.y += p_dragInfo.deltaScreenPosition.y * 3f;

                    if (__anchorPosition.y > BoundPosition)
                        __anchorPosition.y = BoundPosition;
                    else if (__anchorPosition.y < -BoundPosition)
                        __anchorPosition.y = -BoundPosition;

                    __handlerRect.anchoredPosition = __anchorPosition;
                    UpdateHandlerSliderColliderPosition();
                    DragToCardBySliderStep();
                    break;

                case GesturePhaseType.START:
                    _isDragging = true;
                    onHandlerDragMoveCardsStart?.Invoke(GetSliderStep() + _stepsToIgnore, _sliderModeType);
                    break;

                case GesturePhaseType.FINISH:
                    _isDragging = false;
                    onHandlerDragMoveCardsFinish?.Invoke(GetSliderStep() + _stepsToIgnore, _sliderModeType);
                    break;
            }
        }

        public void HandleDragSliderHandlerStarted(BaseEventData p_eventData)
        {
            _isDragging = true;
            onHandlerDragMoveCardsStart?.Invoke(GetSliderStep() + _stepsToIgnore, _sliderModeType);
        }

        public void HandleDragSliderHandlerFinished(BaseEventData p_eventData)
        {
            _isDragging = false;
            onHandlerDragMoveCardsFinish?.Invoke(GetSliderStep() + _stepsToIgnore, _sliderModeType);
        }

        /// <summary>
        /// Ignored while out of bounds or mid-drag. A handled click clears all slider events so no
        /// further input arrives; in SIMULATE mode the reticle fades out before listeners are
        /// notified.
        /// </summary>
        private void HandleButtonSelectCard(BaseEventData p_eventData)
        {
            if (_outOfBounds || _isDragging) return;

            if (BeltatoBackend.instance.CurrentMode == ModeType.SIMULATE)
            {
                if (onSelectCardButtonClick != null)
                {
                    ClearSliderEvents();
                    HideReticle(() => { onSelectCardButtonClick?.Invoke(); });
                }
            }
            else if (onSelectCardButtonClick != null)
            {
                ClearSliderEvents();
                onSelectCardButtonClick.Invoke();
            }
        }

        /// <summary>
        /// Refreshes the date label and reports the fractional step shifted into the full
        /// environment date list.
        /// </summary>
        private void DragToCardBySliderStep()
        {
            UpdateHandlerText();
            onHandlerDragMoveCardsByStep?.Invoke(GetSliderStep() + _stepsToIgnore);
        }

        #endregion

        #region Slider positions

        /// <summary>
        /// Moves the handler onto the line whose date matches exactly. Dates before the first line
        /// snap to the first line and dates after the last line snap to the last; a date in between
        /// that matches no line leaves the handler where it is.
        /// </summary>
        public void SetSliderPositionByDate(DateTime p_dateTime)
        {
            if (_listSliderLines == null) return;
            if (_listSliderLines.Count == 0) return;

            SliderLine __verticalPosition = _listSliderLines.Find(x => x.date == p_dateTime);

            if (__verticalPosition == null)
            {
                if (p_dateTime.Ticks < _listSliderLines[0].date.Ticks)
                    __verticalPosition = _listSliderLines[0];
                else if (p_dateTime.Ticks > _listSliderLines[_listSliderLines.Count - 1].date.Ticks)
                    __verticalPosition = _listSliderLines[_listSliderLines.Count - 1];
                else
                    return;
            }

            _dateSliderHandler.GetComponent<RectTransform>().anchoredPosition =
                __verticalPosition.rectTransform.anchoredPosition;
            UpdateHandlerSliderColliderPosition();
            UpdateHandlerText();
        }

        /// <summary>
        /// Reverses GetSliderStep using the line spacing: y = 600 - (step - _stepsToIgnore) *
        /// spacing. For 5 lines over 1200, step 2 with nothing ignored gives 0. The collider and
        /// label are not refreshed here.
        /// </summary>
        public void SetHandlerStep(float p_step)
        {
            var __position = _dateSliderHandler.GetComponent<RectTransform>().anchoredPosition;
            __position.y = -((p_step - _stepsToIgnore) *
                             (_sliderRect.rect.height / (_listSliderLines.Count - 1)) - BoundPosition);
            _dateSliderHandler.GetComponent<RectTransform>().anchoredPosition = __position;
        }

        /// <summary>
        /// InverseLerp gives 0 at the bottom bound and 1 at the top, and the subtraction flips that
        /// so the top line is step 0. For 5 lines, y = 0 gives 4 - 0.5 * 4 = 2, and y = 150 gives 4
        /// - 0.625 * 4 = 1.5.
        /// </summary>
        private float GetSliderStep()
        {
            var __position = _dateSliderHandler.GetComponent<RectTransform>().anchoredPosition;
            return (_listSliderLines.Count - 1) -
                   Mathf.InverseLerp(-BoundPosition, BoundPosition, __position.y) * (_listSliderLines.Count - 1);
        }

        /// <summary>
        /// Mathf.RoundToInt rounds halves to the even integer, so 1.5 becomes 2 and 2.5 also
        /// becomes 2.
        /// </summary>
        private int GetSliderRoundStep()
        {
            return Mathf.RoundToInt(GetSliderStep());
        }

        /// <summary>
        /// The fractional step as an index into the full environment date list.
        /// </summary>
        public float GetSliderStepInEnvironment()
        {
            return GetSliderStep() + _stepsToIgnore;
        }

        #endregion

        #region Indicator arrow

        /// <summary>
        /// Hides the arrow and moves it to the height of the line dated exactly
        /// p_analysisStartDate.
        /// </summary>
        public void InitializeIndicatorArrow(DateTime p_analysisStartDate)
        {
            SetIndicatorArrowAlpha(0f);

            SliderLine __verticalPosition = _listSliderLines.Find(x => x.date == p_analysisStartDate);
            var __position = _indicatorArrow.anchoredPosition;
            __position.y = __verticalPosition.rectTransform.anchoredPosition.y;
            _indicatorArrow.anchoredPosition = __position;
        }

        /// <summary>
        /// Moves the arrow from x 120 to 135 linearly in one second, eases it back over one second,
        /// and then restarts from each completion callback, looping until HideSlider cancels the
        /// service. The arrow's y is captured when each cycle starts.
        /// </summary>
        private void IndicatorArrowAnimation()
        {
            var __indicatorArrowPosition = _indicatorArrow.anchoredPosition;

            _indicatorArrowTweenService.StartNewTween(120f, 135f, 1f, EaseType.LINEAR, p_value =>
                {
                    __indicatorArrowPosition.x = p_value;
                    _indicatorArrow.anchoredPosition = __indicatorArrowPosition;
                }, () => _indicatorArrowTweenService.StartNewTween(135f, 120f, 1f, EaseType.CUBIC_OUT, p_value =>
                    {
                        __indicatorArrowPosition.x = p_value;
                        _indicatorArrow.anchoredPosition = __indicatorArrowPosition;
                    }, () => { IndicatorArrowAnimation(); })
            );
        }

        /// <summary>
        /// Only the exact values 0 and 1 change interactability; any alpha in between leaves the
        /// current setting.
        /// </summary>
        public void SetIndicatorArrowAlpha(float p_value)
        {
            _indicatorArrow.GetComponent<CanvasGroup>().alpha = p_value;

            if (p_value == 1)
                _indicatorArrow.GetComponent<CanvasGroup>().interactable = true;
            else if (p_value == 0)
                _indicatorArrow.GetComponent<CanvasGroup>().interactable = false;
        }

        #endregion

        #region On portfolio inception change time range

        /// <summary>
        /// Tweens the button and reticle toward the disabled and out-of-bounds colors exactly as
        /// UpdateReticleColors does. _outOfBounds is left unchanged, so select clicks are still
        /// handled.
        /// </summary>
        public void ChangeReticleColorToDisabled()
        {
            var __currentButtonColor = _handlerButtonSelectCard.GetComponent<Image>().color;
            var __currentReticleColor = new List<Color>();

            for (int i = 0; i < _reticleParts.Count; i++)
                __currentReticleColor.Add(_reticleParts[i].color);

            Color __finalButtonColor = _disabledButtonColor;
            Color __finalReticleColor = _outOfBoundsColor;

            _outOfBoundsTweenService.StartNewTween(0f, 1f, 0.2f, EaseType.CUBIC_OUT, p_value =>
            {
                _handlerButtonSelectCard.GetComponent<Image>().color = __currentButtonColor +
                                                                       (__finalButtonColor - __currentButtonColor) *
                                                                       p_value;
                for (int i = 0; i < _reticleParts.Count; i++)
                    _reticleParts[i].color = __currentReticleColor[i] +
                                             (__finalReticleColor - __currentReticleColor[i]) * p_value;
            });
        }

        #endregion

        #region Slider handler utilities

        /// <summary>
        /// Toggles the handler trigger component; the entries registered on it stay in place.
        /// </summary>
        public void EnableDisableDateSliderHandler(bool p_enabled)
        {
            _dateSliderHandler.enabled = p_enabled;
        }

        #endregion

        #region Left slider handler utilities

        public void EnableDisableLeftSliderHandler(bool p_enabled)
        {
            _leftEventListener.enabled = p_enabled;
        }

        #endregion

        #region Select card button utilities

        public void EnableDisableSliderButtonSelectCard(bool p_enabled)
        {
            _handlerButtonSelectCard.enabled = p_enabled;
        }

        #endregion

        #region RectTransform utilities

        /// <summary>
        /// The select button's rect, read from the trigger's own GameObject.
        /// </summary>
        public RectTransform GetSelectButtonRectTransform()
        {
            return _handlerButtonSelectCard.GetComponent<RectTransform>();
        }

        public RectTransform GetSliderPanelRectTransform()
        {
            return _sliderRect;
        }

        #endregion
    }
}
