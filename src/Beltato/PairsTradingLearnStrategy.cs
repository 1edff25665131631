/*
 * Runs the learn-mode pairs-trading tutorial by driving the shared views through a fixed chain of
 * steps. Activate subscribes to the hint events of the front, time-perspective and sandbox views,
 * loads and scales the level's data, then opens the front view and starts at START. CreateStep
 * maps each step type to a nested step class, and each step moves the tutorial on with ChangeStep
 * and ChangeView. The hint handlers read the hint that is showing as a state string, hide it when
 * the matching user action arrives, and show the next one. The trading steps set the strategy's
 * _hasLeveraged flag, which InitializeDataForLevel clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Static;
using Beltato.Static.Popup;
using Albeza;

namespace Beltato {

	public class PairsTradingLearnStrategy : LearnStrategy {

		public override void AInitialize() {
			base.AInitialize();
			// The type is assigned after base.AInitialize returns, so it is in place once
			// initialization finishes.
			strategyType = StrategyType.PAIRS_TRADING;
		}

		public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args) {
			base.Activate(p_dictViews, p_genericCanvas, p_args);

			// Subscribes before the data loads, so hint events raised while the front view first
			// opens are already handled.
			ListenViewsHintEvents();

			// p_args[0] PortfolioVO
			// p_args[1] int currentLevel
			PortfolioVO masterPortfolioVO = (PortfolioVO)p_args[0];
			// Both casts throw if the caller passes arguments in another order or of another type;
			// the int must arrive boxed as an int.
			int currentLevel = (int)p_args[1];

			// The loaded card, time periods and backend data are passed to the front view as view
			// arguments. Only after the view change completes is activation reported finished and
			// the START step entered.
			InitializeDataForLevel(masterPortfolioVO, currentLevel, (p_mainCard, p_dictTimePeriods, p_backendBusinessObjectData) => {

				ChangeView(View.ViewType.FRONT_VIEW, () => {
					FinishedActivateStrategy();
					ChangeStep(StepType.START);
				}, new object[] { p_mainCard, p_dictTimePeriods, p_backendBusinessObjectData });
			});
		}

		public override void Deactivate() {
			if (_currentStep != null) {
				_currentStep.Finish();
			}
			base.Deactivate();
		}

		/// <summary>
		/// Resets the level and leverage flag, fetches the experience space for this level and the
		/// user's region, and builds the card data from it. It then recalculates the
		/// analysis-period value objects, copies them into the card, fits the scaling, and hands
		/// the result to p_callbackFinish two frames later.
		/// </summary>
		private void InitializeDataForLevel(PortfolioVO p_masterPortfolioVO, int p_level, Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish) {
			_currentLevel = p_level;
			_hasLeveraged = false;

			ExperienceSpaceVO experienceSpaceVO = DataManager.instance.getExperienceSpace(2, p_level, BeltatoBackend.instance.UserManager.User.region);

			InitializeDataForExperienceSpace(BeltatoBackend.instance.UserManager.User.region, experienceSpaceVO, p_masterPortfolioVO, false, (CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, BackendBusinessObjectData p_backendBusinessObjectData) => {

				// Maps each portfolio id to its earliest transaction date; the map goes into the
				// recalculation call as an extra argument.
				Dictionary<string, DateTime> dictEarliestTransactionDates = new Dictionary<string, DateTime>();
				List<PortfolioSerializedData> listPortfolios = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
				for (int i = 0; i < listPortfolios.Count; i++) {
					// Dictionary.Add throws on a duplicate key, so the card's portfolios must have
					// unique ids.
					dictEarliestTransactionDates.Add(listPortfolios[i].id, listPortfolios[i].earliestTransactionDate);
				}

				p_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, p_dictTimePeriods, p_mainCardData.listDataRequest, () => {
					// Every recalculated value object, grouped by business object type, is added
					// to the main card as a VALUE_OBJECT, one call per object.
					foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> pair in p_backendBusinessObjectData.dictBusinessObjectVO) {
						BusinessObject.BusinessObjectType businessObjectType = pair.Key;
						List<object> listVOs = pair.Value;
						for (int i = 0; i < listVOs.Count; i++) {
							p_mainCardData.AddBusinessObject(businessObjectType, DataContainerType.VALUE_OBJECT, new object[] { listVOs[i] });
						}
					}

					// Length of the current period in steps; for example, startStep 10 and endStep
					// 60 give 50 steps for the scaling fit.
					int periodSteps = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;
					p_mainCardData.GetMinMaxScalingToFitBOsForStep(periodSteps, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);

					// Defers the callback two frames after scaling is computed; a null callback is
					// skipped.
					Timer.WaitFrames(2, () => {
						if (p_callbackFinish != null) {
							p_callbackFinish(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
						}
					});
				}, new object[] { dictEarliestTransactionDates });
			}, ETFRenderMode.GENERAL);
		}

		/// <summary>
		/// Hooks only the front, time-perspective and sandbox views and ignores any other view
		/// type. Each cast throws if the dictionary holds a view of another class under that key.
		/// </summary>
		private void ListenViewsHintEvents() {
			foreach (KeyValuePair<View.ViewType, View> pair in _dictViews) {
				switch (pair.Key) {
					case View.ViewType.FRONT_VIEW:
						((FrontView)pair.Value).onHintEvent += HandleOnFrontViewHintEvent;
						break;
					case View.ViewType.TIME_PERSPECTIVE_VIEW:
						((TimePerspectiveView)pair.Value).onHintEvent += HandleOnTimeViewHintEvent;
						break;
					case View.ViewType.SANDBOX_VIEW:
						((SandboxView)pair.Value).onHintEvent += HandleOnSandboxViewHintEvent;
						break;
				}
			}
		}

		/// <summary>
		/// Handles each front-view event in two passes. First it hides the current instruction hint
		/// if this event is the action that hint waits for. Then it may show a new hint for the
		/// event. A hint that was just hidden can therefore be replaced within the same call.
		/// </summary>
		private void HandleOnFrontViewHintEvent(FrontView.FrontViewHintEventType p_hintEvent) {
			switch (HintManager.instance.GetCurrentInstructionHintState()) {
				case "ANALYSIS_PAUSED":
					if (p_hintEvent == FrontView.FrontViewHintEventType.ANALYSIS_PLAYFORWARD_PLAY) {
						HintManager.instance.HideCurrentInstructionHint();
					}
					break;
				case "TIME_VIEW_ENTER":
					if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_ATTEMPT_TO_ENTER_TIME_VIEW) {
						HintManager.instance.HideCurrentInstructionHint();
					}
					break;
				case "PAIR_TRANSACTION_TIP":
					if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_PAUSE) {
						HintManager.instance.HideCurrentInstructionHint();
					}
					break;
				case "TRADING_END":
					// The condition is inverted here: TRADING_END stays visible only while further
					// REACHED_END events arrive, and any other front-view event hides it.
					if (p_hintEvent != FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END) {
						HintManager.instance.HideCurrentInstructionHint();
					}
					break;
			}

			// Pausing analysis playback shows ANALYSIS_PAUSED, and opening either a long or a
			// short position shows the pair transaction tip.
			if (p_hintEvent == FrontView.FrontViewHintEventType.ANALYSIS_PLAYFORWARD_PAUSE) {
				HintManager.instance.ShowNewInstructionHint("ANALYSIS_PAUSED", 624f, HintManager.ColorType.YELLOW);
			} else if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_TRANSACTION_OPEN_LONG_POSITION || p_hintEvent == FrontView.FrontViewHintEventType.TRADING_TRANSACTION_OPEN_SHORT_POSITION) {
				HintManager.instance.ShowNewInstructionHint("PAIR_TRANSACTION_TIP", 624f, HintManager.ColorType.YELLOW);
			}

			// Reaching the end of trading playback shows TRADING_END while positions are still
			// open. With no positions left it shows TIME_VIEW_ENTER instead.
			if (((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count > 0) {
				if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END) {
					HintManager.instance.ShowNewInstructionHint("TRADING_END", 624f, HintManager.ColorType.YELLOW);
				}
			} else if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END) {
				HintManager.instance.ShowNewInstructionHint("TIME_VIEW_ENTER", 624f, HintManager.ColorType.YELLOW);
			}

			// Closing all positions also points the user to the time view, the same as reaching
			// the end with nothing open.
			if (p_hintEvent == FrontView.FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_ALL_POSITIONS) {
				HintManager.instance.ShowNewInstructionHint("TIME_VIEW_ENTER", 624f, HintManager.ColorType.YELLOW);
			}
		}

		/// <summary>
		/// Walks the sandbox tutorial in order. Activating the analysis state prompts a tap,
		/// opening the popup card hides that prompt, and each finished stage (popup opened,
		/// scroller shown, graph shown, assets selected, sandbox left) shows the hint for the next
		/// stage.
		/// </summary>
		private void HandleOnSandboxViewHintEvent(SandboxView.SandboxViewHintEventType p_hintEvent) {
			switch (HintManager.instance.GetCurrentInstructionHintState()) {
				case "SANDBOX_TAP_MSFT_HPQ":
				// Both tap prompts are dismissed by the same event, whichever one the level
				// showed.
				case "SANDBOX_TAP_CONNECTOR":
					if (p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_START_OPEN_POPUP_CARD) {
						HintManager.instance.HideCurrentInstructionHint();
					}
					break;
				case "SANDBOX_ANALISE_TIME_ENTER":
					if (p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_SWIPE_RIGHT_POPUP_CARD) {
						HintManager.instance.HideCurrentInstructionHint();
					}
					break;
				case "SANDBOX_ANALISE_GRAPH_ENTER":
					if (p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_SWIPE_RIGHT_SCROLLER) {
						HintManager.instance.HideCurrentInstructionHint();
					}
					break;
				case "SANDBOX_GRAPH_DRAG_PAIRS":
					if (p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_DRAG_REGRESSION_BOX) {
						HintManager.instance.HideCurrentInstructionHint();
					}
					break;
			}

			// Level 1 asks the user to tap the named pair; every other level, including 0 or
			// negative values, asks for a tap on the connector.
			if (_currentLevel == 1) {
				if (p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_ACTIVATE_STATE) {
					HintManager.instance.ShowNewInstructionHint("SANDBOX_TAP_MSFT_HPQ", 624f, HintManager.ColorType.YELLOW);
				}
			} else if (p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_ACTIVATE_STATE) {
				HintManager.instance.ShowNewInstructionHint("SANDBOX_TAP_CONNECTOR", 624f, HintManager.ColorType.YELLOW);
			}

			switch (p_hintEvent) {
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_FINISH_OPEN_POPUP_CARD:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_ANALISE_TIME_ENTER", 624f, HintManager.ColorType.YELLOW);
					break;
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_FINISH_SHOW_SCROLLER:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_ANALISE_GRAPH_ENTER", 624f, HintManager.ColorType.YELLOW);
					break;
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_FINISH_SHOW_GRAPH:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_GRAPH_DRAG_PAIRS", 624f, HintManager.ColorType.YELLOW);
					break;
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_FINISH_ASSET_SELECTION:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_EXIT", 624f, HintManager.ColorType.YELLOW);
					break;
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_LEAVE_SANDBOX:
					HintManager.instance.ShowNewInstructionHint("WAITING_START_TRADING_PAIRS", 624f, HintManager.ColorType.YELLOW);
					break;
			}
		}

		/// <summary>
		/// Time-view events are ignored during the two automatic transition steps. The method reads
		/// _currentStep without a null check, so it expects a step to be active whenever the time
		/// view raises an event.
		/// </summary>
		private void HandleOnTimeViewHintEvent(TimePerspectiveView.TimeViewHintEventType p_hintEvent) {
			if (_currentStep.GetStepType() == StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_FRONT || _currentStep.GetStepType() == StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH) {
				return;
			}

			// SWIPE_TO_MARKET is hidden either by selecting a card or by swiping to the selected
			// period.
			if (HintManager.instance.GetCurrentInstructionHintState() == "SWIPE_TO_MARKET" && (p_hintEvent == TimePerspectiveView.TimeViewHintEventType.SELECT_CARD || p_hintEvent == TimePerspectiveView.TimeViewHintEventType.SWIPE_TO_SELECTED_PERIOD)) {
				HintManager.instance.HideCurrentInstructionHint();
			}

			// Deselecting a card always shows the analysis-start prompt, whatever hint was visible
			// before.
			if (p_hintEvent == TimePerspectiveView.TimeViewHintEventType.DESELECT_CARD) {
				HintManager.instance.ShowNewInstructionHint("SELECT_ANALYSIS_START", 624f, HintManager.ColorType.YELLOW);
			}
		}

		/// <summary>
		/// Returns a new step object for each request; step types without a pairs-trading version
		/// come from the base strategy.
		/// </summary>
		protected override StrategyStep CreateStep(StepType p_step) {
			StrategyStep step = null;
			switch (p_step) {
				case StepType.START:
					step = new StepStart();
					break;
				case StepType.TIMEPERSPECTIVE_SELECT_LAST_CARD:
					step = new StepTimePerspectiveSelectLastCard();
					break;
				case StepType.FRONTVIEW_PLAYBACK:
					step = new StepFrontViewPlayback();
					break;
				case StepType.FRONTVIEW_WAITING_ENTER_SANDBOX:
					step = new StepFrontViewWaitingEnterSandbox();
					break;
				case StepType.SANDBOX_CREATE_PAIRS:
					step = new StepSandboxCreatePairs();
					break;
				case StepType.FRONTVIEW_WAITING_TRADING:
					step = new StepFrontViewWaitingTrading();
					break;
				case StepType.FRONTVIEW_TRADING:
					step = new StepFrontViewTrading();
					break;
				case StepType.FRONTVIEW_TRADING_STOPPED:
					step = new StepFrontViewTradingStopped();
					break;
				case StepType.FRONTVIEW_FINISHED_TRADING:
					// The time slider is hidden only if a time-perspective view was registered;
					// otherwise the finished step is created without touching it.
					if (_dictViews.ContainsKey(View.ViewType.TIME_PERSPECTIVE_VIEW)) {
						TimePerspectiveView _timePerspectiveView = (TimePerspectiveView)_dictViews[View.ViewType.TIME_PERSPECTIVE_VIEW];
						Debug.Log("###Learn Strategy Dict contains TPV");
						_timePerspectiveView.HideTimeSlider(true);
					}
					step = new StepFrontViewFinishedTrading();
					break;
				default:
					step = base.CreateStep(p_step);
					break;
			}
			return step;
		}

		#region Step tutorial intro
		/// <summary>
		/// Aligns the card's analysis dates to the level, shows the front view with a camera
		/// animation and the instruction popup, and on closing it starts the level's first real
		/// step.
		/// </summary>
		private class StepStart : LearnStrategy.StepStart {

			private PairsTradingLearnStrategy _pairsTradingLearnStrategy;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
				base.Start(p_strategy, p_view, p_args);
				_pairsTradingLearnStrategy = _strategy as PairsTradingLearnStrategy;
				// From level 2 up, the analysis start moves to 13 environment steps before the
				// analysis end; for example, an end step of 100 sets the start to the date of step
				// 87.
				if(_pairsTradingLearnStrategy._currentLevel >= 2) {
					int currentEnvironmentStep =_frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS].currentPeriod.endStep;
					DateTime newDate = _frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS].GetDateForEnvironmentStep(currentEnvironmentStep - 13);
					_frontView.SetPeriodDateByType(TimePerspectiveView.DateType.ANALYSIS_START, newDate);
				}
				if (_pairsTradingLearnStrategy._currentLevel == 1) {
					_frontView.SetCardToAnalysisStartDate();
				}
				// Waiting two frames lets the date change settle before the front view is
				// activated.
				Timer.WaitFrames(2, () => {
					_frontView.gameObject.SetActive(true);
					CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, () => {
						// Inputs stay off while the popup is open and afterwards return to the
						// strategy's inputsEnabled setting, not simply to on.
						_frontView.EnableInputs(false);
						InstructionsPopup.Instance.Show(new InstructionPopupOpenOptions(StrategyType.PAIRS_TRADING, _pairsTradingLearnStrategy._currentLevel), () => {
							_frontView.EnableInputs(_strategy.inputsEnabled);
							AudioManager.instance.PlayBackground("pairsTrading", true, ModeType.LEARN, _pairsTradingLearnStrategy._currentLevel);
							// Level 1 goes straight to playback, and level 2 and up first picks a
							// card in the time view. A level below 1 matches neither branch, so no
							// next step is started.
							if (_pairsTradingLearnStrategy._currentLevel == 1) {
								ChangeStep(StepType.FRONTVIEW_PLAYBACK);
							} else if (_pairsTradingLearnStrategy._currentLevel >= 2) {
								ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () => {
									ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_LAST_CARD);
								}, TimePerspectiveViewRules.CardSelectionRules.SELECT_AS, TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
							}
						});
					});
				});
			}
		}
		#endregion

		#region Run tutorial step TIMEPERSPECTIVE_SELECT_LAST_CARD
		private class StepTimePerspectiveSelectLastCard : LearnStrategy.StepTimePerspectiveSelectLastCard {

			protected override void ShowNewRectangleHintStepTimePerspectiveSelectLastCard(HintOptions p_hintOptions) {
				// Places the swipe hint at 79% of the screen width and 80% of its height.
				HintManager.instance.ShowNewRectangleHintAtScreenPosition("SWIPE_TO_MARKET", false, 624f, new Vector2(CameraManager.instance.screenWidth * 0.79f, CameraManager.instance.screenHeight * 0.8f), p_hintOptions);
			}

			protected override void HideHintTimePerspectiveSelectLastCard() {
				HintManager.instance.HideTargetHint("SWIPE_TO_MARKET", HintManager.HintTransitionType.NONE);
				base.HideHintTimePerspectiveSelectLastCard();
			}

			/// <summary>
			/// Entering the selected period replaces the base behaviour: it removes the swipe hint
			/// and always continues to front-view playback.
			/// </summary>
			protected override void HandleEnterSelectedPeriod() {
				HintManager.instance.HideTargetHint("SWIPE_TO_MARKET", HintManager.HintTransitionType.NONE);

				ChangeView(View.ViewType.FRONT_VIEW, () => {
					ChangeStep(StepType.FRONTVIEW_PLAYBACK);
				});
			}
		}
		#endregion


		#region Run Step: FRONTVIEW_PLAYBACK
		private class StepFrontViewPlayback : LearnStrategy.StepFrontViewPlayback {

			/// <summary>
			/// Benchmark ruler markers are enabled only after the base has finished arranging the
			/// view for playback.
			/// </summary>
			protected override void StepFrontViewAttemptToStartPlayForwardFinishArrange() {
				base.StepFrontViewAttemptToStartPlayForwardFinishArrange();
				_frontView.EnableRulersBenchmarkMarkers();
			}
		}
		#endregion

		#region Run Step: FRONTVIEW_WAITING_ENTER_SANDBOX
		private class StepFrontViewWaitingEnterSandbox : LearnStrategy.StepFrontViewWaitingEnterSandbox {

			/// <summary>
			/// base.Start runs once right away and again after the sandbox check popup closes, and
			/// the waiting setup runs only after that second call.
			/// </summary>
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
				base.Start(p_strategy, p_view, p_args);
				_frontView.ShowSandboxCheckPopup(() => {
					base.Start(p_strategy, p_view, p_args);
					SetupFrontViewWaitingEnterSandbox();
				});
			}

			/// <summary>
			/// Holding a finger on the main card starts the circular transition. When it completes,
			/// the sandbox opens in CREATE_PAIRS state and the pair-creation step begins.
			/// </summary>
			protected override void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent) {
				_frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () => {
					ChangeView(View.ViewType.SANDBOX_VIEW, () => {
						ChangeStep(StepType.SANDBOX_CREATE_PAIRS);
					}, SandboxState.SandboxStateType.CREATE_PAIRS);
				});
			}
		}
		#endregion

		#region Run Step: SANDBOX_CREATE_PAIRS
		private class StepSandboxCreatePairs : Strategy.StepSandboxCreatePairs {

			/// <summary>
			/// Switch-form button inputs are turned off before the base teardown runs.
			/// </summary>
			public override void Finish() {
				((PairsTradingLearnStrategy)_strategy)._genericCanvas.EnableSwitchFormButtonInputs(false);
				base.Finish();
			}

			/// <summary>
			/// Counts the activated pair connectors before the transition starts; the closure keeps
			/// that count. One or more pairs moves on to waiting for trading, and none sends the
			/// user back to the step that waits for sandbox entry.
			/// </summary>
			protected override void HoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent) {
				int pairConnectorCount = 0;
				List<EquityPairConnector> connectorsList = _sandboxView.GetMainCard().GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
				for (int i = 0; i < connectorsList.Count; i++) {
					if (connectorsList[i].GetEquityPairConnectorSerializedData().pairActivated) {
						pairConnectorCount++;
					}
				}

				_sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, () => {
					ChangeView(View.ViewType.FRONT_VIEW, () => {
						if (pairConnectorCount > 0) {
							ChangeStep(StepType.FRONTVIEW_WAITING_TRADING);
						} else {
							ChangeStep(StepType.FRONTVIEW_WAITING_ENTER_SANDBOX);
						}
					});
				});
			}
		}
		#endregion

		#region Run Step: FRONTVIEW_WAITING_TRADING
		private class StepFrontViewWaitingTrading : Strategy.StepFrontViewWaitingTrading {

			public override void Finish() {
				base.Finish();
				// Cancels the fade after the base teardown so the tween cannot keep changing alpha
				// or open the sandbox once this step has ended.
				_fadeInOutSecuritiesTweenService.CancelTween();
			}

			protected override void FinishedBackgroundChangeAnimation() {
				base.FinishedBackgroundChangeAnimation();
				// Fades the unpaired securities from alpha 0 to 1 over 0.45 with linear easing,
				// running once. When the fade completes, the sandbox reopens in CREATE_PAIRS
				// state.
				_fadeInOutSecuritiesTweenService.StartNewTween(0f, 1f, 0.45f, EaseType.LINEAR, (p_value) => {
					for (int i = 0; i < _listUnpairedSecurities.Count; i++) {
						_listUnpairedSecurities[i].SetAlpha(p_value);
					}
				}, () => {
					ChangeView(View.ViewType.SANDBOX_VIEW, () => {
						ChangeStep(StepType.SANDBOX_CREATE_PAIRS);
					}, SandboxState.SandboxStateType.CREATE_PAIRS);
				}, TweenLoopType.NONE, UpdateTimeType.UPDATE);
			}

			/// <summary>
			/// Replaces the base resume: scaling is reactivated and the trading period marked
			/// selected before the trading step starts.
			/// </summary>
			protected override void HandleOnStrategyTapMainCardResumeTrade() {
				
				_frontView.ReactivatePlayforwardDynamicScaling();
				_frontView.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.SELECTED);
				ChangeStep(StepType.FRONTVIEW_TRADING);
			}
		}
		#endregion

		#region Run Step: FRONTVIEW_TRADING
		protected class StepFrontViewTrading : Strategy.StepFrontViewTrading {

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
				// Background volume is raised before base.Start runs.
				AudioManager.instance.TurnUpBackgroundVolume();
				base.Start(p_strategy, p_view, p_args);
			}

			/// <summary>
			/// Checks whether the open positions exceed the capital available at the card's rounded
			/// current step. The loop only acts when i equals that step, and there it sums the book
			/// values of LONG positions against all other directions. Exposure is the larger
			/// absolute sum. For example, longs 800 and shorts -1200 give 1200, and with initial
			/// cash 1000 plus realized gains 100 equal to 1100, which is less than 1200, the flag
			/// is set. The flag is only ever set to true here.
			/// </summary>
			private void CheckLeveragedTrade() {
				Portfolio portfolio = (Portfolio)_frontView.GetMainCard().GetActivePortfolioObject();
				List<Position> listPositions = _frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
				float longsMarketValue = 0f;
				float shortsMarketValue = 0f;
				if(portfolio != null) {
                    // If the current step is not below the count of listBookValue entries, no
                    // index matches and both sums stay 0.
                    for (int i = 0; i < portfolio.GetPortfolioData().listBookValue.Count; i++) {
                        if (i != _frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()) continue;
                        longsMarketValue = 0f;
                        shortsMarketValue = 0f;

                        for (int j = 0; j < listPositions.Count; j++) {
                            if (listPositions[j].GetPositionData().listPositionType[i] == DirectionType.LONG) {
                                longsMarketValue = longsMarketValue + listPositions[j].GetPositionData().listBookValue[i];
                            } else {
                                shortsMarketValue = shortsMarketValue + listPositions[j].GetPositionData().listBookValue[i];
                            }
                        }
                    }
                }

				float maxGrossExposure = Mathf.Max(Mathf.Abs(longsMarketValue), Mathf.Abs(shortsMarketValue));
				// Initial cash and realized gains are read at the same rounded step that was used
				// for the position sums.
				if(portfolio != null && portfolio.GetPortfolioData().listInitialCash[_frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()] + portfolio.GetPortfolioData().listRealizedGains[_frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()] < maxGrossExposure) {
					((PairsTradingLearnStrategy)_strategy)._hasLeveraged = true;
				}
			}

			protected override void HandleFinishArrange() {
				base.HandleFinishArrange();
				// Sigma is shown after the base has finished arranging the view.
				_frontView.GetMainCard().ShowSigma();
			}

			protected override void HandleOnPeriodSliderStartDragging(float p_step, TimePeriodType p_timePeriodType) {
				// Leverage is checked before the base drag handling runs, so the check sees the
				// positions at the step where dragging starts.
				CheckLeveragedTrade();
				base.HandleOnPeriodSliderStartDragging(p_step, p_timePeriodType);
			}
		}
		#endregion

		#region Run Step: FRONTVIEW_TRADING_STOPPED
		/// <summary>
		/// Adds gain tracking and an info-card tap restriction to the base stopped-trading step,
		/// and removes both in Finish.
		/// </summary>
		private class StepFrontViewTradingStopped : LearnStrategy.StepFrontViewTradingStopped {

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args){
				base.Start(p_strategy,p_view,p_args);
				_frontView.onStrategyClosePositionWithGain += HandleOnClosedPositionWithGains;
				_frontView.onInfoCardTapRestrictionTrigger += HandleInfoCardTapRestrictionTrigger;
			}


			public override void Finish() {
				base.Finish();

				_frontView.onStrategyClosePositionWithGain -= HandleOnClosedPositionWithGains;
				_frontView.onInfoCardTapRestrictionTrigger -= HandleInfoCardTapRestrictionTrigger;
			}

			protected override void HandleOnStrategyTapMainCardResumeTrade() {
				
				
				_frontView.ReactivatePlayforwardDynamicScaling();
				// Playforward scaling is reactivated before the base resumes trading.
				base.HandleOnStrategyTapMainCardResumeTrade();
			}

			protected override void HandleOnStopPlayForward(bool p_isTradeEndDate) {
				base.HandleOnStopPlayForward(p_isTradeEndDate);
				// Stopping playback before the trade end date attaches the gain handler again, so
				// it can be attached more than once. The Contains check in the handler keeps each
				// id recorded only once.
				if (p_isTradeEndDate == false) {
					_frontView.onStrategyClosePositionWithGain += HandleOnClosedPositionWithGains;
				}
			}

			/// <summary>
			/// Records the unique id of each security whose position closed with a gain in the
			/// strategy's list, without duplicates.
			/// </summary>
			private void HandleOnClosedPositionWithGains(string p_uniqueID) {
				
				if(((PairsTradingLearnStrategy)_strategy)._listOfSecuritiesWithTransactionsGains.Contains(p_uniqueID) == false) {
					((PairsTradingLearnStrategy)_strategy)._listOfSecuritiesWithTransactionsGains.Add(p_uniqueID);
				}
			}


			/// <summary>
			/// Disables the playback button and the period slider inputs, then opens the info card.
			/// It tells the card whether the card date is at or past the last transaction date.
			/// </summary>
			protected override void HandleOnTapMainCardBusinessObject(BusinessObject p_businessObject) {

				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_frontView.EnablePeriodSliderBarInputs(false, true);

				bool isCardAtEndDate = _frontView.GetMainCard().GetCardDate() >= _frontView.GetLastTransactionDate();
				OpenInfoCardForBusinessObject(p_businessObject, isCardAtEndDate);
			}

			protected override void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type) {
				// Leverage is checked before the base closes the info card, so trades made in the
				// card are counted.
				CheckLeveragedTrade();
				base.HandleOnStrategyCloseSecurityInfoCard(p_type);
			}

			/// <summary>
			/// Uses the same exposure rule as the trading step: the larger of the absolute long and
			/// short book-value sums at the rounded current step is compared with initial cash plus
			/// realized gains.
			/// </summary>
			private void CheckLeveragedTrade() {
				Portfolio portfolio = (Portfolio)_frontView.GetMainCard().GetActivePortfolioObject();
				List<Position> listPositions = _frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
				float longsMarketValue = 0f;
				float shortsMarketValue = 0f;
				if (portfolio != null) {
					for (int i = 0; i < portfolio.GetPortfolioData().listBookValue.Count; i++) {
						if (i != _frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()) continue;
						longsMarketValue = 0f;
						shortsMarketValue = 0f;

						for (int j = 0; j < listPositions.Count; j++) {
							if (listPositions[j].GetPositionData().listPositionType[i] == DirectionType.LONG) {
								longsMarketValue = longsMarketValue + listPositions[j].GetPositionData().listBookValue[i];
							} else {
								shortsMarketValue = shortsMarketValue + listPositions[j].GetPositionData().listBookValue[i];
							}
						}
					}
				}

				float maxGrossExposure = Mathf.Max(Mathf.Abs(longsMarketValue), Mathf.Abs(shortsMarketValue));
				if (portfolio != null && portfolio.GetPortfolioData().listInitialCash[_frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()] + portfolio.GetPortfolioData().listRealizedGains[_frontView.GetMainCard().GetCardRoundedCurrentStepInPeriod()] < maxGrossExposure) {
					((PairsTradingLearnStrategy)_strategy)._hasLeveraged = true;
				}
			}
		}
		#endregion

		#region Run Step: FRONTVIEW_FINISHED_TRADING
		/// <summary>
		/// Ends the tutorial's trading phase. With no open positions it points the user to the time
		/// view and animates a swipe. While positions remain, it waits for info cards to close
		/// before choosing which inputs to unlock.
		/// </summary>
		private class StepFrontViewFinishedTrading : LearnStrategy.StepFrontViewFinishedTrading {

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {
				base.Start(p_strategy, p_view, p_args);
				_frontView.onFinishedCloseInfoCard += HandleOnStrategyFinishCloseInfoCard;
				
				// The prompt, the swipe animation and the slider and lateral gestures are all
				// enabled only when no positions are open at start.
				if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0) {
					HintManager.instance.ShowNewInstructionHint("TIME_VIEW_ENTER", 624f, HintManager.ColorType.YELLOW);
					StartSwipeRightTutorialAnimation();
					_frontView.EnablePeriodSliderBarInputs(true, true);
					_frontView.EnableLateralTriggersGestures(true);
				}

			}

			public override void Finish(){
				// The sandbox check popup is hidden before the base teardown, with no completion
				// callback.
				_frontView.HideSandboxCheckPopup(null);
				base.Finish();


				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
				_frontView.onFinishedCloseInfoCard -= HandleOnStrategyFinishCloseInfoCard;
			}

			/// <summary>
			/// After an info card closes, an empty position list locks the slider, keeps lateral
			/// gestures on and replays the swipe animation. Remaining positions unlock the slider
			/// so trading can continue.
			/// </summary>
			private void HandleOnStrategyFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType) {
				if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0) {
					_frontView.EnablePeriodSliderBarInputs(false, true);
					_frontView.EnableLateralTriggersGestures(true);
					StartSwipeRightTutorialAnimation();
				} else {
					_frontView.EnablePeriodSliderBarInputs(true, true);
				}
			}
		}

        #endregion
    }
}
