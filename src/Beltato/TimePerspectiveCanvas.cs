/*
 * Runs a screen that holds a time slider, an analysis-frequency switcher and a row of date labels,
 * and fades the labels and slider in and out together. AInitialize must run first: it builds the
 * label list, the tween service and the date selection that every later call reads. Show unpacks
 * its arguments into ShowTimePerspectiveSlider, which may move the date back by a fixed number of
 * steps, hands it to the slider, then fades in after three frames. Hide and
 * HideTimePerspectiveSlider fade out from the shared _alphaTexts value. Slider and switcher
 * callbacks come back out through this class's own events.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Albeza;
using static Beltato.CompetitionHUDManager;
using static Beltato.TimePerspectiveView;

namespace Beltato
{
    /// <summary>
    /// Screen wrapper whose public methods mostly forward to the slider or the switcher. Calling
    /// any of them before AInitialize fails, because the label list and tween service are still
    /// null.
    /// </summary>
    public class TimePerspectiveCanvas : CanvasScreen
    {
        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under the old field name, so scenes
        /// keep their references after the rename.
        /// </summary>
        [FormerlySerializedAs("timePerspectiveSlider")]
        [SerializeField]
        TimePerspectiveSlider _timePerspectiveSlider;
        /// <summary>
        /// Labels set up in the inspector. StartListDateTypeData copies them into
        /// _listDateTypeData, and the copies share the same Text components.
        /// </summary>
        [FormerlySerializedAs("dateTypeData")]
        [SerializeField]
        DateTypeData[] _dateTypeData;

        [SerializeField]
        AnalysisFrequencySwitcher _analysisFrequencySwitcher;

        /// <summary>
        /// The last alpha applied to the labels. Hide starts its fade-out from this value, so a
        /// fade-in stopped at 0.6 fades out from 0.6 and not from 1.
        /// </summary>
        private float _alphaTexts;

        /// <summary>
        /// Set to TRADING_END in AInitialize so the ClickDateType(ANALYSIS_START) call right after
        /// it is not rejected by the equality check.
        /// </summary>
        private DateType _selectedDateType;

        /// <summary>
        /// Handle to the pending delayed fade. It is cancelled before each replacement so at most
        /// one delayed fade waits at a time.
        /// </summary>
        private TimerNode _timerAlphaTexts;
        /// <summary>
        /// One tween service per canvas, created in AInitialize. Hide cancels its running tween
        /// before starting the fade-out.
        /// </summary>
        private Albeza.TweenService.ITweenService _alphaTextsTweenService;

        private List<DateTypeData> _listDateTypeData;
        /// <summary>
        /// Only dates in this list can be chosen through ClickDateType.
        /// </summary>
        private List<DateType> _listSelectibleDates;

        /// <summary>
        /// Re-raised from the slider's events. ListenEvents clears these, so outside subscribers
        /// must attach after it runs.
        /// </summary>
        public event Action<float, SliderModeType> onHandlerDragMoveCardsFinish;
        public event Action<float> onHandlerDragMoveCardsByStep;

        public event Action<AnalysisFrequencyType> onChangeAnalysisFrequencyType;
        public event Action onSelectCardButtonClick;

        public DateType selectedDateType
        {
            get { return _selectedDateType; }
        }

        /// <summary>
        /// When true, ShowTimePerspectiveSlider only logs. Show still enables the CanvasGroup, so
        /// the canvas becomes visible and interactive with no slider shown.
        /// </summary>
        public Boolean HideSliderFlag { get; set; } = false;

        /// <summary>
        /// Expects p_args[0] as the List&lt;DateType&gt; of labels to show, p_args[1] as the
        /// selectable List&lt;DateType&gt; and p_args[2] as the DateTime for the slider. Fewer
        /// arguments or other types throw on the index or the cast.
        /// </summary>
        public override void AInitialize(params object[] p_args)
        {
            _alphaTextsTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            base.AInitialize();

            // Must come before SetAlphaTexts and ClickDateType, because both iterate
            // _listDateTypeData.
            StartListDateTypeData((List<DateType>)p_args[0]);

            _listSelectibleDates = (List<DateType>)p_args[1];

            // Labels start fully transparent until a Show fades them in.
            SetAlphaTexts(0);

            _selectedDateType = DateType.TRADING_END;
            // If ANALYSIS_START is not in the selectable list, the call returns early and the
            // selection stays TRADING_END.
            ClickDateType(DateType.ANALYSIS_START);

            _timePerspectiveSlider.AInitialize((DateTime)p_args[2], _canvasUICamera);

            InitializeAnalysisFrequencySwitcher();
            // The switcher stays off until EnableAnalysisFrequencySwitcher is called.
            _analysisFrequencySwitcher.Disable();
        }

        /// <summary>
        /// Setting the three events to null drops every handler attached before this runs.
        /// onChangeAnalysisFrequencyType is not cleared here.
        /// </summary>
        protected override void ListenEvents()
        {
            base.ListenEvents();

            onSelectCardButtonClick = null;
            onHandlerDragMoveCardsFinish = null;
            onHandlerDragMoveCardsByStep = null;

            // Removing before adding leaves exactly one subscription per handler however often
            // this runs. Removing a handler that is not attached has no effect.
            _timePerspectiveSlider.onSelectCardButtonClick -= HandleOnCardClick;
            _timePerspectiveSlider.onHandlerDragMoveCardsByStep -= HandleDragCardsByStep;
            _timePerspectiveSlider.onHandlerDragMoveCardsFinish -= HandleDragCardsFinished;

            _timePerspectiveSlider.onSelectCardButtonClick += HandleOnCardClick;
            _timePerspectiveSlider.onHandlerDragMoveCardsByStep += HandleDragCardsByStep;
            _timePerspectiveSlider.onHandlerDragMoveCardsFinish += HandleDragCardsFinished;
        }

        private void InitializeAnalysisFrequencySwitcher()
        {
            _analysisFrequencySwitcher.AInitialize();
            // Same remove-then-add pattern, so repeated initialization does not double the
            // frequency-change callbacks.
            _analysisFrequencySwitcher.onChangeAnalysisFrequencyType -= HandleOnChangeAnalysysFrequencyType;
            _analysisFrequencySwitcher.onChangeAnalysisFrequencyType += HandleOnChangeAnalysysFrequencyType;
        }

        /// <summary>
        /// Arguments are TimePeriodVO, the period dictionary, the current DateTime, a
        /// SliderModeType and an optional TimeRangeType. With exactly four, the slider gets the
        /// default PORTFOLIO_INCEPTION. Fewer than four throws, because the else branch still reads
        /// p_args[3].
        /// </summary>
        public override void Show(params object[] p_args)
        {
            var st = new System.Diagnostics.StackTrace();
            // Frame 0 of a fresh stack trace is Show itself, so this logs "Show".
            Debug.Log(" TPC SHOW " + st.GetFrame(0).GetMethod().Name);
            EnableCanvas();
            if(p_args.Length > 4)
            {
                Debug.Log("TPC Num Args " + p_args.Length + " " + p_args[3] + " " + p_args[4]);
                ShowTimePerspectiveSlider(((TimePeriodVO)p_args[0]), ((Dictionary<TimePeriodType, TimePeriodVO>)p_args[1]), (DateTime)p_args[2], (SliderModeType)p_args[3], (TimeRangeType)p_args[4]);
            }
            else
            {
                Debug.Log("TPC Num Args " + p_args.Length + " " + p_args[3]);
                ShowTimePerspectiveSlider(((TimePeriodVO)p_args[0]), ((Dictionary<TimePeriodType, TimePeriodVO>)p_args[1]), (DateTime)p_args[2], (SliderModeType)p_args[3]);
            }
                
        }

        /// <summary>
        /// Only the CanvasGroup is switched on. The labels and slider keep their own alpha, which
        /// ShowTimePerspectiveSlider then fades in.
        /// </summary>
        private void EnableCanvas()
        {
            GetComponent<CanvasGroup>().alpha = 1f;
            GetComponent<CanvasGroup>().interactable = true;
        }

        /// <summary>
        /// Cancels the delayed fade-in and any running tween first, so a pending fade-in cannot
        /// make the screen visible again after the hide.
        /// </summary>
        public override void Hide(bool p_animated = true, Action p_callbackFinish = null)
        {
            if (_timerAlphaTexts != null)
            {
                _timerAlphaTexts.Cancel();
            }

            _alphaTextsTweenService.CancelTween();

            Action<float> onTweenUpdate = delegate (float p_value)
            {
                SetAlphaTexts(p_value);
                _timePerspectiveSlider.SetAlpha(p_value);
            };

            // Restores each label's RGB to its captured start color and keeps its current alpha,
            // which is 0 after the fade. Any highlight is cleared before the next show.
            Action onTweenFinish = delegate ()
            {
                for (int i = 0; i < _listDateTypeData.Count; i++)
                {
                    _listDateTypeData[i].text.color = new Color(
                        _listDateTypeData[i].startColor.r,
                        _listDateTypeData[i].startColor.g,
                        _listDateTypeData[i].startColor.b,
                        _listDateTypeData[i].text.color.a
                    );
                }
                _timePerspectiveSlider.HideSlider();

                DisableCanvas();

                if (p_callbackFinish != null)
                {
                    // When the hide is not animated, this runs before Hide returns. Otherwise it
                    // runs after the 0.2 s tween ends.
                    p_callbackFinish();
                }
            };

            if (p_animated)
            {
                _alphaTextsTweenService.StartNewTween(
                    _alphaTexts,
                    0,
                    0.2f,
                    EaseType.LINEAR,
                    onTweenUpdate,
                    onTweenFinish
                );
            }
            else
            {
                // The non-animated path runs the same two steps synchronously with alpha 0.
                onTweenUpdate(0);
                onTweenFinish();
            }
        }

        private void DisableCanvas()
        {
            GetComponent<CanvasGroup>().alpha = 0f;
            GetComponent<CanvasGroup>().interactable = false;
        }

        /// <summary>
        /// Slider listeners are attached or detached before the base class applies the input state.
        /// </summary>
        public override void EnableInputs(bool p_value)
        {
            if (p_value)
            {
                ListenSliderEvents();
            }
            else
            {
                ClearSliderEvents();
            }

            base.EnableInputs(p_value);
        }

        /// <summary>
        /// TimeRangeType.NONE is replaced by PORTFOLIO_INCEPTION and skips the date shift. All
        /// other ranges go through the compete-mode check.
        /// </summary>
        public void ShowTimePerspectiveSlider(TimePeriodVO p_currentTimePeriodVO, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, DateTime p_currentDate, SliderModeType p_sliderModeType, TimeRangeType p_timeRangeType = TimeRangeType.PORTFOLIO_INCEPTION)
        {
            if (!HideSliderFlag)
            {
                if(p_timeRangeType == TimeRangeType.NONE)
                {
                    _timePerspectiveSlider.ShowSlider(p_currentTimePeriodVO, p_dictTimePeriods, p_currentDate, p_sliderModeType, TimeRangeType.PORTFOLIO_INCEPTION);
                }
                else
                {
                    if(BeltatoBackend.instance.CurrentMode == ModeType.COMPETE)
                    {
                        if (BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy == StrategyType.MOMENTUM || BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy == StrategyType.PAIRS_TRADING)
                        {
                            // Converts the date to a step, subtracts 13 and converts back. For
                            // example, a date at step 40 becomes the date at step 27. This applies
                            // only in COMPETE mode with the MOMENTUM or PAIRS_TRADING strategy.
                            p_currentDate = p_currentTimePeriodVO.getDateForStepInPage(p_currentTimePeriodVO.getStepForDate(p_currentDate) - 13);
                        }
                    }

                    _timePerspectiveSlider.ShowSlider(p_currentTimePeriodVO, p_dictTimePeriods, p_currentDate, p_sliderModeType, p_timeRangeType);
                }

                // Labels and slider are made transparent right away, then faded in three frames
                // later.
                SetAlphaTexts(0);
                _timePerspectiveSlider.SetAlpha(0);

                // A previous pending fade is cancelled, so rapid repeated shows fade in only once.
                if (_timerAlphaTexts != null)
                {
                    _timerAlphaTexts.Cancel();
                }

                _timerAlphaTexts = Timer.WaitFrames(3, delegate ()
                {
                    // _alphaTexts is read when the timer fires. It is normally 0 from the reset
                    // above, so the fade runs 0 to 1 over 0.3 s, with no finish callback.
                    _alphaTextsTweenService.StartNewTween(
                        _alphaTexts,
                        1,
                        0.3f,
                        EaseType.LINEAR,
                        delegate (float p_value)
                        {
                            SetAlphaTexts(p_value);
                            _timePerspectiveSlider.SetAlpha(p_value);
                        }
                    );
                });

            }
            else
            {
                Debug.Log("TPC : Hide Flag " + HideSliderFlag);
            }

        }

        /// <summary>
        /// Waits one second, then fades from a fixed 1 to 0 over 0.3 s and hides the slider. Unlike
        /// Hide, the CanvasGroup stays enabled and label colors are not reset.
        /// </summary>
        public void HideTimePerspectiveSlider()
        {
            // Cancelling here drops a fade-in still waiting on its frame delay.
            if (_timerAlphaTexts != null)
            {
                _timerAlphaTexts.Cancel();
            }

            _timerAlphaTexts = Timer.WaitSeconds(1f, delegate ()
            {
                _alphaTextsTweenService.StartNewTween(
                    1,
                    0,
                    0.3f,
                    EaseType.LINEAR,
                    delegate (float p_value)
                    {
                        SetAlphaTexts(p_value);
                        _timePerspectiveSlider.SetAlpha(p_value);
                    },
                    _timePerspectiveSlider.HideSlider
                );
            });
        }

        /// <summary>
        /// Thin forwards to the slider; this class adds no state to them.
        /// </summary>
        public void UpdateSelectedPeriod(Dictionary<TimePeriodType, TimePeriodVO> p_dictDates)
        {
            _timePerspectiveSlider.UpdateSelectedPeriod(p_dictDates);
        }

        public void ListenSliderEvents()
        {
            _timePerspectiveSlider.ListenSliderEvents();
        }

        public void ClearSliderEvents()
        {
            _timePerspectiveSlider.ClearSliderEvents();
        }

        public void SetSliderPositionByDate(DateTime p_dateTime)
        {
            _timePerspectiveSlider.SetSliderPositionByDate(p_dateTime);
        }

        public void HandleTrackpadDragSliderHandler(DragInfo p_dragInfo)
        {
           _timePerspectiveSlider.HandleSliderTrackpadDrag(p_dragInfo);
        }

        #region Listeners

        private void HandleOnCardClick()
        {
            // The null check avoids a NullReferenceException when nobody has subscribed, for
            // example right after ListenEvents cleared the event.
            if (onSelectCardButtonClick != null)
            {
                onSelectCardButtonClick();
            }
        }

        private void HandleDragCardsStarted(float p_step, SliderModeType p_sliderModeType)
        {
            if (onHandlerDragMoveCardsFinish != null)
            {
                onHandlerDragMoveCardsFinish(p_step, p_sliderModeType);
            }
        }

        private void HandleDragCardsByStep(float p_step)
        {
            // Passes each intermediate drag step straight through.
            if (onHandlerDragMoveCardsByStep != null)
            {
                onHandlerDragMoveCardsByStep(p_step);
            }
        }

        private void HandleDragCardsFinished(float p_step, SliderModeType p_sliderModeType)
        {
            if (onHandlerDragMoveCardsFinish != null)
            {
                onHandlerDragMoveCardsFinish(p_step, p_sliderModeType);
            }
        }

        #endregion

        /// <summary>
        /// The callback is handed to the slider, which decides when to invoke it.
        /// </summary>
        public void HideTimeSliderReticle(Action p_callback)
        {
            _timePerspectiveSlider.HideReticle(p_callback);
        }
        #region AnalysisFrequencyType
        private void HandleOnChangeAnalysysFrequencyType(AnalysisFrequencyType p_analysisFrequencyType)
        {
            // Forwards the switcher's new frequency type to this screen's subscribers.
            if(onChangeAnalysisFrequencyType != null)
            {
                onChangeAnalysisFrequencyType(p_analysisFrequencyType);
            }
        }

        #endregion

        /// <summary>
        /// Reports the slider's outOfBounds flag as it stands.
        /// </summary>
        public bool IsPeriodOutOfBounds()
        {
            return _timePerspectiveSlider.outOfBounds;
        }

        /// <summary>
        /// The step comes from the slider's own computation for the current environment.
        /// </summary>
        public float GetSliderCurrentStep()
        {
            return _timePerspectiveSlider.GetSliderStepInEnvironment();
        }

        public SliderModeType GetSliderModeType()
        {
            return _timePerspectiveSlider.sliderModeType;
        }

        public void SetSliderHandlerStep(float p_step)
        {
            _timePerspectiveSlider.SetHandlerStep(p_step);
        }

        public void EnableDisableDateSliderHandler(bool p_enabled)
        {
            _timePerspectiveSlider.EnableDisableDateSliderHandler(p_enabled);
        }

        public void EnableDisableLeftSliderHandler(bool p_enabled)
        {
            _timePerspectiveSlider.EnableDisableLeftSliderHandler(p_enabled);
        }

        public void EnableDisableSliderButtonSelectCard(bool p_enabled)
        {
            _timePerspectiveSlider.EnableDisableSliderButtonSelectCard(p_enabled);
        }

        public void ChangeSliderReticleColorToDisabled()
        {
            _timePerspectiveSlider.ChangeReticleColorToDisabled();
        }

        public void SetArrowIndicatorAlpha(float p_alpha)
        {
            _timePerspectiveSlider.SetIndicatorArrowAlpha(p_alpha);
        }

        public RectTransform GetSelectButtonRectTransform()
        {
            return _timePerspectiveSlider.GetSelectButtonRectTransform();
        }

        public RectTransform GetSliderRectTransform()
        {
            return _timePerspectiveSlider.GetSliderPanelRectTransform();
        }

        /// <summary>
        /// The switcher is enabled with the given starting frequency. AInitialize leaves it
        /// disabled.
        /// </summary>
        public void EnableAnalysisFrequencySwitcher(AnalysisFrequencyType p_startAnalysisFrequencyType)
        {
            _analysisFrequencySwitcher.Enable(p_startAnalysisFrequencyType);
        }

        public void DisableAnalysisFrequencySwitcher()
        {
            _analysisFrequencySwitcher.Disable();
        }

        public void SetAnalysisFrequencyButtonsInteractable(Boolean p_value)
        {
            _analysisFrequencySwitcher.SetButtonsInteractable(p_value);
        }

        public void SetAnalysisFrequencyButtonInteractable(Boolean p_value, AnalysisFrequencyType p_analysysFrequencyButtonType)
        {
            _analysisFrequencySwitcher.SetAnalysisFrequencyButtonInteractable(p_value, p_analysysFrequencyButtonType);
        }

        public void SetCurrentAnalysisFrequencySwitcherType(AnalysisFrequencyType p_nextAnalysisFrequencyType)
        {
             _analysisFrequencySwitcher.ChangeAnalysisFrequencyType(p_nextAnalysisFrequencyType);
        }

        public AnalysisFrequencyType GetCurrentAnalysisFrequencyType()
        {
            return _analysisFrequencySwitcher.GetCurrentAnalysisFrequencyType();
        }

        /// <summary>
        /// Builds fresh entries from the serialized array. Each entry keeps its Text reference, and
        /// startColor takes the label's current RGB with alpha forced to 1.
        /// </summary>
        private void StartListDateTypeData(List<DateType> p_listDateType)
        {
            _listDateTypeData = new List<DateTypeData>();

            for (int i = 0; i < _dateTypeData.Length; i++)
            {
                DateTypeData dateTypeData = new DateTypeData();
                dateTypeData.text = _dateTypeData[i].text;
                dateTypeData.dateType = _dateTypeData[i].dateType;
                dateTypeData.startColor = new Color(
                    _dateTypeData[i].text.color.r,
                    _dateTypeData[i].text.color.g,
                    _dateTypeData[i].text.color.b,
                    1
                );
                dateTypeData.baseText = _dateTypeData[i].baseText;

                // Each label is hidden unless its date type appears in p_listDateType. Duplicates
                // in that list just activate the same label again.
                dateTypeData.text.gameObject.SetActive(false);

                for (int j = 0; j < p_listDateType.Count; j++)
                {
                    if (dateTypeData.dateType == p_listDateType[j])
                    {
                        dateTypeData.text.gameObject.SetActive(true);
                    }
                }

                _listDateTypeData.Add(dateTypeData);
            }
        }

        /// <summary>
        /// Stores the alpha for later fades and applies it to every label, including inactive ones,
        /// keeping each label's RGB.
        /// </summary>
        private void SetAlphaTexts(float p_alpha)
        {
            _alphaTexts = p_alpha;

            for (int i = 0; i < _listDateTypeData.Count; i++)
            {
                _listDateTypeData[i].text.color = new Color(
                    _listDateTypeData[i].text.color.r,
                    _listDateTypeData[i].text.color.g,
                    _listDateTypeData[i].text.color.b,
                    p_alpha
                );
            }
        }

        /// <summary>
        /// Button names are matched as exact strings. Names not listed are ignored.
        /// </summary>
        public void OnClick(string p_buttonName)
        {
            switch (p_buttonName)
            {
                case "ButtonAnalysisStart":
                    ClickDateType(DateType.ANALYSIS_START);
                    break;
                case "ButtonAnalysisEnd":
                    ClickDateType(DateType.ANALYSIS_END);
                    break;
                case "ButtonTradingEnd":
                    ClickDateType(DateType.TRADING_END);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clicking the already selected date, or one not in the selectable list, changes nothing.
        /// </summary>
        private void ClickDateType(DateType p_dateType)
        {
            if (_selectedDateType == p_dateType
                || !_listSelectibleDates.Contains(p_dateType))
            {
                return;
            }

            DeselectDateType(_selectedDateType);
            SelectDateType(p_dateType);
        }

        /// <summary>
        /// Public setter that skips the selectable check and does not reset the previous label's
        /// color.
        /// </summary>
        public void SelectDateType(DateType p_dateType)
        {
            _selectedDateType = p_dateType;
        }

        /// <summary>
        /// Resets the label of the current selection to its start RGB and keeps its alpha, so an
        /// ongoing fade is not disturbed. It must run before _selectedDateType changes.
        /// </summary>
        private void DeselectDateType(DateType p_dateType)
        {
            for (int i = 0; i < _listDateTypeData.Count; i++)
            {
                if (_selectedDateType == _listDateTypeData[i].dateType)
                {
                    _listDateTypeData[i].text.color = new Color(
                        _listDateTypeData[i].startColor.r,
                        _listDateTypeData[i].startColor.g,
                        _listDateTypeData[i].startColor.b,
                        _listDateTypeData[i].text.color.a
                    );
                }
            }
        }

        /// <summary>
        /// Updates every label whose type matches, so duplicate entries all get the same text.
        /// </summary>
        public void SetDate(DateType p_dateType, DateTime p_date)
        {
            for (int i = 0; i < _listDateTypeData.Count; i++)
            {
                if (p_dateType == _listDateTypeData[i].dateType)
                {
                    // DateTime.MinValue marks "no date" and shows the base text followed by "
                    // ---".
                    if (p_date == DateTime.MinValue)
                    {
                        _listDateTypeData[i].text.text = _listDateTypeData[i].baseText + " ---";
                    }
                    else if (p_dateType == _listDateTypeData[i].dateType)
                    {
                        // Text is the base text, the current culture's abbreviated month name, a
                        // two-digit day, a comma and the year. Day 5 is written as "05".
                        string monthName = CultureInfo.CurrentCulture.DateTimeFormat.GetAbbreviatedMonthName(p_date.Month);
                        _listDateTypeData[i].text.text = _listDateTypeData[i].baseText + " " + monthName + " " + p_date.Day.ToString("00") + ", " + p_date.Year.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Serializable so the inspector can edit the array. startColor is hidden there because
        /// StartListDateTypeData fills it at runtime.
        /// </summary>
        [Serializable]
        public class DateTypeData
        {
            public DateType dateType;
            public Text text;
            public string baseText;
            [HideInInspector]
            public Color startColor;
        }
    }
}
