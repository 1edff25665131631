/*
 * Runs a guided lab in which the player opens a short position on one security and then a long
 * position on another, and the trading step that follows permits playback only when the rounded
 * short and long totals match and the position is leveraged. InitializeSteps stores a factory for
 * each StepType; StartStep hands over to FRONTVIEW_TRADING, and ADHOCTradingStep hands over to
 * GRAPH_WAITING_FOR_SWIPE. Both front-view steps rewrite the static _hasLeverage through their
 * leverage checker when owned tiles change. The trading step's play condition reads that flag, and
 * Clean resets it.
 */
using System;
using System.Collections.Generic;
using Beltato;
using Beltato.Analytics;
using static Beltato.InfoCard;
using static Beltato.ExperimentStrategy;
using static Beltato.Strategy;
using Beltato.Experiments.Steps;
using UnityEngine;
using UnityEngine.UI;

public class LabLongShortLeverage : LabExperimentBase
{
    /// <summary>
    /// This flag is shared by every step instance of this lab. StartStep and ADHOCTradingStep
    /// overwrite it from their ILeverageChecker on tile changes, and ADHOCTradingStep's play
    /// condition reads it. Because it is static, it keeps its value after a run until Clean sets it
    /// back to false.
    /// </summary>
    protected static bool _hasLeverage;
    
    #region Inner Classes

    /// <summary>
    /// Its seven substeps run in the order added, numbered 0 to 6, and _currentAction is compared
    /// against those numbers. Substeps 1 to 3 form the short round (yellow prompt, bottom hint
    /// while the card is open, green hint after the trade). Substeps 4 to 6 repeat that pattern for
    /// the long round. The tap and close handlers decide when to advance by checking _currentAction
    /// and the count of owned positions.
    /// </summary>
    private class StartStep : FrontViewExperimentStep, ILeveragedStep
    {
	    /// <summary>
	    /// Holds the symbol of the security behind the first position, recorded when a card closes
	    /// with exactly one position. During the long round, tapping that same security shows only
	    /// its short grid.
	    /// </summary>
	    private string _firstShortSymbol = "";
	    /// <summary>
	    /// The IDs of the two yellow prompts are saved when they appear, so that a failed attempt
	    /// can show the same prompt again through ShowHintButKeepCurrentID.
	    /// </summary>
	    private int _openFirstPopupHintID;
	    private int _openSecondPopupHintID;

	    /// <summary>
	    /// It must be set through AssignLeverageChecker before any tile change, because
	    /// HandleTilesChanged calls it without a null check.
	    /// </summary>
	    protected ILeverageChecker _leverageChecker;
	    private static int _currentOwnedTiles;

	    public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
	    {
		    base.Start(p_strategy, p_view, p_args);

		    AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE, 0);	    
		    // Initial view state
		    
		    _view.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
		    _view.SetToggleButtonsVisibility(true);
		    _canvas.SetPlaybackButtonVisibility(true);
		    _canvas.SetPeriodSlideBarVisibility(true);
		    _canvas.SetTimePeriodHUDVisibility(true);
		    _view.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
		    _view.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
		    _canvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
		    _canvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
		    _securities.ForEach((x) => x.SetAlpha(0f));
		    
		    _view.InitializeCurrentPeriodType(false);
		    _mainCard.UpdateCardObjectsRepresentation();
		    AdjustMinMaxScalingForMainCard(0.14f);

		    // Allow playback
		    
		    SetAllInputs(true, true, false, false, false, false, false);
		    
		    _view.EnableToggleButtonsInputs(true);
		    AddSubStep(() =>
		    {
			    ShowHint(HintSettings.DefaultHintGreen());
		    });
		    // Substep 1 opens the short round. The tap handler is removed before it is added, so
		    // it is never attached twice. The short-tile and start-close handlers added here stay
		    // until HandleTilesChanged or Finish removes them.
		    AddSubStep(() =>
		    {
			    ShowHint(HintSettings.DefaultHintYellow());
			    _openFirstPopupHintID = _currentHintId;
			    
			    SetAllInputs(true, true, false, false, true, false, false);
			    _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
			    _view.onTapMainCardBusinessObject += HandleTapBusinessObject;

			    _view.onFinishedOpenInfoCard += HandleFirstShowShortInfoCard;
				_view.onShortTilesChanged += HandleTilesChanged;
				_view.onStartCloseInfoCard += HandleStartCloseInfoCard;
		    });

