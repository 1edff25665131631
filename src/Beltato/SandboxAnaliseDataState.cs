/*
 * Runs the sandbox flow in which the user picks one equity on the main card and steps through
 * popup card, card scroller and returns graph before its slope is applied back to the main card.
 * Tapping an equity opens a popup card. Dragging that card right starts the scroller, which is
 * followed by the graph animation. Dropping the regression box from the graph onto the cancel
 * trigger applies the selection, while tapping the trigger steps back from the current stage. The
 * field _analiseStep gates every input handler, and _popupCard, cancelTrigger and
 * _selectedBusinessObjectData are shared by all stages. AInitialize must run once before
 * ActivateState.
 */
using System;
using System.Collections.Generic;
using Beltato.Static;
using UnityEngine;
using Albeza;
using Albeza.TweenService;

using Beltato.Optimization.Render;

namespace Beltato
{
    /// <summary>
    /// Stages normally advance SELECT_DATA, POPUP_CARD_OPENED, POPUP_CARD_SCROLLER, GRAPH, with
    /// TRANSITION_BETWEEN_STEPS set whenever an animation runs. Each close or apply animation ends
    /// back in SELECT_DATA.
    /// </summary>
    public class SandboxAnaliseDataState : SandboxState
    {
        /// <summary>
        /// Groups a pair connector's serialized data with the serialized data of its predictor and
        /// predicted equities.
        /// </summary>
        public class EquityPairData
        {
            public EquityPairConnectorSerializedData pairConnectorData;
            public EquitySerializedData predictorEquityData;
            public EquitySerializedData predictedEquityData;
        }

        /// <summary>
        /// The current value decides which tap and drag handlers act. TRANSITION_BETWEEN_STEPS
        /// makes the cancel tap and the main card tap do nothing beyond the checks at their top.
        /// </summary>
        public enum AnaliseStepType
        {
            SELECT_DATA, POPUP_CARD_OPENED, POPUP_CARD_SCROLLER, GRAPH, TRANSITION_BETWEEN_STEPS
        }

        /// <summary>
        /// Instantiated once in AInitialize to build the single popup card that this state reuses
        /// on every activation.
        /// </summary>
        public GameObject cardPrefab;
        /// <summary>
        /// Receives the popup card's data when its background change finishes. Its finish event is
        /// the only place POPUP_CARD_SCROLLER is set.
        /// </summary>
        public SandboxCardScroller sandboxCardScroller;
        /// <summary>
        /// Supplies the graph lines and graph equity used by the scroller-to-graph, apply and close
        /// animations. Its drag event drives the regression box.
        /// </summary>
        public SandboxGraphManager sandboxGraphManager;
        /// <summary>
        /// Shown while the graph is dragged; it is filled with the selected equity's returns and
        /// slope.
        /// </summary>
        public RegressionInfoDrag regressionInfoDrag;

        /// <summary>
        /// Tapping it steps back from the current stage. Its GameObject name is also the target
        /// matched by the raycast that ends a graph drag.
        /// </summary>
        public FingerInputTrigger cancelTrigger;

        /// <summary>
        /// Created in AInitialize and hidden until an equity is tapped. Its background-change event
        /// starts the card scroller.
        /// </summary>
        private Card _popupCard;

        /// <summary>
        /// Read by every input handler. Each animation sets TRANSITION_BETWEEN_STEPS first and sets
        /// a stable stage in its completion callback.
        /// </summary>
        private AnaliseStepType _analiseStep;
        /// <summary>
        /// The main card object tapped last. It is cleared only by ClosePopupCardAnimation.
        /// </summary>
        private BusinessObject _selectedBusinessObject;
        /// <summary>
        /// Serialized data of the chosen equity. It is used to rebuild the equity on the main card
        /// after each close or apply, and to fill the regression box.
        /// </summary>
        private EquitySerializedData _selectedBusinessObjectData;

        /// <summary>
        /// World point where a popup card drag began, with z forced to -1. Only its x is used
        /// later.
        /// </summary>
        private Vector3 _startDragPosition;
        /// <summary>
        /// Fraction from 0 to 1 of the drag toward the scroller start position. It also sets the
        /// camera animation progress and is the starting value of the snap-back tween.
        /// </summary>
        private float _currentDragProgress;

        private float _connectorWidthBeforeHover;

        /// <summary>
        /// Kept so that DeactivateState can cancel the delayed start of the scroller-to-graph
        /// animation.
        /// </summary>
        private TimerNode _gatheringTimeSeriesTimerNodule;

        /// <summary>
        /// One tween service per animation, so that starting one animation does not touch the
        /// tweens of another.
        /// </summary>
        private ITweenService _showHidePopupCardTweenService;
        private ITweenService _startCardScrollerTweenService;
        private ITweenService _scrollerToGraphTweenService;
        private ITweenService _selectAfterGraphTweenService;
        private ITweenService _closeCardScrollerTweenService;
        /// <summary>
        /// Runs the popup card snap-back. It is cancelled when a new drag starts, so the card does
        /// not fight the finger.
        /// </summary>
        private ITweenService _dragPopupCardNoduleService;

        /// <summary>
        /// Raised at stage changes and on the leave attempt. The argument tells listeners which
        /// point of the flow was reached.
        /// </summary>
        public event Action<SandboxAnaliseDataStateHintEventType> onHintEvent;

        /// <summary>
        /// Hint points raised by this state. The shown code raises them through onHintEvent except
        /// GATHERING_TIME_SERIES, CONVERTING_TO_CUMULATIVE_RETURNS and APPLYING_GRAPH_DATA; for
        /// those it shows and hides hints through HintManager directly.
        /// </summary>
        public enum SandboxAnaliseDataStateHintEventType
        {
            ACTIVATE_STATE,
            START_OPEN_POPUP_CARD,
            FINISH_OPEN_POPUP_CARD,
            SWIPE_RIGHT_POPUP_CARD,
            FINISH_SHOW_SCROLLER,
            SWIPE_RIGHT_SCROLLER,
            FINISH_SHOW_GRAPH,
            DRAG_REGRESSION_BOX,
            FINISH_ASSET_SELECTION,
            ATTEMPT_TO_LEAVE_SANDBOX,
            ATTEMPT_TO_LEAVE_SANDBOX_CANCEL,
            POPUP_CARD_CANCEL,
            SCROLLER_CANCEL,
            GRAPH_CANCEL,
            GATHERING_TIME_SERIES,
            CONVERTING_TO_CUMULATIVE_RETURNS,
            APPLYING_GRAPH_DATA,
        }

        /// <summary>
        /// Raised at the very end of SelectAfterGraphAnimation, after the main card has finished
        /// changing its axes to correlation and slope.
        /// </summary>
        public event Action onFinishAnalysingAsset;

        public override event Action<CameraAnimations> onPlayMainCameraAnimationRequest;
        public override event Action<CameraAnimations, float> onSetMainCameraAnimationProgressRequest;
        public override event Action<bool> onActivateDeactivateLateralTriggers;
        public override event Action<bool> onRequestEnableSwitchFormButton;

        /// <summary>
        /// Creates the six tween services before base initialization, then builds the popup card
        /// and subscribes to the scroller, graph manager and cancel trigger. The handlers are
        /// attached once here, so calling this twice would subscribe them twice.
        /// </summary>
        public override void AInitialize(params object[] p_args)
        {
            _showHidePopupCardTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _startCardScrollerTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _scrollerToGraphTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _selectAfterGraphTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _closeCardScrollerTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            _dragPopupCardNoduleService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            base.AInitialize();

            InstantiateEquitySandboxPopupCard();
            InitializeSandboxCardScroller();
            InitializeSandboxGraphManager();
            InitializePairInfoDrag();
            InitializeCancelTrigger();
        }

