/*
 * Base for every front-view step, giving typed access to the front view, its canvas and the main
 * card, plus the machinery those steps share. Transaction settings decide how a tapped business
 * object's info card opens and which grids, buttons and tile events it allows. The tap handler
 * then wires the open, start-close and finish-close handlers, which reapply those settings and
 * pick hints from the timeline progress. A separate group drives the play/pause button and
 * playback, keeping one button handler subscribed. A right swipe records traded securities and
 * leverage on the strategy before moving to the time perspective view, where later steps read
 * them.
 */
using System;
using System.Collections.Generic;

namespace Beltato
{
    public partial class ExperimentStrategy
    {
        public class FrontViewExperimentStep : ViewStrategyStep
        {
            /// <summary>
            /// Null if the bound view is not a FrontView.
            /// </summary>
            protected FrontView _view => base._view as FrontView;
            protected FrontViewCanvas _canvas => base._canvas as FrontViewCanvas;
            protected Card _mainCard => _view.GetMainCard();

            /// <summary>
            /// Playback progress from 0 to 1, written by subclass slider handlers; the info card
            /// handlers read it to choose hints.
            /// </summary>
            protected float _timelineProgress;
            /// <summary>
            /// The settings that the tap and info card handlers read; set through
            /// SetTransactionEnabled.
            /// </summary>
            TransactionSecuritySettings _transactionSecuritySettings;

            public FrontViewExperimentStep()
            {
            }

            public FrontViewExperimentStep(int p_hintOffest) : base(p_hintOffest)
            {
            }

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view);
                // Caches the active portfolio for CheckLeverageTrade and the securities for the
                // substep fade in StartSubSteps.
                _portfolioBO = _view.GetCardActivePortfolio();
                _securities = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);