		    AddSubStep(() =>
		    {
			    ShowHint(HintSettings.DefaultHintYellowBottom());
		    });
		    // Substep 3 runs once the short is placed. Card taps stop and the main card's object
		    // colliders are disabled.
		    AddSubStep(() =>
		    {
			    _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
			    _view.GetMainCard().SetBusinessObjectCollidersEnabled(false);
			    ShowHint(HintSettings.DefaultHintGreen());
		    });
		    // Substep 4 opens the long round. It subscribes to onLongTilesChanged afresh because
		    // HandleTilesChanged removed both tile subscriptions after the short trade.
		    AddSubStep(() =>
		    {
			    ShowHint(HintSettings.DefaultHintYellow());
			    _openSecondPopupHintID = _currentHintId;
			    
			    SetAllInputs(true, true, false, false, true, false, false);
			    
			    _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
			    _view.onTapMainCardBusinessObject += HandleTapBusinessObject;

			    _view.onFinishedOpenInfoCard += HandleFirstShowLongInfoCard;
			    _view.onLongTilesChanged += HandleTilesChanged;
			    
		    });
		    AddSubStep(() =>
		    {
			    ShowHint(HintSettings.DefaultHintYellowBottom());
		    });
		    // The last substep turns card taps off again; when it ends, OnFinishedAllSubSteps
		    // hides the hints.
		    AddSubStep(() =>
		    {
			    _view.GetMainCard().SetBusinessObjectCollidersEnabled(false);
			    _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
			    ShowHint(HintSettings.DefaultHintGreen());
		    });
		    StartSubSteps();
		    return;
	    }

	    /// <summary>
	    /// This is a one-shot handler. It ignores the portfolio card. On the first other card to
	    /// open, it points a circle hint at the long grid and stops listening.
	    /// </summary>
	    private void HandleFirstShowLongInfoCard(InfoCard.InfoCardType p_infoCardType)
	    {
			if (p_infoCardType != InfoCard.InfoCardType.PORTFOLIO_INFO)
			{
				_view.onFinishedOpenInfoCard -= HandleFirstShowLongInfoCard;
				ShowCircleHintForGrid(DirectionType.LONG);
			}
			
	    }
	    
	    /// <summary>
	    /// This works the same way as the long variant, but points the circle hint at the short
	    /// grid.
	    /// </summary>
	    private void HandleFirstShowShortInfoCard(InfoCard.InfoCardType p_infoCardType)
	    {
		    if (p_infoCardType != InfoCard.InfoCardType.PORTFOLIO_INFO)
		    {
			    _view.onFinishedOpenInfoCard -= HandleFirstShowShortInfoCard;
			    ShowCircleHintForGrid(DirectionType.SHORT);
		    }
	    }

	    /// <summary>
	    /// Hides hints as soon as any info card starts closing, before HandleInfoCardClose picks
	    /// the next hint.
	    /// </summary>
	    protected override void HandleStartCloseInfoCard(InfoCard.InfoCardType p_type)
	    {
		    HideAllHints();
	    }

	    /// <summary>
	    /// Records leverage from the new owned-tile count, then unsubscribes from both tile events.
	    /// As a result only the first grid change in each round is evaluated.
	    /// </summary>
	    protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
	    {
		    _hasLeverage = _leverageChecker.IsPositionLeveraged(_view, p_currentOwnedTiles);
		    HideCircleHint();
		    
		    _view.onLongTilesChanged -= HandleTilesChanged;
		    _view.onShortTilesChanged -= HandleTilesChanged;
	    }

        /// <summary>
        /// Returns the step itself, so the factory in InitializeSteps can create and configure it
        /// in one expression.
        /// </summary>
        public FrontViewExperimentStep AssignLeverageChecker(ILeverageChecker p_leverageChecker)
        {
            _leverageChecker = p_leverageChecker;
            return this;
        } 
        