        /// <summary>
        /// Sets TRANSITION_BETWEEN_STEPS while the dictionary, cards and graph lines are prepared,
        /// so taps during setup are ignored. It switches to SELECT_DATA only once setup is done.
        /// </summary>
        public override void ActivateState(Card p_mainCard, BackendBusinessObjectData p_backendBusinessObjectData, TimePeriodType p_timePeriodType, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriodType, params object[] p_args)
        {
            base.ActivateState(p_mainCard, p_backendBusinessObjectData, p_timePeriodType, p_dictTimePeriodType, p_args);

            _analiseStep = AnaliseStepType.TRANSITION_BETWEEN_STEPS;

            // Must run before the graph size is read, because it replaces _dictTimePeriods with
            // only the periods that contain the card's date.
            InitializeTimePeriodsDictionary();

            InitializeMainCard();

            InitializeEquitySandboxPopupCard();

            CalculateAndSetCancelTriggerScaleAndPosition();

            // Counts the analysis steps inclusively and adds the trading span exclusively. For
            // example, analysis steps 10 to 29 give 20, and trading steps 30 to 39 add 9, for 29
            // graph lines. The lookup requires the filtered dictionary to contain ANALYSIS.
            int graphSize = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endStep - _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startStep + 1;

            if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
            {
                graphSize += (_dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endStep - _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.startStep);
            }

            sandboxGraphManager.InitializeGraphLines(graphSize);

            _analiseStep = AnaliseStepType.SELECT_DATA;

            EnableMainCardInputEvents();

            // The ACTIVATE_STATE hint is sent four frames later, not during this call.
            Timer.WaitFrames(4, () =>
            {
                // Send hint event
                if (onHintEvent != null)
                {
                    onHintEvent(SandboxAnaliseDataStateHintEventType.ACTIVATE_STATE);
                }
            });

            // Lateral triggers are turned off for the whole of this state.
            if (onActivateDeactivateLateralTriggers != null)
            {
                onActivateDeactivateLateralTriggers(false);
            }
        }

        /// <summary>
        /// Converts the orthographic camera size to world units. With orthographicSize 5 on a
        /// 1920x1080 screen, height is 10, width about 17.78 and the margin is 1, which gives a
        /// trigger of about 17.78 by 8. The scale goes to the cancel trigger, while the zero
        /// position is written to the main card's transform.
        /// </summary>
        private void CalculateAndSetCancelTriggerScaleAndPosition()
        {
            float width = Camera.main.orthographicSize * ((float)CameraManager.instance.screenWidth / (float)CameraManager.instance.screenHeight) * 2f;
            float height = Camera.main.orthographicSize * 2f;

            float originalMarginY = height * 0.1f;

            float cancelTriggerWidth = width;
            float cancelTriggerHeight = height - originalMarginY * 2f;

            Vector2 cancelTriggerScale = new Vector2(cancelTriggerWidth, cancelTriggerHeight);

            Vector3 cancelTriggerPosition = Vector3.zero;

            cancelTrigger.transform.localScale = cancelTriggerScale;
            _mainCard.transform.position = cancelTriggerPosition;
        }

        /// <summary>
        /// Sends the drag to the popup card handler and then to the graph handler, depending on the
        /// drag's target. The base handler runs afterwards in every case except a null target
        /// transform, which returns before anything else.
        /// </summary>
        public override void HandleTrackpadDragGesture(DragInfo p_drag)
        {
            if (p_drag.target.transform == null)
            {
                return;
            }

            if (p_drag.target.transform == _popupCard.transform)
            {
                HandleTrackpadDragOnEquitiesPopupCard(p_drag);
            }

            try
            {
                // The null checks let drags arrive before a graph object exists without throwing.
                if (sandboxGraphManager != null && sandboxGraphManager.analysisGraphObject != null && p_drag.target.transform == sandboxGraphManager.analysisGraphObject.transform)
                {
                    HandleTrackpadDragOnGraph(p_drag);
                }
            }
            catch(KeyNotFoundException error)
            {
                // A missing dictionary key in the graph handler is logged and swallowed, so
                // base.HandleTrackpadDragGesture still runs.
                Debug.LogError("KeyNotFoundException: " + error);
            }            

            base.HandleTrackpadDragGesture(p_drag);
        }

        /// <summary>
        /// Reports whether the main card currently shows the slope complement. SLOPE raises
        /// ATTEMPT_TO_LEAVE_SANDBOX; any other state raises the cancel variant.
        /// </summary>
        protected override void FinishedBackgroundChangeAnimation()
        {
            if (_mainCard.GetEquityGraphicComplementState() == Card.EquityGraphicComplementType.SLOPE)
            {
                if (onHintEvent != null)
                {
                    onHintEvent(SandboxAnaliseDataStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX);
                }
            }
            else
            {
                if (onHintEvent != null)
                {
                    onHintEvent(SandboxAnaliseDataStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX_CANCEL);
                }
            }

            base.FinishedBackgroundChangeAnimation();
        }


        /// <summary>
        /// Hides scroller cards, graphs and all hints, and cancels a pending scroller-to-graph
        /// start. It then shuts off input, raises the same leave hint as
        /// FinishedBackgroundChangeAnimation, and deactivates the GameObject before base
        /// deactivation runs.
        /// </summary>
        public override void DeactivateState(Action<object[]> p_callbackFinish)
        {
            sandboxCardScroller.HideScrollerCards();
            sandboxGraphManager.HideDateTimeGraphs();
            HintManager.instance.HideAndDestroyAllHints(true, null, false);

            if (_gatheringTimeSeriesTimerNodule != null)
            {
                _gatheringTimeSeriesTimerNodule.Cancel();
            }

            DisableCancelTriggerInputEvents();
            EnableMainCardInputEvents(false);

            if (_mainCard.GetEquityGraphicComplementState() == Card.EquityGraphicComplementType.SLOPE)
            {
                if (onHintEvent != null)
                {
                    onHintEvent(SandboxAnaliseDataStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX);
                }
            }
            else
            {
                if (onHintEvent != null)
                {
                    onHintEvent(SandboxAnaliseDataStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX_CANCEL);
                }
            }

            gameObject.SetActive(false);

            // Clears the popup card's objects, so the next activation starts with an empty popup.
            _popupCard.ClearCurrentFormObjects();

            base.DeactivateState(p_callbackFinish);
        }

        /// <summary>
        /// Walks each period's steps from startStep to endStep, in dictionary enumeration order,
        /// comparing environment dates to the card date. The first match adds ANALYSIS, adds
        /// TRADING too only if the matching period is TRADING, then stops both loops. If no step
        /// matches, the result is empty. Each environment date list must have at least endStep + 1
        /// entries.
        /// </summary>
        private void InitializeTimePeriodsDictionary()
        {
            Dictionary<TimePeriodType, TimePeriodVO> dictTimePeriods = new Dictionary<TimePeriodType, TimePeriodVO>();

            // IMPORTANT: Checks if the asset's date is contained within both Analysis and Trading periods
            //            - if it is, include both, if not, just make a new graph period with the Analisis period
            foreach (KeyValuePair<TimePeriodType, TimePeriodVO> kvp in _dictTimePeriods)
            {
                TimePeriodType timePeriodType = kvp.Key;
                TimePeriodVO timePeriodData = kvp.Value;

                // Dates are taken from the list for the period's current analysis frequency, so
                // step indices refer to that frequency.
                List<DateTime> listEnvironmentDates = timePeriodData.dictListEnvironmentDates[timePeriodData.currentPeriod.analysisFrequencyType];

                bool checkedDates = false;

                for (int i = timePeriodData.currentPeriod.startStep; i <= timePeriodData.currentPeriod.endStep; i++)
                {
                    bool insideThisDate = false;
                    
                    if (_mainCard.GetCardDate() == listEnvironmentDates[i])
                    {
                        insideThisDate = true;
                    }

                    if (insideThisDate)
                    {
                        dictTimePeriods.Add(TimePeriodType.ANALYSIS, _dictTimePeriods[TimePeriodType.ANALYSIS]);

                        if (timePeriodType == TimePeriodType.TRADING)
                        {
                            dictTimePeriods.Add(TimePeriodType.TRADING, _dictTimePeriods[TimePeriodType.TRADING]);
                        }

                        checkedDates = true;

                        break;
                    }
                }

                if(checkedDates)
                {
                    break;
                }
            }

            // Replaces the inherited dictionary, so every later lookup sees only the filtered
            // periods.
            _dictTimePeriods = dictTimePeriods;
        }

