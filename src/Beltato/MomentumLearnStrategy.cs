/*
 * Runs the learn-mode momentum tutorial. It loads card and time-period data for a level, shows the
 * front view, and then moves through a chain of nested step classes, each extending a base learn
 * step. Activate subscribes to hint events from the front, time-perspective and sandbox views and
 * starts an asynchronous data load; once the front view is shown, it calls
 * FinishedActivateStrategy and switches to the START step. Steps advance by calling ChangeStep or
 * ChangeView, and CreateStep maps each step type to its nested class, with other types going to
 * the base factory. The hint handlers read the HintManager's current instruction state string,
 * hide that hint when the awaited action arrives, and then show the next instruction. The shared
 * _currentLevel chooses between the level 1, level 2 and level 3-or-above paths.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;

using Beltato;
using Beltato.Static.Popup;
using Debug = UnityEngine.Debug;

namespace Beltato
{
	/// <summary>
	/// The nested steps read _currentLevel through an as-cast of their _strategy, so their level
	/// branches depend on this class being the running strategy.
	/// </summary>
	public class MomentumLearnStrategy : LearnStrategy
	{
		private Dictionary<string, HintVO> _dictHints;

		/// <summary>
		/// Sets the strategy type after the base initialization has run, so this instance reports
		/// MOMENTUM.
		/// </summary>
		public override void AInitialize()
		{
			base.AInitialize();

			strategyType = StrategyType.MOMENTUM;
		}

		/// <summary>
		/// Expects p_args[0] to be the master PortfolioVO and p_args[1] the level as a boxed int; a
		/// missing or differently typed argument throws at the casts. FinishedActivateStrategy is
		/// called only after the data has loaded and the front view change has completed,
		/// immediately before the START step begins.
		/// </summary>
		public override void Activate(Dictionary<View.ViewType, View> p_dictViews,
		                              GenericCanvas p_genericCanvas,
		                              params object[] p_args)
		{
			base.Activate(p_dictViews, 
			              p_genericCanvas,
			              p_args);

			// Hooks up the view hint events before any step exists, so events raised once the
			// START step runs reach the handlers below.
			ListenViewsHintEvents();

			PortfolioVO masterPortfolioVO = (PortfolioVO)p_args[0];
			int level = (int)p_args[1];

			// The callback receives the prepared main card data, the time-period dictionary and
			// the backend data, and passes all three to the front view as ChangeView arguments.
			InitializeDataForLevel(masterPortfolioVO, level, (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
			{
				ChangeView(View.ViewType.FRONT_VIEW,
				           () =>
				           {
				           	FinishedActivateStrategy();
				           	
							// The START step is created through CreateStep, which returns the
							// nested StepStart below.
							ChangeStep(StepType.START);
				           }, p_mainCardData,
				           p_dictTimePeriods,
				           p_backendBusinessObjectData);
			});
		}

		public override void Deactivate()
		{
			base.Deactivate();

			// Ends the active step after base deactivation; the null-conditional covers
			// deactivating before any step was started.
			_currentStep?.Finish();
		}

		/// <summary>
		/// Resets the per-run flags and looks up the experience space for the user's region and
		/// level. It adds a best-fit data request, recalculates business object values over the
		/// ANALYSIS period, copies them into the card data and computes the card's scaling range
		/// before calling p_callbackFinish. The callback fires asynchronously, two frames after
		/// recalculation completes, so callers must continue inside it and not after this method
		/// returns.
		/// </summary>
		void InitializeDataForLevel(PortfolioVO p_masterPortfolioVO,
		                            int p_level,
		                            Action<CardSerializedData, 
		                            Dictionary<TimePeriodType, TimePeriodVO>,
		                            BackendBusinessObjectData> p_callbackFinish)
		{
			// Set before any step is created; every nested step reads it to choose its branch.
			_currentLevel = p_level;

			_hasLeveraged = false;

			// The first argument is the constant 1, and the region comes from the logged-in user's
			// record.
			ExperienceSpaceVO esVO = DataManager.instance.getExperienceSpace(1, p_level,
																	BeltatoBackend.instance.UserManager.User.region);

			InitializeDataForExperienceSpace(BeltatoBackend.instance.UserManager.User.region, esVO, p_masterPortfolioVO, false, (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
			{
				// Appends BESTFIT_DATA to the card's request list; the recalculation below
				// receives that list.
				p_mainCardData.listDataRequest.Add(DataRequestType.BESTFIT_DATA);

				// Maps each portfolio id to its earliest transaction date; Dictionary.Add throws
				// if two portfolio entries share an id.
				Dictionary<string, System.DateTime> dictDateTime = new Dictionary<string, DateTime>();
				List<PortfolioSerializedData> listPortfolioSerializedData = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);

				for(int i = 0; i < listPortfolioSerializedData.Count; ++i)
					dictDateTime.Add(listPortfolioSerializedData[i].id, listPortfolioSerializedData[i].earliestTransactionDate);

				// The continuation runs when the recalculation over the ANALYSIS period reports
				// completion, and receives the id-to-date map as its last argument.
				p_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, p_dictTimePeriods, p_mainCardData.listDataRequest, () =>
				{
					// Copies every recalculated value object into the card data, tagged with its
					// business-object type and the VALUE_OBJECT container type.
					foreach(KeyValuePair<BusinessObject.BusinessObjectType, List<object>> kvp in p_backendBusinessObjectData.dictBusinessObjectVO)
					{
						BusinessObject.BusinessObjectType businessObjectType = kvp.Key;
						List<object> listBusinessObjectValueObjects = kvp.Value;

						for(int i = 0; i < listBusinessObjectValueObjects.Count; ++i)
							p_mainCardData.AddBusinessObject(businessObjectType, DataContainerType.VALUE_OBJECT, listBusinessObjectValueObjects[i]);
					}

					// The size is the step span of the current period; for example, startStep 20
					// and endStep 80 give 60. The min and max scaling for that span are written
					// directly into the card data fields.
					int size = p_mainCardData.timePeriodVO.currentPeriod.endStep - p_mainCardData.timePeriodVO.currentPeriod.startStep;
					p_mainCardData.GetMinMaxScalingToFitBOsForStep(size, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);

					// Delays the callback by two frames; the null-conditional skips a null
					// callback.
					Albeza.Timer.WaitFrames(2, () => p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData));
				}, dictDateTime);
			}, 
			ETFRenderMode.GENERAL);
		}

		/// <summary>
		/// Casts each view according to its key and subscribes the matching handler. Views with
		/// other keys are ignored, and a view stored under a key whose class does not match would
		/// throw InvalidCastException.
		/// </summary>
		void ListenViewsHintEvents()
		{
			foreach (KeyValuePair<View.ViewType, View> kvp in _dictViews)
			{
				switch (kvp.Key)
				{
					case View.ViewType.FRONT_VIEW:
						((FrontView)kvp.Value).onHintEvent += HandleOnFrontViewHintEvent;
						break;
						
					case View.ViewType.TIME_PERSPECTIVE_VIEW:
						((TimePerspectiveView)kvp.Value).onHintEvent += HandleOnTimeViewHintEvent;
						break;
						
					case View.ViewType.SANDBOX_VIEW:
						((SandboxView)kvp.Value).onHintEvent += HandleOnSandboxViewHintEvent;
						break;
				}
			}
		}

		#region Hint functions
		/// <summary>
		/// Handles every front-view event in two phases. First it hides the current instruction
		/// hint if the event is the one that state waits for; then it shows a new hint mapped from
		/// the event. For example, in state WAITING_OPEN_CONFIRM, TRADING_PLAYFORWARD_START hides
		/// the hint and, because it has no case in the second switch, shows nothing new.
		/// </summary>
		void HandleOnFrontViewHintEvent(FrontView.FrontViewHintEventType p_hintEvent)
		{

			// Read once, before any hint changes, so both the switch and the pause check below
			// compare against the state that was current when the event arrived.
			string currentInstructionState = HintManager.instance.GetCurrentInstructionHintState();


			/*
			 * First check state and remove them
			 */
			switch (currentInstructionState)
			{
				case "ANALYSIS_PAUSED":
					if(p_hintEvent == FrontView.FrontViewHintEventType.ANALYSIS_PLAYFORWARD_PLAY)
						HintManager.instance.HideCurrentInstructionHint();
					break;
					
				// WAITING_OPEN_CONFIRM and WAITING_START_TRADING are both cleared by the same
				// trading-start event.
				case "WAITING_OPEN_CONFIRM":
					if(p_hintEvent == FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_START)
						HintManager.instance.HideCurrentInstructionHint();
					break;

				case "WAITING_START_TRADING":
					if(p_hintEvent == FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_START)
						HintManager.instance.HideCurrentInstructionHint();
					break;

				case "WAITING_CLOSE_CONFIRM":
					if(p_hintEvent == FrontView.FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_POSITION)
						HintManager.instance.HideCurrentInstructionHint();
					break;
					
				case "TIME_VIEW_ENTER":
					if(p_hintEvent == FrontView.FrontViewHintEventType.TRADING_ATTEMPT_TO_ENTER_TIME_VIEW)
						HintManager.instance.HideCurrentInstructionHint();
					break;

				// Unlike the other states, TRADING_END is hidden by any event except reaching the
				// end; a repeated end event leaves it in place, and the second phase shows it
				// again.
				case "TRADING_END":
					if(p_hintEvent != FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END)
						HintManager.instance.HideCurrentInstructionHint();
					break;
			}
			
			
			// Pausing trading playback also clears TIME_VIEW_ENTER, as does the attempt to enter
			// the time view handled above.
			if(currentInstructionState == "TIME_VIEW_ENTER" && 
			   p_hintEvent == FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_PAUSE)
				HintManager.instance.HideCurrentInstructionHint();



			/*
			 * Second set new hint
			 */
			switch (p_hintEvent)
			{
				// Every new instruction hint in this switch passes the same 624 argument and the
				// yellow colour; only the state key differs.
				case FrontView.FrontViewHintEventType.ANALYSIS_PLAYFORWARD_PAUSE:
					HintManager.instance.ShowNewInstructionHint("ANALYSIS_PAUSED", 
																624, 
																HintManager.ColorType.YELLOW);
					break;

				case FrontView.FrontViewHintEventType.ANALYSIS_FINISH_SHOW_SECURITY_CARD_WITH_TRANSACTION:
					HintManager.instance.ShowNewInstructionHint("WAITING_OPEN_TRANSACTION", 
																624, 
																HintManager.ColorType.YELLOW);
					break;

				// Opening long and opening short both lead to the same confirm state.
				case FrontView.FrontViewHintEventType.ANALYSIS_SECURITY_CARD_OPEN_LONG:
				case FrontView.FrontViewHintEventType.ANALYSIS_SECURITY_CARD_OPEN_SHORT:
					HintManager.instance.ShowNewInstructionHint("WAITING_OPEN_CONFIRM", 
																624, 
																HintManager.ColorType.YELLOW);
					break;

				case FrontView.FrontViewHintEventType.ANALYSIS_CLOSE_SECURITY_CARD_WITH_TRANSACTION:
					HintManager.instance.ShowNewInstructionHint("WAITING_INFOCARD", 
																624, 
																HintManager.ColorType.YELLOW);
					break;

				// Closing the card with a position open and opening a position both lead to
				// waiting for trading to start.
				case FrontView.FrontViewHintEventType.ANALYSIS_CLOSE_SECURITY_CARD_WITH_TRANSACTION_POSITION_OPENED:
				case FrontView.FrontViewHintEventType.ANALYSIS_TRANSACTION_OPENED_POSITION:
					HintManager.instance.ShowNewInstructionHint("WAITING_START_TRADING", 
																624, 
																HintManager.ColorType.YELLOW);
					break;

				case FrontView.FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END:
					HintManager.instance.ShowNewInstructionHint("TRADING_END", 
																624, 
																HintManager.ColorType.YELLOW);
					break;

				case FrontView.FrontViewHintEventType.TRADING_FINISH_SHOW_SECURITY_CARD_WITH_TRANSACTION:
					HintManager.instance.ShowNewInstructionHint("WAITING_CLOSE_TRANSACTION", 
																624, 
																HintManager.ColorType.YELLOW);
					break;

				case FrontView.FrontViewHintEventType.TRADING_SECURITY_CARD_CLOSE_LONG:
				case FrontView.FrontViewHintEventType.TRADING_SECURITY_CARD_CLOSE_SHORT:
					HintManager.instance.ShowNewInstructionHint("WAITING_CLOSE_CONFIRM", 
																624, 
																HintManager.ColorType.YELLOW);
					break;

				// Closing the card while a position is still open shows TRADING_END again instead
				// of moving on.
				case FrontView.FrontViewHintEventType.TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION_POSITION_OPENED:
					HintManager.instance.ShowNewInstructionHint("TRADING_END", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				// Once all positions are closed, the flow points to entering the time view; the
				// first phase clears that hint on the enter attempt or on a pause.
				case FrontView.FrontViewHintEventType.TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION:
				case FrontView.FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_ALL_POSITIONS:
					HintManager.instance.ShowNewInstructionHint("TIME_VIEW_ENTER", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
			}
		}
		/// <summary>
		/// Uses the same two-phase pattern as the front-view handler for sandbox events: hide the
		/// hint whose awaited action arrived, then show the next one. The first phase covers only
		/// the four analyse-data states, so the create-groups hints are replaced only by the second
		/// phase.
		/// </summary>
		void HandleOnSandboxViewHintEvent(SandboxView.SandboxViewHintEventType p_hintEvent)
		{
			string currentInstructionState = HintManager.instance.GetCurrentInstructionHintState();


			/*
			 * First check state and remove them
			 */
			switch (currentInstructionState)
			{
				case "SANDBOX_ENTER_ANALISE_DATA":
					if(p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_START_OPEN_POPUP_CARD)
						HintManager.instance.HideCurrentInstructionHint();
					break;
					
				case "SANDBOX_ANALISE_TIME_ENTER":
					if(p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_SWIPE_RIGHT_POPUP_CARD)
						HintManager.instance.HideCurrentInstructionHint();
					break;
					
				case "SANDBOX_ANALISE_GRAPH_ENTER":
					if(p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_SWIPE_RIGHT_SCROLLER)
						HintManager.instance.HideCurrentInstructionHint();
					break;
					
				case "SANDBOX_ANALISE_GRAPH_DRAG":
					if(p_hintEvent == SandboxView.SandboxViewHintEventType.ANALISE_DATA_DRAG_REGRESSION_BOX)
						HintManager.instance.HideCurrentInstructionHint();
					break;
			}



			/*
			 * Second set new hint
			 */
			switch (p_hintEvent)
			{
				// Re-reads the state after the first phase. The entry instruction is shown on
				// activation only while ANALYSIS_END is current, so activating from any other
				// state shows nothing new.
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_ACTIVATE_STATE:
					if(HintManager.instance.GetCurrentInstructionHintState() == "ANALYSIS_END")
						HintManager.instance.ShowNewInstructionHint("SANDBOX_ENTER_ANALISE_DATA", 
																	624, 
																	HintManager.ColorType.YELLOW);
					break;

				// Cancelling any of the three analyse-data sub-steps returns to the entry
				// instruction.
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_POPUP_CARD_CANCEL:
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_SCROLLER_CANCEL:
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_GRAPH_CANCEL:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_ENTER_ANALISE_DATA", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_FINISH_OPEN_POPUP_CARD:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_ANALISE_TIME_ENTER", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_FINISH_SHOW_SCROLLER:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_ANALISE_GRAPH_ENTER", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_FINISH_SHOW_GRAPH:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_ANALISE_GRAPH_DRAG", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_FINISH_ASSET_SELECTION:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_EXIT", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				// Leaving the sandbox from analyse-data shows WAITING_INFOCARD, the same as
				// leaving from create-groups further down.
				case SandboxView.SandboxViewHintEventType.ANALISE_DATA_LEAVE_SANDBOX:
					HintManager.instance.ShowNewInstructionHint("WAITING_INFOCARD", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_ACTIVATE_STATE:
					HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_HORIZONTAL", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				// The create-groups hints alternate on drag thresholds. A primary horizontal drag
				// below 4 moves on to the vertical hint, and above 4 repeats the horizontal hint.
				// A secondary vertical drag below 2 moves on to SANDBOX_EXIT, and above 2 repeats
				// the vertical hint.
				case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_BELOW_4:
					HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_VERTICAL", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_ABOVE_4:
					HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_HORIZONTAL", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_BELOW_2:
					HintManager.instance.ShowNewInstructionHint("SANDBOX_EXIT", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_ABOVE_2:
					HintManager.instance.ShowNewInstructionHint("CREATE_GROUP_VERTICAL", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
					
				case SandboxView.SandboxViewHintEventType.CREATE_GROUPS_LEAVE_SANDBOX:
					HintManager.instance.ShowNewInstructionHint("WAITING_INFOCARD", 
																624, 
																HintManager.ColorType.YELLOW);
					break;
			}
		}
		/// <summary>
		/// Ignores every time-view event while the current step is one of the two
		/// automatic-transition steps. Otherwise, a left swipe that starts or finishes hides
		/// SWIPE_TO_MARKET, and a card deselection shows SELECT_ANALYSIS_START. _currentStep must
		/// be non-null here, or the step-type check throws.
		/// </summary>
		void HandleOnTimeViewHintEvent(TimePerspectiveView.TimeViewHintEventType p_hintEvent)
		{
			if(_currentStep.GetStepType() == StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_FRONT ||
			   _currentStep.GetStepType() == StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH)
				return;
			
			if(HintManager.instance.GetCurrentInstructionHintState() == "SWIPE_TO_MARKET" &&
			   (p_hintEvent == TimePerspectiveView.TimeViewHintEventType.SWIPE_SWIPE_LEFT_CARD ||
			    p_hintEvent == TimePerspectiveView.TimeViewHintEventType.SWIPE_SWIPE_LEFT_CARD_FINISHED))
				HintManager.instance.HideCurrentInstructionHint();

			if(p_hintEvent == TimePerspectiveView.TimeViewHintEventType.DESELECT_CARD)
				HintManager.instance.ShowNewInstructionHint("SELECT_ANALYSIS_START", 
															624, 
															HintManager.ColorType.YELLOW);
		}
		#endregion

		#region Step
		/// <summary>
		/// Builds the nested step for the momentum flow; step types not listed are passed to the
		/// base strategy's factory.
		/// </summary>
		protected override Strategy.StrategyStep CreateStep(StepType p_step)
		{
			Strategy.StrategyStep retStep;

			switch (p_step)
			{
				case StepType.START:
					retStep = new StepStart();
					break;
				
				case StepType.TIMEPERSPECTIVE_SELECT_LAST_CARD:
					retStep = new StepTimePerspectiveSelectLastCard();
					break;

				case StepType.FRONTVIEW_PLAYBACK:
					retStep = new StepFrontViewPlayback();
					break;

				case StepType.FRONTVIEW_WAITING_ENTER_SANDBOX:
					retStep = new StepFrontViewWaitingEnterSandbox();
					break;

				case StepType.SANDBOX_SLOPE_AND_GROUPS:
					retStep = new StepSandboxSlopeAndGroups();
					break;

				case StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION:
					retStep = new StepFrontViewWaitForOpenPosition();
					break;

				case StepType.FRONTVIEW_FINISHED_TRADING:
					Debug.Log("Strategy Step Finished Trading");
					// Hides the time slider on the time-perspective view, when one is registered,
					// before the finished-trading step object is created.
					if (_dictViews.ContainsKey(View.ViewType.TIME_PERSPECTIVE_VIEW))
					{	
						Debug.Log("###Learn Strategy Dict contains TPV");
						((TimePerspectiveView)_dictViews[View.ViewType.TIME_PERSPECTIVE_VIEW]).HideTimeSlider(true);
					}

					retStep = new StepFrontViewFinishedTrading();
					break;

				default:
					retStep = base.CreateStep(p_step);
					break;
			}

			return retStep;
		}
		
		/// <summary>
		/// Prepares the front view for the level and, after a two-frame delay and the camera-in
		/// animation, shows the instructions popup. Level 1 then goes straight to playback, while
		/// level 2 and above first opens the time-perspective view to select the last card. Inputs
		/// are disabled while the popup is open and restored to the strategy's inputsEnabled value
		/// when it closes.
		/// </summary>
		class StepStart : LearnStrategy.StepStart
		{
			MomentumLearnStrategy _momentumLearnStrategy;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view, p_args);

				// Cast so the level can be read; every later branch in this step depends on it.
				_momentumLearnStrategy = _strategy as MomentumLearnStrategy;
				if(_momentumLearnStrategy._currentLevel >= 2)
				{
					// For level 2 and above, the analysis start is placed 13 environment steps
					// before the ANALYSIS period's end; for example, end step 100 gives the date
					// of step 87.
					int dataStartSelectedStep = _frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS].currentPeriod.endStep;
					DateTime dataStartDateTime = _frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS].GetDateForEnvironmentStep(dataStartSelectedStep - 13);
					_frontView.SetPeriodDateByType(TimePerspectiveView.DateType.ANALYSIS_START, dataStartDateTime);
				}

				if(_momentumLearnStrategy._currentLevel == 1)
					_frontView.SetCardToAnalysisStartDate();
				
				// Waits two frames before activating the front view and playing the camera
				// animation.
				Albeza.Timer.WaitFrames(2, () =>
				{
					_frontView.gameObject.SetActive(true);
					CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_in, () =>
					{
						// Starts the momentum background audio for learn mode at the current level
						// once the camera animation finishes.
						AudioManager.instance.PlayBackground(
							"momentum",
							true,
							ModeType.LEARN,
							_momentumLearnStrategy._currentLevel
						);
						
						_frontView.EnableInputs(false);
						InstructionsPopup.Instance.Show(
							p_openOptions: new InstructionPopupOpenOptions(
								p_strategyType: StrategyType.MOMENTUM,
								p_level: _momentumLearnStrategy._currentLevel
							), 
							p_callbackFinish: () =>
							{
								_frontView.EnableInputs(_strategy.inputsEnabled);

								// A level below 1 matches neither branch, so the popup closes
								// without changing the step.
								if(_momentumLearnStrategy._currentLevel == 1)
									ChangeStep(StepType.FRONTVIEW_PLAYBACK);
								else if(_momentumLearnStrategy._currentLevel >= 2)
									ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () =>
									{
										ChangeStep(StepType.TIMEPERSPECTIVE_SELECT_LAST_CARD);
									}, 
									TimePerspectiveViewRules.CardSelectionRules.SELECT_AS,
									TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
							}
						);
					});
				});
			}
		}

		/// <summary>
		/// Adds a SWIPE_TO_MARKET rectangle hint to the base select-last-card step. The hint is
		/// hidden on finish, in the base hide hook and on entering the selected period, so it does
		/// not outlive the step.
		/// </summary>
		class StepTimePerspectiveSelectLastCard : LearnStrategy.StepTimePerspectiveSelectLastCard
		{
			public override void Finish()
			{
				HintManager.instance.HideTargetHint("SWIPE_TO_MARKET");
				
				base.Finish();
			}
			
			protected override void ShowNewRectangleHintStepTimePerspectiveSelectLastCard(HintOptions p_hintOptions)
			{
				// Places the hint at 79% of the screen width and 80% of the height; on a 1920x1080
				// screen that is (1516.8, 864).
				HintManager.instance.ShowNewRectangleHintAtScreenPosition("SWIPE_TO_MARKET",
				                                                          false,
				                                                          624,
				                                                          new Vector2(CameraManager.instance.screenWidth * 0.79f, CameraManager.instance.screenHeight * 0.8f),
				                                                          p_hintOptions);
			}

			protected override void HideHintTimePerspectiveSelectLastCard()
			{
				HintManager.instance.HideTargetHint("SWIPE_TO_MARKET");
				
				base.HideHintTimePerspectiveSelectLastCard();
			}
			
			/// <summary>
			/// Replaces the base handling completely: it hides the hint, hides the time canvas, and
			/// only after that returns to the front view and starts playback.
			/// </summary>
			protected override void HandleEnterSelectedPeriod()
			{
				HintManager.instance.HideTargetHint("SWIPE_TO_MARKET");

				_timePerspectiveView.HideCanvas(() =>
				{
					ChangeView(View.ViewType.FRONT_VIEW, () =>
					{
						ChangeStep(StepType.FRONTVIEW_PLAYBACK);
					});
				});
			}
		}

		class StepFrontViewPlayback : LearnStrategy.StepFrontViewPlayback
		{
			/// <summary>
			/// Enables the ruler benchmark markers once the base has finished arranging the
			/// play-forward start.
			/// </summary>
			protected override void StepFrontViewAttemptToStartPlayForwardFinishArrange()
			{
				base.StepFrontViewAttemptToStartPlayForwardFinishArrange();

				_frontView.EnableRulersBenchmarkMarkers();
			}

			/// <summary>
			/// Stops play-forward as soon as the period slider starts dragging; the base handler is
			/// not called.
			/// </summary>
			protected override void HandleOnPeriodSliderStartDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				_frontView.StopPlayforward(null, true);
			}
		}

		/// <summary>
		/// Waits for the player to tap the main card and then hold a finger on it to enter the
		/// sandbox. The info-card-close subscription is added only after the sandbox check popup
		/// reports it is shown, and Finish removes it. _timerNodule holds the delayed hint, so a
		/// newer tap or Finish cancels a pending one.
		/// </summary>
		class StepFrontViewWaitingEnterSandbox : LearnStrategy.StepFrontViewWaitingEnterSandbox
		{
			Albeza.TimerNode _timerNodule;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view, p_args);

				_frontView.EnableToggleButtonsInputs(false);
				_frontView.ShowSandboxCheckPopup(() =>
				{
					_frontView.onStartCloseInfoCard += HandleOnStrategyStartCloseInfoCard;
				
					SetupFrontViewWaitingEnterSandbox();
					_frontView.ShowCanvas();
				});
			}
			
			public override void Finish()
			{
				// Hides the popup first, then runs the base finish, then cancels any pending hint
				// timer and unsubscribes.
				_frontView.HideSandboxCheckPopup(null);
				
				base.Finish();

				_timerNodule?.Cancel();
				_frontView.onStartCloseInfoCard -= HandleOnStrategyStartCloseInfoCard;
			}
		
			/// <summary>
			/// Hides the current instruction and restarts a one-second timer. Cancelling the
			/// previous timer first means rapid taps show CLOSE_INFO_CARD_AND_GO_TO_SANDBOX only
			/// once, one second after the last tap.
			/// </summary>
			protected override void HandleOnStrategyTapMainCardBusinessObjectWithoutTransations(BusinessObject p_businessObject)
			{
				base.HandleOnStrategyTapMainCardBusinessObjectWithoutTransations(p_businessObject);

				HintManager.instance.HideCurrentInstructionHint();

				_timerNodule?.Cancel();
				_timerNodule = Albeza.Timer.WaitSeconds(1, () =>
				{
					HintManager.instance.ShowNewInstructionHint("CLOSE_INFO_CARD_AND_GO_TO_SANDBOX", 
																624, 
																HintManager.ColorType.YELLOW);
				});
			}

			void HandleOnStrategyStartCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				HintManager.instance.HideCurrentInstructionHint();
			}
			
			/// <summary>
			/// Shows ANALYSIS_END before the base handling runs; the sandbox activation handler
			/// checks for this exact state.
			/// </summary>
			protected override void HandleOnStrategyFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				HintManager.instance.ShowNewInstructionHint("ANALYSIS_END", 
															624, 
															HintManager.ColorType.YELLOW);
				
				base.HandleOnStrategyFinishCloseInfoCard(p_infoCardType);
			}
			
			/// <summary>
			/// Starts the sandbox transition only when the card sits at the last step of its
			/// period. The card's float position in the period is compared with the span endStep
			/// minus startStep; for example, a period from 20 to 80 requires position 60.
			/// </summary>
			protected override void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
			{
				float currentStep = _frontView.GetMainCard().GetCardCurrentStepInPeriod();
				float endStep = _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - _frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;

				if(currentStep == endStep)
				{
					_frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () =>
					{
						// Enters the sandbox in the security-analysis state and then starts the
						// sandbox step.
						ChangeView(View.ViewType.SANDBOX_VIEW, () =>
						{
							ChangeStep(StepType.SANDBOX_SLOPE_AND_GROUPS);
						}, SandboxState.SandboxStateType.ANALYSE_DATA_SECURITY);
					});
				}
			}
		}

		/// <summary>
		/// For level 3 and above, switches the main card to the spatial-tile form. When the sandbox
		/// is in the security-analysis state, it also listens for the end of asset analysis in
		/// order to move on to group creation. Finish removes the hold-finger handler and, under
		/// the same level and state condition, the analysis listener.
		/// </summary>
		class StepSandboxSlopeAndGroups : Strategy.StepSandboxSlopeAndGroups
		{
			SandboxAnaliseDataState _sandboxAnaliseDataState;
			
			MomentumLearnStrategy _momentumLearnStrategy;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view, p_args);

				_momentumLearnStrategy = _strategy as MomentumLearnStrategy;
				// This as-cast yields null when the current state instance is of another class;
				// the subscription below is made only when the state check reports
				// ANALYSE_DATA_SECURITY.
				_sandboxAnaliseDataState = _sandboxView.currentSandboxStateInstance as SandboxAnaliseDataState;

				if (_momentumLearnStrategy._currentLevel >= 3)
				{
					// The form is changed only when it differs, so an existing spatial-tile form
					// is left as it is.
					if (_sandboxView.GetMainCard().GetCurrentForm() != FormType.SPATIAL_TILE)
						_sandboxView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE);


					if (_sandboxView.currentSandboxState == SandboxState.SandboxStateType.ANALYSE_DATA_SECURITY)
						_sandboxAnaliseDataState.onFinishAnalysingAsset += HandleChangeSandboxState;
				}
			}
			
			public override void Finish()
			{
				_sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;
				
				// The state is re-checked at finish time. If the state has moved on, the removal
				// is skipped, but HandleChangeSandboxState removes the listener itself when it
				// fires.
				if (_momentumLearnStrategy._currentLevel >= 3 &&
				    _sandboxView.currentSandboxState == SandboxState.SandboxStateType.ANALYSE_DATA_SECURITY)
                    _sandboxAnaliseDataState.onFinishAnalysingAsset -= HandleChangeSandboxState;
			}

			/// <summary>
			/// Removes itself first so it runs once per subscription. It then switches to
			/// CREATE_GROUPS with combined group handlers only when the main card holds no
			/// positions.
			/// </summary>
			protected override void HandleChangeSandboxState()
			{
				_sandboxAnaliseDataState.onFinishAnalysingAsset -= HandleChangeSandboxState;
				
				if (_sandboxView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count <= 0)
					_sandboxView.ChangeSandboxState(SandboxState.SandboxStateType.CREATE_GROUPS, null, 
													SandboxViewRules.EnabledGroupHandlers.COMBINED);
			}
		}

		/// <summary>
		/// Guides the player to close the remaining positions. It shows
		/// OPEN_SECURITY_AND_CLOSE_POSITION on start and, after a tap on an object with
		/// transactions, an arrow at the short or long row. The info-card start-close listener
		/// hides that arrow, and Finish removes the listener and both hints.
		/// </summary>
		class StepFrontViewFinishedTrading : LearnStrategy.StepFrontViewFinishedTrading
		{
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view, p_args);

				_frontView.onStartCloseInfoCard += HandleOnStrategyStartCloseInfoCard;
				
				HintManager.instance.ShowNewInstructionHint("OPEN_SECURITY_AND_CLOSE_POSITION", 624, HintManager.ColorType.YELLOW);
			}

			public override void Finish()
			{
				_frontView.onStartCloseInfoCard -= HandleOnStrategyStartCloseInfoCard;
				
				HintManager.instance.HideCurrentInstructionHint();
				HintManager.instance.HideTargetHint("CLOSE_TARGET_POSITION");
				
				base.Finish();
			}

			void HandleOnStrategyStartCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				HintManager.instance.HideTargetHint("CLOSE_TARGET_POSITION");
			}

			protected override void HandleTapBusinessObjectWithTransactions(BusinessObject p_businessObject)
			{
				base.HandleTapBusinessObjectWithTransactions(p_businessObject);
				
				_timerNodule?.Cancel();
				// One second after the latest tap, shows the close arrow only while positions
				// remain. The short check runs first, so when both sides have owned tiles the
				// arrow points at the short row (y -1.05) and not the long row (y 1.42).
				_timerNodule = Albeza.Timer.WaitSeconds(1, () =>
				{
					if(_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count > 0)
					{
						HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER,
						                                          HintManager.ColorType.YELLOW,
						                                          HintManager.TextAlignmentType.CENTER, 
						                                          true);
						
						if (_frontView.GetSecurityInfoCardTargetTransactionOwnedTiles(SecurityInfoCard.TypeOfTransaction.SHORT) > 0)
							HintManager.instance.ShowNewRectangleArrowHintAtWorldPosition("CLOSE_TARGET_POSITION",
																						  Vector2.right,
																						  710, 
																						  new Vector3(-1.15f, -1.05f, 0), 
																						  hintOptions);
						else if (_frontView.GetSecurityInfoCardTargetTransactionOwnedTiles(SecurityInfoCard.TypeOfTransaction.LONG) > 0)
							HintManager.instance.ShowNewRectangleArrowHintAtWorldPosition("CLOSE_TARGET_POSITION",
							                                                              Vector2.right,
							                                                              710, 
							                                                              new Vector3(-1.15f, 1.42f, 0), 
							                                                              hintOptions);
					}
				});
			}

			/// <summary>
			/// After the card closes, repeats the close-position instruction while any position is
			/// still open.
			/// </summary>
			protected override void HandleCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				base.HandleCloseInfoCard(p_infoCardType);
				
				if(_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count != 0)
					HintManager.instance.ShowNewInstructionHint("OPEN_SECURITY_AND_CLOSE_POSITION", 624, HintManager.ColorType.YELLOW);
			}
		}

		/// <summary>
		/// Waits for the player to open a position after the axis change. It shows a green finish
		/// hint, whose key depends on whether the level is exactly 3, the open-position instruction
		/// and delayed arrow hints. Leaving, resuming trade and finishing each hide these hints and
		/// cancel _timerNodule. Holding a finger on a card with no positions returns to the sandbox
		/// instead.
		/// </summary>
		class StepFrontViewWaitForOpenPosition : LearnStrategy.StepFrontViewWaitForOpenPosition
		{
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view, p_args);

				_frontView.onStartCloseInfoCard += HandleOnStrategyStartCloseSecurityInfoCard;
				HintManager.instance.HideTargetHint("ANALYSIS_END");
				
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER,
				                                          HintManager.ColorType.GREEN,
				                                          HintManager.TextAlignmentType.TOP_LEFT, 
				                                          true);

				// Level 3 uses its own text key, and every other level, including those above 3,
				// uses the generic one. The same selection is repeated wherever this hint is
				// hidden, so the keys match.
				string nameKey = (_strategy as MomentumLearnStrategy)._currentLevel == 3 ? "TUTORIAL_FINISH_CHANGING_AXES_MOMENTUM_LAB3" : "TUTORIAL_FINISH_CHANGING_AXES";
				HintManager.instance.ShowNewRectangleHintAtWorldPosition(nameKey, false, 850, new Vector3(0, -3.5f, 0), hintOptions);
				
				HintManager.instance.ShowNewInstructionHint("OPEN_SECURITY_AND_OPEN_POSITION", 624, HintManager.ColorType.YELLOW);
			}
			
			public override void Finish()
			{
				base.Finish();

				_frontView.onStartCloseInfoCard -= HandleOnStrategyStartCloseSecurityInfoCard;
				string nameKey = (_strategy as MomentumLearnStrategy)._currentLevel == 3 ? "TUTORIAL_FINISH_CHANGING_AXES_MOMENTUM_LAB3" : "TUTORIAL_FINISH_CHANGING_AXES";
				HintManager.instance.HideTargetHint(nameKey);
				HintManager.instance.HideTargetHint("OPEN_SECURITY_AND_OPEN_MORE_POSITION");
				HintManager.instance.HideTargetHint("PRESS_PLAY_TO_CONTINUE");
				HintManager.instance.HideCurrentInstructionHint();
				_timerNodule?.Cancel();
			}

			/// <summary>
			/// After the base form change, switches the main card to spatial points and, if dynamic
			/// scaling is allowed, rescales the axes for the card's current step in the period.
			/// </summary>
			protected override void CallChangeForm()
			{
				base.CallChangeForm();
				
				_frontView.GetMainCard().ChangeForm(FormType.SPATIAL_POINT);

				if(_frontView.GetCanDoDynamicScale())
					_frontView.GetMainCard().ChangeCardMinMaxAxisValueForStep(_frontView.GetMainCard().GetCardCurrentStepInPeriod());
			}
			
			protected override void HandleOnStrategyTapMainCardBusinessObjectWithTransactions(BusinessObject p_businessObject)
			{
				base.HandleOnStrategyTapMainCardBusinessObjectWithTransactions(p_businessObject);
				
				string nameKey = (_strategy as MomentumLearnStrategy)._currentLevel == 3 ? "TUTORIAL_FINISH_CHANGING_AXES_MOMENTUM_LAB3" : "TUTORIAL_FINISH_CHANGING_AXES";
				HintManager.instance.HideTargetHint(nameKey);

				HintManager.instance.HideTargetHint("OPEN_SECURITY_AND_OPEN_MORE_POSITION");
				HintManager.instance.HideTargetHint("PRESS_PLAY_TO_CONTINUE");
				HintManager.instance.HideCurrentInstructionHint();
				
				// Only a tapped security with no positions yet arms the ten-second timer. When it
				// fires, the two transaction arrows are shown only if the info card reports zero
				// owned tiles for both short and long.
				if(p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY &&
				   _frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0)
				{
					_timerNodule?.Cancel();
					_timerNodule = Albeza.Timer.WaitSeconds(10, () =>
					{
						if (_frontView.GetSecurityInfoCardTargetTransactionOwnedTiles(SecurityInfoCard.TypeOfTransaction.SHORT) == 0
						    &&
						    _frontView.GetSecurityInfoCardTargetTransactionOwnedTiles(SecurityInfoCard.TypeOfTransaction.LONG) == 0)
						{
							HintOptions hintOptions = new HintOptions(HintManager.PivotType.LEFT,
							                                          HintManager.ColorType.YELLOW,
							                                          HintManager.TextAlignmentType.TOP_LEFT, 
							                                          true);
							
							HintManager.instance.ShowNewRectangleArrowHintAtWorldPosition("TUTORIAL_POPUP_TRANSACTION_ACTION",
							                                                              Vector2.right,
							                                                              750, 
							                                                              new Vector3(1.65f, 1.42f, 0), 
							                                                              hintOptions);
							
							HintManager.instance.ShowNewRectangleArrowHintAtWorldPosition("TUTORIAL_POPUP_TRANSACTION_ACTION_2",
							                                                              Vector2.right,
							                                                              750, 
							                                                              new Vector3(1.65f, -1.05f, 0), 
							                                                              hintOptions);
						}
					});
				}
			}

			/// <summary>
			/// Does not call the base. Slider inputs are disabled. With no positions, the playback
			/// button is disabled; otherwise it is enabled and a play hint follows after one
			/// second. The open-more hint appears only when exactly one position exists.
			/// </summary>
			protected override void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);

				int transactionCount = _frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count;
				if(transactionCount <= 0)
					_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				else
				{
					if (transactionCount == 1)
					{
						HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER,
						                                          HintManager.ColorType.GREEN,
						                                          HintManager.TextAlignmentType.CENTER,
						                                          true);
						HintManager.instance.ShowNewRectangleHintAtWorldPosition("OPEN_SECURITY_AND_OPEN_MORE_POSITION",
						                                                         false,
						                                                         780,
						                                                         new Vector3(0, -3.5f, 0),
						                                                         hintOptions);
					}
					
					_timerNodule?.Cancel();
					_timerNodule = Albeza.Timer.WaitSeconds(1, () =>
					{
						HintOptions hintOptions = new HintOptions(HintManager.PivotType.RIGHT,
						                                          HintManager.ColorType.YELLOW,
						                                          HintManager.TextAlignmentType.LEFT,
						                                          true);
						HintManager.instance.ShowNewRectangleArrowHintAtRectTransform("PRESS_PLAY_TO_CONTINUE",
						                                                              Vector2.left,
						                                                              750,
						                                                              (_frontView.canvas as FrontViewCanvas).GetPlaybackButtonRectTransform(),
						                                                              CameraManager.instance.cameraGameUI,
						                                                              hintOptions);
					});
					
					_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
				}
			}

			/// <summary>
			/// Returns to the sandbox only when the held card has no positions. Level 3 and above
			/// enters CREATE_GROUPS with combined handlers, lower levels re-enter security
			/// analysis, and both paths restart the sandbox step.
			/// </summary>
			protected override void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
			{
				if(p_card.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count == 0)
				{
					_frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, () =>
					{
						string nameKey = (_strategy as MomentumLearnStrategy)._currentLevel == 3 ? "TUTORIAL_FINISH_CHANGING_AXES_MOMENTUM_LAB3" : "TUTORIAL_FINISH_CHANGING_AXES";
						HintManager.instance.HideTargetHint(nameKey);
						HintManager.instance.HideCurrentInstructionHint();
						if ((_strategy as MomentumLearnStrategy)._currentLevel >= 3)
						{
							ChangeView(View.ViewType.SANDBOX_VIEW, () =>
							{
								ChangeStep(StepType.SANDBOX_SLOPE_AND_GROUPS);
							}, SandboxState.SandboxStateType.CREATE_GROUPS, SandboxViewRules.EnabledGroupHandlers.COMBINED);
							
						}
						else
						{
							ChangeView(View.ViewType.SANDBOX_VIEW, () =>
							{
								ChangeStep(StepType.SANDBOX_SLOPE_AND_GROUPS);
							}, SandboxState.SandboxStateType.ANALYSE_DATA_SECURITY);
						}
					});
				}
			}

			/// <summary>
			/// Clears pending and visible hints before the base resumes trading, so no delayed hint
			/// appears during playback.
			/// </summary>
			protected override void HandleOnStrategyTapMainCardResumeTrade()
			{
				_timerNodule?.Cancel();
				HintManager.instance.HideTargetHint("PRESS_PLAY_TO_CONTINUE");
				HintManager.instance.HideTargetHint("OPEN_SECURITY_AND_OPEN_MORE_POSITION");
				HintManager.instance.HideCurrentInstructionHint();
				
				base.HandleOnStrategyTapMainCardResumeTrade();
			}
			
			/// <summary>
			/// Cancels any pending timer and hides both transaction arrows as the info card starts
			/// closing.
			/// </summary>
			void HandleOnStrategyStartCloseSecurityInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				_timerNodule?.Cancel();
				HintManager.instance.HideTargetHint("TUTORIAL_POPUP_TRANSACTION_ACTION");
				HintManager.instance.HideTargetHint("TUTORIAL_POPUP_TRANSACTION_ACTION_2");
			}
		}

		#endregion
	}
}