	    /// <summary>
	    /// A tap opens the tapped object's card and limits which grid is usable. At _currentAction
	    /// 1 or 2, only the short grid shows. From 4 onward, a different security shows only the
	    /// long grid, while the already shorted security shows only its short grid. A tap at 1 or 4
	    /// advances to the bottom hint; at 2 or 5 that hint is shown again without advancing.
	    /// </summary>
	    private void HandleTapBusinessObject(BusinessObject p_businessObject)
	    {
		    HideAllHints();
		    
		    _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
		    // The first input flag stays off until HandleOnFinishedOpenInfoCard turns it back on
		    // after the card has fully opened.
		    _view?.SetInfoCardInput(false, true); 
		    // Each handler is removed before it is added, so repeated taps never stack duplicate
		    // subscriptions.
		    _view.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
		    _view.onFinishedOpenInfoCard += HandleOnFinishedOpenInfoCard;
		    _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
		    _view.onFinishedCloseInfoCard += HandleInfoCardClose;
		    
		    if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
		    {
			    bool showLine = false;
			    bool allowShort = false;
                bool autoincrement = false;
			    if (_currentAction >= 1 && _currentAction <= 2)
			    {
				    allowShort = true;
                    autoincrement = true;
                    if (_currentAction == 1)
                    {
                        NextSubstep();
                    }
                    else
                    {
                        ShowHint(HintSettings.DefaultHintYellowBottom().AutoIncrementOnShow(false));
                    }
			    }
			    else if (_currentAction >= 4)
			    {
				    if (((Security)p_businessObject).GetSecurityData().symbol != _firstShortSymbol)
				    {
					    showLine = true;
                        autoincrement = true;
                        if (_currentAction == 4)
                        {
                            NextSubstep();
                        }
                        else
                        {
                            ShowHint(HintSettings.DefaultHintYellowBottom().AutoIncrementOnShow(false));
                        }
				    }
				    else
				    {
					    allowShort = true;
				    }
			    }
			    
			    // Grid visibility and the lifting of restriction triggers use the same two flags,
			    // so the grid that is shown is the one whose triggers are deactivated.
			    OpenInfoCardForBusinessObject(p_businessObject, autoincrement);
			    _view.GetCurrentInfoCard().EnableInputs(true, true);
			    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.ActivateRestrictionTriggers(true, true);
			    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.SetLongGridVisibility(showLine);
			    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.SetShortGridVisibility(allowShort);
			    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.DeactivateRestrictionTriggers(showLine, allowShort);
			    (_view.GetCurrentInfoCard() as SecurityInfoCard)?.DisableConfirmButton();
		    }
		    else
		    {
			    OpenInfoCardForBusinessObject(p_businessObject, false);
		    }
	    }

	    /// <summary>
	    /// This is a one-shot handler that restores info-card input once opening has finished.
	    /// </summary>
	    private void HandleOnFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
	    {
		    _view.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
		    _view?.SetInfoCardInput(true, true);
	    }

