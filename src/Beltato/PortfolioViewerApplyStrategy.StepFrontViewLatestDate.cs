/*
 * Drives the portfolio viewer's front view while the main card sits on the latest date of its
 * period in the apply-strategy flow. Start sets up buttons, the period slider, dropdown options,
 * toggles by portfolio type and one-time hints, then subscribes the front-view event handlers.
 * Finish removes those handlers and turns inputs off, so the two calls should stay paired.
 * Handlers share the outer _isDownloadingDataForDate flag and this step's _currentPageIndex and
 * _requestedPageIndex to track page downloads. Backend requests answer through callbacks that
 * restore the inputs disabled before each request, and ChangeStep moves to SELECT_EQUITIES or
 * FRONTVIEW_EARLIER_DATE.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using UnityEngine;
using Beltato.Backend.Request;
using UnityEngine.Purchasing;
using Albeza;
using Beltato.Static.Popup;
using TMPro;

namespace Beltato
{
    public partial class PortfolioViewerApplyStrategy
    {
        private partial class StepFrontViewLatestDate : FrontViewStrategyStep
        {
            /// <summary>
            /// Runs on entering the step; p_args is not passed on to the base Start and is not read
            /// here.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view);

                // Clears the earlier-date flag on the shared outer object, because this step
                // stands for the latest date.
                _portfolioViewerApplyStrategy._isEarlierDate = false;

                // The playback button stays disabled at the latest date, showing the pause image.
                _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                _frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);

                _portfolioViewerApplyStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleOnClickSwitchFormButton);
                _portfolioViewerApplyStrategy.TryShowGridViewButton(_frontView);

                _frontView.InitializePeriodSliderBar();
                _frontView.EnableInputs(p_strategy.inputsEnabled);

                // A page download may still be running when this step starts. In that case
                // gestures, the switch-form button and the period dropdown are left as they are,
                // so the download's callbacks re-enable them when it ends.
                if(!_portfolioViewerApplyStrategy._isDownloadingDataForDate)
                {
                    _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView);
                    _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                    _frontView.SetCompetitionPeriodDropdownInteractable(true, true);
                    EnablePortfolioViewerInputs(true, true);
                }
                else
                {
                    // While downloading, the viewer inputs get false as their second argument
                    // instead of true.
                    EnablePortfolioViewerInputs(true, false);
                }

                // Business objects on the card respond to touch here, and connectors do not.
                _frontView.EnableCardBusinessObjectColliders(true);
                _frontView.EnableCardConnectorColliders(false);

                Card mainCard = _frontView.GetMainCard();
                Portfolio cardPortfolio = (Portfolio) mainCard.GetActivePortfolioObject();

                DateTime cardDate = mainCard.GetCardDate();

                // The dropdown's smallest offered range depends on how far the card date lies from
                // the end of the current period.
                CompetitionHUDManager.TimeRangeType minorTimeRange =
                    _portfolioViewerApplyStrategy.GetMinorTimeRangeForDate(
                        cardDate,
                        _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endDate);

                // The portfolio level can change only if the card date is on or after the
                // portfolio's creation date and the period ends strictly after it. For example,
                // with creation on day 10, card date day 10 and period end day 20, the result is
                // true; a period that ends on day 10 gives false.
                bool canChangePortfolioLevel =
                    mainCard.GetCardDate().Ticks >= cardPortfolio.GetPortfolioData().creationDate.Ticks
                    && mainCard.GetTimePeriodData().currentPeriod.endDate.Ticks >
                    cardPortfolio.GetPortfolioData().creationDate.Ticks;
                _frontView.SetPeriodDropdownAvailableOptions(minorTimeRange, canChangePortfolioLevel);

                // Both indices start on the loaded page, so HandleOnPeriodSliderValueChange sees
                // no pending request until the slider moves to another page.
                _currentPageIndex = _frontView.GetMainCard().GetPageIndex();
                _requestedPageIndex = _frontView.GetMainCard().GetPageIndex();                

                _frontView.CreateZoomKeyStepsForPeriod(false, true);

                Portfolio p = (Portfolio)_frontView.GetMainCard().GetActivePortfolioObject();

                // Sets the portfolio and security toggles to the same value; the second argument
                // false is passed to both setters.
                Action<bool> __toggleButtonAction = delegate (bool p_value)
                {
                    _frontView.SetPortfolioToggleState(p_value, false);
                    _frontView.SetSecurityToggleState(p_value, false);
                };

                // Sub-portfolios show and enable the toggles. The others hide and disable them:
                // master here below, and strategy further down.
                if (p.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
                {
                    __toggleButtonAction(true);
                    _frontView.EnableToggleButtonsInputs(true);
                    _frontView.SetToggleButtonsVisibility(true);

                    // The sub-portfolio hint waits while the grid-view hint is still due. Inputs
                    // stay off until the hint callback restores them; the hint is blocked only
                    // from inside that callback, so it can show again if it is never dismissed.
                    if (!_portfolioViewerApplyStrategy.GetShowGridViewHint() && _portfolioViewerApplyStrategy.GetShowSubPortfolioHint())
                    {
                        _frontView.EnableInputs(false);
                        _portfolioViewerApplyStrategy.ShowSubPortfolioHints(() =>
                        {
                            _frontView.EnableInputs(p_strategy.inputsEnabled);
                            _portfolioViewerApplyStrategy.BlockCompeteSubPortfolioHints();
                        });

                    }
                }
                if (p.GetPortfolioData().portfolioType == PortfolioType.MASTER)
                {
                    __toggleButtonAction(false);
                    _frontView.EnableToggleButtonsInputs(false);
                    _frontView.SetToggleButtonsVisibility(false);

                    // Unlike the sub-portfolio hint, the master hint is blocked right after it is
                    // shown, not inside its callback.
                    if (_portfolioViewerApplyStrategy.GetShowCompeteMasterHints())
                    {
                        _frontView.EnableInputs(false);
                        _portfolioViewerApplyStrategy.ShowCompeteMasterHints(p.transform.position, () =>
                        {
                            _frontView.EnableInputs(p_strategy.inputsEnabled);
                        });
                        _portfolioViewerApplyStrategy.BlockCompeteMasterHints();
                    }
                }
                // This check looks at the investment strategy, not the portfolio type, so the
                // freeform hint can follow a master or sub-portfolio hint. It disables inputs
                // again and is blocked right after being shown.
                if (p.GetPortfolioData().investmentStrategy == StrategyType.AD_HOC && _portfolioViewerApplyStrategy.GetShowCompeteFreeformHints())
                {
                    _frontView.EnableInputs(false);
                    _portfolioViewerApplyStrategy.ShowFreeformHints(() =>
                    {
                        _frontView.EnableInputs(p_strategy.inputsEnabled);
                    });
                    _portfolioViewerApplyStrategy.BlockCompeteFreeformHints();
                }

                if (p.GetPortfolioData().portfolioType == PortfolioType.STRATEGY)
                {
                    __toggleButtonAction(false);
                    _frontView.EnableToggleButtonsInputs(false);
                    _frontView.SetToggleButtonsVisibility(false);
                }


                // The sigma display appears only for pairs trading and is hidden otherwise, so it
                // does not carry over from a card shown earlier.
                if (p.GetPortfolioData().investmentStrategy == StrategyType.PAIRS_TRADING)
                {
                    _frontView.GetMainCard().ShowSigma();
                }
                else
                {
                    _frontView.GetMainCard().HideSigma();
                }
                _frontView.EnableRulersBenchmarkMarkers();

                // Each handler added here is removed in Finish. Handlers that build a request
                // disable inputs and re-enable them in the request callbacks.
                _frontView.onTapMainCardBusinessObject += HandleonStrategyTapMainCardBusinessObjects;
                _frontView.onHoldFingerOnMainCard += HandleonStrategyHoldFingerOnMainCard;
                _frontView.onStrategyPortfolioShowContents += HandlePortfolioShowContents;
                _frontView.onStrategyClosePortfolioRequest += HandleClosePortfolioRequest;
                _frontView.onStrategyPressedApplyChanges += HandlePressedPortfolioApplyChanges;
                _frontView.onStartCloseInfoCard += HandleOnStartCloseInfoCard;
                _frontView.onFinishedCloseInfoCard += HandleFinishCloseInfoCard;
                _frontView.onStrategyPressedCreatePortfolioButton += HandleOnStrategyPressedCreatePortfolioButton;
                _frontView.onInfoCardTapRestrictionTrigger += HandleInfoCardTapRestrictionTrigger;
                _frontView.onRequestCreatePortfolio += HandlerRequestCreatePortfolio;
                _frontView.onCompetitionTimeRangeTypeChanged += HandleTimeRangeTypeChanged;
                _frontView.onCompetitionFailedToCompleteTransaction += HandleTransactionError;
                _frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
                _frontView.onPeriodSliderValueChange += HandleOnPeriodSliderValueChange;
                // The right swipe is wired only when the period spans more than one date.
                // HandleTimeRangeTypeChanged applies the same check again after it reloads the
                // period.
                if (_frontView.GetMainCard().GetTimePeriodData().currentPeriod.startDate != _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endDate)
                    _frontView.onRightSwipeMainCard += HandlerStrategyRightSwipe;
            }

            /// <summary>
            /// Removes the handlers Start added, including the right-swipe handler that may never
            /// have been added, then disables viewer inputs, lateral gestures and the switch-form
            /// button.
            /// </summary>
            public override void Finish()
            {
                _frontView.onCompetitionTimeRangeTypeChanged -= HandleTimeRangeTypeChanged;
                _frontView.onTapMainCardBusinessObject -= HandleonStrategyTapMainCardBusinessObjects;
                _frontView.onHoldFingerOnMainCard -= HandleonStrategyHoldFingerOnMainCard;
                _frontView.onStrategyPortfolioShowContents -= HandlePortfolioShowContents;
                _frontView.onRightSwipeMainCard -= HandlerStrategyRightSwipe;
                _frontView.onRequestCreatePortfolio -= HandlerRequestCreatePortfolio;
                _frontView.onStrategyClosePortfolioRequest -= HandleClosePortfolioRequest;
                _frontView.onStrategyPressedApplyChanges -= HandlePressedPortfolioApplyChanges;
                _frontView.onFinishedCloseInfoCard -= HandleFinishCloseInfoCard;
                _frontView.onStrategyPressedCreatePortfolioButton -= HandleOnStrategyPressedCreatePortfolioButton;
                _frontView.onInfoCardTapRestrictionTrigger -= HandleInfoCardTapRestrictionTrigger;
                _frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
                _frontView.onPeriodSliderValueChange -= HandleOnPeriodSliderValueChange;
                _frontView.onStartCloseInfoCard -= HandleOnStartCloseInfoCard;
                _frontView.onCompetitionFailedToCompleteTransaction -= HandleTransactionError;

                EnablePortfolioViewerInputs(false, true);

                _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, false);

                _portfolioViewerApplyStrategy._genericCanvas.ActivateSwitchFormButton(false);
                // Clears the callback so a later tap on the switch-form button does not reach this
                // step after it has finished.
                _portfolioViewerApplyStrategy._genericCanvas.SetSwitchFormButtonCallback(null);
            }

            /// <summary>
            /// Waits 0.15 seconds before locking all canvas inputs and opening the restriction
            /// popup for the failed transaction. The inputs unlock only when the popup's close
            /// callback runs.
            /// </summary>
            private void HandleTransactionError(AskType p_askType)
            {
                Timer.WaitSeconds(0.15f, () =>
                {
                    _frontView.LockInputsForAllCanvasElements();
                    _portfolioViewerApplyStrategy.OpenRestrictionPopup(p_askType, () =>
                    {
                        _frontView.UnlockInputsForAllCanvasElements();
                    });
                });
            }

            private void HandleOnClickSwitchFormButton()
            {
                // Disables the button before the step changes so a second tap cannot start another
                // switch. The current time range is passed on to SELECT_EQUITIES.
                _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                ChangeStep(StepType.SELECT_EQUITIES, _frontView.GetCompetitionTimeRangeType());
            }

            /// <summary>
            /// When an info card starts closing, drops any pending tap-anywhere action, cancels a
            /// hint still waiting to appear and destroys the visible hints, so none outlive the
            /// card.
            /// </summary>
            private void HandleOnStartCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
            {
                _portfolioViewerApplyStrategy._onTapAnywhere = null;
                if (_portfolioViewerApplyStrategy._hintShowDelayNodule != null)
                    _portfolioViewerApplyStrategy._hintShowDelayNodule.Cancel();
                HintManager.instance.HideAndDestroyAllHints();
            }

            /// <summary>
            /// When dragging stops on a date before the last daily environment date, the flow moves
            /// to the earlier-date step; on the last date it stays here. The daily list must hold
            /// at least one date, because its last element is read.
            /// </summary>
            private void HandleOnPeriodSliderStopDragging(float p_currentStep, TimePeriodType p_timePeriodType)
            {
                List<DateTime> dailyDates =
                    _frontView.GetMainCard().GetTimePeriodData().dictListEnvironmentDates[
                        AnalysisFrequencyType.DAILY];

                if (_frontView.GetMainCard().GetCardDate().Ticks < dailyDates[dailyDates.Count - 1].Ticks)
                {
                    ChangeStep(StepType.FRONTVIEW_EARLIER_DATE);
                }
            }

            /// <summary>
            /// Tracks two indices: _currentPageIndex is the page whose data is loaded and
            /// _requestedPageIndex is the page last asked for. For example, with both at 2, sliding
            /// to page 3 requests page 3 and sets requested to 3. Sliding back to 2 before the
            /// reply matches the current page but not the requested one, so the pending requests
            /// are stopped and inputs return.
            /// </summary>
            private void HandleOnPeriodSliderValueChange(float p_currentStep, TimePeriodType p_timePeriodType)
            {
                Card mainCard = _frontView.GetMainCard();

                int cardIndex = mainCard.GetPageIndex();

                if (cardIndex != _currentPageIndex) // Changing to new page
                {
                    // Sliding onto a page that differs from the loaded one but is already being
                    // fetched does nothing, which avoids duplicate requests while the slider moves
                    // inside one page.
                    if (cardIndex != _requestedPageIndex) // Changing to a page didn't request before
                    {

                        _requestedPageIndex = cardIndex;

                        // The flag marks a download in flight. Start reads it to decide whether to
                        // re-enable navigation controls.
                        _portfolioViewerApplyStrategy._isDownloadingDataForDate = true;

                        // Lateral gestures, the switch-form button, the period dropdown and
                        // hierarchy inputs are disabled until one of the callbacks below runs.
                        _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, false);

                        _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);

                        _frontView.SetCompetitionPeriodDropdownInteractable(false, true);

                        _frontView.EnablePortfolioHierarchyInputs(false);

                        _portfolioViewerApplyStrategy.RequestPageDataForPage
                        (
                            p_card: mainCard,
                            p_dictTimePeriods: _frontView.GetTimePeriodsDictionary(),
                            p_page: mainCard.GetPageIndex(),
                            p_callbackSuccess: () =>
                            {
                                // cardIndex is the captured value from when the request started,
                                // so the loaded page becomes the one that was requested.
                                _currentPageIndex = cardIndex;

                                _portfolioViewerApplyStrategy._isDownloadingDataForDate = false;

                                // Zoom steps are rebuilt for the new page data before the card
                                // objects redraw.
                                _frontView.CreateZoomKeyStepsForPeriod(false, true);

                                _frontView.UpdateCardObjectsRepresentation();

                                _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView);
                                _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                                _frontView.SetCompetitionPeriodDropdownInteractable(true, true);

                                _frontView.EnablePortfolioHierarchyInputs(true);

                                // Reports the outcome to whoever registered for the end of the
                                // download: true on success, false on failure.
                                _portfolioViewerApplyStrategy._onFinishDownloadDataForDate?.Invoke(true);
                            },
                            p_callbackFailure: () =>
                            {

                                // On failure _currentPageIndex keeps the old page, while
                                // _requestedPageIndex still holds the failed one. Sliding back to
                                // the old page then cancels requests and restores inputs in the
                                // else branch below.
                                _portfolioViewerApplyStrategy._isDownloadingDataForDate = false;

                                _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView);
                                _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                                _frontView.SetCompetitionPeriodDropdownInteractable(true, true);

                                _frontView.EnablePortfolioHierarchyInputs(true);

                                _portfolioViewerApplyStrategy._onFinishDownloadDataForDate?.Invoke(false);
                            }
                        );
                    }
                }
                else
                {
                    // The slider came back to the loaded page while another page was requested.
                    // Every COMPETE-tagged async request is stopped and the loading indicator is
                    // hidden before inputs are restored.
                    if (cardIndex != _requestedPageIndex)
                    {
                        BeltatoBackend.instance.CompeteManager.StopAllAsyncRequest(CompeteConnector.TagType.COMPETE);
                        PersistentStaticCanvas.instance.StopLoadingIndicator();

                        _requestedPageIndex = cardIndex;
                        _portfolioViewerApplyStrategy._isDownloadingDataForDate = false;
                        _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView);
                        _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                        _frontView.SetCompetitionPeriodDropdownInteractable(true, true);
                        _frontView.EnablePortfolioHierarchyInputs(true);
                    }
                }

                // Runs on every value change, whether or not a request was started, so the card
                // form and objects follow the slider position.
                _portfolioViewerApplyStrategy.UpdateCardFormToCurrentPortfolio(_frontView);
                _frontView.UpdateCardObjectsRepresentation();
            }

            /// <summary>
            /// Only closed portfolios trigger the edit restriction popup; taps on open portfolios
            /// are ignored here.
            /// </summary>
            private void HandleInfoCardTapRestrictionTrigger()
            {
                if (((Portfolio)_frontView.GetMainCard().GetActivePortfolioObject()).GetPortfolioData().isClosed)
                {
                    _portfolioViewerApplyStrategy.OpenRestrictionPopup(AskType.EDIT_CLOSED_PORTFOLIO);
                }
            }

            /// <summary>
            /// Re-enables the switch-form button, which HandleonStrategyTapMainCardBusinessObjects
            /// disables when an info card opens.
            /// </summary>
            private void HandleFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
            {
                _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);

                _portfolioViewerApplyStrategy.TryShowGridViewButton(_frontView);
            }

            /// <summary>
            /// If the strategy's premium feature is enabled, the creation info card opens.
            /// Otherwise, when the feature's product has metadata, the purchase popup is shown;
            /// with neither condition true, nothing happens.
            /// </summary>
            private void HandleOnStrategyPressedCreatePortfolioButton(StrategyType p_strategyType)
            {
                if (BeltatoBackend.instance.InAppPurchaseManager.IsPremiumFeatureEnabled(p_strategyType, out CompeteFeatureProduct? __competeFeature))
                {
                    // A local handler that removes itself on first call, so it reacts to exactly
                    // one info-card close.
                    void __handleCloseCurrentInfoCard(InfoCard.InfoCardType p_infoCardType)
                    {
                        _frontView.onFinishedCloseInfoCard -= __handleCloseCurrentInfoCard;
                        
                        _frontView.OpenCompetePortfolioCreationInfoCard(p_strategyType);
                    }

                    // An open info card is closed first, and the creation card opens from the
                    // close callback. With no card open, the handler is called directly.
                    if (_frontView.GetCurrentInfoCardType() != InfoCard.InfoCardType.NONE)
                    {
                        _frontView.onFinishedCloseInfoCard += __handleCloseCurrentInfoCard;
                        _frontView.CloseInfoCard(false);
                    }
                    else
                    {
                        __handleCloseCurrentInfoCard(InfoCard.InfoCardType.NONE);
                    }
                }
                else if (BeltatoBackend.instance.InAppPurchaseManager.ProductHasMetadata(__competeFeature.Value.product))
                {
                    // Same one-shot pattern as above, but it opens the purchase popup with the
                    // feature product returned by the premium check.
                    void __handleCloseCurrentInfoCard(InfoCard.InfoCardType p_infoCardType)
                    {
                        _frontView.onFinishedCloseInfoCard -= __handleCloseCurrentInfoCard;

                        _frontView.ShowCompetePurchaseStrategyPopup(p_strategyType, __competeFeature.Value);
                    }

                    _frontView.onFinishedCloseInfoCard += __handleCloseCurrentInfoCard;
                    _frontView.CloseInfoCard(false);
                }
            }

            /// <summary>
            /// The right swipe is removed during the reload and added back only on success, so a
            /// failed reload leaves it unwired. __startDate stays DateTime.MinValue for any range
            /// the switch does not list.
            /// </summary>
            private void HandleTimeRangeTypeChanged(CompetitionHUDManager.TimeRangeType p_timeRange)
            {
                _frontView.onRightSwipeMainCard -= HandlerStrategyRightSwipe;
                Card mainCard = _frontView.GetMainCard();
                DateTime __startDate = DateTime.MinValue;
                DateTime __endDate = mainCard.GetTimePeriodData().GetLatestEnvironmentDate();

                var enumPeriod = p_timeRange;

                // INCEPTION starts at the portfolio's creation date. If that equals the latest
                // environment date the range would be empty, so it falls back to ONE_YEAR.
                if (enumPeriod == CompetitionHUDManager.TimeRangeType.INCEPTION)
                {
                    if (((Portfolio) mainCard.GetActivePortfolioObject()).GetPortfolioData().creationDate != __endDate)
                    {
                        __startDate = ((Portfolio) mainCard.GetActivePortfolioObject()).GetPortfolioData().creationDate;
                    }
                    else
                    {
                        enumPeriod = CompetitionHUDManager.TimeRangeType.ONE_YEAR;
                    }
                }

                // The INCEPTION case is not listed because its start date is already set. Month
                // arithmetic clamps the day: an end date on the 31st with AddMonths(-1) lands on
                // the last day of the shorter previous month, and that date is then adjusted by
                // GetClosestTradeDateDescending.
                switch (enumPeriod)
                {
                    case CompetitionHUDManager.TimeRangeType.ONE_MONTH:
                        __startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(__endDate.AddMonths(-1));
                        break;
                    case CompetitionHUDManager.TimeRangeType.THREE_MONTHS:
                        __startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(__endDate.AddMonths(-3));
                        break;
                    case CompetitionHUDManager.TimeRangeType.SIX_MONTHS:
                        __startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(__endDate.AddMonths(-6));
                        break;
                    case CompetitionHUDManager.TimeRangeType.ONE_YEAR:
                        __startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(__endDate.AddYears(-1));
                        break;
                    case CompetitionHUDManager.TimeRangeType.FIVE_YEARS:
                        __startDate = mainCard.GetTimePeriodData().GetClosestTradeDateDescending(__endDate.AddYears(-5));
                        break;
                }

                // Disables all inputs, gestures and the switch-form button while the new period
                // loads. Both callbacks turn them back on.
                EnablePortfolioViewerInputs(false, true);
                _frontView.EnableInputs(false);
                _frontView.EnableLateralTriggersGestures(false);
                _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);

                // The HUD gets the new dates before the request, so it shows the chosen range
                // while data loads.
                _frontView.SetCompetitionHUDNewPortfolioPeriodDates(__startDate, __endDate);

                _portfolioViewerApplyStrategy.RequestPageDataForPeriod
                (
                    _frontView.GetMainCard(),
                    _frontView.GetTimePeriodsDictionary(),
                    __startDate,
                    __endDate,
                    p_callbackSuccess: () =>
                    {
                        _frontView.UpdatePortfolioInceptionCurrentStep(_frontView.GetMainCardPlayedSteps());
                        _frontView.UpdatePeriodSliderPeriodAndStep();

                        // Inputs are re-enabled only after the card finishes scaling to fit every
                        // business object (1.25 seconds, quad ease-out), so taps cannot land
                        // during the animation.
                        mainCard.ScaleCardToShowAllBusinessObjects(true, 1.25f, EaseType.QUAD_OUT, () =>
                        {

                            _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);

                            _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView);
                            _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                            EnablePortfolioViewerInputs(true, true);
                            _frontView.GetMainCard().UpdateCardObjectsRepresentation();

                            if (_frontView.GetMainCard().GetTimePeriodData().currentPeriod.startDate != _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endDate)
                            {
                                // Removing before adding keeps the handler from being attached
                                // twice if it is already present.
                                _frontView.onRightSwipeMainCard -= HandlerStrategyRightSwipe;
                                _frontView.onRightSwipeMainCard += HandlerStrategyRightSwipe;
                            }
                        });
                    },
                    p_callbackFailure: () =>
                    {

                        _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);

                        _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView);
                        _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                        EnablePortfolioViewerInputs(true, true);
                    }
                );

            }

            /// <summary>
            /// The new cash is rounded with Mathf.RoundToInt, which rounds halves to the nearest
            /// even integer: 1500.5 becomes 1500 and 1501.5 becomes 1502. The card date, the
            /// current period bounds, dates per page and analysis frequency are sent with it.
            /// </summary>
            private void HandlePressedPortfolioApplyChanges(string p_portfolioID, float p_newCash)
            {
                EnablePortfolioViewerInputs(false, true);
                _frontView.EnableInputs(false);
                _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, false);

                Card mainCard = _frontView.GetMainCard();
                int currentDatesPerPage = mainCard.GetTimePeriodData().currentPeriod.currentPage.datesPerPage;

                BeltatoBackend.instance.CompeteManager.ModifyPortfolioAttributes
                (
                    p_portfolioID,
                    Mathf.RoundToInt(p_newCash),
                    mainCard.GetCardDate(),
                    mainCard.GetTimePeriodData().currentPeriod.startDate,
                    mainCard.GetTimePeriodData().currentPeriod.endDate,
                    currentDatesPerPage,
                    mainCard.GetAnalysisFrequency(),
                    (p_src, p_args) =>
                    {
                        // On success the updated page data is applied only after the info card has
                        // finished closing, using a one-shot close handler. On failure, inputs
                        // come back at once. Both paths then close the card.
                        if (p_args.IsSuccess)
                        {
                            void __handleCloseSubPortfolioInfoCard(InfoCard.InfoCardType p_infoCardType)
                            {
                                _frontView.onFinishedCloseInfoCard -= __handleCloseSubPortfolioInfoCard;

                                // Each returned entry updates the matching portfolio on the card.
                                // IDs with no portfolio on the card are skipped through the
                                // null-conditional call.
                                for (int i = 0; i < p_args.ListPortfolioModifyPageData.Count; ++i)
                                {
                                    ((Portfolio)mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.PORTFOLIO, p_args.ListPortfolioModifyPageData[i].portfolioID))?.ModifyData(p_args.ListPortfolioModifyPageData[i]);
                                }

                                _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);

                                _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView);

                                EnablePortfolioViewerInputs(true, true);
                                mainCard.UpdateCardObjectsRepresentation();
                            }

                            _frontView.onFinishedCloseInfoCard += __handleCloseSubPortfolioInfoCard;
                        }
                        else
                        {
                            _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                            _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView);
                            EnablePortfolioViewerInputs(true, true);
                        }

                        _frontView.CloseInfoCard(false);
                    }
                );
            }

            /// <summary>
            /// The standard finish-close handler is removed for the length of the request so
            /// closing the info card does not run it early. The finish callback adds it back,
            /// re-enables inputs and then calls it once by hand.
            /// </summary>
            private void HandleClosePortfolioRequest(string p_portfolioID)
            {
                _frontView.onFinishedCloseInfoCard -= HandleFinishCloseInfoCard;
                EnablePortfolioViewerInputs(false, true);
                _frontView.EnableInputs(false);

                Action __callbackFinishClosePortfolioRequest = () =>
                {
                    _frontView.onFinishedCloseInfoCard += HandleFinishCloseInfoCard;
                    EnablePortfolioViewerInputs(true, true);
                    HandleFinishCloseInfoCard(InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO);
                };

                BeltatoBackend.instance.CompeteManager.ClosePortfolio
                (
                    p_portfolioID,
                    _frontView.GetMainCard().GetCardDate(),
                    (p_src, p_args) =>
                    {
                        if (p_args.IsSuccess)
                        {
                            // After the info card closes: if the closed portfolio was the active
                            // one, the view moves to the card's master portfolio, and the finish
                            // callback runs whether or not that change succeeds. Otherwise each
                            // returned portfolio gets the modified data.
                            void __callbackStrategyFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
                            {
                                _frontView.onFinishedCloseInfoCard -= __callbackStrategyFinishCloseInfoCard;

                                if (p_portfolioID == _frontView.GetCardActivePortfolio().GetUniqueID())
                                {
                                    string masterPortfolioUniqueID = _frontView.GetMainCard().GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO).Find(x => x.GetPortfolioData().portfolioType == PortfolioType.MASTER).GetUniqueID();
                                    _portfolioViewerApplyStrategy.AttemptToChangePortfolioLevel(_frontView, masterPortfolioUniqueID, __callbackFinishClosePortfolioRequest, __callbackFinishClosePortfolioRequest);
                                }
                                else
                                {
                                    foreach(var pageData in p_args.ListPortfolioModifyPageData)
                                    {
                                        var portfolio = _frontView.GetCardBusinessObjectByUniqueID<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO, pageData.GetUniqueID());
                                        if (portfolio != null)
                                        {
                                            portfolio.ModifyData(pageData);
                                            // Sets the state to its current value, so the
                                            // portfolio refreshes with the data it just received.
                                            portfolio.SetPortfolioState(portfolio.GetPortfolioState());
                                        }
                                    }

                                    __callbackFinishClosePortfolioRequest();
                                }
                            }

                            _frontView.onFinishedCloseInfoCard += __callbackStrategyFinishCloseInfoCard;
                            _frontView.CloseInfoCard(false);
                        }
                        else
                        {
                            // Only forbidden errors close the info card immediately and open a
                            // restriction popup after one second. Other errors show no popup.
                            // Every failure then runs the finish callback right away.
                            if (p_args.RequestErrorType == RequestErrorType.FORBIDDEN_ERROR)
                            {
                                switch (p_args._closeTransactionErrorType)
                                {
                                    case OnCloseFinishEventArgs.CloseTransactionErrorType.PORTFOLIO_DATE_MISMATCH:
                                        _frontView.CloseInfoCard(true);

                                        Timer.WaitSeconds(1.0f, () =>
                                        {
                                            _portfolioViewerApplyStrategy.OpenRestrictionPopup(AskType.DATE_MISMATCH_ERROR);
                                        });
                                        break;
                                    case OnCloseFinishEventArgs.CloseTransactionErrorType.ERROR_MARKET_OPEN:
                                        _frontView.CloseInfoCard(true);

                                        Timer.WaitSeconds(1.0f, () =>
                                        {
                                            _portfolioViewerApplyStrategy.OpenRestrictionPopup(AskType.PORTFOLIO_CLOSE_WHEN_MARKET_IS_OPEN);
                                        });
                                        break;
                                    default:
                                        _frontView.CloseInfoCard(true);

                                        Timer.WaitSeconds(1.0f, () =>
                                        {
                                            _portfolioViewerApplyStrategy.OpenRestrictionPopup(AskType.PORTFOLIO_CLOSE_WHEN_MARKET_IS_OPEN);
                                        });
                                        break;
                                }
                            }
                            __callbackFinishClosePortfolioRequest();
                        }
                    }
                );
            }

            /// <summary>
            /// The switch-form button is disabled while the business object's info card is open,
            /// and HandleFinishCloseInfoCard re-enables it. Objects of a closed portfolio open as
            /// inactive.
            /// </summary>
            private void HandleonStrategyTapMainCardBusinessObjects(BusinessObject p_businessObject)
            {
                bool __portfolioIsActive = !((Portfolio) _frontView.GetMainCard().GetActivePortfolioObject()).GetPortfolioData().isClosed;
                _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                OpenInfoCardForBusinessObject(p_businessObject, __portfolioIsActive);
            }
        }
    }
}
