/*
 * Runs one mode of the app as a state machine of steps over a set of views. Activate stores the
 * views and the generic canvas and subscribes to canvas events. ChangeView plays the outgoing
 * view's transition and then activates the next one. ChangeStep finishes the current step, asks
 * the subclass's CreateStep for the next, and starts it with the current view. Steps never switch
 * state themselves: they raise request events that the strategy handles through its own ChangeView
 * and ChangeStep. Because a step is started with _dictViews[_currentView], a view must have been
 * made current before the first step starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Beltato
{
	public abstract class Strategy
	{
		/// <summary>
		/// Identifies every step. GetStepType returns one of these values, ChangeStep requests one,
		/// and the subclass's CreateStep maps the value to a step instance.
		/// </summary>
		public enum StepType
		{
			NONE,
			
			START,
			END,
			FRONTVIEW_SELECT_EQUITIES,
			FRONTVIEW_PLAYBACK,
			FRONTVIEW_PLAYBACK_STOPPED,
			FRONTVIEW_WAITING_ENTER_SANDBOX,
			FRONTVIEW_AUTOMATIC_SELECT_SECURITY_FOR_SANDBOX,
			FRONTVIEW_AUTOMATIC_ENTER_SANDBOX,
			FRONTVIEW_WAITING_FOR_OPEN_POSITION,
			FRONTVIEW_WAITING_TRADING,
			FRONTVIEW_TRADING,
			FRONTVIEW_TRADING_STOPPED,
			FRONTVIEW_FINISHED_TRADING,
			TIMEPERSPECTIVE_SELECT_PERIOD,
			TIMEPERSPECTIVE_SELECT_PERIOD_BACKWARDS,
			TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH,
			TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_FRONT,
			TIMEPERSPECTIVE_SELECT_LAST_CARD,
			GRAPH,
			GRAPH_WAITING_FOR_SWIPE,
			SANDBOX_SLOPE_AND_GROUPS,
			SANDBOX_AUTOMATIC_SLOPE_AND_GROUPS,
			SANDBOX_RISK_RETURN_GROUPS,
			SANDBOX_CREATE_PAIRS,
			SANDBOX_WAITING_FOR_SELECT_SECURITY,
			SANDBOX_BM_CREATION_YAXIS_SORT,
			SANDBOX_ACCRUAL_CREATION_YAXIS_SORT,
			SANDBOX_EP_CREATION_XAXIS_SORT,
			SANDBOX_CREATE_GROUPS,
			SANDBOX_AUTOMATIC_CREATE_GROUPS,
			TAP_STOCK,
			TAP_MARKET_CAP,
			TAP_RETURN,
			TAP_RISK,
			EQUITIES_PRESENTATION,
			RULERS_PRESENTATION,
			SWIPE_TO_TIMEVIEW,
			TIMEVIEW_SELECT_CARD,
			FRONTVIEW_TAP_PLAY,
			FRONTVIEW_WAIT_OPEN_POSITION,
			FRONTVIEW_POPUP_TRANSACTION,
			FRONTVIEW_WAIT_TRADING,
			FRONTVIEW_SUCCESS_FAILURE,
			FRONTVIEW_FAILURE_REWIND,
			FRONTVIEW_USER_FEEDBACK,
			UNLOCK_MOMENTUM_STRATEGY,
			FRONTVIEW_LATEST_DATE,
			FRONTVIEW_EARLIER_DATE,
			VALUE_INVESTING_SANDBOX,
			ACCRUAL_SANDBOX,
			
			SANDBOX_TO_FRONTVIEW,
			SELECT_EQUITIES
		}

		/// <summary>
		/// Holds a minimum and a maximum count of activated securities. The constructor stores both
		/// values as given, with no ordering or range checks, and the setters are private, so the
		/// pair cannot change after construction.
		/// </summary>
		public class SecurityLimit
		{
			public int MinActivated { get; private set; }

			public int MaxActivated { get; private set; }

			/// <summary>
			/// The private parameterless constructor means callers must supply both limits.
			/// </summary>
			private SecurityLimit(){}

			public SecurityLimit(int p_minSecurities, int p_maxSecurities)
			{
				MinActivated = p_minSecurities;
				MaxActivated = p_maxSecurities;
			}
		}

		/// <summary>
		/// Only FinishedActivateStrategy sets this to true, and only Deactivate sets it back to
		/// false. Activate leaves it unchanged.
		/// </summary>
		public bool isActive { get; private set; }

		/// <summary>
		/// Raised by FinishedActivateStrategy, after isActive has been set.
		/// </summary>
		public System.Action onEnterStrategy;

		/// <summary>
		/// HandleOnExitStrategy raises this with false.
		/// </summary>
		public System.Action<bool> onFinishStrategy;

		public System.Action onNextContent;

		/// <summary>
		/// Raised near the end of each completed ChangeView with the new current view, before the
		/// caller's transition callback runs.
		/// </summary>
		public System.Action<View.ViewType> onChangeView;

		public StrategyType strategyType { get; protected set; }

		public ModeType ModeType { get; protected set; }

		/// <summary>
		/// Kept even while no view is current. ChangeView reapplies it to each newly activated
		/// view, and StepSandboxCreateGroups reads it when it re-enables sandbox input.
		/// </summary>
		public bool inputsEnabled { get; protected set; } = true;

		/// <summary>
		/// Null after Activate until the first ChangeStep. Each ChangeStep replaces it, after the
		/// previous step's Finish has run.
		/// </summary>
		protected StrategyStep _currentStep;

		/// <summary>
		/// NONE after Activate. It is updated only inside ChangeView's completion callback, so it
		/// still names the old view while the outgoing view's transition is playing.
		/// </summary>
		protected View.ViewType _currentView;

		protected Dictionary<View.ViewType, View> _dictViews;

		/// <summary>
		/// Protected internal so that nested steps such as StepFrontViewSelectEquities can read it
		/// through their owner strategy.
		/// </summary>
		protected internal GenericCanvas _genericCanvas;

		/// <summary>
		/// Defaults to 1. It is passed to the security and position info cards and exposed through
		/// GetLeverageMultiplier.
		/// </summary>
		protected float _leverageMultiplier = 1;

		/// <summary>
		/// Base of every step. Start receives the owning strategy, the view that is current at that
		/// moment and the step arguments. Finish must undo whatever Start and the handlers
		/// subscribed, because the strategy calls it before it starts the next step. To move on, a
		/// step raises onRequestChangeView or onRequestChangeStep, which the strategy subscribes to
		/// in ListenStepEvents.
		/// </summary>
		public abstract class StrategyStep
		{
			/// <summary>
			/// Carries a requested view change: the target view, a callback to run once the
			/// transition has completed, and arguments that are forwarded to the next view's
			/// ActivateView.
			/// </summary>
			public class RequestChangeViewArgs : System.EventArgs
			{
				public View.ViewType nextView;

				public System.Action callbackTransactionFinished;
				
				public object[] args;

				public RequestChangeViewArgs(View.ViewType p_nextView, System.Action p_callbackTransactionFinished, object[] p_args)
				{
					this.nextView = p_nextView;
					this.callbackTransactionFinished = p_callbackTransactionFinished;
					this.args = p_args;
				}
			}

			/// <summary>
			/// Carries a requested step change: the target step type and the arguments that are
			/// passed on to the new step's Start.
			/// </summary>
			public class RequestChangeStepArgs : System.EventArgs
			{
				public StepType nextStep;
				
				public object[] args;

				public RequestChangeStepArgs(StepType p_nextStep, object[] p_args)
				{
					this.nextStep = p_nextStep;
					this.args = p_args;
				}
			}

			/// <summary>
			/// The owning strategy subscribes to both events as soon as it starts the step. With no
			/// subscriber, ChangeView and ChangeStep do nothing.
			/// </summary>
			public event System.EventHandler<RequestChangeViewArgs> onRequestChangeView;
			public event System.EventHandler<RequestChangeStepArgs> onRequestChangeStep;

			protected Strategy _ownerStrategy;

			// The steps of the learn, simulate and experiment strategies name the owning strategy so.
			protected Strategy _strategy { get { return _ownerStrategy; } set { _ownerStrategy = value; } }
			/// <summary>
			/// Read-only aliases of the same field, so subclasses can use any of these names.
			/// </summary>
			protected Strategy strategy => _ownerStrategy;
			protected Strategy ownerStrategy => _ownerStrategy;

			/// <summary>
			/// Stores the owning strategy in _ownerStrategy; subclasses that override Start without calling
			/// base must set _ownerStrategy themselves or _ownerStrategy stays null.
			/// </summary>
			public virtual void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
			}
			
			/// <summary>
			/// The strategy's ChangeStep calls this before it creates the next step. Overrides
			/// remove the handlers they added to views and sandbox states.
			/// </summary>
			public abstract void Finish();

			/// <summary>
			/// Optional hooks, empty by default.
			/// </summary>
			public virtual void Pause() {}
			public virtual void Resume(){}
			
			/// <summary>
			/// Empty by default. The strategy's own AUpdate forwards to the current view, not to
			/// the step.
			/// </summary>
			public virtual void AUpdate(){}

			public abstract StepType GetStepType();

			/// <summary>
			/// The strategy handles this asynchronously. The new view becomes current only after
			/// the old view's ChangeToView finishes, and only then is p_callbackFinishTransition
			/// invoked.
			/// </summary>
			protected void ChangeView(View.ViewType p_viewType, System.Action p_callbackFinishTransition, params object[] p_args)
			{
				onRequestChangeView?.Invoke(this, new RequestChangeViewArgs(p_viewType, p_callbackFinishTransition, p_args));
			}
			
			/// <summary>
			/// The strategy handles this synchronously. This step's Finish and the next step's
			/// Start both run inside this call, so any code after ChangeStep in the same method
			/// runs on a step that has already finished.
			/// </summary>
			protected void ChangeStep(StepType p_stepType, params object[] p_args)
			{
				onRequestChangeStep?.Invoke(this, new RequestChangeStepArgs(p_stepType, p_args));
			}
		}

		/// <summary>
		/// Base for steps on the front view. Start casts the view with as and reads its canvas at
		/// once, so the view passed in must be a FrontView, or the read of .canvas throws a
		/// NullReferenceException.
		/// </summary>
		public abstract class FrontViewStrategyStep : StrategyStep
		{
			protected FrontView _frontView;
			protected FrontViewCanvas _frontViewCanvas;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				// The base Start only records the owner strategy, so dropping p_args here loses
				// nothing.
				base.Start(p_strategy, p_view);
				_frontView = p_view as FrontView;
				_frontViewCanvas = _frontView.canvas as FrontViewCanvas;
			}

			/// <summary>
			/// Chooses an info card by business object type. Securities and positions get the
			/// strategy's leverage multiplier. A portfolio opens the editable compete card only in
			/// COMPETE mode, and in other modes p_editMode is ignored. Any other type opens
			/// nothing.
			/// </summary>
			protected virtual void OpenInfoCardForBusinessObject(BusinessObject p_businessObject, bool p_editMode)
			{
				switch (p_businessObject.GetBusinessObjectType())
				{
					case BusinessObject.BusinessObjectType.SECURITY:
						_frontView.OpenInfoCardForSecurity(p_businessObject as Security, p_editMode, _ownerStrategy._leverageMultiplier);
						break;
					case BusinessObject.BusinessObjectType.POSITION:
						_frontView.OpenSecurityInfoCardForPosition(p_businessObject as Position, p_editMode, _ownerStrategy._leverageMultiplier);
						break;
					case BusinessObject.BusinessObjectType.PORTFOLIO:					
						if (_ownerStrategy.ModeType == ModeType.COMPETE)
						{
							_frontView.OpenInfoCardForCompetePortfolio(p_businessObject as Portfolio, p_editMode);
						}
						else
						{
							_frontView.OpenInfoCardForPortfolio(p_businessObject as Portfolio);
						}
						break;
				}
			}
			
			/// <summary>
			/// The next three methods pass straight through to the front view's info card openers.
			/// </summary>
			protected void OpenCompetePortfolioCreationInfoCard(StrategyType p_strategy)
			{
				_frontView.OpenCompetePortfolioCreationInfoCard(p_strategy);
			}
			
			protected void OpenSimulateResultsInfoCard(Portfolio p_portfolio)
			{
				_frontView.OpenSimulateResultsPortfolioInfoCard(p_portfolio);
			}
			
			protected void OpenIntroModuleInfoCard(Portfolio p_portfolio, bool p_isFromHUB)
			{
				_frontView.OpenIntroModulePortfolioInfoCard(p_portfolio, p_isFromHUB);
			}
		}
		
		
		/// <summary>
		/// First step. It sets _ownerStrategy itself instead of calling the base Start. It then
		/// puts the front view into its starting state: the view object is hidden, the time period
		/// HUD is shown, the toggle buttons are visible but take no input, lateral gestures are
		/// off, the canvas state is NONE, the analysis period is selected and the trading period is
		/// deactivated.
		/// </summary>
		protected class StepStart : StrategyStep
		{
			protected FrontView _frontView;
			protected FrontViewCanvas _frontViewCanvas;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_frontView = p_view as FrontView;
				_frontViewCanvas = _frontView.canvas as FrontViewCanvas;
				// The view's GameObject is deactivated before the rest of the set-up, and nothing
				// in this step reactivates it.
				_frontView.gameObject.SetActive(false);
				
				_frontViewCanvas.SetTimePeriodHUDVisibility(true);
				
				_frontView.EnableToggleButtonsInputs(false);
				_frontView.SetToggleButtonsVisibility(true);
				_frontView.EnableLateralTriggersGestures(false);

				_frontView.ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType.NONE);
				
				// The hook runs before dynamic scaling is reactivated and the period slider is
				// reset, so a subclass that moves the card date does so ahead of both.
				SetCardToAnalysisEndDate();
				_frontView.ReactivatePlayforwardDynamicScaling();
				_frontView.ResetPeriodSliderData();
				
				_frontView.SetTargetPeriodState(TimePeriodType.ANALYSIS, PeriodData.PeriodStateType.SELECTED);
				_frontView.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.DEACTIVATED);
			}

			/// <summary>
			/// Empty hook. Subclasses override it to move the card to the analysis end date.
			/// </summary>
			protected virtual void SetCardToAnalysisEndDate(){}

			public override void Finish()
			{}

			public override StepType GetStepType()
			{
				return StepType.START;
			}
		}

		/// <summary>
		/// Entered when trading playback is paused. It stops playforward first and decides the next
		/// state only in the stop callback. If the card date equals the trading period's end date,
		/// it moves on to FRONTVIEW_FINISHED_TRADING. Otherwise it arms handlers for resuming,
		/// tapping and dragging.
		/// </summary>
		protected class StepFrontViewTradingStopped : FrontViewStrategyStep
		{
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);
				_ownerStrategy = p_strategy;
				// The slider stays disabled until the stop callback has decided. Only the
				// not-at-end branch, or the closing of an info card, enables it again.
				_frontView.EnablePeriodSliderBarInputs(false, true);
				_frontView.StopPlayforward(() =>
				{
					// The periods dictionary must contain a TRADING entry, or the indexer throws.
					// The comparison is exact DateTime equality, so a card one step short of the
					// end counts as not at the end.
					System.DateTime endDate = _frontView.GetTimePeriodsDictionary()[TimePeriodType.TRADING].currentPeriod.endDate;
					HandleOnStopPlayForward(_frontView.GetMainCard().GetCardDate() == endDate);
				});
			}

			/// <summary>
			/// Overridable decision point. Passing true leaves the step immediately; passing false
			/// subscribes the four handlers that Finish later removes.
			/// </summary>
			protected virtual void HandleOnStopPlayForward(bool p_isTradeEndDate)
			{
				if (p_isTradeEndDate)
				{
					ChangeStep(StepType.FRONTVIEW_FINISHED_TRADING);
				}
				else
				{
					// These handlers are subscribed only in this branch, while Finish removes all
					// four whether or not this branch ran.
					_frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
					_frontView.onTapMainCardBusinessObject += HandleOnTapMainCardBusinessObject;
					_frontView.onFinishedCloseInfoCard += HandleOnStrategyCloseSecurityInfoCard;
					_frontView.onStrategyClickButtonPlay += HandleOnStrategyTapMainCardResumeTrade;
					
					_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
					_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

					_frontView.EnablePeriodSliderBarInputs(true, true);
				}
			}

			public override void Finish()
			{
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
				_frontView.onFinishedCloseInfoCard -= HandleOnStrategyCloseSecurityInfoCard;
				_frontView.onTapMainCardBusinessObject -= HandleOnTapMainCardBusinessObject;
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardResumeTrade;
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_TRADING_STOPPED;
			}

			/// <summary>
			/// Disables the play button and the slider while the info card is open.
			/// HandleOnStrategyCloseSecurityInfoCard turns both back on when the card closes.
			/// </summary>
			protected virtual void HandleOnTapMainCardBusinessObject(BusinessObject p_businessObject)
			{
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_frontView.EnablePeriodSliderBarInputs(false, true);
				OpenInfoCardForBusinessObject(p_businessObject, p_editMode: false);
			}

			/// <summary>
			/// Empty hook for subclasses that react to a slider drag while trading is stopped.
			/// </summary>
			protected virtual void HandleOnPeriodSliderStopDragging(float p_percentage, TimePeriodType p_timePeriodType) { }

			protected virtual void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
			{
				_frontView.EnablePeriodSliderBarInputs(true, true);
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
			}
		
			/// <summary>
			/// Pressing play resumes by returning to FRONTVIEW_TRADING, which restarts playforward.
			/// </summary>
			protected virtual void HandleOnStrategyTapMainCardResumeTrade()
			{
				ChangeStep(StepType.FRONTVIEW_TRADING);
			}

			/// <summary>
			/// Opens the historical-data restriction popup with no callbacks and without its NO
			/// button.
			/// </summary>
			protected virtual void HandleInfoCardTapRestrictionTrigger()
			{
				_ownerStrategy.OpenRestrictionPopup(Static.Popup.AskType.EDIT_HISTORICAL_DATA, null, null, false);
			}
		}

		/// <summary>
		/// Waits before trading starts. Start sets the last transaction date to the card's analysis
		/// end date, then branches on whether the main card holds any equity pair connectors. With
		/// pairs, unpaired securities are faded out and the waiting handlers are armed. Without
		/// pairs, the behaviour is whatever StartWithoutPairs provides.
		/// </summary>
		protected class StepFrontViewWaitingTrading : FrontViewStrategyStep
		{
			protected Card _mainCard;
            protected bool _hasPairsCreated;
			protected	List<EquityPairConnector> _listEquityPairConnectors;
			protected	List<string> _listPairedSecurityCUSIPs;
			protected	List<BusinessObject> _listMainCardSecurities;
			protected	List<Security> _listUnpairedSecurities;

			protected Albeza.TweenService.ITweenService _fadeInOutSecuritiesTweenService;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				// A new tween service is created on every Start. It is used for the fade and is
				// cancelled in FinishedBackgroundChangeAnimation.
				_fadeInOutSecuritiesTweenService = Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
				base.Start(p_strategy, p_view);
				_mainCard = _frontView.GetMainCard();

				// CanTrade compares against this date, so trading is allowed once the card is at
				// or past the analysis end.
				_frontView.SetLastTransactionDate(_frontView.GetCardAnalysisEndDate());
                _hasPairsCreated = _mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR).Count > 0;

				if (_hasPairsCreated)
				{
					StartWithPairs();
				}
				else
				{
					StartWithoutPairs();
				}
            }

            /// <summary>
            /// Hides the securities that take no part in an activated pair. Their alpha is tweened
            /// linearly from 1 to 0 over 0.45; when the tween completes they are deactivated, the
            /// card is refreshed and only then are the handlers subscribed and the canvas shown.
            /// For example, with active securities A, B and C and one activated pair A–B, only C
            /// fades and is deactivated.
            /// </summary>
            protected virtual void StartWithPairs()
            {
				List<EquityPairConnector> connectorList = _mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
				List<string> pairedSecurityCUSIPs = GetPairedSecurityCUSIPsList(connectorList);
				List<BusinessObject> securities = _mainCard.GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.SECURITY);
				// The list is captured by both tween callbacks, so the securities that are faded
				// are exactly the ones that are later deactivated.
				List<Security> __listSecuritiesToHide = GetUnpairedSecuritiesList(securities, pairedSecurityCUSIPs);
				_fadeInOutSecuritiesTweenService.StartNewTween(1, 0, 0.45f, EaseType.LINEAR,
				  value =>
				  {
					  for (int i = 0; i < __listSecuritiesToHide.Count; ++i)
					  {
						  __listSecuritiesToHide[i].SetAlpha(value);
					  }
				  },
				  () =>
				  {
					  for (int i = 0; i < __listSecuritiesToHide.Count; ++i)
					  {
						  __listSecuritiesToHide[i].SetActivated(false);
					  }
					  _mainCard.UpdateAllBusinessObjectsRepresentation();
					  // The handlers are attached only in the completion callback, so taps and
					  // holds made during the fade are not handled by this step.
					  _frontView.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
					  _frontView.onFinishedCloseInfoCard += HandleOnStrategyCloseSecurityInfoCard;
					  _frontView.onStrategyClickButtonPlay += HandleOnStrategyTapMainCardResumeTrade;
					  _frontView.onTapMainCardBusinessObject += HandleOnStrategyTapMainCardBusinessObjectWithoutTransactions;

					  _frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
					  _frontView.ShowCanvas(_frontView.GetMainCardPlayedSteps(), _frontView.GetMainCard().GetAnalysisFrequency());
				  },
				  Albeza.TweenLoopType.NONE,
				  Albeza.UpdateTimeType.UPDATE
				  );
            }

			/// <summary>
			/// Removing before adding keeps at most one subscription, however many times this is
			/// called with true.
			/// </summary>
			protected virtual void EnableFrontViewHoldToSandbox(bool p_enabled)
			{
				if(p_enabled)
				{
					_frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
					_frontView.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
				}
				else
				{
					_frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
				}
			}

            /// <summary>
            /// Empty by default. Without an override, a card with no pairs leaves this step with no
            /// input handlers.
            /// </summary>
            protected virtual void StartWithoutPairs()
            {
			}

            /// <summary>
            /// Removes the four handlers added in StartWithPairs. Removal is harmless when the
            /// no-pairs path never added them.
            /// </summary>
            public override void Finish()
			{
				_frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
				_frontView.onFinishedCloseInfoCard -= HandleOnStrategyCloseSecurityInfoCard;
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardResumeTrade;
				_frontView.onTapMainCardBusinessObject -= HandleOnStrategyTapMainCardBusinessObjectWithoutTransactions;
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_WAITING_TRADING;
			}

			/// <summary>
			/// Starts the circular transition into the sandbox. When its background animation
			/// completes, FinishedBackgroundChangeAnimation runs.
			/// </summary>
			protected virtual void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
			{
				_frontView.AttemptToStartCircularTransitionToSandbox(p_fingerDownEvent, FinishedBackgroundChangeAnimation);
			}

			/// <summary>
			/// Closing an info card only re-enables the play button; the slider is left as it was.
			/// </summary>
			protected virtual void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
			{
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
			}

			/// <summary>
			/// Empty hook; subclasses decide what play does in this state.
			/// </summary>
			protected virtual void HandleOnStrategyTapMainCardResumeTrade()
			{
			}

			/// <summary>
			/// Disables play and the slider and opens the card read-only, because edit mode is
			/// always false here.
			/// </summary>
			protected virtual void HandleOnStrategyTapMainCardBusinessObjectWithoutTransactions(BusinessObject p_businessObject)
			{
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_frontView.EnablePeriodSliderBarInputs(false, true);
				OpenInfoCardForBusinessObject(p_businessObject, p_editMode: false);
			}

			/// <summary>
			/// Runs after the background animation into the sandbox. It disables main-card presses,
			/// recomputes the pair and unpaired lists into fields that subclasses can read, and
			/// sets the unpaired securities activated again. GetUnpairedSecuritiesList keeps only
			/// securities that are still activated, so if the fade has not finished, the securities
			/// that are mid-fade are the ones collected. The fade tween is then cancelled.
			/// </summary>
			protected virtual void FinishedBackgroundChangeAnimation()
			{
				_frontView.DisableMainCardPress();
				Card mainCard = _frontView.GetMainCard();
				_listEquityPairConnectors = mainCard.GetConnectorListByType<EquityPairConnector>(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR);
				_listPairedSecurityCUSIPs = GetPairedSecurityCUSIPsList(_listEquityPairConnectors); 
				_listMainCardSecurities = mainCard.GetBusinessObjectListByType<BusinessObject>(BusinessObject.BusinessObjectType.SECURITY);
				_listUnpairedSecurities = GetUnpairedSecuritiesList(_listMainCardSecurities, _listPairedSecurityCUSIPs);
				
				for (int i = 0; i < _listUnpairedSecurities.Count; ++i)
				{
					_listUnpairedSecurities[i].SetActivated(true);
				}
				mainCard.UpdateAllBusinessObjectsRepresentation();
				_fadeInOutSecuritiesTweenService.CancelTween();
			}

			/// <summary>
			/// Builds the distinct unique IDs of every business object connected by a pair whose
			/// serialized data has pairActivated set. Each connector's data must be
			/// EquityPairConnectorSerializedData, or the as-cast yields null and the field read
			/// throws. For example, activated pairs (A,B) and (B,C) plus an inactive pair (D,E)
			/// give [A, B, C].
			/// </summary>
			protected List<string> GetPairedSecurityCUSIPsList(List<EquityPairConnector> p_listEquityPairConnectors)
			{
				List<string> pairedSecurityCUSIPs = new List<string>();
				for (int i = 0; i < p_listEquityPairConnectors.Count; i++)
				{
					if ((p_listEquityPairConnectors[i].GetConnectorSerializedData() as EquityPairConnectorSerializedData).pairActivated)
					{
						List<ConnectedBusinessObjectInfo> listConnectedBusinessObjects =
							p_listEquityPairConnectors[i].GetConnectorSerializedData().listConnectedBusinessObjectsInformation;
						for (int j = 0; j < listConnectedBusinessObjects.Count; j++)
						{
							// A linear Contains check removes duplicates and keeps first-seen
							// order.
							if (!pairedSecurityCUSIPs.Contains(listConnectedBusinessObjects[j].businessObjectUniqueID))
								pairedSecurityCUSIPs.Add(listConnectedBusinessObjects[j].businessObjectUniqueID);
						}
					}
				}

				return pairedSecurityCUSIPs;
			}

			/// <summary>
			/// Returns the activated securities whose CUSIP is not in the paired list. Each element
			/// is hard-cast to Security, so any other business object throws InvalidCastException.
			/// The paired list holds connector unique IDs, so this match depends on a security's
			/// unique ID being its CUSIP. For example, activated A, B and C with paired [A, B] give
			/// [C], and a deactivated D is skipped.
			/// </summary>
			protected List<Security> GetUnpairedSecuritiesList(List<BusinessObject> p_listSecurities, List<string> p_listPairedSecurityCUSIPs)
			{
				List<Security> unpairedSecurities = new List<Security>();
				for(int i = 0; i < p_listSecurities.Count; ++i)
				{
					Security security = (Security) p_listSecurities[i];
					if (p_listSecurities[i].IsActivated() && !p_listPairedSecurityCUSIPs.Contains((security.GetBusinessObjectData() as SecuritySerializedData).cusip))
					{
						unpairedSecurities.Add(security);
					}
				}

				return unpairedSecurities;
			}
		}


		/// <summary>
		/// Reached when trading has run to the trading end date. It enables the toggles, the slider
		/// and the business object colliders. The play button shows PLAY but stays disabled, and
		/// the only way onward in this class is dragging the slider off the last step.
		/// </summary>
		protected class StepFrontViewFinishedTrading : FrontViewStrategyStep
		{
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);
				
				_frontView.EnableToggleButtonsInputs(true);
				_frontView.EnablePeriodSliderBarInputs(true, true);
				_frontView.EnableCardBusinessObjectColliders(true);

				_frontView.onFinishedCloseInfoCard += HandleCloseInfoCard;
				_frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
				_frontView.onTapMainCardBusinessObject += HandleTapBusinessObjectWithTransactions;

				_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
			}

			public override void Finish()
			{
				// The toggle buttons enabled by Start are disabled again here.
				_frontView.EnableToggleButtonsInputs(false);
				_frontView.onFinishedCloseInfoCard -= HandleCloseInfoCard;
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
				_frontView.onTapMainCardBusinessObject -= HandleTapBusinessObjectWithTransactions;
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_FINISHED_TRADING;
			}

			/// <summary>
			/// Empty hooks for subclasses that handle taps, and closed positions with a gain, after
			/// trading.
			/// </summary>
			protected virtual void HandleTapBusinessObjectWithTransactions(BusinessObject p_businessObject){}
			protected virtual void HandleOnStrategyClosePositionWithGain(string p_uniqueID) {}			
			
			/// <summary>
			/// Both values are relative to the period start. The card's current step is compared
			/// with endStep minus startStep using exact float equality. For example, with startStep
			/// 10 and endStep 70 the last step is 60: a card at step 60 stays in this step, while a
			/// card dragged to step 45 moves to FRONTVIEW_TRADING_STOPPED.
			/// </summary>
			protected virtual void HandleOnPeriodSliderStopDragging(float p_stepPercentage, TimePeriodType p_timePeriodType)
			{
				float currentStep = _frontView.GetMainCard().GetCardCurrentStepInPeriod();
				float endStep = _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - _frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;

				if (currentStep != endStep)
				{
					ChangeStep(StepType.FRONTVIEW_TRADING_STOPPED);
				}
			}

			/// <summary>
			/// Empty hook, subscribed to the closing of info cards.
			/// </summary>
			protected virtual void HandleCloseInfoCard(InfoCard.InfoCardType p_cardType){}
		}

		/// <summary>
		/// Pause state of analysis playback, the counterpart of StepFrontViewTradingStopped that
		/// uses the ANALYSIS period. The decision is made only in StopPlayforward's callback. At
		/// the analysis end date it moves on to FRONTVIEW_WAITING_ENTER_SANDBOX; otherwise it arms
		/// the play, tap, close and drag handlers.
		/// </summary>
		protected class StepFrontViewPlaybackStopped : FrontViewStrategyStep
		{
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);
				_frontView.EnablePeriodSliderBarInputs(false, true);
				_frontView.StopPlayforward(() =>
				{
					System.DateTime endDate = _frontView.GetTimePeriodsDictionary()[TimePeriodType.ANALYSIS].currentPeriod.endDate;
							
					//Did we came here because it finished charting?
					if (_frontView.GetMainCard().GetCardDate() == endDate)
					{
						ChangeStep(StepType.FRONTVIEW_WAITING_ENTER_SANDBOX);
					}
					else
					{
						_frontView.onStrategyClickButtonPlay += HandleOnStrategyTapPlayButtonResumePlayback;
						_frontView.onTapMainCardBusinessObject += HandleOnStrategyTapMainCardBusinessObjectWithoutTransactions;
						_frontView.onFinishedCloseInfoCard += HandleCloseInfoCard;
						_frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
								
						_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
						_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
								
						_frontView.EnablePeriodSliderBarInputs(true, true);
					}
				});
			}

			/// <summary>
			/// Removes all four handlers, including when the at-end branch never subscribed them.
			/// </summary>
			public override void Finish()
			{
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapPlayButtonResumePlayback;
				_frontView.onTapMainCardBusinessObject -= HandleOnStrategyTapMainCardBusinessObjectWithoutTransactions;
				_frontView.onFinishedCloseInfoCard -= HandleCloseInfoCard;
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
			}

			/// <summary>
			/// After a drag, slider and play are locked while playforward stops, then the step is
			/// compared the same way as in StepFrontViewFinishedTrading. On the last step
			/// FrontViewPlaybackChangeStep runs. Otherwise only the play button comes back; the
			/// slider stays disabled until an info card closes.
			/// </summary>
			private void HandleOnPeriodSliderStopDragging(float p_percentage, TimePeriodType p_timePeriodType)
			{
					_frontView.EnablePeriodSliderBarInputs(false, true);
					_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
					_frontView.StopPlayforward(() =>
						{
					float mainCardStep = _frontView.GetMainCard().GetCardCurrentStepInPeriod();
					float maxStep = _frontView.GetMainCard().GetTimePeriodData().currentPeriod.endStep - _frontView.GetMainCard().GetTimePeriodData().currentPeriod.startStep;
					if (mainCardStep == maxStep)
					{
						FrontViewPlaybackChangeStep();
					}
					else
					{
						_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
					}
				});
				
			}

			/// <summary>
			/// Resumes analysis playback by returning to FRONTVIEW_PLAYBACK.
			/// </summary>
			private void HandleOnStrategyTapPlayButtonResumePlayback()
			{
				ChangeStep(StepType.FRONTVIEW_PLAYBACK);
			}

			/// <summary>
			/// Locks play and the slider and opens a read-only card; HandleCloseInfoCard unlocks
			/// both.
			/// </summary>
			private void HandleOnStrategyTapMainCardBusinessObjectWithoutTransactions(BusinessObject p_businessObject)
			{
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_frontView.EnablePeriodSliderBarInputs(false, true);
				OpenInfoCardForBusinessObject(p_businessObject, p_editMode: false);
			}

			private void HandleCloseInfoCard(InfoCard.InfoCardType p_type)
			{
				_frontView.EnablePeriodSliderBarInputs(true, true);
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
			}
			
			/// <summary>
			/// Overridable target for reaching the end through a drag; by default the same step as
			/// reaching it by playback.
			/// </summary>
			protected virtual void FrontViewPlaybackChangeStep()
			{
				ChangeStep(StepType.FRONTVIEW_WAITING_ENTER_SANDBOX);
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_PLAYBACK_STOPPED;
			}
		}
		
		
		/// <summary>
		/// Playback during the trading period. It derives directly from StrategyStep and sets its
		/// own fields, so the view must be a FrontView. While playing, a tap on the card, the play
		/// button, or dragging the slider pauses it. Reaching the trading end leads to
		/// FRONTVIEW_FINISHED_TRADING. Reaching the analysis end waits for play instead.
		/// </summary>
		protected class StepFrontViewTrading : StrategyStep
		{
			protected FrontView _frontView;
			protected FrontViewCanvas _frontViewCanvas;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_frontView = p_view as FrontView;
				_frontViewCanvas = _frontView.canvas as FrontViewCanvas;
				AttemptToStartPlayforward();
			}
			
			/// <summary>
			/// Removes both possible play-button handlers, since which one is attached depends on
			/// where playback stopped.
			/// </summary>
			public override void Finish()
			{
				_frontView.onTapMainCard -= HandleOnStrategyTapMainCardStopTrade;
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
				_frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardStopTrade;
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapPlayButton;
			}
			
			/// <summary>
			/// Bound both to a card tap and to the play button, which shows PAUSE while playing.
			/// </summary>
			protected virtual void HandleOnStrategyTapMainCardStopTrade()
			{
				ChangeStep(StepType.FRONTVIEW_TRADING_STOPPED);
			}
			
			/// <summary>
			/// Unsubscribes itself first so that one press restarts playforward only once; the next
			/// arrange callback attaches the pause handlers again.
			/// </summary>
			protected virtual void HandleOnStrategyTapPlayButton()
			{
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapPlayButton;
				AttemptToStartPlayforward();
			}

			/// <summary>
			/// Starting a drag stops playforward with no callback; the decision waits for the end
			/// of the drag.
			/// </summary>
			protected virtual void HandleOnPeriodSliderStartDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				_frontView.StopPlayforward();
			}
			
			/// <summary>
			/// The playing-state handlers are removed before stopping, so nothing can pause twice.
			/// Once stopped, the card date picks the outcome: the trading end finishes trading, the
			/// analysis end waits for play with the slider enabled, and any other date resumes
			/// playforward, which attaches the handlers again.
			/// </summary>
			protected virtual void HandleOnPeriodSliderStopDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				_frontView.onTapMainCard -= HandleOnStrategyTapMainCardStopTrade;
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
				_frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardStopTrade;

				_frontView.EnablePeriodSliderBarInputs(false, true);
				_frontView.StopPlayforward(() =>
				{
					Dictionary<TimePeriodType, TimePeriodVO> periodsDict = _frontView.GetTimePeriodsDictionary();
					
					System.DateTime cardDate = _frontView.GetMainCard().GetCardDate();
					
					System.DateTime tradeEndDate = periodsDict[TimePeriodType.TRADING].currentPeriod.endDate;
					System.DateTime analysisEndDate = periodsDict[TimePeriodType.ANALYSIS].currentPeriod.endDate; 
					
					if (cardDate == tradeEndDate)
					{
						ChangeStep(StepType.FRONTVIEW_FINISHED_TRADING);
					}
					else if (cardDate == analysisEndDate)
					{
						_frontView.EnablePeriodSliderBarInputs(true, true);
						_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
						_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
						
						// Removing before adding keeps a single play handler across repeated
						// drags.
						_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapPlayButton;
						_frontView.onStrategyClickButtonPlay += HandleOnStrategyTapPlayButton;
					}
					else
					{
						AttemptToStartPlayforward();
					}
				});
			}
			
			/// <summary>
			/// Disables the slider, raises the background volume and asks the view to start
			/// playforward with two callbacks. The first checks whether the card has reached a
			/// period end: at the trading end, play is disabled and the step moves to
			/// FRONTVIEW_FINISHED_TRADING; at the analysis end, play is enabled with a PLAY image
			/// and a single resume handler; at any other date nothing happens. The second enables
			/// the slider, attaches the pause and drag handlers, and shows a PAUSE button.
			/// </summary>
			protected virtual void AttemptToStartPlayforward()
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);
				AudioManager.instance.TurnUpBackgroundVolume();

				_frontView.AttemptToStartPlayForward(() =>
				{
					Dictionary<TimePeriodType, TimePeriodVO> periodsDict = _frontView.GetTimePeriodsDictionary();
					
					System.DateTime cardDate = _frontView.GetMainCard().GetCardDate();

					System.DateTime tradeEndDate = periodsDict[TimePeriodType.TRADING].currentPeriod.endDate;
					System.DateTime analysisEndDate = periodsDict[TimePeriodType.ANALYSIS].currentPeriod.endDate; 

					if (cardDate == tradeEndDate)
					{
						_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
						_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
						ChangeStep(StepType.FRONTVIEW_FINISHED_TRADING);
					}
					else if (cardDate == analysisEndDate)
					{
						_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
						_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);

						// Both play handlers are removed before the resume handler is added, so
						// one press cannot both pause and resume.
						_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardStopTrade;
						_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapPlayButton;
						
						_frontView.onStrategyClickButtonPlay += HandleOnStrategyTapPlayButton;
					}
				},
				() =>
				{
					_frontView.EnablePeriodSliderBarInputs(true, true);
					// Each handler is removed before it is added, so repeated arrange callbacks do
					// not stack duplicates.
					_frontView.onTapMainCard -= HandleOnStrategyTapMainCardStopTrade;
					_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardStopTrade;
					_frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
					_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
					_frontView.onTapMainCard += HandleOnStrategyTapMainCardStopTrade;
					_frontView.onStrategyClickButtonPlay += HandleOnStrategyTapMainCardStopTrade;
					_frontView.onPeriodSliderStartDragging += HandleOnPeriodSliderStartDragging;
					_frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
					
					_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);
					_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
					
					HandleFinishArrange();
				});
			}

			/// <summary>
			/// Overridable end of the arrange callback; by default it shows the benchmark markers
			/// on the rulers.
			/// </summary>
			protected virtual void HandleFinishArrange()
			{
				_frontView.EnableRulersBenchmarkMarkers();
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_TRADING;
			}
		}
		
		/// <summary>
		/// Only caches the front view. It subscribes to nothing, so input here comes entirely from
		/// subclasses.
		/// </summary>
		protected class StepFrontViewWaitingEnterSandbox : FrontViewStrategyStep
		{
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);
			}
			
			public override void Finish()
			{
			}
			
			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_WAITING_ENTER_SANDBOX;
			}
		}
		
		/// <summary>
		/// Lets the user open positions before trading. It sets the last transaction date to the
		/// analysis end date and records the card's current form. If the card data has a security
		/// group and the form is not SPATIAL_POINT, the CallChangeForm hook runs; if there is no
		/// group and the form is not SPATIAL_TILE, the card switches to tile form. It then shows
		/// the canvas, arms the handlers, enables the toggles and keeps the slider disabled.
		/// </summary>
		protected class StepFrontViewWaitForOpenPosition : FrontViewStrategyStep
		{
			protected FormType _previousFormType;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				base.Start(p_strategy, p_view);

				_frontView.SetLastTransactionDate(_frontView.GetCardAnalysisEndDate());

				_previousFormType = _frontView.GetMainCard().GetCurrentForm();
				// List.Find returns null when no security of type SECURITY_GROUP exists, and that
				// null selects the tile branch below.
				SecuritySerializedData listSecurityGroup =
					_frontView.GetMainCardData(false).GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY)
						.Find(x => x.securityType == Security.SecurityType.SECURITY_GROUP);

				if (listSecurityGroup != null && _frontView.GetMainCard().GetCurrentForm() != FormType.SPATIAL_POINT)
				{
					CallChangeForm();
				}
				else if (listSecurityGroup == null && _frontView.GetMainCard().GetCurrentForm() != FormType.SPATIAL_TILE)
				{
					_frontView.GetMainCard().ChangeForm(FormType.SPATIAL_TILE);
				}

				_frontView.ShowCanvas(_frontView.GetMainCardPlayedSteps(), _frontView.GetMainCard().GetAnalysisFrequency());

				_frontView.onHoldFingerOnMainCard += HandleOnStrategyHoldFingerOnMainCard;
				_frontView.onFinishedCloseInfoCard += HandleOnStrategyCloseSecurityInfoCard;
				_frontView.onStrategyClickButtonPlay += HandleOnStrategyTapMainCardResumeTrade;
				_frontView.onTapMainCardBusinessObject += HandleOnStrategyTapMainCardBusinessObjectWithTransactions;

                _frontView.EnableToggleButtonsInputs(true);
                _frontView.EnablePeriodSliderBarInputs(false, true);
			}
			
			/// <summary>
			/// Empty hook, used only when a security group exists and the card is not already in
			/// point form.
			/// </summary>
			protected virtual void CallChangeForm(){}

            public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_WAIT_OPEN_POSITION;
			}

			public override void Finish()
			{
				_frontView.onHoldFingerOnMainCard -= HandleOnStrategyHoldFingerOnMainCard;
				_frontView.onFinishedCloseInfoCard -= HandleOnStrategyCloseSecurityInfoCard;
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardResumeTrade;
				_frontView.onTapMainCardBusinessObject -= HandleOnStrategyTapMainCardBusinessObjectWithTransactions;
			}

			/// <summary>
			/// Empty hook for holding a finger on the main card in this state.
			/// </summary>
			protected virtual void HandleOnStrategyHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
			{
				
			}
			

			/// <summary>
			/// Edit mode comes from CanTrade, which is true once the card date is at or after the
			/// last transaction date that Start set to the analysis end date; a card still before
			/// that date opens read-only.
			/// </summary>
			protected virtual void HandleOnStrategyTapMainCardBusinessObjectWithTransactions(BusinessObject p_businessObject)
			{
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				_frontView.EnablePeriodSliderBarInputs(false, true);
				
				OpenInfoCardForBusinessObject(p_businessObject, _ownerStrategy.CanTrade());
			}

			/// <summary>
			/// Keeps the slider disabled and enables play only when the card holds at least one
			/// Position. For example, closing a card with no positions opened leaves play disabled.
			/// </summary>
			protected virtual void HandleOnStrategyCloseSecurityInfoCard(InfoCard.InfoCardType p_type)
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);
				if (_frontView.GetMainCard().GetBusinessObjectListByType<Position>(BusinessObject.BusinessObjectType.POSITION).Count>0)
				{
				_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
				}
				else
				{
					_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
				}
			}
			
			/// <summary>
			/// Reactivates dynamic scaling and selects the trading period. It does not change step
			/// itself.
			/// </summary>
			protected virtual void HandleOnStrategyTapMainCardResumeTrade()
			{
				_frontView.ReactivatePlayforwardDynamicScaling();
				_frontView.SetTargetPeriodState(TimePeriodType.TRADING, PeriodData.PeriodStateType.SELECTED);
			}

			protected List<Security> _listCardToBeRemovedEquities = new List<Security>();

		}
		
		/// <summary>
		/// Playback during the analysis period. When the view calls the first callback, play is
		/// disabled and playforward is stopped, then FRONTVIEW_WAITING_ENTER_SANDBOX follows
		/// through an overridable hook. The second callback arms the pause and drag handlers.
		/// </summary>
		protected class StepFrontViewPlayback : StrategyStep
		{
			protected FrontView _frontView;
			protected FrontViewCanvas _frontViewCanvas;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_frontView = p_view as FrontView;
				_frontViewCanvas = _frontView.canvas as FrontViewCanvas;
				AttemptToStartPlayforward();
			}
			
			public override void Finish()
			{
				_frontView.onTapMainCard -= HandleOnStrategyTapMainCardStopPlayback;
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardStopPlayback;
				_frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
			}
			
			/// <summary>
			/// Same shape as StepFrontViewTrading's method, but with no period-end checks: the
			/// first callback always leads on to the next step.
			/// </summary>
			protected virtual void AttemptToStartPlayforward()
			{
				_frontView.EnablePeriodSliderBarInputs(false, true);
				AudioManager.instance.TurnUpBackgroundVolume();
				
				_frontView.AttemptToStartPlayForward(() =>
				{
					_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PLAY);
					_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.DISABLED);
					_frontView.StopPlayforward(() =>
					{
						StepFrontViewAttemptToStartPlayForwardChangeStep();
					});
				},
				() =>
				{
					StepFrontViewAttemptToStartPlayForwardFinishArrange();
				});
			}

			protected virtual void StepFrontViewAttemptToStartPlayForwardChangeStep()
			{
				ChangeStep(StepType.FRONTVIEW_WAITING_ENTER_SANDBOX);
			}
			
			/// <summary>
			/// Enables the slider, attaches the pause handlers and switches the button to PAUSE.
			/// </summary>
			protected virtual void StepFrontViewAttemptToStartPlayForwardFinishArrange()
			{
				_frontView.EnablePeriodSliderBarInputs(true, true);
				_frontView.onTapMainCard += HandleOnStrategyTapMainCardStopPlayback;
				_frontView.onStrategyClickButtonPlay += HandleOnStrategyTapMainCardStopPlayback;
				_frontView.onPeriodSliderStartDragging += HandleOnPeriodSliderStartDragging;
				_frontView.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
					
				_frontViewCanvas.SetPlaybackButtonImageForAction(FrontViewCanvas.ButtonActionType.PAUSE);
				_frontViewCanvas.ChangePlaybackButtonState(FrontViewCanvas.PlaybackButtonState.ENABLED);
			}
			
			/// <summary>
			/// Only detaches the playing-state handlers. It neither restarts playback nor changes
			/// step.
			/// </summary>
			protected virtual void HandleOnPeriodSliderStopDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				_frontView.onTapMainCard -= HandleOnStrategyTapMainCardStopPlayback;
				_frontView.onStrategyClickButtonPlay -= HandleOnStrategyTapMainCardStopPlayback;
				_frontView.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				_frontView.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
			}
			
			/// <summary>
			/// A card tap or a press of the play button pauses by moving to
			/// FRONTVIEW_PLAYBACK_STOPPED.
			/// </summary>
			protected virtual void HandleOnStrategyTapMainCardStopPlayback()
			{
				ChangeStep(StepType.FRONTVIEW_PLAYBACK_STOPPED);
			}

			protected virtual void HandleOnPeriodSliderStartDragging(float p_step, TimePeriodType p_timePeriodType)
			{
				_frontView.StopPlayforward();
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_PLAYBACK;
			}
		}

		/// <summary>
		/// Caches the front view, its canvas and the strategy's generic canvas for subclasses. The
		/// sealed GetStepType fixes this step's type for every subclass.
		/// </summary>
		protected class StepFrontViewSelectEquities : StrategyStep
		{
			protected FrontView _frontView;
			protected FrontViewCanvas _frontViewCanvas;
			protected GenericCanvas _genericCanvas;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_frontView = p_view as FrontView;
				_frontViewCanvas = _frontView.canvas as FrontViewCanvas;
				_genericCanvas = _ownerStrategy._genericCanvas;
			}

			public override void Finish(){}

			public sealed override StepType GetStepType()
			{
				return StepType.FRONTVIEW_SELECT_EQUITIES;
			}
			
			protected virtual void HandleSwitchToSpatial() {}
		}
		
		/// <summary>
		/// Caches the front view and turns on reactions for the main card. It does not set
		/// _ownerStrategy.
		/// </summary>
		protected class StepFrontViewAutomaticEnterSandbox : StrategyStep
		{
			protected FrontView _frontView;
			protected FrontViewCanvas _frontViewCanvas;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_frontView = p_view as FrontView;
				_frontViewCanvas = _frontView.canvas as FrontViewCanvas;
				_frontView.GetMainCard().SetReactionState(true);
			}
			
			public override void Finish()
			{}
			
			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_AUTOMATIC_ENTER_SANDBOX;
			}
		}
	
		
		/// <summary>
		/// Only caches the front view; the selection itself belongs to subclasses.
		/// </summary>
		protected class StepFrontViewAutomaticSelectSecurityForSandbox : StrategyStep
		{
			protected FrontView _frontView;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_frontView = p_view as FrontView;
			}
			
			public override void Finish()
			{}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_AUTOMATIC_SELECT_SECURITY_FOR_SANDBOX;
			}
		}
		
		/// <summary>
		/// Sandbox step that returns to the front view on a finger hold. The step entered there
		/// depends on the card's equity graphic complement.
		/// </summary>
		protected class StepSandboxSlopeAndGroups : StrategyStep
		{
			protected SandboxView _sandboxView;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_sandboxView = p_view as SandboxView;
				_sandboxView.onHoldFingerOnMainCard += HoldFingerToFrontView;
			}
			
			public override void Finish()
			{
				_sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;
			}

			/// <summary>
			/// When the circular transition ends, the view is changed first and the step only in
			/// ChangeView's completion callback. At that point _currentView is already FRONT_VIEW,
			/// so the new step is started with the front view. A card showing SLOPE goes to
			/// FRONTVIEW_WAITING_FOR_OPEN_POSITION; any other complement goes to
			/// FRONTVIEW_WAITING_ENTER_SANDBOX.
			/// </summary>
			protected virtual void HoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent)
			{
				_sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, () =>
				{
					StepType nextStepType = StepType.FRONTVIEW_WAITING_ENTER_SANDBOX;
					if (_sandboxView.GetMainCard().GetEquityGraphicComplementState() == Card.EquityGraphicComplementType.SLOPE)
					{
						nextStepType = StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION;
					}

					ChangeView(View.ViewType.FRONT_VIEW, () =>
					{
						ChangeStep(nextStepType);
					});
				});
			}

			/// <summary>
			/// Empty hook for sandbox state changes.
			/// </summary>
			protected virtual void HandleChangeSandboxState() { }

			public sealed override StepType GetStepType()
			{
				return StepType.SANDBOX_SLOPE_AND_GROUPS;
			}
		}

		/// <summary>
		/// Hides the ANALYSIS_END hint and attaches the hold handler once, by removing it before
		/// adding it.
		/// </summary>
		protected class StepSandboxCreatePairs : StrategyStep
		{
			protected SandboxView _sandboxView;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_sandboxView = p_view as SandboxView;
				HintManager.instance.HideTargetHint("ANALYSIS_END", HintManager.HintTransitionType.NONE);
				
				_sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;
				_sandboxView.onHoldFingerOnMainCard += HoldFingerToFrontView;
			}

			public override void Finish()
			{
				_sandboxView.onHoldFingerOnMainCard -= HoldFingerToFrontView;
			}

			protected virtual void HoldFingerToFrontView(Card p_card, FingerDownEvent p_fingerDownEvent)
			{
				
			}

			public sealed override StepType GetStepType()
			{
				return StepType.SANDBOX_CREATE_PAIRS;
			}
		}		
		
		/// <summary>
		/// Waits for a security tap in the drag-and-drop sandbox state; the current sandbox state
		/// must be a SandboxDragDropValuesState. The card axes must be risk on X and return on Y.
		/// If they are not, the axes are changed first and the handlers are armed in that change's
		/// callback; otherwise they are armed at once.
		/// </summary>
		protected class StepSandboxWaitingForSelectSecurity : StrategyStep
		{
			protected SandboxView _sandboxView;
			protected SandboxDragDropValuesState _dragDropSandboxState;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_sandboxView = p_view as SandboxView;
				_dragDropSandboxState = _sandboxView.currentSandboxStateInstance as SandboxDragDropValuesState;
				// Attaches the tap and value card handlers and turns on reactions for securities
				// only.
				System.Action callbackAficheCards = () =>
				{
					_sandboxView.onTapMainCardBusinessObject += HandleStrategyTapMainCardBusinessObject;
					_dragDropSandboxState.onStartOpenSecondValueCard += HandleStartOpenSecondValueCard;
					_dragDropSandboxState.onFinishOpenSecondValueCard += HandleFinishOpenSecondValueCard;
					_dragDropSandboxState.onFinishCloseMainValueCard += HandleCloseMainValueCard;

					_sandboxView.GetMainCard().SetReactionStatePerBOType(BusinessObject.BusinessObjectType.SECURITY, true);
				};

				if(_sandboxView.GetMainCard().GetXAxisValueType() != Card.AxisValueType.RISK ||
				   _sandboxView.GetMainCard().GetYAxisValueType() != Card.AxisValueType.RETURN)
				{
					_sandboxView.ChangeCardAxisValueTypes(Card.AxisValueType.RISK, Card.AxisValueType.RETURN, callbackAficheCards);
				}
				else
				{
					callbackAficheCards();
				}
			}

			public override void Finish()
			{
				_sandboxView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
				_dragDropSandboxState.onStartOpenSecondValueCard -= HandleStartOpenSecondValueCard;
				_dragDropSandboxState.onFinishOpenSecondValueCard -= HandleFinishOpenSecondValueCard;
				_dragDropSandboxState.onFinishCloseMainValueCard -= HandleCloseMainValueCard;
			}

			/// <summary>
			/// While the value card opens, the main card's close event is not handled. The handler
			/// is re-attached in OpenValueCard's completion callback.
			/// </summary>
			protected virtual void HandleStrategyTapMainCardBusinessObject(BusinessObject p_businessObject)
			{
				_dragDropSandboxState.onFinishCloseMainValueCard -= HandleCloseMainValueCard;
				_dragDropSandboxState.OpenValueCard(p_businessObject, () =>
				{
					
					_dragDropSandboxState.onFinishCloseMainValueCard += HandleCloseMainValueCard;
				});
			}

			/// <summary>
			/// Removing before adding keeps exactly one tap handler after each close.
			/// </summary>
			protected virtual void HandleCloseMainValueCard()
			{
				_sandboxView.onTapMainCardBusinessObject -= HandleStrategyTapMainCardBusinessObject;
				_sandboxView.onTapMainCardBusinessObject += HandleStrategyTapMainCardBusinessObject;
			}
			
			/// <summary>
			/// Empty hooks around the opening of the second value card.
			/// </summary>
			protected virtual void HandleStartOpenSecondValueCard(){}

			protected virtual void HandleFinishOpenSecondValueCard(){}

			public override StepType GetStepType()
			{
				return StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY;
			}
		}

		/// <summary>
		/// Caches the sandbox view and its create-groups state for subclasses; nothing is
		/// subscribed.
		/// </summary>
		protected class StepSandboxAutomaticSlopeAndGroups : StrategyStep
		{
			protected SandboxView _sandboxView;
			protected SandboxCreateGroupsState _createGroupsSandboxState;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_sandboxView = p_view as SandboxView;
				_createGroupsSandboxState = _sandboxView.currentSandboxStateInstance as SandboxCreateGroupsState;
			}

			public override void Finish() { }

			public override StepType GetStepType()
			{
				return StepType.SANDBOX_AUTOMATIC_SLOPE_AND_GROUPS;
			}
		}

		/// <summary>
		/// Group creation in the sandbox. Start subscribes nothing, but Finish removes both the
		/// group creation and the hold handler, so a subclass that attaches them gets their cleanup
		/// here.
		/// </summary>
		protected class StepSandboxCreateGroups : StrategyStep
		{
			protected SandboxView _sandboxView;
			protected SandboxCreateGroupsState _createGroupsSandboxState;
			/// <summary>
			/// Starts at 0. It changes only when the count moves from zero to positive or back to
			/// zero.
			/// </summary>
			protected int _lastGroupCount;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_sandboxView = p_view as SandboxView;
				_createGroupsSandboxState = _sandboxView.currentSandboxStateInstance as SandboxCreateGroupsState;
			}

			public override void Finish()
			{
				_createGroupsSandboxState.onGroupCreation -= HandleOnGroupCreation;
				_sandboxView.onHoldFingerOnMainCard -= HandleOnHoldFingerOnMainCard;
			}

			public override StepType GetStepType()
			{
				return StepType.SANDBOX_CREATE_GROUPS;
			}

			/// <summary>
			/// Acts only on transitions. A move from 0 to a positive count enables inputs with the
			/// strategy's flag and attaches the hold handler; a move to 0 detaches it and disables
			/// inputs. For example, counts 0, 2, 3, 0, 1 enable at 2, do nothing at 3, disable at 0
			/// and enable again at 1. A negative count matches neither branch.
			/// </summary>
			protected virtual void HandleOnGroupCreation(int p_groupCount)
			{
				if (p_groupCount > 0 && _lastGroupCount == 0)
				{
					_sandboxView.EnableInputs(_ownerStrategy.inputsEnabled);
					_sandboxView.onHoldFingerOnMainCard += HandleOnHoldFingerOnMainCard;
					_lastGroupCount = p_groupCount;
				}
				else if (p_groupCount == 0)
				{
					_sandboxView.onHoldFingerOnMainCard -= HandleOnHoldFingerOnMainCard;
					_sandboxView.EnableInputs(false);
					_lastGroupCount = p_groupCount;
				}
			}

			/// <summary>
			/// Holding on the card after groups exist goes back to the front view, then to
			/// FRONTVIEW_WAITING_FOR_OPEN_POSITION.
			/// </summary>
			protected virtual void HandleOnHoldFingerOnMainCard(Card p_card, FingerDownEvent p_fingerDownEvent)
			{
				_sandboxView.AttemptStartCircularTransitionToFrontView(p_fingerDownEvent, () =>
				{
					ChangeView(View.ViewType.FRONT_VIEW, () =>
					{
						ChangeStep(StepType.FRONTVIEW_WAITING_FOR_OPEN_POSITION);
					});
				});
			}
		}

		/// <summary>
		/// Placeholder step with no behaviour; its type is sealed.
		/// </summary>
		protected class StepSandboxAutomaticCreateGroups : StrategyStep
		{
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args) {}
			public override void Finish() {}

			public sealed override StepType GetStepType()
			{
				return StepType.SANDBOX_AUTOMATIC_CREATE_GROUPS;
			}
		}

		/// <summary>
		/// Turns on the accrual mode of the drag-and-drop state and turns off security reactions. A
		/// cancel sends the user back to SANDBOX_WAITING_FOR_SELECT_SECURITY.
		/// </summary>
		protected class StepSandboxAccrualCreationYAxisSort : StrategyStep
		{
			protected SandboxView _sandboxView;
			protected SandboxDragDropValuesState _dragDropSandboxState;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_sandboxView = p_view as SandboxView;
				_dragDropSandboxState = _sandboxView.currentSandboxStateInstance as SandboxDragDropValuesState;
				// Handlers are attached before EnableAccrual, so any transition or cancel that
				// EnableAccrual raises synchronously reaches this step.
				_dragDropSandboxState.onFinishAxisTransition += WaitForTransitionFinish;
				_dragDropSandboxState.onCancelCreationBookMarketOrErningsPrice += HandleCancelCreationBookMarketOrEarningsPrice;
				_dragDropSandboxState.EnableAccrual();
				
				_sandboxView.GetMainCard().SetReactionStatePerBOType(BusinessObject.BusinessObjectType.SECURITY, false);
			}

			/// <summary>
			/// Detaches both handlers and turns accrual off again.
			/// </summary>
			public override void Finish()
			{
				_dragDropSandboxState.onFinishAxisTransition -= WaitForTransitionFinish;
				_dragDropSandboxState.onCancelCreationBookMarketOrErningsPrice -= HandleCancelCreationBookMarketOrEarningsPrice;
				_dragDropSandboxState.DisableAccrual();
			}

			/// <summary>
			/// Empty hook run when an axis transition finishes.
			/// </summary>
			protected virtual void WaitForTransitionFinish()
			{

			}

			protected virtual void HandleCancelCreationBookMarketOrEarningsPrice()
			{
				ChangeStep(StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY);
			}

			public override StepType GetStepType()
			{
				return StepType.FRONTVIEW_SELECT_EQUITIES;
			}
		}

		/// <summary>
		/// Turns on the book-to-market mode of the drag-and-drop state and turns off security
		/// reactions. Finish turns it off again.
		/// </summary>
		protected class StepSandboxBMCreationYAxisSort : StrategyStep
		{
			protected SandboxView _sandboxView;
			protected SandboxDragDropValuesState _dragDropSandboxState;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_sandboxView = p_view as SandboxView;
				_dragDropSandboxState = _sandboxView.currentSandboxStateInstance as SandboxDragDropValuesState;
				_dragDropSandboxState.EnableBM();
				_dragDropSandboxState.onFinishAxisTransition += WaitForTransitionFinish;
				
				_sandboxView.GetMainCard().SetReactionStatePerBOType(BusinessObject.BusinessObjectType.SECURITY, false);
			}

			public override void Finish()
			{
				_dragDropSandboxState.onFinishAxisTransition -= WaitForTransitionFinish;
				_dragDropSandboxState.DisableBM();
			}
			
			public sealed override StepType GetStepType()
			{
				return StepType.SANDBOX_BM_CREATION_YAXIS_SORT;
			}

			/// <summary>
			/// Empty hook run when the axis transition finishes.
			/// </summary>
			protected virtual void WaitForTransitionFinish()
			{
				
			}
		}

		/// <summary>
		/// Turns on the earnings-price mode of the drag-and-drop state and turns off security
		/// reactions. A cancel returns to SANDBOX_WAITING_FOR_SELECT_SECURITY.
		/// </summary>
		protected class StepSandboxEPCreationXAxisSort : StrategyStep
		{
			protected SandboxView _sandboxView;
			protected SandboxDragDropValuesState _dragDropSandboxState;

			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_sandboxView = p_view as SandboxView;
				_dragDropSandboxState = _sandboxView.currentSandboxStateInstance as SandboxDragDropValuesState;
				_dragDropSandboxState.onFinishAxisTransition += HandleOnFinishAxisTransition;
				_dragDropSandboxState.onCancelCreationBookMarketOrErningsPrice += HandleCancelCreationBookMarketOrEarningsPrice;
				_dragDropSandboxState.EnableEP();
				
				_sandboxView.GetMainCard().SetReactionStatePerBOType(BusinessObject.BusinessObjectType.SECURITY, false);
			}

			protected virtual void HandleCancelCreationBookMarketOrEarningsPrice()
			{
				ChangeStep(StepType.SANDBOX_WAITING_FOR_SELECT_SECURITY);
			}

			protected virtual void HandleOnFinishAxisTransition() { }

			public override void Finish()
			{
				_dragDropSandboxState.onFinishAxisTransition -= HandleOnFinishAxisTransition;
				_dragDropSandboxState.onCancelCreationBookMarketOrErningsPrice -= HandleCancelCreationBookMarketOrEarningsPrice;
				_dragDropSandboxState.DisableEP();
			}
			
			public override StepType GetStepType()
			{
				return StepType.SANDBOX_EP_CREATION_XAXIS_SORT;
			}
		}
		
		/// <summary>
		/// Only caches the time perspective view. Finish clears its two callbacks by assigning
		/// null, which drops every handler on them, not only this step's.
		/// </summary>
		protected class StepTimePerspectiveSelectLastCard : StrategyStep
		{
			protected TimePerspectiveView _timePerspectiveView;
			protected TimePerspectiveView.SliderModeType _sliderModeType;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_timePerspectiveView = p_view as TimePerspectiveView;
			}
			
			public override void Finish()
			{
				_timePerspectiveView.onStrategyEnterSelectedPeriod = null;
				_timePerspectiveView.onSelectCardToChangeTimePeriod = null;
			}
			
			public sealed override StepType GetStepType()
			{
				return StepType.TIMEPERSPECTIVE_SELECT_LAST_CARD;
			}
		}
		
		

		/// <summary>
		/// Only caches the view; the slider mode defaults to SET_TRADING_PERIOD for subclasses.
		/// </summary>
		protected class StepTimePerspectiveSelectPeriod : StrategyStep
		{
			protected TimePerspectiveView _timePerspectiveView;
			protected TimePerspectiveView.SliderModeType _sliderModeType = TimePerspectiveView.SliderModeType.SET_TRADING_PERIOD;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_timePerspectiveView = p_view as TimePerspectiveView;
			}

			public override void Finish()
			{
			}
			
			public override StepType GetStepType()
			{
				return StepType.TIMEPERSPECTIVE_SELECT_PERIOD;
			}
		}
		
		/// <summary>
		/// When the time perspective view finishes activating, it switches to the front view and
		/// then, once that transition completes, to END.
		/// </summary>
		protected class StepTimePerspectiveAutomaticallyGoToFront : StrategyStep
		{
			protected TimePerspectiveView _timePerspectiveView;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_timePerspectiveView = p_view as TimePerspectiveView;
				_timePerspectiveView.onFinishActivation += HandlerFinishEntranceTimePerspective;
			}

			public override void Finish()
			{
				_timePerspectiveView.onFinishActivation -= HandlerFinishEntranceTimePerspective;
			}

			private void HandlerFinishEntranceTimePerspective()
			{
				ChangeView(View.ViewType.FRONT_VIEW, () =>
				{
					ChangeStep(StepType.END);
				});
			}
			
			public override StepType GetStepType()
			{
				return StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_FRONT;
			}
		}
		
		/// <summary>
		/// Waits for the time perspective view to finish activating and then calls an empty hook
		/// that subclasses fill in.
		/// </summary>
		protected class StepTimePerspectiveAutomaticallyGoToGraph : StrategyStep
		{
			protected TimePerspectiveView _timePerspectiveView;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_timePerspectiveView = p_view as TimePerspectiveView;
				_timePerspectiveView.onFinishActivation += HandlerFinishEntranceTimePerspective;
			}
			
			public override void Finish()
			{
				_timePerspectiveView.onFinishActivation -= HandlerFinishEntranceTimePerspective;
			}

			protected virtual void HandlerFinishEntranceTimePerspective(){}
			
			public override StepType GetStepType()
			{
				return StepType.TIMEPERSPECTIVE_AUTOMATICALY_GO_TO_GRAPH;
			}
		}
		
		/// <summary>
		/// Caches the graph view; its type is sealed.
		/// </summary>
		protected class StepGraph : StrategyStep
		{
			protected GraphView _graphView;
			
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				_graphView = p_view as GraphView;
			}
			public override void Finish(){}

			public sealed override StepType GetStepType()
			{
				return StepType.GRAPH;
			}
		}

		/// <summary>
		/// Final step; starting it plays the level-completed sound.
		/// </summary>
		protected class StepEnd : StrategyStep
		{
			public override void Start(Strategy p_strategy, View p_view, params object[] p_args)
			{
				_ownerStrategy = p_strategy;
				AudioManager.instance.PlayCompletedLevel();
			}
			
			public override void Finish()
			{}
			
			public override StepType GetStepType()
			{
				return StepType.END;
			}
		}
		
		/// <summary>
		/// Empty initialization hook for subclasses.
		/// </summary>
		public virtual void AInitialize() { }

		/// <summary>
		/// The flag is stored even when no view is current, and ChangeView applies it to the next
		/// view it activates.
		/// </summary>
		public virtual void EnableInputs(bool p_value)
		{
			inputsEnabled = p_value;
			if (_currentView != View.ViewType.NONE)
			{
				_dictViews[_currentView].EnableInputs(p_value);
			}
		}

		/// <summary>
		/// Shows or hides the current view's GameObject; with no current view it does nothing.
		/// </summary>
		public virtual void EnableCurrentView(bool p_value = true)
		{
			if (_currentView != View.ViewType.NONE)
			{
				_dictViews[_currentView].gameObject.SetActive(p_value);
			}
		}
		
		/// <summary>
		/// Forwards the per-frame update to the current view only.
		/// </summary>
		public virtual void AUpdate() 
		{ 
			if (_currentView != View.ViewType.NONE)
			{
				_dictViews[_currentView].AUpdate();
			}
		}
		
		/// <summary>
		/// Separate from Activate: a caller calls this once activation is complete, which sets
		/// isActive and raises onEnterStrategy.
		/// </summary>
		public void FinishedActivateStrategy()
		{
			isActive = true;

			onEnterStrategy?.Invoke();
		}

		/// <summary>
		/// Resets the step and the view to empty, stores the views and the canvas, and subscribes
		/// to view and canvas events. It then stops the loading indicator, snaps the time-out
		/// camera animation to its end frame, and hides the time slider when a time perspective
		/// view exists. No view is activated and no step is started here.
		/// </summary>
		public virtual void Activate(Dictionary<View.ViewType, View> p_dictViews, GenericCanvas p_genericCanvas, params object[] p_args)
		{
			_currentStep = null;
			_currentView = View.ViewType.NONE;

			_dictViews = p_dictViews;
			_genericCanvas = p_genericCanvas;

			ListenViewEvents();
			ListenGenericCanvasEvents();
			PersistentStaticCanvas.instance.StopLoadingIndicator(false);

			CameraManager.instance.SetAnimationToEndFrame(CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_out));
			if (_dictViews.ContainsKey(View.ViewType.TIME_PERSPECTIVE_VIEW))
				((TimePerspectiveView) _dictViews[View.ViewType.TIME_PERSPECTIVE_VIEW]).HideTimeSlider(false);
		}

		/// <summary>
		/// Returns false when there are no views or the current view is not a FrontView. Otherwise
		/// trading is allowed when the last transaction date is on or before the card date; for
		/// example, with the last transaction set to the analysis end date, a card before that date
		/// cannot trade.
		/// </summary>
		public virtual bool CanTrade()
		{
			if (_dictViews == null || _dictViews[_currentView] == null)
				return false;
			FrontView frontView = _dictViews[_currentView] as FrontView;
			if (frontView == null)
				return false;
			return frontView.GetLastTransactionDate() <= frontView.GetCardDate();
		}

		public float GetLeverageMultiplier => _leverageMultiplier;
		
		/// <summary>
		/// The order is finish, create, start. If CreateStep returns null, the old step has already
		/// finished when StartStrategyStep throws, and _currentStep stays null.
		/// </summary>
		protected void ChangeStep(StepType p_step, params object[] p_args)
		{
			FinishStrategyStep(_currentStep);
			_currentStep = CreateStep(p_step);
			StartStrategyStep(_currentStep, p_args);
		}

		/// <summary>
		/// Acts on _currentStep; the only caller passes that same field.
		/// </summary>
		void FinishStrategyStep(StrategyStep p_step)
        {
			_currentStep?.Finish();
		}

		/// <summary>
		/// The base returns null for every type, so ChangeStep throws until a subclass maps step
		/// types to instances.
		/// </summary>
		protected virtual StrategyStep CreateStep(StepType p_step)
		{
			return null;
		}

		/// <summary>
		/// Subscribes to the step's request events before starting it, so a step that requests a
		/// change from inside Start is handled. The step receives the current view, so _currentView
		/// must already name a view in _dictViews.
		/// </summary>
		void StartStrategyStep(StrategyStep p_step, params object[] p_args)
		{
			if (_currentStep != null)
			{
				ListenStepEvents(_currentStep);
				AlbezaDebug.Log(DebugTagType.STRATEGY, "Change Step: " + _currentStep);
				_currentStep.Start(this, _dictViews[_currentView], p_args);
			}
			else
			{
				throw new System.ArgumentNullException("The next step is null or does not exist");
			}
		}

		private void ListenStepEvents(StrategyStep p_step)
		{
			p_step.onRequestChangeView += HandleStepRequestChangeView;
			p_step.onRequestChangeStep += HandleStepRequestChangeStep;
		}

		/// <summary>
		/// A step's view request becomes the strategy's asynchronous ChangeView.
		/// </summary>
		private void HandleStepRequestChangeView(object p_sender, StrategyStep.RequestChangeViewArgs p_eventArgs)
		{
			ChangeView(p_eventArgs.nextView, p_eventArgs.callbackTransactionFinished, p_eventArgs.args);
		}

		/// <summary>
		/// A step's step request becomes a synchronous ChangeStep.
		/// </summary>
		private void HandleStepRequestChangeStep(object p_sender, StrategyStep.RequestChangeStepArgs p_eventArgs)
		{
			ChangeStep(p_eventArgs.nextStep, p_eventArgs.args);
		}

		/// <summary>
		/// The removals in the first block let a repeated Activate re-add those handlers without
		/// stacking duplicates.
		/// </summary>
		private void ListenGenericCanvasEvents()
		{
			_genericCanvas.onGridViewSelectAll -= HandleGridDisplaySelectAll;
			_genericCanvas.onGridViewSelectNone -= HandleGridDisplaySelectNone;
			_genericCanvas.onGridViewSelectDropdown -= HandleGridDisplaySelectDropdown;
			_genericCanvas.onRequestStackedTileFormIsAllTilesActivated -= HandleGridDisplayRequestStackedTileIsAllTilesActive;
			_genericCanvas.onRequestStackedTileFormGetNumberOfEquitiesBySector -= HandleGridDisplayRequestStackedTileGetNumberOfEquitiesBySector;
			_genericCanvas.onRequestStackedTileDeactivateAllActiveTiles -= HandleGridDisplayRequestStackedTileDeactivateAllActiveTiles;
			_genericCanvas.onRequestStackedTileFilterBySectorAndMarketCap -= HandleGridDisplayRequestStackedTileFilterBySectorAndMarketCap;
			_genericCanvas.onRequestStackedTileFilterByObjectType -= HandleGridDisplayRequestStackedTileFilterByObjectType;
			_genericCanvas.onRequestStackedTileUpdateListCurrentMarketCaps -= HandleGridDisplayRequestStackedTileFormUpdateListCurrentMarketCaps;
			_genericCanvas.onRequestStackedTileUpdateListCurrentTypes -= HandleGridDisplayRequestStackedTileFormUpdateListCurrentTypes;

			_genericCanvas.onGridViewSelectAll += HandleGridDisplaySelectAll;
			_genericCanvas.onGridViewSelectNone += HandleGridDisplaySelectNone;
			_genericCanvas.onRequestStackedTileFormIsAllTilesActivated += HandleGridDisplayRequestStackedTileIsAllTilesActive;
			_genericCanvas.onRequestStackedTileFormGetNumberOfEquitiesBySector += HandleGridDisplayRequestStackedTileGetNumberOfEquitiesBySector;
			_genericCanvas.onRequestStackedTileDeactivateAllActiveTiles += HandleGridDisplayRequestStackedTileDeactivateAllActiveTiles;
			_genericCanvas.onRequestStackedTileFilterBySectorAndMarketCap += HandleGridDisplayRequestStackedTileFilterBySectorAndMarketCap;
			_genericCanvas.onRequestStackedTileFilterByObjectType += HandleGridDisplayRequestStackedTileFilterByObjectType;
			_genericCanvas.onRequestStackedTileUpdateListCurrentMarketCaps += HandleGridDisplayRequestStackedTileFormUpdateListCurrentMarketCaps;
			_genericCanvas.onRequestStackedTileUpdateListCurrentSectors += HandleGridDisplayRequestStackedTileFormUpdateListCurrentSectors;
			_genericCanvas.onRequestStackedTileUpdateListCurrentTypes += HandleGridDisplayRequestStackedTileFormUpdateListCurrentTypes;
			_genericCanvas.onGridViewSelectDropdown += HandleGridDisplaySelectDropdown;
		}

		/// <summary>
		/// Empty hook for subclasses to subscribe to view events during Activate.
		/// </summary>
		protected virtual void ListenViewEvents() {}

		/// <summary>
		/// This and the grid handlers below act only while the front or sandbox view is current,
		/// casting it to CardView and forwarding to its main card; in any other view they do
		/// nothing.
		/// </summary>
		private void HandleGridDisplaySelectAll()
		{
			if (_currentView == View.ViewType.FRONT_VIEW || _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileSelectAll();
			}
		}

		private void HandleGridDisplaySelectNone()
		{
			if (_currentView == View.ViewType.FRONT_VIEW ||  _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileSelectNone();
			}
		}

		/// <summary>
		/// Callback variant of the sector count; when another view is current, the callback is
		/// never invoked.
		/// </summary>
		private void HandleGridDisplayGetNumberOfEquitiesBySector(string p_value, System.Action<int> p_callback)
		{
			if (_currentView == View.ViewType.FRONT_VIEW || _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileGetSecuritiesBySector(p_value, p_callback);
			}
		}
		
		/// <summary>
		/// Short-circuit evaluation means the cast is attempted only for the front or sandbox view,
		/// and false is returned for any other view.
		/// </summary>
		private bool HandleGridDisplayRequestStackedTileIsAllTilesActive()
		{
			return (_currentView == View.ViewType.FRONT_VIEW || _currentView == View.ViewType.SANDBOX_VIEW) && (_dictViews[_currentView] as CardView).GetMainCard().StackedTileIsAllTilesActive();
		}

		/// <summary>
		/// Returns 0 when the current view is not a card view.
		/// </summary>
		private int HandleGridDisplayRequestStackedTileGetNumberOfEquitiesBySector(string p_sector)
		{
			return (_currentView == View.ViewType.FRONT_VIEW ||  _currentView == View.ViewType.SANDBOX_VIEW)
				? (_dictViews[_currentView] as CardView).GetMainCard().StackedTileGetNumberOfEquitiesBySector(p_sector)
				: 0;
		}

		private void HandleGridDisplayRequestStackedTileDeactivateAllActiveTiles()
		{
			if (_currentView == View.ViewType.FRONT_VIEW ||  _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().DeactivateAllActiveTiles();
			}
		}

		private void HandleGridDisplayRequestStackedTileFilterByObjectType()
		{
			if (_currentView == View.ViewType.FRONT_VIEW ||  _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileFilterByObjectType();
			}
		}

		private void HandleGridDisplayRequestStackedTileFilterBySectorAndMarketCap()
		{
			if (_currentView == View.ViewType.FRONT_VIEW ||  _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileFilterBySectorAndMarketCap();
			}
		}

		private void HandleGridDisplayRequestStackedTileFormUpdateListCurrentMarketCaps(List<Security.MarketCapType> p_listCurrentMarketCaps)
		{
			if (_currentView == View.ViewType.FRONT_VIEW ||  _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileUpdateListCurrentMarketCaps(p_listCurrentMarketCaps);
			}
		}

		private void HandleGridDisplayRequestStackedTileFormUpdateListCurrentSectors(List<string> p_listCurrentSectors)
		{
			if (_currentView == View.ViewType.FRONT_VIEW || _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileUpdateListCurrentSectors(p_listCurrentSectors);
			}
		}

		private void HandleGridDisplayRequestStackedTileFormUpdateListCurrentTypes(List<string> p_listCurrentTypes)
		{
			if (_currentView == View.ViewType.FRONT_VIEW || _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileUpdateListCurrentTypes(p_listCurrentTypes);
			}
		}

		private void HandleGridDisplaySelectDropdown(bool p_value)
		{
			if (_currentView == View.ViewType.FRONT_VIEW || _currentView == View.ViewType.SANDBOX_VIEW)
			{
				(_dictViews[_currentView] as CardView).GetMainCard().StackedTileSelectDropdown(p_value);
			}
		}

		/// <summary>
		/// Hides the switch-form button, the grid and every hint, then raises onFinishStrategy with
		/// false.
		/// </summary>
		void HandleOnExitStrategy()
		{
			_genericCanvas.ActivateSwitchFormButton(false);
			_genericCanvas.HideGridDisplay();
			
			AlbezaDebug.Log(DebugTagType.GENERIC_CANVAS, "Request Exit Strategy");

			HintManager.instance.HideAndDestroyAllHints();
			onFinishStrategy?.Invoke(false);
		}

		/// <summary>
		/// Marks the strategy inactive, stops background audio and the camera, and clears hint and
		/// grid events. If a view is current, the front view is reset as well (its ruler offset,
		/// done button, dynamic scaling and gesture lock), even when the current view is another
		/// one, so _dictViews must then contain FRONT_VIEW. The current view is then deactivated
		/// towards NONE.
		/// </summary>
		public virtual void Deactivate()
		{
			isActive = false;
			AudioManager.instance.StopPlayBackground();
			CameraManager.instance.ForceAnimationStop();

			ClearViewsHintEvents();
			_genericCanvas.ClearGridDisplayEvents();
			
			ButtonFingerGesture.currentButton = null;



			if (_currentView != View.ViewType.NONE)
			{
				FrontView frontView = _dictViews[View.ViewType.FRONT_VIEW] as FrontView;
				frontView.SetCardRulersVerticalOffset(true);
				(frontView.canvas as FrontViewCanvas).SetDoneButtonVisibility(false);
				frontView.ReactivatePlayforwardDynamicScaling();
				frontView.SetMainCardGestureLocked(false);

				_dictViews[_currentView].DeactivateView(View.ViewType.NONE);
			}
		}

		/// <summary>
		/// The outgoing view's ChangeToView plays first and calls back when it is done; with no
		/// previous view the callback runs at once. The callback makes the next view current,
		/// deactivates the previous one and prepends whatever it returns to p_args, activates the
		/// next view and applies inputsEnabled. It then records the view in the backend's current
		/// game, raises onChangeView and invokes the caller's callback last.
		/// </summary>
		protected void ChangeView(View.ViewType p_nextView, System.Action p_callbackFinishTransition = null, params object[] p_args)
		{
			View.ViewType previousView = _currentView;

			// Everything that depends on the new view is inside this callback, so it happens only
			// after the outgoing transition has finished.
			System.Action __onFinishAncestorDeactivation = () =>
			{
				_currentView = p_nextView;
				object[] __previousArgs = null;

				if (previousView != View.ViewType.NONE)
				{
					__previousArgs = _dictViews[previousView].DeactivateView(_currentView);
				}
				
				object[] __finalArgs = p_args;
				if (__previousArgs != null)
				{
					// The previous view's arguments come first. For example, if the previous view
					// returns [a] and p_args is [b], the next view receives [a, b].
					__finalArgs = new List<object>(__previousArgs).Concat(p_args).ToArray();
				}

				AlbezaDebug.Log(DebugTagType.VIEW, "Activate View: " + _currentView + " | Previous View: " + previousView);
				_dictViews[_currentView].ActivateView(previousView,__finalArgs);
				_dictViews[_currentView].EnableInputs(inputsEnabled);

				BeltatoBackend.instance.CurrentGame.Strategy.currentView = _currentView;
				onChangeView?.Invoke(_currentView);
				p_callbackFinishTransition?.Invoke();
			};

			if (previousView != View.ViewType.NONE)
			{
				_dictViews[previousView].ChangeToView(p_nextView, __onFinishAncestorDeactivation);
			}
			else
			{
				__onFinishAncestorDeactivation();
			}
		}
		
		/// <summary>
		/// Applies the same data container type to every view in the dictionary.
		/// </summary>
		protected void SetDataContainerTypeToViews(DataContainerType p_dataContainerType)
		{
			foreach (View view in _dictViews.Values)
			{
				view.SetDataContainerType(p_dataContainerType);
			}
		}

		/// <summary>
		/// Collects the distinct CUSIPs of the selected securities, skipping security groups, and
		/// creates an equity filter for the active portfolio. For example, a selected A listed
		/// twice, a selected group G and an unselected B give [A]. The portfolio id must parse as
		/// an int, or int.Parse throws a FormatException.
		/// </summary>
		protected internal void SaveCardSecuritiesToActivePortfolio(CardSerializedData p_cardData)
		{
			PortfolioSerializedData activePortfolio = p_cardData.GetActivePortfolioData();

			List<SecuritySerializedData> allCardSecurities = p_cardData.GetListBusinessObjectDataForType<SecuritySerializedData>(BusinessObject.BusinessObjectType.SECURITY);
			List<string> selectedSecurityCusip = new List<string>();
			for (int i = 0; i < allCardSecurities.Count; i++)
			{
				if(allCardSecurities[i].securityType!=Security.SecurityType.SECURITY_GROUP)
				if (allCardSecurities[i].isSelected && !selectedSecurityCusip.Contains(allCardSecurities[i].cusip))
					selectedSecurityCusip.Add(allCardSecurities[i].cusip);
			}

			DataManager.instance.createSecurityFilter(int.Parse(activePortfolio.id), BusinessObjectType.EQUITY,
				selectedSecurityCusip);
		}

		/// <summary>
		/// Builds a performance record from the last element of each portfolio series, so every one
		/// of those lists must be non-empty. The scenario is the portfolio's investment strategy
		/// cast to int, and the date played is the analysis end date. Benchmark figures, alpha and
		/// beta are filled in only when composite index data is given; otherwise alpha and beta are
		/// 0.
		/// </summary>
		protected UserPerformanceVO CreateUserPerformanceData(PortfolioSerializedData p_portfolioData, CompositeIndexSerializedData p_compositeIndexData, int p_endedLevel = 0)
		{
			UserPerformanceVO userPerformanceVO = new UserPerformanceVO();
			int scenario = (int) p_portfolioData.portfolioVO.investmentStrategy;

			userPerformanceVO.datePlayed = p_portfolioData.analysisEndDate;
			userPerformanceVO.level = p_endedLevel;
			userPerformanceVO.scenario = scenario;
			userPerformanceVO.userEmail = BeltatoBackend.instance.UserManager.User.email;
			userPerformanceVO.portfolioID = p_portfolioData.portfolioVO.portfolioID;
			userPerformanceVO.playMode = p_portfolioData.portfolioVO.playMode.ToString();

			userPerformanceVO.portfolioMarketValue = p_portfolioData.listMarketValue[p_portfolioData.listMarketValue.Count - 1];
			userPerformanceVO.portfolioInitialCash = p_portfolioData.listInitialCash[p_portfolioData.listInitialCash.Count - 1];
			userPerformanceVO.portfolioCumulativeReturn = p_portfolioData.listReturn[p_portfolioData.listReturn.Count - 1];
			userPerformanceVO.portfolioGain = p_portfolioData.listTotalGains[p_portfolioData.listTotalGains.Count - 1];
			userPerformanceVO.portfolioPeriodicReturn = p_portfolioData.listAveragePeriodicReturns[p_portfolioData.listAveragePeriodicReturns.Count - 1];
			userPerformanceVO.portfolioRisk = p_portfolioData.listRisk[p_portfolioData.listRisk.Count - 1];
			userPerformanceVO.portfolioSharpeRatio = p_portfolioData.listSharpeRatio[p_portfolioData.listSharpeRatio.Count - 1];

			StatsCalculator.BestFit bestFit = null;
			if (p_compositeIndexData != null)
			{
				userPerformanceVO.compositeIndex = p_compositeIndexData.code;
				userPerformanceVO.benchmarkCumulativeReturn = p_compositeIndexData.listReturn[p_compositeIndexData.listReturn.Count - 1];
				// The benchmark gain applies the benchmark's cumulative return to the portfolio's
				// first market value. For example, 10000 with a return of 0.05 gives 10000 × 1.05
				// − 10000 = 500.
				userPerformanceVO.benchmarkGain = p_portfolioData.listMarketValue[0] * (1 + userPerformanceVO.benchmarkCumulativeReturn) - p_portfolioData.listMarketValue[0];
				userPerformanceVO.benchmarkPeriodicReturn = p_compositeIndexData.listAveragePeriodicReturn[p_compositeIndexData.listAveragePeriodicReturn.Count - 1];
				userPerformanceVO.benchmarkRisk = p_compositeIndexData.listRisk[p_compositeIndexData.listRisk.Count - 1];
				userPerformanceVO.benchmarkSharpeRatio = p_compositeIndexData.listSharpeRatio[p_compositeIndexData.listSharpeRatio.Count - 1];

				// Both period return series are copied into new lists before the fit.
				List<float> listBenchRtn = new List<float>(p_compositeIndexData.listPeriodReturn);
				List<float> listPortRtn = new List<float>(p_portfolioData.listPeriodReturn);
				bestFit = DataManager.instance.getBestFitforReturn(listPortRtn, listBenchRtn);
			}

			// Alpha and beta take the intercept and slope of the fit; a NaN or infinite value is
			// stored as 0 so the record holds finite numbers.
			if (bestFit != null)
			{
				if (float.IsNaN(bestFit.intercept) || float.IsInfinity(bestFit.intercept))
				{
					userPerformanceVO.alpha = 0f;
				}
				else
				{
					userPerformanceVO.alpha = bestFit.intercept;
				}

				if (float.IsNaN(bestFit.slope) || float.IsInfinity(bestFit.slope))
				{
					userPerformanceVO.beta = 0f;
				}
				else
				{
					userPerformanceVO.beta = bestFit.slope;
				}
			}
			else
			{
				userPerformanceVO.alpha = 0;
				userPerformanceVO.beta = 0;
			}

			return userPerformanceVO;
		}

		/// <summary>
		/// Does nothing before Activate has stored the views; otherwise it clears the hint event of
		/// every view.
		/// </summary>
		protected void ClearViewsHintEvents()
        {
			if (_dictViews == null) 
				return;

			foreach (var viewPair in _dictViews)
			{
				viewPair.Value.ClearHintEvent();
			}
        }

		/// <summary>
		/// While the popup is shown, business object colliders are disabled on a front or sandbox
		/// view so the card cannot be tapped. The popup's callback re-enables them on the view
		/// captured at call time, then runs p_callbackOk. Only the popup type and that callback are
		/// passed to the popup.
		/// </summary>
		protected internal void OpenRestrictionPopup(Static.Popup.AskType p_askPopupType, System.Action p_callbackOk = null, System.Action p_callbackNo = null, bool p_showButtonNO = true)
		{
			var view = _dictViews[_currentView];
			if (view.GetViewType() == View.ViewType.FRONT_VIEW || view.GetViewType() == View.ViewType.SANDBOX_VIEW)
			{
				(view as CardView).EnableCardBusinessObjectColliders(false);
			}
			Static.Popup.AskPopup.Instance.Show(new Static.Popup.AskPopupOpenOptions(p_askPopupType), () =>
			{
				if (view.GetViewType() == View.ViewType.FRONT_VIEW || view.GetViewType() == View.ViewType.SANDBOX_VIEW)
				{
					(view as CardView).EnableCardBusinessObjectColliders(true);
				}
				p_callbackOk?.Invoke();
			});
		}

		/// <summary>
		/// Display names per mode; COMPETE is shown as "Apply", and any unlisted mode gives an
		/// empty string.
		/// </summary>
		protected string GetNameForModeType(ModeType p_modeType)
		{
			switch(p_modeType)
			{
				case ModeType.LEARN:
					return "Learn";
				case ModeType.SIMULATE:
					return "Simulate";
				case ModeType.COMPETE:
					return "Apply";
				default:
					return "";
			}
		}

		/// <summary>
		/// Display names per strategy type; any unlisted type gives an empty string.
		/// </summary>
		protected string GetNameForStrategyType(StrategyType p_strategyType)
		{
			switch(p_strategyType)
			{
				case StrategyType.AD_HOC:
					return "AdHoc";
				case StrategyType.MOMENTUM:
					return "Momentum";
				case StrategyType.PAIRS_TRADING:
					return "Pairs Trading";
				case StrategyType.VALUE_INVESTING:
					return "Value Investing";
				case StrategyType.ACCRUAL:
					return "Accrual";
				case StrategyType.F_SCORE:
					return "F Score";
				default:
					return "";
			}
		}
	}
}
