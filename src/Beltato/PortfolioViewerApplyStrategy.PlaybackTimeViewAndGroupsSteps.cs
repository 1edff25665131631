/*
 * Drives three steps of the portfolio viewer strategy: playback on the front view, card selection
 * on the time view, and group creation in the sandbox. Playback starts playforward and reacts to
 * slider drags. When the visible page changes it requests page data, and it picks the earlier-date
 * or latest-date step by comparing the card date with the last daily date. Card selection also
 * tracks a loaded page and a requested page, and entering a selected card moves to the front view.
 * Group creation puts the card in spatial tile form, sets axes by investment strategy and keeps a
 * static list of starting security groups. The playback step coordinates with download callbacks
 * through the strategy's _onFinishDownloadDataForDate and _isDownloadingDataForDate.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using Beltato.Backend.Connector.ResponseObject;
using UnityEngine;
using static Beltato.View;

namespace Beltato
{
    public partial class PortfolioViewerApplyStrategy : ApplyStrategy
    {
        private partial class StepFrontViewEarlierDate : Strategy.FrontViewStrategyStep
        {
        }
        
        /// <summary>
        /// Front-view playback step. It subscribes to slider and tap events while playforward runs,
        /// and it leaves for the earlier-date or latest-date step depending on the card date or on
        /// a failed download.
        /// </summary>
        private class StepFrontViewPlayback : Strategy.StrategyStep
        {
            private PortfolioViewerApplyStrategy _strategy;
            private FrontView _frontView;
            private FrontViewCanvas _frontViewCanvas;
            /// <summary>
            /// Page index whose data has finished loading; it is updated only by a successful page
            /// request.
            /// </summary>
            private int _currentPageIndex;
            /// <summary>
            /// Page index most recently asked for; it differs from _currentPageIndex while a
            /// request is pending.
            /// </summary>
            private int _requestedPageIndex;

            /// <summary>
            /// The casts require a PortfolioViewerApplyStrategy, a FrontView and a FrontViewCanvas,
            /// and throw InvalidCastException otherwise.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                _strategy = (PortfolioViewerApplyStrategy)p_strategy;
                _frontView = (FrontView)p_view;
                _frontViewCanvas = (FrontViewCanvas)_frontView.canvas;
                // The period dropdown stays locked for the whole step; Finish unlocks it.
                _frontView.SetCompetitionPeriodDropdownInteractable(false, true);
                
                // Plain assignment replaces any delegates already on the strategy's callback, so
                // this step's failure handler starts as the only one.
                _strategy._onFinishDownloadDataForDate = HandleOnFinishDownloadDataForPage;
                AttemptToStartPlayforward();
            }

            /// <summary>
            /// Resets both page indices to the visible page so no request counts as pending. It
            /// then hands three delegates to the front view. The first moves to the latest-date
            /// step with the play button disabled. The second wires the handlers and shows pause.
            /// The third restores gestures and the switch button, then runs HandleStopPlayforward.
            /// </summary>
            private void AttemptToStartPlayforward()
            {
                // Lateral gestures and the switch-form button are turned off here. They are turned
                // back on by the third delegate, a finished page request, or
                // HandleStopPlayforward.
                _frontView.EnablePeriodSliderBarInputs(true, true);
                _currentPageIndex = _frontView.GetMainCard().GetPageIndex(Card.RequestDataScope.VISIBLE_PAGE);
                _requestedPageIndex = _frontView.GetMainCard().GetPageIndex(Card.RequestDataScope.VISIBLE_PAGE);
                _strategy.TryEnableLateralTriggerGestures(_frontView, false);
                _strategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                _frontView.AttemptToStartPlayForward(delegate
                {
                    _frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                    _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                    ChangeStep(StepType.FRONTVIEW_LATEST_DATE);
                }, delegate
                {
                    // Removing before adding keeps each handler registered once, because this
                    // delegate runs again every time playforward restarts after a drag; removing
                    // an absent handler does nothing.
                    _frontView.onPeriodSliderValueChange -= HandleOnPeriodSliderValueChange;
                    _frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
                    _frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
                    // Tapping the main card and pressing the play button share one handler, which
                    // stops playback.
                    _frontView.onTapMainCard -= HandleonStrategyTapMainCardStopPlayback;
                    _frontView.onStrategyClickButtonPlay -= HandleonStrategyTapMainCardStopPlayback;
                    
                    _frontView.onPeriodSliderValueChange += HandleOnPeriodSliderValueChange;
                    _frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
                    _frontView.onPeriodSliderStartDragging += HandleOnPeriodSliderStartDragging;
                    _frontView.onTapMainCard += HandleonStrategyTapMainCardStopPlayback;
                    _frontView.onStrategyClickButtonPlay += HandleonStrategyTapMainCardStopPlayback;
                    
                    _frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);
                    _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
                    // Business object colliders are disabled while playing so taps on objects
                    // don't reach them.
                    _frontView.EnableCardBusinessObjectColliders(false);
                }, delegate
                {
                    _strategy.TryEnableLateralTriggerGestures(_frontView, true);
                    _strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                    HandleStopPlayforward();
                });
            }

            /// <summary>
            /// Drops the strategy callback and every handler added by the second playforward
            /// delegate, then re-enables the period dropdown.
            /// </summary>
            public override void Finish()
            {
                _strategy._onFinishDownloadDataForDate = null;
                _frontView.onTapMainCard -= HandleonStrategyTapMainCardStopPlayback;
                _frontView.onStrategyClickButtonPlay -= HandleonStrategyTapMainCardStopPlayback;
                _frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
                _frontView.onPeriodSliderValueChange -= HandleOnPeriodSliderValueChange;
                _frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
                _frontView.SetCompetitionPeriodDropdownInteractable(true, true);
            }

            private void HandleOnFinishDownloadDataForPage(bool p_requestSuccess)
            {
                // The callback stays set until Finish, so any download that fails during this step
                // changes the step. Callbacks added when dragging stops also receive the results.
                if (!p_requestSuccess)
                {
                    ChangeStep(StepType.FRONTVIEW_EARLIER_DATE);
                }
            }

            /// <summary>
            /// Beginning a drag stops playforward with no completion callback, so
            /// HandleStopPlayforward does not run and the step stays active while dragging.
            /// </summary>
            private void HandleOnPeriodSliderStartDragging(float p_currentStep, TimePeriodType p_timePeriodType)
            {
                _frontView.StopPlayforward();
            }

            /// <summary>
            /// Compares the visible page with the loaded and requested pages. Example: loaded 3,
            /// requested 3, slider reaches page 4, so page 4 is requested. If the slider then
            /// returns to 3 before 4 arrives, the page equals the loaded one but not the requested
            /// one, so pending requests are cancelled and requested becomes 3.
            /// </summary>
            private void HandleOnPeriodSliderValueChange(float p_currentStep, TimePeriodType p_timePeriodType)
            {
                Card currentCard = _frontView.GetMainCard();
                int newPageIndex = currentCard.GetPageIndex(Card.RequestDataScope.VISIBLE_PAGE);
                // The visible page is not the loaded one, so its data may need fetching.
                if (newPageIndex != _currentPageIndex)
                {
                    // Skips value changes that stay inside a page already requested, so one page
                    // triggers one request.
                    if (newPageIndex != _requestedPageIndex)
                    {
                        _requestedPageIndex = newPageIndex;
                        // This flag stays set until one of the two request callbacks runs or the
                        // request is stopped below. The stop-dragging handler reads it to decide
                        // whether to wait before starting playforward again.
                        _strategy._isDownloadingDataForDate = true;
                        _strategy.TryEnableLateralTriggerGestures(_frontView, false);
                        _strategy.RequestPageDataForPage(currentCard, _frontView.GetTimePeriodsDictionary(),
                            currentCard.GetPageIndex(Card.RequestDataScope.VISIBLE_PAGE),
                            delegate
                            {
                                // Uses the page captured when this request was made, which can
                                // differ from a page requested later.
                                _currentPageIndex = newPageIndex;
                                _strategy._isDownloadingDataForDate = false;
                                _frontView.CreateZoomKeyStepsForPeriod(false, true);
                                _frontView.UpdateCardObjectsRepresentation();
                                _strategy.TryEnableLateralTriggerGestures(_frontView, true);
                                // Reports success to every delegate on the callback, including a
                                // one-shot one added by the stop-dragging handler.
                                _strategy._onFinishDownloadDataForDate?.Invoke(true);
                            },
                            delegate
                            {
                                // On failure the view inputs return to the strategy's input
                                // setting and the failure is reported, which makes this step's
                                // handler move to the earlier-date step.
                                _frontView.EnableInputs(_strategy.inputsEnabled);
                                _strategy.TryEnableLateralTriggerGestures(_frontView, true);
                                _strategy._isDownloadingDataForDate = false;
                                _strategy._onFinishDownloadDataForDate?.Invoke(false);
                            });
                    }
                }
                else
                {
                    if (newPageIndex != _requestedPageIndex)
                    {
                        // Cancels every request under the COMPETE tag, not only the page request,
                        // and hides the loading indicator.
                        BeltatoBackend.instance.CompeteManager.StopAllAsyncRequest(CompeteConnector.TagType.COMPETE);
                        PersistentStaticCanvas.instance.StopLoadingIndicator();
                        _requestedPageIndex = newPageIndex;
                        // With the request cancelled, the stop-dragging handler no longer waits
                        // for a download.
                        _strategy._isDownloadingDataForDate = false;
                    }
                }

                // Runs on every slider change, whether or not a page request was made.
                _strategy.UpdateCardFormToCurrentPortfolio(_frontView);
                _frontView.UpdateCardObjectsRepresentation();
            }

            /// <summary>
            /// When the drag ends before the last daily date, playforward restarts. It restarts at
            /// once, or after the pending download succeeds. At or past that date the step becomes
            /// latest-date. The DAILY list must exist and be non-empty, or the lookup or index
            /// throws.
            /// </summary>
            private void HandleOnPeriodSliderStopDragging(float p_currentStep, TimePeriodType p_timePeriodType)
            {
                CardSerializedData data = _frontView.GetCardData();
                List<DateTime> dailyDates = data.timePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.DAILY];
                if (data.date.Ticks < dailyDates[dailyDates.Count - 1].Ticks)
                {
                    if (!_strategy._isDownloadingDataForDate)
                    {
                        AttemptToStartPlayforward();
                    }
                    else
                    {
                        // One-shot handler. It is declared as null first so the lambda can refer
                        // to itself and unsubscribe on its first call. On failure it only
                        // unsubscribes, and this step's own failure handler changes the step.
                        Action<bool> __callbackFinish = null;
                        __callbackFinish = delegate (bool p_success)
                        {
                            _strategy._onFinishDownloadDataForDate -= __callbackFinish;
                            if (p_success)
                            {
                                AttemptToStartPlayforward();
                            }
                        };
                        _strategy._onFinishDownloadDataForDate += __callbackFinish;
                    }
                }
                else
                {
                    ChangeStep(StepType.FRONTVIEW_LATEST_DATE);
                }
            }

            /// <summary>
            /// Restores inputs, gestures and a play-ready button, then picks the next step from the
            /// card date.
            /// </summary>
            private void HandleStopPlayforward()
            {
                CardSerializedData data = _frontView.GetCardData();
                _frontView.EnableInputs(_strategy.inputsEnabled);
                _strategy.TryEnableLateralTriggerGestures(_frontView, true);
                ((FrontViewCanvas)_frontView.canvas).ChangePlaybackButtonState(
                    FrontViewCanvas.PlaybackButtonState.ENABLED);
                ((FrontViewCanvas)_frontView.canvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType
                    .PLAY);
                List<DateTime> dailyDates = data.timePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.DAILY];
                // A card date strictly earlier than the last daily date means playback can still
                // advance, so the earlier-date step follows. Equal or later goes to the
                // latest-date step.
                if (data.date.Ticks < dailyDates[dailyDates.Count - 1].Ticks)
                {
                    ChangeStep(StepType.FRONTVIEW_EARLIER_DATE);
                }
                else
                {
                    ChangeStep(StepType.FRONTVIEW_LATEST_DATE);
                }
            }

            /// <summary>
            /// Inputs are disabled first so repeated taps can't start another stop.
            /// HandleStopPlayforward, run as the stop callback, restores them.
            /// </summary>
            private void HandleonStrategyTapMainCardStopPlayback()
            {
                _frontView.EnableInputs(false);
                _frontView.StopPlayforward(HandleStopPlayforward);
            }

            public override StepType GetStepType()
            {
                return StepType.FRONTVIEW_PLAYBACK;
            }
        }

        /// <summary>
        /// Time-view step where a card is chosen from the time slider. The selected card's page
        /// data must load before the user can enter that period in the front view.
        /// </summary>
        private class StepTimeViewSelectCard : Strategy.StrategyStep
        {
            private PortfolioViewerApplyStrategy _portfolioViewerApplyStrategy;
            private TimePerspectiveView _timePerspectiveView;
            /// <summary>
            /// Loaded page index; it changes only when page data for a selected card is
            /// recalculated successfully.
            /// </summary>
            private int _currentPageIndex;
            /// <summary>
            /// Last page index asked for; it differs from _currentPageIndex while a recalculation
            /// is pending.
            /// </summary>
            private int _requestedPageIndex;

            /// <summary>
            /// Sets up the time canvas for the main card's date. It records the main card's visible
            /// page as both loaded and requested, and subscribes to analysis frequency changes,
            /// which Finish removes.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                _portfolioViewerApplyStrategy = (PortfolioViewerApplyStrategy)p_strategy;
                _timePerspectiveView = (TimePerspectiveView)p_view;
                _timePerspectiveView.GetFirstCard().SetBusinessObjectCollidersEnabled(false);
                _timePerspectiveView.EnableDisableCanvasDateSliderHandler(true);
                _timePerspectiveView.ListenTimeSliderEvents();
                // Assigned with =, replacing any earlier handlers. Finish and
                // SetEnterSelectedPerdiodEnabled clear them the same way.
                _timePerspectiveView.onSelectCardToChangeTimePeriod = HandlerChangeSelectedCard;
                _timePerspectiveView.onStrategyEnterSelectedPeriod = HandlerEnterSelectedCard;
                _timePerspectiveView.ShowCanvas(
                    _timePerspectiveView.GetMainCardData().timePeriodVO,
                    _timePerspectiveView.GetTimePeriodsDictionary(),
                    _timePerspectiveView.GetMainCardData().date,
                    _portfolioViewerApplyStrategy._timeViewSliderModeType,
                    _portfolioViewerApplyStrategy.GetCompetitionTimeRangeType());
                _timePerspectiveView.UpdateTimePeriodsDict(_timePerspectiveView.GetMainCardData().date);
                _currentPageIndex = _timePerspectiveView.GetMainCardData().GetPageIndex(Card.RequestDataScope.VISIBLE_PAGE);
                _requestedPageIndex = _timePerspectiveView.GetMainCardData().GetPageIndex(Card.RequestDataScope.VISIBLE_PAGE);
                _timePerspectiveView.TryEnableAnalysisFrequencySwitcher(_timePerspectiveView.GetMainCardData().analysisFrequency);
                _timePerspectiveView.onChangeAnalysisFrequencyType += HandleOnChangeAnalysisFrequencyType;
            }

            /// <summary>
            /// Clears the selection callbacks and sets the date and left slider handlers back to
            /// enabled with full arrow alpha, whatever state they were left in.
            /// </summary>
            public override void Finish()
            {
                _timePerspectiveView.onSelectCardToChangeTimePeriod = null;
                _timePerspectiveView.onStrategyEnterSelectedPeriod = null;
                _timePerspectiveView.EnableDisableCanvasDateSliderHandler(true);
                _timePerspectiveView.EnableDisableCanvasLeftSliderHandler(true);
                _timePerspectiveView.SetCanvasSliderArrowIndicatorAlpha(1);
                _timePerspectiveView.HideAnalysisFrequencySwitcher();
                _timePerspectiveView.onChangeAnalysisFrequencyType -= HandleOnChangeAnalysisFrequencyType;
            }

            /// <summary>
            /// Hides the slider and blocks card selection while the new frequency's page data
            /// loads. On success the view switches frequency first. Only after that switch
            /// completes is the frequency stored in the current game's compete state and the slider
            /// shown again. On failure the switcher goes back to the first card's current
            /// frequency.
            /// </summary>
            private void HandleOnChangeAnalysisFrequencyType(AnalysisFrequencyType p_analysisFrequencyType)
            {
                _timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(false);
                _timePerspectiveView.HideTimePerspectiveSlider();
                _portfolioViewerApplyStrategy.RequestPageDataForFrequency(
                    _timePerspectiveView.GetFirstCard(),
                    _timePerspectiveView.GetTimePeriodsDictionary(),
                    p_analysisFrequencyType,
                    _portfolioViewerApplyStrategy.GetCompetitionTimeRangeType(), delegate
                    {
                        _timePerspectiveView.ChangeCurrentAnalysisFrequencyTypeTo(p_analysisFrequencyType,
                            _timePerspectiveView.GetFirstCard().GetCardData(), delegate
                            {
                                BeltatoBackend.instance.CurrentGame.Compete.currentAnalysisFrequencyType =
                                    p_analysisFrequencyType;
                                _timePerspectiveView.ShowTimePerspectiveSlider(
                                    _timePerspectiveView.GetMainCardData().timePeriodVO,
                                    _timePerspectiveView.GetTimePeriodsDictionary(),
                                    _timePerspectiveView.GetMainCardData().date,
                                    _portfolioViewerApplyStrategy._timeViewSliderModeType,
                                    _portfolioViewerApplyStrategy.GetCompetitionTimeRangeType());
                                _timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(true);
                            });
                    },
                    delegate
                    {
                        _timePerspectiveView.SetCurrentAnalysisFrequencySwitcherType(_timePerspectiveView
                            .GetFirstCard().GetAnalysisFrequency());
                        _timePerspectiveView.ShowTimePerspectiveSlider(
                            _timePerspectiveView.GetMainCardData().timePeriodVO,
                            _timePerspectiveView.GetTimePeriodsDictionary(),
                            _timePerspectiveView.GetMainCardData().date,
                            _portfolioViewerApplyStrategy._timeViewSliderModeType,
                            _portfolioViewerApplyStrategy.GetCompetitionTimeRangeType());
                        _timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(true);
                    });
            }

            /// <summary>
            /// Toggles the select button and the enter callback together, so entering a period
            /// can't fire while the card's page data is still loading.
            /// </summary>
            private void SetEnterSelectedPerdiodEnabled(bool p_isEnabled)
            {
                _timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(p_isEnabled);
                if (p_isEnabled)
                {
                    _timePerspectiveView.onStrategyEnterSelectedPeriod = HandlerEnterSelectedCard;
                }
                else
                {
                    _timePerspectiveView.onStrategyEnterSelectedPeriod = null;
                }
            }

            /// <summary>
            /// Follows the same loaded/requested page pattern as the playback slider. A new page
            /// locks entering and the daily and weekly buttons until recalculation finishes.
            /// Returning to the loaded page cancels pending COMPETE requests. Entering is
            /// re-enabled only after success or when the page is already loaded.
            /// </summary>
            private void HandlerChangeSelectedCard(Card p_card)
            {
                // The time periods dictionary follows the selected card's date before its page
                // index is read.
                _timePerspectiveView.UpdateTimePeriodsDict(p_card.GetCardDate());
                int newPageIndex = p_card.GetPageIndex(Card.RequestDataScope.VISIBLE_PAGE);
                if (newPageIndex != _currentPageIndex)
                {
                    if (newPageIndex != _requestedPageIndex)
                    {
                        _requestedPageIndex = newPageIndex;
                        SetEnterSelectedPerdiodEnabled(false);
                        _timePerspectiveView.SetAnalysisFrequencyButtonInteractable(false, AnalysisFrequencyType.DAILY);
                        _timePerspectiveView.SetAnalysisFrequencyButtonInteractable(false, AnalysisFrequencyType.WEEKLY);
                        _timePerspectiveView.RecalculatePageDataForCard(p_card, delegate
                            {
                                _timePerspectiveView.TryEnableAnalysisFrequencySwitcher(p_card.GetAnalysisFrequency());
                                _currentPageIndex = newPageIndex;
                                SetEnterSelectedPerdiodEnabled(true);
                            },
                            delegate
                            {
                                // Failure restores only the frequency switcher; _currentPageIndex
                                // and the enter button stay unchanged.
                                _timePerspectiveView.TryEnableAnalysisFrequencySwitcher(p_card.GetAnalysisFrequency());
                            });
                    }
                }
                else
                {
                    if (newPageIndex != _requestedPageIndex)
                    {
                        BeltatoBackend.instance.CompeteManager.StopAllAsyncRequest(CompeteConnector.TagType.COMPETE);
                        PersistentStaticCanvas.instance.StopLoadingIndicator();
                        _requestedPageIndex = newPageIndex;
                    }

                    // The selected card's page is already loaded, so entering is allowed
                    // immediately.
                    SetEnterSelectedPerdiodEnabled(true);
                }
            }

            /// <summary>
            /// Hides the time canvas and switches to the front view. Once the view change
            /// completes, it chooses the earlier-date or latest-date step by comparing the main
            /// card's date with the last DAILY environment date.
            /// </summary>
            private void HandlerEnterSelectedCard()
            {
                _timePerspectiveView.HideCanvas();
                ChangeView(ViewType.FRONT_VIEW, () =>
                {
                    CardSerializedData currentData = _timePerspectiveView.GetMainCardData();
                    List<DateTime> dailyDates =
                        currentData.timePeriodVO.dictListEnvironmentDates[AnalysisFrequencyType.DAILY];
                    if (currentData.date.Ticks < dailyDates[dailyDates.Count - 1].Ticks)
                    {
                        ChangeStep(StepType.FRONTVIEW_EARLIER_DATE);
                    }
                    else
                    {
                        ChangeStep(StepType.FRONTVIEW_LATEST_DATE);
                    }
                });
            }

            public override StepType GetStepType()
            {
                return StepType.TIMEVIEW_SELECT_CARD;
            }
        }

        private partial class StepSandboxCreateGroups : Strategy.StrategyStep
        {
            /// <summary>
            /// Static, so one list is shared by every instance of this step and survives between
            /// step runs. It is rebuilt only when Start receives true as its second argument.
            /// </summary>
            private static List<SecurityGroup> _listStartingSecurityGroups = new List<SecurityGroup>();

            private PortfolioViewerApplyStrategy _strategy;
            private SandboxView _sandboxView;
            private SandboxCreateGroupsState _createGroupsSandboxState;
            /// <summary>
            /// Time range received on entry, passed back when the switch-form button returns to
            /// equity selection.
            /// </summary>
            private CompetitionHUDManager.TimeRangeType _previousTimeRangeType;

            /// <summary>
            /// Expects p_args[0] as a TimeRangeType and p_args[1] as a bool. Fewer arguments throw
            /// IndexOutOfRangeException and other types throw InvalidCastException.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                _previousTimeRangeType = (CompetitionHUDManager.TimeRangeType)p_args[0];
                bool __updateStartingGroups = (bool)p_args[1];
                _strategy = (PortfolioViewerApplyStrategy)p_strategy;
                _sandboxView = (SandboxView)p_view;
                _createGroupsSandboxState = (SandboxCreateGroupsState)_sandboxView.currentSandboxStateInstance;
                // Sandbox inputs stay off until the axis change completes; the nested callback
                // restores them from the strategy's input setting.
                _sandboxView.EnableInputs(false);
                _strategy._genericCanvas.SetSwitchFormButtonCallback(HandleOnClickSwitchFormButton);
                _strategy._genericCanvas.ActivateSwitchFormButton(true);
                _createGroupsSandboxState.HideGroupHandlers();
                // Runs after the card reaches spatial tile form, either as the form-change
                // callback or directly when the card is already in that form.
                Action __callbackFormChanged = delegate
                {
                    // Risk and return are the axes for any investment strategy other than the
                    // three handled below.
                    Card.AxisValueType newAxisValueX = Card.AxisValueType.RISK;
                    Card.AxisValueType newAxisValueY = Card.AxisValueType.RETURN;
                    
                    switch (((Portfolio)_sandboxView.GetMainCard().GetActivePortfolioObject())
                        .GetPortfolioData().investmentStrategy)
                    {
                        case StrategyType.MOMENTUM:
                            newAxisValueX = Card.AxisValueType.CORRELATION;
                            newAxisValueY = Card.AxisValueType.SLOPE;
                            break;
                        case StrategyType.VALUE_INVESTING:
                            newAxisValueX = Card.AxisValueType.EARNINGS_TO_PRICE;
                            newAxisValueY = Card.AxisValueType.BOOK_TO_MARKET;
                            break;
                        case StrategyType.ACCRUAL:
                            newAxisValueX = Card.AxisValueType.EARNINGS_TO_PRICE;
                            newAxisValueY = Card.AxisValueType.ACCRUAL;
                            break;
                    }

                    // Starting groups are captured before the axes change, from the card's current
                    // securities.
                    if (__updateStartingGroups)
                    {
                        UpdateStartingGroups();
                    }
                    _sandboxView.ChangeCardAxisValueTypes(newAxisValueX, newAxisValueY, delegate
                    {
                        _createGroupsSandboxState.ShowGroupHandlers();
                        _sandboxView.GetMainCard().SetReactionStatePerSecurityType(Security.SecurityType.EQUITY, false);
                        // NONE remains the complement for strategies without a specific graphic.
                        Card.EquityGraphicComplementType complementType = Card.EquityGraphicComplementType.NONE;
                        switch (((Portfolio)_sandboxView.GetMainCard().GetActivePortfolioObject()).GetPortfolioData().investmentStrategy)
                        {
                            case StrategyType.MOMENTUM:
                                complementType = Card.EquityGraphicComplementType.SLOPE;
                                break;
                            case StrategyType.VALUE_INVESTING:
                                complementType = Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET;
                                break;
                            case StrategyType.ACCRUAL:
                                complementType = Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL;
                                break;
                        }

                        // Requires a TRADING entry in the time periods dictionary, or the indexer
                        // throws.
                        _sandboxView.ChangeCardEquitiesGraphicComplementState(complementType,
                            true, _sandboxView.GetTimePeriodsDictionary()[TimePeriodType.TRADING],
                            DataContainerType.PAGE_DATA);
                        _sandboxView.UpdateCardObjectsRepresentation();
                        // Subscribed only after the axis change, so the hold gesture does nothing
                        // earlier; Finish removes it.
                        _sandboxView.onHoldFingerOnMainCard += HoldFingerToFrontView;
                        _sandboxView.EnableInputs(p_strategy.inputsEnabled);
                    });
                };
                if (_sandboxView.GetCardCurrentForm() != FormType.SPATIAL_TILE)
                {
                    _sandboxView.ChangeCardForm(FormType.SPATIAL_TILE, __callbackFormChanged);
                }
                else
                {
                    __callbackFormChanged();
                }
                // The switch-form button is enabled right away, while card inputs wait for the
                // axis callback.
                _strategy._genericCanvas.EnableSwitchFormButtonInputs(true);
            }

            /// <summary>
            /// Refills the static list with every security of type SECURITY_GROUP on the main card,
            /// in card order. The cast relies on that type meaning the object is a SecurityGroup.
            /// </summary>
            void UpdateStartingGroups()
            {
                _listStartingSecurityGroups.Clear();
                List<Security> listSecurities =
                    _sandboxView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject
                        .BusinessObjectType.SECURITY);
                for (int i = 0; i < listSecurities.Count; i++)
                {
                    if (listSecurities[i].GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                    {
                        _listStartingSecurityGroups.Add((SecurityGroup)listSecurities[i]);
                    }
                }
            }

            public override void Finish()
            {
                _strategy._genericCanvas.ActivateSwitchFormButton(false);
                _sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;
            }

            /// <summary>
            /// Disables the button before changing step so a second click can't request the change
            /// again.
            /// </summary>
            private void HandleOnClickSwitchFormButton()
            {
                _strategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                ChangeStep(StepType.SELECT_EQUITIES, _previousTimeRangeType);
            }

            /// <summary>
            /// After the circular transition, this gathers the card's collection state: group
            /// history, filter state, a copy of the starting groups, compare state and group rule.
            /// That data goes both to the new view and to the earlier-date step with
            /// CUSTOM_ANALYSIS.
            /// </summary>
            private void HandleHoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                _sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, delegate
                {
                    CardSerializedCollectionData collectionData = p_card.GetSerializedCollectionData();
                    collectionData.generatedSecurityGroupsHistory = SandboxHistoricCollectionState.GenerateCurrentSecurityGroupsHistory(_sandboxView);
                    // The casts assume the card returns a PortfolioFilterState and a
                    // CompareSandboxCollectionState, and throw InvalidCastException otherwise.
                    collectionData.filterState = (PortfolioFilterState)p_card.ExtractPortfolioFilterState();
                    // This stores a copy of the static list, so rebuilding the list later does not
                    // change the saved collection data.
                    collectionData.startingSecurityGroups = new List<SecurityGroup>(_listStartingSecurityGroups);
                    collectionData.comparePortfolioState = (CompareSandboxCollectionState)p_card.GetSerializedCompareState();
                    collectionData.groupRule = p_card.timePerspectiveSlider.targetGroupRuleType;
                    ChangeView(ViewType.FRONT_VIEW, delegate
                    {
                        ChangeStep(StepType.FRONTVIEW_EARLIER_DATE, collectionData, GroupingSecuritiesStageType.CUSTOM_ANALYSIS);
                    }, new HistoryCollectionPortfolioData(collectionData));
                });
            }
           
            public override Strategy.StepType GetStepType()
            {
                return StepType.SANDBOX_CREATE_GROUPS;
            }
        }
    }
}
