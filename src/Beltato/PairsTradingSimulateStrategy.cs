/*
 * Runs the simulate-mode pairs trading flow as a chain of steps. Activation loads card data for
 * the portfolio given as the first argument, recalculates the analysis-period value objects, then
 * opens the front view and enters START. CreateStep maps each step type to a nested step class,
 * and most of those override handlers so that control moves on through ChangeStep and ChangeView.
 * The steps built here cover time perspective period selection, equity selection, an automatic
 * move into the sandbox to create pairs, waiting for trading, trading, and the stopped and
 * finished trading states. Several steps share the generic canvas switch-form button: they rebind
 * its callback between a show-grid handler and a close-grid handler, and they turn its inputs off
 * while a card form change animates.
 */
using UnityEngine;
using System.Collections.Generic;
using Beltato.Static.Popup;
using System;

namespace Beltato
{
    public class PairsTradingSimulateStrategy : SimulateStrategy
    {
        /// <summary>
        /// Runs base initialization first and only then marks the strategy as PAIRS_TRADING, so
        /// this value replaces anything the base call assigned.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();
            strategyType = StrategyType.PAIRS_TRADING;
        }
        
        /// <summary>
        /// Chains base activation with an asynchronous data load. Once the data is ready it
        /// switches to the front view and passes the card data, time periods and backend data
        /// along. When that view change completes, it reports activation as finished and enters
        /// START. p_args must carry a PortfolioVO at index 0, because InitializeData casts it.
        /// </summary>
        public override void Activate(Dictionary<View.ViewType, View> p_dictViews,  GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);

