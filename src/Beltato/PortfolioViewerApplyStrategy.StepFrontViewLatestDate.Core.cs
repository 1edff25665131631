/*
 * Handles the user's actions in the front view at the latest date: a long press on the main card
 * moves a strategy sub-portfolio into the sandbox, a right swipe opens the time perspective view,
 * a request creates a new strategy sub-portfolio, a portfolio's contents are opened, and the
 * compete level buttons switch between portfolio levels. Each flow follows the same pattern. It
 * disables the relevant inputs, makes an asynchronous backend or level-change request, and then
 * either changes view and step in the success callback or restores inputs in the failure callback.
 * Input restoration goes through the owner's inputsEnabled flag rather than a hard-coded true. The
 * nested StepFrontViewEarlierDate class only holds page, form and timer state and reaches the same
 * owner strategy.
 */
using System;
using System.Collections.Generic;
using Beltato;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Beltato.Static;
using Beltato.Static.Popup;
using TMPro;
using Albeza;
using static Beltato.Strategy;

namespace Beltato
{
    public partial class PortfolioViewerApplyStrategy : ApplyStrategy
    {
        private partial class StepFrontViewLatestDate : FrontViewStrategyStep
        {
            #region Core

            /// <summary>
            /// Runs when a finger is held on the main card. Only a STRATEGY_SUB active portfolio
            /// reacts, and any other type is ignored. The actual checks and the backend request run
            /// inside the callback given to AttemptToStartCircularTransitionToSandbox, so they
            /// happen only if that transition attempt calls back.
            /// </summary>
            private void HandleonStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                // The cast assumes the main card's active object is a Portfolio. The result is
                // captured here and reused by the nested callbacks for the unique ID and the
                // strategy type.
                Portfolio portfolio = (Portfolio)_frontView.GetMainCard().GetActivePortfolioObject();
                if (portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
                {
                    _portfolioViewerApplyStrategy.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent,
                                                                                            () =>
                                                                                            {
                                                                                                // Reads the serialized data again at callback time,
                                                                                                // so the guards below see the portfolio's flags as
                                                                                                // they are when the transition callback fires.
                                                                                                PortfolioSerializedData serializedData = ((Portfolio)_frontView.GetMainCard().GetActivePortfolioObject()).GetPortfolioData();
                                                                                                Card mainCard = _frontView.GetMainCard();
                                                                                                List<DateTime> dictInitialPortfolioCash = mainCard.GetTimePeriodData().dictListEnvironmentDates[mainCard.GetAnalysisFrequency()];
                                                                                                // First guard: if the owner is flagged as showing an
                                                                                                // earlier date, the EDIT_HISTORICAL_DATA restriction
                                                                                                // popup is shown instead. Its action cancels the
                                                                                                // circular transition and re-enables the switch-form
                                                                                                // and toggle buttons. The early return keeps any
                                                                                                // inputs from being disabled and any request from
                                                                                                // being sent.
                                                                                                if (_portfolioViewerApplyStrategy._isEarlierDate == true)
                                                                                                {
                                                                                                    _portfolioViewerApplyStrategy.OpenRestrictionPopup(AskType.EDIT_HISTORICAL_DATA,
                                                                                                                                                       () =>
                                                                                                                                                       {
                                                                                                                                                           _frontView.CancelCircularTransitionToSandbox();
                                                                                                                                                           _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                                                                                                                                                           _frontView.EnableToggleButtonsInputs(true);
                                                                                                                                                       },
                                                                                                                                                       null,
                                                                                                                                                       false);
                                                                                                    return;
                                                                                                }

                                                                                                // Second guard: a portfolio that has already traded
                                                                                                // can't go back to the sandbox. The switch-form and
                                                                                                // toggle buttons are disabled while the popup is up
                                                                                                // and are re-enabled by the popup's action, which
                                                                                                // also cancels the transition.
                                                                                                if (serializedData.isTradedFlag == true)
                                                                                                {
                                                                                                    _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                                                                                                    _frontView.EnableToggleButtonsInputs(false);
                                                                                                    // Chooses the popup text by strategy. PAIRS_TRADING
                                                                                                    // gets PAIRS_TRADING_ALREADY_TRADED, and every other
                                                                                                    // strategy falls back to LS_ALREADY_TRADED.
                                                                                                    AskType askType = serializedData.investmentStrategy == StrategyType.PAIRS_TRADING ? AskType.PAIRS_TRADING_ALREADY_TRADED : AskType.LS_ALREADY_TRADED;
                                                                                                    _portfolioViewerApplyStrategy.OpenRestrictionPopup(askType,
                                                                                                                                                       () =>
                                                                                                                                                       {
                                                                                                                                                           _frontView.CancelCircularTransitionToSandbox();
                                                                                                                                                           _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                                                                                                                                                           _frontView.EnableToggleButtonsInputs(true);
                                                                                                                                                       },
                                                                                                                                                       null,
                                                                                                                                                       false);
                                                                                                    return;
                                                                                                }

                                                                                                // Both guards passed. All front-view, collider,
                                                                                                // hierarchy, switch-form and toggle inputs are
                                                                                                // locked before the equity ratio request, so the
                                                                                                // card can't be changed while the request is in
                                                                                                // flight. Only the failure callback below unlocks
                                                                                                // them again.
                                                                                                _frontView.EnableInputs(false);
                                                                                                _frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);
                                                                                                _frontView.EnablePortfolioHierarchyInputs(false);
                                                                                                _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                                                                                                _frontView.EnableToggleButtonsInputs(false);

                                                                                                // Success path: stores the fetched equity ratios on
                                                                                                // the main card for the portfolio's strategy, then
                                                                                                // switches to the sandbox view and the step that
                                                                                                // matches the strategy.
                                                                                                void __handleSuccessGetEquityRatiosForPortfolioStrategyToSandbox(List<EquityRatioPaginationObject> p_listEquityRatioPageData)
                                                                                                {
                                                                                                    _portfolioViewerApplyStrategy.UpdateEquitiesRatios(_frontView.GetMainCard(), p_listEquityRatioPageData, portfolio.GetPortfolioData().investmentStrategy);

                                                                                                    // The competition time range is read before the view
                                                                                                    // changes and is passed to the next step, so the
                                                                                                    // sandbox step starts with the same range that was
                                                                                                    // active here.
                                                                                                    CompetitionHUDManager.TimeRangeType timeRangeType = _frontView.GetCompetitionTimeRangeType();
                                                                                                    // Pairs trading goes to the CREATE_PAIRS sandbox
                                                                                                    // state and step. All other strategies go to
                                                                                                    // CREATE_GROUPS with COMBINED group handlers.
                                                                                                    if (portfolio.GetPortfolioData().investmentStrategy == StrategyType.PAIRS_TRADING)
                                                                                                    {
                                                                                                        ChangeView(View.ViewType.SANDBOX_VIEW,
                                                                                                                    () =>
                                                                                                                    {
                                                                                                                        ChangeStep(StepType.SANDBOX_CREATE_PAIRS, true, timeRangeType);
                                                                                                                    },
                                                                                                                    SandboxState.SandboxStateType.CREATE_PAIRS);
                                                                                                        return;
                                                                                                    }

                                                                                                    ChangeView(View.ViewType.SANDBOX_VIEW,
                                                                                                                () =>
                                                                                                                {
                                                                                                                    ChangeStep(StepType.SANDBOX_CREATE_GROUPS, timeRangeType, true);
                                                                                                                },
                                                                                                                SandboxState.SandboxStateType.CREATE_GROUPS,
                                                                                                                SandboxViewRules.EnabledGroupHandlers.COMBINED);
                                                                                                }

                                                                                                // Failure path: cancels the circular transition and
                                                                                                // restores the inputs only in its completion
                                                                                                // callback. Front-view inputs follow the owner's
                                                                                                // inputsEnabled flag, and the other inputs are
                                                                                                // forced back on.
                                                                                                void __handleFailureGetEquityRatiosForPortfolioStrategyToBack()
                                                                                                {
                                                                                                    _frontView.CancelCircularTransitionToSandbox(() =>
                                                                                                                                                    {
                                                                                                                                                        _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                                                                                                                                                        _frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);
                                                                                                                                                        _frontView.EnablePortfolioHierarchyInputs(true);
                                                                                                                                                        _frontView.EnableToggleButtonsInputs(true);
                                                                                                                                                        _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                                                                                                                                                    });
                                                                                                }

                                                                                                // Fetches the equity ratios for this portfolio ID
                                                                                                // and strategy. Exactly one of the two local
                                                                                                // functions above is passed as the outcome callback.
                                                                                                BeltatoBackend.instance.CompeteManager.GetEquityRatiosForPortfolio(RequestProcessType.USER_GET,
                                                                                                                                                                     portfolio.GetUniqueID(),
                                                                                                                                                                     portfolio.GetPortfolioData().investmentStrategy,
                                                                                                                                                                     __handleSuccessGetEquityRatiosForPortfolioStrategyToSandbox,
                                                                                                                                                                     __handleFailureGetEquityRatiosForPortfolioStrategyToBack);
                                                                                            });
                }
            }

            /// <summary>
            /// Right swipe: plays the swipe sound and switches to the time perspective view, using
            /// the SELECT_AS_AE_TE card-selection rule and the SHOWS_AS_AE_TE date rule, then
            /// enters the TIMEVIEW_SELECT_CARD step once the view change calls back.
            /// </summary>
            private void HandlerStrategyRightSwipe()
            {
                AudioManager.instance.PlaySwipe();

                ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW,
                           () =>
                           {
                               ChangeStep(StepType.TIMEVIEW_SELECT_CARD);
                           },
                           TimePerspectiveViewRules.CardSelectionRules.SELECT_AS_AE_TE,
                           TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
            }

            /// <summary>
            /// Turns the portfolio-viewer inputs of this step on or off together: the compete level
            /// button subscription, the portfolio hierarchy, the period slider and the security
            /// colliders. p_enablePortfolioHierarchy lets a caller enable everything except the
            /// hierarchy.
            /// </summary>
            private void EnablePortfolioViewerInputs(bool p_enable, bool p_enablePortfolioHierarchy = true)
            {
                if (p_enable == true)
                {
                    //stop duplicate function registrations to make sure the function is only registered once here
                    _frontView.onCompeteLevelButtonClick -= HandlerCompeteLevelButtonClick;
                    _frontView.onCompeteLevelButtonClick += HandlerCompeteLevelButtonClick;
                }
                else
                {
                    // When disabling, unsubscribing means level button clicks are ignored until
                    // the method is called again with true.
                    _frontView.onCompeteLevelButtonClick -= HandlerCompeteLevelButtonClick;
                }

                // The hierarchy is enabled only when both flags are true. For example, (true,
                // false) leaves it disabled, and (false, true) disables it.
                _frontView.EnablePortfolioHierarchyInputs(p_enable && p_enablePortfolioHierarchy);
                _frontView.EnablePeriodSliderBarInputs(p_enable, true);

                // Security colliders are changed only when enabling. A call with false leaves them
                // as they are, and callers that need them off use
                // SetBusinessObjectCollidersEnabled(false) on the card.
                if (p_enable == true)
                {
                    List<Security> listSecurity = _frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                    // Because this runs only when p_enable is true, the value is true in the
                    // SPATIAL_TILE form and false in any other form. Colliders are therefore
                    // switched off, not on, in other forms.
                    bool securityColliderSettings = _frontView.GetMainCard().GetCurrentForm() == FormType.SPATIAL_TILE ? p_enable : false;

                    for (int i = 0; i < listSecurity.Count; ++i)
                    {
                        // Security groups are skipped, so their collider state is never changed
                        // here.
                        if (listSecurity[i].GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                        {
                            listSecurity[i].SetColliderEnabled(securityColliderSettings);
                        }
                    }
                }
            }

            /// <summary>
            /// Creates a new STRATEGY_SUB portfolio for the given strategy, risk and initial cash,
            /// then moves to its level and on into the sandbox. Two asynchronous events must both
            /// finish before the level change: the create request and the closing of the
            /// CREATE_STRATEGY_PORTFOLIO_INFO info card. p_risk is logged nowhere and is not sent
            /// with the request.
            /// </summary>
            private void HandlerRequestCreatePortfolio(StrategyType p_strategyType, float p_risk, int p_initialCash)
            {
                AlbezaDebug.Log(DebugTagType.PORTFOLIO_VIEWER, "REQUEST CREATE STRATEGY: " + p_strategyType);

                // These locals, captured by the callbacks below, join the two events. Whichever
                // event finishes second calls __callbackFinishCreateNewPortfolio. For example, if
                // the request succeeds first, its ID is stored and the flag is set, and the later
                // card close sees the flag and proceeds. If the card closes first, the request
                // callback sees the closed flag and proceeds at once.
                bool __isCreateStrategyPortfolioInfoCardClosed = false;
                bool __isCreateNewPortfolioRequestFinished = false;
                string __createdPortfolioID = string.Empty;
                // The card's current date is captured now and sent as the new portfolio's date, so
                // a later change of the card date doesn't affect the request.
                DateTime cardTimePeriod = _frontView.GetMainCard().GetCardDate();

                // Locks viewer, front-view, toggle, collider and lateral gesture inputs for the
                // whole create flow. Each failure path below restores them, apart from the lateral
                // gestures, which are not re-enabled here.
                EnablePortfolioViewerInputs(false);
                _frontView.EnableInputs(false);
                _frontView.EnableToggleButtonsInputs(false);
                _frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);
                _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, false);

                // Runs once both events are done. It changes the level to the new portfolio, and
                // then either opens the pairs sandbox directly or first fetches equity ratios for
                // group-based strategies.
                void __callbackFinishCreateNewPortfolio(string p_createdPortfolioID)
                {
                    // Level change failed: closes the info card, shows the DATE_MISMATCH_ERROR
                    // popup after a one-second wait, and restores the inputs at once without
                    // waiting for the popup.
                    void _callbackFailToChangeLevelPortfolios()
                    {
                        _frontView.CloseInfoCard(true);
                        Timer.WaitSeconds(1f,
                                          () =>
                                          {
                                              _portfolioViewerApplyStrategy.OpenRestrictionPopup(AskType.DATE_MISMATCH_ERROR);
                                          });

                        _frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);
                        _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                        _frontView.EnableToggleButtonsInputs(true);
                        EnablePortfolioViewerInputs(true);
                    }

                    // Ratios fetched: stores them on the main card, runs a circular background
                    // fade to SANDBOX from the origin, and only after the fade switches to the
                    // sandbox view in CREATE_GROUPS with COMBINED handlers.
                    void _callbackSuccessGetEquityRatiosForPortfolio(List<EquityRatioPaginationObject> p_listEquityRatioPageData)
                    {
                        _portfolioViewerApplyStrategy.UpdateEquitiesRatios(_frontView.GetMainCard(), p_listEquityRatioPageData, p_strategyType);
                        _frontView.GetMainCard().ChangeBackgroundWithCircularFade(Card.CardBackgroundType.SANDBOX,
                                                                                  UnityEngine.Vector3.zero,
                                                                                  () =>
                                                                                  {
                                                                                      CompetitionHUDManager.TimeRangeType timeRangeType = _frontView.GetCompetitionTimeRangeType();
                                                                                      // Colliders are turned off again after the fade,
                                                                                      // just before the view change, so the card's objects
                                                                                      // don't take touches during the switch.
                                                                                      _frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);
                                                                                      ChangeView(View.ViewType.SANDBOX_VIEW,
                                                                                                delegate ()
                                                                                                {
                                                                                                    ChangeStep(StepType.SANDBOX_CREATE_GROUPS, timeRangeType, true);
                                                                                                },
                                                                                                SandboxState.SandboxStateType.CREATE_GROUPS,
                                                                                                SandboxViewRules.EnabledGroupHandlers.COMBINED);

                                                                                  });
                    }

                    // Ratio fetch failed: cancels the sandbox transition and restores the
                    // front-view, toggle, collider and hierarchy inputs in its completion
                    // callback.
                    void _callbackFailureGetEquityRatiosForPortfolio()
                    {
                        _frontView.CancelCircularTransitionToSandbox(() =>
                                                                {
                                                                    _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                                                                    _frontView.EnableToggleButtonsInputs(true);
                                                                    _frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);
                                                                    _frontView.EnablePortfolioHierarchyInputs(true);
                                                                    return;
                                                                });
                    }

                    void _callbackFinishToChangeLevelPortfolios()
                    {
                        // Pairs trading needs no equity ratio fetch. It fades the background and
                        // goes straight to the CREATE_PAIRS sandbox step, passing the time range
                        // read after the fade.
                        if (p_strategyType == StrategyType.PAIRS_TRADING)
                        {
                            _frontView.GetMainCard().ChangeBackgroundWithCircularFade(Card.CardBackgroundType.SANDBOX,
                                                                                      UnityEngine.Vector3.zero,
                                                                                      delegate ()
                                                                                      {
                                                                                          CompetitionHUDManager.TimeRangeType timeRangeType = _frontView.GetCompetitionTimeRangeType();
                                                                                          ChangeView(View.ViewType.SANDBOX_VIEW,
                                                                                                      delegate ()
                                                                                                      {
                                                                                                          ChangeStep(StepType.SANDBOX_CREATE_PAIRS, true, timeRangeType);
                                                                                                      },
                                                                                                      SandboxState.SandboxStateType.CREATE_PAIRS);
                                                                                      });
                            return;
                        }

                        // Other strategies keep front-view inputs off while their equity ratios
                        // are fetched for the newly created portfolio ID.
                        _frontView.EnableInputs(false);
                        BeltatoBackend.instance.CompeteManager.GetEquityRatiosForPortfolio(RequestProcessType.USER_GET,
                                                                                             p_createdPortfolioID,
                                                                                             p_strategyType,
                                                                                             _callbackSuccessGetEquityRatiosForPortfolio,
                                                                                             _callbackFailureGetEquityRatiosForPortfolio);
                    }

                    // Moves the front view to the created portfolio's level. The finish and
                    // failure callbacks above decide what happens next.
                    _portfolioViewerApplyStrategy.AttemptToChangePortfolioLevel(_frontView, p_createdPortfolioID, _callbackFinishToChangeLevelPortfolios, _callbackFailToChangeLevelPortfolios, true);
                }

                // Create request failed: same handling as the level change failure, with a delayed
                // DATE_MISMATCH_ERROR popup and immediate input restoration.
                Action __callbackCreatePortfolioFailed = () =>
                {
                    _frontView.CloseInfoCard(true);
                    Timer.WaitSeconds(1, () =>
                    {
                        _portfolioViewerApplyStrategy.OpenRestrictionPopup(AskType.DATE_MISMATCH_ERROR);
                    });
                    _frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);
                    _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                    _frontView.EnableToggleButtonsInputs(true);
                    EnablePortfolioViewerInputs(true);
                };

                Action<string> __callbackCreateNewPortfolioRequestFinished = (string p_createdPortfolioID) =>
                {
                    // If the info card is already closed this is the second event, so it proceeds
                    // now. Otherwise it saves the ID for the close handler.
                    if (__isCreateStrategyPortfolioInfoCardClosed == true)
                    {
                        __callbackFinishCreateNewPortfolio(p_createdPortfolioID);
                        return;
                    }

                    __createdPortfolioID = p_createdPortfolioID;
                    __isCreateNewPortfolioRequestFinished = true;
                };

                // Declared as null first so the lambda can refer to itself and unsubscribe after
                // its first matching call.
                Action<InfoCard.InfoCardType> __callbackFinishCloseInfoCard = null;
                __callbackFinishCloseInfoCard = (InfoCard.InfoCardType p_infoCardType) =>
                {
                    // Only the close of the create-strategy info card counts. Closes of other info
                    // card types leave the subscription in place.
                    if (p_infoCardType == InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO)
                    {
                        _frontView.onFinishedCloseInfoCard -= __callbackFinishCloseInfoCard;

                        __isCreateStrategyPortfolioInfoCardClosed = true;

                        if (__isCreateNewPortfolioRequestFinished == true)
                        {
                            __callbackFinishCreateNewPortfolio(__createdPortfolioID);
                        }
                    }
                };

                // Removing before adding keeps this handler from being subscribed twice to the
                // event.
                _frontView.onFinishedCloseInfoCard -= __callbackFinishCloseInfoCard;
                _frontView.onFinishedCloseInfoCard += __callbackFinishCloseInfoCard;

                // Starts closing the info card. Its completion raises onFinishedCloseInfoCard,
                // which reaches the handler subscribed above.
                _frontView.CloseInfoCard(false);

                // Adapts the backend's completion event to the two paths: on success it passes
                // CreatedPortfolioID to the join logic, and otherwise it runs the failure action.
                void __callbackRequestToCreatePortfolioFinished(object p_src, OnCreateFinishEventArgs p_args)
                {
                    if (p_args.IsSuccess == true)
                    {
                        __callbackCreateNewPortfolioRequestFinished(p_args.CreatedPortfolioID);
                    }
                    else
                    {
                        __callbackCreatePortfolioFailed();
                    }
                }

                // Sends the create request for the signed-in user's email as a STRATEGY_SUB
                // portfolio with the strategy, initial cash and captured card date.
                BeltatoBackend.instance.CompeteManager.CreatePortfolio(BeltatoBackend.instance.UserManager.User.email,
                                                                         PortfolioType.STRATEGY_SUB,
                                                                         p_strategyType,
                                                                         p_initialCash,
                                                                         cardTimePeriod,
                                                                         __callbackRequestToCreatePortfolioFinished);
            }

            /// <summary>
            /// Opens a portfolio's contents by closing the info card and, once it has closed,
            /// changing the front view to that portfolio's level. MASTER, STRATEGY and STRATEGY_SUB
            /// each have a branch, and any other type does nothing. Each branch's handler
            /// unsubscribes itself on the first close it receives, whatever the info card type.
            /// </summary>
            private void HandlePortfolioShowContents(Portfolio p_portfolio)
            {
                if (p_portfolio.GetPortfolioData().portfolioType == PortfolioType.MASTER)
                {
                    Action<InfoCard.InfoCardType> __handleOnCloseMasterPortfolioInfoCard = null;
                    __handleOnCloseMasterPortfolioInfoCard = (InfoCard.InfoCardType p_infoType) =>
                    {
                        _frontView.onFinishedCloseInfoCard -= __handleOnCloseMasterPortfolioInfoCard;

                        Action __handleSuccessAttemptToChangePortfolioLevel = () =>
                        {
                            _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                            _frontView.SetCompetitionPeriodDropdownInteractable(true, true);
                            EnablePortfolioViewerInputs(true);
                        };

                        Action __handleFailureAttemptToChangePortfolioLevel = () =>
                        {
                            _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                            _frontView.SetCompetitionPeriodDropdownInteractable(true, true);
                            EnablePortfolioViewerInputs(true);
                        };

                        // MASTER additionally locks the competition period dropdown during the
                        // level change, and both outcomes unlock it along with the other inputs.
                        EnablePortfolioViewerInputs(false);
                        _frontView.EnableInputs(false);
                        _frontView.SetCompetitionPeriodDropdownInteractable(false, true);
                        _portfolioViewerApplyStrategy.AttemptToChangePortfolioLevel(_frontView, p_portfolio.GetUniqueID(), __handleSuccessAttemptToChangePortfolioLevel, __handleFailureAttemptToChangePortfolioLevel);
                    };

                    _frontView.onFinishedCloseInfoCard += __handleOnCloseMasterPortfolioInfoCard;
                    _frontView.CloseInfoCard();
                }
                else if (p_portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY)
                {
                    Action<InfoCard.InfoCardType> __handleCloseCompeteStrategyInfoCard = null;
                    __handleCloseCompeteStrategyInfoCard = (InfoCard.InfoCardType p_infoType) =>
                    {
                        _frontView.onFinishedCloseInfoCard -= __handleCloseCompeteStrategyInfoCard;

                        Action __handleSuccessAttemptToChangePortfolioLevel = () =>
                        {
                            _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                            EnablePortfolioViewerInputs(true);
                        };

                        Action __handleFailureAttemptToChangePortfolioLevel = () =>
                        {
                            _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                            EnablePortfolioViewerInputs(true);
                        };

                        // STRATEGY portfolios change level with only the viewer and front-view
                        // inputs locked. Success and failure restore the same inputs.
                        EnablePortfolioViewerInputs(false);
                        _frontView.EnableInputs(false);
                        _portfolioViewerApplyStrategy.AttemptToChangePortfolioLevel(_frontView, p_portfolio.GetUniqueID(), __handleSuccessAttemptToChangePortfolioLevel, __handleFailureAttemptToChangePortfolioLevel);
                    };

                    _frontView.onFinishedCloseInfoCard += __handleCloseCompeteStrategyInfoCard;
                    _frontView.CloseInfoCard();
                }
                else if (p_portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
                {
                    Action<InfoCard.InfoCardType> __handleCloseSubPortfolioInfoCard = null;
                    __handleCloseSubPortfolioInfoCard = (InfoCard.InfoCardType p_infoType) =>
                    {
                        _frontView.onFinishedCloseInfoCard -= __handleCloseSubPortfolioInfoCard;

                        // After a successful level change into a sub-portfolio, inputs are
                        // restored first. Then up to two hint sequences may lock them again.
                        void __handleSuccessAttemptToChangePortfolioLevel()
                        {
                            _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                            EnablePortfolioViewerInputs(true);

                            // Freeform hints appear only for AD_HOC sub-portfolios while the owner
                            // still reports them as showing. Their completion restores the inputs
                            // and calls BlockCompeteFreeformHints.
                            if (p_portfolio.GetPortfolioData().investmentStrategy == StrategyType.AD_HOC && _portfolioViewerApplyStrategy.GetShowCompeteFreeformHints() == true)
                            {
                                _frontView.EnableInputs(false);
                                _frontView.SetCompetitionPeriodDropdownInteractable(false, true);
                                _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                                _portfolioViewerApplyStrategy.ShowFreeformHints(() =>
                                {
                                    _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                                    _frontView.SetCompetitionPeriodDropdownInteractable(true, true);
                                    _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                                    _portfolioViewerApplyStrategy.BlockCompeteFreeformHints();
                                });
                            }

                            // The sub-portfolio hints are checked on their own, not as an else to
                            // the freeform check, so both hint sequences can be started from the
                            // same success call. They run only when the grid view hint flag is
                            // false and the sub-portfolio hint flag is true.
                            if (_portfolioViewerApplyStrategy.GetShowGridViewHint() == false && _portfolioViewerApplyStrategy.GetShowSubPortfolioHint() == true)
                            {
                                _frontView.EnableInputs(false);
                                _frontView.SetCompetitionPeriodDropdownInteractable(false, true);
                                _portfolioViewerApplyStrategy.ShowSubPortfolioHints(() =>
                                {
                                    _portfolioViewerApplyStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                                    _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                                    _frontView.SetCompetitionPeriodDropdownInteractable(true, true);
                                    _portfolioViewerApplyStrategy.BlockCompeteSubPortfolioHints();
                                });
                            }
                        }

                        void __handleFailureAttemptToChangePortfolioLevel()
                        {
                            _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                            EnablePortfolioViewerInputs(true);
                        }

                        EnablePortfolioViewerInputs(false);
                        _frontView.EnableInputs(false);
                        _portfolioViewerApplyStrategy.AttemptToChangePortfolioLevel(_frontView, p_portfolio.GetUniqueID(), __handleSuccessAttemptToChangePortfolioLevel, __handleFailureAttemptToChangePortfolioLevel);
                    };

                    _frontView.onFinishedCloseInfoCard += __handleCloseSubPortfolioInfoCard;
                    _frontView.CloseInfoCard();
                }
            }

            /// <summary>
            /// Handles a compete level button click. A click on the level that is already active
            /// does nothing. Otherwise it locks inputs, including lateral gestures, and changes the
            /// front view to the clicked portfolio's level.
            /// </summary>
            private void HandlerCompeteLevelButtonClick(string p_portfolioId)
            {
                string __currentActivePortfolioId = _frontView.GetLevelPortfolioIdFromCompetition();
                if (__currentActivePortfolioId != p_portfolioId)
                {
                    Action __handleSuccessAttemptToChangePortfolioLevel = () =>
                    {
                        // The competition's level selection is updated only after a successful
                        // change, so a failed change leaves the previous level marked as active.
                        _frontView.SetLevelInCompetition(p_portfolioId);
                        _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                        EnablePortfolioViewerInputs(true);

                        Portfolio __portfolio = (Portfolio)_frontView.GetMainCard().GetActivePortfolioObject();
                        // When the new level is a master portfolio and master hints are still
                        // enabled, the hints are shown at the portfolio's world position with
                        // front-view inputs locked until they finish.
                        if (__portfolio.GetPortfolioData().portfolioType == PortfolioType.MASTER
                            && _portfolioViewerApplyStrategy.GetShowCompeteMasterHints() == true)
                        {
                            _frontView.EnableInputs(false);
                            _portfolioViewerApplyStrategy.ShowCompeteMasterHints(__portfolio.transform.position, 
                                                                                () =>
                                                                                {
                                                                                    _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                                                                                });
                            // BlockCompeteMasterHints is called right after the hints start, not
                            // in their completion, so the master hints are blocked even if the
                            // hint sequence doesn't finish.
                            _portfolioViewerApplyStrategy.BlockCompeteMasterHints();
                        }
                    };

                    Action __handleFailureAttemptToChangePortfolioLevel = () =>
                    {
                        _frontView.EnableInputs(_portfolioViewerApplyStrategy.inputsEnabled);
                        EnablePortfolioViewerInputs(true);
                    };

                    EnablePortfolioViewerInputs(false);
                    _frontView.EnableInputs(false);
                    _portfolioViewerApplyStrategy.TryEnableLateralTriggerGestures(_frontView, false);
                    _portfolioViewerApplyStrategy.AttemptToChangePortfolioLevel(_frontView, p_portfolioId, __handleSuccessAttemptToChangePortfolioLevel, __handleFailureAttemptToChangePortfolioLevel);
                }
            }

            #endregion //Core
            #region Overrides

            /// <summary>
            /// Identifies this step to the owning strategy as FRONTVIEW_LATEST_DATE.
            /// </summary>
            public override StepType GetStepType()
            {
                return StepType.FRONTVIEW_LATEST_DATE;
            }

            #endregion //Overrides
        }

        private partial class StepFrontViewEarlierDate : FrontViewStrategyStep
        {
            private FormType _originalFormType;
            private StackedTileForm _stackedTileForm;

            private int _currentPageIndex;
            private int _requestedPageIndex;


            private Albeza.TimerNode _timerNode;


            /// <summary>
            /// Casts the owning strategy with 'as', so it yields null if the owner is not a
            /// PortfolioViewerApplyStrategy instead of throwing.
            /// </summary>
            private PortfolioViewerApplyStrategy _portfolioViewerApplyStrategy => GetApplyStrategy() as PortfolioViewerApplyStrategy;

            /// <summary>
            /// Returns the _ownerStrategy set on the step, typed as the base Strategy.
            /// </summary>
            private Strategy GetApplyStrategy() => _ownerStrategy;
        }
    }
}
