/*
 * Runs the value-investing simulate mode as a chain of steps. On activation it loads card data for
 * the given portfolio, asks for financial data and recalculates business object value objects for
 * the analysis period. It then copies them onto the main card and fits its scaling, switches to
 * the front view and enters the START step. CreateStep maps step types to the nested step classes
 * below and hands any other type to the base factory. Each step moves the flow on through
 * ChangeStep, from the opening camera animation and period selection through equity selection,
 * sandbox axis sorting and group creation, to waiting for an open position.
 */
using System;
using System.Collections.Generic;
using Albeza;


namespace Beltato
{
    public class ValueInvestingSimulateStrategy : SimulateStrategy
    {

        #region STRATEGY_BASE

        /// <summary>
        /// Runs the base initialization first, then tags this strategy as value investing.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();
            strategyType = StrategyType.VALUE_INVESTING;
        }

        public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
        {
            base.Activate(p_dictViews, p_genericCanvas, p_args);
            // p_args[0] must be a PortfolioVO, because InitializeData casts it. Data loads first,
            // then the front view is built from it. Only once that view change completes is
            // activation reported finished and START entered.
            InitializeData(
                (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
                {
                    ChangeView(View.ViewType.FRONT_VIEW,
                        () =>
                        {
                            FinishedActivateStrategy();
                            ChangeStep(StepType.START);
                        },
                    p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
                },
                p_args);
        }


        public override void Deactivate()
        {
            base.Deactivate();
            // Finishing the current step lets it undo its own setup, such as the event handlers
            // removed in StepFrontViewWaitingEnterSandbox.Finish. The check covers deactivation
            // before any step has started.
            if (_currentStep != null)
                _currentStep.Finish();
        }

        private void InitializeData(Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish, params object[] p_args)
        {
            // A direct cast: an empty p_args or a first argument of another type throws here
            // before any loading starts.
            PortfolioVO currentPortfolioVO = (PortfolioVO)p_args[0];
            InitializeDataForEnvironment(currentPortfolioVO, (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
            {
                //requests
                p_mainCardData.listDataRequest.Add(DataRequestType.FINALCIAL_DATA);
                // Maps each portfolio id to its earliest transaction date for the recalculation
                // below. Dictionary.Add throws if two portfolios share an id.
                Dictionary<string, DateTime> dictPortfolioIdEarliestDates = new Dictionary<string, DateTime>();
                List<PortfolioSerializedData> listPortfolioSerializedData = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
                for (int i = 0; i < listPortfolioSerializedData.Count; i++)
                {
                    dictPortfolioIdEarliestDates.Add(listPortfolioSerializedData[i].id, listPortfolioSerializedData[i].earliestTransactionDate);
                }
                // Recalculates for the ANALYSIS period using the card's request list, which now
                // includes the financial data request added above.
                p_backendBusinessObjectData.RecalculateBusinessObjectVOs(
                    TimePeriodType.ANALYSIS,
                    p_dictTimePeriods,
                    p_mainCardData.listDataRequest,
                    () =>
                    {
                        // Copies every recalculated value object onto the main card under its
                        // business object type, so the card holds them before scaling is measured.
                        foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> item in p_backendBusinessObjectData.dictBusinessObjectVO)
                        {
                            BusinessObject.BusinessObjectType _targetType = item.Key;
                            List<object> _dataVOObjects = item.Value;
                            for (int i = 0; i < _dataVOObjects.Count; i++)
                            {
                                p_mainCardData.AddBusinessObject(_targetType, DataContainerType.VALUE_OBJECT, _dataVOObjects[i]);
                            }
                        }
                        // Period length in steps, e.g. startStep 10 and endStep 70 give 60, used
                        // to find the min and max scaling that fit every business object.
                        int totalSize = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;
                        p_mainCardData.GetMinMaxScalingToFitBOsForStep(totalSize, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);
                        // The finish callback runs two frames later, and is skipped when null.
                        Timer.WaitFrames(2, () => p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData));
                    },
                    dictPortfolioIdEarliestDates);
            });
        }

        /// <summary>
        /// Only the steps this mode changes are listed; every other step type comes from the base
        /// strategy.
        /// </summary>
        protected override Strategy.StrategyStep CreateStep(StepType p_step)
        {
            switch (p_step)
            {
                case StepType.START:
                    return new StepStart();
                case StepType.FRONTVIEW_SELECT_EQUITIES:
                    return new StepFrontViewSelectEquities();
                case StepType.FRONTVIEW_WAITING_ENTER_SANDBOX:
                    return new StepFrontViewWaitingEnterSandbox();
                case StepType.SANDBOX_BM_CREATION_YAXIS_SORT:
                    return new StepSandboxBMCreationYAxisSort();
                case StepType.SANDBOX_EP_CREATION_XAXIS_SORT:
                    return new StepSandboxEPCreationXAxisSort();
                case StepType.SANDBOX_AUTOMATIC_CREATE_GROUPS:
                    return new StepSandboxAutomaticCreateGroups();
                case StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION:
                    return new StepFrontViewWaitForOpenPosition();
                default:
                    return base.CreateStep(p_step);
            }
        }




        #endregion

        #region STEPS

        class StepStart : SimulateStrategy.StepStart
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);
                // After two frames the front view is shown and the camera intro plays. Only when
                // it ends does background audio start and the time perspective view open, which
                // then moves to period selection.
                Timer.WaitFrames(2, () =>
                {
                    _frontView.gameObject.SetActive(true);

                    CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, () =>
                    {
                        AudioManager.instance.PlayBackground("value", true, ModeType.SIMULATE, 0);
                        ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () => { ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_PERIOD); }, TimePerspectiveViewRules.CardSelectionRules.SELECT_AE, TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
                    });
                });

            }

            protected override void SetCardToAnalysisEndDate()
            {
                // Points the front view card straight at the analysis end date.
                _frontView.SetCardToAnalysisEndDate();
            }


        }
        class StepFrontViewSelectEquities : SimulateStrategy.StepFrontViewSelectEquities
        {
            protected override void HandleSwitchToSpatial()
            {
                // The switch only goes ahead once the card's active equities reach the strategy's
                // minimum; with a minimum of 5 and 4 active, the tap does nothing.
                if (_frontView.GetMainCard().GetCardData().numberOfActiveEquities >= _genericCanvas.GetSecurityLimitForStrategy(BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy).MinActivated)
                {
                    base.HandleSwitchToSpatial();
                    // Saving, gesture unlocking and the next step all wait until the card has
                    // finished turning into a spatial tile.
                    _frontView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE, () =>
                    {
                        //Save main card to active portfolio
                        _ownerStrategy.SaveCardSecuritiesToActivePortfolio(_frontView.GetMainCard().GetCardData());
                        _frontView.SetMainCardGestureLocked(false);
                        ChangeStep(StepType.FRONTVIEW_AUTOMATIC_SELECT_SECURITY_FOR_SANDBOX);
                    });
                }
            }




        }
        class StepFrontViewWaitingEnterSandbox : SimulateStrategy.StepFrontViewWaitingEnterSandbox
        {

            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                _frontView.EnableToggleButtonsInputs(true);
                _frontView.SetCardToAnalysisEndDate();



                // These two subscriptions are removed in Finish; keep them paired so re-entering
                // the step does not stack duplicate handlers.
                _frontView.onTapMainCardBusinessObject += HandleOnStrategyTapMainCardBusinessObjectWithoutTransations;
                _frontView.onFinishedCloseInfoCard += HandleOnStrategyFinishCloseInfoCard;
                _frontView.EnableRulersBenchmarkMarkers();
            }

            public override void Finish()
            {
                base.Finish();
                _frontView.onTapMainCardBusinessObject -= HandleOnStrategyTapMainCardBusinessObjectWithoutTransations;
                _frontView.onFinishedCloseInfoCard -= HandleOnStrategyFinishCloseInfoCard;
            }

            protected override void HandleOnStrategyFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
            {
                // Replaces the base handling: closing an info card only calls
                // EnablePeriodSliderBarInputs with false and true.
                _frontView.EnablePeriodSliderBarInputs(false, true);
            }

        }
        class StepSandboxBMCreationYAxisSort : Strategy.StepSandboxBMCreationYAxisSort
        {
            protected override void WaitForTransitionFinish()
            {
                // Moves straight on to X axis sorting when the wait for the transition is reached.
                ChangeStep(StepType.SANDBOX_EP_CREATION_XAXIS_SORT);
            }
        }
        class StepSandboxEPCreationXAxisSort : Strategy.StepSandboxEPCreationXAxisSort
        {

            protected override void HandleOnFinishAxisTransition()
            {
                // Once the X axis transition ends, the flow moves to group creation.
                ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
            }
        }
        class StepSandboxAutomaticCreateGroups : SimulateStrategy.StepSandboxAutomaticCreateGroups
        {
            public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
            {
                base.Start(p_strategy, p_view, p_args);

                // Keeps the earlier input state so it can be restored at the end of the callback;
                // inputs stay off while the axes change.
                bool __lastState = _sandboxView.EnableInputs(false);

                // Group handlers stay hidden during the axis change and are shown again only once
                // it completes.
                _createGroupsSandboxState.HideGroupHandlers();
                _sandboxView.GetMainCard().ChangeAxisValueTypes(Card.AxisValueType.EARNINGS_TO_PRICE, Card.AxisValueType.BOOK_TO_MARKET, () =>
                {
                    _createGroupsSandboxState.ShowGroupHandlers();
                    _sandboxView.GetMainCard().SetReactionStatePerBOType(BusinessObject.BusinessObjectType.SECURITY, false);
                    // Turns on the book-to-market ratio box, drawn against the analysis time
                    // period.
                    _sandboxView.GetMainCard().ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET, true, _sandboxView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS]);
                    _sandboxView.GetMainCard().UpdateAllBusinessObjectsRepresentation();

                    EnableHoldFingerOnMainCard(true);
                    _sandboxView.EnableInputs(__lastState);

                    // The switch form button is shown and wired to HandleShowGridView only after
                    // setup. Finish clears the callback and hides the button again.
                    _strategy._genericCanvas.ActivateSwitchFormButton(true);
                    _strategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
                });

            }

            public override void Finish()
            {
                base.Finish();
                _strategy._genericCanvas.SetSwitchFormButtonCallback(null);
                _strategy._genericCanvas.ActivateSwitchFormButton(false);
            }

        }

        class StepFrontViewWaitForOpenPosition : SimulateStrategy.StepFrontViewWaitForOpenPosition
        {
            protected override void HandleOnStrategyTapMainCardResumeTrade()
            {
                base.HandleOnStrategyTapMainCardResumeTrade();

                // When the card shows any equity graphic complement, resuming goes through
                // InsideHandleOnStrategyTapMainCardResumeTrade; otherwise front view trading
                // starts directly.
                if (_frontView.GetMainCard().GetEquityGraphicComplementState() != Card.EquityGraphicComplementType.NONE)
                {
                    InsideHandleOnStrategyTapMainCardResumeTrade();
                }
                else
                    StartFrontViewTrading();


            }


        }


        #endregion


    }


}
