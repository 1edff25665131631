/*
 * Shows a time period as six pooled cards stacked along local z, 7 units apart, all holding the
 * same business data at different environment dates, with deeper cards older. ActivateView builds
 * and dates the cards, binds the canvas slider, labels and frequency switcher, then animates in
 * according to the previous view; DeactivateView captures the front card's data, despawns
 * everything and returns arguments for the next view. Between them, DragCards turns a fractional
 * slider step into each card's position, date and alpha, taps and quick left swipes on the front
 * card pick dates or raise strategy events, and a daily/weekly switch rebuilds the card list.
 */
using System;
using System.Collections.Generic;
using Beltato;
using Beltato.Optimization.Render;
using Beltato.Static;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// ExecuteInEditMode makes Unity send this component's MonoBehaviour messages in edit mode as
    /// well. The card row itself is built by ActivateView and is then moved by canvas events and
    /// tweens.
    /// </summary>
    [ExecuteInEditMode]
    public class TimePerspectiveView : View
    {
        /// <summary>
        /// The three period boundaries the player can pick. ANALYSIS_END is also the trading start,
        /// because SetSelectibleDate passes it as the start of the trading period, so there is no
        /// separate trading start value.
        /// </summary>
        public enum DateType
        {
            ANALYSIS_START, ANALYSIS_END, TRADING_END
        }
        
        /// <summary>
        /// Raised through onHintEvent at fixed points: activation, card taps, swipe progress and
        /// attempts to enter the front view. Listeners react to them; this class only raises them.
        /// </summary>
        public enum TimeViewHintEventType
        {
            ACTIVATE_VIEW, SELECT_CARD, DESELECT_CARD, ATTEMPT_TO_ENTER_FRONT_VIEW, NOT_AVALIABLE_CARD,
            SWIPE_SWIPE_LEFT_CARD, SWIPE_SWIPE_LEFT_CARD_FINISHED, SWIPE_TO_SELECTED_PERIOD
        }

        /// <summary>
        /// Passed along with slider events. After a snap, HandleOnFinishDragCards recalculates
        /// business data only for SET_START_DATE and SET_TRADING_PERIOD.
        /// </summary>
        public enum SliderModeType
        {
            SET_START_DATE, SET_TRADING_PERIOD, SELECT_DATE, SELECT_EARLIEST_DATE
        }
        
        /* CONSTANTS */
        private const int NumberOfCards = 6;
        /// <summary>
        /// Z spacing between neighbouring cards, and also the distance one slider step moves the
        /// row. Half of it is the window around z 0 in which a card counts as the front card for
        /// taps, swipes and GetFirstCard.
        /// </summary>
        private const float DistanceBetweenCards = 7f;
        private const float MaximumTimeToCalculateSpeedDrag = 0.12f;
        private const float MinimumDistanceToConsiderFastDrag = 200f;
        /// <summary>
        /// Length of the line and card movement into and out of the graph view. The graph exit
        /// timer adds 0.1 s to it, and TweenCardsPosition reports 2.31 s, so the waits end just
        /// after the movement.
        /// </summary>
        private const float DurationAnimationLineMovement = 2.3f;

        /* PUBLIC ACTIONS */
        public event Action onFinishActivation;
        /// <summary>
        /// Not included in GetEventListeners. ClearHintEvent drops every subscriber at once by
        /// assigning null.
        /// </summary>
        public event Action<TimeViewHintEventType> onHintEvent;
        public event Action<Card> onStrategySwipeMainCardRight;
        /// <summary>
        /// A plain delegate field rather than an event, so outside code can assign it and test it.
        /// The select button and both swipe paths act only when it is non-null.
        /// </summary>
        public Action onStrategyEnterSelectedPeriod;
        public event Action<DragGesture> onStrategyDragCards;
        public event Action<DragInfo> onStrategyTrackpadDragCards;
        public event Action<TapGesture> onStrategyTapCards;
        
        /// <summary>
        /// Raised by HandleOnDragMoveCardsByStep with the card that shows the rounded slider step's
        /// date, after that card has become the main card.
        /// </summary>
        public Action<Card> onSelectCardToChangeTimePeriod;
        
        
        /// <summary>
        /// Relays the canvas drag-finish notification. It only fires while ListenTimeSliderEvents
        /// has subscribed HandleSliderDragMoveCardsFinish.
        /// </summary>
        public event Action<float, SliderModeType> onSliderHandlerDragMoveCardsFinish;
        
        /// <summary>
        /// Relays the canvas frequency switcher's choice. The actual card swap happens only when
        /// someone calls ChangeCurrentAnalysisFrequencyTypeTo.
        /// </summary>
        public event Action<AnalysisFrequencyType> onChangeAnalysisFrequencyType;
        
        /* PRIVATE FIELDS */
        private List<DateType> _listSelectibleDates;
        /// <summary>
        /// Which date labels the canvas shows. It is filled from ShowDatesRules and handed to
        /// canvas.AInitialize.
        /// </summary>
        private List<DateType> _listDatesToShow;
        /// <summary>
        /// Holds the current boundary date for each DateType and is rebuilt from the periods by
        /// UpdateLastSelectedDatesDict. EnableAndDisableCardsFrame shows the selection frame on
        /// every card whose date equals one of these values.
        /// </summary>
        private Dictionary<DateType, DateTime> _lastSelectedDatesDict;
        
        /* PRIVATE FIELDS */
        private List<TimeCardData> _listTimeViewCards;
        /// <summary>
        /// Holds the same entries as _listTimeViewCards, sorted by local z when it is built, so
        /// index 0 is nearest the camera and the last entry is deepest. DragCards reassigns
        /// positions in list order with increasing z, so the order stays valid without sorting
        /// again.
        /// </summary>
        private List<TimeCardData> _listTimeViewCardsInOrder;
        private float _tweenBackDragOldValue;
        
        /// <summary>
        /// Tweens started by TweenCardsPosition when returning from the graph. DeactivateView
        /// cancels them and sets the list to null.
        /// </summary>
        private List<ITweenService> _listCardsPositionTweenService;
        private List<ITweenService> _listNodPositionTweenService;
        /// <summary>
        /// Tweens of the move into the graph view. ClearTweensAndTimers cancels and empties them.
        /// </summary>
        private List<ITweenService> _listChangeViewTweenService;
        
        private TimerNode _changeViewTimer;
        /// <summary>
        /// Timer that ends the entry from the graph view by attaching card input.
        /// ClearTweensAndTimers cancels it.
        /// </summary>
        private TimerNode _waitForFadeTimer;
        
        /// <summary>
        /// Cursor used by SetCardDates while it walks dates backwards from card 0.
        /// </summary>
        private DateTime _lastCardDateTime;
        
        /// <summary>
        /// The card under the current drag. It is kept between gesture updates, so later updates
        /// with no selection still know it, and it is cleared when the gesture ends. ChangeToView
        /// uses it as the selected card.
        /// </summary>
        private Card _cardDragged;
        
        /// <summary>
        /// One object per step of the period in the graph transition. ChangeToGraphView creates
        /// them, DeactivateView hands them to the graph view, and the graph view passes them back
        /// in ActivateView's arguments on return.
        /// </summary>
        private List<GameObject> _listGraphLineCards;
        
        private List<DragData> _listDragRecordedData;
        /// <summary>
        /// Each line's local position before it moved into the graph. TweenCardsPosition moves the
        /// lines back to these positions.
        /// </summary>
        private List<Vector3> _listStartPositionLineGraph;
        /// <summary>
        /// Records which card slot rode on which line when entering the graph, so
        /// TweenCardsPosition can move those cards back off their lines.
        /// </summary>
        private List<CardBackPerspectiveData> _listCardMovementPerspective;

        private Card _firstCard;
                

        private float _sumCardDragY = 0;
        /// <summary>
        /// Scaling range computed over all steps of the period and applied to every card, so each
        /// card shares one business object scaling range whatever date it shows.
        /// </summary>
        private Vector2 _cardsMaxScaling;
        private Vector2 _cardsMinScaling;
        
        /// <summary>
        /// Source of screen drags. ClearTimeViewCardsAndDragListenerEvents detaches HandlerDrag
        /// from it.
        /// </summary>
        [SerializeField]
        public FingerGestureListener dragGestureListener;
        
        /// <summary>
        /// CreateFrameSelected instantiates this once per card as the card's selection frame.
        /// </summary>
        public GameObject prefabFrameSelected;
        /// <summary>
        /// ChangeToGraphView instantiates this once per step of the period.
        /// </summary>
        public GameObject prefabGraphCardLine;

        /// <summary>
        /// Only the local z of these two markers is used: the graph lines are spread evenly between
        /// them.
        /// </summary>
        public Transform transformPositionStartScreenGraph;
        public Transform transformPositionEndScreenGraph;

        public AnimationClip clipCameraFrontToPerspective;
        public AnimationClip clipCameraToFront;
        public AnimationClip clipCameraToGraph;

        /// <summary>
        /// Recreated on every activation. It drives the snap after a slider drag and
        /// DragCardsAutomaticallyToDate, and ChangeToView cancels it before leaving.
        /// </summary>
        private ITweenService _finishDragCardsTweenService;
        /// <summary>
        /// Drives both the short alignment drag and the two-second regroup of the daily/weekly
        /// switch.
        /// </summary>
        private ITweenService _changeAnalysisFrequencyTweenService;
        
        /* PUBLIC METHODS */

        public override void ActivateView(ViewType p_previousView, params object[] p_args)
        {
            base.ActivateView(p_previousView, p_args);
            // Stops change-view tweens and timers that may still be running from the previous exit
            // before new ones are created for this activation.
            ClearTweensAndTimers();
            
            // Each activation gets its own snap and frequency tween services, so the next steps
            // never reuse services from an earlier activation.
            _finishDragCardsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _changeAnalysisFrequencyTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            
            // Where the card-selection and show-dates rules sit in p_args depends on the container
            // type and, for page data, on the argument count. Page data with 5 arguments reads
            // indexes 3 and 4, other page data reads 4 and 5, and any other type reads 2 and 3. A
            // wrong type at those indexes throws InvalidCastException.
            if (_dataContainerType == DataContainerType.PAGE_DATA)
            {
                if (p_args.Length == 5)
                {
                    InitializeSelectibleDatesList((TimePerspectiveViewRules.CardSelectionRules) p_args[3]);
                    InitializeDatesToShowList((TimePerspectiveViewRules.ShowDatesRules) p_args[4]);
                }
                else
                {
                    InitializeSelectibleDatesList((TimePerspectiveViewRules.CardSelectionRules) p_args[4]);
                    InitializeDatesToShowList((TimePerspectiveViewRules.ShowDatesRules) p_args[5]);
                }
            }
            else
            {
                InitializeSelectibleDatesList((TimePerspectiveViewRules.CardSelectionRules) p_args[2]);
                InitializeDatesToShowList((TimePerspectiveViewRules.ShowDatesRules) p_args[3]);
            }
            
            // These calls run in a fixed order. The boundary dates must exist before frames are
            // toggled, InstantiateCards fixes the main date and creates the frames, SetCardDates
            // needs the cards, and SetCardsPosition builds the sorted list that DragCards and
            // GetFirstCard read.
            UpdateLastSelectedDatesDict();
            InstantiateCards();
            SetCardDates();
            SetCardsPosition();
            SetCardsAlpha(p_previousView);
            EnableAndDisableCardsFrame();

            // The canvas is bound after the cards exist. The following DragCards then lays the row
            // out at the step of the main card's date, rewriting every card's position and date.
            InitializeCanvas();
            DragCards(_listTimeViewCardsInOrder[0].card.GetTimePeriodData().GetStepForEnvironmentDate(_mainCardData.date));

            // DragCards may have set frame alpha to the card alpha. Zeroing every frame here
            // leaves them for FadeCards or FadeInCardFrames to reveal.
            for (int i = 0; i < _listTimeViewCardsInOrder.Count; i++)
            {
                _listTimeViewCardsInOrder[i].rendererFrameSelected.material.SetFloat("_Alpha", 0);
            }
            
            // Forces a full garbage collection before the entry animation starts.
            System.GC.Collect();

            // Everything inside runs three frames later. Card input and onFinishActivation are
            // attached only at the end of the entry animation, so the row cannot be dragged or
            // swiped while it is animating in.
            Timer.WaitFrames(3, () =>
            {
                FadeCards(p_previousView);

                AudioManager.instance.PlaySwipe();
                
                // Only FRONT_VIEW and GRAPH_VIEW attach input. Entering from NONE or any other
                // view fades the cards but calls neither ListenEvents nor onFinishActivation in
                // this method.
                if (p_previousView == ViewType.FRONT_VIEW)
                {
                    Action __callbackAnimationFinish = () =>
                    {
                        ListenEvents();

                        onFinishActivation?.Invoke();

                        onHintEvent?.Invoke(TimeViewHintEventType.ACTIVATE_VIEW);
                    };
                    
                    CameraManager.instance.PlayAnimation(
                        CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_in),
                        () => __callbackAnimationFinish());
                }
                else if (p_previousView == ViewType.GRAPH_VIEW)
                {
                    // p_args[3] must be the graph line list that DeactivateView handed out on the
                    // way to the graph. Input resumes after the returned 2.31 s, just past the 2.3
                    // s movement.
                    float __waitTime = TweenCardsPosition((List<GameObject>) p_args[3]);
                    _waitForFadeTimer = Timer.WaitSeconds(__waitTime, () =>
                    {
                        ListenEvents();

                        onFinishActivation?.Invoke();
                    });
                }
            });
        }

        /// <summary>
        /// Runs after page data for p_card has been recalculated. It copies p_card's time period,
        /// business objects and connectors onto every other card, while each card keeps its own
        /// date. The card sharing p_card's date is only redrawn, and the main card data is then
        /// taken from the front card.
        /// </summary>
        private void HandleRecalculatePageDataForCard(Card p_card)
        {
            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                Card __selectedCard = _listTimeViewCards[i].card;
                
                if (__selectedCard.GetCardDate() == p_card.GetCardDate())
                {
                    __selectedCard.UpdateCardObjectsRepresentation();
                    continue;
                }

                __selectedCard.ClearCurrentFormObjects();
                __selectedCard.SetTimePeriod(p_card.GetTimePeriodData());
                // The card's own date is read back and set again after SetTimePeriod has swapped
                // its period, so the date is applied under the new period.
                __selectedCard.SetCardDate(_listTimeViewCards[i].card.GetCardDate());

                List<BusinessObject> __listBusinessObject = p_card.GetListOfAllBusinessObjects<BusinessObject>();
                for (int j = 0; j < __listBusinessObject.Count; j++)
                {
                    // Each object's data goes through Clone() before it is added, and the copies
                    // are added as PAGE_DATA.
                    __selectedCard.AddBusinessObject(__listBusinessObject[j].GetBusinessObjectType(), DataContainerType.PAGE_DATA, __listBusinessObject[j].GetBusinessObjectData().Clone());    
                }
                
                List<Connector> __listConnectors = p_card.GetListOfAllConnectors<Connector>();
                for (int j = 0; j < __listConnectors.Count; j++)
                {
                    __selectedCard.AddConnector(__listConnectors[j].GetConnectorType(), DataContainerType.PAGE_DATA, __listConnectors[j].GetConnectorSerializedData().Clone());
                }
                
                __selectedCard.UpdateCardObjectsRepresentation();
            }

            // The front card may differ from p_card, so the main data is always read from
            // GetFirstCard after the copy.
            _mainCardData = GetFirstCard().GetCardData(true);
        }
        
        
        public override object[] DeactivateView(ViewType p_nextView)
        {
            // The front card's data is captured first, while the cards still exist. It becomes the
            // first element of the returned array.
            _mainCardData = GetFirstCard().GetCardData(true);

            if (_listCardsPositionTweenService != null)
            {
                for (int i = 0; i < _listCardsPositionTweenService.Count; i++)
                {
                    _listCardsPositionTweenService[i].CancelTween();
                }

                _listCardsPositionTweenService = null;
            }

            if (_listNodPositionTweenService != null)
            {
                for (int i = 0; i < _listNodPositionTweenService.Count; i++)
                {
                    _listNodPositionTweenService[i].CancelTween();
                }

                _listNodPositionTweenService = null;
            }

            // Frames are children of the card transforms. They are destroyed before the cards go
            // back to the pool, so reused cards come back without them.
            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                if (_listTimeViewCards[i].rendererFrameSelected != null)
                {
                    Destroy(_listTimeViewCards[i].rendererFrameSelected.gameObject);
                }
            }
            
            // Clean Events
            
            ClearTweensAndTimers();
            
            // Detaches tap and drag handlers while _listTimeViewCards still holds these cards, so
            // reused pooled cards do not keep calling into this view.
            ClearTimeViewCardsAndDragListenerEvents();

            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                _listTimeViewCards[i].card.Clean();
                PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, _listTimeViewCards[i].card.gameObject);
            }

            base.DeactivateView(p_nextView);

            // For GRAPH_VIEW the graph lines stay alive and are appended as a fourth element.
            // Non-page containers put null in the third slot so the list keeps its index 3.
            if (p_nextView == ViewType.GRAPH_VIEW)
            {
                object[] __arrayData = null;
                
                if (_dataContainerType == DataContainerType.PAGE_DATA)
                {
                    __arrayData = new object[]
                    {
                        _mainCardData, _dictTimePeriods, _backendBusinessObjectData, this._listGraphLineCards
                    };
                }
                else
                {
                    __arrayData = new object[]
                    {
                        _mainCardData, _dictTimePeriods, null, this._listGraphLineCards
                    };
                }
                
                return __arrayData;
            }
            else
            {
                // Any other next view gets no lines: they are destroyed, the snap tween is
                // cancelled, the canvas is hidden, and the array is cut to two or three elements
                // depending on the container type.
                if (_listGraphLineCards != null)
                {
                    for (int i = 0; i < _listGraphLineCards.Count; i++)
                    {
                        Destroy(_listGraphLineCards[i]);
                    }
                }

                _finishDragCardsTweenService.CancelTween();
                
                canvas.Hide(true);
                
                object[] __arrayData = null;
                
                if (_dataContainerType == DataContainerType.PAGE_DATA)
                {
                    __arrayData = new object[]
                    {
                        _mainCardData, _dictTimePeriods, _backendBusinessObjectData
                    };
                }
                else
                {
                    __arrayData = new object[]
                    {
                        _mainCardData, _dictTimePeriods
                    };
                }
                
                return __arrayData;
            }
        }

        /// <summary>
        /// The canvas inputs are toggled before the base view. The method returns the base result.
        /// </summary>
        public override bool EnableInputs(bool p_value)
        {
            (this.canvas as TimePerspectiveCanvas).EnableInputs(p_value);
            return base.EnableInputs(p_value);
        }

        /// <summary>
        /// The canvas decides whether the selected period is out of bounds. Both swipe paths refuse
        /// to enter the selected period while this is true.
        /// </summary>
        public bool IsPeriodOutOfBounds()
        {
            return (this.canvas as TimePerspectiveCanvas).IsPeriodOutOfBounds();    
        }

        /// <summary>
        /// Recalculates page data at the page index given by p_card.GetPageIndex(10). On success it
        /// spreads p_card's objects to the other cards and then calls p_callbackSuccess; on failure
        /// p_callbackFailed is called directly.
        /// </summary>
        public void RecalculatePageDataForCard(Card p_card, Action p_callbackSuccess, Action p_callbackFailed)
        {
            RecalculateDataForPage(p_card, _dictTimePeriods, p_card.GetPageIndex(10), () =>
            {
                HandleRecalculatePageDataForCard(p_card);
                
                p_callbackSuccess?.Invoke();
            }, p_callbackFailed, false);
        }

        /// <summary>
        /// Same as the other overload, but the page to recalculate is chosen by p_date instead of a
        /// page index.
        /// </summary>
        public void RecalculatePageDataForCard(Card p_card, DateTime p_date, Action p_callbackSuccess, Action p_callbackFailed)
        {
            RecalculateDataForPage(p_card, _dictTimePeriods, p_date, () =>
            {
                HandleRecalculatePageDataForCard(p_card);
                
                p_callbackSuccess?.Invoke();
            }, p_callbackFailed, false);
        }

        public void SetCurrentAnalysisFrequencySwitcherType(AnalysisFrequencyType p_analysisFrequencyType)
        {
            (canvas as TimePerspectiveCanvas).SetCurrentAnalysisFrequencySwitcherType(p_analysisFrequencyType);    
        }
        
        /// <summary>
        /// Rebuilds the analysis and trading periods with one boundary replaced. All three
        /// boundaries start from the current periods; with no analysis period, the analysis end is
        /// taken from the trading start and the analysis start stays DateTime.MinValue. Page-data
        /// containers never apply p_dateTime, so their periods are rebuilt from their own dates.
        /// </summary>
        public void SetSelectibleDate(DateType p_dateType, DateTime p_dateTime)
        {
            DateTime __startAnalysisDate = DateTime.MinValue;
            DateTime __endAnalysisDate = DateTime.MinValue;
            DateTime __endTradingDate = DateTime.MinValue;

            if (_dictTimePeriods.ContainsKey(TimePeriodType.ANALYSIS))
            {
                __startAnalysisDate = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate;
                __endAnalysisDate = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;
            }
            else if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
            {
                __endAnalysisDate = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.startDate;
            }

            if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
            {
                __endTradingDate = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate;
            }
            
            
            // Only non-page containers take the new date. A DateType not listed leaves every
            // boundary unchanged.
            if (_dataContainerType != DataContainerType.PAGE_DATA)
            {
                switch (p_dateType)
                {
                    case TimePerspectiveView.DateType.ANALYSIS_START:
                        __startAnalysisDate = p_dateTime;
                        break;
                    case TimePerspectiveView.DateType.ANALYSIS_END:
                        __endAnalysisDate = p_dateTime;
                        break;
                    case TimePerspectiveView.DateType.TRADING_END:
                        __endTradingDate = p_dateTime;
                        break;
                    default:
                    {
                        break;
                    }
                }
            }

            if (_dictTimePeriods.ContainsKey(TimePeriodType.ANALYSIS))
            {
                // SetCurrentPeriod uses card 0's frequency. The five page fields are captured
                // before the call and written back after it, so the current page survives the
                // rebuild.
                int __datePerPage = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.datesPerPage;
                DateTime __startPageDateTime = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.startPageDate;
                int __startPageStep = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.startPageStep;
                DateTime __endPageDateTime = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.endPageDate;
                int __endPageStep = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.endPageStep;
                
                _dictTimePeriods[TimePeriodType.ANALYSIS].SetCurrentPeriod(__startAnalysisDate, __endAnalysisDate, TimePeriodType.ANALYSIS, _listTimeViewCards[0].card.GetAnalysisFrequency());
                _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.datesPerPage = __datePerPage;
                _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.startPageDate = __startPageDateTime;
                _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.startPageStep = __startPageStep;
                _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.endPageDate = __endPageDateTime;
                _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.currentPage.endPageStep = __endPageStep;
            }
            
            
            if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
            {
                int __datePerPage = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.datesPerPage;
                DateTime __startPageDateTime = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.startPageDate;
                int __startPageStep = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.startPageStep;
                DateTime __endPageDateTime = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.endPageDate;
                int __endPageStep = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.endPageStep;

                // The trading period always starts at the analysis end, so choosing ANALYSIS_END
                // also moves the start of trading.
                _dictTimePeriods[TimePeriodType.TRADING].SetCurrentPeriod(__endAnalysisDate, __endTradingDate, TimePeriodType.TRADING, _listTimeViewCards[0].card.GetAnalysisFrequency());
                _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.datesPerPage = __datePerPage;
                _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.startPageDate = __startPageDateTime;
                _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.startPageStep = __startPageStep;
                _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.endPageDate = __endPageDateTime;
                _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.currentPage.endPageStep = __endPageStep;
            }
            
            // The canvas labels are refreshed from the rebuilt periods.
            SetCanvasDates();
        }

        public void SetCanvasDate(DateType p_dateType, DateTime p_date)
        {
            (canvas as TimePerspectiveCanvas).SetDate(p_dateType, p_date);
        }

        public void SelectCurrentSelectedDateType(DateType p_dateType)
        {
            (canvas as TimePerspectiveCanvas).SelectDateType(p_dateType);
        }

        /// <summary>
        /// Only sets the canvas flag and logs it. How the flag is used is up to the canvas.
        /// </summary>
        public void HideTimeSlider(bool flag)
        {
            Debug.Log("TPV: HideTimeSlider() " + flag);
            (canvas as TimePerspectiveCanvas).HideSliderFlag = flag;
        }
        
        /// <summary>
        /// Shows the switcher and then decides which buttons work. It requires a TRADING entry in
        /// _dictTimePeriods, because the period is read through the indexer.
        /// </summary>
        public void TryEnableAnalysisFrequencySwitcher(AnalysisFrequencyType p_analysisFrequencyType)
        {
            (canvas as TimePerspectiveCanvas).EnableAnalysisFrequencySwitcher(p_analysisFrequencyType);

            TimePeriodVO.CurrentTimePeriod __currentTimePeriodVO = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod;
            DateTime __closestTradeWeeklyDateAscending = _dictTimePeriods[TimePeriodType.TRADING].GetClosestTradeDateAscending(__currentTimePeriodVO.startDate, AnalysisFrequencyType.WEEKLY);
            DateTime __closestTradeWeeklyDateDescending = _dictTimePeriods[TimePeriodType.TRADING].GetClosestTradeDateDescending(__currentTimePeriodVO.endDate, AnalysisFrequencyType.WEEKLY);

            // Both buttons are disabled when the nearest weekly date after the trading start
            // equals the nearest one before its end, or when either lookup finds none
            // (DateTime.MinValue). Otherwise only the button for the other frequency is enabled,
            // so the current frequency cannot be picked again.
            if (__closestTradeWeeklyDateAscending == __closestTradeWeeklyDateDescending ||
                __closestTradeWeeklyDateAscending == DateTime.MinValue || 
                __closestTradeWeeklyDateDescending == DateTime.MinValue)
            {
                SetAnalysisFrequencyButtonInteractable(false, AnalysisFrequencyType.WEEKLY);
                SetAnalysisFrequencyButtonInteractable(false, AnalysisFrequencyType.DAILY);
                return;
            }
            
            switch (p_analysisFrequencyType)
            {
                case AnalysisFrequencyType.DAILY:
                    SetAnalysisFrequencyButtonInteractable(true, AnalysisFrequencyType.WEEKLY);
                    SetAnalysisFrequencyButtonInteractable(false, AnalysisFrequencyType.DAILY);
                    break;
                case AnalysisFrequencyType.WEEKLY:
                    SetAnalysisFrequencyButtonInteractable(false, AnalysisFrequencyType.WEEKLY);
                    SetAnalysisFrequencyButtonInteractable(true, AnalysisFrequencyType.DAILY);
                    break;
                case AnalysisFrequencyType.MONTHLY:
                case AnalysisFrequencyType.QUARTERLY:
                case AnalysisFrequencyType.YEARLY:
                    // MONTHLY, QUARTERLY and YEARLY throw ArgumentException. Any other value
                    // leaves the buttons as the canvas set them.
                    throw new ArgumentException("Button " + p_analysisFrequencyType + " not implemented");
                default:
                    break;
            }
        }

        public void HideAnalysisFrequencySwitcher()
        {
            (canvas as TimePerspectiveCanvas).DisableAnalysisFrequencySwitcher();
        }

        public void SetAnalysisFrequencySwitcherButtonsInteractable(bool p_value)
        {
            (canvas as TimePerspectiveCanvas).SetAnalysisFrequencyButtonsInteractable(p_value);
        }

        public void SetAnalysisFrequencyButtonInteractable(bool p_value, AnalysisFrequencyType p_analysysFrequencyButtonType)
        {
            (canvas as TimePerspectiveCanvas).SetAnalysisFrequencyButtonInteractable(p_value, p_analysysFrequencyButtonType);
        }
        
        public void GetCurrentAnalysisFrequencyType()
        {
            (canvas as TimePerspectiveCanvas).GetCurrentAnalysisFrequencyType();
        }
        
        /// <summary>
        /// Tweens the row over 2.65 s from the main card's step to p_date's step, moving the slider
        /// to the date of the first card in order on each frame. p_date must be a date that some
        /// card shows when the tween ends, because the finish reads .card from the Find result.
        /// </summary>
        public void DragCardsAutomaticallyToDate(DateTime p_date, Action p_callbackFinish)
        {
            float __stepDateDestination = _listTimeViewCardsInOrder[0].card.GetTimePeriodData().GetStepForEnvironmentDate(p_date);
            float __stepCurrentDate = _listTimeViewCardsInOrder[0].card.GetTimePeriodData().GetStepForEnvironmentDate(_mainCardData.date);
            
            _finishDragCardsTweenService.StartNewTween(__stepCurrentDate, __stepDateDestination, 2.65f, EaseType.CUBIC_OUT, (float p_value) =>
            {
                    DragCards(p_value);
                    (canvas as TimePerspectiveCanvas).SetSliderPositionByDate(_listTimeViewCardsInOrder[0].card.GetCardDate());
            }, () =>
                {
                    Card __cardBoundToDate = _listTimeViewCards.Find(x => x.card.GetCardDate() == p_date).card;
                    
                    // The card that ended on p_date becomes the main card before the caller is
                    // notified.
                    _mainCardData = __cardBoundToDate.GetCardData(true);

                    p_callbackFinish?.Invoke();
                });
        }
        
        public override void ClearHintEvent()
        {
            onHintEvent = null;
        }

        /// <summary>
        /// Collects five delegates: onFinishActivation, onStrategySwipeMainCardRight,
        /// onStrategyEnterSelectedPeriod, onStrategyDragCards and onStrategyTapCards. An entry is
        /// null when nothing is subscribed. onHintEvent and the remaining events are not included.
        /// </summary>
        public override List<Delegate> GetEventListeners()
        {
            List<Delegate> __list = new List<Delegate>();

            __list.Add(onFinishActivation);
            __list.Add(onStrategySwipeMainCardRight);
            __list.Add(onStrategyEnterSelectedPeriod);
            __list.Add(onStrategyDragCards);
            __list.Add(onStrategyTapCards);
            
            return __list;
        }

        /// <summary>
        /// Forwards to ClickCard. The callback fires immediately when the card is outside the front
        /// window.
        /// </summary>
        public void TapCard(Card p_card, SliderModeType p_sliderModeType, Action p_callbackfinish)
        {
            Card __cardClicked = p_card;

            ClickCard(__cardClicked, p_sliderModeType, () =>
            {
                p_callbackfinish?.Invoke();
            });
        }
        
        public void ShowSelectCardHint()
        {
            onHintEvent?.Invoke(TimeViewHintEventType.SELECT_CARD);
        }

        /// <summary>
        /// Uses the NOT_AVALIABLE_CARD hint type.
        /// </summary>
        public void HideSelectCardHint()
        {
            onHintEvent?.Invoke(TimeViewHintEventType.NOT_AVALIABLE_CARD);
        }
        
        /// <summary>
        /// Applies p_cardDate to whichever boundary the canvas has selected and pushes the rebuilt
        /// periods back to the canvas. Unlike ClickCard, it neither recalculates business data nor
        /// refreshes the frames.
        /// </summary>
        public void UpdateTimePeriodsDict(DateTime p_cardDate)
        {
            // Does nothing when no card shows p_cardDate.
            if (_listTimeViewCards.Find(x => x.card.GetCardDate() == p_cardDate)?.card == null)
            {
                return;
            }

            DateType __dateTypeSelected = (canvas as TimePerspectiveCanvas).selectedDateType;
            
            SetSelectibleDate(__dateTypeSelected, p_cardDate);
            (canvas as TimePerspectiveCanvas).UpdateSelectedPeriod(GetTimePeriodsDictionary());
        }

        /* PRIVATE METHODS */
        
        private void UpdateLastSelectedDatesDict()
        {
            // Rebuilt from scratch on each call. With an analysis period both analysis dates are
            // stored; without one, only ANALYSIS_END is stored, taken from the trading start,
            // which requires a TRADING period.
            _lastSelectedDatesDict = new Dictionary<DateType, DateTime>();
            
            if (_dictTimePeriods.ContainsKey(TimePeriodType.ANALYSIS))
            {
                DateTime __startAnalysisDate = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate;
                DateTime __endAnalysisDate = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;

                _lastSelectedDatesDict.Add(DateType.ANALYSIS_START, __startAnalysisDate);
                _lastSelectedDatesDict.Add(DateType.ANALYSIS_END, __endAnalysisDate);
            }
            else
            {
                DateTime __endAnalysisDate = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.startDate;
                
                _lastSelectedDatesDict.Add(DateType.ANALYSIS_END, __endAnalysisDate);
            }
            
            // With no trading period TRADING_END becomes DateTime.MaxValue. No card date equals
            // it, so that boundary frames no card.
            DateTime __endTradingDate = _dictTimePeriods.ContainsKey(TimePeriodType.TRADING) ? _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate : DateTime.MaxValue;
            
            _lastSelectedDatesDict.Add(DateType.TRADING_END, __endTradingDate);
        }
        
        /// <summary>
        /// The step and frequency handlers are removed before being added, so each stays attached
        /// once across activations. The select-button lambda and HandleOnFinishDragCards are added
        /// without a removal first.
        /// </summary>
        private void InitializeCanvas()
        {
            canvas.AInitialize(_listDatesToShow, _listSelectibleDates, _mainCardData.date);
            
            (canvas as TimePerspectiveCanvas).onSelectCardButtonClick += () =>
            {
                // The select button does nothing unless a strategy handler is assigned. When one
                // is, the ATTEMPT_TO_ENTER_FRONT_VIEW hint is raised before the handler runs.
                if (onStrategyEnterSelectedPeriod != null)
                {
                    onHintEvent?.Invoke(TimeViewHintEventType.ATTEMPT_TO_ENTER_FRONT_VIEW);

                    onStrategyEnterSelectedPeriod?.Invoke();
                }
            };

            (canvas as TimePerspectiveCanvas).onHandlerDragMoveCardsFinish += HandleOnFinishDragCards;
            (canvas as TimePerspectiveCanvas).onHandlerDragMoveCardsByStep -= HandleOnDragMoveCardsByStep;
            (canvas as TimePerspectiveCanvas).onHandlerDragMoveCardsByStep += HandleOnDragMoveCardsByStep;
            (canvas as TimePerspectiveCanvas).onChangeAnalysisFrequencyType -= HandleOnChangeAnalysisFrequencyType;
            (canvas as TimePerspectiveCanvas).onChangeAnalysisFrequencyType += HandleOnChangeAnalysisFrequencyType;
            // Date labels are set after AInitialize, from the current periods.
            SetCanvasDates();
        }

        /// <summary>
        /// Builds a slot order. Cards with local z above -1 come first, sorted by z, followed by
        /// the cards at z -1 or less in creation order. Slot 0 is therefore the nearest card that
        /// is not far in front of the camera. An index at or past the card count throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private TimeCardData GetCardAtListIndex(int p_index)
        {
            List<TimeCardData> __listFrontCards = new List<TimeCardData>();
            List<TimeCardData> __listBackCards = new List<TimeCardData>();
            
            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                if (_listTimeViewCards[i].card.transform.localPosition.z > -1)
                {
                    __listFrontCards.Add(_listTimeViewCards[i]);
                }
                else
                {
                    __listBackCards.Add(_listTimeViewCards[i]);
                }
            }
            
            __listFrontCards.Sort();

            for (int i = 0; i < __listBackCards.Count; i++)
            {
                __listFrontCards.Add(__listBackCards[i]);
            }

            return __listFrontCards[p_index];
        }
        
        /// <summary>
        /// Card i is placed 7 × i behind card 0, and card 0 keeps its own position; e.g. six cards
        /// land at z0, z0 + 7 … z0 + 35. The sorted copy therefore matches creation order at this
        /// point.
        /// </summary>
        private void SetCardsPosition()
        {
            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                _listTimeViewCards[i].card.transform.localPosition = _listTimeViewCards[0].card.transform.localPosition + new Vector3(0, 0, DistanceBetweenCards * i);
            }

            _listTimeViewCardsInOrder = new List<TimeCardData>(_listTimeViewCards);
            _listTimeViewCardsInOrder.Sort();
        }

        /// <summary>
        /// Undoes the move into the graph, using the data ChangeToGraphView recorded. Each line
        /// moves back to its saved position, and each card that rode a line moves from where that
        /// line now is to the card's own slot, both with CUBIC_IN_OUT. Line tweens are kept so
        /// DeactivateView can cancel them; the card tweens are not kept.
        /// </summary>
        private float TweenCardsPosition(List<GameObject> p_listLines)
        {
            _listGraphLineCards = p_listLines;

            _listCardsPositionTweenService = new List<ITweenService>();
            _listNodPositionTweenService = new List<ITweenService>();
            
            for (int i = 0; i < _listGraphLineCards.Count; i++)
            {
                _listGraphLineCards[i].transform.parent = transform;

                int __index = i;

                ITweenService __alphaTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                // Each line also gets a 1.2 s alpha tween, kept in the card position list.
                __alphaTweenService.StartNewTween(1f, 0, 1.2f, EaseType.LINEAR, (float p_value) =>
                    {
                        _listGraphLineCards[__index].GetComponentInChildren<Renderer>().material.SetFloat("_Alpha", 0);
                    },
                    null);
                _listCardsPositionTweenService.Add(__alphaTweenService);

                ITweenService __positionTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                __positionTweenService.StartNewTween(_listGraphLineCards[__index].transform.localPosition, _listStartPositionLineGraph[__index],
                    DurationAnimationLineMovement, EaseType.CUBIC_IN_OUT, (Vector3 p_value) =>
                    {
                        _listGraphLineCards[__index].transform.localPosition = p_value;
                    },
                    null);
                _listNodPositionTweenService.Add(__positionTweenService);

                for (int j = 0; j < _listCardMovementPerspective.Count; j++)
                {
                    if (_listCardMovementPerspective[j].indexLine == __index)
                    {
                        // The slot is resolved against the freshly created row, so slot numbers
                        // map onto the new cards rather than the ones that entered the graph.
                        Card __cardToMove = GetCardAtListIndex(_listCardMovementPerspective[j].indexCard).card;
                        
                        ITweenService __backgroundCardTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                        // The card starts where its line sits in the graph and ends at its own
                        // slot, with the same duration and easing as the line.
                        __backgroundCardTweenService.StartNewTween(_listGraphLineCards[__index].transform.localPosition, __cardToMove.transform.localPosition,
                            DurationAnimationLineMovement, EaseType.CUBIC_IN_OUT, (Vector3 p_value) =>
                            {
                                __cardToMove.transform.localPosition = new Vector3(p_value.x, p_value.y, p_value.z);
                            },
                            null);
                    }
                }
            }

            // A fixed wait of 2.31 s, just past DurationAnimationLineMovement, whatever the number
            // of lines.
            return 2.31f;
        }

        /// <summary>
        /// From NONE or FRONT_VIEW, every card except card 0 is made opaque; card 0 was already set
        /// to 1 in InstantiateCards. From GRAPH_VIEW all cards start transparent so FadeCards can
        /// fade the front ones in. Other previous views leave alphas as they are.
        /// </summary>
        private void SetCardsAlpha(ViewType p_previousView)
        {
            if (p_previousView == ViewType.NONE || 
                 p_previousView == ViewType.FRONT_VIEW)
            {
                for (int i = 1; i < _listTimeViewCards.Count; i++)
                {
                    _listTimeViewCards[i].card.SetAlpha(1f);
                }
            }
            else if (p_previousView == ViewType.GRAPH_VIEW)
            {
                for (int i = 0; i < _listTimeViewCards.Count; i++)
                {
                    _listTimeViewCards[i].card.SetAlpha(0);
                }
            }
        }

        /// <summary>
        /// Card 0 keeps the main date, and each following card gets the environment date one step
        /// before the previous card, using card 0's time period and frequency. Card i thus shows a
        /// date i steps older. The DragCards call in ActivateView later rewrites these dates from
        /// the slider step.
        /// </summary>
        private void SetCardDates()
        {
            _lastCardDateTime = _listTimeViewCards[0].card.GetCardDate();
            
            for (int i = 1; i < _listTimeViewCards.Count; i++) 
            {
                DateTime __previousEnvironmentDate = 
                    _listTimeViewCards[0].card.GetTimePeriodData().getPreviousEnvironmentDate(_lastCardDateTime, _listTimeViewCards[0].card.GetAnalysisFrequency());
                
                _listTimeViewCards[i].card.SetCardDate(__previousEnvironmentDate);
                _listTimeViewCards[i].card.UpdateCardObjectsRepresentation();
                
                _lastCardDateTime = __previousEnvironmentDate;
            }
        }

        /// <summary>
        /// Only card drag events are attached, through ListenCardEvents.
        /// </summary>
        private void ListenEvents()
        {
            ListenCardEvents();
        }

        /// <summary>
        /// Maps the rule to the boundaries the player may pick. NO_SELECTION and any value not
        /// listed leave the list empty.
        /// </summary>
        private void InitializeSelectibleDatesList(TimePerspectiveViewRules.CardSelectionRules p_cardSelectionRules)
        {
            _listSelectibleDates = new List<DateType>();

            switch (p_cardSelectionRules)
            {
                case TimePerspectiveViewRules.CardSelectionRules.SELECT_AS:
                    _listSelectibleDates.Add(DateType.ANALYSIS_START);
                break;
                case TimePerspectiveViewRules.CardSelectionRules.SELECT_AS_AE:
                    _listSelectibleDates.Add(DateType.ANALYSIS_START);
                    _listSelectibleDates.Add(DateType.ANALYSIS_END);
                break;
                case TimePerspectiveViewRules.CardSelectionRules.SELECT_AS_AE_TE:
                    _listSelectibleDates.Add(DateType.ANALYSIS_START);
                    _listSelectibleDates.Add(DateType.ANALYSIS_END);
                    _listSelectibleDates.Add(DateType.TRADING_END);
                break;
                case TimePerspectiveViewRules.CardSelectionRules.SELECT_AE:
                    _listSelectibleDates.Add(DateType.ANALYSIS_END);
                break;
                case TimePerspectiveViewRules.CardSelectionRules.NO_SELECTION:
                    
                break;
            }
        }

        /// <summary>
        /// Only the two SHOWS_ rules add labels. Any other value leaves the list empty.
        /// </summary>
        private void InitializeDatesToShowList(TimePerspectiveViewRules.ShowDatesRules p_showDatesRules)
        {
            _listDatesToShow = new List<DateType>();
            
            switch (p_showDatesRules)
            {
                case TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE :
                    _listDatesToShow.Add(DateType.ANALYSIS_START);
                    _listDatesToShow.Add(DateType.ANALYSIS_END);
                    break;
                case TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE :
                    _listDatesToShow.Add(DateType.ANALYSIS_START);
                    _listDatesToShow.Add(DateType.ANALYSIS_END);
                    _listDatesToShow.Add(DateType.TRADING_END);
                    break;
            }
        }

        /// <summary>
        /// Only DAILY and WEEKLY are handled. Any other value does nothing, and p_callbackFinish is
        /// not called.
        /// </summary>
        public void ChangeCurrentAnalysisFrequencyTypeTo(AnalysisFrequencyType p_analysisFrequencyType, CardSerializedData p_recalculatedCardData, Action p_callbackFinish = null)
        {
            switch (p_analysisFrequencyType)
            {
                case AnalysisFrequencyType.DAILY:
                    ChangeAnalysisFrequencyToDaily(p_recalculatedCardData, p_callbackFinish);
                    break;
                case AnalysisFrequencyType.WEEKLY:
                    ChangeAnalysisFrequencyToWeekly(p_recalculatedCardData, p_callbackFinish);
                    break;
            }
        }
        
        /// <summary>
        /// Switches the row to weekly cards. The switcher stays disabled until the frames have
        /// faded in at the very end, so a second switch cannot start during the animation.
        /// </summary>
        private void ChangeAnalysisFrequencyToWeekly(CardSerializedData p_recalculatedCardData, Action p_callbackFinish = null)
        {
            SetAnalysisFrequencySwitcherButtonsInteractable(false);
            
            List<DateTime> __listWeeklyDates = GetFirstCard().GetTimePeriodData().dictListEnvironmentDates[AnalysisFrequencyType.WEEKLY];

            // Find returns default(DateTime), which is DateTime.MinValue, when the front card's
            // date is not a weekly date. That value selects the alignment branch at the end of the
            // method.
            DateTime __weeklyEnvironmentDateCloseToFirstCard = __listWeeklyDates.Find(x => x == GetFirstCard().GetCardDate());

            // To Weekly card animation analysis
            Action __startDailyToWeeklyAnimation = () =>
            {
                // The regroup runs either right away or after the alignment drag. It reads
                // _listTimeViewCardsInOrder when it starts, so it sees the row as the drag left
                // it.
                List<Card> __listDragCardsRelativeToWeeklyParent = new List<Card>();
                Dictionary<TimeCardData, TimeCardData> __dictDailyCardsWeeklyParent = new Dictionary<TimeCardData, TimeCardData>();
                List<TimeCardData> __listWeeklyCards = new List<TimeCardData>();
                List<TimeCardData> __listCardsToDespawn = new List<TimeCardData>();

                List<Vector3> __listDailyCardsStartPosition = new List<Vector3>();
                List<Vector3> __listWeeklyCardsStartPosition = new List<Vector3>();
                List<Vector3> __listWeeklyCardsFinalPosition = new List<Vector3>();

                // Each current card is hidden and replaced by a fresh pooled card at the same
                // world position. Cards whose date is also a weekly date become weekly cards built
                // from p_recalculatedCardData; the others become copies of the old card that only
                // animate away and are despawned at the end.
                for (int i = 0; i < _listTimeViewCardsInOrder.Count; i++)
                {
                    _listTimeViewCardsInOrder[i].card.gameObject.SetActive(false);

                    // Create new weekly card
                    TimeCardData __weeklyCard = new TimeCardData();
                    __weeklyCard.card = PoolManager.Instance.Spawn(PoolManager.PoolType.CARD, null).GetComponent<Card>();
                    
                    if (__listWeeklyDates.Contains(_listTimeViewCardsInOrder[i].card.GetCardDate()))
                    {
                        __weeklyCard.card.AInitialize(Card.CardBackgroundType.DEFAULT, Card.BusinessObjectTextsShowType.HIDDEN, Card.DateShowType.DATE, Card.DateSizeType.LARGE, true, false, false, p_recalculatedCardData);
                        __weeklyCard.card.SetCardDate(_listTimeViewCardsInOrder[i].card.GetCardDate());
                        __listWeeklyCards.Add(__weeklyCard);
                    }
                    else
                    {
                        __weeklyCard.card.AInitialize(Card.CardBackgroundType.DEFAULT, Card.BusinessObjectTextsShowType.HIDDEN, Card.DateShowType.DATE, Card.DateSizeType.LARGE, true, false, false, _listTimeViewCardsInOrder[i].card.GetCardData(true));
                        
                        __listCardsToDespawn.Add(__weeklyCard);
                    }
                    
                    __weeklyCard.card.SetAlpha(1f);
                    __weeklyCard.card.SetCardPosition(_listTimeViewCardsInOrder[i].card.transform.position);
                    __weeklyCard.card.transform.SetParent(transform);
                    __listDragCardsRelativeToWeeklyParent.Add(__weeklyCard.card);
                }
                
                // Create and add earlier weekly cards if they don't appear
                int __dailyCardWeeklyMostAhead = __listWeeklyDates.FindIndex(x => x == __listWeeklyCards[__listWeeklyCards.Count - 1].card.GetCardDate());
                // The weekly list runs from front to back, so its last entry is the oldest weekly
                // card found, and the missing slots up to six are filled with older weekly dates
                // counting back from it. E.g. with weekly index 9 found and 2 cards present, 4
                // cards are added with indexes 8, 7, 6 and 5.
                if (__listWeeklyCards.Count < NumberOfCards)
                {
                    int __weeklyCardsMissing = NumberOfCards - __listWeeklyCards.Count;
                    for (int i = 0; i < __weeklyCardsMissing; i++)
                    {
                        TimeCardData __newWeeklyCard = new TimeCardData();
                        __newWeeklyCard.card = PoolManager.Instance.Spawn(PoolManager.PoolType.CARD, null).GetComponent<Card>();
                        __newWeeklyCard.card.AInitialize(Card.CardBackgroundType.DEFAULT, Card.BusinessObjectTextsShowType.HIDDEN, Card.DateShowType.DATE, Card.DateSizeType.LARGE, true, false, false, p_recalculatedCardData);
                        // Past the first weekly date, a card repeats it, as SetCardDates does.
                        __newWeeklyCard.card.SetCardDate(__listWeeklyDates[Mathf.Max(__dailyCardWeeklyMostAhead - (i + 1), 0)]);

                        // Added cards are placed at z 35, 70 and so on, five spacings each. Their
                        // alpha is 1 up to the world z of the last card in _listTimeViewCards, z
                        // divided by that depth plus one spacing within one more spacing, and 0
                        // beyond. E.g. with that card at 35, z 35 gives 1 and z 70 gives 0.
                        Vector3 __newCardFinalPosition = new Vector3(_mainCardData.originalCardPosition.x, _mainCardData.originalCardPosition.y, 35 * (i + 1));
                        
                        __newWeeklyCard.card.SetCardPosition(__newCardFinalPosition);
                        
                        float __targetAlpha;

                        if (__newCardFinalPosition.z <= _listTimeViewCards[_listTimeViewCards.Count - 1].card.transform.position.z)
                        {
                            __targetAlpha = 1f;
                        } else if (__newCardFinalPosition.z <= _listTimeViewCards[_listTimeViewCards.Count - 1].card.transform.position.z + DistanceBetweenCards)
                        {
                            __targetAlpha = __newCardFinalPosition.z / (_listTimeViewCards[_listTimeViewCards.Count - 1].card.transform.position.z + DistanceBetweenCards);
                        }
                        else
                        {
                            __targetAlpha = 0;
                        }
                        
                        __newWeeklyCard.card.transform.SetParent(transform);
                        __newWeeklyCard.card.SetAlpha(__targetAlpha);
                        __listWeeklyCards.Add(__newWeeklyCard);
                    }
                }

                // Each throwaway copy is paired with a weekly parent: the first weekly card, from
                // front to back, whose date is not earlier than the copy's. Start positions go
                // into a parallel list that the tween reads with a running index.
                for (int i = 0; i < __listCardsToDespawn.Count; i++)
                {
                    TimeCardData __weeklyParent = __listWeeklyCards.Find(x => x.card.GetCardDate().Ticks >= __listCardsToDespawn[i].card.GetCardDate().Ticks);

                    __dictDailyCardsWeeklyParent.Add(__listCardsToDespawn[i],  __weeklyParent);
                    __listDailyCardsStartPosition.Add(__listCardsToDespawn[i].card.transform.position);
                }
                
                // Weekly cards end at the front card's world z plus one spacing per list position.
                // Alpha follows the depth rule used throughout: 1 up to local z 10.5 (one and a
                // half spacings), then falling linearly to 0 at 42; e.g. z 21 gives 1 − 10.5 /
                // 31.5 ≈ 0.67.
                float __mainCardPositionZ = GetFirstCard().transform.position.z;
                for (int i = 0; i < __listWeeklyCards.Count; i++)
                {
                    __listWeeklyCardsStartPosition.Add(__listWeeklyCards[i].card.transform.position);
                    __listWeeklyCardsFinalPosition.Add(new Vector3(_mainCardData.originalCardPosition.x, 
                        _mainCardData.originalCardPosition.y, __mainCardPositionZ + DistanceBetweenCards * i));
                    
                    __listWeeklyCards[i].card.UpdateCardObjectsRepresentation();
                    
                    float __cardAlpha = 1f;
                    
                    if (__listWeeklyCards[i].card.transform.localPosition.z > DistanceBetweenCards * 3 / 2)
                    {
                        __cardAlpha = Mathf.Clamp(1 - (__listWeeklyCards[i].card.transform.localPosition.z - DistanceBetweenCards * 3 / 2) / (DistanceBetweenCards * 9 / 2), 0, 1);
                    }
                    
                    __listWeeklyCards[i].card.SetAlpha(__cardAlpha);
                }
                
                // Over 2 s the weekly cards lerp from their start to their final positions and
                // recompute alpha from depth. Each copy lerps toward its parent's current
                // position, and its alpha is reduced by the tween progress, so it is fully gone
                // when it reaches the parent.
                _changeAnalysisFrequencyTweenService.StartNewTween(0, 1, 2f, EaseType.QUAD_IN_OUT, (float p_value) =>
                {
                    for (int i = 0; i < __listWeeklyCards.Count; i++)
                    {
                        Vector3 __newPositionWeekCard = __listWeeklyCardsStartPosition[i] * (1 - p_value) + __listWeeklyCardsFinalPosition[i] * p_value;
                        
                        TimeCardData __weeklyCardData = __listWeeklyCards[i];
                        
                        float __cardAlpha = 1f;

                        if (__weeklyCardData.card.transform.localPosition.z > DistanceBetweenCards * 3 / 2)
                        {
                            __cardAlpha = Mathf.Clamp(1 - (__weeklyCardData.card.transform.localPosition.z - DistanceBetweenCards * 3 / 2) / (DistanceBetweenCards * 9 / 2), 0, 1);
                        }
                        
                        __weeklyCardData.card.SetAlpha(__cardAlpha);
                        __weeklyCardData.card.transform.position = __newPositionWeekCard;
                    }

                    int __dailyCardsStartPositionIndex = 0;
                    
                    // The running index pairs each copy with its stored start position by the
                    // enumeration order of __dictDailyCardsWeeklyParent.
                    foreach (var __dictCardsAtPosition in __dictDailyCardsWeeklyParent)
                    {
                        Vector3 __newPositionDailyCard = __listDailyCardsStartPosition[__dailyCardsStartPositionIndex] * (1 - p_value) + __dictCardsAtPosition.Value.card.transform.position * p_value;
                        
                        TimeCardData __dailyCardData = __dictCardsAtPosition.Key;
                        
                        __dailyCardData.card.transform.localPosition = __newPositionDailyCard;
                        
                        float __cardAlpha = 1f;

                        if (__dailyCardData.card.transform.localPosition.z > DistanceBetweenCards * 3 / 2)
                        {
                            __cardAlpha = Mathf.Clamp(1 - (__dailyCardData.card.transform.localPosition.z - DistanceBetweenCards * 3 / 2) / (DistanceBetweenCards * 9 / 2), 0, 1);
                        }
                        
                        __dailyCardData.card.SetAlpha(Mathf.Clamp(__cardAlpha - p_value, 0, 1));
                        
                        __dailyCardsStartPositionIndex++;
                    }

                }, () =>
                {
                    // Despawn weekly cards as daily
                    for (int i = 0; i < __listCardsToDespawn.Count; i++)
                    {
                        if (__listCardsToDespawn[i].rendererFrameSelected != null)
                        {
                            Destroy(__listCardsToDespawn[i].rendererFrameSelected.gameObject);
                        }
                        
                        __listCardsToDespawn[i].card.Clean();
                        PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, __listCardsToDespawn[i].card.gameObject);
                    }
                    
                    // Despawn daily cards
                    ClearTimeViewCardsAndDragListenerEvents();
                    // The original cards are despawned only after
                    // ClearTimeViewCardsAndDragListenerEvents has removed their handlers, while
                    // _listTimeViewCards still held them.
                    for (int i = 0; i < _listTimeViewCardsInOrder.Count; i++)
                    {
                        if (_listTimeViewCardsInOrder[i].rendererFrameSelected != null)
                        {
                            Destroy(_listTimeViewCardsInOrder[i].rendererFrameSelected.gameObject);
                        }

                        _listTimeViewCardsInOrder[i].card.Clean();
                        PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, _listTimeViewCardsInOrder[i].card.gameObject);
                    }

                    // Make the weekly the main used list.
                    _listTimeViewCards = __listWeeklyCards;
                    // Handlers attach only after the weekly list has replaced _listTimeViewCards,
                    // so they go to the new cards and not the despawned ones.
                    ListenCardEvents();
                    
                    for (int i = 0; i < _listTimeViewCards.Count; i++)
                    {
                        // Fresh frames start hidden at alpha 0. FadeInCardFrames brings them up
                        // after the boundary frames have been chosen.
                        CreateFrameSelected(_listTimeViewCards[i]);
                        _listTimeViewCards[i].rendererFrameSelected.material.SetFloat("_Alpha", 0);
                        
                        _listTimeViewCards[i].card.gameObject.name = "Card_0" + i;
                        _listTimeViewCards[i].card.transform.parent = transform;
                    }

                    // The list is sorted again, and everything read from the row is refreshed from
                    // it: the main card data from the new front card, the boundary dates and which
                    // frames are enabled.
                    _listTimeViewCardsInOrder = new List<TimeCardData>(_listTimeViewCards);
                    _listTimeViewCardsInOrder.Sort();
                    
                    // By consequence of weekly cards being the new main cards list
                    _mainCardData = GetFirstCard().GetCardData(true);
                    
                    UpdateLastSelectedDatesDict();
                    EnableAndDisableCardsFrame();
                    FadeInCardFrames(() =>
                    {
                        SetAnalysisFrequencySwitcherButtonsInteractable(true);
                        
                        p_callbackFinish?.Invoke();
                    });
                });
            };
            
            // When the front card is not on a weekly date, the row is first dragged in daily steps
            // for 0.5 s to the latest weekly date at or before it, never earlier than the
            // recalculated period's start. The regroup starts only when that drag ends.
            if (__weeklyEnvironmentDateCloseToFirstCard == DateTime.MinValue)
            {
                float __firstCardDailyStep = GetFirstCard().GetTimePeriodData().GetStepForEnvironmentDate(GetFirstCard().GetCardDate(), AnalysisFrequencyType.DAILY);

                // If no weekly date comes at or before the card, FindLast gives DateTime.MinValue.
                // That is earlier than the period start, so the start date is used instead.
                DateTime __firstWeeklyBeforeCard = __listWeeklyDates.FindLast(x => x.Ticks <= GetFirstCard().GetCardDate().Ticks);
                __firstWeeklyBeforeCard = __firstWeeklyBeforeCard.Ticks < p_recalculatedCardData.timePeriodVO.currentPeriod.startDate.Ticks ? p_recalculatedCardData.timePeriodVO.currentPeriod.startDate : __firstWeeklyBeforeCard;
                
                float __weeklyClosestDailyStep = GetFirstCard().GetTimePeriodData().GetStepForEnvironmentDate(__firstWeeklyBeforeCard, AnalysisFrequencyType.DAILY);

                _changeAnalysisFrequencyTweenService.StartNewTween(__firstCardDailyStep, __weeklyClosestDailyStep, 0.5f, EaseType.QUAD_OUT, (float p_step) =>
                {
                    DragCards(p_step, AnalysisFrequencyType.DAILY);
                }, () =>
                {
                    __startDailyToWeeklyAnimation?.Invoke();
                });
                
                EnableAndDisableCardsFrame();
            }
            else
            {
                __startDailyToWeeklyAnimation?.Invoke();
            }
        }
        
        /// <summary>
        /// Switches the row to daily cards. Each weekly card becomes the anchor of its week, and
        /// the daily cards spread out from it. The 6 new daily cards end at the nearest card's
        /// daily index and count backward; past the first daily date, a card repeats it.
        /// </summary>
        private void ChangeAnalysisFrequencyToDaily(CardSerializedData p_recalculatedCardData, Action p_callbackFinish = null)
        {
            // The switcher stays disabled until the frames have faded in at the end of the swap.
            SetAnalysisFrequencySwitcherButtonsInteractable(false);
            
            List<DateTime> __listDailyDates = GetFirstCard().GetTimePeriodData().dictListEnvironmentDates[AnalysisFrequencyType.DAILY];

            // Only the first loop and the weekly-only groups lower this value. It cancels out of
            // the final position formula, which reduces to (front index − card index) × 7.
            int __stepLowestValue = Int32.MaxValue;
            
            Dictionary<DateTime, List<TimeCardData>> __dictCardsByRelativeWeek = new Dictionary<DateTime, List<TimeCardData>>();

            List<TimeCardData> __listNewDailyCards = new List<TimeCardData>();

            // FindIndex gives -1 when the front card's date is not in the daily list. Mathf.Max
            // then clamps every new date to index 0.
            int __currentCardIndex = __listDailyDates.FindIndex(x => x == GetFirstCard().GetCardDate());

            DateTime __currentWeek = DateTime.MinValue;
            
            // Six daily dates counting back from the front card; e.g. index 40 gives indexes 40 to
            // 35. When the front card's date is found, the first date equals that weekly card's
            // date, so the first group is opened before any card is added to __currentWeek.
            for (int i = 0; i < NumberOfCards; i++)
            {
                DateTime __newCardDate = __listDailyDates[Mathf.Max(__currentCardIndex - i, 0)];
                
                // __currentWeek == DateTime.MinValue, if is the case, then we assume that we haven't reached the next week, or weekly card yet.
                
                // __currentWeek != DateTime.MinValue, if is the case, then we assume that we have reached the next week.

                TimeCardData __timeCardWeekly = _listTimeViewCardsInOrder.Find(x => x.card.GetCardDate() == __newCardDate);
                // A daily date that matches a weekly card starts a new group. The daily cards
                // after it join that group until the next match, as does a repeated first date.
                if (__timeCardWeekly != null && !__dictCardsByRelativeWeek.ContainsKey(__newCardDate))
                {
                    __currentWeek = __timeCardWeekly.card.GetCardDate();
                    __dictCardsByRelativeWeek.Add(__currentWeek, new List<TimeCardData>());
                }
                
                // New daily cards are built from p_recalculatedCardData and parented to this view.
                // Their positions and alphas are set in the next pass.
                TimeCardData __newCard = new TimeCardData();
                __newCard.card = PoolManager.Instance.Spawn(PoolManager.PoolType.CARD, null).GetComponent<Card>();
                __newCard.card.AInitialize(Card.CardBackgroundType.DEFAULT,
                    Card.BusinessObjectTextsShowType.HIDDEN, Card.DateShowType.DATE,
                    Card.DateSizeType.LARGE, true, false, false, p_recalculatedCardData);
                
                __newCard.card.SetCardDate(__newCardDate);
                __newCard.card.transform.parent = transform;
                
                __dictCardsByRelativeWeek[__currentWeek].Add(__newCard);
                __listNewDailyCards.Add(__newCard);
                
                __stepLowestValue = ((__currentCardIndex + i) < __stepLowestValue) ? (__currentCardIndex + i) : __stepLowestValue;
            }

            // A weekly card whose date already keys a group is hidden with its frame, because a
            // new daily card with that date takes its place. Every other weekly card becomes a
            // group holding only itself, so it still slides to its daily position and is despawned
            // at the end.
            for (int i = 0; i < _listTimeViewCardsInOrder.Count; i++)
            {
                if (!__dictCardsByRelativeWeek.ContainsKey(_listTimeViewCardsInOrder[i].card.GetCardDate()))
                {
                    __dictCardsByRelativeWeek.Add(_listTimeViewCardsInOrder[i].card.GetCardDate(), new List<TimeCardData>());
                    __dictCardsByRelativeWeek[_listTimeViewCardsInOrder[i].card.GetCardDate()].Add(_listTimeViewCardsInOrder[i]);

                    int __context = __listDailyDates.FindIndex(x => x == _listTimeViewCardsInOrder[i].card.GetCardDate());
                    
                    __stepLowestValue = __context < __stepLowestValue ? __context : __stepLowestValue;
                }
                else
                {
                    _listTimeViewCardsInOrder[i].card.gameObject.SetActive(false);
                    _listTimeViewCardsInOrder[i].rendererFrameSelected.gameObject.SetActive(false);
                }
            }

            Dictionary<DateTime, List<float>> __dictCardsInitialPosition = new Dictionary<DateTime, List<float>>();
            Dictionary<DateTime, List<float>> __dictCardsDifferenceToFinalPosition = new Dictionary<DateTime, List<float>>();
            
            // Every card in a group starts at its group's slot, which is group index × 7 in
            // dictionary enumeration order. Each ends at (front index − its daily index) × 7; e.g.
            // with front index 40, a card at daily index 37 ends at z 21, and a weekly-only card
            // at index 33 ends at z 49.
            int __cardWeekIndex = 0;
            foreach (KeyValuePair<DateTime, List<TimeCardData>> __pairWeekCardList in __dictCardsByRelativeWeek)
            {
                DateTime __dateWeek = __pairWeekCardList.Key;
                List<TimeCardData> __listCardsByWeek = __pairWeekCardList.Value;
                
                __dictCardsInitialPosition.Add(__dateWeek, new List<float>());
                __dictCardsDifferenceToFinalPosition.Add(__dateWeek, new List<float>());
                
                for (int i = 0; i < __listCardsByWeek.Count; i++)
                {
                    int __cardDailyIndex = __listDailyDates.FindIndex(x => x == __listCardsByWeek[i].card.GetCardDate());

                    float __initialPosition =  (__cardWeekIndex * DistanceBetweenCards) ;
                    float __finalPosition = (__currentCardIndex - __stepLowestValue - (__cardDailyIndex - __stepLowestValue)) * DistanceBetweenCards;
                    
                    __dictCardsInitialPosition[__dateWeek].Add(__initialPosition);
                    __dictCardsDifferenceToFinalPosition[__dateWeek].Add(__finalPosition - __initialPosition);
                        
                    // Positions are set in local space, at the x and y of the main card's original
                    // position.
                    __listCardsByWeek[i].card.transform.localPosition = new Vector3(_mainCardData.originalCardPosition.x, _mainCardData.originalCardPosition.y, __initialPosition);

                    // Only a group's anchor, the card dated with the group key, starts visible
                    // with the depth alpha. The other cards start at 0.
                    if (__listCardsByWeek[i].card.GetCardDate() == __dateWeek)
                    {
                        float __cardAlpha = 1f;
                        
                        if (__listCardsByWeek[i].card.transform.localPosition.z > DistanceBetweenCards * 3 / 2)
                        {
                            __cardAlpha = Mathf.Clamp(1 - (__listCardsByWeek[i].card.transform.localPosition.z - DistanceBetweenCards * 3 / 2) / (DistanceBetweenCards * 9 / 2), 0, 1);
                        }
                        
                        __listCardsByWeek[i].card.SetAlpha(__cardAlpha);
                    }
                    else
                    {
                        __listCardsByWeek[i].card.SetAlpha(0);
                    }
                }

                __cardWeekIndex++;
            }

            // Over 2 s each card moves linearly from its start z to its end z. Anchors keep the
            // depth alpha, while the others have 1 − progress subtracted from theirs, so they fade
            // in as they spread out; e.g. halfway, at z 5, a card has alpha 1 − 0.5 = 0.5.
            _changeAnalysisFrequencyTweenService.StartNewTween(0, 1, 2f, EaseType.QUAD_IN_OUT, (float p_value) =>
            {
                foreach (KeyValuePair<DateTime, List<TimeCardData>> __pairWeekCardList in __dictCardsByRelativeWeek)
                {
                    DateTime __dateWeek = __pairWeekCardList.Key;
                    List<TimeCardData> __listCardsByWeek = __pairWeekCardList.Value;

                    for (int i = 0; i < __listCardsByWeek.Count; i++)
                    {
                        __listCardsByWeek[i].card.transform.localPosition = new Vector3(__listCardsByWeek[i].card.transform.localPosition.x, __listCardsByWeek[i].card.transform.localPosition.y,
                            __dictCardsInitialPosition[__dateWeek][i] + __dictCardsDifferenceToFinalPosition[__dateWeek][i] * p_value);
                        
                        float __cardAlphaToRemove = (__listCardsByWeek[i].card.GetCardDate() == __dateWeek)? 0 : 1f - p_value;
                        float __cardAlpha = 1f;
                        
                        if (__listCardsByWeek[i].card.transform.localPosition.z > DistanceBetweenCards * 3 / 2)
                        {
                            __cardAlpha = Mathf.Clamp(1 - (__listCardsByWeek[i].card.transform.localPosition.z - DistanceBetweenCards * 3 / 2) / (DistanceBetweenCards * 9 / 2), 0, 1);
                        }
                        
                        __listCardsByWeek[i].card.SetAlpha(Mathf.Clamp(__cardAlpha - __cardAlphaToRemove, 0, 1));
                    }
                }
            }, () =>
            {
                // Despawn weekly cards
                ClearTimeViewCardsAndDragListenerEvents();
                // Despawns every old weekly card, including those that moved as single-card
                // groups. Their handlers were cleared first, while _listTimeViewCards still held
                // them.
                for (int i = 0; i < _listTimeViewCards.Count; i++)
                {
                    Destroy(_listTimeViewCards[i].rendererFrameSelected.gameObject);
                    
                    _listTimeViewCards[i].card.Clean();
                    PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, _listTimeViewCards[i].card.gameObject);
                }

                // Make the daily the main used list.
                _listTimeViewCards = new List<TimeCardData>();
                for (int i = 0; i < __listNewDailyCards.Count; i++)
                {
                    _listTimeViewCards.Add(__listNewDailyCards[i]);
                }
                ListenCardEvents();

                for (int i = 0; i < _listTimeViewCards.Count; i++)
                {
                    CreateFrameSelected(_listTimeViewCards[i]);
                    // Daily frames start at alpha 1, unlike the weekly path. Whether a frame shows
                    // is still decided by its renderer, which EnableAndDisableCardsFrame switches
                    // on or off.
                    _listTimeViewCards[i].rendererFrameSelected.material.SetFloat("_Alpha", 1);
                        
                    _listTimeViewCards[i].card.gameObject.name = "Card_0" + i;
                    _listTimeViewCards[i].card.transform.parent = transform;
                }

                _listTimeViewCardsInOrder = new List<TimeCardData>(_listTimeViewCards);
                _listTimeViewCardsInOrder.Sort();
                    
                // By consequence of daily cards being the new main cards list
                _mainCardData = GetFirstCard().GetCardData(true);
                    
                UpdateLastSelectedDatesDict();
                EnableAndDisableCardsFrame();
                FadeInCardFrames(() =>
                {
                    SetAnalysisFrequencySwitcherButtonsInteractable(true);
                        
                    p_callbackFinish?.Invoke();
                });
            });
        }
        
        /// <summary>
        /// Spawns six pooled cards, each initialised from _mainCardData, with one min/max scaling
        /// range computed over every step of the period. Frames are added in a second pass and
        /// start hidden.
        /// </summary>
        private void InstantiateCards()
        {
            _listTimeViewCards = new List<TimeCardData>();

            _mainCardData.GetMinMaxScalingToFitBOsForAllSteps(out _cardsMinScaling, out _cardsMaxScaling);

            for (int i = 0; i < NumberOfCards; i++)
            {
                TimeCardData __data = new TimeCardData();
                
                // A missing main date (DateTime.MinValue) is replaced by the last environment date
                // of the current frequency. The check sits inside the loop, but only the first
                // pass can change it.
                if (_mainCardData.date == DateTime.MinValue)
                {
                    List<DateTime> __list = _mainCardData.timePeriodVO.dictListEnvironmentDates[_mainCardData.timePeriodVO.currentPeriod.analysisFrequencyType];
                    _mainCardData.date = __list[__list.Count - 1];
                }

                Card __card = PoolManager.Instance.Spawn(PoolManager.PoolType.CARD, null).GetComponent<Card>();
                __card.AInitialize(Card.CardBackgroundType.DEFAULT, Card.BusinessObjectTextsShowType.HIDDEN, Card.DateShowType.DATE, Card.DateSizeType.LARGE, true, false, false, _mainCardData);
                __card.SetAlpha(1f);
                
                __card.SetMinMaxScaling(_cardsMinScaling, _cardsMaxScaling);
                
                __data.card = __card;
                _listTimeViewCards.Add(__data);
            }
            
            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                CreateFrameSelected(_listTimeViewCards[i]);
                _listTimeViewCards[i].rendererFrameSelected.material.SetFloat("_Alpha", 0);
                
                // Cards are named Card_00 to Card_05. HandleTrackpadDragGestureEvents compares
                // names of this form.
                _listTimeViewCards[i].card.gameObject.name = "Card_0" + i;
                _listTimeViewCards[i].card.transform.parent = transform;
            }
        }
        
        /// <summary>
        /// Uses the same sources as SetSelectibleDate: ANALYSIS_END falls back to the trading
        /// start, and no label is set for a period that does not exist.
        /// </summary>
        private void SetCanvasDates()
        {
            if (_dictTimePeriods.ContainsKey(TimePeriodType.ANALYSIS))
            {
                (canvas as TimePerspectiveCanvas).SetDate(DateType.ANALYSIS_START, _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate);
                (canvas as TimePerspectiveCanvas).SetDate(DateType.ANALYSIS_END, _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate);
            }
            else if(_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
            {
                (canvas as TimePerspectiveCanvas).SetDate(DateType.ANALYSIS_END, _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.startDate);
            }

            if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
            {
                (canvas as TimePerspectiveCanvas).SetDate(DateType.TRADING_END, _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate);
            }
        }

        /// <summary>
        /// Switches every frame renderer off, then on for each card whose date equals any stored
        /// boundary date. Several cards can be framed at once, and a boundary outside the row
        /// frames nothing. Only Renderer.enabled changes here; alpha is set elsewhere.
        /// </summary>
        private void EnableAndDisableCardsFrame()
        {
            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                EnableFrameCard(_listTimeViewCards[i], false);
            }

            foreach (DateType __dateType in _lastSelectedDatesDict.Keys)
            {
                for (int i = 0; i < _listTimeViewCards.Count; i++)
                {
                    if (_listTimeViewCards[i].card.GetCardDate() == _lastSelectedDatesDict[__dateType])
                    {
                        EnableFrameCard(_listTimeViewCards[i], true);
                    }
                }
            }
        }

        /// <summary>
        /// The frame is parented to the card at its origin and scaled to the card background, so it
        /// moves with the card. Its renderer starts disabled until EnableFrameCard turns it on.
        /// </summary>
        private void CreateFrameSelected(TimeCardData p_cardData)
        {
            Transform __frameSelected = Instantiate(prefabFrameSelected).transform;
            __frameSelected.parent = p_cardData.card.transform;
            
            __frameSelected.localPosition = Vector3.zero;
            __frameSelected.localScale = p_cardData.card.GetBackgroundLocalScale();
            __frameSelected.GetComponent<Renderer>().enabled = false;
            
            p_cardData.rendererFrameSelected = __frameSelected.GetComponent<Renderer>();
        }
        
        /// <summary>
        /// Returns how long the fade takes. The graph branch returns 0.3 s and the others return 0;
        /// ActivateView ignores the value.
        /// </summary>
        private float FadeCards(ViewType p_previousView)
        {
            if (p_previousView == ViewType.FRONT_VIEW || p_previousView == ViewType.NONE)
            {
                FadeInCardFrames();
            }
            else if (p_previousView == ViewType.GRAPH_VIEW)
            {
                float GraphFadeInTime = 0.3f;
                for (int i = 0; i < _listTimeViewCardsInOrder.Count; i++)
                {
                    int __index = i;
                    
                    // Cards at local z above -0.5 fade card and frame from 0 to 1 over 0.3 s, and
                    // cards below it are set to 0. A card at exactly -0.5 is left unchanged.
                    if (_listTimeViewCardsInOrder[i].card.transform.localPosition.z > -0.5f)
                    {
                        RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(0, 1, GraphFadeInTime, EaseType.LINEAR, (float p_value) =>
                            {
                                _listTimeViewCardsInOrder[__index].card.SetAlpha(p_value);
                                _listTimeViewCardsInOrder[__index].rendererFrameSelected.material.SetFloat("_Alpha", p_value);
                            },
                            null);
                    }
                    else if (_listTimeViewCardsInOrder[i].card.transform.localPosition.z < -0.5f)
                    {
                        _listTimeViewCardsInOrder[__index].card.SetAlpha(0);
                    }
                }
                
                return GraphFadeInTime;
            }

            return 0;
        }

        /// <summary>
        /// Frame alpha is progress times card alpha, so a card faded by depth never gets a frame
        /// brighter than itself; e.g. at the end, a card at alpha 0.67 gets a frame at 0.67.
        /// Entries without a frame are skipped, and the callback runs after 0.3 s.
        /// </summary>
        private void FadeInCardFrames(Action p_callbackFinish = null)
        {
            float __maxAlpha = 1;
            float __frameFadeinTime = 0.3f;
            
            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(0, __maxAlpha, __frameFadeinTime, EaseType.LINEAR, (float p_value) =>
                {
                    for (int i = 0; i < _listTimeViewCardsInOrder.Count; i++)
                    {
                        if (_listTimeViewCardsInOrder[i].rendererFrameSelected != null)
                        {
                            _listTimeViewCardsInOrder[i].rendererFrameSelected.material.SetFloat("_Alpha", p_value * _listTimeViewCardsInOrder[i].card.GetAlpha());
                        }
                    }

                },
                () =>
                {
                    p_callbackFinish?.Invoke();
                });
        }

        
        /// <summary>
        /// Ignores drags that have no target transform. The canvas slider always receives the drag.
        /// Card handling follows only when the target's name, minus its last four characters,
        /// equals the last card's name trimmed the same way; e.g. Card_05 keeps "Car". The length
        /// check keeps the target's Remove index from going negative.
        /// </summary>
        private void HandleTrackpadDragGestureEvents(DragInfo p_dragInfo)
        {
            if (p_dragInfo.target.transform == null)
            {
                return;
            }
            
            (canvas as TimePerspectiveCanvas).HandleTrackpadDragSliderHandler(p_dragInfo);

            if (p_dragInfo.target.transform.name.Length > 3)
            {
                string __nameWithoutNode = this._listTimeViewCards[this._listTimeViewCards.Count - 1].card.transform.name.Remove(
                    this._listTimeViewCards[this._listTimeViewCards.Count - 1].card.transform.name.Length - 1 - 3);

                if (p_dragInfo.target.transform.name.Remove(p_dragInfo.target.transform.name.Length - 1 - 3) == __nameWithoutNode)
                {
                    HandleTrackpadDragOnTimeCard(p_dragInfo);
                }
            }
        }
        
        /// <summary>
        /// Forwards screen drags to the strategy, which decides what they do.
        /// </summary>
        private void HandlerDrag(DragGesture p_dragGesture)
        {
            onStrategyDragCards?.Invoke(p_dragGesture);
        }

        /// <summary>
        /// Forwards trackpad drags to the strategy unchanged.
        /// </summary>
        private void HandleTrackpadDragOnDragGestureListener(DragInfo p_dragGesture)
        {
            onStrategyTrackpadDragCards?.Invoke(p_dragGesture);
        }

        /// <summary>
        /// Drag the cards to a certain position compared to their arrangement, all the HandleTrackpadDrag
        /// are independent, in case of changing their form we should update DragCards
        /// </summary>
        /// <param name="p_step"></param>
        private void DragCards(float p_step)
        {
            // Example with six cards: step 2.6 rounds to 3, the offset is (3 − 2.6) × 7 = 2.8, and
            // the start index is 5 − 3 = 2. Cards 0 and 1 are hidden; card 2 goes to z −2.8
            // showing step 3, card 3 to 4.2 showing step 2, and so on up to card 5 at 18.2 showing
            // step 0.
            int __intPosZEndingPoint = Mathf.RoundToInt(p_step);
            float __pixelOffset = (float) (Mathf.RoundToInt(p_step) - p_step) * DistanceBetweenCards;
            
            // Large steps clamp the start index to 0. E.g. step 10.3 rounds to 10 with offset
            // −2.1, which places the cards at 2.1, 9.1 and so on, showing steps 10, 9 and so on.
            int __cardIndexStarting = Mathf.Clamp(_listTimeViewCardsInOrder.Count - 1 - __intPosZEndingPoint, 0, _listTimeViewCardsInOrder.Count - 1);

            for (int i = 0; i < _listTimeViewCardsInOrder.Count; i++)
            {
                // Redistribute cards
                if (i >= __cardIndexStarting)
                {
                    // The literal 7 equals DistanceBetweenCards.
                    _listTimeViewCardsInOrder[i].card.transform.localPosition = new Vector3(0, 0, (i - __cardIndexStarting) * 7 - __pixelOffset);

                    DateTime __newDate = _listTimeViewCardsInOrder[i].card.GetTimePeriodData()
                        .GetDateForEnvironmentStep(__intPosZEndingPoint - (i - __cardIndexStarting));

                    _listTimeViewCardsInOrder[i].card.SetCardDate(__newDate);
                    
                    _listTimeViewCardsInOrder[i].card.DisableStripedBackground();

                    _listTimeViewCardsInOrder[i].card.SetMinMaxScaling(_cardsMinScaling, _cardsMaxScaling);

                    float __alpha = 1f;
                    
                    // Cards at or in front of z 0.01 lose 0.275 per unit; e.g. z −2.8 gives 1 −
                    // 0.77 = 0.23. Cards beyond 10.5 fade to 0 at 42; e.g. z 18.2 gives about
                    // 0.76.
                    if (_listTimeViewCardsInOrder[i].card.transform.localPosition.z <= 0.01f)
                    {
                        __alpha -= -1 * _listTimeViewCardsInOrder[i].card.transform.localPosition.z * (1 - 0.725f);
                    }
                    else if (_listTimeViewCardsInOrder[i].card.transform.localPosition.z > DistanceBetweenCards * 3 / 2)
                    {
                        __alpha = Mathf.Clamp(1 - (_listTimeViewCardsInOrder[i].card.transform.localPosition.z - DistanceBetweenCards * 3 / 2) / (DistanceBetweenCards * 9 / 2), 0, 1);
                    }
                    
                    // Writes are skipped when both the new and the current alpha are 1, so fully
                    // visible cards are not touched on every frame.
                    if (__alpha != 1 || _listTimeViewCardsInOrder[i].card.GetAlpha() != 1)
                    {
                        _listTimeViewCardsInOrder[i].card.SetAlpha(__alpha);
                        _listTimeViewCardsInOrder[i].rendererFrameSelected.material.SetFloat("_Alpha", __alpha);
                    }
                }
                else
                {
                    // Cards in front of the start index keep their old date and position and are
                    // only made invisible, frame included.
                    _listTimeViewCardsInOrder[i].card.SetAlpha(0);
                    _listTimeViewCardsInOrder[i].rendererFrameSelected.material.SetFloat("_Alpha", 0);
                }
            }

            // This overload refreshes the frames at the end but never redraws card objects. The
            // frequency-reference overload does the opposite.
            EnableAndDisableCardsFrame();
        }
        
        /// <summary>
        /// Same layout and alpha rules as the other overload, but steps are read in
        /// p_analysisFrequencyStepReference; the weekly switch uses it to align in daily steps. It
        /// redraws every visible card's objects and skips DisableStripedBackground and the frame
        /// refresh.
        /// </summary>
        private void DragCards(float p_step, AnalysisFrequencyType p_analysisFrequencyStepReference)
        {
            int __intPosZEndingPoint = Mathf.RoundToInt(p_step);
            float __pixelOffset = (float) (Mathf.RoundToInt(p_step) - p_step) * DistanceBetweenCards;
            
            int __cardIndexStarting = Mathf.Clamp(_listTimeViewCardsInOrder.Count - 1 - __intPosZEndingPoint, 0,
                _listTimeViewCardsInOrder.Count - 1);

            for (int i = 0; i < _listTimeViewCardsInOrder.Count; i++)
            {
                Card __card = _listTimeViewCardsInOrder[i].card;
                Renderer __rendererFrameSelected = _listTimeViewCardsInOrder[i].rendererFrameSelected;
                
                // Redistribute cards
                if (i >= __cardIndexStarting)
                {
                    __card.transform.localPosition = new Vector3(0, 0, 
                        (i - __cardIndexStarting) * DistanceBetweenCards - __pixelOffset);

                    DateTime __newDate = __card.GetTimePeriodData().GetDateForEnvironmentStep( __intPosZEndingPoint - (i - __cardIndexStarting), p_analysisFrequencyStepReference);

                    __card.SetCardDate(__newDate);
                    
                    __card.SetMinMaxScaling(_cardsMinScaling, _cardsMaxScaling);

                    __card.UpdateCardObjectsRepresentation();
                    
                    float __alpha = 1f;
                    
                    if (__card.transform.localPosition.z <= 0.01f)
                    {
                        __alpha -= -1 * __card.transform.localPosition.z * (1 - 0.725f);
                    }
                    else if (__card.transform.localPosition.z > DistanceBetweenCards * 3 / 2)
                    {
                        __alpha = Mathf.Clamp(1 - (__card.transform.localPosition.z - DistanceBetweenCards * 3 / 2) / (DistanceBetweenCards * 9 / 2), 0, 1);
                    }
                    
                    if (__alpha != 1 || __card.GetAlpha() != 1)
                    {
                        __card.SetAlpha(__alpha);
                        __rendererFrameSelected.material.SetFloat("_Alpha", __alpha);
                    }
                }
                else
                {
                    __card.SetAlpha(0);
                    __rendererFrameSelected.material.SetFloat("_Alpha", 0);
                }
            }
        }
        
        /// <summary>
        /// Moves p_cardData one spacing in front of p_firstCard and gives it the next environment
        /// date. It returns false and changes nothing when there is no later date, that is when the
        /// lookup returns p_firstCard's own date.
        /// </summary>
        private bool SendCardToStart(TimeCardData p_cardData, TimeCardData p_firstCard)
        {
            DateTime __newCardDate =
                p_cardData.card.GetTimePeriodData().getNextEnvironmentDate(p_firstCard.card.GetCardDate(), _listTimeViewCards[0].card.GetAnalysisFrequency());

            if (p_firstCard.card.GetCardDate() != __newCardDate)
            {
                p_cardData.card.SetCardDate(__newCardDate);
                p_cardData.card.UpdateCardObjectsRepresentation();

                EnableAndDisableCardsFrame();

                p_cardData.card.transform.localPosition = new Vector3(
                    p_cardData.card.transform.localPosition.x,
                    p_cardData.card.transform.localPosition.y,
                    p_firstCard.card.transform.localPosition.z - DistanceBetweenCards);
                
                float __alpha = 1f;
                
                // Near the front the alpha loses 0.2 per unit of negative z, a gentler slope than
                // DragCards uses.
                if (p_cardData.card.transform.localPosition.z <= 0.01f)
                {
                    __alpha -= -1 * p_cardData.card.transform.localPosition.z * 0.2f;
                }
                if (__alpha != 1 || p_cardData.card.GetAlpha() != 1)
                {
                    p_cardData.card.SetAlpha(__alpha);
                    p_cardData.rendererFrameSelected.material.SetFloat("_Alpha", __alpha);
                }

                return true;
            }
            
            return false;
        }

        /// <summary>
        /// Moves p_cardData one spacing behind p_lastCard and gives it the previous environment
        /// date.
        /// </summary>
        private bool SendCardToEnd(TimeCardData p_cardData, TimeCardData p_lastCard)
        {
            DateTime __previousEnvironmentDate2 =
                p_lastCard.card.GetTimePeriodData().getPreviousEnvironmentDate(p_lastCard.card.GetCardDate(), _listTimeViewCards[0].card.GetAnalysisFrequency());
            
            // When there is no earlier date, the card is hidden instead and the method returns
            // false.
            if (p_lastCard.card.GetCardDate() == __previousEnvironmentDate2)
            {
                p_cardData.card.SetAlpha(0);
                return false;
            }
            
            p_cardData.card.SetCardDate(__previousEnvironmentDate2);
            p_cardData.card.UpdateCardObjectsRepresentation();

            p_cardData.card.transform.localPosition = new Vector3(
                p_cardData.card.transform.localPosition.x,
                p_cardData.card.transform.localPosition.y,
                p_lastCard.card.transform.localPosition.z + DistanceBetweenCards);

            float __alpha = 1f;
            
            if (p_cardData.card.transform.localPosition.z <= 0.01f)
            {
                __alpha -= -1 * p_cardData.card.transform.localPosition.z * 0.2f;
            }
            
            if (__alpha != 1 || p_cardData.card.GetAlpha() != 1)
            {
                p_cardData.card.SetAlpha(__alpha);
                p_cardData.rendererFrameSelected.material.SetFloat("_Alpha", __alpha);
            }
            
            return true;
        }
        
        /// <summary>
        /// Lays out the row at the fractional step, then makes the card showing the rounded step's
        /// date the main card and reports it. E.g. step 2.6 selects the card showing step 3, which
        /// sits at z −2.8.
        /// </summary>
        private void HandleOnDragMoveCardsByStep(float p_step)
        {
            DragCards(p_step);
            
            int __roundedStep = Mathf.RoundToInt(p_step);
            
            DateTime __roundedStepDate = _listTimeViewCardsInOrder[0].card.GetTimePeriodData().GetDateForEnvironmentStep(__roundedStep);
            // DragCards has just given some card the rounded step's date, so Find is expected to
            // match a card.
            Card __cardByDate = _listTimeViewCardsInOrder.Find(x => x.card.GetCardDate() == __roundedStepDate).card;

            _mainCardData = __cardByDate.GetCardData(true);
            
            onSelectCardToChangeTimePeriod?.Invoke(__cardByDate);
        }

        /// <summary>
        /// Only relays the choice; the card swap is started elsewhere through
        /// ChangeCurrentAnalysisFrequencyTypeTo.
        /// </summary>
        private void HandleOnChangeAnalysisFrequencyType(AnalysisFrequencyType p_analysisFrequencyType)
        {
            onChangeAnalysisFrequencyType?.Invoke(p_analysisFrequencyType);
        }
        
        /// <summary>
        /// Snaps to the nearest whole step over 0.2 s, moving both the cards and the slider handle.
        /// </summary>
        private void HandleOnFinishDragCards(float p_sliderCurrentStep, SliderModeType p_sliderModeType)
        {
            SliderModeType __sliderModeType = p_sliderModeType;
            
            _finishDragCardsTweenService.StartNewTween(p_sliderCurrentStep, Mathf.RoundToInt(p_sliderCurrentStep), 0.2f, EaseType.CUBIC_OUT, (float p_value) =>
                {
                    DragCards(p_value);
                    (canvas as TimePerspectiveCanvas).SetSliderHandlerStep(p_value);
                }, () =>
                {
                    // Only in SET_START_DATE and SET_TRADING_PERIOD does the card at the start
                    // index become the main card and business data get recalculated; e.g. step 2.6
                    // gives index 2, the front visible card. Other modes only snap.
                    if (__sliderModeType == SliderModeType.SET_START_DATE ||
                        __sliderModeType == SliderModeType.SET_TRADING_PERIOD)
                    {
                        int __intPosZEndingPoint = Mathf.RoundToInt(p_sliderCurrentStep);

                        int __cardIndexStarting = Mathf.Clamp(_listTimeViewCardsInOrder.Count - 1 - __intPosZEndingPoint, 0,
                            _listTimeViewCardsInOrder.Count - 1);

                        _mainCardData = _listTimeViewCardsInOrder[__cardIndexStarting].card.GetCardData(true);

                        UpdateCardsPeriod();
                    }
                }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }
        
        /// <summary>
        /// Only onDrag is attached. ClearTimeViewCardsAndDragListenerEvents must run on the same
        /// list before it is replaced, or the old cards keep their handlers.
        /// </summary>
        private void ListenCardEvents()
        {
            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                _listTimeViewCards[i].card.onDrag += HandlerCardDrag;
            }
        }

        /// <summary>
        /// Forwards taps to the strategy.
        /// </summary>
        private void HandleTapOnTimeViewCard(TapGesture p_tapEvent)
        {
            onStrategyTapCards?.Invoke(p_tapEvent);
        }
        
        /// <summary>
        /// Detects a quick left swipe on the front card, which enters the selected period.
        /// </summary>
        private void HandlerCardDrag(DragGesture p_dragGesture)
        {
            if (p_dragGesture.Phase == ContinuousGesturePhase.Updated)
            {
                // The dragged card is remembered from any update that has a selection, so later
                // updates without one still count.
                if (p_dragGesture.Selection != null)
                {
                    Card __card = p_dragGesture.Selection.GetComponent<Card>();
                    if (__card != null)
                    {
                        _cardDragged = __card;
                    }
                }

                // A swipe counts when the dragged card is within 3.5 of z 0, the gesture is under
                // 0.3 s old, it has moved more than 100 left and less than 15 vertically, a
                // strategy handler exists and the period is in bounds. E.g. 120 left and 10 up in
                // 0.2 s enters; the same move in 0.4 s does not.
                if (_cardDragged != null && _cardDragged.transform.localPosition.z > -DistanceBetweenCards / 2 &&
                    _cardDragged.transform.localPosition.z < DistanceBetweenCards / 2 &&
                    p_dragGesture.ElapsedTime < 0.3f && 
                    p_dragGesture.TotalMove.x < -100f && 
                    Mathf.Abs(p_dragGesture.TotalMove.y) < 15 && 
                    onStrategyEnterSelectedPeriod != null && 
                    !(canvas as TimePerspectiveCanvas).IsPeriodOutOfBounds())
                {
                    (canvas as TimePerspectiveCanvas).ClearSliderEvents();
                    // Slider and card listeners are cleared first, so later updates of the same
                    // swipe cannot trigger it again.
                    ClearTimeViewCardsAndDragListenerEvents();
                    onHintEvent?.Invoke(TimeViewHintEventType.SWIPE_SWIPE_LEFT_CARD);
                    
                    // In SIMULATE mode the reticle is hidden before entering, and on this path
                    // ATTEMPT_TO_ENTER_FRONT_VIEW is raised only outside SIMULATE mode.
                    if (BeltatoBackend.instance.CurrentMode == ModeType.SIMULATE)
                    {
                        (canvas as TimePerspectiveCanvas).HideTimeSliderReticle(() => EnterSelectedPeriodBySwipe());
                    }
                    else
                    {
                        EnterSelectedPeriodBySwipe();
                        onHintEvent?.Invoke(TimeViewHintEventType.ATTEMPT_TO_ENTER_FRONT_VIEW);
                    }
                    
                    return;
                }
            }
            // Forgets the dragged card when the gesture ends, so the next drag starts clean.
            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                _cardDragged = null;
            }
        }

        /// <summary>
        /// The swipe left has ended on the front card, which takes the player to the selected period.
        /// </summary>
        private void EnterSelectedPeriodBySwipe()
        {
            // The strategy delegate is invoked without a null check; both swipe handlers test it
            // before calling this method.
            onHintEvent?.Invoke(TimeViewHintEventType.SWIPE_SWIPE_LEFT_CARD_FINISHED);
            onHintEvent?.Invoke(TimeViewHintEventType.SWIPE_TO_SELECTED_PERIOD);
            onStrategyEnterSelectedPeriod();
        }

        /// <summary>
        /// Trackpad version of the swipe check, with the same thresholds applied to screen movement
        /// and UPDATE/FINISH phases. The card comes from the target transform.
        /// </summary>
        private void HandleTrackpadDragOnTimeCard(DragInfo p_dragInfo)
        {
            if (p_dragInfo.phase == GesturePhaseType.UPDATE)
            {
                Card __card = p_dragInfo.target.transform.GetComponent<Card>();
                if (__card != null)
                {
                    _cardDragged = __card;
                }

                if (_cardDragged != null && _cardDragged.transform.localPosition.z > -DistanceBetweenCards / 2 &&
                    _cardDragged.transform.localPosition.z < DistanceBetweenCards / 2 &&
                    p_dragInfo.timeSinceStart < 0.3f && 
                    p_dragInfo.screenTotalMovement.x < -100f &&
                    Mathf.Abs(p_dragInfo.screenTotalMovement.y) < 15 && 
                    onStrategyEnterSelectedPeriod != null && 
                    !(canvas as TimePerspectiveCanvas).IsPeriodOutOfBounds())
                {
                    (canvas as TimePerspectiveCanvas).ClearSliderEvents();
                    ClearTimeViewCardsAndDragListenerEvents();
                    onHintEvent?.Invoke(TimeViewHintEventType.SWIPE_SWIPE_LEFT_CARD);

                    // Unlike the touch path, SIMULATE mode here also raises
                    // ATTEMPT_TO_ENTER_FRONT_VIEW, after the reticle has been hidden.
                    if (BeltatoBackend.instance.CurrentMode == ModeType.SIMULATE)
                    {
                        (canvas as TimePerspectiveCanvas).HideTimeSliderReticle(() =>
						{
							EnterSelectedPeriodBySwipe();
							onHintEvent?.Invoke(TimeViewHintEventType.ATTEMPT_TO_ENTER_FRONT_VIEW);
						});
                    }
                    else
                    {
                        EnterSelectedPeriodBySwipe();
                        onHintEvent?.Invoke(TimeViewHintEventType.ATTEMPT_TO_ENTER_FRONT_VIEW);
                    }
                    return;
                }
            }
            if (p_dragInfo.phase == GesturePhaseType.FINISH)
            {
                _cardDragged = null;
            }
        }
        
        /// <summary>
        /// Only a card within half a spacing of z 0 reacts. After two frames it sets the canvas'
        /// selected boundary to the card's date, recalculates business data, refreshes the frames
        /// and pushes the periods to the canvas. A card outside the window calls back immediately.
        /// </summary>
        private void ClickCard(Card p_cardClicked, SliderModeType p_sliderModeType, Action p_callbackFinished)
        {
            if (p_cardClicked.transform.localPosition.z < DistanceBetweenCards / 2 && 
                p_cardClicked.transform.localPosition.z > -DistanceBetweenCards / 2)
            {
                Timer.WaitFrames(2, () =>
                {
                    AudioManager.instance.PlayTap();
                    
                    // The callback runs only when the clicked card is in _listTimeViewCards;
                    // otherwise it is never called.
                    for (int j = 0; j < _listTimeViewCards.Count; j++)
                    {
                        if (_listTimeViewCards[j].card == p_cardClicked)
                        {
                            onHintEvent?.Invoke(TimeViewHintEventType.SELECT_CARD);

                            SetSelectibleDate((this.canvas as TimePerspectiveCanvas).selectedDateType, _listTimeViewCards[j].card.GetCardDate());
                            UpdateCardsPeriod();
                            EnableAndDisableCardsFrame();

                            (this.canvas as TimePerspectiveCanvas).UpdateSelectedPeriod(GetTimePeriodsDictionary());
                            
                            p_callbackFinished?.Invoke();
                        }
                    }
                });
            }
            else
            {
                p_callbackFinished?.Invoke();
            }
        }
        
        /// <summary>
        /// Asks the backend to recalculate analysis-period business objects, then pushes the
        /// results into every card.
        /// </summary>
        private void UpdateCardsPeriod()
        {
            Dictionary<string, DateTime> __dictBoData = new Dictionary<string, DateTime>();
            List<PortfolioSerializedData> __listData = _mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);

            for (int i = 0; i < __listData.Count; i++)
            {
                // Maps each portfolio id to its earliest transaction date. Dictionary.Add throws
                // ArgumentException if two portfolios share an id.
                __dictBoData.Add(__listData[i].id, __listData[i].earliestTransactionDate);
            }

            // An unset analysis start becomes the first weekly environment date, at step 0. This
            // method requires an ANALYSIS entry.
            if (_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate == DateTime.MinValue)
            {
                _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate = _dictTimePeriods[TimePeriodType.ANALYSIS].dictListEnvironmentDates[AnalysisFrequencyType.WEEKLY][0];
                _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startStep = 0;
            }
            
            // Everything inside runs when the backend reports completion, so the cards keep their
            // old data until then.
            _backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, _dictTimePeriods, _mainCardData.listDataRequest, () =>
            {
                for (int i = 0; i < _listTimeViewCards.Count; i++)
                {
                    _listTimeViewCards[i].card.SetTimePeriod(_dictTimePeriods[TimePeriodType.ANALYSIS]);

                    foreach (var __keyValuePair in _backendBusinessObjectData.dictBusinessObjectVO)
                    {
                        BusinessObject.BusinessObjectType __businessObjectType = __keyValuePair.Key;
                        List<object> __boListVO = __keyValuePair.Value;
						
                        _listTimeViewCards[i].card.RecalculateBusinessObjectDataForType(__businessObjectType, DataContainerType.VALUE_OBJECT, __boListVO);
                    }
                    
                    _listTimeViewCards[i].card.RecalculateConnectorsDataForType(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, null, DataContainerType.VALUE_OBJECT);

                    // Each card's date is set again from its own refreshed card data.
                    _listTimeViewCards[i].card.SetCardDate(_listTimeViewCards[i].card.GetCardData(true).date);

                    // The scaling range is recomputed from the front card on every pass of the
                    // loop, and each card takes the latest range.
                    GetFirstCard().GetMinMaxScalingToFitBOsForAllSteps(out _cardsMinScaling, out _cardsMaxScaling);
                    _listTimeViewCards[i].card.SetMinMaxScaling(_cardsMinScaling, _cardsMaxScaling);
                }
                
                UpdateLastSelectedDatesDict();
                
                EnableAndDisableCardsFrame();
            }, new []{__dictBoData});
        }
        
        /// <summary>
        /// Scans from the deepest card forward and returns the first whose world z is below 3.5,
        /// which is the deepest card still inside the front window. E.g. for z −2.8, 4.2 and 11.2
        /// it returns the −2.8 card.
        /// </summary>
        public Card GetFirstCard()
        {
            for (int i = _listTimeViewCardsInOrder.Count - 1; i >= 0; i--)
            {
                if (_listTimeViewCardsInOrder[i].card.transform.position.z < DistanceBetweenCards / 2)
                {
                    return _listTimeViewCardsInOrder[i].card;
                }
            }
            
            // When every card is at 3.5 or deeper, the nearest card in the sorted list is
            // returned.
            return _listTimeViewCardsInOrder[0].card;
        }

        public float GetDistanceBetweenCards()
        {
            return DistanceBetweenCards;
        }

        /// <summary>
        /// Removes tap and drag handlers from the cards currently in _listTimeViewCards, and
        /// HandlerDrag from the listener. Removing a delegate that was never added does nothing for
        /// a C# event.
        /// </summary>
        private void ClearTimeViewCardsAndDragListenerEvents()
        {
            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                _listTimeViewCards[i].card.onTap -= HandleTapOnTimeViewCard;
                _listTimeViewCards[i].card.onDrag -= HandlerCardDrag;
            }
            
            dragGestureListener.onDrag -= HandlerDrag;
        }
        
        /// <summary>
        /// Covers only the change-view tweens and the two timers. The snap tween and the position
        /// tween lists are handled by their own callers.
        /// </summary>
        private void ClearTweensAndTimers()
        {
            _listChangeViewTweenService?.ForEach(n => n?.CancelTween());
            _listChangeViewTweenService?.Clear();
            
            _changeViewTimer?.Cancel();
            _waitForFadeTimer?.Cancel();
        }
        
        /// <summary>
        /// Unity's bool conversion treats both a null and a destroyed Renderer as false, so the
        /// frame is skipped in either case.
        /// </summary>
        private void EnableFrameCard(TimeCardData p_cardData, bool p_value)
        {
            if (p_cardData.rendererFrameSelected)
            {
                p_cardData.rendererFrameSelected.enabled = p_value;
            }
        }

        /// <summary>
        /// The selected card is the one being dragged or, failing that, the first in sorted order.
        /// Listeners, the snap tween and the canvas are cleared before the transition, and for a
        /// view other than FRONT_VIEW or GRAPH_VIEW the callback is never called.
        /// </summary>
        public override void ChangeToView(ViewType p_nextView, Action p_callbackFinish)
        {
            Card __draggedFirstCard = _cardDragged;

            if (__draggedFirstCard == null)
            {
                __draggedFirstCard = _listTimeViewCardsInOrder[0].card;
            }
            
            ClearTimeViewCardsAndDragListenerEvents();

            _finishDragCardsTweenService.CancelTween();
            
            canvas.Hide(true);
            
            AudioManager.instance.PlaySwipe();

            switch (p_nextView)
            {
                case ViewType.FRONT_VIEW:
                    
                    ChangeToFrontView(__draggedFirstCard, p_callbackFinish);
                    break;

                case ViewType.GRAPH_VIEW:
					
                    ChangeToGraphView(__draggedFirstCard, p_callbackFinish);
                    break;
            }
        }
        
        /// <summary>
        /// Fades all frames out over 0.3 s and hides the selected card's object texts. When the
        /// camera finishes, ticker texts fade in and the caller is notified.
        /// </summary>
        private void ChangeToFrontView(Card p_cardSelected, Action p_callbackFinish)
        {
            RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(1f, 0, 0.3f, EaseType.LINEAR, (float p_value) =>
                {
                    for (int i = 0; i < _listTimeViewCards.Count; i++)
                    {
                        _listTimeViewCards[i].rendererFrameSelected.material.SetFloat("_Alpha", p_value);
                    }
                },
                null);
            
            p_cardSelected.ChangeBusinessObjectTextsState(Card.BusinessObjectTextsShowType.HIDDEN);
      
            CameraManager.instance.PlayAnimation(CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_out), () =>
           {
               p_cardSelected.ChangeBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType.TICKER);
               p_callbackFinish?.Invoke();
           });
        }
        
        /// <summary>
        /// Lays one line object per step of the period behind the cards, then squeezes the lines
        /// between the two screen markers while the matching cards ride along and every card fades
        /// out.
        /// </summary>
        private void ChangeToGraphView(Card p_cardSelected, Action p_callbackFinish)
	    {
		    ClearTweensAndTimers();

		    _listChangeViewTweenService = new List<ITweenService>();
		    
		    CameraManager.instance.PlayAnimation(CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_graph_in));
		    
		    DateTime __cardDate = p_cardSelected.GetCardDate();

		    // The period end is the trading end when a trading period exists, and the analysis end
		    // otherwise.
		    DateTime __endDate = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;

		    if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING))
		    {
			    __endDate = _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate;
		    }
		    
            int __lengthEnd = 0;

            if (_listTimeViewCards[0].card.GetAnalysisFrequency() == AnalysisFrequencyType.DAILY)
            {
                __lengthEnd = (int)(__endDate - __cardDate).TotalDays;
            }
            else if (_listTimeViewCards[0].card.GetAnalysisFrequency() == AnalysisFrequencyType.WEEKLY)
            {
                __lengthEnd = (int)((__endDate - __cardDate).TotalDays / 7);
            }

            DateTime __startDate = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate;

            int __lengthStart = 0;
            
            if (_listTimeViewCards[0].card.GetAnalysisFrequency() == AnalysisFrequencyType.DAILY)
            {
                __lengthStart = (int)(__cardDate - __startDate).TotalDays;
            }
            else if (_listTimeViewCards[0].card.GetAnalysisFrequency() == AnalysisFrequencyType.WEEKLY)
            {
                __lengthStart = (int)((__cardDate - __startDate).TotalDays / 7);
            }

            _listGraphLineCards = new List<GameObject>();
            
            for (int i = 0; i < 
                __lengthStart + __lengthEnd + 1; i++)
            {
                GameObject __graphLineCard = Instantiate(prefabGraphCardLine);
                __graphLineCard.transform.parent = transform;
                __graphLineCard.transform.localPosition =
                    new Vector3(_listTimeViewCards[0].card.transform.localPosition.x,
                        _listTimeViewCards[0].card.transform.localPosition.y,
                        -(DistanceBetweenCards * __lengthEnd) + (DistanceBetweenCards * i));
			
                __graphLineCard.GetComponentInChildren<Renderer>().material.SetFloat("_Alpha", 0);
                
                _listGraphLineCards.Add(__graphLineCard);
            }

            List<Card> __listStandsForDateCard = new List<Card>();
            
            _listCardMovementPerspective = new List<CardBackPerspectiveData>();
            _listStartPositionLineGraph = new List<Vector3>();
            
            for (int i = 0; i < _listGraphLineCards.Count; i++)
            {
                float __targetPos =
                    Vector3.Lerp(
                        transformPositionStartScreenGraph.localPosition,
                        transformPositionEndScreenGraph.localPosition,
                        (float) (_listGraphLineCards.Count - 1 - i) / (_listGraphLineCards.Count - 1)).z;

                // Lines lengthEnd to lengthEnd + 5 carry card slots 0 to 5 by GetCardAtListIndex.
                // Each pairing is recorded so TweenCardsPosition can undo it.
                int __cardIndex = i - __lengthEnd;

                Card __card = null;
                
                if (__cardIndex >= 0 && __cardIndex < NumberOfCards)
                {
                    TimeCardData __timeCardData = GetCardAtListIndex(__cardIndex);
                    if (__timeCardData != null)
                    {
                        __card = __timeCardData.card;
                        
                        __listStandsForDateCard.Add(__card);

                        _listCardMovementPerspective.Add(new CardBackPerspectiveData(__cardIndex, i));
                    }
                }
                
                // Each line's position before the move is saved for the return from the graph.
                _listStartPositionLineGraph.Add(_listGraphLineCards[i].transform.localPosition);

                int __index = i;

                ITweenService __cardsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                __cardsTweenService.StartNewTween(_listGraphLineCards[i].transform.localPosition.z, __targetPos,
                    DurationAnimationLineMovement, EaseType.QUART_IN_OUT, (float p_value) =>
                    {
                        _listGraphLineCards[__index].transform.localPosition = new Vector3(
                            _listGraphLineCards[__index].transform.localPosition.x, 
                            _listGraphLineCards[__index].transform.localPosition.y, 
                            p_value);

                        if (__card != null)
                        {
                            // The card's world z follows the line's local z, and its x and y are
                            // copied from the card's local position.
                            __card.transform.position = new Vector3(
                                __card.transform.localPosition.x, 
                                __card.transform.localPosition.y, 
                            p_value);
                        }
                    }, null, TweenLoopType.NONE, UpdateTimeType.UPDATE);

                _listChangeViewTweenService.Add(__cardsTweenService);

            }

            // Cards riding a line fade out over 0.6 s and the others over 0.5 s, while the lines
            // fade in over 1 s.
            float __fadeDuration = 0.6f;
            float __fadeSeconds = 0;

            for (int i = 0; i < _listTimeViewCards.Count; i++)
            {
                float __fadeTime = __fadeDuration;
                
                if (!__listStandsForDateCard.Contains(_listTimeViewCards[i].card))
                {
                    __fadeTime = 0.5f;
                }
                
                int __index = i;
                ITweenService __cardsTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
                __cardsTweenService.StartNewTween(1, 0, __fadeTime, EaseType.CUBIC_IN, (float p_value) =>
                {
                    _listTimeViewCards[__index].card.SetAlpha(p_value);
                    _listTimeViewCards[__index].rendererFrameSelected.material.SetFloat("_Alpha", p_value);
                }, null, TweenLoopType.NONE, UpdateTimeType.UPDATE); 
                _listChangeViewTweenService.Add(__cardsTweenService);
            }
            
            ITweenService __graphTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            __graphTweenService.StartNewTween(0, 1, 1f, EaseType.LINEAR, (float p_value) =>
            {
                for (int i = 0; i < _listGraphLineCards.Count; i++)
                {
                    _listGraphLineCards[i].GetComponentInChildren<Renderer>().material.SetFloat("_Alpha", p_value);
                }
            }, null, TweenLoopType.NONE, UpdateTimeType.UPDATE);
            _listChangeViewTweenService.Add(__graphTweenService);
            
            // The caller is notified 0.1 s after the line movement ends.
            _changeViewTimer = Timer.WaitSeconds(DurationAnimationLineMovement + 0.1f, () =>
            {
                p_callbackFinish?.Invoke();
            });
	    }

        /// <summary>
        /// Places the camera at the last frame of the time view's entry animation without playing
        /// it.
        /// </summary>
        public override void SetCameraToStartPosition()
        {
            CameraManager.instance.SetAnimationToEndFrame(CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_in));
        }

        /// <summary>
        /// Forwards every setting to the canvas, which owns the slider.
        /// </summary>
        public void ShowTimePerspectiveSlider(TimePeriodVO p_currentTimePeriodVO, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, DateTime p_currentDate, SliderModeType p_sliderModeType, CompetitionHUDManager.TimeRangeType p_timeRangeType = CompetitionHUDManager.TimeRangeType.PORTFOLIO_INCEPTION)
        {
            (canvas as TimePerspectiveCanvas).ShowTimePerspectiveSlider(p_currentTimePeriodVO, p_dictTimePeriods, p_currentDate, p_sliderModeType, p_timeRangeType);
        }
        
        public void HideTimePerspectiveSlider()
        {
            (canvas as TimePerspectiveCanvas).HideTimePerspectiveSlider();
        }

        /// <summary>
        /// The canvas listens to its slider first; the finish relay is removed before being added,
        /// so it stays attached once.
        /// </summary>
        public void ListenTimeSliderEvents()
        {
            (canvas as TimePerspectiveCanvas).ListenSliderEvents();
            (canvas as TimePerspectiveCanvas).onHandlerDragMoveCardsFinish -= HandleSliderDragMoveCardsFinish;
            (canvas as TimePerspectiveCanvas).onHandlerDragMoveCardsFinish += HandleSliderDragMoveCardsFinish;
        }
        
        /// <summary>
        /// Detaches the slider and the finish relay together, the reverse of
        /// ListenTimeSliderEvents.
        /// </summary>
        public void ClearTimeSliderEvents()
        {
            (canvas as TimePerspectiveCanvas).ClearSliderEvents();
            (canvas as TimePerspectiveCanvas).onHandlerDragMoveCardsFinish -= HandleSliderDragMoveCardsFinish;
        }

        public void EnableDisableCanvasDateSliderHandler(bool p_enabled)
        {
            (canvas as TimePerspectiveCanvas).EnableDisableDateSliderHandler(p_enabled);
        }
        
        public void EnableDisableCanvasLeftSliderHandler(bool p_enabled)
        {
            (canvas as TimePerspectiveCanvas).EnableDisableLeftSliderHandler(p_enabled);
        }

        public void EnableDisableCanvasSliderButtonSelectCard(bool p_enabled)
        {
            (canvas as TimePerspectiveCanvas).EnableDisableSliderButtonSelectCard(p_enabled);
        }

        public void CanvasSliderChangeReticleColorToDisabled()
        {
            (canvas as TimePerspectiveCanvas).ChangeSliderReticleColorToDisabled();
        }
        
    
        /// <summary>
        /// Passes the step and mode on unchanged to onSliderHandlerDragMoveCardsFinish subscribers.
        /// </summary>
        private void HandleSliderDragMoveCardsFinish(float p_step, SliderModeType p_sliderModeType)
        {
            onSliderHandlerDragMoveCardsFinish?.Invoke(p_step, p_sliderModeType);
        }

        public float GetSliderCurrentStep()
        {
            return (canvas as TimePerspectiveCanvas).GetSliderCurrentStep();
        }

        public RectTransform GetSelectButtonRectTransform()
        {
            return (this.canvas as TimePerspectiveCanvas).GetSelectButtonRectTransform();
        }
        
        public void SetCanvasSliderArrowIndicatorAlpha(float p_alpha)
        {
            (this.canvas as TimePerspectiveCanvas).SetArrowIndicatorAlpha(p_alpha);
        }

        /* INTERNAL DATA CLASSES */

        private class TimeCardData : IComparable
        {
            public Card card;
            /// <summary>
            /// Null until CreateFrameSelected runs for this card.
            /// </summary>
            public Renderer rendererFrameSelected;

            /// <summary>
            /// Orders by local z, nearest first; List.Sort uses this for _listTimeViewCardsInOrder
            /// and in GetCardAtListIndex. Equal z compares as 0, and List.Sort is unstable, so tied
            /// cards may come out in either order.
            /// </summary>
            public int CompareTo(object p_otherCard)
            {
                TimeCardData __otherCardData = (TimeCardData) p_otherCard;

                if (this.card.transform.localPosition.z >
                    __otherCardData.card.transform.localPosition.z)
                {
                    return 1;
                }

                if (card.transform.localPosition.z < __otherCardData.card.transform.localPosition.z)
                {
                    return -1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Pairs a card slot, as used by GetCardAtListIndex, with the index of the graph line it
        /// rode into the graph.
        /// </summary>
        public class CardBackPerspectiveData
        {
            public int indexCard;
            public int indexLine;

            public CardBackPerspectiveData(int p_indexCard, int p_indexLine)
            {
                this.indexCard = p_indexCard;
                this.indexLine = p_indexLine;
            }
        }
        
        /// <summary>
        /// A date paired with a selected flag.
        /// </summary>
        public class SelectibleDateData
        {
            public DateTime date;
            public bool isSelected;
        }

        /// <summary>
        /// A drag value paired with the elapsed time at which it was recorded, the element type of
        /// _listDragRecordedData.
        /// </summary>
        private class DragData
        {
            public float elapsedTime;
            public float dragValue;

            public DragData(float p_elapsedTime, float p_dragValue)
            {
                this.elapsedTime = p_elapsedTime;
                this.dragValue = p_dragValue;
            }
        }
    }
}
