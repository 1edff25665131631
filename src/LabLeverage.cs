/*
 * Sets up a five-step leverage lab. A guided start step has the learner open a security card and
 * confirm a long trade, then comes an ad hoc trading step. Graph swipe, time perspective and graph
 * steps follow. The two front-view steps receive a LeveragedStepUtility through
 * AssignLeverageChecker, which returns the step so it can be chained inside the factory lambda.
 * Each time the owned tiles change, the checker asks the current security card whether the long
 * trade qualifies as leveraged and enables or disables its confirm button to match.
 */
using System.Collections.Generic;
using Beltato;
using Beltato.Experiments.Steps;
using static Beltato.ExperimentStrategy;
using static Beltato.Strategy;
using Beltato.Optimization.Render;
using Beltato.Static;
using UnityEngine;
using Albeza;

public class LabLeverage : LabExperimentBase
{
    public override ETFRenderMode etfMode { get => ETFRenderMode.GENERAL; }

    protected override void InitializeSteps()
    {
        // The integer arguments are hint offsets passed to each step's constructor.
        _dictSteps.Add(StepType.START, () => { return new StartStep(0).AssignLeverageChecker(new LeveragedStepUtility()); });
        _dictSteps.Add(StepType.FRONTVIEW_TRADING, () => { return new ADHOCTradingStep(4).AssignLeverageChecker(new LeveragedStepUtility()); });
        _dictSteps.Add(StepType.GRAPH_WAITING_FOR_SWIPE, () => { return new GraphViewSwipeAnimationStep(6); });
        _dictSteps.Add(StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH, () => { return new TimePerspectiveViewExperimentStep(); });
        _dictSteps.Add(StepType.GRAPH, () => { return new GraphViewExperimentHintShow(); });
    }

    protected interface ILeverageChecker
    {
        /// <summary>
        /// Returns the result of CheckLeveragedTrade for a long transaction and updates the confirm
        /// button to match.
        /// </summary>
        bool HandleTilesForLeverage(FrontView p_view, int p_tilesOwned);
    }

    protected class LeveragedStepUtility : ILeverageChecker
    {
        public bool HandleTilesForLeverage(FrontView p_view, int p_tilesOwned)
        {
            // The current info card must be a SecurityInfoCard; otherwise the cast gives null and
            // the next line throws.
            SecurityInfoCard __securyInfoCard = p_view.GetCurrentInfoCard() as SecurityInfoCard;
            if (__securyInfoCard.CheckLeveragedTrade(p_tilesOwned, SecurityInfoCard.TypeOfTransaction.LONG))
            {
                __securyInfoCard.EnableConfirmButton(false);
                return true;
            }
            else
            {
                __securyInfoCard.DisableConfirmButton();
                return false;
            }
        }
    }

    protected interface ILeveragedStep
    {
        FrontViewExperimentStep AssignLeverageChecker(ILeverageChecker p_leverageChecker);
    }

    private class StartStep : FrontViewExperimentStep, ILeveragedStep
    {
        protected ILeverageChecker _leverageChecker;

        public StartStep(int p_hintOffset) : base(p_hintOffset)
        {
        }

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            base.Start(p_strategy, p_view, p_args);

            AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE);
            _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);

            _view.SetToggleButtonsVisibility(true);
            _canvas.SetPlaybackButtonVisibility(true);
            _canvas.SetPeriodSlideBarVisibility(true);
            _canvas.SetTimePeriodHUDVisibility(true);

            // Securities start fully transparent.
            _securities.ForEach(x => x.SetAlpha(0));

            _view.InitializeCurrentPeriodType();
            _mainCard.UpdateCardObjectsRepresentation();
            AdjustMinMaxScalingForMainCard(0.14f);
            SetAllInputs(true, true, false, false, false, false, false);
            _view.EnableToggleButtonsInputs(true);

            // Three sub-steps: a green intro hint; a yellow hint that enables one more input flag
            // and allows only long trades plus the close button; and a bottom hint with a circle
            // on the grid that arms the confirm handler.
            AddSubStep(() =>
            {
              ShowHint(HintSettings.DefaultHintGreen());
            });

            AddSubStep(() =>
            {
              ShowHint(HintSettings.DefaultHintYellow());
              SetAllInputs(true, true, false, false, true, false, false);
              SetTransactionEnabled(TransactionSecuritySettings.DefaultTransactionSecuritySettings.SetAllowShortTransaction(false).SetAllowCloseButtonTransaction(true));
            });

            AddSubStep(() =>
            {
              ShowHint(HintSettings.DefaultHintYellowBottom());
              ShowCircleHintForGrid(DirectionType.LONG);

              // Removing before adding keeps the handler from being subscribed twice if this
              // sub-step runs again.
              _view.onConfirmButton -= HandleConfirmButton;
              _view.onConfirmButton += HandleConfirmButton;
            });
            StartSubSteps(null, 1f);
        }

        public FrontViewExperimentStep AssignLeverageChecker(ILeverageChecker p_leverageChecker)
        {
            _leverageChecker = p_leverageChecker;
            return this;
        }

        protected override void HandleStartCloseInfoCard(InfoCard.InfoCardType p_cardType)
        {
            base.HandleStartCloseInfoCard(p_cardType);
            HideCircleHint();
        }

        /// <summary>
        /// For any card except the portfolio info card, it enables the card's inputs and disables
        /// its confirm button until a valid trade is set. That card must be a
        /// PredefinedSecurityInfoCard. When _currentAction is 1 it advances; otherwise it resets to
        /// hint 1 and shows the bottom hint.
        /// </summary>
        protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
        {
            _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
            _view.onFinishedCloseInfoCard += HandleInfoCardClose;
            HideAllHints();
            if (p_cardType != InfoCard.InfoCardType.PORTFOLIO_INFO)
            {
                _view.GetCurrentInfoCard().EnableInputs(true, true);
                (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard).DisableConfirmButton();
                if(_currentAction == 1)
                {                  
                    NextSubstep();
                }
                else
                {
                    _currentHintId = 1;
                    ShowHint(HintSettings.DefaultHintYellowBottom());
                }
            }
        }

        /// <summary>
        /// The checker already toggles the confirm button, and this code applies the same result
        /// again. It also resets hints: on a valid trade while hint 2 shows, the bottom hint is
        /// shown again; on an invalid trade while hint 3 shows, it falls back to hint 1.
        /// </summary>
        protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
        {
            SecurityInfoCard __securyInfoCard = (_view.GetCurrentInfoCard() as SecurityInfoCard);
            bool __result = _leverageChecker.HandleTilesForLeverage(_view, p_currentOwnedTiles);

            HideCircleHint();
            if (__result)
            {
                __securyInfoCard.EnableConfirmButton(false);

                if (_currentHintId == 2)
                {
                    HideAllHints();
                    ShowHint(HintSettings.DefaultHintYellowBottom());
                }
            }
            else
            {
                __securyInfoCard.DisableConfirmButton();
                if (_currentHintId == 3)
                {
                    HideAllHints();
                    _currentHintId = 1;
                    ShowHint(HintSettings.DefaultHintYellowBottom());
                }
            }
        }

        /// <summary>
        /// A one-shot handler that detaches the confirm and tile handlers and arms the close
        /// handler once. It then narrows inputs back to the first two flags and advances.
        /// </summary>
        private void HandleConfirmButton()
        {
            _view.onConfirmButton -= HandleConfirmButton;
            HideAllHints();
            _view.onLongTilesChanged -= HandleTilesChanged;
           _view.onConfirmButton -= NextSubstep;

            _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
            _view.onFinishedCloseInfoCard += HandleInfoCardClose;
            SetAllInputs(true,true,false,false,false,false,false);
            NextSubstep();
        }

        /// <summary>
        /// Advances only if the main card holds at least one position, with a null list counted as
        /// none; otherwise it restarts from hint 0 with the yellow hint.
        /// </summary>
        private void HandleInfoCardClose(InfoCard.InfoCardType p_infoCardType)
        {
            _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
            List<Position> list = _mainCard.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
            bool hasPositions = list != null && list.Count > 0;
            HideAllHints();
            HideCircleHint();
            if (hasPositions)
            {             
                NextSubstep();
            }
            else
            {
                _currentHintId = 0;
                ShowHint(HintSettings.DefaultHintYellow());
            }
        }

        /// <summary>
        /// Detaches every handler this step may have added, on top of the base teardown.
        /// </summary>
        protected override void DisableAllInteractionsAndTimers()
        {
            base.DisableAllInteractionsAndTimers();
            _view.onLongTilesChanged -= HandleTilesChanged;
            _view.onConfirmButton -= HandleConfirmButton;
            _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
            ClearViewTaps();
        }

        public override void Finish()
        {
            base.Finish();
          
        }

        public override StepType GetStepType()
        {
            return StepType.START;
        }

        protected override StepType GetNextStep()
        {
            return StepType.FRONTVIEW_TRADING;
        }
    }

    private class ADHOCTradingStep : Beltato.ExperimentStrategy.ADHOCTradingStep, ILeveragedStep
    {
        protected ILeverageChecker _leverageChecker;

        public ADHOCTradingStep(int p_hintOffset) : base(p_hintOffset)
        {
        }

        public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
        {
            // BasicStart is used here in place of base.Start, and the sub-steps are defined below.
            BasicStart(p_strategy, p_view, p_args);
            AddSubStep(() =>
            {
              ShowHint(HintSettings.DefaultHintYellow());
              // Allows confirming without investing, so the learner can leave this trade step
              // without buying.
              EnableTransactionViewCard(TransactionSecuritySettings.DefaultTransactionSecuritySettings.SetAllowConfirmWithoutInvesting(true));
              TransactionPlaySubstep();

            });

            AddSubStep(SubstepFinalHint);
            StartSubSteps(null,0);
        }

        protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
        {
            // The checker's result is ignored; it alone sets the confirm button in this step.
            _leverageChecker.HandleTilesForLeverage(_view,p_currentOwnedTiles);

        }

        protected override StepType GetNextStep()
        {
            return StepType.GRAPH_WAITING_FOR_SWIPE;
        }

        public FrontViewExperimentStep AssignLeverageChecker(ILeverageChecker p_leverageChecker)
        {
            _leverageChecker = p_leverageChecker;
            return this;
        }

        /// <summary>
        /// Any tap on a business object clears the current hints after the base handling.
        /// </summary>
        protected override void HandleTapOnBusinessObject(BusinessObject p_businessObj)
        {
            base.HandleTapOnBusinessObject(p_businessObj);
            HideAllHints();
        }
    }

    public class GraphViewExperimentHintShow : GraphViewExperimentStep
    {
        /// <summary>
        /// Once the graph is shown, it moves to hint 6 and shows a green hint 1220 wide at
        /// _hintPositionY. The Done button appears in the next sub-step.
        /// </summary>
        protected override void HandleFinishShowGraph()
        {
            _currentHintId = 6;

            AddSubStep(() =>
              {
                HintSettings hs = HintSettings.DefaultHintGreen();
                hs = hs.SetPosY(_hintPositionY);
                ShowHint(hs.SetWidth(1220f));
              });

            AddSubStep(() =>
                {
                   OnShowDoneButton();
                }
            );

            StartSubSteps();
        }
        protected override void HandlePopupOpen()
        {
            base.HandlePopupOpen();
        }
    }
}