	    /// <summary>
	    /// Progress is decided by counting POSITION objects on the main card, and a null list
	    /// counts as zero. Up to action 2, exactly one position advances. Up to action 5, exactly
	    /// two positions advance. Any other count shows that round's yellow prompt again under its
	    /// saved ID. For example, closing at action 5 with one position repeats the second prompt.
	    /// </summary>
	    private void HandleInfoCardClose(InfoCard.InfoCardType p_infoCardType)
	    {
		    _view.onFinishedCloseInfoCard -= HandleInfoCardClose;
			_view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
		    // Tap handling is subscribed again so that the player can reopen a card after an
		    // attempt that does not advance.
		    _view.onTapMainCardBusinessObject += HandleTapBusinessObject;
		    
		    HideAllHints();
		    HideCircleHint();

		    List<Position> positionsList = _mainCard.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
		    int ownedPositionsCount = positionsList?.Count ?? 0;

		    if (_currentAction <= 2)
		    {
			    if (ownedPositionsCount == 1)
			    {
				    // The security is looked up by the position's unique ID, so the recorded
				    // symbol depends on a position sharing its security's ID.
				    Security firstSecurity = (Security) _mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY, positionsList[0].GetUniqueID());
				    _firstShortSymbol = firstSecurity.GetSecurityData().symbol;
				    NextSubstep();
			    }
			    else
			    {
				    ShowHintButKeepCurrentID(_openFirstPopupHintID, HintSettings.DefaultHintYellow());
			    }
			    
		    }
		    else if (_currentAction <= 5)
		    {
			    if (ownedPositionsCount == 2)
			    {
				    NextSubstep();
			    }
			    else
			    {
				    ShowHintButKeepCurrentID(_openSecondPopupHintID, HintSettings.DefaultHintYellow());
			    }
		    }
		    else
		    {
			    ShowHint(HintSettings.DefaultHintYellowBottom().AutoIncrementOnShow(false));
		    }
	    }

	    protected override void DisableAllInteractionsAndTimers()
	    {
		    base.DisableAllInteractionsAndTimers();
		    _view.onTapMainCardBusinessObject -= HandleTapBusinessObject;
		    _view.onFinishedOpenInfoCard      -= HandleOnFinishedOpenInfoCard;
		    _view.onFinishedCloseInfoCard     -= HandleInfoCardClose;

		    ClearViewTaps();
	    }
	    
	    protected override void OnFinishedAllSubSteps()
	    {
		    HideAllHints();
		    base.OnFinishedAllSubSteps();
	    }
	    
	    /// <summary>
	    /// First removes the start-close handler that substep 1 attached for the whole step, then
	    /// detaches the remaining handlers.
	    /// </summary>
	    public override void Finish()
	    {
		    _view.onStartCloseInfoCard -= HandleStartCloseInfoCard;
		    DisableAllInteractionsAndTimers();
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
    /// <summary>
    /// This is the free trading step. Its play condition needs balanced rounded short and long
    /// totals as well as the shared leverage flag.
    /// </summary>
    private class ADHOCTradingStep : ExperimentStrategy.ADHOCTradingStep, ILeveragedStep
    {
	    protected ILeverageChecker _leverageChecker;
	    /// <summary>
	    /// These settings let a card be confirmed without investing and let the close button count
	    /// as a transaction.
	    /// </summary>
	    protected override TransactionSecuritySettings _transactionSettings => 
		    TransactionSecuritySettings.DefaultTransactionSecuritySettings
			    .SetAllowConfirmWithoutInvesting(true)
			    .SetAllowCloseButtonTransaction(true);
	    public ADHOCTradingStep(int p_hintOffset) : base(p_hintOffset, null)
	    {
		    // Reads both totals at the card's current rounded step and rounds each to the nearest
		    // hundred with Math.Round, which rounds midpoints to even. For example, a short of 148
		    // and a long of 95 both become 100 and match, and 150 and 250 both become 200.
		    // _hasLeverage must also be true.
		    _allowPlayConditional = () =>
		    {
			    float shortPercentage = _portfolioBO.GetPortfolioData().listTotalShort[_view.GetCardRoundedCurrentStepInPage()];
			    float longPercentage = _portfolioBO.GetPortfolioData().listTotalLong[_view.GetCardRoundedCurrentStepInPage()];

			    float roundedDownShort = (float)(Math.Round(shortPercentage / 100f, 0) * 100f);
			    longPercentage = (float)(Math.Round(longPercentage / 100f, 0) * 100f);

			    return Mathf.RoundToInt(roundedDownShort) == Mathf.RoundToInt(longPercentage) && _hasLeverage;
		    };
	    }
	    
	    public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
	    {
		    // Uses BasicStart and enters its single substep directly with NextSubstep instead of
		    // StartSubSteps.
		    BasicStart(p_strategy, p_view, p_args);

		    AddSubStep(() =>
		    {
			    ShowHint(HintSettings.DefaultHintYellow());
			   
			    SetAllInputs(true, true, false, false, true, false, false);
			    
			    TransactionPlaySubstep();
		    });
		    
		    NextSubstep();
	    }
	    
	    public FrontViewExperimentStep AssignLeverageChecker(ILeverageChecker p_leverageChecker)
	    {
		    _leverageChecker = p_leverageChecker;
		    return this;
	    }
	    
	    /// <summary>
	    /// The leverage flag is updated before the base handler runs, so anything the base triggers
	    /// already sees the new value.
	    /// </summary>
	    protected override void HandleTilesChanged(int p_currentOwnedTiles, int p_previousOwnedTiles)
	    {
		    _hasLeverage = _leverageChecker.IsPositionLeveraged(_view, p_currentOwnedTiles);
		    
		    base.HandleTilesChanged(p_currentOwnedTiles, p_previousOwnedTiles);
	    }

	    /// <summary>
	    /// Disables the predefined card's confirm button after the base handling, making it the
	    /// last change applied to the opened card.
	    /// </summary>
	    protected override void HandleFinishedOpenInfoCard(InfoCard.InfoCardType p_cardType)
	    {
		    HideAllHints();
		    base.HandleFinishedOpenInfoCard(p_cardType);

		    (_view.GetCurrentInfoCard() as PredefinedSecurityInfoCard)?.EnableConfirmButton(false);
	    }

	    protected override StepType GetNextStep()
	    {
		    return StepType.GRAPH_WAITING_FOR_SWIPE;
	    }
    }

    #endregion

    /// <summary>
    /// Each entry stores a factory rather than an instance. Each factory for a front-view step
    /// creates its own LeveragedStepUtility, and ADHOCTradingStep's 4 is its hint offset.
    /// </summary>
    protected override void InitializeSteps()
    {
		_dictSteps.Add(StepType.START, () => new StartStep().AssignLeverageChecker(new LeveragedStepUtility()));
        _dictSteps.Add(StepType.FRONTVIEW_TRADING, () => new ADHOCTradingStep(4).AssignLeverageChecker(new LeveragedStepUtility()));
        _dictSteps.Add(StepType.GRAPH_WAITING_FOR_SWIPE, () => new GraphViewSwipeAnimationStep(7));
        _dictSteps.Add(StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH, () => new TimePerspectiveViewExperimentStep());
        _dictSteps.Add(StepType.GRAPH, () => new GraphViewExperimentStep(8));
    }

    /// <summary>
    /// Resets the static flag so that the next run starts without leverage.
    /// </summary>
    public override void Clean()
    {
	    LabLongShortLeverage._hasLeverage = false;
    }
}
