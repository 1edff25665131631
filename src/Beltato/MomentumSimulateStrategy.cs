/*
 * Prepares and runs the momentum variant of the simulate strategy. On activation it reads the
 * portfolio from the arguments and adds a best-fit data request with each portfolio's earliest
 * transaction date. The backend then recalculates the analysis-period value objects, which are
 * copied into the main card before its min/max scaling is computed. After that the front view is
 * shown and the START step begins. CreateStep maps step types to the nested step classes below,
 * and each step hands control to the next through ChangeView and ChangeStep callbacks, so every
 * transition happens only after the previous view or animation has finished.
 */
namespace Beltato
{
    using Beltato.Static.Popup;
    using System;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    public class MomentumSimulateStrategy
        : SimulateStrategy
    {
        /// <summary>
        /// The base initialization runs first, then the strategy is tagged as MOMENTUM.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();

            this.strategyType = StrategyType.MOMENTUM;
        }

        /// <summary>
        /// Activation is a chain of callbacks: data loading finishes, then the front view receives
        /// the prepared card data, periods and backend data. Only when that view change completes
        /// is FinishedActivateStrategy called and the START step entered.
        /// </summary>
        public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);

            this.InitializeData((mainCardData, dictTimePeriods, backendBusinessObjectData) =>
            {
                this.ChangeView(View.ViewType.FRONT_VIEW, () =>
                {
                    this.FinishedActivateStrategy();

                    this.ChangeStep(StepType.START);
                }, mainCardData, dictTimePeriods, backendBusinessObjectData);
            }, p_args);
        }
        /// <summary>
        /// The null-conditional call lets deactivation run even when no step has been created yet.
        /// </summary>
        public override void Deactivate()
        {
            base.Deactivate();

            this._currentStep?.Finish();
        }

        /// <summary>
        /// p_args[0] must be a PortfolioVO: an empty argument list throws IndexOutOfRangeException
        /// and another type throws InvalidCastException. The lambda built here is only a
        /// continuation. InitializeDataForEnvironment does the loading and later calls it with the
        /// card data, time periods and backend data.
        /// </summary>
        private void InitializeData(System.Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish, params object[] p_args)
        {
            var portfolioVO = (PortfolioVO)p_args[0];

            // Then...
            System.Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> callbackFinish = new System.Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData>((p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
            {
                // Front view data request...
                p_mainCardData.listDataRequest.Add(DataRequestType.BESTFIT_DATA);

                // We add the earliestTransactionDate...
                Dictionary<string, DateTime> dictCustomReferenceDayForBestFitDay = new Dictionary<string, DateTime>();
                // Each portfolio's earliestTransactionDate is keyed by its id and passed with the
                // recalculation request. Dictionary.Add throws ArgumentException if two portfolios
                // share an id.
                List<PortfolioSerializedData> listPortfolioData = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
                for (int i = 0; i < listPortfolioData.Count; i++)
                {
                    dictCustomReferenceDayForBestFitDay.Add(listPortfolioData[i].id, listPortfolioData[i].earliestTransactionDate);
                }

                // The full period and day -1 must come from the backend. So we need to recalculate them to adjust dates to last transaction date...
                p_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, p_dictTimePeriods, p_mainCardData.listDataRequest, () =>
                {
                    // From dictionary to multiple different businessObject types...
                    foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> pair in p_backendBusinessObjectData.dictBusinessObjectVO)
                    {
                        // This runs inside the recalculation callback. Every backend value object
                        // is added to the main card under its own business object type as a
                        // VALUE_OBJECT container, so the card holds the recalculated data before
                        // scaling is measured.
                        BusinessObject.BusinessObjectType typeID = pair.Key;
                        List<object> listBusinessObjectValueObject = pair.Value;

                        for (int i = 0; i < listBusinessObjectValueObject.Count; i++)
                        {
                            p_mainCardData.AddBusinessObject(typeID, DataContainerType.VALUE_OBJECT, listBusinessObjectValueObject[i]);
                        }
                    }

                    // The step count is the width of the current period. For example, startStep 10
                    // and endStep 250 give 240, and the scaling that fits all business objects
                    // over that range is written straight into the card's minScaling and
                    // maxScaling fields.
                    var numberOfSteps = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;
                    // So we can fit any BO data between the main card range...
                    
                    p_mainCardData.GetMinMaxScalingToFitBOsForStep(numberOfSteps, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);

                    // The finish callback is delayed by two frames and skipped if null, so the
                    // front view is only changed after the card data has settled.
                    Albeza.Timer.WaitFrames(2, () =>
                    {
                        p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
                    });

                }, dictCustomReferenceDayForBestFitDay);
            });

            // Then calls default implementation...
            this.InitializeDataForEnvironment(portfolioVO, callbackFinish);
        }

        #region StepCreation

        /// <summary>
        /// Eight step types get momentum-specific classes. Any other type, such as
        /// TIMEPERSPECTIVE_SELECT_PERIOD or FRONTVIEW_PLAYBACK_STOPPED, falls through to the base
        /// implementation.
        /// </summary>
        protected override Strategy.StrategyStep CreateStep(StepType p_step)
        {
            switch (p_step)
            {
                case StepType.START:
                    return new StepStart();

                case StepType.FRONTVIEW_SELECT_EQUITIES:
                    return new StepFrontViewSelectEquities();

                case StepType.FRONTVIEW_PLAYBACK:
                    return new StepFrontViewPlayback();

                case StepType.FRONTVIEW_AUTOMATIC_ENTER_SANDBOX:
                    return new StepFrontViewAutomaticEnterSandbox();

                case StepType.SANDBOX_AUTOMATIC_SLOPE_AND_GROUPS:
                    return new StepSandboxAutomaticSlopeAndGroups();

                case StepType.FRONTVIEW_WAITING_ENTER_SANDBOX:
                    return new StepFrontViewWaitingEnterSandbox();

                case StepType.SANDBOX_SLOPE_AND_GROUPS:
                    return new StepSandboxSlopeAndGroups();

                case StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION:
                    return new StepFrontViewWaitForOpenPosition();

            }

            return base.CreateStep(p_step);
        }

        #endregion

        #region Steps

        /// <summary>
        /// The opening step moves the card to the analysis end date, then reveals the front view
        /// and hands over to the time perspective view.
        /// </summary>
        private class StepStart
            : SimulateStrategy.StepStart
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // The card is moved to the analysis end date while the front view is still
                // inactive. The view's game object is only activated two frames later.
                this._frontView.SetCardToAnalysisEndDate();

                Albeza.Timer.WaitFrames(2, () =>
                {
                    this._frontView.gameObject.SetActive(true);

                    // The order here is fixed: the camera animation finishes, the momentum
                    // background track starts, and the time perspective view opens with SELECT_AE
                    // and SHOWS_AS_AE_TE rules. Only then is the period selection step entered.
                    CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, () =>
                    {
                        AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE, 0);

                        this.ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () =>
                        {
                            this.ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_PERIOD);

                        }, TimePerspectiveViewRules.CardSelectionRules.SELECT_AE, TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
                    });
                });
            }
        }

        private class StepFrontViewSelectEquities
            : SimulateStrategy.StepFrontViewSelectEquities
        {
            /// <summary>
            /// The switch to spatial form only happens when the active equity count reaches the
            /// MinActivated limit for the current backend strategy. For example, with MinActivated
            /// 3 and 2 active equities, nothing is done and the base handler is not called.
            /// </summary>
            protected override void HandleSwitchToSpatial()
            {
                if (this._frontView.GetMainCard().GetCardData(true).numberOfActiveEquities >=
                this._genericCanvas.GetSecurityLimitForStrategy(BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy).MinActivated)
                {
                    base.HandleSwitchToSpatial();

                    // Once the spatial tile form is in place, the card's securities are saved to
                    // the active portfolio. Then gestures are unlocked and the automatic sandbox
                    // entry begins.
                    this._frontView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, () =>
                    {
                        _ownerStrategy.SaveCardSecuritiesToActivePortfolio(this._frontView.GetMainCard().GetCardData(true));

                        this._frontView.SetMainCardGestureLocked(false);

                        this.ChangeStep(StepType.FRONTVIEW_AUTOMATIC_ENTER_SANDBOX);
                    });
                }
            }
        }

        private class StepFrontViewPlayback
            : SimulateStrategy.StepFrontViewPlayback
        {
            /// <summary>
            /// Benchmark markers on the rulers are enabled after the base has finished arranging
            /// the view for forward play.
            /// </summary>
            protected override void StepFrontViewAttemptToStartPlayForwardFinishArrange()
            {
                base.StepFrontViewAttemptToStartPlayForwardFinishArrange();

                this._frontView.EnableRulersBenchmarkMarkers();
            }
            /// <summary>
            /// After playback starts, this step goes to FRONTVIEW_WAITING_ENTER_SANDBOX instead of
            /// the base's next step.
            /// </summary>
            protected override void StepFrontViewAttemptToStartPlayForwardChangeStep()
            {
                this.ChangeStep(StepType.FRONTVIEW_WAITING_ENTER_SANDBOX);
            }
        }

        private class StepFrontViewAutomaticEnterSandbox
            : SimulateStrategy.StepFrontViewAutomaticEnterSandbox
        {
            /// <summary>
            /// General front view input is turned off but the toggle buttons stay usable. After a
            /// quarter second the card background fades circularly to SANDBOX from Vector3.zero,
            /// then the sandbox view opens in CREATE_GROUPS with combined group handlers.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                this._frontView.EnableInputs(false);
                this._frontView.EnableToggleButtonsInputs(true);

                // Flip...
                Albeza.Timer.WaitSeconds(0.25f, () =>
                {
                    this._frontView.GetMainCard().ChangeBackgroundWithCircularFade(Card.CardBackgroundType.SANDBOX, Vector3.zero, () =>
                    {
                        this.ChangeView(View.ViewType.SANDBOX_VIEW, () =>
                        {
                            // From here we activate the StepSandboxAutomaticSlopeAndGroups...
                            this.ChangeStep(StepType.SANDBOX_AUTOMATIC_SLOPE_AND_GROUPS);

                        }, SandboxState.SandboxStateType.CREATE_GROUPS, SandboxViewRules.EnabledGroupHandlers.COMBINED);
                    });
                });

                // And also we disable the playback button inputs to avoid breaking the flip flow...
                this._frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
                // These two playback button changes run right away, before the delayed flip
                // starts. The button shows PLAY but cannot be pressed during the transition.
                this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            }
        }

        private class StepSandboxAutomaticSlopeAndGroups
            : Strategy.StepSandboxAutomaticSlopeAndGroups
        {
            /// <summary>
            /// Sets up the slope and groups display after an automatic sandbox entry.
            /// Hold-to-front-view and the grid view switch button become available only once the
            /// axis change has completed.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // EnableInputs returns the previous input state, which is put back once the axis
                // change is done. Any input lock set earlier by the strategy is therefore kept.
                bool lastState = this._sandboxView.EnableInputs(false);

                // IMPORTANT: As soon as updating the Card range since using the dragger handlers and
                // the ReactionRange slider (which we want to disable to adjust the size considering
                // the BO array size) suddenly triggers the onSliderValueChanged of the group handlers...
                this._createGroupsSandboxState.HideGroupHandlers();

                // We initialize the displayed graphic on the Card...
                this._sandboxView.GetMainCard().ChangeAxisValueTypes(Card.AxisValueType.CORRELATION, Card.AxisValueType.SLOPE, () =>
                {
                    // Group handlers are shown again only after the axes switch to correlation and
                    // slope, which matches the hide call made before the switch.
                    this._createGroupsSandboxState.ShowGroupHandlers();

                    // Disable security clicks...
                    this._sandboxView.GetMainCard().SetReactionStatePerBOType(BusinessObject.BusinessObjectType.SECURITY, false);

                    // The slope complement is drawn for the ANALYSIS period from the view's period
                    // dictionary. All business object representations are then refreshed so they
                    // reflect it.
                    this._sandboxView.GetMainCard().ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.SLOPE, true,
                    this._sandboxView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS]);

                    this._sandboxView.GetMainCard().UpdateAllBusinessObjectsRepresentation();

                    this._sandboxView.EnableInputs(lastState);

                    // Activate the hold to select...
                    this.EnableHoldFingerOnMainCard(true);

                    // Also, for this strategy we need that the grid button is always visible...
                    this._ownerStrategy._genericCanvas.ActivateSwitchFormButton(true);
                    // From here the switch form button opens the grid view.
                    // HandleFinishChangeToStackedTileForm and HandleCloseGridView later swap this
                    // callback back and forth.
                    this._ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(this.HandleShowGridView);
                });
            }
            /// <summary>
            /// Clears the switch button callback and removes the hold handler, so neither fires
            /// into this step after it ends.
            /// </summary>
            public override void Finish()
            {
                this._ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(null);
                this._sandboxView.onHoldFingerOnMainCard -= this.HoldFingerToFrontView;
            }

            /// <summary>
            /// The handler is always removed first, so enabling twice still leaves a single
            /// subscription and disabling is harmless when nothing is subscribed.
            /// </summary>
            private void EnableHoldFingerOnMainCard(bool p_value)
            {
                this._sandboxView.onHoldFingerOnMainCard -= this.HoldFingerToFrontView;

                if (p_value)
                {
                    this._sandboxView.onHoldFingerOnMainCard += this.HoldFingerToFrontView;
                }
            }
            /// <summary>
            /// When the circular transition starts, the switch form button is hidden. After the
            /// front view is shown, the flow moves to waiting for an open position.
            /// </summary>
            private void HoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                this._sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, () =>
                {
                    this._ownerStrategy._genericCanvas.ActivateSwitchFormButton(false);

                    this.ChangeView(View.ViewType.FRONT_VIEW, () =>
                    {
                        this.ChangeStep(StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION);
                    });
                });
            }
            /// <summary>
            /// Hides group handlers, rulers and the date text and turns off hold-to-front-view.
            /// Switch button input stays off while the card changes to stacked tile form, so the
            /// button cannot fire again mid-change.
            /// </summary>
            private void HandleShowGridView()
            {
                int numberOfPositions = this._sandboxView.GetMainCard().
                    GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count;

                this._createGroupsSandboxState.HideGroupHandlers();

                this._sandboxView.HideRulers(0.4f);

                this.EnableHoldFingerOnMainCard(false);

                (this._sandboxView.canvas as SandboxViewCanvas).ShowDateTimeText(false);

                // Display GridView...
                this._ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);

                this._sandboxView.GetMainCard().ChangeForm(FormType.STACKED_TILE, HandleFinishChangeToStackedTileForm);
            }
            /// <summary>
            /// Runs once the stacked tile form is ready. The switch button now closes the grid,
            /// card gestures are locked and the momentum grid display is shown.
            /// </summary>
            private void HandleFinishChangeToStackedTileForm()
            {
                // Now we can change the function of the switch button...
                this._ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(this.HandleCloseGridView);
                this._ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);

                this._sandboxView.SetMainCardGestureLocked(true);

                this._ownerStrategy._genericCanvas.ShowGridDisplay(StrategyType.MOMENTUM, true);

                // If any security on the card is a SECURITY_GROUP, a restriction trigger is armed.
                // A tap disarms it and opens the STRATEGY_HAS_GROUPS popup, and the popup's
                // callback arms it again.
                if (this._sandboxView.GetCardData(true).GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY).Find(x => x.securityType == Security.SecurityType.SECURITY_GROUP) != null)
                {
                    var stackedFormData = this._sandboxView.GetMainCard().GetCurrentFormData() as StackedTileForm;
                    stackedFormData.ActivateRestrictionTrigger();
                    stackedFormData.onRestrictionTriggerTap = () =>
                    {
                        stackedFormData.DeactivateRestrictionTrigger();

                        this._ownerStrategy.OpenRestrictionPopup(AskType.STRATEGY_HAS_GROUPS, () =>
                        {
                            stackedFormData.ActivateRestrictionTrigger();
                        }, null, false);
                    };
                }
            }
            /// <summary>
            /// Below the MOMENTUM MinActivated limit this handler does nothing, so the grid stays
            /// open until enough equities are active.
            /// </summary>
            private void HandleCloseGridView()
            {
                // Restriction: just allow users to close GridView after confirmed activated > than the minimum...
                if (this._sandboxView.GetMainCard().GetCardData(true).numberOfActiveEquities >=
                   this._ownerStrategy._genericCanvas.GetSecurityLimitForStrategy(StrategyType.MOMENTUM).MinActivated)
                {
                    this._ownerStrategy._genericCanvas.HideGridDisplay();

                    this._sandboxView.ShowRulers(0.4f);

                    // Disable switch form button inputs...
                    this._ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);

                    (this._sandboxView.canvas as SandboxViewCanvas).ShowDateTimeText(true);

                    // Finally allow again to interact with the group handlers...
                    this._createGroupsSandboxState.ShowGroupHandlers();

                    // Runs after the card is back in spatial tile form. Every security that is not
                    // activated is hidden, hold-to-front-view and gestures are restored, and the
                    // switch button goes back to opening the grid. The securities are then saved
                    // to the active portfolio.
                    Action callback = () =>
                    {
                        // The security list is copied before the loop, so the loop walks over a
                        // fixed snapshot.
                        List<Security> listSecurities = new List<Security>(this._sandboxView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));
                        for (int i = 0; i < listSecurities.Count; i++)
                        {
                            if (!listSecurities[i].IsActivated())
                            {
                                listSecurities[i].gameObject.SetActive(false);
                            }
                        }

                        this.EnableHoldFingerOnMainCard(true);

                        this._sandboxView.SetMainCardGestureLocked(false);

                        this._ownerStrategy._genericCanvas.SetSwitchFormButtonCallback(this.HandleShowGridView);
                        this._ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(true);

                        this._ownerStrategy.SaveCardSecuritiesToActivePortfolio(this._sandboxView.GetMainCard().GetCardData(true));
                    };

                    // Switch button input stays off until the spatial form change ends, where the
                    // callback turns it back on.
                    this._ownerStrategy._genericCanvas.EnableSwitchFormButtonInputs(false);
                    this._sandboxView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, callback);
                }
            }
            /// <summary>
            /// This step reports SANDBOX_SLOPE_AND_GROUPS even though it is created for
            /// SANDBOX_AUTOMATIC_SLOPE_AND_GROUPS.
            /// </summary>
            public override StepType GetStepType()
            {
                return StepType.SANDBOX_SLOPE_AND_GROUPS;
            }
        }

        private class StepFrontViewWaitingEnterSandbox
            : SimulateStrategy.StepFrontViewWaitingEnterSandbox
        {
            /// <summary>
            /// The playback button stays disabled while waiting for the sandbox entry.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // Maintain state of playback button to improve design...
                ((FrontViewCanvas)this._frontView.canvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
            }
            /// <summary>
            /// Removing the slider handler is harmless in C# even if it was never added.
            /// </summary>
            public override void Finish()
            {
                base.Finish();

                this._frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
            }

            /// <summary>
            /// Holding on the main card starts a circular transition to the sandbox. The sandbox
            /// opens in ANALYSE_DATA_SECURITY state and then goes to SANDBOX_SLOPE_AND_GROUPS.
            /// </summary>
            protected override void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                this._frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () =>
                {
                    this.ChangeView(View.ViewType.SANDBOX_VIEW, () =>
                    {
                        this.ChangeStep(StepType.SANDBOX_SLOPE_AND_GROUPS);

                    }, SandboxState.SandboxStateType.ANALYSE_DATA_SECURITY);
                });
            }

            /// <summary>
            /// Compares the card's current step with the period length. For example, with startStep
            /// 0 and endStep 100 the maximum is 100. Stopping at 60 moves to
            /// FRONTVIEW_PLAYBACK_STOPPED, while stopping at exactly 100 keeps this step. The float
            /// comparison is exact.
            /// </summary>
            private void HandleOnPeriodSliderStopDragging(float p_currentStep, TimePeriodType p_timePeriodType)
            {
                float lastStepInPeriod = this._frontView.GetMainCard().GetCardCurrentStepInPeriod();
                float maxStepInPeriod = this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;

                if (lastStepInPeriod != maxStepInPeriod)
                {
                    this.ChangeStep(StepType.FRONTVIEW_PLAYBACK_STOPPED);
                }
            }
        }

        private class StepSandboxSlopeAndGroups
            : Strategy.StepSandboxSlopeAndGroups
        {
            /// <summary>
            /// The cast requires the current sandbox state instance to be a
            /// SandboxAnaliseDataState, otherwise InvalidCastException is thrown. When the card
            /// already shows slopes, the step goes straight to CREATE_GROUPS without waiting for
            /// the analysis to finish.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // We directly jump to CreateGroups state right after the Security analysis...
                ((SandboxAnaliseDataState)this._sandboxView.currentSandboxStateInstance).onFinishAnalysingAsset += this.HandleChangeSandboxState;

                // As the first sandboxState with Slopes, since we know the current state, let's update the Slopes representation...
                if (this._sandboxView.GetMainCard().GetEquityGraphicComplementState() == Card.EquityGraphicComplementType.SLOPE)
                {
                    this._sandboxView.ChangeSandboxState(SandboxState.SandboxStateType.CREATE_GROUPS);
                }
            }
            /// <summary>
            /// Only the hold handler is removed here.
            /// </summary>
            public override void Finish()
            {
                this._sandboxView.onHoldFingerOnMainCard -= this.HoldFingerToFrontView;
            }

            /// <summary>
            /// With one or more positions this does nothing and the sandbox keeps its state. With
            /// none, the handler is unsubscribed if the view is still analysing, so it cannot run
            /// twice. Then CREATE_GROUPS opens with combined group handlers and an empty completion
            /// callback.
            /// </summary>
            protected override void HandleChangeSandboxState()
            {
                // We don't need to change sandboxState to CREATE_GROUP state if there are positions already...
                if (this._sandboxView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count <= 0)
                {
                    // The cast below is only done while the state is ANALYSE_DATA_SECURITY, which
                    // is when the instance is of that type.
                    if (this._sandboxView.currentSandboxState == SandboxState.SandboxStateType.ANALYSE_DATA_SECURITY)
                    {
                        ((SandboxAnaliseDataState)this._sandboxView.currentSandboxStateInstance).onFinishAnalysingAsset -= this.HandleChangeSandboxState;
                    }

                    this._sandboxView.ChangeSandboxState(SandboxState.SandboxStateType.CREATE_GROUPS, () =>
                    {
                    }, SandboxViewRules.EnabledGroupHandlers.COMBINED);
                }
            }
        }

        private class StepFrontViewWaitForOpenPosition
            : SimulateStrategy.StepFrontViewWaitForOpenPosition
        {
            /// <summary>
            /// Front view input follows the strategy's inputsEnabled flag instead of being forced
            /// on or off.
            /// </summary>
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                this._frontView.EnableInputs(p_strategy.inputsEnabled);
            }

            /// <summary>
            /// Once the grid view is shown, the hold handler is removed, so holding the main card
            /// no longer leads back to the sandbox.
            /// </summary>
            protected override void HandleShowGridView()
            {
                base.HandleShowGridView();

                // No longer needed as a position has been added... sandbox state will be automatically launched...
                this._frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
            }
            protected override void HandleFinishChangeToStackedTileForm()
            {
                base.HandleFinishChangeToStackedTileForm();
            }
            /// <summary>
            /// The hold only goes back to the sandbox when the card has no positions. The sandbox
            /// opens in CREATE_GROUPS and the automatic slope and groups step runs again. With any
            /// position, the hold is ignored.
            /// </summary>
            protected override void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
            {
                if (p_card.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0)
                {
                    this._frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () =>
                    {
                        this.ChangeView(View.ViewType.SANDBOX_VIEW, () =>
                        {
                            // Go back again...
                            this.ChangeStep(StepType.SANDBOX_AUTOMATIC_SLOPE_AND_GROUPS);
                        }, SandboxState.SandboxStateType.CREATE_GROUPS, SandboxViewRules.EnabledGroupHandlers.COMBINED);
                    });
                }
            }
            /// <summary>
            /// After the base handler runs, the slope complement decides the path. If slopes are
            /// shown, InsideHandleOnStrategyTapMainCardResumeTrade runs; otherwise front view
            /// trading starts directly.
            /// </summary>
            protected override void HandleOnStrategyTapMainCardResumeTrade()
            {
                base.HandleOnStrategyTapMainCardResumeTrade();

                if (this._frontView.GetMainCard().GetEquityGraphicComplementState() == Card.EquityGraphicComplementType.SLOPE)
                {
                    this.InsideHandleOnStrategyTapMainCardResumeTrade();
                }
                else
                {
                    this.StartFrontViewTrading();
                }
            }
        }
        #endregion
    }
}
