/*
 * Runs an ad hoc simulate mode as a chain of steps. Activate loads the portfolio data and
 * recalculates the value objects for the analysis period. It adds them to the main card and fits
 * the card's scaling, then opens the front view and starts the START step. CreateStep maps each
 * StepType to a nested step class and hands unknown types to the base factory. The steps lead
 * through period selection, equity selection, sandbox grouping, waiting for a position, trading
 * and its end. Most steps subscribe to view events in Start and unsubscribe in Finish, and
 * Deactivate finishes whichever step is current.
 */
using System.Collections.Generic;
using UnityEngine;

using Albeza;

namespace Beltato
{
    public class FreeformSimulateStrategy : SimulateStrategy
    {
        public override void AInitialize()
        {
            base.AInitialize();
            // Marks the strategy as AD_HOC, the same type that the grid display and the close-grid
            // security limit check in the sandbox step pass explicitly.
            this.strategyType = StrategyType.AD_HOC;
        }

        public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);
            // Loading is asynchronous, so the front view change and the START step only happen
            // once InitializeData calls back. Inside the view callback, FinishedActivateStrategy
            // runs before ChangeStep, so activation counts as finished before the first step
            // starts.
            this.InitializeData(
                (CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, BackendBusinessObjectData p_backendBusinessObjectData) =>
                {
                    this.ChangeView(View.ViewType.FRONT_VIEW,
                        () =>
                        {
                            FinishedActivateStrategy();
                            this.ChangeStep(StepType.START);
                        },
                        p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
                },
                p_args);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            // The null-conditional covers a deactivation that comes before any step has been
            // created, for example while the data is still loading.
            _currentStep?.Finish();
        }