        private void InitializeMainCard()
        {
            _mainCard.SetBusinessObjectCollidersEnabled(true);
        }

        /// <summary>
        /// Ignored outside SELECT_DATA. Any tapped object is stored as the selection, but only an
        /// equity security opens the popup. The cast throws if the argument is not a
        /// BusinessObject.
        /// </summary>
        public override void HandleTapOnMainCardBusinessObject(object p_businessObject, FormType p_formType)
        {
            if (_analiseStep != AnaliseStepType.SELECT_DATA)
            {
                return;
            }
            
            _selectedBusinessObject = (BusinessObject)p_businessObject;            

            if (_selectedBusinessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY &&
                ((Security)_selectedBusinessObject).GetSecurityType() == Security.SecurityType.EQUITY)
            {
                _selectedBusinessObjectData = (EquitySerializedData)_selectedBusinessObject.GetBusinessObjectData();
                OpenPopupCard(_selectedBusinessObject);
            }
        }

        #region CARD

        private void InstantiateEquitySandboxPopupCard()
        {
            // Spawned at the origin and parented to this state, so it is hidden and shown together
            // with it.
            GameObject cardSandbox = (GameObject)Instantiate(cardPrefab, Vector3.zero, Quaternion.identity);
            cardSandbox.transform.parent = transform;

            _popupCard = cardSandbox.GetComponent<Card>();

            _popupCard.gameObject.SetActive(false);

            // The background-change listener is attached here, once per card instance.
            ListenEquitySandboxPopupCardInputEvents();
        }

        /// <summary>
        /// Reconfigures the popup card from the main card on each activation, using a fixed card
        /// size of 7.98 by 6 and a spatial tile form. It then leaves the card transparent and
        /// inactive until an equity is tapped.
        /// </summary>
        private void InitializeEquitySandboxPopupCard()
        {
            _popupCard.AInitialize(
                Card.CardBackgroundType.SANDBOX,
                Card.BusinessObjectTextsShowType.TICKER,
                Card.DateShowType.HIDDEN,
                Card.DateSizeType.SMALL,
                true, false, false,
                _mainCard.GetTimePeriodData(),
                _mainCard.GetCardDate(),
                _mainCard.GetMinScaling(),
                _mainCard.GetMaxScaling(),
                new Vector2(7.98f, 6f),
                FormType.SPATIAL_TILE,
                Card.EquityGraphicComplementType.NONE,
                _mainCard.GetXAxisValueType(),
                _mainCard.GetYAxisValueType()
            );

            _popupCard.SetAlpha(0f);
            _popupCard.gameObject.SetActive(false);
        }

        private void ListenEquitySandboxPopupCardInputEvents()
        {
            // When the popup card finishes a background change, the scroller starts from the
            // card's data and local position, and the popup card is hidden.
            _popupCard.onFinishedBackgroundChangeAnimation += (Card.CardBackgroundType p_backgroundType) =>
            {
                sandboxCardScroller.StartCardScroller(_popupCard.GetCardData(true), _popupCard.transform.localPosition);
                _popupCard.SetAlpha(0f);
                _popupCard.gameObject.SetActive(false);
            };
        }

        /// <summary>
        /// Blocks main card and cancel input and sets TRANSITION_BETWEEN_STEPS. It copies the main
        /// card's scaling, complement and axis types so the popup matches it, disables the form
        /// switch button, then starts the open animation.
        /// </summary>
        private void OpenPopupCard(object p_object)
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "OpenPopupCard");

            AudioManager.instance.PlayPop();
            EnableMainCardInputEvents(false);
            cancelTrigger.gameObject.SetActive(false);
            DisableCancelTriggerInputEvents();

            _analiseStep = AnaliseStepType.TRANSITION_BETWEEN_STEPS;

            _popupCard.SetMinMaxScaling(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling());
            _popupCard.SetEquityGraphicComplementStateDirectly(_mainCard.GetEquityGraphicComplementState());
            _popupCard.SetAxisValueTypesDirectly(_mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType());

            if (onRequestEnableSwitchFormButton != null)
            {
                onRequestEnableSwitchFormButton(false);
            }

            _selectedBusinessObjectData = (EquitySerializedData)_selectedBusinessObject.GetBusinessObjectData();

            // Colliders stay off on the popup while it opens.
            _popupCard.SetBusinessObjectCollidersEnabled(false);

            ShowPopupCardAnimation((BusinessObject)p_object);