            InitializeData(
                (CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, BackendBusinessObjectData p_backendBusinessObjectData) => 
                {
                    ChangeView(View.ViewType.FRONT_VIEW, () => 
                    {
                        // Activation is reported finished before the first step is created, so
                        // START begins only after the strategy counts as active.
                        FinishedActivateStrategy();
                        ChangeStep(StepType.START);
                    }, p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);     
                },
                p_args
            );
        }

        /// <summary>
        /// After base teardown, finishes the current step so that its own Finish can detach its
        /// handlers; the null-conditional covers deactivation before any step exists.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();
            _currentStep?.Finish();
        }

        /// <summary>
        /// Loads environment data for the portfolio in p_args[0], then builds a map from portfolio
        /// id to earliest transaction date. It recalculates value objects for the ANALYSIS period
        /// and copies every resulting object onto the main card. Next it computes the min and max
        /// scaling for the current period's step count. After waiting two frames it hands the three
        /// data objects to p_callbackFinish.
        /// </summary>
        private void InitializeData(Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish, params object[] p_args)
        {
            PortfolioVO portfolio = (PortfolioVO)p_args[0];

            InitializeDataForEnvironment(portfolio, (CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, BackendBusinessObjectData p_backendBusinessObjectData) =>
            {   
                // earliest transaction date from portfolio
                Dictionary<string, DateTime> earliestTransactionsByPortfolio = new Dictionary<string, DateTime>();
                // The portfolios are read from the card data returned by
                // InitializeDataForEnvironment, not from the PortfolioVO passed in.
                List< PortfolioSerializedData > portfolios = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);

                // Dictionary.Add throws ArgumentException if two portfolios share an id, so
                // portfolio ids must be unique here.
                for ( int i = 0 ; i < portfolios.Count ; i ++ ) {
                    earliestTransactionsByPortfolio.Add( portfolios[i].id , portfolios[i].earliestTransactionDate );
                }

                // Recalculation completes through a callback, so the copy and scaling steps below
                // run only after it finishes; the earliest-date map is passed as its last
                // argument.
                p_backendBusinessObjectData.RecalculateBusinessObjectVOs( TimePeriodType.ANALYSIS , p_dictTimePeriods , p_mainCardData.listDataRequest ,  () =>
                {
                    // Each value object is registered on the main card under its own business
                    // object type with the VALUE_OBJECT container type.
                    foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> keyPair in p_backendBusinessObjectData.dictBusinessObjectVO)
                    {
                        BusinessObject.BusinessObjectType type = keyPair.Key;
                        List<object> list = keyPair.Value;
                        for (int i = 0; i < list.Count; i++)
                        {
                            p_mainCardData.AddBusinessObject(type, DataContainerType.VALUE_OBJECT, list[i]);
                        }
                    }

                    // The step count is endStep minus startStep; for example, startStep 10 and
                    // endStep 250 give 240, and the scaling fit is computed for those 240 steps.
                    int numSteps = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;
                    // The results are written through out parameters straight into the card data's
                    // minScaling and maxScaling fields.
                    p_mainCardData.GetMinMaxScalingToFitBOsForStep(numSteps, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);

                    // The finish callback is deferred by two frames; if it is null, the chain
                    // simply ends here.
                    Albeza.Timer.WaitFrames(2, () =>
                    {
                        p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
                    });

                } , earliestTransactionsByPortfolio ) ;
            });
        }
        
        /// <summary>
        /// Acts as the step factory for this strategy; any step type not listed falls back to
        /// base.CreateStep, which is how TIMEPERSPECTIVE_SELECT_PERIOD, requested from StepStart,
        /// gets built.
        /// </summary>
        protected override Strategy.StrategyStep CreateStep(Strategy.StepType p_step)
        {
            Strategy.StrategyStep step;
            switch (p_step)
            {
                case Strategy.StepType.START:
                    step = new StepStart();
                    break;
                case StepType.FRONTVIEW_SELECT_EQUITIES:
                    step = new StepFrontViewSelectEquities();
                    break;
                case StepType.FRONTVIEW_PLAYBACK:
                    step = new StepFrontViewPlayback();
                    break;
                case StepType.FRONTVIEW_PLAYBACK_STOPPED:
                    step = new StepFrontViewPlaybackStopped();
                    break;
                case StepType.FRONTVIEW_AUTOMATIC_ENTER_SANDBOX:
                    step = new StepFrontViewAutomaticEnterSandbox();
                    break;
                case StepType.SANDBOX_CREATE_PAIRS:
                    step = new StepSandboxCreatePairs();
                    break;
                case StepType.FRONTVIEW_WAITING_TRADING:
                    step = new StepFrontViewWaitingTrading();
                    break;  
                case StepType.FRONTVIEW_TRADING_STOPPED:
                    step = new StepFrontViewTradingStopped();
                    break;
                case StepType.FRONTVIEW_FINISHED_TRADING:
                    // This side effect runs when the finished-trading step is created, not when it
                    // starts; it hides the time slider only if a time perspective view is
                    // registered.
                    if (_dictViews.ContainsKey(View.ViewType.TIME_PERSPECTIVE_VIEW))
                    {
                        Debug.Log("###Learn Strategy Dict contains TPV");
                        ((TimePerspectiveView)_dictViews[View.ViewType.TIME_PERSPECTIVE_VIEW]).HideTimeSlider(true);
                    }
                    step = new StepFrontViewFinishedTrading();
                    break;
                case StepType.FRONTVIEW_TRADING:
                    step = new StepFrontViewTrading();
                    break;
                default:
                    step = base.CreateStep(p_step);
                    break;
            }

            return step;
        }

        /// <summary>
        /// Sets the card to the analysis end date, then waits two frames and shows the front view.
        /// It plays the camera-in animation, and when that ends it starts the background track and
        /// opens the time perspective view with SELECT_AE and SHOWS_AS_AE_TE rules. Once that view
        /// is ready it enters TIMEPERSPECTIVE_SELECT_PERIOD.
        /// </summary>
        private class StepStart : SimulateStrategy.StepStart
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                // The date is set while the front view object is still waiting to be activated,
                // two frames before it is shown.
                _frontView.SetCardToAnalysisEndDate();
                Albeza.Timer.WaitFrames(2, () =>{
                    _frontView.gameObject.SetActive(true);
                    CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, () =>
                    {
                        AudioManager.instance.PlayBackground("pairsTrading", true , Beltato.ModeType.SIMULATE);
                        ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () =>
                        {
                            ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_PERIOD);
                        }, TimePerspectiveViewRules.CardSelectionRules.SELECT_AE, TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
                    }); 
                });
            }

            /// <summary>
            /// Left empty because Start subscribes no handlers that would need removal.
            /// </summary>
            public override void Finish() { }

            public override Strategy.StepType GetStepType()
            {
                return Strategy.StepType.START;
            }
        }

        /// <summary>
        /// Overrides the move from equity selection to the spatial layout so that it is gated by
        /// the strategy's security limits.
        /// </summary>
        private class StepFrontViewSelectEquities : SimulateStrategy.StepFrontViewSelectEquities
        {
            protected override void HandleSwitchToSpatial()
            {
                // The active equity count comes from the main card's data, read through
                // GetCardData(true).
                int count = _frontView.GetMainCard().GetCardData(true).numberOfActiveEquities;
                // The range check is inclusive. With MinActivated 2 and MaxActivated 10, a count
                // of 1 or 11 does nothing and the step stays put, while a count of 2 through 10
                // proceeds.
                if (count >= _genericCanvas.GetSecurityLimitForStrategy(BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy).MinActivated && count <= _genericCanvas.GetSecurityLimitForStrategy(BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy).MaxActivated)
                {

                    base.HandleSwitchToSpatial();
                    // Everything that follows waits for the spatial tile form change to finish,
                    // including saving the card's securities to the active portfolio.
                    _frontView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, () =>
                    {
                        _ownerStrategy.SaveCardSecuritiesToActivePortfolio(_frontView.GetMainCard().GetCardData(true));
                        AudioManager.instance.TurnUpBackgroundVolume();
                        _frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                        _frontView.SetMainCardGestureLocked(false);
                        // Leaves equity selection for the step that carries the card into the
                        // sandbox automatically.
                        ChangeStep(StepType.FRONTVIEW_AUTOMATIC_ENTER_SANDBOX);
                    });
                }
            }

            /// <summary>
            /// Replaces the base handling without calling it; switching to stacked tiles only
            /// deactivates all active tiles.
            /// </summary>
            protected override void HandleSwitchToStackedTile()
            {
                _frontView.GetMainCard().DeactivateAllActiveTiles();
            }
        }

        private class StepFrontViewPlayback : SimulateStrategy.StepFrontViewPlayback
        {
            /// <summary>
            /// Any attempt to start playing forward is redirected to FRONTVIEW_WAITING_TRADING.
            /// </summary>
            protected override void StepFrontViewAttemptToStartPlayForwardChangeStep()
            {
                ChangeStep(StepType.FRONTVIEW_WAITING_TRADING);
            }
        }
        
        private class StepFrontViewPlaybackStopped : Strategy.StepFrontViewPlaybackStopped
        {
            /// <summary>
            /// Playback from the stopped state is also redirected to FRONTVIEW_WAITING_TRADING.
            /// </summary>
            protected override void FrontViewPlaybackChangeStep()
            {
                ChangeStep(StepType.FRONTVIEW_WAITING_TRADING);
            }
        }

        private class StepFrontViewAutomaticEnterSandbox : SimulateStrategy.StepFrontViewAutomaticEnterSandbox
        {

            /// <summary>
            /// Runs base start, then disables the playback button synchronously, ahead of the
            /// delayed chain. After 0.25 seconds it fades the card background to SANDBOX from
            /// Vector3.zero, opens the sandbox view in the CREATE_PAIRS state, and enters
            /// SANDBOX_CREATE_PAIRS.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args) 
            {
                base.Start(p_strategy, p_view , p_args);
                Albeza.Timer.WaitSeconds(0.25f, () => 
                {
                    _frontView.GetMainCard().ChangeBackgroundWithCircularFade(Card.CardBackgroundType.SANDBOX, Vector3.zero, () =>
                    {
                        ChangeView(View.ViewType.SANDBOX_VIEW, () =>
                        {
                            ChangeStep(StepType.SANDBOX_CREATE_PAIRS);
                        }, SandboxState.SandboxStateType.CREATE_PAIRS);
                    });
                });  
                ((FrontViewCanvas)_frontView.canvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            }
        }

        /// <summary>
        /// Pair creation in the sandbox, where the switch-form button toggles a grid display on and
        /// off by swapping its callback between HandleShowGridView and HandleCloseGridView.
        /// </summary>
        private class StepSandboxCreatePairs : Strategy.StepSandboxCreatePairs
        {
            /// <summary>
            /// Shows the switch-form button, enables it and binds it to HandleShowGridView, so the
            /// first press opens the grid.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                _ownerStrategy._genericCanvas.ActivateSwitchFormButton(true);
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                _ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
            }

            /// <summary>
            /// Only disables the button's inputs; the button stays visible and its last callback
            /// stays bound for the next step to rebind.
            /// </summary>
            public override void Finish()
            {
                base.Finish();
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
            }

            /// <summary>
            /// Hides rulers, detaches hold-to-front-view and hides the date text. It then morphs
            /// the card into stacked tiles. When the form change ends, the callback re-enables the
            /// button, binds it to close the grid, locks card gestures and shows the PAIRS_TRADING
            /// grid.
            /// </summary>
            private void HandleShowGridView()
            {
                Action callback = () =>
                {
                    _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                    _ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleCloseGridView);
                    _sandboxView.SetMainCardGestureLocked(true);
                    _ownerStrategy._genericCanvas.ShowGridDisplay(StrategyType.PAIRS_TRADING , true );
                };

                _sandboxView.HideRulers(0.4f);
                EnableHoldFingerToFrontView(false);
                (_sandboxView.canvas as SandboxViewCanvas).ShowDateTimeText(false);
                // Inputs stay off during the form change so a second press cannot start another
                // change before the callback rebinds the button.
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                _sandboxView.GetMainCard().ChangeForm(FormType.STACKED_TILE, callback);
            }

            /// <summary>
            /// Hides the grid and restores rulers and date text. It then collects the cusips of
            /// stacked tiles that are not selected and passes them to remove EQUITY_PAIR_CONNECTOR
            /// connections from the card data, before morphing back to spatial tiles.
            /// </summary>
            private void HandleCloseGridView() 
            {
                _ownerStrategy._genericCanvas.HideGridDisplay();
                _sandboxView.ShowRulers(0.4f);
                (_sandboxView.canvas as SandboxViewCanvas).ShowDateTimeText(true);

                List<StackedTileData> listSecurities = _sandboxView.GetMainCard().GetBusinessObjectListByType<StackedTileData>(BusinessObject.BusinessObjectType.SECURITY);
                // For example, with tiles A and C selected and B not, the set holds only B; the
                // HashSet also collapses a cusip that appears more than once.
                HashSet<string> setCusipsToDelete = new HashSet<string>();
                for (int i = 0; i < listSecurities.Count; i++)
                {
                    if (!listSecurities[i].isSelected)
                    {
                        setCusipsToDelete.Add(listSecurities[i].cusip);
                    }
                }

                _sandboxView.GetCardData(false).RemoveListBusinessObjectConnectionsOfType(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, setCusipsToDelete);

                // After the spatial form change, this hides non-activated securities and
                // reattaches the hold handler. It binds the button back to showing the grid and
                // unlocks gestures. It also requires the current sandbox state to be a
                // SandboxCreatePairsState so that pair connectors can be reinitialized.
                Action callback = () =>
                {

                    // Iterates over a copy of the list returned by the card.
                    List<Security> securities = new List<Security>(_sandboxView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));
                    //Hiding the non activated securities
                    for (int i = 0; i < securities.Count; i++)
                    {
                        if (!securities[i].IsActivated())
                        {
                            securities[i].gameObject.SetActive(false);
                        }
                    }

                    EnableHoldFingerToFrontView(true);

                    _ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
                    _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                    _sandboxView.SetMainCardGestureLocked(false);
                    ((_sandboxView.currentSandboxStateInstance) as SandboxCreatePairsState).InitializeEquityPairConnectors(true);
                };
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                _sandboxView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, callback);
            }

            /// <summary>
            /// Always unsubscribes first, so repeated true calls leave exactly one subscription and
            /// false leaves none.
            /// </summary>
            private void EnableHoldFingerToFrontView(bool p_value)
            {
                _sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;
                if (p_value)
                {
                    _sandboxView.onHoldFingerOnMainCard += HoldFingerToFrontView;
                }
            }

            /// <summary>
            /// Starts the circular transition from the finger-down event; once it completes, it
            /// switches to the front view and enters FRONTVIEW_WAITING_TRADING.
            /// </summary>
            protected override void HoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                _sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, () =>
                {
                    ChangeView(View.ViewType.FRONT_VIEW, () =>
                    {
                        ChangeStep(StepType.FRONTVIEW_WAITING_TRADING);
                    });
                });
            }
        }

        /// <summary>
        /// Waits on the front view before trading begins. Both start paths bind the switch-form
        /// button to HandleShowGridView, and the path without pairs also wires up slider, hold,
        /// info-card and tap handlers.
        /// </summary>
        private class StepFrontViewWaitingTrading : Strategy.StepFrontViewWaitingTrading
        {
            /// <summary>
            /// Holds securities that HandleCloseGridView hid; they stay on the card until
            /// StartFrontViewTrading removes them, just before moving to FRONTVIEW_TRADING.
            /// </summary>
            private List<Security> _listCardToBeRemovedEquities = new List<Security>();

            protected override void StartWithPairs()
            {
                base.StartWithPairs();
                _ownerStrategy._genericCanvas.ActivateSwitchFormButton(true);
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                _ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);       
            }

            protected override void StartWithoutPairs()    
            {
                base.StartWithoutPairs();
                _ownerStrategy._genericCanvas.ActivateSwitchFormButton(true);
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                _ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);  
                // These subscriptions are made only on the path without pairs.
                _frontView.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
                _frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
                _frontView.onFinishedCloseInfoCard += HandleOnStrategyCloseSecurityInfoCardWithoutPairs;
                _frontView.onTapMainCardBusinessObject += HandleOnStrategyTapMainCardBusinessObjectWithoutTransactionsWithoutPairs;
            }

            /// <summary>
            /// Unsubscribes the slider, info-card close and tap handlers, clears the button
            /// callback and cancels the securities fade tween.
            /// </summary>
            public override void Finish()
            {
                base.Finish();
                 _frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
                _frontView.onFinishedCloseInfoCard -= HandleOnStrategyCloseSecurityInfoCardWithoutPairs;
                _frontView.onTapMainCardBusinessObject -= HandleOnStrategyTapMainCardBusinessObjectWithoutTransactionsWithoutPairs;
                _ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(null);
                _fadeInOutSecuritiesTweenService.CancelTween();
            }

            /// <summary>
            /// Disables the switch-form button while the tapped object's info card is open; the
            /// matching close handler re-enables it.
            /// </summary>
            protected override void HandleOnStrategyTapMainCardBusinessObjectWithoutTransactions(BusinessObject p_businessObject)
            {
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                base.HandleOnStrategyTapMainCardBusinessObjectWithoutTransactions(p_businessObject);
            }

            /// <summary>
            /// Re-enables the switch-form button when the info card closes. Slider inputs are
            /// turned off before the base close runs.
            /// </summary>
            protected override void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type) 
            {
                _frontView.EnablePeriodSliderBarInputs(false, true);
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                base.HandleOnStrategyCloseSecurityInfoCard(p_type);
            }

            /// <summary>
            /// Once the background change animation ends, the flow returns to the sandbox in
            /// CREATE_PAIRS and to SANDBOX_CREATE_PAIRS.
            /// </summary>
            protected override void FinishedBackgroundChangeAnimation()
            {
                base.FinishedBackgroundChangeAnimation();
                
                ChangeView( View.ViewType.SANDBOX_VIEW , () =>
                {
                    ChangeStep( StepType.SANDBOX_CREATE_PAIRS);
                },  SandboxState.SandboxStateType.CREATE_PAIRS);
            }

            /// <summary>
            /// Resumes trading. It assumes at least one portfolio is on the card, since it reads
            /// index 0. If that portfolio's position lies outside the card, the card first scales
            /// over 1 second with QUAD_OUT to show every object; otherwise trading starts at once.
            /// </summary>
            protected override void HandleOnStrategyTapMainCardResumeTrade()
            {
                Action callback = () =>
                {
                    _frontView.ReactivatePlayforwardDynamicScaling();
                    _frontView.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.SELECTED);
                    StartFrontViewTrading();
                };
                if (!_frontView.GetMainCard().IsPointInsideCard(_frontView.GetMainCard().GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO)[0].transform.position))
                {
                    _frontView.GetMainCard().ScaleCardToShowAllBusinessObjects(true, 1f, EaseType.QUAD_OUT, callback);
                }
                else
                {
                    callback();
                }
            }

            /// <summary>
            /// Hides the switch-form button, removes the securities deferred by HandleCloseGridView
            /// from the card, and enters FRONTVIEW_TRADING.
            /// </summary>
            private void StartFrontViewTrading()
            {
                _ownerStrategy._genericCanvas.ActivateSwitchFormButton(false);
                for ( int i = 0 ; i < _listCardToBeRemovedEquities.Count ; i ++ ){
                    _frontView.GetMainCard().RemoveBusinessObject(_listCardToBeRemovedEquities[i]);
                }
                ChangeStep(StepType.FRONTVIEW_TRADING);
            }

            /// <summary>
            /// Compares the card's current step in its period with the period length, endStep minus
            /// startStep. With startStep 0 and endStep 120, a current step of 120 does nothing,
            /// while 80 moves to FRONTVIEW_PLAYBACK_STOPPED. The comparison is exact float
            /// equality.
            /// </summary>
            private void HandleOnPeriodSliderStopDragging(float p_stepPercentage, TimePeriodType p_timePeriodType)
            {
                float currentFrontViewCardStepInPeriod = _frontView.GetMainCard().GetCardCurrentStepInPeriod();
                float frontViewMaxSteps = _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - _frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;

                if (currentFrontViewCardStepInPeriod != frontViewMaxSteps)
                {
                    ChangeStep(StepType.FRONTVIEW_PLAYBACK_STOPPED);
                }
            }

           /// <summary>
           /// Tap handler for the path without pairs: disables the switch-form button and opens the
           /// info card with false as the second argument.
           /// </summary>
           private void HandleOnStrategyTapMainCardBusinessObjectWithoutTransactionsWithoutPairs(BusinessObject p_businessObject)
            {
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                OpenInfoCardForBusinessObject(p_businessObject, false);
            }

            /// <summary>
            /// Re-enables the switch-form button when an info card closes on the path without
            /// pairs.
            /// </summary>
            private void HandleOnStrategyCloseSecurityInfoCardWithoutPairs(InfoCard.InfoCardType p_type)
            {
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
            }

            /// <summary>
            /// Closes the grid only if the active equity count lies within the PAIRS_TRADING
            /// limits, inclusive. Whether or not the check passes, the card is then set to the
            /// analysis end date and slider inputs are disabled.
            /// </summary>
            private void HandleCloseGridView()
            {
                int count = _frontView.GetMainCard().GetCardData(true).numberOfActiveEquities;
                if (count >= _ownerStrategy._genericCanvas.GetSecurityLimitForStrategy(StrategyType.PAIRS_TRADING).MinActivated && count <= _ownerStrategy._genericCanvas.GetSecurityLimitForStrategy(StrategyType.PAIRS_TRADING).MaxActivated)
                {
                    _ownerStrategy._genericCanvas.HideGridDisplay();
                    _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                    _frontView.ShowRulers(0.4f);
                    _frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
                    // After the spatial form change, non-activated securities are hidden and
                    // queued for removal rather than removed at once. Hold-to-sandbox is
                    // re-enabled, the button is rebound to show the grid, gestures are locked, and
                    // the card's securities are saved to the active portfolio.
                    _frontView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, () =>
                    {
                        List<Security> securities = _frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
                        // Cleared on every successful close, so only the latest grid selection
                        // decides which securities get removed.
                        _listCardToBeRemovedEquities.Clear();
                        //Removing the non activated securities
                        for (int i = 0; i < securities.Count; i++)
                        {
                            if (!securities[i].IsActivated())
                            {
                                _listCardToBeRemovedEquities.Add(securities[i]);
                                securities[i].gameObject.SetActive(false);
                            }
                        }
                        EnableFrontViewHoldToSandbox(true);
                        _ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
                        _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                        _frontView.SetMainCardGestureLocked(true);
                        _ownerStrategy.SaveCardSecuritiesToActivePortfolio(_frontView.GetMainCard().GetCardData(true));
                    });
                }
                _frontView.SetCardToAnalysisEndDate();
                _frontView.EnablePeriodSliderBarInputs(false, true);
            }

            /// <summary>
            /// Hides non-activated securities, detaches hold-to-sandbox and turns button inputs off
            /// during the stacked tile change. The enable on entry is overridden by that disable
            /// before the animation starts. The callback assumes the current form data is a
            /// StackedTileForm.
            /// </summary>
            private void HandleShowGridView()
            {
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                List<Security> securities = new List<Security>(_frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));
                //Hiding the non activated securities
                for (int i = 0; i < securities.Count; i++)
                {
                    if (!securities[i].IsActivated())
                    {
                        securities[i].gameObject.SetActive(false);
                    }
                }
                Action callback = () =>
                {
                    StackedTileForm stackedTileForm = (StackedTileForm)_frontView.GetMainCard().GetCurrentFormData();
                    // Clears the restriction tap handler and deactivates the trigger while the
                    // grid is open. The callback then binds the button to HandleCloseGridView,
                    // disables the front view canvas and locks gestures.
                    stackedTileForm.onRestrictionTriggerTap = null;
                    stackedTileForm.DeactivateRestrictionTrigger();
                    _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                    _ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleCloseGridView);
                    _frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.DISABLED);
                    _frontView.SetMainCardGestureLocked(true);
                    _ownerStrategy._genericCanvas.ShowGridDisplay(StrategyType.PAIRS_TRADING, true);
                };
                EnableFrontViewHoldToSandbox(false);
                _ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                _frontView.HideRulers(0.4f);
                _frontView.GetMainCard().ChangeForm(FormType.STACKED_TILE, callback);
            }
        }
        
        protected class StepFrontViewTrading : Strategy.StepFrontViewTrading
        {
            /// <summary>
            /// After the base arrange finishes, shows the sigma display on the main card.
            /// </summary>
            protected override void HandleFinishArrange()
            {
                base.HandleFinishArrange();
                _frontView.GetMainCard().ShowSigma();
            }
        }

        /// <summary>
        /// Subscribes the restriction-trigger handler for as long as this step is active; Finish
        /// removes it again.
        /// </summary>
        private class StepFrontViewTradingStopped : SimulateStrategy.StepFrontViewTradingStopped
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                _frontView.onInfoCardTapRestrictionTrigger += HandleInfoCardTapRestrictionTrigger;
            }

            public override void Finish()
            {
                base.Finish();
                _frontView.onInfoCardTapRestrictionTrigger -= HandleInfoCardTapRestrictionTrigger;
            }

            /// <summary>
            /// Opens the owner's restriction popup with EDIT_HISTORICAL_DATA; it relies on the
            /// owner being a PairsTradingSimulateStrategy.
            /// </summary>
            protected override void HandleInfoCardTapRestrictionTrigger()
            {
                (_ownerStrategy as PairsTradingSimulateStrategy).OpenRestrictionPopup(AskType.EDIT_HISTORICAL_DATA, null, null, false);
            }

            /// <summary>
            /// Locks the slider and playback button, then stops playing forward. When the stop
            /// completes, the slider is unlocked. If the card date equals the TRADING period end
            /// date, playing forward is stopped once more and the step becomes
            /// FRONTVIEW_FINISHED_TRADING; otherwise the playback button is re-enabled.
            /// </summary>
            protected override void HandleOnPeriodSliderStopDragging(float p_percentage, TimePeriodType p_timePeriodType)
            {
                _frontView.EnablePeriodSliderBarInputs(false, true);
                _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                _frontView.StopPlayforward(() => 
                {
                    _frontView.EnablePeriodSliderBarInputs(true, true);

                    DateTime endDate = _frontView.GetTimePeriodsDictionary()[TimePeriodType.TRADING].currentPeriod.endDate;
                    if ( _frontView.GetMainCard().GetCardDate() == endDate )
                    {
                        _frontView.StopPlayforward(() => 
                        {
                            ChangeStep(StepType.FRONTVIEW_FINISHED_TRADING);    
                        }, false );
                    }
                    else 
                    {
                        _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
                    }

                }, false);
            }
            
            /// <summary>
            /// Locks playback and the slider before opening the info card. hasTransactions is true
            /// when the card date is on or after the last transaction date; for example, a card
            /// date of the 10th against a last transaction on the 12th gives false.
            /// </summary>
            protected override void HandleOnTapMainCardBusinessObject(BusinessObject p_businessObject)
            {
                _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                _frontView.EnablePeriodSliderBarInputs(false, true);
                bool hasTransactions = _frontView.GetMainCard().GetCardDate() >= _frontView.GetLastTransactionDate();
                OpenInfoCardForBusinessObject(p_businessObject, hasTransactions);
            }
        }
        
        private class StepFrontViewFinishedTrading : SimulateStrategy.StepFrontViewFinishedTrading
        {
            /// <summary>
            /// After base start, sets front view input handling from the strategy's inputsEnabled
            /// flag.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                _frontView.EnableInputs(p_strategy.inputsEnabled);
            }
        }
    }
}