                _view.SetMainCardGestureLocked(false);
                _view.SetMainCardInputs(true);
            }

            public virtual void AdjustMinMaxScalingForMainCard(float p_adjustmentPercent = 0.14f) // For adjusting MinMax
            {
                _mainCard.GetMinMaxScalingToFitBOsForAllSteps(out var min, out var max);
                // Lowers only the bottom of the scale by a share of the range. For example, min.y
                // 100, max.y 200 and 0.14 give 14, so the minimum becomes 86 and the maximum stays
                // 200.
                float adjustment = (max.y - min.y) * p_adjustmentPercent;
                _mainCard.SetMinMaxScaling(new UnityEngine.Vector2(min.x, min.y - adjustment), new UnityEngine.Vector2(max.x, max.y));
            }

            public override void Finish()
            {
                // The base Finish hides hints and clears tap listening before the handlers below
                // are removed.
                base.Finish();
                _view.onTapMainCard -= PauseOnTapHandler;
                _view.onTapMainCardBusinessObject -= HandleTapOnBusinessObject;
                _view.onFinishedOpenInfoCard -= HandleFinishedOpenInfoCard;
                _view.onLongTilesChanged -= HandleTilesChanged;
                _view.onShortTilesChanged -= HandleTilesChanged;
                _view.onFinishedCloseInfoCard -= HandleFinishCloseInfoCard;

                // The current info card may also hold the open handler, so it is removed there as
                // well.
                if (_view.GetCurrentInfoCard() != null)
                {
                    _view.GetCurrentInfoCard().onFinishedOpenInfoCard -= HandleFinishedOpenInfoCard;

                }

                ClearPlaybackButtonEvents();
            }

            protected void SetAllInputs(bool p_cardinput = false, bool p_frontView = false, bool p_periodSlider = false, bool p_lateralTriggersGestures = false, bool p_cardBusinessObjects = false, bool p_cardConnectors = false,
            bool p_portfolioHierarachy = false)
            {
                // Every flag defaults to false, so any input not named in a call is switched off.
                _view.SetMainCardInputs(p_cardinput);
                _view.EnableInputs(p_frontView);
                _view.EnablePeriodSliderBarInputs(p_periodSlider);
                _view.EnableLateralTriggersGestures(p_lateralTriggersGestures);
                _view.EnableCardBusinessObjectColliders(p_cardBusinessObjects);
                _view.EnableCardConnectorColliders(p_cardConnectors);
                _view.EnablePortfolioHierarchyInputs(p_portfolioHierarachy);
            }

            protected void SetAllVisibility(bool p_playbackButton = false, bool p_periodSliderBar = false, bool p_timePeriodHUD = false, bool p_dateTimeText = false, bool p_dateRangeHUD = false, bool p_doneButton = false, bool p_toggleButtons = false)
            {
                // As with SetAllInputs, any element not named in a call is hidden.
                _canvas.SetPlaybackButtonVisibility(p_playbackButton);
                _canvas.SetPeriodSlideBarVisibility(p_periodSliderBar);
                _canvas.SetTimePeriodHUDVisibility(p_timePeriodHUD);
                _canvas.SetDateTimeTextVisibility(p_dateTimeText);
                _canvas.SetDateRangeHUDVisibility(p_dateRangeHUD);
                _canvas.SetDoneButtonVisibility(p_doneButton);
                _view.SetToggleButtonsVisibility(p_toggleButtons);
            }

            protected void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                // If the circular transition completes, HandleOnFinishTransitionToSandbox switches
                // to the sandbox view.
                _view.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, HandleOnFinishTransitionToSandbox);
            }

            protected virtual void HandleOnFinishTransitionToSandbox()
            {
                // The sandbox starts in its create-groups state; only after the view change does
                // the substep end, the hold handler go and the next step start.
                ChangeView(View.ViewType.SANDBOX_VIEW, () =>
                {
                    FinishSubStep();
                    _view.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
                    ChangeStep(GetNextStep());
                }, SandboxState.SandboxStateType.CREATE_GROUPS);
            }

            protected void SetTransactionEnabled(TransactionSecuritySettings p_settings)
            {
                // Null falls back to the defaults, which allow everything. The handler is removed
                // before it is added, so it is subscribed once.
                _transactionSecuritySettings = p_settings ?? TransactionSecuritySettings.DefaultTransactionSecuritySettings;
                _view.onTapMainCardBusinessObject -= HandleTapOnBusinessObject;
                _view.onTapMainCardBusinessObject += HandleTapOnBusinessObject;
            }

            protected void SetTransactionDisabled()
            {
                _view.onTapMainCardBusinessObject -= HandleTapOnBusinessObject;
            }

            protected void ApplySecurityTransactionSettingsToInfoCard(TransactionSecuritySettings p_settings)
            {
                bool allowLongTransaction = p_settings._allowLongTransaction;
                bool allowShortTransaction = p_settings._allowShortTransaction;
                bool allowCloseButtonTransaction = p_settings._allowCloseButtonTransaction;
                bool allowConfirmWithoutInvesting = p_settings._allowConfirmWithoutInvesting;

                // Only security info cards are adjusted; with any other card the ?. calls do
                // nothing, but tile listening and close-button input are still set.
                SecurityInfoCard securityInfoCard = _view.GetCurrentInfoCard() as SecurityInfoCard;
                securityInfoCard?.SetLongGridVisibility(allowLongTransaction);
                securityInfoCard?.SetShortGridVisibility(allowShortTransaction);
                // Restriction triggers are activated for each direction that is not allowed.
                securityInfoCard?.ActivateRestrictionTriggers(!allowLongTransaction, !allowShortTransaction);

                // Tile changes are followed only for the directions that are allowed.
                _view.onLongTilesChanged -= HandleTilesChanged;
                _view.onShortTilesChanged -= HandleTilesChanged;
                if (allowLongTransaction)
                {
                    _view.onLongTilesChanged += HandleTilesChanged;
                }

                if (allowShortTransaction)
                {
                    _view.onShortTilesChanged += HandleTilesChanged;
                }

                _view?.SetInfoCardInput(allowCloseButtonTransaction);

                if (allowConfirmWithoutInvesting)
                {
                    // The button state uses the edit condition stored in
                    // _transactionSecuritySettings, not the one in p_settings.
                    securityInfoCard?.EnableConfirmButton(!_transactionSecuritySettings._canInvestCondition());
                }
                else
                {
                    securityInfoCard?.DisableConfirmButton();
                }
            }

            // ----- Event handling ------
            protected virtual void HandleTapOnBusinessObject(BusinessObject p_businessObject)
            {
                // Edit mode follows the current edit condition; the info card handlers are then
                // re-subscribed once each.
                OpenInfoCardForBusinessObject(p_businessObject, _transactionSecuritySettings._canInvestCondition());
                _view.onFinishedOpenInfoCard -= HandleFinishedOpenInfoCard;
                _view.onFinishedCloseInfoCard -= HandleFinishCloseInfoCard;
                _view.onStartCloseInfoCard -= HandleStartCloseInfoCard;

                _view.onFinishedOpenInfoCard += HandleFinishedOpenInfoCard;
                _view.onFinishedCloseInfoCard += HandleFinishCloseInfoCard;
                _view.onStartCloseInfoCard += HandleStartCloseInfoCard;

                // Portfolio cards skip the security settings.
                if (p_businessObject.GetBusinessObjectType() != BusinessObject.BusinessObjectType.PORTFOLIO)
                {
                    ApplySecurityTransactionSettingsToInfoCard(_transactionSecuritySettings);
                }
            }

            protected virtual void HandleStartCloseInfoCard(InfoCard.InfoCardType p_cardType)
            {
                // One-shot: the handler removes itself the first time closing starts.
                _view.onStartCloseInfoCard -= HandleStartCloseInfoCard;
            }

            protected virtual void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
            {
                // Settings are reapplied once the card has finished opening. The handler removes
                // itself, so the next tap subscribes it again.
                ApplySecurityTransactionSettingsToInfoCard(_transactionSecuritySettings);
                _view.onFinishedOpenInfoCard -= HandleFinishedOpenInfoCard;

                // Editable cards keep their hints. Read-only cards show the hints whose interval
                // contains 0 while playback is part-way, and hide all hints otherwise.
                if (_transactionSecuritySettings._canInvestCondition())
                {
                    return;
                }

                if (_timelineProgress > 0f && _timelineProgress < 1f)
                {
                    ShowHintForStepValue(0f);
                }
                else
                {
                    HideAllHints();
                }
            }

            protected virtual void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
            {
                // True only for progress strictly between 0 and 1. For example, 0.5 re-enables
                // slider input and shows the hints for 0.5; 1 shows the yellow hint again; 0
                // leaves slider input off and shows nothing.
                bool transactionIsFinished = _timelineProgress > 0f && _timelineProgress < 1f;
                _view.onFinishedCloseInfoCard -= HandleFinishCloseInfoCard;
                _canvas.EnablePeriodSliderInputs(transactionIsFinished);

                if (transactionIsFinished)
                {
                    ShowHintForStepValue(_timelineProgress);
                }
                else if (_timelineProgress >= 1f)
                {
                    ShowHint(HintSettings.DefaultHintYellow().AutoIncrementOnShow(false));
                }
            }

            protected virtual void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
            {
                // Only matters when confirming without investing is forbidden: owning at least one
                // tile enables the confirm button, and owning none disables it.
                if (!_transactionSecuritySettings._allowConfirmWithoutInvesting)
                {
                    if (p_currentOwnedTiles > 0)
                    {
                        (_view.GetCurrentInfoCard() as SecurityInfoCard)?.EnableConfirmButton(false);
                    }
                    else
                    {
                        (_view.GetCurrentInfoCard() as SecurityInfoCard)?.DisableConfirmButton();
                    }
                }
            }

            // ----- others ------
            protected override void OpenInfoCardForBusinessObject(BusinessObject p_businessObject, bool p_editMode)
            {
                // Securities and positions pass the strategy's leverage multiplier getter.
                // Portfolios open the compete card with edit mode in COMPETE mode and the plain
                // card otherwise. Other types open nothing.
                switch (p_businessObject.GetBusinessObjectType())
                {
                    case BusinessObject.BusinessObjectType.SECURITY:
                        _view.OpenInfoCardForSecurity((Security)p_businessObject, p_editMode, _strategy.GetLeverageMultiplier);
                        break;

                    case BusinessObject.BusinessObjectType.POSITION:
                        _view.OpenSecurityInfoCardForPosition((Position) p_businessObject, p_editMode, _strategy.GetLeverageMultiplier);
                        break;

                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        if (_strategy.ModeType == ModeType.COMPETE)
                        {
                            _view.OpenInfoCardForCompetePortfolio((Portfolio) p_businessObject, p_editMode);
                        }
                        else
                        {
                            _view.OpenInfoCardForPortfolio((Portfolio) p_businessObject);
                        }

                        break;
                }
            }

            // Gesture Handling
            protected virtual void HandleOnStrategyRightSwipeMainCard()
            {
                // Positions and leverage are recorded before the view change, because the time
                // perspective and graph steps read _listOfSecuritiesWithTransactionsGains and
                // _hasLeveraged.
                HintManager.instance.HideAndDestroyAllHints();

                RegisterSecuritiesWithTransactionGains();
                CheckLeverageTrade();

                ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, 
                    () =>
                {
                    NextSubstep();
                }, 
                TimePerspectiveViewRules.CardSelectionRules.SELECT_AS,
                TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
            }

            /// <summary>
            ///     Registers the securities that have a position on the main card.
            /// </summary>
            public virtual void RegisterSecuritiesWithTransactionGains()
            {
                foreach (Position position in _mainCard.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION))
                {
                    // The security is looked up by the position's unique id; positions without a
                    // matching security are skipped.
                    BusinessObject security = _mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, position.GetUniqueID());
                    if (security != null)
                    {
                        _strategy._listOfSecuritiesWithTransactionsGains.Add(security.GetUniqueID());
                    }
                }
            }

            protected void ShowCircleHintForGrid(DirectionType p_direction)
            {
                // Requires the open info card to be a SecurityInfoCard; the fixed key CIRCLE_1 is
                // shared with HideCircleHint.
                UnityEngine.Vector3 gridCenterPosition = GetGridManagerForCurrentCard<IGridManagerElementsAcessor>(p_direction).CursorPosition;
                HintManager.instance.ShowNewCircleOutlineHintAtWorldPosition("CIRCLE_1", 100f, gridCenterPosition, _yellowHintOptions);
            }

            protected void HideCircleHint()
            {
                HintManager.instance.HideTargetHint("CIRCLE_1");
            }

            private T GetGridManagerForCurrentCard<T>(DirectionType p_direction) where T : IGridManager
            {
                IGridManager result;
                SecurityInfoCard infoCard = _view.GetCurrentInfoCard() as SecurityInfoCard;

                if (p_direction == DirectionType.LONG)
                    result = infoCard.GetLongGridManager<T>();
                else
                    result = infoCard.GetShortGridManager<T>();

                return (T)result;
            }

            /// <summary>
            /// Sets _hasLeveraged when the larger of the absolute long and short book value at the
            /// card's current step exceeds initial cash plus realised gains at that step.
            /// </summary>
            private void CheckLeverageTrade()
            {
                // Check for leverage
                List<Position> list = _mainCard.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
                float agregatedLongsValue = 0f;
                float agregatedShortsValue = 0f;
                float totalLeverage;

                if (_portfolioBO != null)
                {
                    for (int j = 0; j < _portfolioBO.GetPortfolioData().listBookValue.Count; j++)
                    {
                        // Only the iteration for the card's current rounded step adds anything;
                        // when the portfolio has fewer book values than that step, both sums stay
                        // 0.
                        if (j != _mainCard.GetCardRoundedCurrentStepInPeriod()) continue;
                        agregatedLongsValue = 0;
                        agregatedShortsValue = 0;

                        for (int i = 0; i < list.Count; i++)
                        {
                            // Every position that is not LONG at that step counts toward the short
                            // sum.
                            if (list[i].GetPositionData().listPositionType[j] == DirectionType.LONG)
                            {
                                agregatedLongsValue += list[i].GetPositionData().listBookValue[j];
                            }
                            else
                            {
                                agregatedShortsValue += list[i].GetPositionData().listBookValue[j];
                            }
                        }
                    }
                }

                // For example, longs of 150000 and shorts of -20000 give 150000. With initial cash
                // of 100000 and realised gains of 0 at that step, 100000 < 150000, so
                // _hasLeveraged is set.
                totalLeverage = UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(agregatedLongsValue), UnityEngine.Mathf.Abs(agregatedShortsValue));
                if (_portfolioBO != null && _portfolioBO.GetPortfolioData().listInitialCash[_mainCard.GetCardRoundedCurrentStepInPeriod()] + _portfolioBO.GetPortfolioData().listRealizedGains[_mainCard.GetCardRoundedCurrentStepInPeriod()] < totalLeverage)
                {
                    _strategy._hasLeveraged = true;
                }
            }

            public void PlayPeriodSlider()
            {
                // The button shows play but stays disabled until OnTimelinePlayStart turns it into
                // an enabled pause button.
                _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                // OnTimelinePlayStart is passed as the start callback; the finish callback leads
                // to OnTimelinePlayFinish.
                _view.AttemptToStartPlayForward(() =>
                {
                    OnTimelinePlayFinish();
                }, OnTimelinePlayStart);
            }

            /// <summary>
            ///     Invoked when the timeline playback starts.
            /// </summary>
            protected virtual void OnTimelinePlayStart()
            {
                // While playing, a tap on the main card pauses; removing before adding keeps a
                // single subscription.
                _view.onTapMainCard -= PauseOnTapHandler;
                _view.onTapMainCard += PauseOnTapHandler;

                ListenPlaybackButton(false);
                _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);
                _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
            }

            /// <summary>
            ///     Invoked when the timeline playback finishes.
            /// </summary>
            protected virtual void OnTimelinePlayFinish()
            {
                _view.onTapMainCard -= PauseOnTapHandler;
                _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            }

            public void StopPeriodslider(bool p_isDragging = false, bool p_finishedSlider = false)
            {
                // The button shows pause and stays disabled until the view reports the stop;
                // OnTimelinePlayStopped then restores it.
                ClearPlaybackButtonEvents();
                _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);
                _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                _view.StopPlayforward(() =>
                {
                    OnTimelinePlayStopped(p_finishedSlider);
                }, p_isDragging);
            }

            protected virtual void OnTimelinePlayStopped(bool p_finishedSlider)
            {
                _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                // When the slider has finished, the button stays disabled and no handler is
                // subscribed.
                if (!p_finishedSlider)
                {
                    _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
                    ListenPlaybackButton(true);
                }
            }

            /// <summary>
            ///     Invoked when the view's <see cref="FrontView.onStrategyClickButtonPlay" /> action is invoked.
            /// </summary>
            protected virtual void TapPlayButtonHandler()
            {
                // Dynamic scaling is reactivated only when playing from the very start; resuming
                // part-way cancels it.
                EnableDynamicScale(_timelineProgress == 0f);
                _view.onStrategyClickButtonPlay -= TapPlayButtonHandler;
                PlayPeriodSlider();
            }

            /// <summary>
            ///     Invoked when the view's <see cref="FrontView.onStrategyClickButtonPlay" /> action is invoked.
            /// </summary>
            protected virtual void TapPauseButtonHandler()
            {
                _view.onStrategyClickButtonPlay -= TapPauseButtonHandler;
                StopPeriodslider();
            }

            protected void EnableDynamicScale(bool enabled = true)
            {
                if (enabled == true)
                    _view.ReactivatePlayforwardDynamicScaling();
                else
                    _view.CancelDynamicScaling();
            }

            protected void ListenPlaybackButton(bool p_listenToPlay)
            {
                // Clearing first keeps exactly one of the play and pause handlers subscribed.
                ClearPlaybackButtonEvents();

                if (p_listenToPlay)
                {
                    _view.onStrategyClickButtonPlay += TapPlayButtonHandler;
                }
                else
                {
                    _view.onStrategyClickButtonPlay += TapPauseButtonHandler;
                }
            }

            protected virtual void PauseOnTapHandler()
            {
                _view.onTapMainCard -= PauseOnTapHandler;
                StopPeriodslider();
            }

            protected void ClearPlaybackButtonEvents()
            {
                _view.onStrategyClickButtonPlay -= TapPauseButtonHandler;
                _view.onStrategyClickButtonPlay -= TapPlayButtonHandler;
            }

            public class TransactionSecuritySettings
            {
                /// <summary>
                /// Read by ApplySecurityTransactionSettingsToInfoCard and the tap handlers; set
                /// only through the fluent setters below.
                /// </summary>
                public bool _allowShortTransaction { get; private set; }
                public bool _allowLongTransaction { get; private set; }
                public bool _allowCloseButtonTransaction { get; private set; }
                public bool _allowConfirmWithoutInvesting { get; private set; }
                public Func<bool> _canInvestCondition { get; private set; }

                /// <summary>
                /// Returns a new instance on every read, so chaining setters onto it never changes
                /// another caller's settings; each setter mutates and returns that same instance.
                /// </summary>
                public static TransactionSecuritySettings DefaultTransactionSecuritySettings =>
                    new TransactionSecuritySettings()
                    .SetAllowCloseButtonTransaction(true)
                    .SetAllowLongTransaction(true)
                    .SetAllowShortTransaction(true)
                    .SetAllowConfirmWithoutInvesting(true)
                    .SetTransactionEditConditionFunc(() => { return true; });


                public TransactionSecuritySettings SetAllowShortTransaction(bool p_allow)
                {
                    _allowShortTransaction = p_allow;
                    return this;
                }

                public TransactionSecuritySettings SetAllowLongTransaction(bool p_allow)
                {
                    _allowLongTransaction = p_allow;
                    return this;
                }

                public TransactionSecuritySettings SetAllowCloseButtonTransaction(bool p_allow)
                {
                    _allowCloseButtonTransaction = p_allow;
                    return this;
                }

                /// <summary>
                /// The condition used to diferenciate when the user can do a transaction.
                /// Defaults to true ( always can do anything in the info card )
                /// </summary>
                public TransactionSecuritySettings SetTransactionEditConditionFunc(Func<bool> p_func)
                {
                    _canInvestCondition = p_func;
                    return this;
                }

                public TransactionSecuritySettings SetAllowConfirmWithoutInvesting(bool p_allow)
                {
                    _allowConfirmWithoutInvesting = p_allow;
                    return this;
                }
            }
        }
    }
}