            if (onHintEvent != null)
            {
                onHintEvent(SandboxAnaliseDataStateHintEventType.START_OPEN_POPUP_CARD);
            }
        }

        /// <summary>
        /// Grows the popup card from zero size while flying the tapped equity into its slot and
        /// reshaping it. On completion, the equity leaves the main card and is rebuilt inside the
        /// popup as a rectangle.
        /// </summary>
        private void ShowPopupCardAnimation(params object[] p_args)
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "ShowPopupCardAnimation");

            Vector3 __startingPopupCardPosition = Vector3.zero;
            List<Vector3> __listEquitiesStartingPosition = new List<Vector3>();
            List<Vector3> __listEquitiesDistanceToFinalPosition = new List<Vector3>();

            BusinessObject __businessObjectSelected = null;

            // The step may be fractional. For example, 12.4 gives floor 12, ceil 13 and an
            // interval of 0.4, which ChangeShapeInterpolated uses to blend between the two steps.
            float __currentStep = _dataContainerType == DataContainerType.PAGE_DATA ? _mainCard.GetCardRoundedCurrentStepInPage() : _mainCard.GetCardRoundedCurrentStepInPeriod();

            int __roundedCurrentStep = Mathf.FloorToInt(__currentStep);
            int __roundedNextStep = Mathf.CeilToInt(__currentStep);

            float __stepInterval = _dataContainerType == DataContainerType.PAGE_DATA ? __currentStep - __roundedCurrentStep : __currentStep - __roundedCurrentStep;

            Vector2[] __equitiesCurrentScale = new Vector2[2];

            _popupCard.gameObject.SetActive(true);

            _popupCard.ChangeBackground(Card.CardBackgroundType.SANDBOX);

            __businessObjectSelected = (BusinessObject)p_args[0];            

            // The card starts four units in front of the tapped equity along Vector3.back.
            __startingPopupCardPosition = __businessObjectSelected.transform.position + Vector3.back * 4;

            __listEquitiesStartingPosition.Add(__businessObjectSelected.transform.position);
            __listEquitiesDistanceToFinalPosition.Add(_popupCard.GetBusinessObjectPositionInsideCard(__businessObjectSelected) - __listEquitiesStartingPosition[0]);

            __equitiesCurrentScale[0] = __businessObjectSelected.shapeRenderer.transform.localScale;

            _showHidePopupCardTweenService.StartNewTween(0f, 1f, 1, EaseType.CUBIC_OUT, (float p_value) =>
            {
                _popupCard.SetCardSize(_popupCard.GetOriginalCardSize() * p_value);
                _popupCard.UpdateCardObjectsRepresentation();

                // At p 0 the card sits at the equity's position plus (0, 0, -8). At p 1 it sits at
                // (0, 0, -4), in front of the screen centre.
                _popupCard.transform.position = __startingPopupCardPosition * (1 - p_value) + Vector3.back * 4;
                _popupCard.SetAlpha(p_value);

                // The equity moves linearly to its position inside the popup card, and its z is
                // shifted by the card's current z.
                __businessObjectSelected.transform.position = Vector3.Lerp(__listEquitiesStartingPosition[0], __listEquitiesStartingPosition[0] + __listEquitiesDistanceToFinalPosition[0], p_value) + Vector3.forward * _popupCard.transform.position.z;

                __businessObjectSelected.UpdateGraphicsRendering(_mainCard.GetBackgroundLocalScale());

                if (__businessObjectSelected.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY && ((Security)__businessObjectSelected).GetSecurityType() == Security.SecurityType.EQUITY)
                {
                    ((Equity)__businessObjectSelected).ChangeShapeInterpolated(__roundedCurrentStep, __roundedNextStep, __stepInterval, __equitiesCurrentScale[0], p_value);
                }
            },

            () =>
            {
                // POPUP_CARD_OPENED is set only after the animation ends, so drag and cancel
                // handlers stay inactive during the opening.
                _analiseStep = AnaliseStepType.POPUP_CARD_OPENED;
                _popupCard.ChangeBusinessObjectTextsState(Card.BusinessObjectTextsShowType.TICKER);

                BusinessObjectSerializedData __serializedData = __businessObjectSelected.GetBusinessObjectData();
                _mainCard.RemoveBusinessObject(__businessObjectSelected); // Remove the equity from the main card, the equity will be used in the pop up card!

                ((Equity)_popupCard.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.VALUE_OBJECT, __serializedData)).ChangeShapeByStep(__currentStep, Equity.EquityShapeType.RECTANGLE);

                // Drag input and the cancel trigger are enabled only once the popup card is fully
                // open.
                EnablePopupCardInputEvents();

                cancelTrigger.gameObject.SetActive(true);
                EnableCancelTriggerInputEvents();

                if (onHintEvent != null)
                {
                    onHintEvent(SandboxAnaliseDataStateHintEventType.FINISH_OPEN_POPUP_CARD);
                }
            });
        }

        /// <summary>
        /// Removing before adding keeps a single subscription however often this is called.
        /// </summary>
        private void EnablePopupCardInputEvents()
        {
            _popupCard.onDrag -= HandleDragOnEquitiesPopupCard;
            _popupCard.onDrag += HandleDragOnEquitiesPopupCard;
        }

        private void DisableEquitiesPopupCardInputEvents()
        {
            _popupCard.onDrag -= HandleDragOnEquitiesPopupCard;
        }

        /// <summary>
        /// Finger drag on the open popup card. Started blocks other input and records the start
        /// point. Updated moves the card and the camera by drag progress. Ended snaps the card back
        /// and restores input.
        /// </summary>
        private void HandleDragOnEquitiesPopupCard(DragGesture p_dragGesture)
        {
            if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
            {
                DisableCancelTriggerInputEvents();
                cancelTrigger.gameObject.SetActive(false);
                EnableMainCardInputEvents(false);

                _startDragPosition = Camera.main.ScreenToWorldPoint(new Vector3(p_dragGesture.Position.x, p_dragGesture.Position.y, 0));
                _startDragPosition = new Vector3(_startDragPosition.x, _startDragPosition.y, -1f);

                // Stops a running snap-back, so the new drag starts from where the card is now.
                _dragPopupCardNoduleService.CancelTween();
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Updated)
            {
                Vector3 __popupCardCenterPositionSwipeVector = new Vector3(0, 0, -1f);

                Vector3 __originalLocalPopupCardPosition = new Vector3(sandboxCardScroller.GetDistanceBetweenCards() * 0.5f, sandboxCardScroller.GetCardsPositionY(), _popupCard.transform.localPosition.z);
                // Subtracting (0, 0, -1) only changes z; the x offset below is measured from the
                // start point's x.
                Vector3 __realOriginalPopupCardPosition = _startDragPosition - __popupCardCenterPositionSwipeVector;

                float __popupCardXPositionCurrentValue = Camera.main.ScreenToWorldPoint(new Vector3(p_dragGesture.Position.x, p_dragGesture.Position.y, 0)).x - __realOriginalPopupCardPosition.x;

                // The offset is clamped between 0 and half the scroller card spacing, so leftward
                // drags count as no progress.
                __popupCardXPositionCurrentValue = Mathf.Clamp(__popupCardXPositionCurrentValue, 0, __originalLocalPopupCardPosition.x);

                float __popupCardFinalXPositionValue = __originalLocalPopupCardPosition.x;
                float __popupCardFinalYPositionValue = __originalLocalPopupCardPosition.y;

                float __popupCardCurrentToFinalXPositionDistance = __originalLocalPopupCardPosition.x - __popupCardXPositionCurrentValue;

                // The result equals offset divided by half spacing. With a spacing of 6 and an
                // offset of 1.5, progress is 0.5 and the card's y is half the scroller row's y.
                _currentDragProgress = 1 - __popupCardCurrentToFinalXPositionDistance / __popupCardFinalXPositionValue;

                float __popupCardCurrentYPositionValue = __popupCardFinalYPositionValue * _currentDragProgress;

                _popupCard.transform.position = new Vector3(__popupCardXPositionCurrentValue, __popupCardCurrentYPositionValue, __originalLocalPopupCardPosition.z);

                if (onSetMainCameraAnimationProgressRequest != null)
                {
                    onSetMainCameraAnimationProgressRequest(CameraAnimations.camera_sandbox_pair_analysis_in, _currentDragProgress);
                }

                // Progress reaches 1 when the finger has moved at least half a card spacing. The
                // handler is then removed from onDrag, so the Ended phase of this gesture no
                // longer reaches it and no snap-back runs.
                if (_currentDragProgress >= 1f)
                {
                    DisableEquitiesPopupCardInputEvents();
                    EnableMainCardInputEvents(false);
                    DisableCancelTriggerInputEvents();

                    PlayStartCardScrollerAnimation();
                }
            }

            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                // Releasing before full progress animates the card back, and restores the cancel
                // trigger and main card input after that.
                CancelAttemptToFixedDragValueCard(
                    () =>
                    {
                        cancelTrigger.gameObject.SetActive(true);
                        EnableMainCardInputEvents(true, true);
                        EnableCancelTriggerInputEvents();
                    });
            }
        }

        /// <summary>
        /// Trackpad version of the popup card drag. Each phase is accepted only in
        /// POPUP_CARD_OPENED. PlayStartCardScrollerAnimation sets TRANSITION_BETWEEN_STEPS, so the
        /// remaining phases of that gesture are ignored.
        /// </summary>
        private void HandleTrackpadDragOnEquitiesPopupCard(DragInfo p_dragInfo)
        {
            if (p_dragInfo.phase == GesturePhaseType.START && _analiseStep == AnaliseStepType.POPUP_CARD_OPENED)
            {
                _startDragPosition = Camera.main.ScreenToWorldPoint(new Vector3(p_dragInfo.currentScreenPosition.x, p_dragInfo.currentScreenPosition.y, 0));
                _startDragPosition = new Vector3(_startDragPosition.x, _startDragPosition.y, -1f);

                DisableCancelTriggerInputEvents();
                cancelTrigger.gameObject.SetActive(false);
                EnableMainCardInputEvents(false);

                _dragPopupCardNoduleService.CancelTween();
            }

            if (p_dragInfo.phase == GesturePhaseType.UPDATE && _analiseStep == AnaliseStepType.POPUP_CARD_OPENED)
            {
                Vector3 __popupCardCenterPositionSwipeVector = new Vector3(0, 0, -1f);

                Vector3 __originalLocalPopupCardPosition = new Vector3(sandboxCardScroller.GetDistanceBetweenCards() * 0.5f, sandboxCardScroller.GetCardsPositionY(), _popupCard.transform.localPosition.z);
                Vector3 __realOriginalPopupCardPosition = _startDragPosition - __popupCardCenterPositionSwipeVector;

                float __popupCardXPositionCurrentValue = Camera.main.ScreenToWorldPoint(new Vector3(p_dragInfo.currentScreenPosition.x, p_dragInfo.currentScreenPosition.y, 0)).x - __realOriginalPopupCardPosition.x;

                __popupCardXPositionCurrentValue = Mathf.Clamp(__popupCardXPositionCurrentValue, 0, __originalLocalPopupCardPosition.x);

                float __popupCardFinalXPositionValue = __originalLocalPopupCardPosition.x;
                float __popupCardFinalYPositionValue = __originalLocalPopupCardPosition.y;

                float __popupCardCurrentToFinalXPositionDistance = __originalLocalPopupCardPosition.x - __popupCardXPositionCurrentValue;

                // Same progress rule as the finger drag: offset divided by half the scroller card
                // spacing.
                _currentDragProgress = 1 - __popupCardCurrentToFinalXPositionDistance / __popupCardFinalXPositionValue;

                float __popupCardCurrentYPositionValue = __popupCardFinalYPositionValue * _currentDragProgress;

                _popupCard.transform.position = new Vector3(__popupCardXPositionCurrentValue, __popupCardCurrentYPositionValue, __originalLocalPopupCardPosition.z);

                if (onSetMainCameraAnimationProgressRequest != null)
                {
                    onSetMainCameraAnimationProgressRequest(CameraAnimations.camera_sandbox_pair_analysis_in, _currentDragProgress);
                }

                if (_currentDragProgress >= 1)
                {
                    DisableEquitiesPopupCardInputEvents();

                    PlayStartCardScrollerAnimation();
                }
            }

            if (p_dragInfo.phase == GesturePhaseType.FINISH && _analiseStep == AnaliseStepType.POPUP_CARD_OPENED)
            {
                CancelAttemptToFixedDragValueCard(
                    () =>
                    {
                        cancelTrigger.gameObject.SetActive(true);
                        EnableMainCardInputEvents(true, true);
                        EnableCancelTriggerInputEvents();
                    });
            }
        }

        /// <summary>
        /// Tweens from the current drag progress down to 0 over 0.5 seconds. The card moves toward
        /// (0, 0, -1) while the camera animation follows the same value. Completion sets the camera
        /// progress to exactly 0 before running the callback.
        /// </summary>
        private void CancelAttemptToFixedDragValueCard(Action p_callbackFinish = null)
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "CancelAttemptToFixedDragValueCard");

            Vector3 __originalPopupCardPosition = new Vector3(0, 0, -1f);

            Vector3 __popupCardStartPosition = _popupCard.transform.position;

            _dragPopupCardNoduleService.StartNewTween(_currentDragProgress, 0, 0.5f, EaseType.LINEAR, (float p_value) =>
            {
                // At p 0 the start term vanishes and the card rests at (0, 0, -1).
                Vector3 __popupNewPosition = __popupCardStartPosition * p_value +
                                             __originalPopupCardPosition * Mathf.Abs(p_value - 1);

                _popupCard.transform.position = __popupNewPosition;

                if (onSetMainCameraAnimationProgressRequest != null)
                {
                    onSetMainCameraAnimationProgressRequest(CameraAnimations.camera_sandbox_pair_analysis_in, p_value);
                }
            },
            () =>
            {
                if (onSetMainCameraAnimationProgressRequest != null)
                {
                    onSetMainCameraAnimationProgressRequest(CameraAnimations.camera_sandbox_pair_analysis_in, 0f);
                }

                if (p_callbackFinish != null)
                {
                    p_callbackFinish();
                }
            });
        }

        /// <summary>
        /// Shows the gathering hint, blocks input and fades the popup background to DEFAULT. When
        /// that fade finishes, the listener in ListenEquitySandboxPopupCardInputEvents starts the
        /// scroller. The card then flies to the scroller start slot over 1 second, and 1 second
        /// after that the graph animation begins.
        /// </summary>
        private void PlayStartCardScrollerAnimation()
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "PlayStartCardScrollerAnimation");

            // Send hint
            HintManager.instance.HideTargetHint("EXPLANATION_GATHERING_TIME_SERIES", HintManager.HintTransitionType.NONE);

            HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.CENTER, false);

            HintManager.instance.ShowNewRectangleHintAtScreenPosition("EXPLANATION_GATHERING_TIME_SERIES", true, 1000,
                new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.5f), hintOptions);

            DisableCancelTriggerInputEvents();
            EnableMainCardInputEvents(false);

            _analiseStep = AnaliseStepType.TRANSITION_BETWEEN_STEPS;

            _popupCard.ChangeBackgroundWithFade(Card.CardBackgroundType.DEFAULT);

            if (onPlayMainCameraAnimationRequest != null)
            {
                onPlayMainCameraAnimationRequest(CameraAnimations.camera_sandbox_pair_analysis_in);
            }

            // Target slot is half a scroller card spacing to the right, at the scroller row
            // height, keeping the card's local z.
            Vector3 __finalPopupCardPosition = new Vector3(sandboxCardScroller.GetDistanceBetweenCards() * 0.5f, sandboxCardScroller.GetCardsPositionY(), _popupCard.transform.localPosition.z);

            Vector3 __popupCardStartPosition = _popupCard.transform.localPosition;

            Timer.WaitSeconds(0.1f, () =>
            {
                AudioManager.instance.PlaySwipeLow();
            });

            // Make the card fly to the center
            _startCardScrollerTweenService.StartNewTween(__popupCardStartPosition, __finalPopupCardPosition, 1f, EaseType.CUBIC_OUT, (Vector3 p_value) =>
            {
                // The trigger is hidden again on every frame of the flight.
                cancelTrigger.gameObject.SetActive(false);

                _popupCard.transform.position = p_value;
                _popupCard.UpdateAllBusinessObjectsRepresentation();
                _popupCard.UpdateConnectorsRepresentation();

                List<Equity> __listEquities = _popupCard.GetBusinessObjectListByType<Equity>(BusinessObject.BusinessObjectType.SECURITY);

                for (int i = 0; i < __listEquities.Count; i++)
                {
                    // Equities are reshaped to rectangles at the card's current step on each frame
                    // while the card moves.
                    __listEquities[i].ChangeShapeByStep(_popupCard.GetCardCurrentStepInPeriod(), Equity.EquityShapeType.RECTANGLE);
                }
            }, () =>
            {
                // The handle is stored so that DeactivateState can cancel this delayed call.
                _gatheringTimeSeriesTimerNodule = Timer.WaitSeconds(1f, () =>
                {
                    // Hides hint
                    HintManager.instance.HideTargetHint("EXPLANATION_GATHERING_TIME_SERIES", HintManager.HintTransitionType.NONE);

                    PlayScrollerToGraphAnimation();
                });
            });
        }

        /// <summary>
        /// Clears the popup card and rebuilds the equity on the main card from the stored data. It
        /// then shrinks and fades the popup toward that equity's slot, while the equity returns
        /// from its popup position to a square shape.
        /// </summary>
        private void ClosePopupCardAnimation()
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "Close Popup Animation");

            _analiseStep = AnaliseStepType.TRANSITION_BETWEEN_STEPS;

            if (onHintEvent != null)
            {
                onHintEvent(SandboxAnaliseDataStateHintEventType.POPUP_CARD_CANCEL);
            }

            _popupCard.ClearCurrentFormObjects();

            Vector3 __finalPopupCardPosition = Vector3.zero;

            // For example, a current step of 7.25 gives floor 7, ceil 8 and an interval of 0.25
            // for the reverse shape blend.
            int __roundedCurrentStep = Mathf.FloorToInt(_mainCard.GetCardCurrentStepInPeriod());
            int __roundedNextStep = Mathf.CeilToInt(_mainCard.GetCardCurrentStepInPeriod());

            float __stepInterval = _mainCard.GetCardCurrentStepInPeriod() - __roundedCurrentStep;

            Equity __businessObjectEquity = (Equity)_mainCard.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.VALUE_OBJECT, _selectedBusinessObjectData);

            Vector3 __businessObjectStartPosition = _popupCard.GetBusinessObjectPositionInsideCard(__businessObjectEquity);
            Vector3 __businessObjectFinalPosition = _mainCard.GetBusinessObjectPositionInsideCard(__businessObjectEquity);

            __businessObjectEquity.ChangeShapeByStep(_mainCard.GetCardCurrentStepInPeriod(), Equity.EquityShapeType.SQUARE);
            Vector2 __equityCurrentScale = __businessObjectEquity.shapeRenderer.transform.localScale;

            // The popup card aims at the equity's main card slot, keeping the main card's local z.
            __finalPopupCardPosition = __businessObjectFinalPosition;
            __finalPopupCardPosition = new Vector3(__finalPopupCardPosition.x, __finalPopupCardPosition.y, _mainCard.transform.localPosition.z);

            _selectAfterGraphTweenService.StartNewTween(0, 1f, 1.2f, EaseType.CUBIC_OUT, (float p_value) =>
            {
                _popupCard.SetAlpha(1 - p_value);
                _popupCard.SetCardSize(_popupCard.GetOriginalCardSize() * (1 - p_value));
                _popupCard.UpdateCardObjectsRepresentation();

                // Local position scales from zero to the target, so the card slides out from the
                // state's origin.
                _popupCard.transform.localPosition = __finalPopupCardPosition * p_value;

                __businessObjectEquity.transform.position = Vector3.Lerp(__businessObjectStartPosition, __businessObjectFinalPosition, p_value);
                __businessObjectEquity.UpdateGraphicsRenderingTransformLocalPosition();

                // Passing 1 - p runs the shape blend backward, from the popup shape to the square.
                __businessObjectEquity.ChangeShapeInterpolated(__roundedCurrentStep, __roundedNextStep, __stepInterval, __equityCurrentScale, 1 - p_value);
            }, () =>
            {
                EnableMainCardInputEvents();

                // Size is restored after the fade, so the next opening starts from the original
                // size.
                _popupCard.SetCardSize(_popupCard.GetOriginalCardSize());
                _popupCard.UpdateCardObjectsRepresentation();

                _selectedBusinessObject = null;
                _selectedBusinessObjectData = null;

                _analiseStep = AnaliseStepType.SELECT_DATA;
                _popupCard.gameObject.SetActive(false);
            });
        }

        #endregion

        #region SANDBOX CARD SCROLLER

        /// <summary>
        /// Subscribes to the scroller once, at initialization.
        /// </summary>
        private void InitializeSandboxCardScroller()
        {
            sandboxCardScroller.AInitialize();
            ListenSandboxCardScrollerEvents();
        }

        private void ListenSandboxCardScrollerEvents()
        {
            sandboxCardScroller.onFinishedStartScrollerAnimation += () =>
            {
                // This is the only place POPUP_CARD_SCROLLER is set. The cancel tap can close the
                // scroller only while this value holds.
                _analiseStep = AnaliseStepType.POPUP_CARD_SCROLLER;
            };
        }

        /// <summary>
        /// Turns the scroller cards edge-on and fades in one graph line per step. Over 3 seconds
        /// each line moves from its slot in the scroller row to its graph slot, while the cards
        /// fade out pinned to their lines. The graph is then generated from the selected equity
        /// alone.
        /// </summary>
        private void PlayScrollerToGraphAnimation()
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "PlayScrollerToGraphAnimation");

            // Send hint
            HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.CENTER, false);

            HintManager.instance.ShowNewRectangleHintAtScreenPosition("EXPLANATION_CONVERTING_TO_CUMULATIVE_RETURNS", true, 1000,
                new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.5f), hintOptions);

            _analiseStep = AnaliseStepType.TRANSITION_BETWEEN_STEPS;

            cancelTrigger.gameObject.SetActive(false);

            List<Card> __listScrollerCards = sandboxCardScroller.GetListCards();
            List<Transform> __listGraphLines = sandboxGraphManager.GetListGraphLines();

            EnableMainCardInputEvents(false);

            for (int j = 0; j < __listGraphLines.Count; ++j)
            {
                __listGraphLines[j].gameObject.SetActive(true);
            }

            // An untracked tween rotates all scroller cards to -90 degrees on y over 0.75 seconds,
            // alongside the main tween.
            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(0, -90f, 0.75f, EaseType.CUBIC_OUT, (float p_value) =>
            {
                for (int i = 0; i < __listScrollerCards.Count; i++)
                {
                    __listScrollerCards[i].transform.localEulerAngles = new Vector3(__listScrollerCards[i].transform.localEulerAngles.x, p_value, __listScrollerCards[i].transform.localEulerAngles.z);
                }
            });

            _scrollerToGraphTweenService.StartNewTween(0, 1, 3f, EaseType.CUBIC_IN_OUT,
            (float p_value) =>
            {
                for (int i = 0; i < __listGraphLines.Count; i++)
                {
                    // Reference step is the first scroller card's step, shifted by the analysis
                    // span when trading is present, so that steps count from the start of the
                    // combined graph.
                    float __newStartPosition = __listScrollerCards[0].GetCardCurrentStepInPeriod();

                    if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
                    {
                        __newStartPosition += (_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endStep - _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startStep);
                    }

                    float __positionValue = (sandboxCardScroller.GetDistanceBetweenCards() * 0.5f) + (sandboxCardScroller.GetDistanceBetweenCards() * (__listGraphLines.Count - 1 - __newStartPosition)) - ((__listGraphLines.Count - 1 - i) * (sandboxCardScroller.GetDistanceBetweenCards()));

                    float __graphPositionValue = sandboxGraphManager.GetGraphStartPositionX() + (sandboxGraphManager.GetDistanceBetweenGraphCards() * i);

                    // Linear blend by p from the scroller position to the graph position. The
                    // line's alpha rises with p.
                    float __newPositionValue = __positionValue + (__graphPositionValue - __positionValue) * p_value;

                    __listGraphLines[i].transform.position = new Vector3(__newPositionValue, sandboxCardScroller.GetCardsPositionY(), Vector3.back.z * 4);

                    __listGraphLines[i].GetComponent<Renderer>().material.SetFloat("_Alpha", p_value);
                }

                for (int i = 0; i < __listScrollerCards.Count; i++)
                {
                    int __newPositionValue = Mathf.FloorToInt(__listScrollerCards[i].GetCardCurrentStepInPeriod());

                    if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
                    {
                        __newPositionValue += (_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endStep - _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startStep);
                    }

                    // Each card follows the x of the line at its floored step plus the trading
                    // shift. That index must be less than the number of graph lines.
                    float __startPositionValue = __listGraphLines[__newPositionValue].transform.localPosition.x;

                    __listScrollerCards[i].transform.position = new Vector3(__startPositionValue, __listScrollerCards[i].transform.position.y, __listScrollerCards[i].transform.position.z);
                    __listScrollerCards[i].SetAlpha(1 - p_value);
                }
            },
            () =>
            {
                List<EquitySerializedData> listBOData = new List<EquitySerializedData>();
                listBOData.Add(_selectedBusinessObjectData);

                // Hide hint
                HintManager.instance.HideTargetHint("EXPLANATION_CONVERTING_TO_CUMULATIVE_RETURNS", HintManager.HintTransitionType.NONE);

                sandboxGraphManager.GenerateGraph(listBOData, _dictTimePeriods);

                // The trigger is shown at once, but taps are accepted only 2.5 seconds later.
                cancelTrigger.gameObject.SetActive(true);

                Timer.WaitSeconds(2.5f, () =>
                {
                    EnableCancelTriggerInputEvents();
                });

            });
        }

        /// <summary>
        /// Moves the first security of each scroller card onto the main card over 1.2 seconds, with
        /// only the first staying opaque. It then parents them back, deactivates them and rebuilds
        /// the selected equity on the main card. The scroller cards are hidden at once and the
        /// camera plays its out animation without waiting.
        /// </summary>
        private void ClosePairCardScrollerAnimation()
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "ClosePairCardScrollerAnimation");

            _analiseStep = AnaliseStepType.TRANSITION_BETWEEN_STEPS;

            if (onHintEvent != null)
            {
                onHintEvent(SandboxAnaliseDataStateHintEventType.SCROLLER_CANCEL);
            }

            List<Card> __listScrollerCards = sandboxCardScroller.GetListCards();

            List<Vector3> __listBOStartPosition = new List<Vector3>();
            List<Vector3> __listBODistanceToFinalPosition = new List<Vector3>();

            for (int i = 0; i < __listScrollerCards.Count; ++i)
            {
                // Each scroller card is expected to hold at least one security, and it is cast to
                // Equity.
                Equity __securityEquity = (Equity)__listScrollerCards[i].GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY)[0];

                __securityEquity.transform.parent = _mainCard.transform;

                __securityEquity.ChangeShapeByStep(_mainCard.GetCardCurrentStepInPeriod(), Equity.EquityShapeType.SQUARE);
                __securityEquity.UpdateGraphicsRenderingCardLocalScale(new Vector3(99, 99, 99));

                __listBOStartPosition.Add(__securityEquity.transform.position);
                // The offset is stored per card, so the tween only scales it by p.
                __listBODistanceToFinalPosition.Add(_mainCard.GetBusinessObjectPositionInsideCard(__securityEquity) - __listBOStartPosition[i]);
            }

            _closeCardScrollerTweenService.StartNewTween(0, 1, 1.2f, EaseType.CUBIC_OUT, (float p_value) =>
            {
                for (int i = 0; i < __listScrollerCards.Count; ++i)
                {
                    BusinessObject __securityEquity = __listScrollerCards[i].GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY)[0];

                    __securityEquity.transform.position = __listBOStartPosition[i] + __listBODistanceToFinalPosition[i] * p_value;
                    // The security keeps its scroller card's z while moving in x and y.
                    __securityEquity.transform.position = new Vector3(__securityEquity.transform.position.x, __securityEquity.transform.position.y, __listScrollerCards[i].transform.position.z);

                    // Every security except the first fades out, so only one stays visible as it
                    // lands.
                    if (i > 0)
                    {
                        __securityEquity.SetAlpha(1 - p_value);
                    }
                }

            }, () =>
            {
                _analiseStep = AnaliseStepType.SELECT_DATA;
                // The step is back to SELECT_DATA and main-card input is turned back on.
                EnableMainCardInputEvents();

                // Removing from the sandboxCardScroller and adding to the mainCard
                for (int i = 0; i < __listScrollerCards.Count; ++i)
                {
                    // The moved securities go back under their scroller cards inactive, and a
                    // fresh equity is added to the main card from the stored data.
                    Transform __securityEquity = __listScrollerCards[i].GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY)[0].transform;

                    __securityEquity.transform.parent = __listScrollerCards[i].transform;
                    __securityEquity.gameObject.SetActive(false);
                }

                _popupCard.ClearCurrentFormObjects();

                _mainCard.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.VALUE_OBJECT, _selectedBusinessObjectData);
            });

            sandboxCardScroller.HideScrollerCards();

            if (onPlayMainCameraAnimationRequest != null)
            {
                onPlayMainCameraAnimationRequest(CameraAnimations.camera_sandbox_pair_analysis_out);
            }
        }

        #endregion

        #region SANDBOX GRAPH MANAGER

        private void InitializeSandboxGraphManager()
        {
            sandboxGraphManager.AInitialize();
            ListenSandboxGraphManagerEvents();
        }

        /// <summary>
        /// Graph events: the finished-show event sets GRAPH, and drags on the graph move the
        /// regression box, which is applied when dropped on the cancel trigger.
        /// </summary>
        private void ListenSandboxGraphManagerEvents()
        {
            sandboxGraphManager.onFinishedShowGraph += () =>
            {
                AlbezaDebug.Log(DebugTagType.SANDBOX, "onFinishedShowGraph");
                _analiseStep = AnaliseStepType.GRAPH;
                
                if (onHintEvent != null)
                {
                    onHintEvent(SandboxAnaliseDataStateHintEventType.FINISH_SHOW_GRAPH);
                }
            };

            sandboxGraphManager.onGraphDrag += (DragGesture p_dragEvent) =>
            {
                if (p_dragEvent.Phase == ContinuousGesturePhase.Started)
                {
                    AudioManager.instance.PlayGraphMovementContinuousSound();

                    cancelTrigger.gameObject.SetActive(true);

                    // Keeps only returns for steps in which the equity exists. For example, an
                    // existence list of false, true, true with returns a, b, c gives b, c. The
                    // return list must be at least as long as the existence list.
                    List<float> __listGraphLineValues = new List<float>();

                    for (int i = 0; i < _selectedBusinessObjectData.listExistInStep.Count; ++i)
                    {
                        if (_selectedBusinessObjectData.listExistInStep[i])
                        {
                            __listGraphLineValues.Add(_selectedBusinessObjectData.listReturn[i]);
                        }
                    }

                    regressionInfoDrag.UpdateInfoAndRegressionBoxOneEquity(__listGraphLineValues, (float)_selectedBusinessObjectData.slope);
                    regressionInfoDrag.Show();
                }
                else if (p_dragEvent.Phase == ContinuousGesturePhase.Updated)
                {
                    Vector3 __finalPosition = Camera.main.ScreenToWorldPoint(p_dragEvent.Position);

                    // The box follows the finger in world space, two units in front of this state
                    // along z.
                    regressionInfoDrag.transform.localPosition = new Vector3(__finalPosition.x, __finalPosition.y, (transform.position.z - 2));
                }
                else if (p_dragEvent.Phase == ContinuousGesturePhase.Ended)
                {
                    AudioManager.instance.StopContinuousSound();

                    regressionInfoDrag.Hide();

                    Vector3 __finalPosition = Camera.main.ScreenToWorldPoint(p_dragEvent.Position);

                    RaycastHit hit;

                    // The ray starts at z -5 and points forward, so it reaches colliders behind
                    // that point under the finger.
                    if (Physics.Raycast(new Vector3(__finalPosition.x, __finalPosition.y, -5), Vector3.forward, out hit))
                    {
                        // Matching is by GameObject name, so any collider named like the cancel
                        // trigger also applies the selection.
                        if (hit.collider.gameObject.name == cancelTrigger.gameObject.name)
                        {
                            SelectAfterGraphAnimation();

                            // Send hint
                            if (onHintEvent != null)
                            {
                                onHintEvent(SandboxAnaliseDataStateHintEventType.DRAG_REGRESSION_BOX);
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Trackpad version of the graph drag. Its position is the mouse position plus the drag's
        /// total screen movement, converted to world space.
        /// </summary>
        private void HandleTrackpadDragOnGraph(DragInfo p_drag)
        {
            if (p_drag.phase == GesturePhaseType.START)
            {
                AudioManager.instance.PlayGraphMovementContinuousSound();

                cancelTrigger.gameObject.SetActive(true);

                List<float> __listGraphLineValues = new List<float>();

                for (int i = 0; i < _selectedBusinessObjectData.listExistInStep.Count; ++i)
                {
                    if (_selectedBusinessObjectData.listExistInStep[i])
                    {
                        __listGraphLineValues.Add(_selectedBusinessObjectData.listReturn[i]);
                    }
                }

                regressionInfoDrag.UpdateInfoAndRegressionBoxOneEquity(__listGraphLineValues, (float)_selectedBusinessObjectData.slope);
                regressionInfoDrag.Show();
            }
            else if (p_drag.phase == GesturePhaseType.UPDATE)
            {
                Vector3 __finalPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition + (Vector3)p_drag.screenTotalMovement);

                regressionInfoDrag.transform.localPosition = new Vector3(__finalPosition.x, __finalPosition.y, (transform.position.z - 2));
            }
            else if (p_drag.phase == GesturePhaseType.FINISH)
            {
                AudioManager.instance.StopContinuousSound();

                regressionInfoDrag.Hide();

                Vector3 __finalPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition + (Vector3)p_drag.screenTotalMovement);

                RaycastHit hit;

                if (Physics.Raycast(new Vector3(__finalPosition.x, __finalPosition.y, -5), Vector3.forward, out hit))
                {
                    if (hit.collider.gameObject.name == cancelTrigger.gameObject.name)
                    {
                        SelectAfterGraphAnimation();

                        // Send hint
                        if (onHintEvent != null)
                        {
                            onHintEvent(SandboxAnaliseDataStateHintEventType.DRAG_REGRESSION_BOX);
                        }
                    }
                }
            }
        }

        // After Graph - Final Selection
        private void SelectAfterGraphAnimation()
        {
            // Flies the graph's equity into its main card slot and swaps it for a rebuilt equity.
            // It then switches the main card to the slope complement and to correlation and slope
            // axes. Only after that axis change completes are input and the switch button restored
            // and the finishing events raised.
            AlbezaDebug.Log(DebugTagType.SANDBOX, "SelectAfterGraphAnimation");

            // Send hint
            HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.CENTER, false);

            HintManager.instance.ShowNewRectangleHintAtScreenPosition("EXPLANATION_APPLYING_GRAPH_DATA", true, 1350,
                new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.5f), hintOptions);

            _analiseStep = AnaliseStepType.TRANSITION_BETWEEN_STEPS;

            sandboxGraphManager.HideDateTimeGraphs();

            AudioManager.instance.PlayAlertMessage();

            // Moving the selected equity to the main card
            Equity __selectedBusinessObjectEquity = sandboxGraphManager.GetListEquities()[0];

            // Symbol and percentage texts are hidden before the flight.
            __selectedBusinessObjectEquity.SetSymbolTextAlpha(0);
            __selectedBusinessObjectEquity.SetPercentageTextAlpha(0);

            // Parented to this state, so its local start is measured in this state's space.
            __selectedBusinessObjectEquity.transform.parent = transform;
            Vector3 __selectedBusinessObjectEquityStartLocalPosition = __selectedBusinessObjectEquity.transform.localPosition;

            // Target is the equity's slot inside the main card, offset by the main card's original
            // position, minus the local start.
            Vector3 __selectedBusinessObjectEquityDistanceToFinalPosition = _mainCard.GetBusinessObjectPositionInsideCard(__selectedBusinessObjectEquity) + _mainCard.GetCardData(true).originalCardPosition - __selectedBusinessObjectEquityStartLocalPosition;


            _selectAfterGraphTweenService.StartNewTween(0, 1f, 1.2f, EaseType.CUBIC_OUT, (float p_value) =>
            {
                // The tween writes world position from the local start, reaching the slot plus the
                // card's original position at p 1.
                __selectedBusinessObjectEquity.transform.position = __selectedBusinessObjectEquityStartLocalPosition + __selectedBusinessObjectEquityDistanceToFinalPosition * p_value;
                
            }, () =>
            {
                _analiseStep = AnaliseStepType.SELECT_DATA;
                _popupCard.ClearCurrentFormObjects();

                // Colliders are turned off before the object goes back to the equity pool; the
                // main card gets a new equity from the stored data.
                __selectedBusinessObjectEquity.SetChildrenColliderEnabled(false);

                PoolManager.Instance.Despawn(PoolManager.PoolType.EQUITY, __selectedBusinessObjectEquity.gameObject);

                _mainCard.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.VALUE_OBJECT, _selectedBusinessObjectData);

                // SLOPE set here is what FinishedBackgroundChangeAnimation and DeactivateState
                // check to choose the leave hint.
                _mainCard.ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.SLOPE, true);

                _mainCard.ChangeAxisValueTypes(Card.AxisValueType.CORRELATION, Card.AxisValueType.SLOPE, () =>
                {
                    cancelTrigger.gameObject.SetActive(false);

                    EnableMainCardInputEvents();

                    if (onRequestEnableSwitchFormButton != null)
                    {
                        onRequestEnableSwitchFormButton(true);
                    }

                    // Send hint
                    HintManager.instance.HideTargetHint("EXPLANATION_APPLYING_GRAPH_DATA", HintManager.HintTransitionType.NONE);

                    if (onHintEvent != null)
                    {
                        onHintEvent(SandboxAnaliseDataStateHintEventType.FINISH_ASSET_SELECTION);
                    }

                    if (onFinishAnalysingAsset != null)
                    {
                        onFinishAnalysingAsset();
                    }
                });
            });

            // The out camera animation starts together with the flight, not after it.
            if (onPlayMainCameraAnimationRequest != null)
            {
                onPlayMainCameraAnimationRequest(CameraAnimations.camera_sandbox_pair_analysis_out);
            }
        }

        /// <summary>
        /// Cancels from the graph stage: the graph's equity flies back to its main card slot in
        /// world space and is despawned, then the selection is rebuilt on the main card. Unlike the
        /// apply path, it changes neither complement nor axes.
        /// </summary>
        private void CloseAfterGraphAnimation()
        {
            AlbezaDebug.Log(DebugTagType.SANDBOX, "CloseAfterGraphAnimation");

            _analiseStep = AnaliseStepType.TRANSITION_BETWEEN_STEPS;

            if (onHintEvent != null)
            {
                onHintEvent(SandboxAnaliseDataStateHintEventType.GRAPH_CANCEL);
            }

            sandboxGraphManager.HideDateTimeGraphs();

            Equity __selectedBusinessObjectEquity = sandboxGraphManager.GetListEquities()[0];

            __selectedBusinessObjectEquity.SetSymbolTextAlpha(0);
            __selectedBusinessObjectEquity.SetPercentageTextAlpha(0);

            __selectedBusinessObjectEquity.transform.parent = transform;
            // Despite its name, this holds the equity's world position, and the tween below also
            // writes world position.
            Vector3 __securityEquityStartLocalPosition = __selectedBusinessObjectEquity.transform.position;
            Vector3 __securityEquityDistanceToFinalPosition = _mainCard.GetBusinessObjectPositionInsideCard(__selectedBusinessObjectEquity) - __securityEquityStartLocalPosition;

            _selectAfterGraphTweenService.StartNewTween(0, 1f, 1.2f, EaseType.CUBIC_OUT, (float p_value) =>
            {
                __selectedBusinessObjectEquity.transform.position = __securityEquityStartLocalPosition + __securityEquityDistanceToFinalPosition * p_value;
            },
            () =>
            {
                EnableMainCardInputEvents();

                _analiseStep = AnaliseStepType.SELECT_DATA;
                _popupCard.ClearCurrentFormObjects();

                __selectedBusinessObjectEquity.SetChildrenColliderEnabled(false);

                PoolManager.Instance.Despawn(PoolManager.PoolType.EQUITY, __selectedBusinessObjectEquity.gameObject);

                _mainCard.AddBusinessObject(BusinessObject.BusinessObjectType.SECURITY, DataContainerType.VALUE_OBJECT, _selectedBusinessObjectData);
            });

            if (onPlayMainCameraAnimationRequest != null)
            {
                onPlayMainCameraAnimationRequest(CameraAnimations.camera_sandbox_pair_analysis_out);
            }
        }

        #endregion

        #region PAIR INFO

        /// <summary>
        /// Initializes the regression box used by graph drags.
        /// </summary>
        private void InitializePairInfoDrag()
        {
            regressionInfoDrag.AInitialize();
        }

        #endregion

        #region CANCEL TRIGGER

        /// <summary>
        /// After AInitialize, EnableCancelTriggerInputEvents subscribes the tap handler and
        /// activates the object again, so the call ends with the trigger active.
        /// </summary>
        private void InitializeCancelTrigger()
        {
            cancelTrigger.AInitialize();
            cancelTrigger.gameObject.SetActive(false);
            EnableCancelTriggerInputEvents();
        }

        /// <summary>
        /// Removing before adding keeps one subscription. The trigger is also made visible, so
        /// callers need not activate it separately.
        /// </summary>
        private void EnableCancelTriggerInputEvents()
        {
            cancelTrigger.onTap -= HandleTapOnCancelTrigger;
            cancelTrigger.onTap += HandleTapOnCancelTrigger;
            cancelTrigger.gameObject.SetActive(true);
        }

        /// <summary>
        /// Unsubscribes and hides the trigger together.
        /// </summary>
        private void DisableCancelTriggerInputEvents()
        {
            cancelTrigger.onTap -= HandleTapOnCancelTrigger;
            cancelTrigger.gameObject.SetActive(false);
        }

        /// <summary>
        /// Always removes the popup drag handler first, even during a transition. In any other
        /// stage it hides the trigger, re-enables the form switch button and runs the close
        /// animation for the current stage. SELECT_DATA matches no case, so there only the trigger
        /// is hidden.
        /// </summary>
        private void HandleTapOnCancelTrigger(TapGesture p_tapGesture)
        {
            DisableEquitiesPopupCardInputEvents();

            if (_analiseStep != AnaliseStepType.TRANSITION_BETWEEN_STEPS)
            {
                cancelTrigger.gameObject.SetActive(false);

                if (onRequestEnableSwitchFormButton != null)
                {
                    onRequestEnableSwitchFormButton(true);
                }

                switch (_analiseStep)
                {
                    case AnaliseStepType.POPUP_CARD_OPENED:
                        AudioManager.instance.PlayPop();
                        ClosePopupCardAnimation();
                        break;
                    case AnaliseStepType.POPUP_CARD_SCROLLER:
                        AudioManager.instance.PlayPop();
                        ClosePairCardScrollerAnimation();
                        break;
                    case AnaliseStepType.GRAPH:
                        AudioManager.instance.PlayPop();
                        CloseAfterGraphAnimation();
                        break;
                }
            }
        }
        #endregion

    }
}
