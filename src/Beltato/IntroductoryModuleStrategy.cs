/*
 * Runs the introductory tutorial as a chain of private step classes. Activate resolves the user's
 * region, builds the card data, switches to the front view and records where three equities start,
 * then begins at the START step. From there each step's Start shows hints, arms timers and
 * subscribes to view events, and one of its handlers calls ChangeStep to move on. Finish
 * unsubscribes those handlers and cancels the timers. Steps share state through the outer
 * strategy's private fields and ask the hosting UI for effects through the public Action fields.
 * The last step reports the outcome through onFinishStrategy.
 */
using UnityEngine;
using Albeza;
using Albeza.TweenService;
using System.Collections.Generic;
using Beltato.Static;
using System;
using System.Linq;
using Beltato.Backend.Connector;
using Beltato.Optimization.Render;

namespace Beltato
{
    /// <summary>
    /// Builds each tutorial step in CreateStep and holds the state those steps share: the cash and
    /// portfolio objects, the equities' starting positions, the region flag and the rebasing-hint
    /// flag. Nested steps read these private fields directly through their reference to this
    /// strategy.
    /// </summary>
    public class IntroductoryModuleStrategy : LearnStrategy
    {

		/// <summary>
		/// Raised when a playback phase starts (analysis or trading) and, through onExitPlayfoward,
		/// when it ends; steps call both with ?. so either may be left unassigned.
		/// </summary>
		public Action onEnterPlayfoward;
		public Action onExitPlayfoward;
		/// <summary>
		/// Raised by the stopped-analysis step as it starts, before it halts playback.
		/// </summary>
		public Action onStopPlayForward;
		/// <summary>
		/// Raised once activation completes, and only when the strategy was not opened from the
		/// hub.
		/// </summary>
		public Action onStartTutorialFirstTime;
		/// <summary>
		/// Raised as the success/failure step starts, whether or not the strategy came from the
		/// hub.
		/// </summary>
		public Action onFinishedTutorialFromHub;
		/// <summary>
		/// Receives false when an info card opens and true when it closes. Several steps invoke it
		/// without a null check, so a handler must be assigned before the playback and trading
		/// steps run.
		/// </summary>
		public Action<bool> onDIMBackgroundShow;
		/// <summary>
		/// Receives false while a focus transition, playback or info card should block the login
		/// option, and true once the flow hands control back.
		/// </summary>
		public Action<bool> onRequestInteractibleLoginOption;
		/// <summary>
		/// Receives false on activation and in the START step, then true once the intro animation
		/// (or its skip) finishes.
		/// </summary>
		public Action<bool> onRequestEnableLoginOption;
		/// <summary>
		/// Receives true before a circular focus transition starts and false once the focus has
		/// been released again.
		/// </summary>
		public Action<bool> onRequestTransparentHighlight;
		/// <summary>
		/// Receives 0 during activation and 1 when the START step begins.
		/// </summary>
		public Action<float> onRequestSetFadeBackgroundAlpha;
		/// <summary>
		/// Receives the main card and a completion callback. StartStep invokes it without a null
		/// check unless the editor flag skips the animation, so it must be assigned whenever the
		/// animation plays.
		/// </summary>
		public Action<Card, Action> onRequestIntroModuleAnimation;
		/// <summary>
		/// Receives the world position, start radius, end radius and completion callback. Steps
		/// zoom in with 16 to 1.15 and zoom back out with 1.15 to 16.
		/// </summary>
		public Action<Vector3, float, float, Action> onRequestFocusWithCircularTransition;

		/// <summary>
		/// Set to true the first time trading playback is arranged, so the rebasing explanation
		/// shows only once per strategy instance, even across rewinds.
		/// </summary>
		private bool _rebasingMessageAlreadySeen = false;
		/// <summary>
		/// True only when the resolved region string equals "NA". It selects the hint-date table
		/// and one feedback hint width.
		/// </summary>
		private bool _isNARegion = false;
		/// <summary>
		/// First CASH object on the main card, captured after the first view change. Early steps
		/// keep deactivating it, including on every tween frame.
		/// </summary>
		private BusinessObject cashBO;
		/// <summary>
		/// First PORTFOLIO object on the main card, handled like cashBO.
		/// </summary>
		private BusinessObject portfolioBO;
		/// <summary>
		/// Risk (x) and return (y) of the first three equities at the last period index, captured
		/// before the tap steps edit those values. EquitiesPresentationStep writes them back to
		/// undo the edits.
		/// </summary>
		private Vector2 equity1FirstPosition;
		private Vector2 equity2FirstPosition;
		private Vector2 equity3FirstPosition;
		/// <summary>
		/// Read from the optional second activation argument. It decides where the region comes
		/// from, whether onStartTutorialFirstTime fires, and what the portfolio info card and retry
		/// handler do.
		/// </summary>
		private bool _isFromHUB;

		/// <summary>
		/// Tags the strategy as BASIC_KNOWLEDGE after the base class has initialised.
		/// </summary>
		public override void AInitialize()
		{
			base.AInitialize();
			this.strategyType = StrategyType.BASIC_KNOWLEDGE;
		}

		/// <summary>
		/// p_args[0] must be the master PortfolioVO; p_args[1] is an optional bool meaning "opened
		/// from the hub". The region lookup, data preparation and view change all finish through
		/// callbacks, so the first step starts only after every one of them has completed.
		/// </summary>
		public override void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
		{
			base.Activate(p_dictViews, p_genericCanvas, p_args);
			this.onRequestSetFadeBackgroundAlpha?.Invoke(0.0f);

			ListenViewEvents();

			this.onRequestEnableLoginOption?.Invoke(false);

			// Clears any previous step before the asynchronous setup, so AUpdate, Pause and Resume
			// do nothing until START is created.
			this._currentStep = null;
			PortfolioVO masterPortfolioVO = (PortfolioVO)p_args[0];
			FrontView frontView = (FrontView)_dictViews[View.ViewType.FRONT_VIEW];
			// The card stays gesture-locked through the guided steps; FrontViewPlaybackStep
			// unlocks it and the success step locks it again.
			frontView.SetMainCardGestureLocked(true);
			frontView.EnableLateralTriggersGestures(false);

			// With a single argument the flag keeps its current value, which is false on a new
			// instance.
			if (p_args.Length > 1)
			{
				_isFromHUB = (bool)p_args[1];
			}


			// _isFromHUB must already be set here, because GetUserRegion picks its source from it.
			GetUserRegion((p_userRegion) =>
			{
				// The region chooses the experience space that InitializeDataForLevel loads.
				InitializeDataForLevel(masterPortfolioVO, p_userRegion, (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
				{
					ChangeView(View.ViewType.FRONT_VIEW, 
					() =>
					{
						// Both lookups take element [0], so the card must hold at least one CASH
						// and one PORTFOLIO object.
						Card mainCard = frontView.GetMainCard();
						cashBO = mainCard.GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.CASH)[0];
						portfolioBO = mainCard.GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.PORTFOLIO)[0];

						// Equities [0] to [2] are read here, and EquitiesPresentationStep also
						// uses [3], so the card needs at least four equities.
						List<Equity> equities = GetListEquitiesFromFrontView();

						var equity1RiskList = equities[0].GetListRisk();
						var equity1ReturnList = equities[0].GetListReturn();

						var equity2RiskList = equities[1].GetListRisk();
						var equity2ReturnList = equities[1].GetListReturn();

						var equity3RiskList = equities[2].GetListRisk();
						var equity3ReturnList = equities[2].GetListReturn();

						// The last index comes from the first equity's list, so all three equities
						// must have risk and return lists at least that long.
						int lastIndex = equity1RiskList.Count - 1;

						// Stores the untouched final-step positions before any step overwrites
						// those list entries.
						equity1FirstPosition = new Vector2(equity1RiskList[lastIndex], equity1ReturnList[lastIndex]);
						equity2FirstPosition = new Vector2(equity2RiskList[lastIndex], equity2ReturnList[lastIndex]);
						equity3FirstPosition = new Vector2(equity3RiskList[lastIndex], equity3ReturnList[lastIndex]);

						// Runs before ChangeStep so that activation is reported complete before
						// the START step begins configuring the view.
						FinishedActivateStrategy();
						ChangeStep(StepType.START);

						// Only a non-hub launch counts as the tutorial's first run for this
						// callback.
						if (!_isFromHUB)
						{
							this.onStartTutorialFirstTime?.Invoke();
						}
					}
					, p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
				});
				// Assigned after InitializeDataForLevel has started. Its callback waits at least
				// two frames, so the flag is set before any step reads it.
				_isNARegion = p_userRegion == "NA";
			});
		}

        #region Auxiliar Methods
        /// <summary>
        /// Filters the main card's SECURITY objects down to equities, keeping the card's order.
        /// Every step indexes equities by position in this list, so that order decides which equity
        /// is "first", "second" and so on. It returns a new list on each call, and an empty one if
        /// the card has no equities.
        /// </summary>
        List<Equity> GetListEquitiesFromFrontView()
        {
			List<Security> securities = ((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);

			List<Equity> equities = new List<Equity>();
			for (int i = 0; i < securities.Count; i++)
			{
				if (securities[i].GetSecurityType() == Security.SecurityType.EQUITY)
				{
					equities.Add(securities[i] as Equity);
				}
			}

			return equities;
		}

		/// <summary>
		/// A hub launch reads the cached user's region at once. Otherwise the backend is asked, and
		/// any unsuccessful reply falls back to "NA", so the callback always receives a region
		/// string: a failed check gives "NA", a successful one gives p_eventArgs.Region.
		/// </summary>
		void GetUserRegion(Action<string> p_callbackFinish)
        {
			if (_isFromHUB)
            {
				p_callbackFinish?.Invoke(BeltatoBackend.instance.UserManager.User.region);
			}
			else
            {
				ConnectorManager.BeltatoAPI.UserRegistration.CheckUserRegion((p_source, p_eventArgs) => {
					if (p_eventArgs.IsSuccess)
					{
						p_callbackFinish?.Invoke(p_eventArgs.Region);
					}
					else
					{
						p_callbackFinish?.Invoke("NA");
					}
				});
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Reports the strategy as finished with false, the same result as ExitStrategy.
		/// </summary>
		private void HandleOnExitStrategy()
		{
			onFinishStrategy?.Invoke(false);
		}


		/// <summary>
		/// Tears the strategy down in this order: base deactivation, every hint destroyed, the
		/// static finger-gesture button cleared, the current step finished so its view
		/// subscriptions and timers stop, then the main card's gestures unlocked.
		/// </summary>
		public override void Deactivate()
		{
			base.Deactivate();
			HintManager.instance.HideAndDestroyAllHints(true, null);
			ButtonFingerGesture.currentButton = null;

			_currentStep?.Finish();
			((FrontView)_dictViews[View.ViewType.FRONT_VIEW]).SetMainCardGestureLocked(false);
		}

		/// <summary>
		/// Forwards the frame update to the current step. Several steps poll for a mouse release in
		/// AUpdate to detect "tap anywhere".
		/// </summary>
		public override void AUpdate()
		{
			base.AUpdate();
			this._currentStep?.AUpdate();
		}
		#endregion

		#region Data Methods
		/// <summary>
		/// Loads experience space (0, 0) for the region, has the base class build the card data in
		/// general render mode, then recalculates the ANALYSIS value objects with each portfolio's
		/// earliest transaction date. The results are copied into the card data, the scaling range
		/// is computed, and after two frames p_callbackFinish receives the card data, the time
		/// periods and the backend data.
		/// </summary>
		private void InitializeDataForLevel(PortfolioVO p_masterPortfolioVO, string p_userRegion, Action<CardSerializedData, Dictionary<TimePeriodType, TimePeriodVO>, BackendBusinessObjectData> p_callbackFinish)
		{
			var experienceSpace = DataManager.instance.getExperienceSpace(0,0, p_userRegion);

			InitializeDataForExperienceSpace(p_userRegion, experienceSpace, p_masterPortfolioVO, true, (p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData) =>
			{
				Dictionary<string, DateTime> portfolioEarliestTransactionDateDict = new Dictionary<string, DateTime>();
				List<PortfolioSerializedData> portfolioDataList = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);

				for (int i = 0; i < portfolioDataList.Count; i++)
				{
					// Dictionary.Add throws on a duplicate key, so portfolio ids in the card data
					// must be unique.
					portfolioEarliestTransactionDateDict.Add(portfolioDataList[i].id, portfolioDataList[i].earliestTransactionDate);
				}

				// The id-to-date map travels as the single extra argument in the object array.
				p_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, p_dictTimePeriods, p_mainCardData.listDataRequest, () =>
				{
					//copy vos to view model
					foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> voEntry in p_backendBusinessObjectData.dictBusinessObjectVO)
					{
						BusinessObject.BusinessObjectType businessObjectType = voEntry.Key;
						// POSITION value objects are left out, so the card begins with no open
						// positions; the rewind step's recalculation copies every type.
						if (businessObjectType != BusinessObject.BusinessObjectType.POSITION)
						{
							var voList = voEntry.Value;

							for (int j = 0; j < voList.Count; j++)
							{
								p_mainCardData.AddBusinessObject(businessObjectType, DataContainerType.VALUE_OBJECT, voList[j]);
							}
						}
					}

					int endStep = p_mainCardData.timePeriodVO.currentPeriod.endStep;
					int startStep = p_mainCardData.timePeriodVO.currentPeriod.startStep;
					// The span is counted in steps. For example, startStep 20 and endStep 270 give
					// dataLength 250, which GetMinMaxScalingToFitBOsForStep uses to fit the
					// objects.
					int dataLength = endStep - startStep;

					p_mainCardData.GetMinMaxScalingToFitBOsForStep(dataLength, out p_mainCardData.minScaling, out p_mainCardData.maxScaling);


					// The hand-off waits two frames instead of calling back directly, so the
					// caller's view change and step setup run at least two frames later.
					Timer.WaitFrames(2, () =>
					{
						p_callbackFinish?.Invoke(p_mainCardData, p_dictTimePeriods, p_backendBusinessObjectData);
					});
				}, new object[] { portfolioEarliestTransactionDateDict });
			}, ETFRenderMode.GENERAL);
		}
        #endregion

        #region Step Methods
        /// <summary>
        /// Maps each tutorial step type to a new instance of its nested class; any other type goes
        /// to the base implementation.
        /// </summary>
        protected override Strategy.StrategyStep CreateStep(Strategy.StepType p_step)
		{
			switch (p_step)
			{
				case StepType.START:
					return new StartStep();
				case StepType.TAP_STOCK:
					return new TapStockStep();
				case StepType.TAP_MARKET_CAP:
					return new TapMarketCapStep();
				case StepType.TAP_RETURN:
					return new TapReturnStep();
				case StepType.TAP_RISK:
					return new TapRiskStep();
				case StepType.EQUITIES_PRESENTATION:
					return new EquitiesPresentationStep();
				case StepType.SWIPE_TO_TIMEVIEW:
					return new SwipeToTimeViewStep();
				case StepType.TIMEVIEW_SELECT_CARD:
					return new TimeViewSelectCardStep();
				case StepType.FRONTVIEW_TAP_PLAY:
					return new FrontViewTapPlayStep();
				case StepType.FRONTVIEW_PLAYBACK:
					return new FrontViewPlaybackStep();
				case StepType.FRONTVIEW_PLAYBACK_STOPPED:
					return new FrontViewPlaybackStopedStep();
				case StepType.FRONTVIEW_WAIT_OPEN_POSITION:
					return new FrontViewWaitOpenPositionStep();
				case StepType.FRONTVIEW_POPUP_TRANSACTION:
					return new FrontViewPopupTransactionStep();
				case StepType.FRONTVIEW_WAIT_TRADING:
					return new FrontViewWaitTradingStep();
				case StepType.FRONTVIEW_TRADING:
					return new FrontViewTradingStep();
				case StepType.FRONTVIEW_TRADING_STOPPED:
					return new StepFrontViewTradingStoped();
				case StepType.FRONTVIEW_SUCCESS_FAILURE:
					return new FrontViewSuccessFailureStep();
				case StepType.FRONTVIEW_USER_FEEDBACK:
					return new FrontViewUserFeedback();
				case StepType.FRONTVIEW_FAILURE_REWIND:
					return new FrontViewFailureRewind();
				case StepType.END:
					return new EndStep();
				case StepType.UNLOCK_MOMENTUM_STRATEGY:
					return new UnlockMomentumStrategy();
				default:
					return base.CreateStep(p_step);
			}
		}

		/// <summary>
		/// The log line shows an empty step type when no step is current; the pause itself is then
		/// skipped by the null-conditional call.
		/// </summary>
		public void PauseCurrentStep()
		{
			AlbezaDebug.Log(DebugTagType.STRATEGY, "PauseStep: " + _currentStep?.GetStepType());
			this._currentStep?.Pause();
		}

		public void ResumeCurrentStep()
		{
			AlbezaDebug.Log(DebugTagType.STRATEGY, "ResumeStep: " + _currentStep?.GetStepType());
			this._currentStep?.Resume();
		}
		/// <summary>
		/// Lets the trading step record that the rebasing explanation has been shown.
		/// </summary>
		public void SetRebasingToZeroHintAsSeen(bool p_seen)
		{
			_rebasingMessageAlreadySeen = p_seen;
		}

		/// <summary>
		/// true makes the focus highlight transparent-capable before a transition and false
		/// releases it; the value is passed through unchanged.
		/// </summary>
		public void RequestHideCircularFocus(bool p_showOrHide)
		{
			onRequestTransparentHighlight?.Invoke(p_showOrHide);
		}

		/// <summary>
		/// Passes the request through to whoever handles onRequestFocusWithCircularTransition;
		/// p_callbackFinish runs when that handler calls it back.
		/// </summary>
		public void RequestFocusWithCircularTransition(Vector3 p_highlightPosition, float p_radiusStart, float p_radiusEnd, Action p_callbackFinish = null)
		{
			onRequestFocusWithCircularTransition?.Invoke(p_highlightPosition, p_radiusStart, p_radiusEnd, p_callbackFinish);
		}

		/// <summary>
		/// Finishes the strategy with false, which the EndStep and unlock step's success paths
		/// report as true.
		/// </summary>
		public void ExitStrategy()
		{
			onFinishStrategy?.Invoke(false);
		}
		#endregion

		#region Steps

