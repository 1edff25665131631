/*
 * Runs the accrual investing strategy in simulate mode. On activation it loads card data for the
 * portfolio passed as the first argument, recalculates value objects for the analysis period and
 * adds them to the main card. It then shows the front view and enters the START step. CreateStep
 * swaps in nested step classes for seven step types, and those classes change how the base steps
 * move between each other. One chain is EP X-axis sort, then accrual Y-axis sort, then
 * SANDBOX_CREATE_GROUPS.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Albeza;

namespace Beltato
{
public class AccrualInvestingSimulateStrategy : SimulateStrategy
{
	#region INIT

	public override void AInitialize()
	{
		base.AInitialize();
		// This is set after base initialization, so ACCRUAL is the value in place when this method
		// returns.
		strategyType	= StrategyType.ACCRUAL;
	}

	#endregion

	#region GENERIC METHODS

	public override void Activate(
		Dictionary<View.ViewType, View> p_dictViews,
		GenericCanvas p_genericCanvas,
		params object[] p_args)
	{
		base.Activate(p_dictViews, p_genericCanvas, p_args);
		// The order is: load the data, open the front view with that data, and only when the view
		// is ready mark activation finished and enter START.
		InitializeData((CardSerializedData p_mainCardData,
			Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods,
			BackendBusinessObjectData p_backendBusinessObjectData) =>
		{
			ChangeView(View.ViewType.FRONT_VIEW,
				() =>
				{
					FinishedActivateStrategy();
					ChangeStep(StepType.START);
				},
				p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
		}, p_args);
	}
	
	public override void Deactivate()
	{
		base.Deactivate();
		// The null-conditional covers deactivation before any step has been created.
		_currentStep?.Finish();
	}

    #endregion
    
	#region INITIALIZE DATA

    private void InitializeData(
		Action<
			CardSerializedData,
			Dictionary<TimePeriodType, TimePeriodVO>,
			BackendBusinessObjectData> p_callbackFinish,
		params object[] p_args)
	{
		// p_args must hold a PortfolioVO at index 0. An empty array or another type makes this
		// line throw.
		PortfolioVO tempPortfolioVO = (PortfolioVO)p_args[0];
		Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>,
			BackendBusinessObjectData> tempCallbackRequestBusinessObjects =
			(CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods,
			BackendBusinessObjectData p_backendBusinessObjectData) =>
		{
			// Cyrivexl and accrual data are added to the request list before the recalculation
			// below, because that list decides which value objects are rebuilt.
			p_mainCardData.listDataRequest.Add(DataRequestType.FINALCIAL_DATA);
			p_mainCardData.listDataRequest.Add(DataRequestType.ACCRUAL_DATA);
			// This maps each portfolio id to its earliest transaction date for the recalculation
			// below. Dictionary.Add throws if the card holds two portfolios with the same id.
			Dictionary<string, DateTime> tempDictPortfolioIdEarliestDate = new Dictionary<string, DateTime>();
			List<PortfolioSerializedData> tempPortfolioSerializedDataList =
				p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
			for (int i = 0; i < tempPortfolioSerializedDataList.Count; ++i)
			{
				tempDictPortfolioIdEarliestDate.Add(tempPortfolioSerializedDataList[i].id, tempPortfolioSerializedDataList[i].earliestTransactionDate);
			}
			// Value objects are rebuilt for the analysis period, limited to the requested data
			// types. The callback runs once the rebuild completes.
			p_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, p_dictTimePeriods, p_mainCardData.listDataRequest,
				() =>
				{
					// Each rebuilt value object of each business object type is added to the main
					// card as a VALUE_OBJECT container.
					foreach(KeyValuePair<BusinessObject.BusinessObjectType, List<object>> pair1 in p_backendBusinessObjectData.dictBusinessObjectVO)
					{
						BusinessObject.BusinessObjectType tempBOType = pair1.Key;
						List<object> tempBOVOList = pair1.Value;
						for (int i = 0; i < tempBOVOList.Count; ++i)
						{
							p_mainCardData.AddBusinessObject(tempBOType, DataContainerType.VALUE_OBJECT,
								tempBOVOList[i]);
						}
					}
					// This is the step span of the current period. For example, startStep 10 and
					// endStep 250 gives 240. The min and max scaling for that span are written
					// straight into the card data's fields.
					int tempCurrentPeriodStepFrame = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;
					p_mainCardData.GetMinMaxScalingToFitBOsForStep(tempCurrentPeriodStepFrame, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);
					// The finish callback is delayed by two frames, not invoked in the same frame
					// as the recalculation.
					Albeza.Timer.WaitFrames(2,
						() =>
						{
							p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
						});
				}, tempDictPortfolioIdEarliestDate);
		};
		// The callback above runs when the environment data for this portfolio is available.
		InitializeDataForEnvironment(tempPortfolioVO, tempCallbackRequestBusinessObjects);
	}

	#endregion
	
	#region CREATE STEP

	protected override Strategy.StrategyStep CreateStep(StepType p_step)
	{
		switch(p_step)
		{
			// Any step type not listed here falls through to the base strategy's steps.
			case StepType.START:									return new StepStart();
			case StepType.FRONTVIEW_SELECT_EQUITIES:				return new StepFrontViewSelectEquities();
			case StepType.FRONTVIEW_WAITING_ENTER_SANDBOX:			return new StepFrontViewWaitingEnterSandbox();
			case StepType.SANDBOX_ACCRUAL_CREATION_YAXIS_SORT:		return new StepSandboxAccrualCreationYAxisSort();
			case StepType.SANDBOX_EP_CREATION_XAXIS_SORT:			return new StepSandboxEPCreationXAxisSort();
			case StepType.SANDBOX_AUTOMATIC_CREATE_GROUPS:			return new StepSandboxAutomaticCreateGroups();
			case StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION:		return new StepFrontViewWaitForOpenPosition();
		}
		return base.CreateStep(p_step);
	}

    #endregion

    #region STEPS

	#region STEP START

	private class StepStart : SimulateStrategy.StepStart
	{
		public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
		{
			base.Start(p_strategy, p_view, p_args);
			// The front view becomes visible two frames after the base start. The camera intro
			// plays before the background audio and the view change.
			Albeza.Timer.WaitFrames(2,
			() =>
			{
				_frontView.gameObject.SetActive(true);
				CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in,
				() =>
				{
					AudioManager.instance.PlayBackground("accrual", true, ModeType.SIMULATE, 0);
					// After the time perspective view opens with its card selection and date
					// display rules, the flow moves to period selection.
					ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () =>
					{
						ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_PERIOD);
					},
					TimePerspectiveViewRules.CardSelectionRules.SELECT_AE,
					TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
				});
			});
		}

		protected override void SetCardToAnalysisEndDate()
		{
			// The card is moved through the front view, which owns the main card.
			_frontView.SetCardToAnalysisEndDate();
		}
	}

	#endregion

	#region STEP FRONTVIEW SELECT EQUITIES

	private class StepFrontViewSelectEquities : SimulateStrategy.StepFrontViewSelectEquities
	{
		protected override void HandleSwitchToSpatial()
		{
			// The switch only goes ahead once the active equities reach the strategy's minimum.
			// Below that, this handler does nothing.
			if(_frontView.GetMainCard().GetCardData(true).numberOfActiveEquities >= _genericCanvas.GetSecurityLimitForStrategy(BeltatoBackend.instance.CurrentGame.Strategy.currentStrategy).MinActivated)
			{
				base.HandleSwitchToSpatial();
				_frontView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE,
				() =>
				{
					// Securities are saved and gestures unlocked only after the spatial form
					// change completes, and only then does the flow move to automatic security
					// selection.
					_ownerStrategy.SaveCardSecuritiesToActivePortfolio(_frontView.GetMainCard().GetCardData(true));
					_frontView.SetMainCardGestureLocked(false);
					ChangeStep(StepType.FRONTVIEW_AUTOMATIC_SELECT_SECURITY_FOR_SANDBOX);
				});
			}
		}
	}

	#endregion

	#region STEP FRONTVIEW WAITING ENTER SANDBOX

	private class StepFrontViewWaitingEnterSandbox : SimulateStrategy.StepFrontViewWaitingEnterSandbox
	{
		public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
		{
			base.Start(p_strategy, p_view, p_args);
			
			_frontView.EnableToggleButtonsInputs(true);
            // This handler is subscribed in Start and removed in Finish, so taps stop reaching
            // this step once it ends.
            _frontView.onTapMainCardBusinessObject += HandleOnStrategyTapMainCardBusinessObjectWithoutTransations;
			_frontView.EnableRulersBenchmarkMarkers();
		}

        public override void Finish()
		{
			base.Finish();
            _frontView.onTapMainCardBusinessObject -= HandleOnStrategyTapMainCardBusinessObjectWithoutTransations;
            // Removing a delegate that was never added is a no-op in C#, so this line is harmless
            // if the base never subscribed it.
            _frontView.onFinishedCloseInfoCard -= HandleOnStrategyFinishCloseInfoCard;
        }

		protected override void HandleOnStrategyFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
		{
			// This replaces the base handling. Closing an info card in this step only updates the
			// period slider bar inputs.
			_frontView.EnablePeriodSliderBarInputs(false, true);
		}
		
		public override StepType GetStepType()
		{
			return StepType.FRONTVIEW_WAITING_ENTER_SANDBOX;
		}
	}

	#endregion

	#region STEP SANDBOX ACCRUAL CREATION YAXIS SORT

	private class StepSandboxAccrualCreationYAxisSort : Strategy.StepSandboxAccrualCreationYAxisSort
	{
		protected override void WaitForTransitionFinish()
		{
			// Instead of waiting on the transition, this goes straight to group creation.
			ChangeStep(StepType.SANDBOX_CREATE_GROUPS);
		}
	}

	#endregion

	#region STEP SANDBOX EP CREATION XAXIS SORT

	private class StepSandboxEPCreationXAxisSort : Strategy.StepSandboxEPCreationXAxisSort
	{
		protected override void HandleOnFinishAxisTransition()
		{
			// When the X-axis transition finishes, the Y-axis accrual sort follows.
			ChangeStep(StepType.SANDBOX_ACCRUAL_CREATION_YAXIS_SORT);
		}
	}

	#endregion

	#region STEP SANDBOX AUTOMATIC CREATE GROUPS

	private class StepSandboxAutomaticCreateGroups : SimulateStrategy.StepSandboxAutomaticCreateGroups
	{
		public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
		{
			base.Start(p_strategy, p_view, p_args);
			// EnableInputs returns the previous input state, which is restored once the axis
			// change completes.
			bool tempLastState = _sandboxView.EnableInputs(false);
			_createGroupsSandboxState.HideGroupHandlers();
			// X takes earnings to price and Y takes accrual. Group handlers stay hidden until this
			// transition ends.
			_sandboxView.GetMainCard().ChangeAxisValueTypes(Card.AxisValueType.EARNINGS_TO_PRICE, Card.AxisValueType.ACCRUAL,
			() =>
			{
				_createGroupsSandboxState.ShowGroupHandlers();
				_sandboxView.GetMainCard().SetReactionStatePerBOType(BusinessObject.BusinessObjectType.SECURITY, false);
				// The accrual ratio box is turned on using the analysis period from the sandbox
				// view's time periods.
				_sandboxView.GetMainCard().ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL,
					true, _sandboxView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS]);
				_sandboxView.GetMainCard().UpdateAllBusinessObjectsRepresentation();
				_sandboxView.EnableInputs(tempLastState);
				EnableHoldFingerOnMainCard(true);
				_strategy._genericCanvas.ActivateSwitchFormButton(true);
				// From here the switch form button opens the grid view.
				_strategy._genericCanvas.SetSwitchFormButtonCallback(HandleShowGridView);
			});
		}
	}

	#endregion

	#region STEP FRONTVIEW WAIT FOR OPEN POSITION

	private class StepFrontViewWaitForOpenPosition : SimulateStrategy.StepFrontViewWaitForOpenPosition
	{
		protected override void HandleOnStrategyTapMainCardResumeTrade()
		{
			base.HandleOnStrategyTapMainCardResumeTrade();
			var tempMainCard = _frontView.GetMainCard();
			// When an equity graphic complement is showing, the inner handler runs. Otherwise
			// trading starts on the front view directly.
			if(tempMainCard.GetEquityGraphicComplementState() != Card.EquityGraphicComplementType.NONE)
			{
				InsideHandleOnStrategyTapMainCardResumeTrade();
			}
			else
			{
				StartFrontViewTrading();
			}
		}
	}

	#endregion

	#endregion
}
}