        #region Game Initialization
        /// <summary>
        /// Shortcut to initialize the data to be simulated before the game initialization
        /// </summary>
        /// <param name="p_callbackFinish">Function to call after initializing the backend data and simulator (Use for waiting before starting the game).</param>
        /// <param name="p_args"></param>
        void InitializeData(System.Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish, params object[] p_args)
        {
            // The first argument must be a PortfolioVO. An empty argument list throws
            // IndexOutOfRangeException, and another type throws InvalidCastException.
            var portfolioData = (PortfolioVO)p_args[0];

            InitializeDataForEnvironment(portfolioData,
                (CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, BackendBusinessObjectData p_backendBusinessObjectData) =>
                {
                    //Call updated securities as well
                    var dictPortfolioDateRange = new Dictionary<string, System.DateTime>();
                    // Builds a map from each portfolio id to its earliest transaction date, which
                    // is passed to the recalculation below as the date range per portfolio.
                    var listPortfolio = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
                    for (int i = 0; i < listPortfolio.Count; i++)
                    {
                        // Dictionary.Add throws ArgumentException if two portfolios on the card
                        // share an id.
                        dictPortfolioDateRange.Add(listPortfolio[i].id, listPortfolio[i].earliestTransactionDate);
                    }

                    // Recalculates the backend value objects for the ANALYSIS period using the
                    // card's data requests. Everything after this call waits for its completion
                    // callback.
                    p_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, p_dictTimePeriods, p_mainCardData.listDataRequest,
                    () =>
                    {
                        // Each recalculated value object is added to the main card under its
                        // business object type as a VALUE_OBJECT container, so the card holds
                        // every type returned by the backend.
                        foreach (var keyVal in p_backendBusinessObjectData.dictBusinessObjectVO)
                        {
                            var type = keyVal.Key;
                            var listVOs = keyVal.Value;

                            for (int i = 0; i < listVOs.Count; i++)
                            {
                                p_mainCardData.AddBusinessObject(type, DataContainerType.VALUE_OBJECT, listVOs[i]);
                            }

                        }

                        //Set scaling of main cards to zoom on the end of the analysis period
                        int endAnalysisPeriod = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;

                        // The end step is counted from the period start. For example, startStep
                        // 100 and endStep 350 give step 250. The min and max scaling found for
                        // that step are written straight into the card data's own fields.
                        p_mainCardData.GetMinMaxScalingToFitBOsForStep(endAnalysisPeriod, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);

                        // The finish callback runs two frames after the card data is filled, not
                        // in the same frame as the recalculation callback.
                        Albeza.Timer.WaitFrames(2, () =>
                        {
                            p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
                        });
                    },
                    dictPortfolioDateRange);
                }
            );

        }
        #endregion

        /// <summary>
        /// Each call builds a new step instance. Types not listed here, such as
        /// TIMEPERSPECTIVE_SELECT_PERIOD or FRONTVIEW_WAITING_TRADING, come from the base
        /// strategy's factory.
        /// </summary>
        protected override Strategy.StrategyStep CreateStep(Strategy.StepType p_step)
        {
            switch (p_step)
            {
                case Strategy.StepType.START:
                    return new StepStart();
                case StepType.FRONTVIEW_SELECT_EQUITIES:
                    return new StepFrontViewSelectEquities();
                case StepType.FRONTVIEW_PLAYBACK:
                    return new StepFrontViewPlayback();
                case StepType.FRONTVIEW_PLAYBACK_STOPPED:
                    return new StepFrontViewPlaybackStopped();
                case StepType.FRONTVIEW_AUTOMATIC_ENTER_SANDBOX:
                    return new StepFrontViewAutomaticEnterSandbox();
                case StepType.SANDBOX_CREATE_GROUPS:
                    return new StepSandboxCreateGroups();
                case StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION:
                    return new StepFrontViewWaitForOpenPosition();
                case StepType.FRONTVIEW_TRADING_STOPPED:
                    return new StepFrontViewTradingStopped();
                    case StepType.FRONTVIEW_FINISHED_TRADING:
                        // Creating the finished-trading step has a side effect. If a time
                        // perspective view is registered, its time slider is hidden before the
                        // step object is returned.
                        if(this._dictViews.ContainsKey(View.ViewType.TIME_PERSPECTIVE_VIEW))
                        {
                            Debug.Log("###Learn Strategy Dict contains TPV");
                            var view = (TimePerspectiveView)this._dictViews[View.ViewType.TIME_PERSPECTIVE_VIEW];
                            view.HideTimeSlider(true);
                        }
                        return new StepFrontViewFinishedTrading();
                    case StepType.FRONTVIEW_TRADING:
                        return new StepFrontViewTrading();
                    default:
                    return base.CreateStep(p_step);
            }
        }


        /// <summary>
        /// The opening step moves the card to the analysis end date and waits two frames. It then
        /// shows the front view object, plays the camera intro and starts the background track.
        /// Last it opens the time perspective view for period selection.
        /// </summary>
        class StepStart : SimulateStrategy.StepStart
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                this._frontView.SetCardToAnalysisEndDate();

                Albeza.Timer.WaitFrames(2, () =>
                {
                    this._frontView.gameObject.SetActive(true);
                    CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, () =>
                    {
                            AudioManager.instance.PlayBackground("pairsTrading", true, Beltato.ModeType.SIMULATE, 0);
                            // The time perspective view opens with the SELECT_AE card rule and the
                            // SHOWS_AS_AE_TE date rule. Only after it is shown does the strategy
                            // move to TIMEPERSPECTIVE_SELECT_PERIOD.
                            this.ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () =>
                            {
                                ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_PERIOD);
                            }, TimePerspectiveViewRules.CardSelectionRules.SELECT_AE, TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
                        
                    });

                });
            }

            /// <summary>
            /// Empty and does not call base.Finish, so nothing the base Start set up is undone when
            /// this step ends.
            /// </summary>
            public override void Finish()
            {

            }

            public override StepType GetStepType()
            {
                return StepType.START;
            }
        }


        /// <summary>
        /// Lets the player pick equities on the front view while the card stays on the analysis end
        /// date. Switching to the spatial form is gated by the strategy's minimum security count.
        /// </summary>
        private class StepFrontViewSelectEquities : SimulateStrategy.StepFrontViewSelectEquities
        {


            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                this._frontView.SetCardToAnalysisEndDate();

                // Same (false, true) slider setting that the waiting-for-open-position step and
                // its info card close handler use.
                this._frontView.EnablePeriodSliderBarInputs(false, true);
            }


            protected override void HandleSwitchToSpatial()
            {
                // The switch only goes ahead when the active equity count reaches MinActivated for
                // the current game's strategy. With a minimum of 3 and 2 active equities, the
                // request does nothing and the step stays put.
                if (this._frontView.GetMainCard().GetCardData().numberOfActiveEquities >=
                    this._genericCanvas.GetSecurityLimitForStrategy(BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy).MinActivated)
                {
                    base.HandleSwitchToSpatial();

                    // Once the card has morphed to SPATIAL_TILE, the card's securities are saved
                    // to the active portfolio. Then the music is raised, the play icon is set,
                    // gestures are unlocked and the sandbox entry step starts.
                    this._frontView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, () =>
                    {
                        ownerStrategy.SaveCardSecuritiesToActivePortfolio(this._frontView.GetMainCard().GetCardData());

                        AudioManager.instance.TurnUpBackgroundVolume();
                        this._frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                        this._frontView.SetMainCardGestureLocked(false);

                        ChangeStep(StepType.FRONTVIEW_AUTOMATIC_ENTER_SANDBOX);
                    });
                }
            }

        }

        /// <summary>
        /// Sends both a playback attempt and a stopped playback to FRONTVIEW_WAITING_TRADING, which
        /// the base factory supplies through the default case.
        /// </summary>
        class StepFrontViewPlayback : SimulateStrategy.StepFrontViewPlayback
        {
            protected override void StepFrontViewAttemptToStartPlayForwardChangeStep()
            {
                this.ChangeStep(StepType.FRONTVIEW_WAITING_TRADING);
            }

            
        }

        class StepFrontViewPlaybackStopped : Strategy.StepFrontViewPlaybackStopped
        {
            protected override void FrontViewPlaybackChangeStep()
            {
                this.ChangeStep(StepType.FRONTVIEW_WAITING_TRADING);
            }
        }

        /// <summary>
        /// The playback button is disabled at once, at the end of Start. The sandbox transition
        /// only starts after a 0.25 second wait. It is a circular fade to the SANDBOX background
        /// from Vector3.zero, then the sandbox view in CREATE_GROUPS state, then the group creation
        /// step.
        /// </summary>
        class StepFrontViewAutomaticEnterSandbox : SimulateStrategy.StepFrontViewAutomaticEnterSandbox
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                Albeza.Timer.WaitSeconds(0.25f, () =>
                {
                    this._frontView.GetMainCard().ChangeBackgroundWithCircularFade(Card.CardBackgroundType.SANDBOX, Vector3.zero,
                    () =>
                    {
                        ChangeView(View.ViewType.SANDBOX_VIEW, () =>
                        {
                            this.ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
                        }, SandboxState.SandboxStateType.CREATE_GROUPS);
                    }
                    );
                });

                ((FrontViewCanvas)_frontView.canvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                
            }
        }


        /// <summary>
        /// In the sandbox the player builds groups, with COMBINED handlers. The shared switch-form
        /// button toggles between a grid of stacked tiles and the spatial card, and holding a
        /// finger on the card returns to the front view.
        /// </summary>
        class StepSandboxCreateGroups : Strategy.StepSandboxCreateGroups
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                ownerStrategy._genericCanvas.ActivateSwitchFormButton(true);
                ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                // The switch button's callback is swapped between HandleShowGridView and
                // HandleCloseGridView on each toggle. This is how one button opens and closes the
                // grid.
                ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);

                EnableHoldFingerToFrontView(true);

                this._createGroupsSandboxState.GroupCreationEnable(SandboxViewRules.EnabledGroupHandlers.COMBINED);
            }

            /// <summary>
            /// Finish disables the switch button's inputs and drops the hold handler. The button
            /// callback itself is left set to whatever it last was.
            /// </summary>
            public override void Finish()
            {
                base.Finish();
                ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                EnableHoldFingerToFrontView(false);
            }


            /// <summary>
            /// Hides the rulers, group handlers and date text, and disables the button while the
            /// card morphs to STACKED_TILE. Only after the morph does it re-enable the button with
            /// the close handler, lock card gestures and show the AD_HOC grid.
            /// </summary>
            private void HandleShowGridView()
            {
                System.Action callback = () =>
                {
                    ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);
                    ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleCloseGridView);

                    this._sandboxView.SetMainCardGestureLocked(true);

                    ownerStrategy._genericCanvas.ShowGridDisplay(StrategyType.AD_HOC);

                    this.EnableHoldFingerToFrontView(false);

                };

                this._sandboxView.HideRulers();

                this._createGroupsSandboxState.HideGroupHandlers();
                ((this._sandboxView.canvas as SandboxViewCanvas)).ShowDateTimeText(false);

                ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                this._sandboxView.GetMainCard().ChangeForm(FormType.STACKED_TILE, callback);

                // The hold-to-front-view handler is removed both here and again in the morph
                // callback, so it stays off while the grid is open.
                this.EnableHoldFingerToFrontView(false);
            }

            private void HandleCloseGridView()
            {
                // Closing the grid checks the minimum for StrategyType.AD_HOC. Below
                // that count the grid stays open.
                if (this._sandboxView.GetMainCard().GetCardData().numberOfActiveEquities >= ownerStrategy._genericCanvas.GetSecurityLimitForStrategy(StrategyType.AD_HOC).MinActivated)
                {
                    ownerStrategy._genericCanvas.HideGridDisplay();

                    ((this._sandboxView.canvas as SandboxViewCanvas)).ShowDateTimeText(true);

                    //Hide inactive
                    var list = this._sandboxView.GetMainCard().GetBusinessObjectListByType<StackedTileData>(BusinessObject.BusinessObjectType.SECURITY);
                    HashSet<string> setUnactivatedIds = new HashSet<string>();
                    for (int i = 0; i <list.Count; i++)
                    {
                        if(!list[i].isSelected)
                        {
                            setUnactivatedIds.Add(list[i].cusip);
                        }
                    }



                    // After the card morphs back to SPATIAL_TILE, this hides the GameObject of
                    // every security that is not activated. It then restores the hold handler and
                    // the show-grid callback, unlocks gestures and shows the group handlers and
                    // rulers.
                    System.Action callback = () =>
                    {

                        // Iterates a new List built from the card's security list, not the list
                        // object the card returns.
                        var listSecurities = new List<Security>(this._sandboxView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));
                        

                        for (int i = 0; i < listSecurities.Count; i++)
                        {
                            if(!listSecurities[i].IsActivated())
                            {
                                listSecurities[i].gameObject.SetActive(false);
                            }
                        }

                        //Update already enabled hold finger
                        this.EnableHoldFingerToFrontView(true);

                        ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
                        ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);

                        this._sandboxView.SetMainCardGestureLocked(false);
                        this._createGroupsSandboxState.ShowGroupHandlers();

                        this._sandboxView.ShowRulers(0.4f);
                    };

                    // The button is disabled for the length of the morph and only re-enabled in
                    // its callback, so a second press cannot start another form change midway.
                    ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                    this._sandboxView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, callback);

                }
            }

            void EnableHoldFingerToFrontView(bool p_value)
            {
                // Always removes first, so repeated calls with true leave the handler subscribed
                // just once. Removing a handler that is not subscribed is a no-op in C#.
                this._sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;

                if (p_value)
                {
                    this._sandboxView.onHoldFingerOnMainCard += HoldFingerToFrontView;
                }
            }


            /// <summary>
            /// A hold on the main card tries the circular transition. If it completes, the front
            /// view opens and the step becomes FRONTVIEW_WAITING_FOR_OPEN_POSITION.
            /// </summary>
            protected void HoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                this._sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, () =>
                {
                    this.ChangeView(View.ViewType.FRONT_VIEW, () =>
                    {
                        this.ChangeStep(StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION);
                    });
                });
            }
        }

        /// <summary>
        /// Front view state before trading begins. The play button and slider stop events are
        /// subscribed in Start and removed in Finish, so they fire only while this step is current.
        /// </summary>
        private class StepFrontViewWaitForOpenPosition : SimulateStrategy.StepFrontViewWaitForOpenPosition
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                this.ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);

                this._frontView.EnableInputs(p_strategy.inputsEnabled);
                this._frontView.EnablePeriodSliderBarInputs(false, true);
                this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

                this._frontView.SetCardToAnalysisEndDate();

                this._frontView.onStrategyClickButtonPlay += HandleOnStrategyTapMainCardResumeTrade;
                this._frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
            }



            protected override void HandleShowGridView()
            {
                base.HandleShowGridView();
                // After the grid opens, the hold-finger handler is removed so holding the card no
                // longer tries the sandbox transition.
                this._frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
            }

            protected override void HandleFinishChangeToStackedTileForm()
            {
                    base.HandleFinishChangeToStackedTileForm();
            }

            protected override void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                // Going back to the sandbox is only allowed while the card has no positions. Once
                // any position exists, the hold is ignored.
                if (p_card.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0)
                {
                    this._frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () =>
                    {
                        this.ChangeView(View.ViewType.SANDBOX_VIEW, () =>
                        {
                            this.ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
                        }, SandboxState.SandboxStateType.CREATE_GROUPS);
                    });
                }
            }

            /// <summary>
            /// Closing an info card restores the switch button, the (false, true) slider setting
            /// and an enabled play button showing the PLAY image.
            /// </summary>
            protected override void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
            {
                this.ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);

                this._frontView.EnablePeriodSliderBarInputs(false, true);
                this._frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
            }

            protected override void HandleOnStrategyTapMainCardResumeTrade()
            {
                System.Action callback = () =>
                {
                    this._frontView.ReactivatePlayforwardDynamicScaling();

                    this._frontView.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.SELECTED);

                    StartFrontViewTrading();
                };

                // Indexes the first portfolio on the card, which throws if the card has none. If
                // that portfolio lies outside the card, the card is first rescaled to show all
                // business objects over 1 unit with QUAD_OUT, and trading starts once that
                // finishes. Otherwise it starts at once.
                if (!this._frontView.GetMainCard().IsPointInsideCard(this._frontView.GetMainCard().GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO)[0].transform.position))
                {
                    this._frontView.GetMainCard().ScaleCardToShowAllBusinessObjects(true, 1, EaseType.QUAD_OUT, callback);
                }
                else
                {
                    callback();
                }
            }

            protected void StartFrontViewTrading()
            {
                this.ChangeStep(StepType.FRONTVIEW_TRADING);
            }





            void HandleOnPeriodSliderStopDragging(float p_stepPercentage, TimePeriodType p_timePeriodType)
            {
                float currentStep = this._frontView.GetMainCard().GetCardCurrentStepInPeriod();
                // Both values count steps from the period start. For example, with startStep 0 and
                // endStep 250, releasing the slider at step 180 switches to
                // FRONTVIEW_PLAYBACK_STOPPED, while releasing at exactly 250 keeps this step. The
                // floats are compared for exact equality.
                float endStep = this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;
                if (currentStep != endStep)
                {
                    ChangeStep(StepType.FRONTVIEW_PLAYBACK_STOPPED);
                }
            }

            public override void Finish()
            {
                base.Finish();
                this._frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardResumeTrade;
                this._frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
            }
        }








        /// <summary>
        /// Start the Trading by enabling the inputs on the card and all the information given.
        /// </summary>
        protected class StepFrontViewTrading : Strategy.StepFrontViewTrading
        {


            /// <summary>
            /// Adds nothing to the base arrange handling; it only forwards to base.
            /// </summary>
            protected override void HandleFinishArrange() 
            {
                base.HandleFinishArrange();
            }
        }

        /// <summary>
        /// Trading paused state. It listens for the info card tap restriction event only between
        /// Start and Finish.
        /// </summary>
        private class StepFrontViewTradingStopped : SimulateStrategy.StepFrontViewTradingStopped
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                this._frontView.onInfoCardTapRestrictionTrigger += HandleInfoCardTapRestrictionTrigger;
            }

            public override void Finish()
            {
                base.Finish();
                this._frontView.onInfoCardTapRestrictionTrigger -= HandleInfoCardTapRestrictionTrigger;
            }


            /// <summary>
            /// The slider and play button are disabled while playforward stops. Afterwards the
            /// slider comes back, and the card date is compared with the trading period's end date.
            /// </summary>
            protected override void HandleOnPeriodSliderStopDragging(float p_percentage, TimePeriodType p_timePeriodType)
            {
                this._frontView.EnablePeriodSliderBarInputs(false, true);
                this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);

                this._frontView.StopPlayforward(() =>
                {
                    this._frontView.EnablePeriodSliderBarInputs(true, true);

                    System.DateTime tradingEndPeriod = this._frontView.GetTimePeriodsDictionary()[TimePeriodType.TRADING].currentPeriod.endDate;
                    // An exact DateTime match means trading has reached its end, so playforward is
                    // stopped once more before moving to FRONTVIEW_FINISHED_TRADING. Any other
                    // date only re-enables the play button.
                    if (this._frontView.GetMainCard().GetCardDate() == tradingEndPeriod)
                    {
                        this._frontView.StopPlayforward(() => {

                            ChangeStep(StepType.FRONTVIEW_FINISHED_TRADING);

                        }, false);
                    }
                    else
                    {
                        this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
                    }
                },
                false);
            }

            /// <summary>
            /// Playback and the slider are locked before the info card opens. Whether the card
            /// allows trading comes from the owner strategy's CanTrade at the moment of the tap.
            /// </summary>
            protected override void HandleOnTapMainCardBusinessObject(BusinessObject p_businessObject)
            {
                this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
                this._frontView.EnablePeriodSliderBarInputs(false, true);
                this.OpenInfoCardForBusinessObject(p_businessObject, ownerStrategy.CanTrade());
            }
        }

        private class StepFrontViewFinishedTrading : SimulateStrategy.StepFrontViewFinishedTrading
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                // After the base setup, front view inputs follow the strategy's inputsEnabled
                // flag, the same way the waiting-for-open-position step applies them.
                this._frontView.EnableInputs(p_strategy.inputsEnabled);
            }
        }

    }
}