		/// <summary>
		/// Puts the card into its stripped-down opening state: no canvas state, rulers hidden,
		/// inputs and toggles off, playback controls hidden, only one red equity shown. It then
		/// plays the intro animation or skips it and moves to TAP_STOCK.
		/// </summary>
		private class StartStep : StrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_frontView = (FrontView)p_view;

				_frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
				_frontView.ReactivatePlayforwardDynamicScaling();
				_frontView.HideCardRulersAxisBars();
				_frontView.EnableInputs(false);
				_frontView.SetToggleButtonsVisibility(false);
				// InitializeEquities must run before the playback HUD is hidden and the background
				// fade is set, so the card already shows only the single equity when the fade
				// reaches 1.
				InitializeEquities();

				(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonVisibility(false);
				(_frontView.canvas as FrontViewCanvas).SetTimePeriodHUDVisibility(false);
				(_frontView.canvas as FrontViewCanvas).SetPeriodSlideBarVisibility(false);

				_introModuleStrategy.cashBO.gameObject.SetActive(false);
				_introModuleStrategy.portfolioBO.gameObject.SetActive(false);
				_introModuleStrategy.onRequestEnableLoginOption?.Invoke(false);
				_introModuleStrategy.onRequestSetFadeBackgroundAlpha?.Invoke(1.0f);

				// The flag is read through a callback into a local. If GetField does not call back
				// before the check below, skipAnimation stays false and the animation plays.
				bool skipAnimation = false;
				EditorDataManager.GetField<bool>("SkipIntroAnimation", (p_value) =>
				{
					skipAnimation = p_value;
				});

				//start
				Action introAnimationFinishCallback = () =>
				{
					// The completion callback runs either after the intro animation or immediately
					// when it is skipped, so the login option, the disabled play button and the
					// music start at the same point in both paths.
					_introModuleStrategy.onRequestEnableLoginOption?.Invoke(true);

					(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
					(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
					AudioManager.instance.PlayBackground("momentum", true, ModeType.SIMULATE, 0);
					// The step changes only once the animation has finished, so taps cannot
					// register during it.
					ChangeStep(StepType.TAP_STOCK);
				};

				if (!skipAnimation)
				{
					_introModuleStrategy.onRequestIntroModuleAnimation.Invoke(_frontView.GetMainCard(), introAnimationFinishCallback);
				}
				else
				{
					introAnimationFinishCallback();
				}
			}

			public override void Finish()
			{

			}

			public override StepType GetStepType()
			{
				return StepType.START;
			}

			/// <summary>
			/// Sets the third equity's final-step point to risk 0.035 and return 0.01 at size 0.64,
			/// and moves the card to that final step. It recolours every equity red and hides its
			/// symbol, and deactivates all but that third one. The card range is fixed to x 0 to 7
			/// and y -1.5 to 3.5, so the values written here render at a predictable spot.
			/// </summary>
			public void InitializeEquities()
			{
				Card mainCard = _frontView.GetMainCard();
				List<Equity> equities = _introModuleStrategy.GetListEquitiesFromFrontView();

				//Initializing equities
				int lastIndex = equities[0].GetListRisk().Count - 1;
				equities[2].GetListRisk()[lastIndex] = 0.035f;
				equities[2].GetListReturn()[lastIndex] = 0.01f;
				equities[2].SetOverridedShapeSize(new Vector3(0.64f, 0.64f, 1.0f));

				equities[2].SetActivated(true);
				equities[2].gameObject.SetActive(true);

				// Showing the last index is what makes the overwritten final-step values the
				// visible ones.
				mainCard.SetCardCurrentStepInPeriod(lastIndex);

				_introModuleStrategy.cashBO.gameObject.SetActive(false);
				_introModuleStrategy.portfolioBO.gameObject.SetActive(false);

				for (int i = 0; i < equities.Count; i++)
				{
					equities[i].HideSymbolText();
					equities[i].SetEquityColor(Color.red);
					if (i != 2)
					{
						// Only index 2 stays active. TapStockStep activates 0 and 1 later and
						// EquitiesPresentationStep activates 3.
						equities[i].SetActivated(false);
					}
				}

				mainCard.SetMinMaxScaling(new Vector2(0, -1.5f), new Vector2(7, 3.5f));
			}
		}

		/// <summary>
		/// Closes the tutorial: hides the front canvas, plays the camera exit animation, and only
		/// after it ends cleans the main card, returns it to the card pool and reports success with
		/// true.
		/// </summary>
		private class EndStep : StrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_frontView = (FrontView)p_view;

				((FrontViewCanvas)_frontView.canvas).Hide();
				CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_out, () =>
				{
					// Clean runs before Despawn, so the card is emptied before the pool takes it
					// back.
					_frontView.GetMainCard().Clean();
					PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, _frontView.GetMainCard().gameObject);
					_introModuleStrategy.onFinishStrategy?.Invoke(true);
				});
			}

			public override void Finish()
			{

			}

			public override StepType GetStepType()
			{
				return StepType.END;
			}
		}

		/// <summary>
		/// The first interactive step. After one second it shows the explanation and after two the
		/// action prompt, and only then does it accept a tap. The first tap on any card object
		/// brings the first two equities in beside the third and tweens them apart.
		/// </summary>
		private class TapStockStep : StrategyStep
		{
			Albeza.TweenService.ITweenService _tapStockTweenService;
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			TimerNode _tutorialStockHintTimerNodule;
			TimerNode _tutorialStockActionHintTimerNodule;
			bool _tapped = false;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_tapStockTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_frontView = (FrontView)p_view;
				// Input follows the strategy-wide inputsEnabled flag, but colliders stay off until
				// the second timer fires, so early taps hit nothing.
				_frontView.EnableInputs(p_strategy.inputsEnabled);

				Card mainCard = _frontView.GetMainCard();
				mainCard.SetBusinessObjectCollidersEnabled(false);

				_introModuleStrategy.cashBO.gameObject.SetActive(false);
				_introModuleStrategy.portfolioBO.gameObject.SetActive(false);

				// Both timers count from Start: the explanation appears at 1 s and the action hint
				// at 2 s. Pause and Resume freeze both.
				_tutorialStockHintTimerNodule = Timer.WaitSeconds(1.0f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_STOCK", false, 780.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.32f), hintOptions);
				});

				_tutorialStockActionHintTimerNodule = Timer.WaitSeconds(2.0f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_STOCK_ACTION", "TUTORIAL_STOCK", false, 469.0f, HintManager.AlignmentType.NONE, hintOptions);

					// The handler is subscribed inside the timer, so Finish may remove a handler
					// that was never added; removing an absent delegate is harmless.
					_frontView.onTapMainCardBusinessObject += HandlerEquityTap;
					mainCard.SetBusinessObjectCollidersEnabled(true);
				});
			}
			public override void Pause()
			{
				_tutorialStockHintTimerNodule?.Pause();
				_tutorialStockActionHintTimerNodule?.Pause();
			}

			public override void Resume()
			{
				_tutorialStockHintTimerNodule?.Resume();
				_tutorialStockActionHintTimerNodule?.Resume();
			}

			public override void Finish()
			{
				_frontView.onTapMainCardBusinessObject -= HandlerEquityTap;

				_tutorialStockHintTimerNodule?.Cancel();
				_tutorialStockActionHintTimerNodule?.Cancel();
			}

			public override StepType GetStepType()
			{
				return StepType.TAP_STOCK;
			}

			/// <summary>
			/// Any business object counts as correct here. _tapped makes the step react only once,
			/// however many taps follow.
			/// </summary>
			void HandlerEquityTap(BusinessObject p_bo)
			{
				if (!_tapped)
				{
					_tapped = true;
					AudioManager.instance.PlayCorrect();
					AudioManager.instance.PlaySwipeLow();

					HintManager.instance.HideTargetHint("TUTORIAL_STOCK", HintManager.HintTransitionType.NONE);
					HintManager.instance.HideTargetHint("TUTORIAL_STOCK_ACTION", HintManager.HintTransitionType.NONE);

					Card mainCard = _frontView.GetMainCard();
					List<Equity> equities = _introModuleStrategy.GetListEquitiesFromFrontView();

					var equity1RiskList = equities[0].GetListRisk();
					var ibmRiskList = equities[1].GetListRisk();
					var ibmReturnList = equities[1].GetListReturn();
					var catRiskList = equities[2].GetListRisk();
					var catReturnList = equities[2].GetListReturn();

					// All three equities get final-step values written before the tween starts, so
					// their first animated frame starts from known numbers: equities[0] and [2] at
					// risk 0.035, return 0.01; equities[1] at return 0.01.
					int lastIndex = equity1RiskList.Count - 1;
					ibmReturnList[lastIndex] = 0.01f;
					catRiskList[lastIndex] = 0.035f;
					catReturnList[lastIndex] = 0.01f;

					equities[0].GetListRisk()[lastIndex] = 0.035f;
					equities[0].GetListReturn()[lastIndex] = 0.01f;

					equities[1].SetActivated(true);
					equities[1].SetOverridedShapeSize(new Vector3(1.26f, 1.26f, 1.0f));

					equities[0].SetActivated(true);
					equities[0].SetOverridedShapeSize(new Vector3(0.32f, 0.32f, 1.0f));

					// Tweens the first equity's risk from 0.035 to 0.025 over 0.3 s and mirrors
					// the second equity around 0.035. At p_value 0.03 the second sits at 0.04, and
					// at the end it reaches 0.045, while the first ends at 0.025. These end values
					// are where TapReturnStep's tween begins.
					this._tapStockTweenService.StartNewTween(0.035f, 0.025f, 0.3f, EaseType.CUBIC_OUT, (float p_value) =>
					{
						equity1RiskList[lastIndex] = p_value;
						ibmRiskList[lastIndex] = 0.035f + (0.035f - p_value);

						// Written list entries do not move anything until the card rebuilds its
						// representation, so this runs on every tween frame.
						mainCard.UpdateCardObjectsRepresentation();

						// Cash and portfolio are deactivated again after each representation
						// update so they stay hidden during the animation.
						_introModuleStrategy.cashBO.gameObject.SetActive(false);
						_introModuleStrategy.portfolioBO.gameObject.SetActive(false);
					}, HandleTapStockAnimation);
				}
			}

			/// <summary>
			/// Tween completion callback; advancing here instead of in the tap handler keeps the
			/// next step from starting mid-animation.
			/// </summary>
			void HandleTapStockAnimation()
			{
				ChangeStep(StepType.TAP_MARKET_CAP);
			}
		}

		/// <summary>
		/// Asks for a tap on the second equity. The right tap tweens two equities' returns into
		/// place and advances; any other object gets a 0.3 s shake and an error sound and may be
		/// tried again.
		/// </summary>
		private class TapMarketCapStep : StrategyStep
		{
			Albeza.TweenService.ITweenService _wrongEquityTweenService;
			Albeza.TweenService.ITweenService _tapMarketTweenService;
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			bool _tapped = false;
			TimerNode _tutorialMarketCapAction;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_wrongEquityTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				_tapMarketTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_frontView = (FrontView)p_view;
				// Colliders stay off until the action hint appears one second later.
				_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);

				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
				HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_MARKET_CAP", false, 700.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.32f), hintOptions);

				_tutorialMarketCapAction = Timer.WaitSeconds(1.0f, () =>
				{
					hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
					HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_MARKET_CAP_ACTION", "TUTORIAL_MARKET_CAP", false, 760.0f, HintManager.AlignmentType.NONE, hintOptions);

					_frontView.onTapMainCardBusinessObject += HandlerEquityTap;
					_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);
				});
			}

			public override void Pause()
			{
				_tutorialMarketCapAction?.Pause();
                _wrongEquityTweenService.PauseTween();
            }

			public override void Resume()
			{
				_tutorialMarketCapAction?.Resume();
				_wrongEquityTweenService.ResumeTween();
			}

			public override void Finish()
			{
				_tutorialMarketCapAction?.Cancel();
				_wrongEquityTweenService.CancelTween();
				_frontView.onTapMainCardBusinessObject -= HandlerEquityTap;

			}

			public override StepType GetStepType()
			{
				return StepType.TAP_MARKET_CAP;
			}

			/// <summary>
			/// A wrong tap leaves _tapped false, so the user can keep trying; only the matching
			/// unique ID sets it.
			/// </summary>
			void HandlerEquityTap(BusinessObject p_bo)
			{
				if (!_tapped)
				{
					List<Equity> equities = _introModuleStrategy.GetListEquitiesFromFrontView();

					if (p_bo.GetUniqueID() == equities[1].GetUniqueID())
					{
						_tapped = true;
						AudioManager.instance.PlayCorrect();
						AudioManager.instance.PlaySwipeLow();

						HintManager.instance.HideTargetHint("TUTORIAL_MARKET_CAP", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_MARKET_CAP_ACTION", HintManager.HintTransitionType.NONE);
						
						Card mainCard = _frontView.GetMainCard();

						var equity1ReturnList = equities[0].GetListReturn();
						var ibmReturnList = equities[1].GetListReturn();
						var catReturnList = equities[2].GetListReturn();

						int lastIndex = equity1ReturnList.Count - 1;

						// Over 0.5 s the third equity's return rises from 0.01 to 0.01 + 1.5/100 =
						// 0.025, and the second equity's falls to 0.01 - 0.8/100 = 0.002. At
						// p_value 0.5 they are 0.0175 and 0.006. The end values are
						// TapReturnStep's starting points.
						this._tapMarketTweenService.StartNewTween(0.0f, 1.0f, 0.5f, EaseType.CUBIC_OUT, (float p_value) =>
						{
							catReturnList[lastIndex] = 0.01f + (p_value * 1.50f / 100.0f);
							ibmReturnList[lastIndex] = 0.01f + (p_value * -0.80f / 100.0f);

							mainCard.UpdateCardObjectsRepresentation();

							_introModuleStrategy.cashBO.gameObject.SetActive(false);
							_introModuleStrategy.portfolioBO.gameObject.SetActive(false);
						}, HandleTapMarketCapAnimation);
					}
					else
					{
						PlayWrongEquityAnimation(p_bo.transform);
						AudioManager.instance.PlayIncorrectMove();
					}
				}
			}

			void HandleTapMarketCapAnimation()
			{
				ChangeStep(StepType.TAP_RETURN);
			}

			/// <summary>
			/// Rotates the tapped object's z angle linearly from 30 to 0 over 0.3 s. The whole
			/// eulerAngles vector is replaced, so x and y return to 0 as well.
			/// </summary>
			void PlayWrongEquityAnimation(Transform p_equityTransform)
			{
				_wrongEquityTweenService.StartNewTween(30, 0, 0.3f, EaseType.LINEAR, (float p_value) =>
				{
					Vector3 eulerAngles = Vector3.zero;
					eulerAngles.z = p_value;

					p_equityTransform.eulerAngles = eulerAngles;
				});
			}
		}

		/// <summary>
		/// Asks for a tap on the third equity. The right tap moves three equities at once, while
		/// wrong taps shake the tapped object. The vertical ruler bar is shown at the start.
		/// </summary>
		private class TapReturnStep : StrategyStep
		{
			Albeza.TweenService.ITweenService _wrongEquityTweenService;
			Albeza.TweenService.ITweenService _tapMarketCapTweenService;
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			bool _tapped = false;
			TimerNode _tutorialReturnActionNodule;
			

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_wrongEquityTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				_tapMarketCapTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_frontView = (FrontView)p_view;
				_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);

				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
				HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_RETURN", false, 605.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.32f), hintOptions);
				_tutorialReturnActionNodule = Timer.WaitSeconds(1.0f, () =>
				{
					hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
					HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_RETURN_ACTION", "TUTORIAL_RETURN", false, 650.0f, HintManager.AlignmentType.NONE, hintOptions);

					_frontView.onTapMainCardBusinessObject += HandlerEquityTap;
					_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);
				});

				// Runs immediately, before the 1 s timer, so the ruler appears together with the
				// explanation hint.
				_frontView.ShowCardRulerVerticalBar(false);
			}

			public override void Pause()
			{
				_tutorialReturnActionNodule?.Pause();
				_wrongEquityTweenService.PauseTween();
			}

			public override void Resume()
			{
				_tutorialReturnActionNodule?.Resume();
				_wrongEquityTweenService.ResumeTween();
			}

			public override void Finish()
			{
				_wrongEquityTweenService.CancelTween();
				_tutorialReturnActionNodule?.Cancel();
				_frontView.onTapMainCardBusinessObject -= HandlerEquityTap;
			}

			public override StepType GetStepType()
			{
				return StepType.TAP_RETURN;
			}

			/// <summary>
			/// Only equities[2] advances the step; every other tap shakes and plays the incorrect
			/// sound.
			/// </summary>
			void HandlerEquityTap(BusinessObject p_bo)
			{
				if (!_tapped)
				{
					List<Equity> equities = _introModuleStrategy.GetListEquitiesFromFrontView();
					if (p_bo.GetUniqueID() == equities[2].GetUniqueID())
					{
						_tapped = true;
						AudioManager.instance.PlayCorrect();
						AudioManager.instance.PlaySwipeLow();

						HintManager.instance.HideTargetHint("TUTORIAL_RETURN", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_RETURN_ACTION", HintManager.HintTransitionType.NONE);

						Card mainCard = _frontView.GetMainCard();

						var equity1ReturnList = equities[0].GetListReturn();
						var ibmReturnList = equities[1].GetListReturn();
						var catReturnList = equities[2].GetListReturn();

						var equity1RiskList = equities[0].GetListRisk();
						var ibmRiskList = equities[1].GetListRisk();

						int lastIndex = equity1ReturnList.Count - 1;

						// Over 0.5 s the values move as follows. Third equity return: 0.025 to
						// 0.020. Second equity risk: 0.045 to 0.015, return: 0.002 to 0.0088.
						// First equity risk: 0.025 to 0.055, return: 0.01 to 0.012. Each start
						// value repeats what TapStockStep and TapMarketCapStep left, so nothing
						// jumps on the first frame.
						this._tapMarketCapTweenService.StartNewTween(0.0f, 1.0f, 0.5f, EaseType.CUBIC_OUT, (float p_value) =>
						{
							catReturnList[lastIndex] = 0.025f + (p_value * -0.50f / 100.0f);

							ibmRiskList[lastIndex] = 0.045f + (p_value * -3.00f / 100.0f);
							ibmReturnList[lastIndex] = 0.002f + (p_value * 0.68f / 100.0f);

							equity1RiskList[lastIndex] = 0.025f + (p_value * 3.00f / 100.0f);
							equity1ReturnList[lastIndex] = 0.01f + (p_value * 0.20f / 100.0f);

							mainCard.UpdateCardObjectsRepresentation();
						

							_introModuleStrategy.cashBO.gameObject.SetActive(false);
							_introModuleStrategy.portfolioBO.gameObject.SetActive(false);
						}, HandleTapReturnAnimation);
					}
					else
					{
						PlayWrongEquityAnimation(p_bo.transform);
						AudioManager.instance.PlayIncorrectMove();
					}
				}
			}

			/// <summary>
			/// Advances only when the tween completes.
			/// </summary>
			void HandleTapReturnAnimation()
			{
				ChangeStep(StepType.TAP_RISK);
			}

			void PlayWrongEquityAnimation(Transform p_equityTransform)
			{
				_wrongEquityTweenService.StartNewTween(30, 0, 0.3f, EaseType.LINEAR, (float p_value) =>
				{
					Vector3 eulerAngles = Vector3.zero;
					eulerAngles.z = p_value;

					p_equityTransform.eulerAngles = eulerAngles;
				});
			}
		}

		/// <summary>
		/// Asks for a tap on the first equity. The right tap fades cash, securities and portfolio
		/// to transparent, then opens the presentation step; wrong taps shake.
		/// </summary>
		private class TapRiskStep : StrategyStep
		{
			Albeza.TweenService.ITweenService _wrongEquityTweenService;
			Albeza.TweenService.ITweenService _fadeOutTweenService;
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			bool _tapped = false;
			TimerNode _tutorialRiskActionNodule;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_wrongEquityTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				_fadeOutTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_frontView = (FrontView)p_view;
				_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);

				// The horizontal ruler bar joins the vertical one shown in the previous step.
				_frontView.ShowCardRulerHorizontalBar(false);

				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
				HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_RISK", false, 880.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.32f), hintOptions);
				_tutorialRiskActionNodule = Timer.WaitSeconds(1.0f, () =>
				{
					hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
					HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_RISK_ACTION", "TUTORIAL_RISK", false, 460.0f, HintManager.AlignmentType.NONE, hintOptions);

					_frontView.onTapMainCardBusinessObject += HandlerEquityTap;
					_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);
				});


				_introModuleStrategy.cashBO.gameObject.SetActive(false);
				_introModuleStrategy.portfolioBO.gameObject.SetActive(false);
			}

			public override void Pause()
			{
				_tutorialRiskActionNodule?.Pause();
				_wrongEquityTweenService.PauseTween();
			}

			public override void Resume()
			{
				_tutorialRiskActionNodule?.Resume();
				_wrongEquityTweenService.ResumeTween();
			}

			public override void Finish()
			{
				_tutorialRiskActionNodule?.Cancel();
				_wrongEquityTweenService.CancelTween();

				_frontView.onTapMainCardBusinessObject -= HandlerEquityTap;
			}

			public override StepType GetStepType()
			{
				return StepType.TAP_RISK;
			}

			void HandlerEquityTap(BusinessObject p_bo)
			{
				if (!_tapped)
				{
					List<Equity> equities = _introModuleStrategy.GetListEquitiesFromFrontView();
					// Unlike the two previous steps, the correct tap plays no swipe sound.
					if (p_bo.GetUniqueID() == equities[0].GetUniqueID())
					{
						_tapped = true;
						AudioManager.instance.PlayCorrect();

						HintManager.instance.HideTargetHint("TUTORIAL_RISK", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_RISK_ACTION", HintManager.HintTransitionType.NONE);

						Card mainCard = _frontView.GetMainCard();

						// One representation update applies the values left by the earlier tweens
						// before the fade begins.
						mainCard.UpdateCardObjectsRepresentation();

						// Linear 0.5 s fade from 1 to 0. EquitiesPresentationStep fades the same
						// three types back from 0 to 1.
						this._fadeOutTweenService.StartNewTween(1f, 0f, 0.5f, EaseType.LINEAR, (float p_value) =>
						{
							mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.CASH, p_value);
							mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.SECURITY, p_value);
							mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, p_value);
						}, () =>
						{
							ChangeStep(StepType.EQUITIES_PRESENTATION);
						});
					}
					else
					{
						PlayWrongEquityAnimation(p_bo.transform);
						AudioManager.instance.PlayIncorrectMove();
					}
				}
			}
			void PlayWrongEquityAnimation(Transform p_equityTransform)
			{
				_wrongEquityTweenService.StartNewTween(30, 0, 0.3f, EaseType.LINEAR, (float p_value) =>
				{
					Vector3 eulerAngles = Vector3.zero;
					eulerAngles.z = p_value;

					p_equityTransform.eulerAngles = eulerAngles;
				});
			}
		}

		/// <summary>
		/// Restores all equities to their recorded starting positions and normal looks, rescales
		/// the card to show everything, and fades the objects back in. It then spotlights the
		/// portfolio until it is tapped, and finally waits for a tap anywhere before moving to the
		/// time-view swipe.
		/// </summary>
		private class EquitiesPresentationStep : StrategyStep
		{
			Albeza.TweenService.ITweenService _tweenService;
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			TimerNode _tutorialEquitiesPresentationNodule;
			TimerNode _tutorialEquitiesPresentationActionNodule;
			Action _onTapAnywhereToCountinue;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_frontView = (FrontView)p_view;

				Card mainCard = _frontView.GetMainCard();
				// Colliders are disabled here; ShowCircularFocus re-enables only the portfolio's
				// once the zoom-in finishes.
				mainCard.SetBusinessObjectCollidersEnabled(false);

				List<Equity> equities = _introModuleStrategy.GetListEquitiesFromFrontView();

				var equity1RiskList = equities[0].GetListRisk();
				var equity1ReturnList = equities[0].GetListReturn();

				var equity2RiskList = equities[1].GetListRisk();
				var equity2ReturnList = equities[1].GetListReturn();

				var equity3RiskList = equities[2].GetListRisk();
				var equity3ReturnList = equities[2].GetListReturn();

				int lastIndex = equity1RiskList.Count - 1;

				// Writes back the values captured in Activate, undoing every edit made by the tap
				// steps.
				equity1RiskList[lastIndex] = _introModuleStrategy.equity1FirstPosition.x;
				equity1ReturnList[lastIndex] = _introModuleStrategy.equity1FirstPosition.y;

				equity2RiskList[lastIndex] = _introModuleStrategy.equity2FirstPosition.x;
				equity2ReturnList[lastIndex] = _introModuleStrategy.equity2FirstPosition.y;

				equity3RiskList[lastIndex] = _introModuleStrategy.equity3FirstPosition.x;
				equity3ReturnList[lastIndex] = _introModuleStrategy.equity3FirstPosition.y;

				// Activates the fourth equity, which stayed inactive through the earlier steps.
				equities[3].SetActivated(true);

				for (int i = 0; i < equities.Count; i++)
				{
					equities[i].ShowSymbolText();
					// The earlier steps' red colour and overridden sizes are cleared here, so the
					// equities return to their data-driven look.
					equities[i].ResetEquityColorToDataColor();
					equities[i].ResetEquitySizeToEquityDataSize();
				}

				AudioManager.instance.PlaySwipe();
				mainCard.UpdateCardObjectsRepresentation();

				// The rescale takes 1 s with linear easing. In its callback the fade-in starts and
				// ShowCircularFocus runs at once, so the spotlight begins while the objects are
				// still fading in.
				mainCard.ScaleCardToShowAllBusinessObjects(true, 1, EaseType.LINEAR, () =>
				{
					// Tween smoothly the equities alpha:0 -> 1
					this._tweenService.StartNewTween(0f, 1f, 0.5f, EaseType.LINEAR, (float p_value) =>
					{
						mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.CASH, p_value);
						mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.SECURITY, p_value);
						mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, p_value);
					});

					ShowCircularFocus();
				});
			}

			/// <summary>
			/// Zooms the highlight on the first portfolio from radius 16 to 1.15. Once the zoom
			/// ends it shows two hints beside it, enables only that portfolio's collider and starts
			/// listening for taps.
			/// </summary>
			void ShowCircularFocus()
			{
				List<Portfolio> portfolioList = _frontView.GetMainCard().GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);
				(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
				_introModuleStrategy.RequestHideCircularFocus(true);

				_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(false);

				_introModuleStrategy.RequestFocusWithCircularTransition(portfolioList[0].transform.position, 16.0f, 1.15f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtWorldPosition("TUTORIAL_PORTFOLIO_PRESENTATION", false, 810.0f, portfolioList[0].transform.position + new Vector3(1.5f, 1.1f, 0), hintOptions);

					hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_PORTFOLIO_PRESENTATION_ACTION", "TUTORIAL_PORTFOLIO_PRESENTATION", false, 485.0f, HintManager.AlignmentType.NONE, hintOptions);

					portfolioList[0].SetColliderEnabled(true);
					_frontView.onTapMainCardBusinessObject += HandleTapPortfolioAction;
				});
			}

			/// <summary>
			/// Non-portfolio taps are ignored. The handler unsubscribes before the reverse zoom, so
			/// further taps during the 1.15 to 16 transition do nothing.
			/// </summary>
			void HandleTapPortfolioAction(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO)
				{
					_frontView.onTapMainCardBusinessObject -= HandleTapPortfolioAction;
					_introModuleStrategy.RequestFocusWithCircularTransition(p_businessObject.transform.position, 1.15f, 16.0f, () =>
					{
						p_businessObject.SetColliderEnabled(false);

						HintManager.instance.HideTargetHint("TUTORIAL_PORTFOLIO_PRESENTATION", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_PORTFOLIO_PRESENTATION_ACTION", HintManager.HintTransitionType.NONE);


						_introModuleStrategy.RequestHideCircularFocus(false);

						// Both timers count from the end of the zoom-out: the equities hint at 0.5
						// s and the action prompt with the tap-anywhere callback at 1.5 s, so taps
						// before 1.5 s are ignored.
						_tutorialEquitiesPresentationNodule = Timer.WaitSeconds(0.5f, () =>
						{
							HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.LEFT, true);

							HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_EQUITIES_PRESENTATION", false, 520.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.32f), hintOptions);
						});

						_tutorialEquitiesPresentationActionNodule = Timer.WaitSeconds(1.5f, () =>
						{
							HintOptions hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);

							HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_EQUITIES_PRESENTATION_ACTION", "TUTORIAL_EQUITIES_PRESENTATION", false, 485.0f, HintManager.AlignmentType.NONE, hintOptions);

							// The callback nulls itself before acting, so one mouse release
							// continues exactly once.
							_onTapAnywhereToCountinue = () =>
							{
								_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(true);
								_onTapAnywhereToCountinue = null;
								HandleTapAnywhere();
							};
						});
					});
				}
			}

			public override void Pause()
			{
				_tutorialEquitiesPresentationNodule?.Pause();
				_tutorialEquitiesPresentationActionNodule?.Pause();
			}

			public override void Resume()
			{
				_tutorialEquitiesPresentationNodule?.Resume();
				_tutorialEquitiesPresentationActionNodule?.Resume();
			}

			public override void Finish()
			{
				_tutorialEquitiesPresentationNodule?.Cancel();
				_tutorialEquitiesPresentationActionNodule?.Cancel();
			}

			/// <summary>
			/// A mouse-button-0 release anywhere triggers the continue callback, if one is armed.
			/// </summary>
			public override void AUpdate()
			{
				if (Input.GetMouseButtonUp(0))
				{
					_onTapAnywhereToCountinue?.Invoke();
				}
			}


			public override StepType GetStepType()
			{
				return StepType.EQUITIES_PRESENTATION;
			}

			/// <summary>
			/// The step change comes before the collider change; the card is shared, so the
			/// colliders still end up disabled while the next step runs.
			/// </summary>
			void HandleTapAnywhere()
			{
				AudioManager.instance.PlayTap();

				HintManager.instance.HideTargetHint("TUTORIAL_EQUITIES_PRESENTATION", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_EQUITIES_PRESENTATION_ACTION", HintManager.HintTransitionType.NONE);

				ChangeStep(StepType.SWIPE_TO_TIMEVIEW);

				_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);
			}

		}

		/// <summary>
		/// Resets the period slider to analysis-selected, trading-deactivated and shows the canvas.
		/// After 1.5 s it prompts a right swipe with an arrow hint. The swipe switches to the time
		/// perspective view and starts the card selection step. The rewind step also returns here.
		/// </summary>
		private class SwipeToTimeViewStep : StrategyStep
		{
			FrontView _frontView;
			TimerNode _tutorialSwipeToTimeviewNodule;
			TimerNode _tutorialSwipeToTimeviewActionNodule;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_frontView = (FrontView)p_view;

				_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);

				_tutorialSwipeToTimeviewNodule = Timer.WaitSeconds(0.5f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);

					HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_SWIPE_TO_TIMEVIEW", false, 1120.0f, new Vector2(CameraManager.instance.screenWidth * 0.1f, CameraManager.instance.screenHeight * 0.32f), hintOptions);
				});

				_tutorialSwipeToTimeviewActionNodule = Timer.WaitSeconds(1.5f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);

					HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_SWIPE_TO_TIMEVIEW_ACTION", "TUTORIAL_SWIPE_TO_TIMEVIEW", false, 810.0f, HintManager.AlignmentType.LEFT, hintOptions);

					hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
					// The arrow's placement is derived from screen size at 0.8% of width and 70%
					// of height, so it follows the resolution; its size is fixed.
					HintManager.instance.ShowNewCircleArrowHintAtScreenPosition("CIRCLE_ARROW", new Vector2(460.8f, 151.0f), 0.0f, new Vector2(CameraManager.instance.screenWidth * 0.008f, CameraManager.instance.screenHeight * 0.70f), hintOptions);

					// Lateral gestures are enabled only together with the swipe handler, and
					// Finish disables them again.
					_frontView.EnableLateralTriggersGestures(true);
					_frontView.onRightSwipeMainCard += HandleStrategyRightSwipe;
				});

				// Runs immediately, before either timer, so the canvas is already in its
				// analysis-only state when the hints appear.
				_frontView.ResetPeriodSliderData();
				_frontView.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
				_frontView.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
				_frontView.ShowCanvas(_frontView.GetMainCardPlayedSteps(), _frontView.GetMainCard().GetAnalysisFrequency(), false);
			}

			public override void Pause()
			{
				_tutorialSwipeToTimeviewNodule?.Pause();
				_tutorialSwipeToTimeviewActionNodule?.Pause();
			}

			public override void Resume()
			{
				_tutorialSwipeToTimeviewNodule?.Resume();
				_tutorialSwipeToTimeviewActionNodule?.Resume();
			}

			public override void Finish()
			{
				_tutorialSwipeToTimeviewNodule?.Cancel();
				_tutorialSwipeToTimeviewActionNodule?.Cancel();
				_frontView.onRightSwipeMainCard -= HandleStrategyRightSwipe;
				_frontView.EnableLateralTriggersGestures(false);
			}

			public override StepType GetStepType()
			{
				return StepType.SWIPE_TO_TIMEVIEW;
			}

			void HandleStrategyRightSwipe()
			{
				HintManager.instance.HideTargetHint("TUTORIAL_SWIPE_TO_TIMEVIEW", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_SWIPE_TO_TIMEVIEW_ACTION", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("CIRCLE_ARROW", HintManager.HintTransitionType.NONE);

				AudioManager.instance.PlaySwipe();

				// The time view shows the analysis start date and the analysis and trading end
				// dates; the next step begins only after the view change completes.
				ChangeView(View.ViewType.TIME_PERSPECTIVE_VIEW, () =>
				{
					ChangeStep(StepType.TIMEVIEW_SELECT_CARD);
				}
					, TimePerspectiveViewRules.CardSelectionRules.SELECT_AS
					, TimePerspectiveViewRules.ShowDatesRules.SHOWS_AS_AE_TE);
			}
		}

		/// <summary>
		/// Starts with the date slider locked and, after 2.5 s, unlocks it and asks the user to
		/// drag to the earliest environment date. A drag that ends on that date locks the slider
		/// and offers the select button; pressing it returns to the front view and starts playback.
		/// </summary>
		private class TimeViewSelectCardStep : StrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy;
			TimePerspectiveView _timePerspectiveView;
			TimerNode _tutorialTimeViewSelectCardTimer;
			TimerNode _tutorialTimeviewSelectCardActionNodule;
			TimerNode _tutorialTimeviewSelectCardAction2Nodule;
			TimePerspectiveView.SliderModeType _sliderModeType = TimePerspectiveView.SliderModeType.SELECT_EARLIEST_DATE;
			/// <summary>
			/// The earliest date as a "dd/MM/yyyy" string. Drag results are compared as text in the
			/// same format, so a match is decided to the day and the time of day is ignored.
			/// </summary>
			string _earliestEnvironmentDateString;

			public override void Pause()
			{
				_tutorialTimeViewSelectCardTimer?.Pause();
				_tutorialTimeviewSelectCardActionNodule?.Pause();
				_tutorialTimeviewSelectCardAction2Nodule?.Pause();
			}

			public override void Resume()
			{
				_tutorialTimeViewSelectCardTimer?.Resume();
				_tutorialTimeviewSelectCardActionNodule?.Resume();
				_tutorialTimeviewSelectCardAction2Nodule?.Resume();
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_timePerspectiveView = (TimePerspectiveView)p_view;

				_timePerspectiveView.GetFirstCard().SetBusinessObjectCollidersEnabled(false);
				_earliestEnvironmentDateString = _timePerspectiveView.GetMainCardData(false).timePeriodVO.GetEarliestEnvironmentDate().ToString("dd/MM/yyyy");

				_tutorialTimeViewSelectCardTimer = Timer.WaitSeconds(1.5f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_TIMEVIEW_SELECT_CARD", false, 790.0f, new Vector2(CameraManager.instance.screenWidth * 0.08f, CameraManager.instance.screenHeight * 0.8f), hintOptions);
				});

				_tutorialTimeviewSelectCardActionNodule = Timer.WaitSeconds(2.5f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);

					HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_TIMEVIEW_SELECT_CARD_ACTION", "TUTORIAL_TIMEVIEW_SELECT_CARD", false, 630.0f, HintManager.AlignmentType.LEFT, hintOptions);

					_timePerspectiveView.EnableDisableCanvasDateSliderHandler(true);

					_timePerspectiveView.ListenTimeSliderEvents();
					// Assigned with =, replacing any previous handler, while the drag-finish event
					// is added with +=.
					_timePerspectiveView.onSelectCardToChangeTimePeriod = HandleOnChangeTimePeriod;
					_timePerspectiveView.onSliderHandlerDragMoveCardsFinish += HandleDragMoveCardsFinish;

				});

				// Shows the canvas immediately but disables the slider handle and select button
				// and clears slider events, so nothing responds until the 2.5 s timer re-enables
				// them.
				_timePerspectiveView.ShowCanvas(_timePerspectiveView.GetMainCardData(false).timePeriodVO, _timePerspectiveView.GetTimePeriodsDictionary(), _timePerspectiveView.GetMainCardData(false).date, _sliderModeType);
				_timePerspectiveView.EnableDisableCanvasDateSliderHandler(false);
				_timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(false);								
				_timePerspectiveView.ClearTimeSliderEvents();
				_timePerspectiveView.CanvasSliderChangeReticleColorToDisabled();
			}

			/// <summary>
			/// Clears the select handler and re-enables both slider handles and the arrow
			/// indicator, so the time view is left in its normal state for later users.
			/// </summary>
			public override void Finish()
			{
				_tutorialTimeViewSelectCardTimer?.Cancel();
				_tutorialTimeviewSelectCardActionNodule?.Cancel();
				_tutorialTimeviewSelectCardAction2Nodule?.Cancel();

				_timePerspectiveView.onStrategyEnterSelectedPeriod = null;

				_timePerspectiveView.EnableDisableCanvasDateSliderHandler(true);
				_timePerspectiveView.EnableDisableCanvasLeftSliderHandler(true);
				_timePerspectiveView.SetCanvasSliderArrowIndicatorAlpha(1.0f);				
			}

			public override StepType GetStepType()
			{
				return StepType.TIMEVIEW_SELECT_CARD;
			}

			/// <summary>
			/// Keeps the time period table in step with the date of the card chosen for a period
			/// change.
			/// </summary>
			void HandleOnChangeTimePeriod(Card p_card)
			{
				_timePerspectiveView.UpdateTimePeriodsDict(p_card.GetCardDate());
			}

			/// <summary>
			/// Called by the time view when the select button is used after a successful drag. It
			/// hides the second prompt and the circle, then switches to the front view and starts
			/// analysis playback.
			/// </summary>
			void HandleEnterSelectedPeriod()
			{
				HintManager.instance.HideTargetHint("TUTORIAL_TIMEVIEW_SELECT_CARD_ACTION_2", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("CIRCLE_1", HintManager.HintTransitionType.NONE);

				_timePerspectiveView.HideCanvas();

				AudioManager.instance.PlayButton();

				ChangeView(View.ViewType.FRONT_VIEW, () =>
				{
					List<Equity> equities = _introModuleStrategy.GetListEquitiesFromFrontView();
					ChangeStep(StepType.FRONTVIEW_PLAYBACK);
				});
			}

			/// <summary>
			/// The drag position is rounded to the nearest whole environment step, so 3.6 becomes
			/// 4, and that step's date is formatted and compared with the earliest date.
			/// </summary>
			void HandleDragMoveCardsFinish(float p_step, TimePerspectiveView.SliderModeType p_sliderType)
			{
				if (_timePerspectiveView.GetMainCardData(false).timePeriodVO.GetDateForEnvironmentStep(Mathf.RoundToInt(p_step)).ToString("dd/MM/yyyy") == _earliestEnvironmentDateString)
				{
					_timePerspectiveView.SetCanvasSliderArrowIndicatorAlpha(0.0f);
					_timePerspectiveView.onStrategyEnterSelectedPeriod = HandleEnterSelectedPeriod;
					_timePerspectiveView.EnableDisableCanvasDateSliderHandler(false);
					_timePerspectiveView.EnableDisableCanvasLeftSliderHandler(false);
					_timePerspectiveView.EnableDisableCanvasSliderButtonSelectCard(true);
					_timePerspectiveView.ClearTimeSliderEvents();
					_timePerspectiveView.onSliderHandlerDragMoveCardsFinish -= HandleDragMoveCardsFinish;

					HintManager.instance.HideTargetHint("TUTORIAL_TIMEVIEW_SELECT_CARD", HintManager.HintTransitionType.NONE);
					HintManager.instance.HideTargetHint("TUTORIAL_TIMEVIEW_SELECT_CARD_ACTION", HintManager.HintTransitionType.NONE);


					// After 0.5 s the second prompt and a circle around the select button appear.
					// The circle hint uses the canvas camera so it lines up with the UI button.
					_tutorialTimeviewSelectCardAction2Nodule = Timer.WaitSeconds(0.5f, () =>
					{
						HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);

						HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_TIMEVIEW_SELECT_CARD_ACTION_2", false, 780.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.8f), hintOptions);

						hintOptions.SetCamera(_timePerspectiveView.GetCanvasCamera());
						HintManager.instance.ShowNewCircleOutlineHintAtRectTransform("CIRCLE_1", 100.0f, _timePerspectiveView.GetSelectButtonRectTransform(), hintOptions);

						_timePerspectiveView.ListenTimeSliderEvents();
					});
				}
				else
				{
					// Any other date keeps the arrow indicator visible, pointing toward where the
					// user should drag.
					_timePerspectiveView.SetCanvasSliderArrowIndicatorAlpha(1.0f);
				}
			}
		}
		/// <summary>
		/// Makes the play button and period HUD visible and enabled. It prompts a tap on play with
		/// an arrow hint beside the button, and on that tap selects the trading period and starts
		/// analysis playback.
		/// </summary>
		private class FrontViewTapPlayStep : StrategyStep
		{
			FrontView _frontView;
			TimerNode _tutorialTapPlayNodule;
			TimerNode _tutorialPlayActionNodule;
			public override void Pause()
			{
				_tutorialTapPlayNodule?.Pause();
				_tutorialPlayActionNodule?.Pause();
			}

			public override void Resume()
			{
				_tutorialTapPlayNodule?.Resume();
				_tutorialPlayActionNodule?.Resume();
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_frontView = (FrontView)p_view;
				_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);

				(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonVisibility(true);

				_frontView.InitializeCurrentPeriodType();
				(_frontView.canvas as FrontViewCanvas).SetTimePeriodHUDVisibility(true);

				(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

				_tutorialTapPlayNodule = Timer.WaitSeconds(0.5f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_TAP_PLAY", false, 1080.0f, new Vector2(CameraManager.instance.screenWidth * 0.1f, CameraManager.instance.screenHeight * 0.32f), hintOptions);
				});

				_tutorialPlayActionNodule = Timer.WaitSeconds(1.5f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
					// The extra 40 units of pivot spacing keep the arrow hint from overlapping the
					// play button it points at.
					hintOptions.SetPivotSpacing(40.0f);

					Canvas canvas = (_frontView.canvas as FrontViewCanvas).GetComponent<Canvas>();

					HintManager.instance.ShowNewRectangleArrowHintAtRectTransform("TUTORIAL_TAP_PLAY_ACTION", Vector2.left, 709.0f, (_frontView.canvas as FrontViewCanvas).GetPlaybackButtonRectTransform(), canvas.worldCamera, hintOptions);


					_frontView.onStrategyClickButtonPlay += HandleStrategyClickButtonPlay;
				});
			}

			public override void Finish()
			{
				_tutorialTapPlayNodule?.Cancel();
				_tutorialPlayActionNodule?.Cancel();
				_frontView.onStrategyClickButtonPlay -= HandleStrategyClickButtonPlay;
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_TAP_PLAY;
			}

			/// <summary>
			/// Hides both prompts and marks the trading period selected before handing over to the
			/// playback step.
			/// </summary>
			void HandleStrategyClickButtonPlay()
			{
				HintManager.instance.HideTargetHint("TUTORIAL_TAP_PLAY", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_TAP_PLAY_ACTION", HintManager.HintTransitionType.NONE);
				_frontView.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.SELECTED);
				ChangeStep(StepType.FRONTVIEW_PLAYBACK);
			}


		}

		/// <summary>
		/// Plays the analysis period forward. Once playback is running, tapping the card or the
		/// play button stops it, and dragging the period slider pauses and then resumes or finishes
		/// it. Dated instruction hints follow the card's current date.
		/// </summary>
		private class FrontViewPlaybackStep : StrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;

			/// <summary>
			/// Called on every card step change. -1 or the period's end step hides every date hint.
			/// Otherwise the card date is placed in one of the region's eight date brackets, and
			/// brackets 1 to 5 show the matching hint.
			/// </summary>
			void ShowHintByDate(float p_step)
			{
				if (p_step == -1 || p_step == _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep)
				{
					HideAllDateBasedHints();
					return;
				}

				DateTime[] datesForHints;
				// Any region other than "NA" uses the "IN" table.
				string market = _introModuleStrategy._isNARegion ? "NA" : "IN";
				if (market == "IN")
				{
					datesForHints = new DateTime[]
					{
							new DateTime(2012, 2, 24),
							new DateTime(2012, 4, 4),
							new DateTime(2012, 6, 1),
							new DateTime(2012, 9, 21),
							new DateTime(2012, 11, 30),
							new DateTime(2013, 2, 22),
							new DateTime(2013, 4, 18),
							new DateTime(2013, 7, 7)
					};
				}
				else
				{
					datesForHints = new DateTime[]
					{
							new DateTime(2014, 6, 20),
							new DateTime(2014, 8, 1),
							new DateTime(2014, 9, 3),
							new DateTime(2015, 1, 9),
							new DateTime(2015, 3, 6),
							new DateTime(2015, 6, 26),
							new DateTime(2015, 8, 21),
							new DateTime(2015, 10, 9)
					};
				}

				// timeBracket counts how many cutoff dates the current date has reached: the loop
				// stops at the first cutoff still in the future. A date between the second and
				// third cutoffs gives 2, and a date before the first gives 0.
				DateTime currentDate = _frontView.GetMainCard().GetCardDate();
				int timeBracket = 0;
				for (int i = 0; i < datesForHints.Length; i++)
				{
					if (currentDate.CompareTo(datesForHints[i]) < 0)
					{
						break;
					}
					timeBracket = i + 1;
				}

				// Brackets 6 to 8 fall through to default here, so whatever hint was last shown
				// stays. Those brackets belong to FrontViewTradingStep, which handles them with
				// its own 6 to 8 hints.
				switch (timeBracket)
				{
					case 0:
						HideAllDateBasedHints();
						break;
					case 1:
						HideAllDateBasedHintsExcept("TUTORIAL_DATE_BASED_HINT_1");
						// There is no last-state check in this step, so the show and destroy calls
						// repeat on every step change within a bracket.
						HintManager.instance.ShowNewInstructionHint("TUTORIAL_DATE_BASED_HINT_1", 800, HintManager.ColorType.GREEN);
						HintManager.instance.EnableDestroyHint("TUTORIAL_DATE_BASED_HINT_1", true);
						break;
					case 2:
						HideAllDateBasedHintsExcept("TUTORIAL_DATE_BASED_HINT_2");
						HintManager.instance.ShowNewInstructionHint("TUTORIAL_DATE_BASED_HINT_2", 680, HintManager.ColorType.GREEN);
						HintManager.instance.EnableDestroyHint("TUTORIAL_DATE_BASED_HINT_2", true);
						break;
					case 3:
						HideAllDateBasedHintsExcept("TUTORIAL_DATE_BASED_HINT_3");
						HintManager.instance.ShowNewInstructionHint("TUTORIAL_DATE_BASED_HINT_3", 900, HintManager.ColorType.GREEN);
						HintManager.instance.EnableDestroyHint("TUTORIAL_DATE_BASED_HINT_3", true);
						break;
					case 4:
						HideAllDateBasedHintsExcept("TUTORIAL_DATE_BASED_HINT_4");
						HintManager.instance.ShowNewInstructionHint("TUTORIAL_DATE_BASED_HINT_4", 850, HintManager.ColorType.GREEN);
						HintManager.instance.EnableDestroyHint("TUTORIAL_DATE_BASED_HINT_4", true);
						break;
					case 5:
						HideAllDateBasedHintsExcept("TUTORIAL_DATE_BASED_HINT_5");
						HintManager.instance.ShowNewInstructionHint("TUTORIAL_DATE_BASED_HINT_5", 900, HintManager.ColorType.GREEN);
						HintManager.instance.EnableDestroyHint("TUTORIAL_DATE_BASED_HINT_5", true);
						break;
					default:
						break;
				}
			}

			void HideAllDateBasedHints()
			{
				HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_1", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_2", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_3", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_4", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_5", HintManager.HintTransitionType.NONE);
			}

			/// <summary>
			/// Hides the four date hints in the 1 to 5 range other than p_exception; any other name
			/// hides nothing.
			/// </summary>
			void HideAllDateBasedHintsExcept(string p_exception)
			{
				switch (p_exception)
				{
					case "TUTORIAL_DATE_BASED_HINT_1":
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_2", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_3", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_4", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_5", HintManager.HintTransitionType.NONE);
						break;
					case "TUTORIAL_DATE_BASED_HINT_2":
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_1", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_3", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_4", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_5", HintManager.HintTransitionType.NONE);
						break;
					case "TUTORIAL_DATE_BASED_HINT_3":
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_2", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_1", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_4", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_5", HintManager.HintTransitionType.NONE);
						break;
					case "TUTORIAL_DATE_BASED_HINT_4":
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_2", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_3", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_1", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_5", HintManager.HintTransitionType.NONE);
						break;
					case "TUTORIAL_DATE_BASED_HINT_5":
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_2", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_3", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_4", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_1", HintManager.HintTransitionType.NONE);
						break;
					default:
						break;
				}
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				_frontView = (FrontView)p_view;
				// Subscribed before playback is requested, so the first step change already
				// updates the date hints.
				_frontView.onChangeStep += ShowHintByDate;

				_introModuleStrategy.onEnterPlayfoward?.Invoke();

				_frontView.SetMainCardGestureLocked(false);
				_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(false);

				(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonVisibility(true);
				(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

				(_frontView.canvas as FrontViewCanvas).SetTimePeriodHUDVisibility(true);
				// The slider stays locked until playback reports it has been arranged, and
				// HandlePlayforwardFinishArrange unlocks it.
				_frontView.EnablePeriodSliderBarInputs(false, true);

				// The first callback runs when playback reaches the end, and the second once
				// playback is set up and running.
				_frontView.AttemptToStartPlayForward
				(
					() =>
					{
						HandlePlayforwardFinished();
					},
					() => { HandlePlayforwardFinishArrange(); }
				);

				_frontView.onPeriodSliderStartDragging += HandleOnPeriodSliderStartDragging;
				_frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
			}

			/// <summary>
			/// Locks the slider and shows the analysis-complete overlay for 1 s. It then restores
			/// the play button, raises onExitPlayfoward and moves to the open-position step.
			/// </summary>
			void HandlePlayforwardFinished()
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.CENTER, false);
				HintManager.instance.ShowNewRectangleHintAtWorldPosition("EXPLANATION_ANALYSIS_COMPLETE", true, 1050.0f, Vector3.zero, hintOptions);
				Timer.WaitSeconds(1.0f, () =>
				{
					HintManager.instance.HideTargetHint("EXPLANATION_ANALYSIS_COMPLETE", HintManager.HintTransitionType.NONE);

					(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
					(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
					_introModuleStrategy.onExitPlayfoward?.Invoke();
					ChangeStep(StepType.FRONTVIEW_WAIT_OPEN_POSITION);
				});
			}

			/// <summary>
			/// Runs each time playback is arranged. Stopping playback is wired only here, so a tap
			/// before playback is running cannot jump to the stopped step.
			/// </summary>
			void HandlePlayforwardFinishArrange()
			{
				_frontView.onTapMainCard += HandleonStrategyTapMainCardStopPlayback;
				_frontView.onStrategyClickButtonPlay += HandleonStrategyTapMainCardStopPlayback;
				(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);
				(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
				_frontView.EnablePeriodSliderBarInputs(true, true);
			}

			public override void Finish()
			{
				HideAllDateBasedHints();
				_frontView.onTapMainCard -= HandleonStrategyTapMainCardStopPlayback;
				_frontView.onStrategyClickButtonPlay -= HandleonStrategyTapMainCardStopPlayback;
				_frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
				_frontView.onChangeStep -= ShowHintByDate;
			}

			void HandleonStrategyTapMainCardStopPlayback()
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);
				ChangeStep(StepType.FRONTVIEW_PLAYBACK_STOPPED);
			}

			/// <summary>
			/// Starting a slider drag halts playback with no completion action; the real decision
			/// is made when the drag ends.
			/// </summary>
			void HandleOnPeriodSliderStartDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				_frontView.StopPlayforward(null, false);
			}

			/// <summary>
			/// The stop handlers are removed before anything else, because the restart path below
			/// subscribes them again through HandlePlayforwardFinishArrange, which would otherwise
			/// leave them attached twice.
			/// </summary>
			void HandleOnPeriodSliderStopDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				this._frontView.onTapMainCard -= HandleonStrategyTapMainCardStopPlayback;
				this._frontView.onStrategyClickButtonPlay -= HandleonStrategyTapMainCardStopPlayback;

				_frontView.StopPlayforward(() =>
				{
					float playUntilThisStep = this._frontView.GetMainCard().GetCardCurrentStepInPeriod();
					// The analysis length in steps, endStep minus startStep. If the period runs
					// from step 0 to 250 and the drag ends on step 250, playback is finished; any
					// earlier step restarts it.
					float playUntilStepForAnalysis = this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;
					if (playUntilThisStep == playUntilStepForAnalysis)
					{
						this._frontView.StopPlayforward(() =>
						{
							HandlePlayforwardFinished();
						}, false);
					}
					else
					{
						this._frontView.AttemptToStartPlayForward(
							() =>
							{
								HandlePlayforwardFinished();
							},
							() =>
							{
								HandlePlayforwardFinishArrange();
							});
					}
				}, false);
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_PLAYBACK;
			}
		}
		/// <summary>
		/// Entered when analysis playback is stopped. It halts playback and, unless the card
		/// already sits on the analysis end date, lets the user resume with play, inspect
		/// securities through info cards, or scrub with the slider. _frontView and _frontViewCanvas
		/// come from the base class.
		/// </summary>
		private class FrontViewPlaybackStopedStep : FrontViewStrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy => this._strategy as IntroductoryModuleStrategy;
			TimerNode _timerNodule;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);
				_introModuleStrategy.onStopPlayForward?.Invoke();

				// The date check runs inside the stop callback, so it sees the card's position
				// after playback has fully stopped.
				this._frontView.StopPlayforward(() =>
				{
					//Test if it's stopped in the finish date
					DateTime finishDate = this._frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS].currentPeriod.endDate;
					DateTime currentDate = this._frontView.GetMainCard().GetCardDate();

					// Dates are compared exactly, so the step counts as finished only if the card
					// date equals the analysis end date.
					if (currentDate == finishDate)
					{
						HandlePlayforwardFinished();
					}
					else
					{
						this._frontView.onStrategyClickButtonPlay += HandleonStrategyTapPlayButtonResumePlayback;
						this._frontView.onTapMainCardBusinessObject += this.HandleonTapMainCardBusinessObjectWithoutTransations;
						this._frontView.onFinishedCloseInfoCard += this.HandleCloseInfoCard;
						_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
						_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);

						this._frontView.onPeriodSliderStopDragging += this.HandleOnPeriodSliderStopDragging;
						this._frontView.EnablePeriodSliderBarInputs(true, true);
					}
				}, false);

			}

			public override void Resume()
			{
				this._timerNodule?.Resume();
			}

			public override void Pause()
			{
				this._timerNodule?.Pause();
			}

			public override void Finish()
			{
				this._timerNodule?.Cancel();
				_frontView.onStrategyClickButtonPlay -= HandleonStrategyTapPlayButtonResumePlayback;
				_frontView.onTapMainCardBusinessObject -= this.HandleonTapMainCardBusinessObjectWithoutTransations;
				_frontView.onFinishedCloseInfoCard -= this.HandleCloseInfoCard;
				_frontView.onPeriodSliderStopDragging -= this.HandleOnPeriodSliderStopDragging;
			}

			/// <summary>
			/// Unlike the playback step's version, the 1 s timer is stored in _timerNodule, so
			/// Pause, Resume and Finish can reach it.
			/// </summary>
			void HandlePlayforwardFinished()
			{
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.CENTER, false);
				HintManager.instance.ShowNewRectangleHintAtWorldPosition("EXPLANATION_ANALYSIS_COMPLETE", true, 1050.0f, Vector3.zero, hintOptions);
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);

				this._timerNodule = Timer.WaitSeconds(1.0f, () =>
				{
					HintManager.instance.HideTargetHint("EXPLANATION_ANALYSIS_COMPLETE", HintManager.HintTransitionType.NONE);
					_introModuleStrategy.onExitPlayfoward?.Invoke();
					this.ChangeStep(StepType.FRONTVIEW_WAIT_OPEN_POSITION);
				});
			}

			/// <summary>
			/// Turns the background volume back up and returns to the playback step, which starts
			/// playback again.
			/// </summary>
			void HandleonStrategyTapPlayButtonResumePlayback()
			{
				AudioManager.instance.TurnUpBackgroundVolume();
				ChangeStep(StepType.FRONTVIEW_PLAYBACK);
			}

			/// <summary>
			/// Portfolio taps are ignored. A security opens its info card with transactions
			/// disabled, and the play button and slider are locked until the card closes.
			/// </summary>
			void HandleonTapMainCardBusinessObjectWithoutTransations(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectData().businessObjectType == BusinessObject.BusinessObjectType.PORTFOLIO)
					return;

				(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_frontView.EnablePeriodSliderBarInputs(false, true);

				_introModuleStrategy.onDIMBackgroundShow.Invoke(false);
				this.OpenInfoCardForBusinessObject(p_businessObject, false);
			}

			/// <summary>
			/// Reverses the locks applied when the info card opened.
			/// </summary>
			void HandleCloseInfoCard(InfoCard.InfoCardType p_type)
			{
				_introModuleStrategy.onDIMBackgroundShow.Invoke(true);
				_frontView.EnablePeriodSliderBarInputs(true, true);
				(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
			}

			/// <summary>
			/// Locks the button while playback settles. If the slider was released on the last
			/// analysis step the period finishes; otherwise the button is re-enabled showing PLAY.
			/// </summary>
			void HandleOnPeriodSliderStopDragging(float p_percentage, TimePeriodType p_timePeriodType)
			{
				(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);

				this._frontView.StopPlayforward(() =>
				{
					float playUntilThisStep = this._frontView.GetMainCard().GetCardCurrentStepInPeriod();
					float playUntilStepForAnalysis = this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;
					if (playUntilThisStep == playUntilStepForAnalysis)
					{
						HandlePlayforwardFinished();
					}
					else
					{
						(_frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
						(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
					}
				}, false);
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_PLAYBACK_STOPPED;
			}
		}

		/// <summary>
		/// After analysis ends, rescales the card to show all objects. It then explains opening a
		/// position and outlines every security, and the first security tap opens its info card
		/// with transactions and moves to the transaction popup step.
		/// </summary>
		private class FrontViewWaitOpenPositionStep : FrontViewStrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy => this._strategy as IntroductoryModuleStrategy;
			List<string> _listCircleHints = new List<string>();

			TimerNode _tutorialWaitOpenPositionNodule;
			TimerNode _tutorialWaitOpenPositionActionNodule;
			Action _onTapAnywhereToContinue;

			public override void Pause()
			{
				_tutorialWaitOpenPositionNodule?.Pause();
				_tutorialWaitOpenPositionActionNodule?.Pause();
			}

			public override void Resume()
			{
				_tutorialWaitOpenPositionNodule?.Resume();
				_tutorialWaitOpenPositionActionNodule?.Resume();
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);
				this._frontView.GetMainCard().SetBusinessObjectCollidersEnabled(false);
				this._frontView.EnablePeriodSliderBarInputs(false, true);
				// All hints and subscriptions are set inside the rescale callback, so they are
				// placed against the card's final scale.
				this._frontView.ScaleCardToShowAllBusinessObjects(true, () =>
				{
					this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
					this._frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);

					_tutorialWaitOpenPositionNodule = Timer.WaitSeconds(0.5f, () =>
					{
						HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
						HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_WAIT_OPEN_POSITION", false, 760.0f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.6f), hintOptions);
					});

					// The same field is reused for the nested 2 s timer, so at most one of the two
					// timers is held and Finish cancels whichever is current. The outline hints
					// therefore appear 4 s after the rescale ends.
					_tutorialWaitOpenPositionActionNodule = Timer.WaitSeconds(2.0f, () =>
					{
						HintOptions hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
						HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_WAIT_OPEN_POSITION_ACTION", "TUTORIAL_WAIT_OPEN_POSITION", false, 640.0f, HintManager.AlignmentType.NONE, hintOptions);

						this._frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);

						// Removing before adding keeps exactly one subscription for each handler.
						this._frontView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
						this._frontView.onTapMainCardBusinessObject += HandleStrategyTapMainCardBusinessObject;

						// Rescaling the card moves the securities on screen, so the outline hints
						// are re-fitted on every scale change.
						this._frontView.GetMainCard().onChangeScale -= HandleOnChangeCardScale;
						this._frontView.GetMainCard().onChangeScale += HandleOnChangeCardScale;

						_tutorialWaitOpenPositionActionNodule = Timer.WaitSeconds(2.0f, () =>
						{
							this.ShowSecurityOutlineHints();
						});
					});
				});
			}

			public override void Finish()
			{
				_tutorialWaitOpenPositionNodule?.Cancel();
				_tutorialWaitOpenPositionActionNodule?.Cancel();

				this._frontView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
				this._frontView.GetMainCard().onChangeScale -= HandleOnChangeCardScale;

				// Hides every outline hint this step created and empties the key list, so a later
				// ShowSecurityOutlineHints call would build them again.
				if (this._listCircleHints.Count > 0)
				{
					for (int i = 0; i < this._listCircleHints.Count; i++)
					{
						HintManager.instance.HideTargetHint(this._listCircleHints[i], HintManager.HintTransitionType.NONE);
					}

					this._listCircleHints.Clear();
				}
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_WAIT_OPEN_POSITION;
			}

			public override void AUpdate()
			{
				if (Input.GetMouseButtonUp(0))
				{
					_onTapAnywhereToContinue?.Invoke();
				}
			}

			/// <summary>
			/// Resizes and repositions each outline hint to match the current camera. The camera's
			/// world width is orthographicSize × aspect × 2 and its height is width ÷ aspect, which
			/// is 2 × orthographicSize. For example, size 5 at 1920×1080 gives a width of about
			/// 17.78 and a height of 10, so the ratios are about 0.0325 and 0.05775.
			/// </summary>
			void UpdateAllOutlineHintRepresentation()
			{
				if (this._listCircleHints.Count > 0)
				{
					//Update size and position
					List<Security> securities = this._frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);

					Vector2 hintManagerDimensions = HintManager.instance.GetHintManagerDimensions();

					float cameraWidth = Camera.main.orthographicSize * ((float)CameraManager.instance.screenWidth / (float)CameraManager.instance.screenHeight) * 2;
					float cameraHeight = (cameraWidth / ((float)CameraManager.instance.screenWidth / (float)CameraManager.instance.screenHeight));

					float uiWidthRatio = 0.5775f / cameraWidth;
					float uiHeightRatio = 0.5775f / cameraHeight;

					// The width shrinks by the width ratio and the height is 80% of the hint area
					// minus the height ratio. With a 1000×800 area and the ratios above, that is
					// about 967.5 by 640 − 46.2 = 593.8.
					Vector2 hintScale = new Vector2((hintManagerDimensions.x - (hintManagerDimensions.x * uiWidthRatio)), (hintManagerDimensions.y * 0.8f) - (hintManagerDimensions.y * uiHeightRatio));
					Vector2 circlePositionOffset = new Vector2(-(hintManagerDimensions.x * uiWidthRatio) / 2.0f, -(hintManagerDimensions.y * uiHeightRatio) / 2.0f);

					// Hint i is paired with security i, so the key list must be in the card's
					// security order and at least as long as the security list.
					for (int i = 0; i < securities.Count; i++)
					{
						HintManager.instance.GetHint<HintCircleOutline>(this._listCircleHints[i]).UpdateGraphicsRenderingSize(new Vector3(hintScale.x, hintScale.y, 1));
						HintManager.instance.GetHint<HintCircleOutline>(this._listCircleHints[i]).UpdateGraphicsRenderingPosition(new Vector3(circlePositionOffset.x, circlePositionOffset.y));
						HintManager.instance.SetHintWorldPosition(this._listCircleHints[i], securities[i].transform.position);
					}
				}
			}

			void HandleOnChangeCardScale(Vector2 p_minScale, Vector2 p_maxScale)
			{
				UpdateAllOutlineHintRepresentation();
			}

			/// <summary>
			/// Only securities react. The step clears its hints, locks the slider, opens the info
			/// card with transactions enabled and moves on; the next step then waits for that card
			/// to close.
			/// </summary>
			void HandleStrategyTapMainCardBusinessObject(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
				{
					HintManager.instance.HideTargetHint("TUTORIAL_WAIT_OPEN_POSITION", HintManager.HintTransitionType.NONE);
					HintManager.instance.HideTargetHint("TUTORIAL_WAIT_OPEN_POSITION_ACTION", HintManager.HintTransitionType.NONE);

					if (this._listCircleHints.Count > 0)
					{
						for (int i = 0; i < this._listCircleHints.Count; i++)
						{
							HintManager.instance.HideTargetHint(this._listCircleHints[i], HintManager.HintTransitionType.NONE);
						}

						this._listCircleHints.Clear();
					}

					_frontView.EnablePeriodSliderBarInputs(false, true);


					_introModuleStrategy.onDIMBackgroundShow.Invoke(false);
					this.OpenInfoCardForBusinessObject(p_businessObject, true);

					this.ChangeStep(StepType.FRONTVIEW_POPUP_TRANSACTION);
				}
			}

			/// <summary>
			/// Hides only the main explanation and leaves the action hint showing. Outlines are
			/// created once: the count guard skips the loop if any already exist.
			/// </summary>
			void ShowSecurityOutlineHints()
			{
				HintManager.instance.HideTargetHint("TUTORIAL_WAIT_OPEN_POSITION", HintManager.HintTransitionType.NONE);

				if (this._listCircleHints.Count < 1)
				{
					List<Security> securities = this._frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);

					HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);

					Vector2 hintManagerDimensions = HintManager.instance.GetHintManagerDimensions();
					// Width shrinks by about 3.75%. Height is cut to 80% and then by a further
					// 6.25%, which leaves 75%. A 1000×800 area becomes about 962.5×600.
					hintManagerDimensions.x = hintManagerDimensions.x - (hintManagerDimensions.x * 0.037520662f);
					hintManagerDimensions.y = hintManagerDimensions.y - (hintManagerDimensions.y * 0.2f);
					hintManagerDimensions.y = hintManagerDimensions.y - (hintManagerDimensions.y * 0.0625f);
					for (int i = 0; i < securities.Count; i++)
					{
						string key = "CIRCLE_OUTLINE_" + i;
						HintManager.instance.ShowNewCircleOutlineHintAtWorldPosition(key, 300.0f, securities[i].transform.position, hintOptions);
						this._listCircleHints.Add(key);

						HintManager.instance.GetHint<HintCircleOutline>(this._listCircleHints[i]).UpdateGraphicsRenderingSize(new Vector3(hintManagerDimensions.x, hintManagerDimensions.y, 1));
						// The offset is built from the already-shrunk size. With 962.5×600 it is
						// about (-18.06, -18.75), half of each shrink applied again.
						HintManager.instance.GetHint<HintCircleOutline>(this._listCircleHints[i]).UpdateGraphicsRenderingPosition(new Vector3(-(hintManagerDimensions.x * 0.037520662f) / 2.0f, -(hintManagerDimensions.y * 0.0625f) / 2.0f, 0.0f));
					}
				}
			}
		}

		/// <summary>
		/// Waits while the security's info card is open, pointing at its transaction controls with
		/// two arrow hints. When the card closes, it moves to the trading wait step if a position
		/// now exists; otherwise it stays so another security can be tried.
		/// </summary>
		private class FrontViewPopupTransactionStep : FrontViewStrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy => this._strategy as IntroductoryModuleStrategy;
			TimerNode _timerHint;
			public override void Pause()
			{
				this._timerHint?.Pause();
			}

			public override void Resume()
			{
				this._timerHint?.Resume();
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);

				ShowHints();

				// Card input is disabled while the info card is open; closing the card turns it
				// back on.
				this._frontView.EnableInputs(false);

				this._frontView.onTapMainCardBusinessObject += HandleStrategyTapMainCardBusinessObject;
				this._frontView.onFinishedCloseInfoCard += HandleOnStrategyCloseSecurityInfoCard;
				this._frontView.onStartCloseInfoCard += HandleStrategyStartCloseInfoCard;
			}

			public override void Finish()
			{
				_timerHint?.Cancel();

				this._frontView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
				this._frontView.onFinishedCloseInfoCard -= HandleOnStrategyCloseSecurityInfoCard;
				this._frontView.onStartCloseInfoCard -= HandleStrategyStartCloseInfoCard;
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_POPUP_TRANSACTION;
			}


			/// <summary>
			/// Each call schedules both arrow hints 1 s ahead at fixed world positions and stores
			/// the timer so the closing handler can cancel it.
			/// </summary>
			void ShowHints()
			{
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.LEFT, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.TOP_LEFT, true);

				this._timerHint = Timer.WaitSeconds(1.0f, () =>
				{
					HintManager.instance.ShowNewRectangleArrowHintAtWorldPosition("TUTORIAL_POPUP_TRANSACTION_ACTION", Vector2.right, 750.0f, new Vector3(1.65f, 1.42f, 0.0f), hintOptions);
					HintManager.instance.ShowNewRectangleArrowHintAtWorldPosition("TUTORIAL_POPUP_TRANSACTION_ACTION_2", Vector2.right, 750.0f, new Vector3(1.65f, -1.05f, 0.0f), hintOptions);
				});
			}

			/// <summary>
			/// Reopening another security's info card shows the arrow hints again for that card.
			/// </summary>
			void HandleStrategyTapMainCardBusinessObject(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
				{
					_introModuleStrategy.onDIMBackgroundShow.Invoke(false);
					this.OpenInfoCardForBusinessObject(p_businessObject, true);
					ShowHints();
				}
			}

			void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);

				// Any position at all counts. The check runs after the card has finished closing,
				// so a transaction made in the card is already reflected.
				if (this._frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count > 0)
				{
					this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
					ChangeStep(StepType.FRONTVIEW_WAIT_TRADING);
					_introModuleStrategy.onDIMBackgroundShow.Invoke(true);
				}
				else
				{
					_frontView.EnableInputs(_introModuleStrategy.inputsEnabled);
					this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
					_introModuleStrategy.onDIMBackgroundShow.Invoke(true);
				}
			}

			/// <summary>
			/// Runs as closing begins: it hides the arrows and cancels a pending hint timer before
			/// the card finishes closing.
			/// </summary>
			void HandleStrategyStartCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				_frontView.EnableInputs(true);
				_timerHint?.Cancel();

				_frontView.EnablePeriodSliderBarInputs(false, true);
				HintManager.instance.HideTargetHint("TUTORIAL_POPUP_TRANSACTION_ACTION", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_POPUP_TRANSACTION_ACTION_2", HintManager.HintTransitionType.NONE);
			}
		}

		/// <summary>
		/// Spotlights the new position and, after it is tapped, invites the user to press play to
		/// start the trading period. Securities can still be inspected in between. A continue arrow
		/// points at the play button after a tap anywhere or after 10 seconds.
		/// </summary>
		private class FrontViewWaitTradingStep : FrontViewStrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy => this._strategy as IntroductoryModuleStrategy;
			TimerNode _tutorialWaitTradingPortfolioNodule;
			TimerNode _tutorialWaitTradingPortfolioActionNodule;
			TimerNode _tutorialPositionNodule;
			TimerNode _tutorialWaitTrading;
			TimerNode _tutorialWaitTradingAction;
			Action _onTapAnywhereToContinue;

			public override void Pause()
			{
				_tutorialWaitTradingPortfolioNodule?.Pause();
				_tutorialWaitTradingPortfolioActionNodule?.Pause();
				_tutorialPositionNodule?.Pause();
				_tutorialWaitTrading?.Pause();
				_tutorialWaitTradingAction?.Pause();
			}

			public override void Resume()
			{
				_tutorialWaitTradingPortfolioNodule?.Resume();
				_tutorialWaitTradingPortfolioActionNodule?.Resume();
				_tutorialPositionNodule?.Resume();
				_tutorialWaitTrading?.Resume();
				_tutorialWaitTradingAction?.Resume();
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);

				// The play button stays disabled until the position has been tapped and the
				// spotlight released.
				this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);

				this._frontView.ScaleCardToShowAllBusinessObjects(true, () =>
				{
					var portfolioList = this._frontView.GetMainCard().GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);

					// Portfolio colliders are off during the spotlight so the only tappable target
					// is the position, and they are turned back on after it.
					for (int i = 0; i < portfolioList.Count; i++)
					{
						portfolioList[i].SetColliderEnabled(false);
					}

					_tutorialWaitTradingPortfolioNodule = Timer.WaitSeconds(0.5f, () =>
					{
						// Reads element [0]; the previous step advances only once at least one
						// position exists.
						var positionList = this._frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
						(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);

						_introModuleStrategy.RequestHideCircularFocus(true);

						// Gestures are locked while the spotlight is on, so the card cannot be
						// dragged out from under it.
						this._frontView.SetMainCardGestureLocked(true);
						_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(false);

						_introModuleStrategy.RequestFocusWithCircularTransition(positionList[0].transform.position, 16.0f, 1.15f, () =>
						{
							HintOptions hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
							HintManager.instance.ShowNewRectangleHintAtWorldPosition("TUTORIAL_WAIT_TRADING_PORTFOLIO", false, 810.0f, positionList[0].transform.position + new Vector3(1.5f, 0.0f, 0), hintOptions);
						});
					});

					// This timer runs at 2 s from the rescale, alongside the 0.5 s one, so the
					// action prompt can appear before or after the zoom completes.
					_tutorialWaitTradingPortfolioActionNodule = Timer.WaitSeconds(2.0f, () =>
					{
						var positionList = this._frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);

						HintOptions hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
						HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_WAIT_TRADING_POSITION_ACTION", "TUTORIAL_WAIT_TRADING_PORTFOLIO", false, 550.0f, HintManager.AlignmentType.LEFT, hintOptions);

						this._frontView.onTapMainCardBusinessObject += HandleStrategyTapPosition;

						positionList[0].SetColliderEnabled(true);
					});

				});
			}

			public override void Finish()
			{
				_tutorialWaitTrading?.Cancel();
				_tutorialWaitTradingAction?.Cancel();
				_tutorialWaitTradingPortfolioNodule?.Cancel();
				_tutorialWaitTradingPortfolioActionNodule?.Cancel();
				_tutorialPositionNodule?.Cancel();

				this._frontView.onStrategyClickButtonPlay -= HandleStrategyClickButtonPlay;
				this._frontView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
				this._frontView.onFinishedCloseInfoCard -= HandleStrategyCloseSecurityInfoCard;
				this._frontView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
				this._frontView.onTapMainCardBusinessObject -= HandleStrategyTapPosition;
			}

			/// <summary>
			/// Only a POSITION tap counts. It unsubscribes at once so the zoom-out starts only
			/// once, then arms the trading prompts through HandleStrategyTapMainCard.
			/// </summary>
			void HandleStrategyTapPosition(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION)
				{
					this._frontView.onTapMainCardBusinessObject -= HandleStrategyTapPosition;
					HandleStrategyTapMainCard();

					// After zooming back out from 1.15 to 16, it restores gestures, the login
					// option, the play button and the portfolio colliders.
					_introModuleStrategy.RequestFocusWithCircularTransition(p_businessObject.transform.position, 1.15f, 16.0f, () =>
					{

						this._frontView.SetMainCardGestureLocked(false);
						_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(true);
						_introModuleStrategy.RequestHideCircularFocus(false);
						(_frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
						this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

						var portfolioList = this._frontView.GetMainCard().GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);

						for (int i = 0; i < portfolioList.Count; i++)
						{
							portfolioList[i].SetColliderEnabled(true);
						}
					});
				}
			}

			public override void AUpdate()
			{
				if (Input.GetMouseButtonUp(0))
				{
					_onTapAnywhereToContinue?.Invoke();
				}
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_WAIT_TRADING;
			}

			/// <summary>
			/// Opening a security cancels the pending continue arrow and tap-anywhere callback.
			/// HandleStrategyCloseSecurityInfoCard arms them again when the card closes.
			/// </summary>
			void HandleStrategyTapMainCardBusinessObject(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
				{
					_onTapAnywhereToContinue = null;
					_tutorialWaitTradingAction.Cancel();

					HintManager.instance.HideTargetHint("TUTORIAL_WAIT_TRADING", HintManager.HintTransitionType.NONE);
					HintManager.instance.HideTargetHint("TUTORIAL_WAIT_TRADING_ACTION", HintManager.HintTransitionType.NONE);

					_introModuleStrategy.onDIMBackgroundShow.Invoke(false);
					this.OpenInfoCardForBusinessObject(p_businessObject, true);
					this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				}
			}

			/// <summary>
			/// After an info card closes, the play button is enabled only if a position exists, and
			/// the trading prompt and its continue arrow are re-armed.
			/// </summary>
			void HandleStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);

				if (this._frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count > 0)
				{
					this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
				}
				else
				{
					this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				}

				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
				HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_WAIT_TRADING", false, 800f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.32f), hintOptions);

				// The tap callback and the 10 s timer race. A tap cancels the timer and the timer
				// clears the tap callback, so the arrow is shown once either way.
				_onTapAnywhereToContinue = () =>
				{
					_onTapAnywhereToContinue = null;
					_tutorialWaitTradingAction?.Cancel();
					HandleShowContinueArrow();
				};

				_tutorialWaitTradingAction = Timer.WaitSeconds(10, () =>
				{
					_onTapAnywhereToContinue = null;
					HandleShowContinueArrow();
				});
			}

			/// <summary>
			/// Places the arrow left of the play button with 40 units of spacing, using the
			/// canvas's camera so it lines up with the button.
			/// </summary>
			void HandleShowContinueArrow()
			{
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
				hintOptions.SetPivotSpacing(40.0f);
				Canvas canvas = (_frontView.canvas as FrontViewCanvas).GetComponent<Canvas>();

				HintManager.instance.ShowNewRectangleArrowHintAtRectTransform("TUTORIAL_WAIT_TRADING_ACTION", Vector2.left, 1064.0f, (_frontView.canvas as FrontViewCanvas).GetPlaybackButtonRectTransform(), canvas.worldCamera, hintOptions);
			}

			/// <summary>
			/// Switches the period states before the step change so the trading step starts with
			/// trading selected; the hint hides still run after ChangeStep returns.
			/// </summary>
			void HandleStrategyClickButtonPlay()
			{
				_frontView.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.DEACTIVATED);
				_frontView.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.SELECTED);
				ChangeStep(StepType.FRONTVIEW_TRADING);
				HintManager.instance.HideTargetHint("TUTORIAL_WAIT_TRADING", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_WAIT_TRADING_ACTION", HintManager.HintTransitionType.NONE);
			}

			/// <summary>
			/// Hides the spotlight hints and, 1 s later, shows the trading prompt, arms the tap/10
			/// s race and subscribes play, security and close-card handlers. It also re-enables
			/// every card collider.
			/// </summary>
			void HandleStrategyTapMainCard()
			{
				AudioManager.instance.PlayTap();

				HintManager.instance.HideTargetHint("TUTORIAL_WAIT_TRADING_PORTFOLIO", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_WAIT_TRADING_POSITION_ACTION", HintManager.HintTransitionType.NONE);


				_tutorialPositionNodule = Timer.WaitSeconds(1, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtScreenPosition("TUTORIAL_WAIT_TRADING", false, 800f, new Vector2(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.32f), hintOptions);

					_onTapAnywhereToContinue = () =>
					{
						_onTapAnywhereToContinue = null;
						_tutorialWaitTradingAction?.Cancel();
						HandleShowContinueArrow();
					};

					_tutorialWaitTradingAction = Timer.WaitSeconds(10, () =>
					{
						_onTapAnywhereToContinue = null;
						HandleShowContinueArrow();
					});


					_frontView.onStrategyClickButtonPlay += HandleStrategyClickButtonPlay;
					_frontView.onTapMainCardBusinessObject += HandleStrategyTapMainCardBusinessObject;
					_frontView.onFinishedCloseInfoCard += HandleStrategyCloseSecurityInfoCard;
					_frontView.GetMainCard().SetBusinessObjectCollidersEnabled(true);

				});
			}

		}

		/// <summary>
		/// Plays the trading period forward, showing the one-time rebasing explanation and the
		/// trading date hints 6 to 8. Tapping the card or the play button stops playback into the
		/// stopped step. Releasing the slider on the trading end date finishes the period.
		/// </summary>
		private class FrontViewTradingStep : StrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			/// <summary>
			/// The last date bracket acted on. It starts at 0, so hints change only when the
			/// bracket changes.
			/// </summary>
			int _lastState = 0;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				this._introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				this._frontView = (FrontView)p_view;
				this._frontView.EnablePeriodSliderBarInputs(false, true);
				(this._frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);

				_frontView = (FrontView)p_view;
				_frontView.onChangeStep += ShowHintByDate;

				this._introModuleStrategy.onEnterPlayfoward?.Invoke();

				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.CENTER, false);
				// The overlay appears before playback starts and is hidden, with the flag set,
				// once playback is arranged.
				if (!this._introModuleStrategy._rebasingMessageAlreadySeen)
				{
					HintManager.instance.ShowNewRectangleHintAtWorldPosition("EXPLANATION_REBASING_0", true, 1050.0f, Vector3.zero, hintOptions);
				}

				this.AttemptToStartPlayforward();

			}

			/// <summary>
			/// Locks the slider until playback is arranged, then unlocks it and switches the play
			/// button to PAUSE. It wires the stop and drag handlers and blocks the login option. It
			/// is called again after a drag, so the handlers are always removed first in
			/// HandleOnPeriodSliderStopDragging.
			/// </summary>
			void AttemptToStartPlayforward()
			{
				this._frontView.EnablePeriodSliderBarInputs(false, true);
				this._frontView.AttemptToStartPlayForward(() =>
				{
					this.HandleFinishPlayforward();
				},
				() =>
				{
					this._frontView.EnablePeriodSliderBarInputs(true, true);
					(this._frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);
					(this._frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

					this._frontView.onStrategyClickButtonPlay += HandleonStrategyTapMainCardStopTrade;
					this._frontView.onTapMainCard += HandleonStrategyTapMainCardStopTrade;
					this._frontView.onPeriodSliderStartDragging += HandleOnPeriodSliderStartDragging;
					this._frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;

					this._introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(false);

					// The flag lives on the strategy, so a later pass through this step, after a
					// stop or a rewind, skips the explanation.
					if (!this._introModuleStrategy._rebasingMessageAlreadySeen)
					{
						this._introModuleStrategy.SetRebasingToZeroHintAsSeen(true);
						HintManager.instance.HideTargetHint("EXPLANATION_REBASING_0", HintManager.HintTransitionType.NONE);
					}
				});
			}

			public override void Finish()
			{
				HideAllDateBasedHints();
				this._frontView.onStrategyClickButtonPlay -= HandleonStrategyTapMainCardStopTrade;
				this._frontView.onTapMainCard -= HandleonStrategyTapMainCardStopTrade;
				this._frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				this._frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;

				_frontView.onChangeStep -= ShowHintByDate;
			}

			/// <summary>
			/// Shows the trading-complete overlay for 1 s, then restores the play button, ends
			/// playforward and re-allows login before the success/failure step.
			/// </summary>
			void HandleFinishPlayforward()
			{
				var hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.CENTER, false);
				HintManager.instance.ShowNewRectangleHintAtWorldPosition("EXPLANATION_TRADING_COMPLETE", true, 1050.0f, Vector3.zero, hintOptions);
				_frontView.EnablePeriodSliderBarInputs(false, true);

				Timer.WaitSeconds(1.0f, () =>
				{
					HintManager.instance.HideTargetHint("EXPLANATION_TRADING_COMPLETE", HintManager.HintTransitionType.NONE);

					(this._frontView.canvas as FrontViewCanvas).SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
					(this._frontView.canvas as FrontViewCanvas).ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

					_introModuleStrategy.onExitPlayfoward?.Invoke();
					_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(true);
					ChangeStep(StepType.FRONTVIEW_SUCCESS_FAILURE);
				});
			}

			void HandleonStrategyTapMainCardStopTrade()
			{
				ChangeStep(StepType.FRONTVIEW_TRADING_STOPPED);
			}

			void HandleOnPeriodSliderStartDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				this._frontView.StopPlayforward(null, false);
			}

			/// <summary>
			/// All four playback handlers are removed before stopping; AttemptToStartPlayforward
			/// adds them back only if playback restarts.
			/// </summary>
			void HandleOnPeriodSliderStopDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				this._frontView.onTapMainCard -= HandleonStrategyTapMainCardStopTrade;
				this._frontView.onStrategyClickButtonPlay -= HandleonStrategyTapMainCardStopTrade;
				this._frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				this._frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;

				this._frontView.EnablePeriodSliderBarInputs(false, true);
				this._frontView.StopPlayforward(() =>
				{
					DateTime finishDateTrading = this._frontView.GetTimePeriodsDictionary()[TimePeriodType.TRADING].currentPeriod.endDate;
					DateTime currentDate = this._frontView.GetMainCard().GetCardDate();

					// The card date is compared exactly with the trading period's end date; a
					// match stops playback once more and then finishes, and any other date
					// restarts playback from where the drag left it.
					if (currentDate == finishDateTrading)
					{
						this._frontView.StopPlayforward(() =>
						{
							HandleFinishPlayforward();
						}, false);
					}
					else
					{
						this.AttemptToStartPlayforward();
					}
				}, false);
			}

			/// <summary>
			/// Same bracket calculation as the analysis playback step, but it acts only when the
			/// bracket changes. Brackets 1 to 5 are recorded in _lastState yet show nothing,
			/// because those hints belong to the analysis step.
			/// </summary>
			void ShowHintByDate(float p_step)
			{
				if (p_step == -1 || p_step == _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep)
				{
					HideAllDateBasedHints();
					return;
				}

				DateTime currentDate = _frontView.GetMainCard().GetCardDate();
				int timeBracket = 0;
				DateTime[] datesForHints;
				string market = _introModuleStrategy._isNARegion ? "NA" : "IN";
				if (market == "IN")
				{
					datesForHints = new DateTime[]
					{
							new DateTime(2012, 2, 24),
							new DateTime(2012, 4, 4),
							new DateTime(2012, 6, 1),
							new DateTime(2012, 9, 21),
							new DateTime(2012, 11, 30),
							new DateTime(2013, 2, 22),
							new DateTime(2013, 4, 18),
							new DateTime(2013, 7, 7)
					};
				}
				else
				{
					datesForHints = new DateTime[]
					{
							new DateTime(2014, 6, 20),
							new DateTime(2014, 8, 1),
							new DateTime(2014, 9, 3),
							new DateTime(2015, 1, 9),
							new DateTime(2015, 3, 6),
							new DateTime(2015, 6, 26),
							new DateTime(2015, 8, 21),
							new DateTime(2015, 10, 9)
					};
				}

				for (int i = 0; i < datesForHints.Length; i++)
				{
					if (currentDate.CompareTo(datesForHints[i]) < 0)
					{
						break;
					}
					timeBracket = i + 1;
				}

				// For example, a move from bracket 5 to 6 shows hint 6 and hides 7 and 8, while
				// staying in bracket 6 triggers nothing more.
				if (timeBracket != this._lastState)
				{
					this._lastState = timeBracket;
					switch (timeBracket)
					{
						case 0:
							HideAllDateBasedHints();
							break;
						case 6:
							HideAllDateBasedHintsExcept("TUTORIAL_DATE_BASED_HINT_6");
							HintManager.instance.ShowNewInstructionHint("TUTORIAL_DATE_BASED_HINT_6", 870, HintManager.ColorType.GREEN);
							HintManager.instance.EnableDestroyHint("TUTORIAL_DATE_BASED_HINT_6", true);
							break;
						case 7:
							HideAllDateBasedHintsExcept("TUTORIAL_DATE_BASED_HINT_7");
							HintManager.instance.ShowNewInstructionHint("TUTORIAL_DATE_BASED_HINT_7", 870, HintManager.ColorType.GREEN);
							HintManager.instance.EnableDestroyHint("TUTORIAL_DATE_BASED_HINT_7", true);
							break;
						case 8:
							HideAllDateBasedHintsExcept("TUTORIAL_DATE_BASED_HINT_8");
							HintManager.instance.ShowNewInstructionHint("TUTORIAL_DATE_BASED_HINT_8", 620, HintManager.ColorType.GREEN);
							HintManager.instance.EnableDestroyHint("TUTORIAL_DATE_BASED_HINT_8", true);
							break;
						default:
							break;
					}
				}
			}
			void HideAllDateBasedHints()
			{
				HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_6", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_7", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_8", HintManager.HintTransitionType.NONE);
			}
			/// <summary>
			/// Hides the other two trading date hints; an unknown name hides nothing.
			/// </summary>
			void HideAllDateBasedHintsExcept(string p_exception)
			{
				switch (p_exception)
				{
					case "TUTORIAL_DATE_BASED_HINT_6":
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_7", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_8", HintManager.HintTransitionType.NONE);
						break;
					case "TUTORIAL_DATE_BASED_HINT_7":
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_6", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_8", HintManager.HintTransitionType.NONE);
						break;
					case "TUTORIAL_DATE_BASED_HINT_8":
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_6", HintManager.HintTransitionType.NONE);
						HintManager.instance.HideTargetHint("TUTORIAL_DATE_BASED_HINT_7", HintManager.HintTransitionType.NONE);
						break;

					default:
						break;
				}
			}
			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_TRADING;
			}

		}

		/// <summary>
		/// Entered when trading playback is stopped. Unless the card is on the trading end date,
		/// the user can resume, inspect securities without transactions, or scrub. Positions closed
		/// at a gain are recorded on the strategy.
		/// </summary>
		private class StepFrontViewTradingStoped : FrontViewStrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy => this._strategy as IntroductoryModuleStrategy;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);

				this._frontView.EnablePeriodSliderBarInputs(false, true);
				this._frontView.StopPlayforward(() =>
				{
					DateTime finishDateTrading = this._frontView.GetTimePeriodsDictionary()[TimePeriodType.TRADING].currentPeriod.endDate;
					DateTime currentDate = this._frontView.GetMainCard().GetCardDate();

					// The login option is re-allowed as soon as playback has stopped, whichever
					// branch follows.
					_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(true);

					// An exact match with the trading end date goes straight to completion without
					// wiring any handlers.
					if (currentDate == finishDateTrading)
					{
						this.HandleFinishPlayforward();
					}
					else
					{
						_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
						_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);

						this._frontView.onStrategyClickButtonPlay += HandleonStrategyTapMainCardResumeTrade;
						this._frontView.onTapMainCardBusinessObject += this.HandleonTapMainCardBusinessObjectWithoutTransactions;
						this._frontView.onFinishedCloseInfoCard += this.HandleonStrategyCloseSecurityInfoCard;
						_frontView.onStrategyClosePositionWithGain += HandleOnClosedPositionWithGains;
						this._frontView.onPeriodSliderStopDragging += this.HandleOnPeriodSliderStopDragging;
						this._frontView.EnablePeriodSliderBarInputs(true, true);
					}
				}, false);
			}

			public override void Finish()
			{
				this._frontView.onStrategyClickButtonPlay -= HandleonStrategyTapMainCardResumeTrade;
				this._frontView.onTapMainCardBusinessObject -= this.HandleonTapMainCardBusinessObjectWithoutTransactions;
				this._frontView.onFinishedCloseInfoCard -= this.HandleonStrategyCloseSecurityInfoCard;
				_frontView.onStrategyClosePositionWithGain -= HandleOnClosedPositionWithGains;
				this._frontView.onPeriodSliderStopDragging -= this.HandleOnPeriodSliderStopDragging;
			}

			/// <summary>
			/// Same completion sequence as the trading step, but it leaves the login option as set
			/// when this step started.
			/// </summary>
			void HandleFinishPlayforward()
			{
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.TRANSPARENT_BLACK, HintManager.TextAlignmentType.CENTER, false);
				HintManager.instance.ShowNewRectangleHintAtWorldPosition("EXPLANATION_TRADING_COMPLETE", true, 1050.0f, Vector3.zero, hintOptions);
				_frontView.EnablePeriodSliderBarInputs(false, true);

				Timer.WaitSeconds(1.0f, () =>
				{
					HintManager.instance.HideTargetHint("EXPLANATION_TRADING_COMPLETE", HintManager.HintTransitionType.NONE);

					this._frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
					this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

					_introModuleStrategy.onExitPlayfoward?.Invoke();
					ChangeStep(StepType.FRONTVIEW_SUCCESS_FAILURE);
				});
			}

			void HandleonStrategyTapMainCardResumeTrade()
			{
				ChangeStep(StepType.FRONTVIEW_TRADING);
			}

			/// <summary>
			/// Releasing the slider on the last step of the card's current period finishes trading.
			/// Any earlier step leaves playback stopped with the slider usable, waiting for play.
			/// </summary>
			void HandleOnPeriodSliderStopDragging(float p_percentage, TimePeriodType p_timePeriodType)
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);
				this._frontView.StopPlayforward(() =>
				{
					_frontView.EnablePeriodSliderBarInputs(true, true);

					float playUntilThisStep = this._frontView.GetMainCard().GetCardCurrentStepInPeriod();
					// The length is endStep minus startStep of the card's current period. With
					// steps 250 to 500 the length is 250, so a release at in-period step 250
					// finishes.
					float playUntilStepForAnalysis = this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - this._frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;

					if (playUntilThisStep == playUntilStepForAnalysis)
					{
						HandleFinishPlayforward();
					}

				}, false);
			}

			/// <summary>
			/// Only securities open an info card here, and with transactions disabled.
			/// </summary>
			void HandleonTapMainCardBusinessObjectWithoutTransactions(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectType() != BusinessObject.BusinessObjectType.SECURITY)
					return;

				this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_introModuleStrategy.onDIMBackgroundShow.Invoke(false);
				this.OpenInfoCardForBusinessObject(p_businessObject, false);
			}

			/// <summary>
			/// Adds the unique ID at most once to the strategy's list of securities closed at a
			/// gain.
			/// </summary>
			void HandleOnClosedPositionWithGains(string p_uniqueID)
			{
				if (!_introModuleStrategy._listOfSecuritiesWithTransactionsGains.Contains(p_uniqueID))
				{
					_introModuleStrategy._listOfSecuritiesWithTransactionsGains.Add(p_uniqueID);
				}
			}

			void HandleonStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
			{
				this._frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
				this._introModuleStrategy.onDIMBackgroundShow.Invoke(true);
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_TRADING_STOPPED;
			}
		}

		/// <summary>
		/// Reviews the trade. It picks up to four equities by their risk and return at the card's
		/// current step and shows feedback for those the user held a position in, one hint per tap.
		/// It then leads to the portfolio, whose info card offers retry (rewind) or continue (end).
		/// </summary>
		private class FrontViewSuccessFailureStep : FrontViewStrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy => this._strategy as IntroductoryModuleStrategy;
			List<Vector3> _listEquitysPos = new List<Vector3>();
			List<float> _hintSize = new List<float>();
			List<string> _hintID;
			List<string> _referringEquitys;
			bool _noFeedbackCase = false;
			TimerNode _tutorialTapPortfolioActionNodule;
			TimerNode _tutorialFeedbackHintNodule;
			Action _onTapAnywhereToContinue;

			public override void Pause()
			{
				_tutorialTapPortfolioActionNodule?.Pause();
			}

			public override void Resume()
			{
				_tutorialTapPortfolioActionNodule?.Resume();
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);

				_introModuleStrategy.onFinishedTutorialFromHub?.Invoke();
				_frontView.EnablePeriodSliderBarInputs(false, true);
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_frontView.SetMainCardGestureLocked(true);


				// Position and security colliders are disabled once the rescale ends, so the
				// feedback sequence cannot be interrupted by object taps.
				this._frontView.ScaleCardToShowAllBusinessObjects(true, () =>
				{
					var positionList = this._frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);

					for (int i = 0; i < positionList.Count; i++)
					{
						positionList[i].SetColliderEnabled(false);
					}

					var securityList = this._frontView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);

					for (int i = 0; i < securityList.Count; i++)
					{
						securityList[i].SetColliderEnabled(false);
					}

					InitializeDictFeedbackEquities();

					// The feedback lists are built 1 s after the rescale. With no qualifying
					// positions, the step goes straight to the portfolio prompt.
					Timer.WaitSeconds(1.0f, () =>
					{
						CheckFeedbackByImportance();

						if (!_noFeedbackCase)
						{
							ShowEquitiesFeedback(0);
						}
						else
						{
							HandleOnPortifolioTap();
						}
					});
				});

				// Removing before adding keeps a single subscription even if Start ran before on
				// this instance.
				_frontView.onFinishedCloseInfoCard -= HandleOnCloseInfoCard;
				_frontView.onFinishedCloseInfoCard += HandleOnCloseInfoCard;
			}

			/// <summary>
			/// Returns four entries keyed "A" to "D". position is null when the user holds no
			/// position whose CUSIP matches the equity. The same equity may appear under several
			/// keys, for example when the lowest-risk equity is also the lowest-return one.
			/// riskOrder[1] requires at least two equities.
			/// </summary>
			Dictionary<string, FrontViewSuccessFailureStep.EquityFeedbackData> InitializeDictFeedbackEquities()
			{
				List<Position> portfolioPositions = this._frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
				// The card's fractional step is floored, so step 12.7 reads the axis values at
				// step 12.
				int currentStep = Mathf.FloorToInt(this._frontView.GetMainCard().GetCardCurrentStepInPeriod());

				List<Equity> listEquities = _introModuleStrategy.GetListEquitiesFromFrontView();

				// Both orders are ascending, so riskOrder[0] is the lowest-risk equity and
				// returnOrder[0] the lowest-return one, each read at the step the card currently
				// shows. "A" and "C" take the two lowest-risk equities (both get the low-risk
				// feedback), "B" the lowest-return one and "D" the highest-return one.
				List<Equity> riskOrder = listEquities.OrderBy(x => (x.GetAxisValueByStep(Card.AxisValueType.RISK, currentStep))).ToList();
				List<Equity> returnOrder = listEquities.OrderBy(x => (x.GetAxisValueByStep(Card.AxisValueType.RETURN, currentStep))).ToList();

				Dictionary<string, EquityFeedbackData> dictEquityfeedbackData = new Dictionary<string, FrontViewSuccessFailureStep.EquityFeedbackData>();

				EquityFeedbackData equityFeedbackData = new EquityFeedbackData();
				equityFeedbackData.equity = riskOrder[0];
				equityFeedbackData.position = portfolioPositions.Find(x => x.GetCUSIP() == equityFeedbackData.equity.GetSecurityData().cusip);

				dictEquityfeedbackData.Add("A", equityFeedbackData);

				equityFeedbackData = new EquityFeedbackData();
				equityFeedbackData.equity = returnOrder[0];
				equityFeedbackData.position = portfolioPositions.Find(x => x.GetCUSIP() == equityFeedbackData.equity.GetSecurityData().cusip);

				dictEquityfeedbackData.Add("B", equityFeedbackData);

				equityFeedbackData = new EquityFeedbackData();
				equityFeedbackData.equity = riskOrder[1];
				equityFeedbackData.position = portfolioPositions.Find(x => x.GetCUSIP() == equityFeedbackData.equity.GetSecurityData().cusip);

				dictEquityfeedbackData.Add("C", equityFeedbackData);

				equityFeedbackData = new EquityFeedbackData();
				equityFeedbackData.equity = returnOrder[returnOrder.Count - 1];
				equityFeedbackData.position = portfolioPositions.Find(x => x.GetCUSIP() == equityFeedbackData.equity.GetSecurityData().cusip);

				dictEquityfeedbackData.Add("D", equityFeedbackData);

				return dictEquityfeedbackData;
			}

			public override void AUpdate()
			{
				if (Input.GetMouseButtonUp(0))
				{
					_onTapAnywhereToContinue?.Invoke();
				}
			}
			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_SUCCESS_FAILURE;
			}

			public override void Finish()
			{
				_frontView.onTapMainCardBusinessObject -= HandleonTapMainCardBusinessObject;
				_frontView.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
				_frontView.onFinishedCloseInfoCard -= HandleOnCloseInfoCard;
				_frontView.onIntroModulePortfolioInfoCardPressedOnRetryButton -= HandleOnInfoCardRetryButtonTap;
				_frontView.onIntroModulePortfolioInfoCardPressedOnContinueButton -= HandleOnInfoCardContinueButtonTap;

				_tutorialTapPortfolioActionNodule?.Cancel();
				HintManager.instance.HideTargetHint("CIRCLE_OUTLINE", HintManager.HintTransitionType.NONE);
			}

			/// <summary>
			/// Rebuilds four parallel lists (hint ID, equity symbol, world position, hint width) in
			/// the order D, B, C, A; index i in each list describes the same hint. Entries without
			/// a position are skipped. If none remain, _noFeedbackCase is set.
			/// </summary>
			public void CheckFeedbackByImportance()
			{
				_listEquitysPos.Clear();
				_hintSize.Clear();
				_referringEquitys = new List<string>();
				_hintID = new List<string>();

				Dictionary<string, EquityFeedbackData> dictEquityfeedbackData = InitializeDictFeedbackEquities();

				_noFeedbackCase = false;

				// All four keys are always added, so the null position test is what decides
				// whether an entry contributes.
				if (dictEquityfeedbackData.ContainsKey("D") && dictEquityfeedbackData["D"].position != null)
				{
					// The hint depends on the direction the position was opened in. LONG gives
					// FEEDBACK_RESULT_1, 430 wide for "NA" and 480 otherwise; any other direction
					// gives FEEDBACK_RESULT_2 at 930.
					if (dictEquityfeedbackData["D"].position.GetPositionData().inceptionPositionType == DirectionType.LONG)
					{
						_hintID.Add("FEEDBACK_RESULT_1");
						_referringEquitys.Add(dictEquityfeedbackData["D"].equity.symbolText.text);
						_listEquitysPos.Add(dictEquityfeedbackData["D"].equity.transform.position);
						var market = _introModuleStrategy._isNARegion ? "NA" : "IN";
						_hintSize.Add(market == "NA" ? 430f : 480f);
					}
					else
					{
						_hintID.Add("FEEDBACK_RESULT_2");
						_referringEquitys.Add(dictEquityfeedbackData["D"].equity.symbolText.text);
						_listEquitysPos.Add(dictEquityfeedbackData["D"].equity.transform.position);
						_hintSize.Add(930f);
					}
				}

				if (dictEquityfeedbackData.ContainsKey("B") && dictEquityfeedbackData["B"].position != null)
				{
					if (dictEquityfeedbackData["B"].position.GetPositionData().inceptionPositionType == DirectionType.LONG)
					{
						_hintID.Add("FEEDBACK_RESULT_3");
						_referringEquitys.Add(dictEquityfeedbackData["B"].equity.symbolText.text);
						_listEquitysPos.Add(dictEquityfeedbackData["B"].equity.transform.position);
						_hintSize.Add(830f);
					}
					else
					{
						_hintID.Add("FEEDBACK_RESULT_4");
						_referringEquitys.Add(dictEquityfeedbackData["B"].equity.symbolText.text);
						_listEquitysPos.Add(dictEquityfeedbackData["B"].equity.transform.position);
						_hintSize.Add(780f);
					}
				}

				// C and A share FEEDBACK_RESULT_5 and width 380. If the user held positions in D
				// (long) and A only, the lists end as RESULT_1 then RESULT_5.
				if (dictEquityfeedbackData.ContainsKey("C") && dictEquityfeedbackData["C"].position != null)
				{
					_hintID.Add("FEEDBACK_RESULT_5");
					_referringEquitys.Add(dictEquityfeedbackData["C"].equity.symbolText.text);
					_listEquitysPos.Add(dictEquityfeedbackData["C"].equity.transform.position);
					_hintSize.Add(380f);
				}

				if (dictEquityfeedbackData.ContainsKey("A") && dictEquityfeedbackData["A"].position != null)
				{
					_hintID.Add("FEEDBACK_RESULT_5"); //Like C
					_referringEquitys.Add(dictEquityfeedbackData["A"].equity.symbolText.text);
					_listEquitysPos.Add(dictEquityfeedbackData["A"].equity.transform.position);
					_hintSize.Add(380f);
				}

				if (_listEquitysPos.Count <= 0)
				{
					_noFeedbackCase = true;
				}
			}

			/// <summary>
			/// Shows feedback hint p_indexHint after 0.5 s and its continue prompt after 1 s. The
			/// tap-anywhere callback then either advances to the next index or, after the last,
			/// moves to the portfolio prompt. p_indexHint must be within the lists built by
			/// CheckFeedbackByImportance.
			/// </summary>
			void ShowEquitiesFeedback(int p_indexHint)
			{
				HintManager.instance.ChangeSpacing(new Vector2(50.0f, 50.0f));

				float hintWidth = _hintSize[p_indexHint];

				_onTapAnywhereToContinue = null;
				Vector3 hintPosition = Vector3.zero;
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
				var hintDirection = Vector2.left;
				if (_listEquitysPos.Count == 0)
				{
					hintPosition = Camera.main.ScreenToWorldPoint(new Vector3(CameraManager.instance.screenWidth * 0.5f, CameraManager.instance.screenHeight * 0.4f, 0));
					hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
				}
				else
				{
					hintPosition = _listEquitysPos[p_indexHint];

					// The equity's screen x is normalised by the camera's pixel width and scaled
					// to canvas units, so the fit tests below compare in the canvas's space.
					Vector2 positionInScreen = Camera.main.WorldToScreenPoint(hintPosition);
					Vector2 cameraPixelSize = Camera.main.pixelRect.size;
					Vector2 positionInScreenNormalize = new Vector2(positionInScreen.x / cameraPixelSize.x, positionInScreen.y / cameraPixelSize.y);

					float canvasWidth = _frontView.canvas.GetComponent<RectTransform>().sizeDelta.x;

					// If the whole hint plus spacing fits to the right, the hint goes right of the
					// equity with the arrow pointing left. On a 1920-wide canvas an equity at 0.3
					// sits at 576, and a 830 hint fits if the spacing is under 514.
					if (positionInScreenNormalize.x * canvasWidth + hintWidth + hintOptions.GetPivotSpacing() < canvasWidth)
					{
						hintPosition.x += 0.25f;
						hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
						hintDirection = Vector2.left;
					}
					else if (positionInScreenNormalize.x * canvasWidth + hintWidth * 0.5f + hintOptions.GetPivotSpacing() < canvasWidth)
					{
						hintPosition.x -= 0.25f;
						hintOptions = new HintOptions(HintManager.PivotType.LEFT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
						hintDirection = Vector2.right;
					}
					else
					{
						hintPosition.x -= 0.25f;
						hintOptions = new HintOptions(HintManager.PivotType.LEFT, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
						hintDirection = Vector2.right;
                    }
                }

				if (this._referringEquitys.Count > 0)
				{
					// The equity's symbol text replaces the placeholder in the hint text, so one
					// hint ID serves different equities.
					string[] tickerText = { this._referringEquitys[p_indexHint] };
					hintOptions.SetTextReplacers(tickerText);
				}

				// Cancelling the pending timer makes sure only the newest feedback hint is
				// scheduled when taps come quickly.
				_tutorialFeedbackHintNodule?.Cancel();

				_tutorialFeedbackHintNodule = Timer.WaitSeconds(0.5f, () =>
				{
					HintManager.instance.ShowNewRectangleArrowHintAtWorldPosition(_hintID[p_indexHint], hintDirection, hintWidth, hintPosition, hintOptions);
				});

				if (_tutorialTapPortfolioActionNodule != null)
				{
					_tutorialTapPortfolioActionNodule.Cancel();
					_tutorialTapPortfolioActionNodule = null;
				}

				_tutorialTapPortfolioActionNodule = Timer.WaitSeconds(1.0f, () =>
				{
					hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_TAP_CONTINUE_ACTION", _hintID[p_indexHint], false, 479.0f, HintManager.AlignmentType.NONE, hintOptions);
					_onTapAnywhereToContinue = null;

					// Indexes before the last chain to the next one. The callback is assigned only
					// after the prompt shows, so taps in the first second are ignored.
					if (p_indexHint < _listEquitysPos.Count - 1)
					{
						int nextIndex = p_indexHint + 1;

						_onTapAnywhereToContinue += () => 
						{
							HintManager.instance.HideTargetHint("TUTORIAL_TAP_CONTINUE_ACTION", HintManager.HintTransitionType.NONE);
							HintManager.instance.HideTargetHint(_hintID[p_indexHint], HintManager.HintTransitionType.NONE);

							_tutorialTapPortfolioActionNodule?.Cancel();
							_tutorialTapPortfolioActionNodule = Timer.WaitSeconds(2, () =>
							{
								hintOptions = new HintOptions(HintManager.PivotType.BOTTOM, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
								HintManager.instance.ShowNewRectangleHintAtHint("TUTORIAL_TAP_CONTINUE_ACTION", _hintID[nextIndex], false, 479.0f, HintManager.AlignmentType.NONE, hintOptions);
							});

							ShowEquitiesFeedback(nextIndex);
						};
					}
					else
					{
						// After the final feedback hint, the next tap moves to the portfolio
						// prompt.
						_onTapAnywhereToContinue += HandleOnPortifolioTap;
					}
				});
			}

			/// <summary>
			/// Clears the continue callback, hides the last feedback hint if there was one, and
			/// after 0.5 s outlines the portfolio and points at it. The prompt goes on the side
			/// facing the screen centre: x ≥ 0 puts it to the left, shifted 0.5 toward the centre,
			/// otherwise to the right.
			/// </summary>
			void HandleOnPortifolioTap()
			{
				_onTapAnywhereToContinue = null;

				if (!this._noFeedbackCase)
				{
					HintManager.instance.HideTargetHint("TUTORIAL_TAP_CONTINUE_ACTION", HintManager.HintTransitionType.NONE);
					HintManager.instance.HideTargetHint(_hintID[_hintID.Count - 1], HintManager.HintTransitionType.NONE);
				}
				
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);
				_tutorialTapPortfolioActionNodule = Timer.WaitSeconds(0.5f, () =>
				{
					ShowPortfolioOutline();

					Vector3 portfolioWorldPos = (_frontView.GetMainCard().GetActivePortfolioObject() as Portfolio).transform.position;
					if (portfolioWorldPos.x >= 0)
					{
						hintOptions = new HintOptions(HintManager.PivotType.LEFT, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
						portfolioWorldPos.x -= 0.5f;
					}
					else
					{
						hintOptions = new HintOptions(HintManager.PivotType.RIGHT, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.LEFT, true);
						portfolioWorldPos.x += 0.5f;
					}

					HintManager.instance.ShowNewRectangleHintAtWorldPosition("TUTORIAL_TAP_PORTFOLIO_ACTION", false, 660.0f, portfolioWorldPos, hintOptions);

					this._frontView.onTapMainCardBusinessObject += HandleonTapMainCardBusinessObject;
				});
			}

			/// <summary>
			/// Every portfolio gets an outline under the same key "CIRCLE_OUTLINE", which Finish
			/// and the portfolio tap hide by that key.
			/// </summary>
			void ShowPortfolioOutline()
			{
				List<Portfolio> portfolioList = _frontView.GetMainCard().GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);
				HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true);

				for (int i = 0; i < portfolioList.Count; i++)
				{
					HintManager.instance.ShowNewCircleOutlineHintAtWorldPosition("CIRCLE_OUTLINE", 300.0f, portfolioList[i].transform.position, hintOptions);
				}
			}


			/// <summary>
			/// Only a portfolio tap opens the intro info card. The retry and continue buttons are
			/// wired only after the card has finished opening.
			/// </summary>
			void HandleonTapMainCardBusinessObject(BusinessObject p_businessObject)
			{
				if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO)
				{
					_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(false);

					this._frontView.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
					this._frontView.onFinishedOpenInfoCard += HandleOnFinishedOpenInfoCard;

					// _isFromHUB is passed through so the info card can vary between hub and
					// first-run launches.
					this.OpenIntroModuleInfoCard((Portfolio)p_businessObject, _introModuleStrategy._isFromHUB);


					HintManager.instance.HideTargetHint("CIRCLE_OUTLINE", HintManager.HintTransitionType.NONE);
					HintManager.instance.HideTargetHint("TUTORIAL_TAP_PORTFOLIO_ACTION", HintManager.HintTransitionType.NONE);
				}
			}

			void HandleOnCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(true);
			}


			/// <summary>
			/// Remove-then-add keeps one subscription for each button even if the card opens more
			/// than once.
			/// </summary>
			void HandleOnFinishedOpenInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				this._frontView.onIntroModulePortfolioInfoCardPressedOnRetryButton -= HandleOnInfoCardRetryButtonTap;
				this._frontView.onIntroModulePortfolioInfoCardPressedOnRetryButton += HandleOnInfoCardRetryButtonTap;
				this._frontView.onIntroModulePortfolioInfoCardPressedOnContinueButton -= HandleOnInfoCardContinueButtonTap;
				this._frontView.onIntroModulePortfolioInfoCardPressedOnContinueButton += HandleOnInfoCardContinueButtonTap;
			}

			/// <summary>
			/// Retry rewinds the card and replays from the swipe-to-time-view step.
			/// </summary>
			void HandleOnInfoCardRetryButtonTap()
			{
				if (!_introModuleStrategy._isFromHUB)
				{
					// In case loginOption is hidden, cards should not be tappable.
					_introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(true);
				}
				
				this.ChangeStep(StepType.FRONTVIEW_FAILURE_REWIND);
			}

			void HandleOnInfoCardContinueButtonTap()
			{
				ChangeStep(StepType.END);
			}
			/// <summary>
			/// Pairs a chosen equity with the user's position in it; position is null when none
			/// exists.
			/// </summary>
			internal struct EquityFeedbackData
			{
				public Equity equity;
				public Position position;
			}
		}

		/// <summary>
		/// Closes the info card, fades the card's objects out, wipes the portfolio's transactions,
		/// gains and positions, and recalculates the analysis data. It then rescales, fades back in
		/// and replays the tutorial from the swipe to the time view.
		/// </summary>
		private class FrontViewFailureRewind : StrategyStep
		{

			FrontView _frontView;
			FrontViewCanvas _frontViewCanvas;
			Albeza.TweenService.ITweenService _cardResetTweenService;

			public override void Pause()
			{
				this._cardResetTweenService.PauseTween();
			}

			public override void Resume()
			{
				this._cardResetTweenService.ResumeTween();
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				this._cardResetTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				this._frontView = (FrontView)p_view;
				this._frontViewCanvas = this._frontView.canvas as FrontViewCanvas;
				// The period slider bar is hidden during the reset.
				this._frontViewCanvas.SetPeriodSlideBarVisibility(false);

				this._frontView.onFinishedCloseInfoCard += this.HandleOnFinishCloseInfoCard;
				// Subscribed before closing, so the fade-out starts only once the card has fully
				// closed.
				this._frontView.CloseInfoCard(false);
			}

			public override void Finish()
			{
				this._frontView.onFinishedCloseInfoCard -= this.HandleOnFinishCloseInfoCard;
			}

			void HandleOnFinishCloseInfoCard(InfoCard.InfoCardType p_infoCardType)
			{
				this.FadeOutCard();
			}

			/// <summary>
			/// Resets in this order: backend tables and cash, portfolio data, cash label, position
			/// objects, transaction connectors, and finally the cached value objects, which are
			/// recalculated for the analysis period. Only after the recalculation does the card get
			/// its period, data, date and zero alpha, ready for the fade-in.
			/// </summary>
			void ResetCard()
			{
				Card mainCard = this._frontView.GetMainCard();
				Portfolio portfolioBO = mainCard.GetBusinessObjectListByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO)[0];

				//Clear backend data
				PortfolioVO portfolioVO = portfolioBO.GetPortfolioVO();
				DataManager.instance.clearGainTable(portfolioVO.portfolioID);
				DataManager.instance.clearTransactionTable(portfolioVO.portfolioID);
				// Cash goes back to the portfolio's initial cash before the lists are cleared, so
				// the label below shows the starting amount.
				portfolioVO.setCurrentCash(portfolioVO.initialCash);
				portfolioVO.ClearPortfolioDataLists();

				//Remove portfolio data
				portfolioBO.UpdateCurrentCash();
				portfolioBO.GetPortfolioData().ClearListInvestedSecurity();

				//Cash
				Cash cashBO = mainCard.GetBusinessObjectListByType<Cash>(BusinessObject.BusinessObjectType.CASH)[0];
				// The cash list is read at the floored current step, so a card at step 12.7 shows
				// entry 12.
				cashBO.UpdateCashInfoText(portfolioBO.GetPortfolioData().listCurrentCash[Mathf.FloorToInt(mainCard.GetCardCurrentStepInPeriod())]);

				//Remove positions
				List<Position> positionList = mainCard.GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION);
				for (int i = 0; i < positionList.Count; i++)
				{
					mainCard.RemoveBusinessObject(positionList[i]);
				}

				//Remove connectors
				List<TransactionConnector> transactionConnectorList = mainCard.GetConnectorListByType<TransactionConnector>(Connector.ConnectorType.TRANSACTION_CONNECTOR);
				for (int i = 0; i < transactionConnectorList.Count; i++)
				{
					mainCard.RemoveConnector(transactionConnectorList[i]);
				}

				//Recalculate backend data
				TimePeriodVO analysisPeriodVO = this._frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS];
				BackendBusinessObjectData backendBusinessObjectData = this._frontView.GetBackendBusinessObjectData();
				// The cache is cleared first so the recalculation cannot reuse values that still
				// include the wiped trades.
				backendBusinessObjectData.ClearBusinessObjectVOsDataCache();

				Dictionary<string, DateTime> portfolioEarliestTransactionDateDict = new Dictionary<string, DateTime>();

				portfolioEarliestTransactionDateDict.Add(portfolioBO.GetPortfolioData().id, portfolioBO.GetPortfolioData().earliestTransactionDate);
				backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS, this._frontView.GetTimePeriodsDictionary(), mainCard.GetListDataRequest(), () =>
				{
					mainCard.SetTimePeriod(analysisPeriodVO);

					//copy vos to view model
					foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> voEntry in backendBusinessObjectData.dictBusinessObjectVO)
					{
						BusinessObject.BusinessObjectType businessObjectType = voEntry.Key;
						var voList = voEntry.Value;

						// Unlike the initial load, every type, POSITION included, is recalculated
						// into the card.
						mainCard.RecalculateBusinessObjectDataForType(businessObjectType, DataContainerType.VALUE_OBJECT, voList);
					}

					// The card is moved to the analysis end date, where the replay resumes from
					// the time view.
					mainCard.SetCardDate(analysisPeriodVO.currentPeriod.endDate);
					mainCard.UpdateCardObjectsRepresentation();

					// The objects are set transparent before the 1.5 s rescale so the new layout
					// is hidden until FadeInCard brings it back.
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.SECURITY, 0);
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, 0);
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.CASH, 0);

					mainCard.ScaleCardToShowAllBusinessObjects(true, 1.5f, EaseType.CUBIC_IN_OUT, () =>
					{
						FadeInCard();
					});
				}, new object[] { portfolioEarliestTransactionDateDict });
			}

			/// <summary>
			/// Fades securities, portfolio, cash, positions and both connector types from 1 to 0
			/// over 0.5 s, then resets the card.
			/// </summary>
			void FadeOutCard()
			{
				Card mainCard = this._frontView.GetMainCard();
				this._cardResetTweenService.StartNewTween(1f, 0f, 0.5f, EaseType.LINEAR, (float p_value) =>
				{
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.SECURITY, p_value);
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, p_value);
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.CASH, p_value);
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.POSITION, p_value);
					mainCard.SetConnectorsAlphaForType(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, p_value);
					mainCard.SetConnectorsAlphaForType(Connector.ConnectorType.TRANSACTION_CONNECTOR, p_value);
				}, this.ResetCard);
			}

			/// <summary>
			/// Fades the four object types back to 1 over 0.5 s; the transaction connectors were
			/// removed by the reset. The step then returns to the swipe step.
			/// </summary>
			void FadeInCard()
			{
				Card mainCard = this._frontView.GetMainCard();
				this._cardResetTweenService.StartNewTween(0f, 1f, 0.5f, EaseType.LINEAR, (float p_value) =>
				{
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.SECURITY, p_value);
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, p_value);
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.CASH, p_value);
					mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.POSITION, p_value);
				}, () =>
				{
					ChangeStep(StepType.SWIPE_TO_TIMEVIEW);
				});
			}




			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_FAILURE_REWIND;
			}
		}

		/// <summary>
		/// Closes the open info card, then shows two feedback hints after 1 s and a tap prompt
		/// after 2 s. The next tap anywhere ends the tutorial.
		/// </summary>
		private class FrontViewUserFeedback : StrategyStep
		{
			FrontView _frontView;
			TimerNode _tutorialUserFeedbackNodule;
			TimerNode _tutorialUserFeedbackActionNodule;
			Action _onTapAnywhereToExit;

			public override void Pause()
			{
				_tutorialUserFeedbackNodule?.Pause();
				_tutorialUserFeedbackActionNodule?.Pause();
			}

			public override void Resume()
			{
				_tutorialUserFeedbackNodule?.Resume();
				_tutorialUserFeedbackActionNodule?.Resume();
			}

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				this._frontView = (FrontView)p_view;
				// Subscribed before CloseInfoCard so the hint timers start only once the card has
				// finished closing.
				this._frontView.onFinishedCloseInfoCard += this.HandleOnFinishCloseInfoCard;

				this._frontView.CloseInfoCard(false);
				Debug.Log("FrontView user Feedback");
			}

			public override void Finish()
			{
				_tutorialUserFeedbackNodule?.Cancel();
				_tutorialUserFeedbackActionNodule?.Cancel();
				this._frontView.onFinishedCloseInfoCard -= this.HandleOnFinishCloseInfoCard;
			}

			public override void AUpdate()
			{
				if (Input.GetMouseButtonUp(0))
				{
					_onTapAnywhereToExit?.Invoke();
				}
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_USER_FEEDBACK;
			}

			void HandleOnFinishCloseInfoCard(InfoCard.InfoCardType p_cardType)
			{
				_tutorialUserFeedbackNodule = Timer.WaitSeconds(1.0f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.GREEN, HintManager.TextAlignmentType.TOP_LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtWorldPosition("TUTORIAL_USER_FEEDBACK", false, 660.0f, new Vector3(0.0f, 2.0f, 0.0f), hintOptions);
					HintManager.instance.ShowNewRectangleHintAtWorldPosition("TUTORIAL_USER_FEEDBACK_2", false, 850.0f, new Vector3(0.0f, 0.50f, 0.0f), hintOptions);
				});

				_tutorialUserFeedbackActionNodule = Timer.WaitSeconds(2.0f, () =>
				{
					HintOptions hintOptions = new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.TOP_LEFT, true);
					HintManager.instance.ShowNewRectangleHintAtWorldPosition("TUTORIAL_USER_FEEDBACK_ACTION", false, 400.0f, new Vector3(0.0f, -3.0f, 0.0f), hintOptions);

					// The callback nulls itself before acting, so one release ends the step
					// exactly once.
					_onTapAnywhereToExit = () =>
					{
						_onTapAnywhereToExit = null;
						HandleOnTapToExit();
					};
				});
			}

			void HandleOnTapToExit()
			{
				AudioManager.instance.PlayTap();

				HintManager.instance.HideTargetHint("TUTORIAL_USER_FEEDBACK", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_USER_FEEDBACK_2", HintManager.HintTransitionType.NONE);
				HintManager.instance.HideTargetHint("TUTORIAL_USER_FEEDBACK_ACTION", HintManager.HintTransitionType.NONE);

				ChangeStep(StepType.END);
			}
		}

		/// <summary>
		/// Shows the canvas panel that unlocks the momentum strategy. Its continue button closes
		/// the panel, plays the camera exit and releases the card just as EndStep does, then
		/// reports success.
		/// </summary>
		private class UnlockMomentumStrategy : StrategyStep
		{
			IntroductoryModuleStrategy _introModuleStrategy;
			FrontView _frontView;
			Action _onTapContinue;
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				this._introModuleStrategy = (IntroductoryModuleStrategy)p_strategy;
				this._frontView = (FrontView)p_view;
				// The login option is blocked while the unlock panel is on screen.
				this._introModuleStrategy.onRequestInteractibleLoginOption?.Invoke(false);

				(this._frontView.canvas as FrontViewCanvas).ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.UNLOCK_STRATEGY, StrategyType.MOMENTUM);
				(this._frontView.canvas as FrontViewCanvas).onClickUnlockStrategyContinueButton += this.HandleOnContinueButtonClick;
			}

			public override void Finish()
			{

			}

			/// <summary>
			/// Each stage waits for the previous one: the panel deactivates, then the canvas hides
			/// and the camera animation plays, then the card is cleaned, pooled and the strategy
			/// reports true.
			/// </summary>
			void HandleOnContinueButtonClick()
			{
				(this._frontView.canvas as FrontViewCanvas).DeactivateUnlockStrategyPanel(() =>
				{
					(this._frontView.canvas as FrontViewCanvas).Hide();
					CameraManager.instance.PlayAnimation(CameraAnimations.camera_environment_out, () =>
					{
						this._frontView.GetMainCard().Clean();
						PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, this._frontView.GetMainCard().gameObject);
						this._introModuleStrategy.onFinishStrategy?.Invoke(true);
					});
				});
			}

			public override StepType GetStepType()
			{
				return StepType.UNLOCK_MOMENTUM_STRATEGY;
			}
		}

		#endregion
	}
}
