/*
 * Drives the front view of a card: a main card with five receding copies behind it, a canvas with
 * date text, period slider and competition HUD, a set of pooled info cards, and a "playforward"
 * playback that steps the card through its period while zooming. ActivateView builds the copies,
 * info cards and slider, and DeactivateView despawns them and returns the card data, time periods
 * and, for value-object data, the backend data to the next view. Opening an info card moves
 * _viewState from IDLE to OPEN_INFO_CARD and locks the canvas; closing it may commit a transaction
 * before unlocking and returning to IDLE. Playforward precomputes zoom keys in
 * CreateZoomKeyStepsForPeriod, tweens the step with _playforwardTweenService and is wound down by
 * StopPlayforward, which settles on a whole step. Gestures, slider events and info card buttons
 * are mostly passed on through the public events and delegate fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beltato.Analytics;
using Beltato.Backend.Connector;
using Beltato.Backend.Request;
using Beltato.Extensions;
using Beltato.Hub;
using Beltato.Optimization.Render;
using Beltato.Static;
using Beltato.Static.Popup;
using UnityEngine;
using Albeza;
using Albeza.TweenService;
using Albeza.Utilities;

namespace Beltato {
	/// <summary>
	/// Extends CardView, whose inherited helpers and fields (_dictTimePeriods, _dataContainerType,
	/// _backendBusinessObjectData, _cardRulers and the GetCard/SetCard methods) hold the card data
	/// this class reads and changes. Most public methods here either forward to the FrontViewCanvas
	/// or wrap those helpers with input locking and events.
	/// </summary>
	public class FrontView : CardView {
		#region Events

		public event Action onCancelExitStrategy;
		/// <summary>
		/// Raised with a FrontViewHintEventType at milestones of playback, transactions and view
		/// changes; ClearHintEvent sets it to null, which drops every subscriber at once.
		/// </summary>
		public event Action<FrontViewHintEventType> onHintEvent;
		public event Action onStrategyClickButtonPlay;
		/// <summary>
		/// These are public delegate fields, not events, so outside code can assign or invoke them,
		/// and assigning one replaces all earlier handlers. onCompeteLevelButtonClick and
		/// onCompetitionTimeRangeTypeChanged relay canvas input,
		/// onCompetitionFailedToCompleteTransaction reports a rejected transaction as an AskType,
		/// and onChangeStep receives the card step whenever the slider or playforward moves it.
		/// </summary>
		public Action<string> onCompeteLevelButtonClick;
		public Action<CompetitionHUDManager.TimeRangeType> onCompetitionTimeRangeTypeChanged;
		public Action<AskType> onCompetitionFailedToCompleteTransaction;
		public Action<float> onChangeStep;
		public AnimationCurve swipeRightToTimeViewAnimationCurve;

		#region MainCardEvents

		/// <summary>
		/// Swipe outcomes from the lateral triggers: a swipe on the right trigger raises
		/// onLeftSwipeMainCard; a right drag on the left trigger raises onStartRightSwipeMainCard
		/// when it starts, then onRightSwipeMainCard if it covers the full swipe length or
		/// onRightSwipeCancelMainCard if released short.
		/// </summary>
		public event Action onLeftSwipeMainCard;
		public event Action onStartRightSwipeMainCard;
		public event Action onRightSwipeMainCard;
		public event Action onRightSwipeCancelMainCard;

		#endregion //MainCardEvents


		#region InfoCardEvents

		public event Action<InfoCard.InfoCardType> onStartOpenInfoCardNotification;

		/// <summary>
		/// onStartCloseInfoCard, onFinishedOpenInfoCard and onFinishedCloseInfoCard are relayed
		/// from every pooled info card; onFinishedCloseInfoCard fires only after any transaction
		/// from the closing card has been handled.
		/// </summary>
		public event Action<InfoCard.InfoCardType> onStartCloseInfoCard;

		public event Action<InfoCard.InfoCardType> onFinishedOpenInfoCard;

		public event Action<InfoCard.InfoCardType> onFinishedCloseInfoCard;

		
		#region PortfolioInfoCardEvents

		/// <summary>
		/// Button presses on the intro-module, simulate-results and compete info cards, passed on
		/// unchanged. onRequestCreatePortfolio carries strategy, risk and initial cash from the
		/// creation card; onStrategyPressedApplyChanges carries a portfolio ID and the new cash
		/// amount.
		/// </summary>
		public event Action onIntroModulePortfolioInfoCardPressedOnRetryButton;

		public event Action onIntroModulePortfolioInfoCardPressedOnContinueButton;

		public event Action onSimulatePortfolioInfoCardPressedOnNextButton;
		
		public event Action<StrategyType> onStrategyPressedCreatePortfolioButton;
		public event Action<Portfolio> onStrategyPortfolioShowContents;
		public event Action<StrategyType, float, int> onRequestCreatePortfolio;
		public event Action<string, float> onStrategyPressedApplyChanges;
		public event Action<string> onStrategyClosePortfolioRequest;
		/// <summary>
		/// Raised on the value-object close path when the position being closed has a non-zero
		/// cumulative total gain at the current rounded step.
		/// </summary>
		public event Action<string> onStrategyClosePositionWithGain;

		#endregion  //PortfolioInfoCardEvents


		#region SecurityInfoCardEvents

		/// <summary>
		/// Forwarded from the long and short tile grids of the three security info card types, as
		/// (tiles owned now, tiles owned before).
		/// </summary>
		public event Action<int, int> onLongTilesChanged;

		public event Action<int, int> onShortTilesChanged;
		
		#endregion  //SecurityInfoCardEvents


		/// <summary>
		/// Each security info card's confirm button is subscribed to the delegate value this field
		/// holds at wiring time, and HandleSecurityInfoCardPressedButtonConfirm also invokes the
		/// field after closing the card.
		/// </summary>
		public Action onConfirmButton;
		public event Action onInfoCardTapRestrictionTrigger;

		#endregion  //InfoCardEvents


		#region PeriodSliderEvents

		/// <summary>
		/// Period slider events re-raised with the slider's 0..1 value already turned into a step
		/// in the card's current period.
		/// </summary>
		public event Action<float, TimePeriodType> onPeriodSliderStartDragging;

		public event Action<float, TimePeriodType> onPeriodSliderValueChange;

		public event Action<float, TimePeriodType> onPeriodSliderStopDragging;

		#endregion  //PeriodSliderEvents
		
		#endregion //Events
		
		#region Enums

		/// <summary>
		/// Milestones passed through onHintEvent. Every ANALYSIS_ value is raised only while
		/// _currentPeriodType is ANALYSIS; TRADING_PLAYFORWARD_START marks the move from the end of
		/// analysis into trading.
		/// </summary>
		public enum FrontViewHintEventType {
			#region General

			ACTIVATE_VIEW,

			#endregion //General

			
			#region Analysis

			ANALYSIS_PLAYFORWARD_PAUSE,

			ANALYSIS_PLAYFORWARD_PLAY,

			ANALYSIS_PLAYFORWARD_RESUME,
			
			ANALYSIS_PLAYFORWARD_REACHED_END,
			
			ANALYSIS_SELECT_SECURITY_WITH_TRANSACTION,

			ANALYSIS_SELECT_SECURITY_WITHOUT_TRANSACTION,
			
			ANALYSIS_FINISH_SHOW_SECURITY_CARD_WITH_TRANSACTION,

			ANALYSIS_FINISH_SHOW_SECURITY_CARD_WITHOUT_TRANSACTION,
			
			ANALYSIS_CLOSE_SECURITY_CARD_WITH_TRANSACTION,

			ANALYSIS_CLOSE_SECURITY_CARD_WITH_TRANSACTION_POSITION_OPENED,

			ANALYSIS_CLOSE_SECURITY_CARD_WITHOUT_TRANSACTION,

			ANALYSIS_SECURITY_CARD_OPEN_LONG,

			ANALYSIS_SECURITY_CARD_OPEN_SHORT,

			ANALYSIS_SECURITY_CARD_SWIPE_LEFT,
			
			ANALYSIS_TRANSACTION_OPENED_POSITION,

			ANALYSIS_ATTEMPT_TO_ENTER_SANDBOX_VIEW,
			
			#endregion //Analysis
			
			

			#region Trading
			
			TRADING_PLAYFORWARD_START,

			TRADING_PLAYFORWARD_RESUME,

			TRADING_PLAYFORWARD_PAUSE,

			TRADING_PLAYFORWARD_REACHED_END,

			TRADING_SELECT_SECURITY_WITH_TRANSACTION,

			TRADING_FINISH_SHOW_SECURITY_CARD_WITH_TRANSACTION,

			TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION,

			TRADING_CLOSE_SECURITY_CARD_WITH_TRANSACTION_POSITION_OPENED,

			TRADING_SECURITY_CARD_CLOSE_LONG,

			TRADING_SECURITY_CARD_CLOSE_SHORT,
			
			TRADING_TRANSACTION_CLOSED_POSITION,

			TRADING_TRANSACTION_CLOSED_ALL_POSITIONS,
			
			TRADING_ATTEMPT_TO_ENTER_TIME_VIEW,

			TRADING_TRANSACTION_OPEN_LONG_POSITION,

			TRADING_TRANSACTION_OPEN_SHORT_POSITION

			#endregion //Trading
		}

		public enum TransactionStateType {
			ALLOWED,
			LOCKED
		}

		/// <summary>
		/// Coarse state of the view: lateral drags and OpenInfoCard act only in IDLE.
		/// StartPlayforward sets PLAYFORWARD, OpenInfoCard sets OPEN_INFO_CARD and ChangeToView
		/// sets LEAVING_VIEW; ActivateView, StopPlayforward, the end of playback and the info card
		/// close path set IDLE again.
		/// </summary>
		public enum FrontViewStateType {
			IDLE,
			PLAYFORWARD,
			OPEN_INFO_CARD,
			LEAVING_VIEW,
			LEAVING_ENVIRONMENT
		}

		#endregion //Enums
		
		#region Structs

		/// <summary>
		/// One zoom target: the card's min and max scaling (axis bounds) to tween to when a
		/// playforward or slider step reaches this key.
		/// </summary>
		struct ZoomKeyStruct {
			public Vector2 minScaling;
			public Vector2 maxScaling;
		}

		#endregion //Structs

		/// <summary>
		/// Lets playforward and slider steps retarget the card zoom. A drag or scale gesture on the
		/// card clears it through CancelDynamicScaling, and only
		/// ReactivatePlayforwardDynamicScaling sets it again.
		/// </summary>
		private bool _canDoDynamicScale = true;
		#region Constants

		/// <summary>
		/// Seconds the main card must stay pressed before the circular fade to the sandbox
		/// background begins.
		/// </summary>
		private const float _constTimePressToGoToSandbox = 0.25f;
		
		/// <summary>
		/// Duration in seconds of the alpha fade of portfolio, cash, position and composite index
		/// objects, used both when fading out at the start of the transition and when fading back
		/// on cancel.
		/// </summary>
		private const float _constTimeCircularFadeToSandbox = 0.25f;

		private const int NumberOfCards = 6;
		/// <summary>
		/// The receding fake cards built by CreateListFrontViewFakeCards; rebuilt on every
		/// activation and returned to the CARD pool on deactivation.
		/// </summary>
		private List<Card> _listFrontViewCards = new List<Card>();

		/// <summary>
		/// Z spacing between successive fake cards; also feeds their alpha falloff.
		/// </summary>
		private const float DistanceBetweenCards = 7.0f;
		
		#endregion //Constants
		
		#region Comps

		/// <summary>
		/// Gesture strips at the card's left and right edges;
		/// CalculateLateralTriggersScaleAndPosition sizes and places them, and
		/// EnableLateralTriggersGestures hooks or unhooks their drags.
		/// </summary>
		[SerializeField] private FingerGestureListener _verticalRightSliderGestureListener;

		[SerializeField] private FingerGestureListener _verticalLeftSliderGestureListener;

		/// <summary>
		/// Active only while the exit trigger alpha set through SetInfoCardExitTriggerAlpha is
		/// above zero, together with the canvas dim background.
		/// </summary>
		[SerializeField] private GameObject infoCardExitTrigger;
		
		#endregion //Comps


		#region Variables
		
		/// <summary>
		/// Set only by the two-argument AInitialize; RegisterObjectGraph reads its prefab, layout,
		/// banner and colour references.
		/// </summary>
		private SubscriptionScreenContainer _subscriptionScreenContainer;
		private IGameStateController _gameStateController;
		/// <summary>
		/// One pooled info card per type, keyed by each card's own GetInfoCardType; filled on
		/// activation and emptied back into the pools on deactivation.
		/// </summary>
		private Dictionary<InfoCard.InfoCardType, InfoCard> _dictInfoCards;
		/// <summary>
		/// Finish step of the last StopPlayforward wind-down. A slider drag start runs it early,
		/// DeactivateView drops it, and it sets the field back to null when it runs.
		/// </summary>
		private Action _onStopPlayforwardFinish;
		/// <summary>
		/// Timer for the press-and-hold to sandbox; cancelled before each new press, on cancel and
		/// on deactivation.
		/// </summary>
		private TimerNode _pressTimerCountNodule;

		/// <summary>
		/// Card date of the latest committed transaction; reset to DateTime.MinValue on every
		/// activation.
		/// </summary>
		private DateTime _lastTransactionDate;
		/// <summary>
		/// Which period the card shows, ANALYSIS or TRADING; selects hints, tap handling and the
		/// _dictTimePeriods entry used for step ranges.
		/// </summary>
		private TimePeriodType _currentPeriodType;
		private FrontViewCanvas _frontViewCanvas;
		private bool _isMainCardPressed;
		/// <summary>
		/// True from the moment the circular fade starts until it is cancelled or the press is
		/// cleared, so a cancel can skip the fade-back when nothing was started.
		/// </summary>
		private bool _isCircularFadeToSandboxStarted;

		/// <summary>
		/// While true, EnableInputs changes only the canvas, so the sandbox check popup keeps
		/// working while the card stays locked.
		/// </summary>
		private bool _isSandBoxCheckPopupOpen = false;
		
		/// <summary>
		/// Input states saved when the business object selector opens and restored when a selection
		/// is made or cancelled.
		/// </summary>
		private bool _lastBusinessObjectSelectorState;
		private bool _lastPortfolioToggleState;
		private bool _lastSecurityToggleState;
		
		/// <summary>
		/// Zoom keys for playforward and for the slider, built by CreateZoomKeyStepsForPeriod. Keys
		/// are consecutive segment indices counted from the start step, not the step at which a
		/// segment begins.
		/// </summary>
		Dictionary<int,ZoomKeyStruct> _dictPlayforwardZoomKeys;
		Dictionary<int,ZoomKeyStruct> _dictSliderZoomKeys;

		/// <summary>
		/// Slider key last applied by UpdateCardScalingForSliderStep; set to -1 whenever slider
		/// keys are rebuilt, so the next slider step applies a key again.
		/// </summary>
		int _sliderCurrentZoomKey;
		#endregion //Variables

		#region Parameters

		/// <summary>
		/// Alpha reached by the fade-back tween in CancelAttemptToCircularTransitionToSandbox; the
		/// next cancel starts from it, and it returns to 0 when that tween completes.
		/// </summary>
		private float _changeToSandboxViewTweenProgress;

		/// <summary>
		/// Seconds per step for playforward in each period; both setters let the editor field
		/// playforwardDuration replace the given value.
		/// </summary>
		private float _analysisStepDuration;
		private float _tradingStepDuration;
		private InfoCard.InfoCardType _currentInfoCardType;
		private bool _lastSwitchFormButtonState;
		/// <summary>
		/// Built in RegisterObjectGraph and handed, with _subscriptionScreen, to the master
		/// portfolio info card when the info cards are spawned.
		/// </summary>
		private ISubscriptionPurchaseController _subscriptionPurchaseController;
		private CompeteSubscriptionScreenController _subscriptionScreen;
		private ModeColorSkinSchemeService _skinSchemeService;
		private FrontViewStateType _viewState;

		#endregion //Parameters
		
		#region References

		#endregion //References
		
		#region PrivateProperties

		/// <summary>
		/// Three separate tween services, so cancelling one animation leaves the others running:
		/// playback and its arrange and page moves, the stop-playforward wind-down, and the sandbox
		/// alpha fade.
		/// </summary>
		private ITweenService _playforwardTweenService;
		private ITweenService _mainCardDimensionTweenService;
		private ITweenService _changeToSandboxViewTweenService;

		#endregion //PrivateProperties

		#region OverridenMethods

		/// <summary>
		/// Tween services are created before base.AInitialize. The canvas is initialised before the
		/// exit trigger because SetInfoCardExitTriggerAlpha calls into the canvas, and
		/// RegisterObjectGraph needs _subscriptionScreenContainer to be set already.
		/// </summary>
		public override void AInitialize() {
			_playforwardTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_mainCardDimensionTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_changeToSandboxViewTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			base.AInitialize();
			
			InitializeViewCanvas();
			InitializeInfoCardExitTrigger();
			RegisterObjectGraph();
		}

		/// <summary>
		/// Stores the container and game state controller before calling the parameterless
		/// AInitialize, because RegisterObjectGraph inside it reads both.
		/// </summary>
		public void AInitialize(SubscriptionScreenContainer p_container, IGameStateController p_gameStateController) {
			_subscriptionScreenContainer = p_container;
			_gameStateController = p_gameStateController;
			this.AInitialize();
		}

		/// <summary>
		/// Builds the subscription purchase chain. One SubscriptionProductsCreator is shared by the
		/// purchase controller and the subscription screen, and the screen is wrapped in a
		/// CompeteSubscriptionScreenController switched to COMPETE mode.
		/// </summary>
		private void RegisterObjectGraph() {
			var productsCreator = new SubscriptionProductsCreator(new SubscriptionProductFactory(_subscriptionScreenContainer.prefabSubscriptionProduct, _subscriptionScreenContainer.parentProducts),
				BeltatoBackend.instance.productsProvider, new ServerSubscriptionPricingStrategy());
			_subscriptionPurchaseController = new ServerSubscriptionPurchaseController(productsCreator,
				ConnectorManager.Beltato.websiteConnector, 
				BeltatoBackend.instance.UserManager,
				new SignOutService(ConnectorManager.BeltatoAPI, BeltatoBackend.instance.UserManager, BeltatoBackend.instance.InAppPurchaseManager,
					BeltatoBackend.instance.CompeteManager, 
					DataManager.instance.External,
					DataManager.instance.External,
					_gameStateController,
					new SceneService(),
					BeltatoBackend.instance.featureDescriptionBucket,
					BeltatoBackend.instance.productsBucket));
			
			_subscriptionScreen = new CompeteSubscriptionScreenController(new SubscriptionScreenController(_subscriptionScreenContainer.canvasGroup,
				new CompeteSubscriptionScreenAnimationController(
					_subscriptionScreenContainer.canvasGroup,
					_subscriptionScreenContainer.blur,
					RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create(),
					_subscriptionScreenContainer.animationDuration),
				_subscriptionScreenContainer.verticalLayout,
				new SubscriptionScreenBannerController(_subscriptionScreenContainer.bannerInfoProvider,
					BeltatoBackend.instance.featureDescriptionProvider,
					_subscriptionScreenContainer.gameObjectBannerParent,
					_subscriptionScreenContainer.gameObjectBannerSpacing,
					_subscriptionScreenContainer.imageBannerIcon,
					_subscriptionScreenContainer.textBannerHeader,
					_subscriptionScreenContainer.textBannerBody,
					_subscriptionScreenContainer.verticalLayoutBanner),
				new SubscriptionScreenDescriptionController(
					BeltatoBackend.instance.featureDescriptionProvider,
					_subscriptionScreenContainer.textFeatureDescription),
				productsCreator,
				_subscriptionPurchaseController,
				new PremiumSubscriptionButtonController(
					_subscriptionScreenContainer.buttonPremiumSubscription,
					BeltatoBackend.instance.UserManager, 
					ConnectorManager.Beltato.websiteConnector),
				new ModeColorSkinSchemeService(_subscriptionScreenContainer.colorSchemeProvider)), 
					_subscriptionScreenContainer.buttonInputBlocker);

			_subscriptionScreen.SetMode(ModeType.COMPETE);
		}

		/// <summary>
		/// Casts the inherited canvas to FrontViewCanvas; the rest of the class uses the result
		/// without a null check and subscribes to its events once, here.
		/// </summary>
		private void InitializeViewCanvas() {
			_frontViewCanvas = canvas as FrontViewCanvas;
			_frontViewCanvas.AInitialize();

			ListenFrontViewCanvasEvents(_frontViewCanvas);
		}

		public override void AUpdate() {
			base.AUpdate();
			_frontViewCanvas.AUpdate();

			// Releasing the primary mouse button while the card is marked pressed cancels the
			// pending or running sandbox fade.
			if (_isMainCardPressed && Input.GetMouseButtonUp(0)) {
				CancelAttemptToCircularTransitionToSandbox();
			}
		}

		/// <summary>
		/// Sets up the view each time it is shown. Info cards and fake cards are spawned here and
		/// despawned in DeactivateView, so each activation must be matched by a deactivation.
		/// </summary>
		public override void ActivateView(View.ViewType p_previousView, params object[] p_args) {
			base.ActivateView(p_previousView, p_args);
			
			// IDLE first, so the lateral triggers and OpenInfoCard accept input from the start.
			_viewState = FrontViewStateType.IDLE;
			
			InitializeInfoCardDictionary();

			CreateListFrontViewFakeCards();

			CalculateLateralTriggersScaleAndPosition();

			// Picks ANALYSIS or TRADING from the card date; with false, the value objects are
			// recalculated only when the card's period start differs from the chosen period's
			// start.
			InitializeCurrentPeriodType(false);
			
			_lastTransactionDate = DateTime.MinValue;
			
			// Shows the active portfolio's cash at the current rounded page step on the first cash
			// object; skipped when the list is null or empty.
			Portfolio masterPortfolio = GetCardActivePortfolio(); 
			List<Cash> objects = GetCardListBusinessObjectByType<Cash>(BusinessObject.BusinessObjectType.CASH);
			if (objects?.Count > 0) {
				objects[0].UpdateCashInfoText(masterPortfolio.GetPortfolioData().listCurrentCash[GetCardRoundedCurrentStepInPage()]);
			}

			SetCameraToStartPosition();
			ShowCanvas(GetMainCardPlayedSteps(), GetCardAnalysisFrequency(), true);
			InitializePeriodSliderBar();
			// The slider starts with input off; passing true for the axis flag keeps it off as
			// long as the axes are not risk/return.
			EnablePeriodSliderBarInputs(false, true);

			SetPortfolioToggleState(GetCardBusinessObjectTypeActivated(BusinessObject.BusinessObjectType.PORTFOLIO), false);
			SetSecurityToggleState(GetCardBusinessObjectTypeActivated(BusinessObject.BusinessObjectType.SECURITY), false);
			ShowFrontViewDate();
			
			// Stacked-tile and table forms keep main card input disabled.
			if(GetCardCurrentForm() == FormType.STACKED_TILE || GetCardCurrentForm() == FormType.TABLE)
				EnableMainCardInputs(false);
			
			// Benchmark ruler values come from the benchmark composite index at the current
			// rounded page step; skipped when there is no benchmark.
			CompositeIndex compositeIndex = GetBenchmarkCompositeIndex();
			if(compositeIndex != null) {
				_cardRulers.SetBenchmarkRiskValue(compositeIndex.GetAxisValueByStep(Card.AxisValueType.RISK, GetCardRoundedCurrentStepInPage()));
				_cardRulers.SetBenchmarkReturnValue(compositeIndex.GetAxisValueByStep(Card.AxisValueType.RETURN, GetCardRoundedCurrentStepInPage()));
			}

			DisableRulersBenchmarkMarkers();
			// Builds slider zoom keys for the whole period, from step 0, without changing the card
			// scale.
			CreateZoomKeyStepsForPeriod(false, true, null);
		}

		/// <summary>
		/// Stops playback, cleans and returns every spawned card to its pool, cancels tweens and
		/// the press timer, and returns what the next view needs: card data and time periods, plus
		/// the backend business object data when the card uses value objects.
		/// </summary>
		public override object[] DeactivateView(View.ViewType p_nextView) {
			StopPlayforward();

			// Leaving for the sandbox activates portfolio and security objects, so both types show
			// there whatever the toggles were here.
			if (p_nextView == View.ViewType.SANDBOX_VIEW) {
				this.SetCardActivatedBusinessObject(BusinessObject.BusinessObjectType.PORTFOLIO, true);
				this.SetCardActivatedBusinessObject(BusinessObject.BusinessObjectType.SECURITY, true);
			}
			
			// _mainCardData is refreshed from the card here and becomes the first element of the
			// returned array.
			_mainCardData = GetCardData();
			
			for (int i = 0; i < _listFrontViewCards.Count; i++) {
				_listFrontViewCards[i].Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.CARD,_listFrontViewCards[i].gameObject);
			}
			_frontViewCanvas.SetPeriodSlideBarVisibility(false);
			_frontViewCanvas.HideSandboxCheckPopup(true);
			EnableLateralTriggersGestures(false);
			base.DeactivateView(p_nextView);

			{
				// Each info card is cast to its concrete class and returned to its own pool; a
				// missing entry or a different type throws, so this list must match the types
				// spawned in InitializeInfoCards.
				EquityInfoCard infoCard = (EquityInfoCard)_dictInfoCards[InfoCard.InfoCardType.EQUITY_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.EQUITY_INFO_CARD,infoCard.gameObject);
			}

			{
				SecurityGroupInfoCard infoCard = (SecurityGroupInfoCard)_dictInfoCards[InfoCard.InfoCardType.GROUP_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.SECURITY_GROUP_INFO_CARD,infoCard.gameObject);
			}

			{
				PredefinedSecurityInfoCard infoCard = (PredefinedSecurityInfoCard)_dictInfoCards[InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.PREDEFINED_SECURITY_INFO_CARD,infoCard.gameObject);
			}

			{
				PortfolioInfoCard infoCard = (PortfolioInfoCard)_dictInfoCards[InfoCard.InfoCardType.PORTFOLIO_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.PORTFOLIO_INFO_CARD,infoCard.gameObject);
			}

			{
				CompeteMasterPortfolioInfoCard infoCard = (CompeteMasterPortfolioInfoCard)_dictInfoCards[InfoCard.InfoCardType.MASTER_PORTFOLIO_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.COMPETE_MASTER_PORTFOLIO_CARD,infoCard.gameObject);
			}
			{
				CompeteStrategyPortfolioInfoCard infoCard = (CompeteStrategyPortfolioInfoCard)_dictInfoCards[InfoCard.InfoCardType.STRATEGY_PORTFOLIO_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.COMPETE_STRATEGY_INFOCARD,infoCard.gameObject);
			}
			{
				CompeteSubPortfolioInfoCard infoCard = (CompeteSubPortfolioInfoCard)_dictInfoCards[InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.COMPETE_SUBPORTFOLIO_INFOCARD,infoCard.gameObject);
			}
			{
				CompeteCreateStrategyPortfolioInfoCard infoCard = (CompeteCreateStrategyPortfolioInfoCard)_dictInfoCards[InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.COMPETE_CREATE_STRATEGY_CARD,infoCard.gameObject);
			}

			{
				SimulatePortfolioInfoCard infoCard = (SimulatePortfolioInfoCard)_dictInfoCards[InfoCard.InfoCardType.SIMULATE_RESULT_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.SIMULATE_PORTFOLIO_INFO_CARD,infoCard.gameObject);
			}

			{
				IntroModulePortfolioInfoCard infoCard = (IntroModulePortfolioInfoCard)_dictInfoCards[InfoCard.InfoCardType.INTRO_MODULE_INFO];
				infoCard.Clean();
				PoolManager.Instance.Despawn(PoolManager.PoolType.INTRO_PORTFOLIO_INFO_CARD,infoCard.gameObject);
			}

			SetInfoCardExitTriggerAlpha(0.0f);

			// Cancels running tweens and the press timer and drops the pending stop-playforward
			// finish before the view is left.
			_playforwardTweenService.CancelTween();
			_mainCardDimensionTweenService.CancelTween();
			_changeToSandboxViewTweenService.CancelTween();
			_pressTimerCountNodule?.Cancel();
			_onStopPlayforwardFinish = null;

			_currentInfoCardType = InfoCard.InfoCardType.NONE;

			// The value-object case adds the backend data as a third element; receivers read the
			// elements by position.
			if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
				return new object[] {
					_mainCardData,
					_dictTimePeriods,
					_backendBusinessObjectData
				};
			}
			else {
				return new object[] {
					_mainCardData,
					_dictTimePeriods
				};
			}
		}

		/// <summary>
		/// Builds five fake cards (j from 0 to 4) behind the main card: hidden-text copies with the
		/// main card's original size and scaling, placed DistanceBetweenCards further along z each
		/// and faded with distance.
		/// </summary>
		private void CreateListFrontViewFakeCards() {
			_listFrontViewCards = new List<Card>();
			Card mainCard = GetMainCard();
			DateTime date = GetCardDate();
			for (int i = 5, j = 0; j < i; j++) {
				// When the card has no date, falls back to the last environment date of the
				// current period's analysis frequency.
				if (date == DateTime.MinValue) {
					List<DateTime> dates = GetCardTimePeriodData()
						.dictListEnvironmentDates[
							GetCardTimePeriodData().currentPeriod.analysisFrequencyType];
					date = dates[dates.Count - 1];
				}

				Card fakeCard = PoolManager.Instance.Spawn(PoolManager.PoolType.CARD, null, false, true)
					.GetComponent<Card>();
				fakeCard.AInitialize(Card.CardBackgroundType.DEFAULT,
					Card.BusinessObjectTextsShowType.HIDDEN,
					Card.DateShowType.DATE,
					Card.DateSizeType.LARGE,
					true, //Interecta a Lateral Triggers
					false,
					false,
					mainCard.GetOriginalCardSize(),
					mainCard.GetMinScaling(),
					mainCard.GetMaxScaling());
				
				// Alpha = clamp(1 − (7j − 10.5) / 31.5, 0, 1): j = 0 and 1 give 1, j = 2 about
				// 0.89, j = 3 about 0.67 and j = 4 about 0.44.
				float alpha = Mathf.Clamp(1f - (DistanceBetweenCards * j - 10.5f) / (31.5f),
					0f, 1f);
				fakeCard.SetAlpha(alpha);
				// Cards start disabled; EnableDisableCard turns them on during a right swipe.
				fakeCard.EnableDisableCard(false);
				fakeCard.SetDateTextActive(true);
				_listFrontViewCards.Add(fakeCard);
				_listFrontViewCards[j].name = "FakeCard_" + j;

				_listFrontViewCards[j].transform.parent = transform;
				// Z offsets are 0, 7, 14, 21 and 28 from the main card's local position, so the
				// first copy sits on the main card itself.
				_listFrontViewCards[j].transform.localPosition = GetCardLocalPosition() +
				                                                 new Vector3(0.0f, 0.0f,
					                                                 DistanceBetweenCards * j);
			}
		}

		/// <summary>
		/// Chooses ANALYSIS when an analysis period exists and the card date is on or before its
		/// end date, otherwise TRADING. It then rebuilds the business object value objects for that
		/// period when p_isInitialization is true or the card's period start differs from the
		/// chosen period's start.
		/// </summary>
		public void InitializeCurrentPeriodType(bool p_isInitialization = false) {
			_currentPeriodType = TimePeriodType.TRADING;

			if (_dictTimePeriods.ContainsKey(TimePeriodType.ANALYSIS)) {
				if (GetCardDate().Ticks <= _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate.Ticks) {
					_currentPeriodType = TimePeriodType.ANALYSIS;
				}
			}

			if (p_isInitialization ||
			    this.GetCardTimePeriodData().currentPeriod.startDate != _dictTimePeriods[_currentPeriodType].currentPeriod.startDate) {
				// Portfolio ID to earliest transaction date, passed to the recalculation; a
				// repeated portfolio ID would make Add throw.
				Dictionary<string, DateTime> dictPortfolioIdToEarliestTransactionDate = new Dictionary<string, DateTime>();

				CardSerializedData allCardData = this.GetCardData();
				List<PortfolioSerializedData> allPortfolioSerializedData = allCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
				for (int i = 0; i < allPortfolioSerializedData.Count; i++) {
					dictPortfolioIdToEarliestTransactionDate.Add(allPortfolioSerializedData[i].id, allPortfolioSerializedData[i].earliestTransactionDate);
				}

				_backendBusinessObjectData.RecalculateBusinessObjectVOs(_currentPeriodType, _dictTimePeriods, allCardData.listDataRequest,
					() => {
							this.SetCardTimePeriod(_dictTimePeriods[_currentPeriodType]);
							
							foreach(KeyValuePair<BusinessObject.BusinessObjectType, List<object>> kp in _backendBusinessObjectData.dictBusinessObjectVO) {
								BusinessObject.BusinessObjectType businessObjectType = kp.Key;
								List<object> listBusinessObject = kp.Value;
								this.RecalculateCardBusinessObjectDataForType(businessObjectType, DataContainerType.VALUE_OBJECT, listBusinessObject);
							}
							
							this.RecalculateCardConnectorsDataForType(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, null, DataContainerType.VALUE_OBJECT);

							// Shows "Today" when the card date equals the backend's current date,
							// otherwise the formatted date.
							if (this.GetCardDate() != BeltatoBackend.instance.CurrentDate) {
								_frontViewCanvas.UpdateDateTimeText(this.GetCardDate().ToString("MMM dd, yyyy"));
							} else {
								_frontViewCanvas.UpdateDateTimeText("Today");
							}
							
							this.UpdateCardObjectsRepresentation();
					}, new object[] {dictPortfolioIdToEarliestTransactionDate});
			}
		}

		/// <summary>
		/// Routes input by priority. An open info card takes the change alone and its result is
		/// returned; with the sandbox popup open only the canvas changes and p_value is returned;
		/// otherwise both the canvas and the base card change.
		/// </summary>
		public override bool EnableInputs(bool p_value) {
			if (_currentInfoCardType != InfoCard.InfoCardType.NONE) {
				return _dictInfoCards[_currentInfoCardType].EnableInputs(p_value);
			}

			if (_isSandBoxCheckPopupOpen) {
				_frontViewCanvas.EnableInputs(p_value);
				return p_value;
			}

			_frontViewCanvas.EnableInputs(p_value);
			
			return base.EnableInputs(p_value);
		}

		public void SetMainCardInputs(bool p_value){
			EnableMainCardInputs(p_value);
		}

		/// <summary>
		/// Returns the state before the call so callers can restore it later, as
		/// ScaleCardToShowAllBusinessObjects and the form transitions do. Handlers are removed
		/// before being added, so enabling twice never subscribes twice.
		/// </summary>
		public bool EnableLateralTriggersGestures(bool p_enabled = true) {
			bool lastState = _mainCardLateralGesturesEnabled;
			_mainCardLateralGesturesEnabled = p_enabled;
			if (_mainCardLateralGesturesEnabled) {
				_verticalRightSliderGestureListener.onDrag -= HandleDragLeftOnRightLateralTrigger;
				_verticalRightSliderGestureListener.onDrag += HandleDragLeftOnRightLateralTrigger;
				_verticalLeftSliderGestureListener.onDrag -= HandleDragRightOnLeftLateralTrigger;
				_verticalLeftSliderGestureListener.onDrag += HandleDragRightOnLeftLateralTrigger;
			} else {
				_verticalRightSliderGestureListener.onDrag -= HandleDragLeftOnRightLateralTrigger;
				_verticalLeftSliderGestureListener.onDrag -= HandleDragRightOnLeftLateralTrigger;
			}

			return lastState;
		}


		/// <summary>
		/// Only in IDLE: on each drag update asks InputHandler whether the drag counts as a swipe,
		/// which raises onLeftSwipeMainCard if it does.
		/// </summary>
		private void HandleDragLeftOnRightLateralTrigger(DragGesture p_dragGesture) {
			if (_viewState != FrontViewStateType.IDLE) {
				return;
			}

			switch (p_dragGesture.Phase) {
				case ContinuousGesturePhase.Updated: {
					InputHandler.TestForSwipe(p_dragGesture, onLeftSwipeMainCard, null);
					break;
				}
			}
		}

		/// <summary>
		/// A right drag on the left trigger scrubs the camera toward the time view. Started hides
		/// canvas and rulers, shows the fake cards and disables card gestures after saving their
		/// state; Updated maps the horizontal move to animation progress; Ended restores the
		/// gestures and either rewinds or confirms the swipe.
		/// </summary>
		private void HandleDragRightOnLeftLateralTrigger(DragGesture p_dragGesture) {
			if (_viewState != FrontViewStateType.IDLE) {
				return;
			}

			switch (p_dragGesture.Phase) {
				case ContinuousGesturePhase.Started: {
					HideCanvas();
					HideRulers(0.4f);
					EnableDisableCard(true);
					_mainCardGesturesLastEnabled = _mainCardGesturesEnabled;
					EnableMainCardGestures(false);
					onStartRightSwipeMainCard?.Invoke();
					break;
				}
				case ContinuousGesturePhase.Updated: {
					if (p_dragGesture.TotalMove.x > 0) {
						// Progress = move / swipe length, clamped to 0..1; for example a move of
						// 1.5 with a length of 6 plays camera_time_in at 0.25.
						float progress = Mathf.Clamp01(Mathf.InverseLerp(0,
							_mainCardRightSwipeLenght,
							p_dragGesture.TotalMove.x));

						CameraManager.instance.PlayAnimation(
							CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_in),
							0.0f, progress);

						// Marks the gesture as ended once the full length is covered, and scrubs
						// no further in this update.
						if (p_dragGesture.TotalMove.x >= _mainCardRightSwipeLenght) {
							p_dragGesture.State = GestureRecognitionState.Ended;
							return;
						}
					}

					break;
				}
				case ContinuousGesturePhase.Ended: {
					EnableMainCardGestures(_mainCardGesturesLastEnabled);

					// A release short of the length rewinds the camera and disables the fake cards
					// only after the rewind has finished.
					if (p_dragGesture.TotalMove.x < _mainCardRightSwipeLenght) {
						RewindCameraAnimation(CameraAnimations.camera_time_in, () => {
							EnableDisableCard(false);
						});
						onRightSwipeCancelMainCard?.Invoke();
						return;
					}

					// A full swipe raises the swipe event and TRADING_ATTEMPT_TO_ENTER_TIME_VIEW
					// without checking the period type.
					onRightSwipeMainCard?.Invoke();
					onHintEvent?.Invoke(FrontViewHintEventType.TRADING_ATTEMPT_TO_ENTER_TIME_VIEW);
					break;
				}
			}
		}

		/// <summary>
		/// A drag on the card cancels the press-to-sandbox and turns off dynamic zoom, so later
		/// zoom keys no longer rescale the card over the user's own zoom.
		/// </summary>
		protected override void HandleOnScaleManagerStartGestureOnCard(GestureType p_gestureType) {
			if (p_gestureType == GestureType.DRAG) {
				CancelAttemptToCircularTransitionToSandbox();
				CancelDynamicScaling();
			}

			base.HandleOnScaleManagerStartGestureOnCard(p_gestureType);
		}

		/// <summary>
		/// The same cancellations run on every drag delta, before the base class moves the card.
		/// </summary>
		protected override void HandleOnScaleManagerDragGestureOnCard(Vector2 p_deltaDrag) {
			CancelAttemptToCircularTransitionToSandbox();
			CancelDynamicScaling();

			base.HandleOnScaleManagerDragGestureOnCard(p_deltaDrag);
		}

		/// <summary>
		/// Subscribes to canvas events once, from InitializeViewCanvas. The lambdas relay level
		/// clicks and time range changes to the public delegates and keep main card input off while
		/// the competition dropdown is open.
		/// </summary>
		private void ListenFrontViewCanvasEvents(FrontViewCanvas p_canvas) {
			p_canvas.onClickActivateBusinessObjectToggle += HandleClickActivateBusinessObjectToggle;
			p_canvas.onPlaybackButtonClick += HandleonPlaybackButtonClick;
			p_canvas.onCompeteStrategyPurchased += HandlerPurchasedCompeteStrategy;
			p_canvas.onCompeteLevelButtonClick += (p_portfoioId) => {
				onCompeteLevelButtonClick?.Invoke(p_portfoioId);
			};
			p_canvas.onCompetitionTimeRangeTypeChanged += (CompetitionHUDManager.TimeRangeType p_timeRangeType) => {
				onCompetitionTimeRangeTypeChanged?.Invoke(p_timeRangeType);
			};
			p_canvas.onCompetitionHudManagerEnableDropdownList += (bool p_isDropdownOpen) => {
				EnableMainCardInputs(!p_isDropdownOpen);
			};
		}

		private void ClearFrontViewCanvasEvents() {
			_frontViewCanvas.onPlaybackButtonClick -= HandleonPlaybackButtonClick;
		}

		/// <summary>
		/// Stores p_callbackFinish on the canvas as the popup's hide callback, replacing any
		/// earlier one, before showing the popup.
		/// </summary>
		public void ShowCompetePurchaseStrategyPopup(StrategyType p_strategyType, CompeteFeatureProduct p_competeFeature, Action p_callbackFinish = null){
			_frontViewCanvas.onCompeteStrategyPurchasePopupHide = p_callbackFinish;
			_frontViewCanvas.ShowCompetePurchaseStrategyPopup(p_strategyType, p_competeFeature);
		}
		
		/// <summary>
		/// A completed strategy purchase is handled like a press on create portfolio for that
		/// strategy.
		/// </summary>
		private void HandlerPurchasedCompeteStrategy(StrategyType p_strategy) {
			AlbezaDebug.LogWarning(DebugTagType.COMPETE_INFO_CARD, "HandlerPurchasedCompeteStrategy");
			onStrategyPressedCreatePortfolioButton?.Invoke(p_strategy);
		}

		private void HandleonPlaybackButtonClick() {
			onStrategyClickButtonPlay?.Invoke();
		}

		public void SetToggleButtonsVisibility(bool p_activated) {
			_frontViewCanvas.ActivateToggleButtons(p_activated);
		}

		public void EnableToggleButtonsInputs(bool p_enabled) {
			_frontViewCanvas.EnablePortfolioToggleButtonInput(p_enabled);
			_frontViewCanvas.EnableSecurityToggleButtonInput(p_enabled);
		}

		public bool EnablePortfolioToggleButtonInput(bool p_enabled) {
			return _frontViewCanvas.EnablePortfolioToggleButtonInput(p_enabled);
		}

		public bool EnableSecurityToggleButtonInput(bool p_enabled) {
			return _frontViewCanvas.EnableSecurityToggleButtonInput(p_enabled);
		}

		public void SetPortfolioToggleState(bool p_state, bool p_useCallback = false) {
			_frontViewCanvas.SetPortfolioToggleState(p_state, p_useCallback);
		}

		public void SetSecurityToggleState(bool p_state, bool p_useCallback = false) {
			_frontViewCanvas.SetSecurityToggleState(p_state, p_useCallback);
		}

		/// <summary>
		/// Applies the toggle to every business object type in the list.
		/// </summary>
		private void HandleClickActivateBusinessObjectToggle(
			List<BusinessObject.BusinessObjectType> p_listBusinessObjectType, bool p_toggle) {
			foreach (BusinessObject.BusinessObjectType businessObjectType in p_listBusinessObjectType) {
				SetCardActivatedBusinessObject(businessObjectType, p_toggle);
			}
		}
		
		/// <summary>
		/// Sets the slider to current step / period length; for example step 25 in a 100-step
		/// period gives 0.25.
		/// </summary>
		public void InitializePeriodSliderBar() {
			_frontViewCanvas.ShowTargetPeriodSliderType(_currentPeriodType, true);

			_frontViewCanvas.CalculatePeriodSliderBarValues(_dictTimePeriods);

			_frontViewCanvas.SetPeriodSliderValue(
				GetCardCurrentStepInPeriod() / (_dictTimePeriods[_currentPeriodType].currentPeriod.endStep -
				                                _dictTimePeriods[_currentPeriodType].currentPeriod.startStep));
		}

		public void SetTargetPeriodState(TimePeriodType p_timePeriodType, PeriodData.PeriodStateType p_state) {
			_frontViewCanvas.SetTargetPeriodState(p_timePeriodType, p_state);
		}

		public void ResetPeriodSliderData() {
			_frontViewCanvas.ResetPeriodSliderData();
		}

		/// <summary>
		/// Slider input is forced off when the flag is set and the axes are not risk horizontally
		/// and return vertically. Handlers are removed then re-added to avoid duplicates. Returns
		/// what the canvas reports, which the selector handlers store and later pass back to
		/// restore the slider.
		/// </summary>
		public bool EnablePeriodSliderBarInputs(bool p_enabled, bool p_disableIfCardAxisIsNotRiskReturn = true) {
			bool enabled = p_enabled;
			if (p_disableIfCardAxisIsNotRiskReturn) {
				if(GetCardHorizontalAxisValueType() != Card.AxisValueType.RISK || GetCardVerticalAxisValueType() != Card.AxisValueType.RETURN){
					enabled = false;
				}	
			}
			if (enabled) {
				_frontViewCanvas.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				_frontViewCanvas.onPeriodSliderStartDragging += HandleOnPeriodSliderStartDragging;

				_frontViewCanvas.onPeriodSliderValueChangeDragging -= HandleOnPeriodSliderValueChangeDragging;
				_frontViewCanvas.onPeriodSliderValueChangeDragging += HandleOnPeriodSliderValueChangeDragging;

				_frontViewCanvas.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
				_frontViewCanvas.onPeriodSliderStopDragging += HandleOnPeriodSliderStopDragging;
			}
			else {
				_frontViewCanvas.onPeriodSliderStartDragging -= HandleOnPeriodSliderStartDragging;
				_frontViewCanvas.onPeriodSliderValueChangeDragging -= HandleOnPeriodSliderValueChangeDragging;
				_frontViewCanvas.onPeriodSliderStopDragging -= HandleOnPeriodSliderStopDragging;
			}

			return _frontViewCanvas.EnablePeriodSliderInputs(enabled);
		}

		/// <summary>
		/// Turns the released value into a step of the card's period (0.4 of a 50-step period is
		/// step 20), stops any scaling, sets the step and refreshes card, date, HUD, inception step
		/// and benchmark markers before raising the events.
		/// </summary>
		private void HandleOnPeriodSliderStopDragging(float p_value, TimePeriodType p_timePeriodType) {
			StopCardScaling();

			float step = p_value *
			             (GetCardTimePeriodData().currentPeriod.endStep - GetCardTimePeriodData().currentPeriod.startStep);
			SetCardCurrentStepInPeriod(step);

			onChangeStep?.Invoke(step);

			UpdateCardObjectsRepresentation();
			_frontViewCanvas.UpdateDateTimeText(GetCardDate().ToString("MMM dd, yyyy"));
			_frontViewCanvas.UpdatePortfolioInceptionCurrentStep(GetMainCardPlayedSteps());
			_frontViewCanvas.SetCompetitionHUDDate(GetCardDate());
			UpdateRulersBenchmarkRiskAndReturnMarkers();

			onPeriodSliderStopDragging?.Invoke(step, p_timePeriodType);
		}

		/// <summary>
		/// Cancels the wind-down tween and runs its stored finish at once so input returns
		/// immediately, then closes the business object selector if it is open.
		/// </summary>
		private void HandleOnPeriodSliderStartDragging(float p_value, TimePeriodType p_timePeriodType) {
			_mainCardDimensionTweenService.CancelTween();
			_onStopPlayforwardFinish?.Invoke();
			if (_businessObjectSelector.selectorState == BusinessObjectSelector.SelectorStateType.OPEN) {
				_businessObjectSelector.Hide();
			}

			float step = p_value *
			             (GetCardTimePeriodData().currentPeriod.endStep - GetCardTimePeriodData().currentPeriod.startStep);
			onPeriodSliderStartDragging?.Invoke(step, p_timePeriodType);
		}


		/// <summary>
		/// Switches the card to another period: caches the current period's value object structure,
		/// updates period type, slider period and card period, sets axis bounds for the new
		/// period's end step, then asks the backend to recalculate. Its callback reloads objects
		/// and connectors, commits the cache, picks a card form and rebuilds slider zoom keys
		/// before p_callbackFinish.
		/// </summary>
		private void ChangeTimePeriodTypeAndRecalculateVOs(TimePeriodType p_timePeriodType, Action p_callbackFinish) {
			//Cache data after rebuild cached data
			_backendBusinessObjectData.BuildCacheBusinessObjectVOsDataStructureForPeriod(_currentPeriodType);
			
			//Update current time period type to all objects
			_currentPeriodType = p_timePeriodType;
			_frontViewCanvas.ChangeCurrentPeriodSliderTimePeriod(_currentPeriodType);
			SetCardTimePeriod(_dictTimePeriods[_currentPeriodType]);
			ChangeCardMinMaxAxisValueForStep(_dictTimePeriods[_currentPeriodType].currentPeriod.endStep);

			Dictionary<string, DateTime> dictPortfolioIdToEarliestTransactionDate = new Dictionary<string, DateTime>();
			List<Portfolio> allPortfolios = GetCardListBusinessObjectByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);
			for (int i = 0; i < allPortfolios.Count; i++) {
				dictPortfolioIdToEarliestTransactionDate.Add(allPortfolios[i].GetPortfolioData().id, allPortfolios[i].GetPortfolioData().earliestTransactionDate);
			}
			
			_backendBusinessObjectData.RecalculateBusinessObjectVOs(_currentPeriodType, _dictTimePeriods, GetCardListDataRequestType(),
				() => {
					//Recalculate Business Objects and Connectors VOs for time period type
					foreach(KeyValuePair<BusinessObject.BusinessObjectType, List<object>> kp in _backendBusinessObjectData.dictBusinessObjectVO) {
						BusinessObject.BusinessObjectType businessObjectType = kp.Key;
						List<object> listBusinessObject = kp.Value;
						RecalculateCardBusinessObjectDataForType(businessObjectType, DataContainerType.VALUE_OBJECT, listBusinessObject);
					}
					RecalculateCardConnectorsDataForType(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, null, DataContainerType.VALUE_OBJECT);

					_backendBusinessObjectData.CommitBusinessObjectVOsDataCache();
					
					//Validations to change main card form if needed
					FormType formType = FormType.NONE;
					Security targetGroup = GetCardListBusinessObjectByType<Security>(BusinessObject.BusinessObjectType.SECURITY)
						.Find(x => x.GetSecurityType() == Security.SecurityType.SECURITY_GROUP);
					
					if (targetGroup != null) {
						if (targetGroup.DoesExistInStep(0)) {
							if (GetCardCurrentForm() != FormType.SPATIAL_POINT) {
								formType = FormType.SPATIAL_POINT;
							}
						}
						else {
							if (GetCardCurrentForm() != FormType.SPATIAL_TILE) {
								formType = FormType.SPATIAL_TILE;
							}
						}
					} else {
						if (GetCardCurrentForm() != FormType.SPATIAL_TILE) {
							formType = FormType.SPATIAL_TILE;
						}
					}

					if (formType != FormType.NONE) {
						ChangeCardForm(formType);
					}
					
					CreateZoomKeyStepsForPeriod(false, true, null);
					p_callbackFinish?.Invoke();
				}, new object[] {dictPortfolioIdToEarliestTransactionDate});
		}

		/// <summary>
		/// When the dragged handle belongs to another period, the period is switched first and the
		/// step applied in its callback, so the step is computed from the new period's length.
		/// </summary>
		private void HandleOnPeriodSliderValueChangeDragging(float p_value, TimePeriodType p_timePeriodType) {
			Action __actionPeriodSliderValueChange = () => {
				float step = p_value *
							 (GetCardTimePeriodData().currentPeriod.endStep -
							  GetCardTimePeriodData().currentPeriod.startStep);
				SetCardCurrentStepInPeriod(step);
				// Object positions are refreshed here only for value-object data.
				if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
					UpdateCardObjectsRepresentation();
				}
				_frontViewCanvas.UpdateDateTimeText(GetCardDate().ToString("MMM dd, yyyy"));
				_frontViewCanvas.SetCompetitionHUDDate(GetCardDate());
				_frontViewCanvas.SetAnalysisFrequencyType(GetCardAnalysisFrequency());
				_frontViewCanvas.UpdatePortfolioInceptionCurrentStep(GetMainCardPlayedSteps());
				UpdateRulersBenchmarkRiskAndReturnMarkers();
				// Applies the slider zoom key for the new rounded step.
				UpdateCardScalingForSliderStep(GetCardRoundedCurrentStepInPeriod());
				
				onChangeStep?.Invoke(step);
				onPeriodSliderValueChange?.Invoke(step, p_timePeriodType);
			};
			_mainCardDimensionTweenService.CancelTween();
			
			if (p_timePeriodType != _currentPeriodType) {
				ChangeTimePeriodTypeAndRecalculateVOs(p_timePeriodType, () => { __actionPeriodSliderValueChange(); } );
				return;
			}

			__actionPeriodSliderValueChange();
		}

		/// <summary>
		/// Recomputes slider bars and value; a period length of zero or less gives 1.0 instead of
		/// dividing, and step 30 of 60 gives 0.5.
		/// </summary>
		public void UpdatePeriodSliderPeriodAndStep() {
			_frontViewCanvas.CalculatePeriodSliderBarValues(_dictTimePeriods);

			int divisor = _dictTimePeriods[_currentPeriodType].currentPeriod.endStep - _dictTimePeriods[_currentPeriodType].currentPeriod.startStep;
			float normalizedValue = (divisor > 0) ? (GetCardCurrentStepInPeriod()) / divisor : 1.0f;

			_frontViewCanvas.SetPeriodSliderValue(normalizedValue);
		}

		public void SetLastTransactionDate(DateTime p_dateTime) {
			_lastTransactionDate = p_dateTime;
		}

		public DateTime GetLastTransactionDate() {
			return _lastTransactionDate;
		}

		/// <summary>
		/// Slider visibility by state: PORTFOLIO_NAME and COMPETITION_HUD show it. Other states
		/// hide it, through HidePeriodSlider when p_args[0] is true (it must then be a bool) and
		/// through SetPeriodSlideBarVisibility(false) when it is false or no args are given.
		/// </summary>
		public void ChangeFrontViewCanvasState(FrontViewCanvas.FrontViewCanvasStateType p_stateType,
			params object[] p_args) {
			if (p_stateType == FrontViewCanvas.FrontViewCanvasStateType.PORTFOLIO_NAME ||
			    p_stateType == FrontViewCanvas.FrontViewCanvasStateType.COMPETITION_HUD) {
				_frontViewCanvas.ShowTargetPeriodSliderType(_currentPeriodType, true);
			}
			else if (p_args != null && p_args.Length > 0) {
				if ((bool) p_args[0]) {
					_frontViewCanvas.HidePeriodSlider();
				}
				else {
					_frontViewCanvas.SetPeriodSlideBarVisibility(false);
				}
			}
			else {
				_frontViewCanvas.SetPeriodSlideBarVisibility(false);
			}

			// COMPETITION_HUD replaces p_args with the card date and the current period's start
			// and end dates.
			if (p_stateType == FrontViewCanvas.FrontViewCanvasStateType.COMPETITION_HUD) {
				p_args = new object[3];
				p_args[0] = GetCardDate();
				p_args[1] = GetCardTimePeriodData().currentPeriod.startDate;
				p_args[2] = GetCardTimePeriodData().currentPeriod.endDate;
			}
			
			_frontViewCanvas.ChangeFrontViewCanvasState(p_stateType, p_args);
		}

		public void EnablePortfolioHierarchyInputs(bool p_interactable) {
			_frontViewCanvas.EnablePortfolioHierarchyInputs(p_interactable);
		}

		public void SetPeriodDropdownAvailableOptions(CompetitionHUDManager.TimeRangeType p_minorTimeRange,
			bool p_addPortfolioInception = false) {
			_frontViewCanvas.SetPeriodDropdownAvailableOptions(p_minorTimeRange, p_addPortfolioInception);
		}

		public void SetPeriodDropdownSelectedTimeRange(CompetitionHUDManager.TimeRangeType p_currentTimeRange) {
			_frontViewCanvas.SetPeriodDropdownSelectedTimeRange(p_currentTimeRange);
		}

		public void SetCompetitionHUDNewPortfolioPeriodDates(DateTime p_newPeriodStartDate,
			DateTime p_newPeriodEndDate) {
			_frontViewCanvas.SetCompetitionHUDNewPortfolioPeriodDates(p_newPeriodStartDate, p_newPeriodEndDate);
		}

		/// <summary>
		/// Same axis rule as the slider: with the flag set, the dropdown stays non-interactable
		/// unless the axes are risk/return.
		/// </summary>
		public void SetCompetitionPeriodDropdownInteractable(bool p_enableInputs, bool p_disableIfCardAxisIsNotRiskReturn = true) {
			if (p_disableIfCardAxisIsNotRiskReturn) {
				if(GetCardHorizontalAxisValueType() != Card.AxisValueType.RISK || GetCardVerticalAxisValueType() != Card.AxisValueType.RETURN) {
					p_enableInputs = false;
				}
			}
			_frontViewCanvas.SetCompetitionPeriodDropdownInteractable(p_enableInputs);
		}

		public void AddLevelAtLeftToCompetition(string p_levelName, string p_portfolioId, bool p_isCurrentLevel) {
			_frontViewCanvas.AddLevelAtLeftToCompetition(p_levelName, p_portfolioId, p_isCurrentLevel);
		}

		/*
		 * Adds a level to the competition from right to the left
		 */
		public void AddLevelToCompetitionRightToLeft(string p_levelName, string p_portfolioId, bool p_isCurrentLevel) {
			_frontViewCanvas.AddLevelToCompetitionRightToLeft(p_levelName, p_portfolioId, p_isCurrentLevel);
		}
		
		public void ClearLevelInCompetition() {
			_frontViewCanvas.ClearLevelInCompetition();
		}
		
		public void SetAnalysisFrequencyType(AnalysisFrequencyType p_analysisFrequencyType) {
			_frontViewCanvas.SetAnalysisFrequencyType(p_analysisFrequencyType);
		}
		
		public void UpdatePortfolioInceptionCurrentStep(int p_step) {
			_frontViewCanvas.UpdatePortfolioInceptionCurrentStep(p_step);
		}
		
		public string GetLevelPortfolioIdFromCompetition() {
			return _frontViewCanvas.GetLevelPortfolioIdFromCompetition();
		}

		public CompetitionHUDManager.TimeRangeType GetCompetitionTimeRangeType() {
			return _frontViewCanvas.GetCompetitionTimeRangeType();
		}

		public void SetLevelInCompetition(string p_portfolioId) {
			_frontViewCanvas.SetLevelInCompetition(p_portfolioId);
		}

		/// <summary>
		/// Switches the portfolio UI elements together: the level hierarchy, the portfolio toggle,
		/// the period slider and the period dropdown.
		/// </summary>
		public void SetPortfolioUIElementsState(bool p_state) {
			EnablePortfolioHierarchyInputs(p_state);
			EnablePortfolioToggleButtonInput(p_state);
			EnablePeriodSliderBarInputs(p_state, true);
			SetCompetitionPeriodDropdownInteractable(p_state);
		}

		/// <summary>
		/// Shows a portfolio of the new level on the card in the state its data holds (the change
		/// of level may have selected it). p_levelColor is the colour of the level's glow.
		/// </summary>
		public void ChangeCardPortfolioToLevel(string p_portfolioId, Color p_levelColor) {
			Portfolio __portfolio = GetCardBusinessObjectByUniqueID<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO, p_portfolioId);
			__portfolio?.SetPortfolioState(__portfolio.GetPortfolioState());
		}

		// Each portfolio's equity over the visible trade dates, for the sandbox tooltip's chart.
		private Dictionary<string, List<float>> _dictSnapshotChartData = new Dictionary<string, List<float>>();

		/// <summary>
		/// Replaces any earlier list stored for the same portfolio ID.
		/// </summary>
		public void SetSnapshotChartDataForPortfolio(string p_portfolioId, CompetePortfolioRequestType p_requestType, List<float> p_listEquity) {
			_dictSnapshotChartData[p_portfolioId] = p_listEquity;
		}

		#endregion //OverridenMethods

		#region CardMethods

		#region OverridenMethods

		/// <summary>
		/// The main card shows tickers and no date of its own; the date is shown in the canvas text
		/// instead.
		/// </summary>
		protected override void InitializeMainCard() {
			GetMainCard().AInitialize(Card.CardBackgroundType.DEFAULT,
				Card.BusinessObjectTextsShowType.TICKER,
				Card.DateShowType.HIDDEN,
				Card.DateSizeType.LARGE,
				true,
				true,
				true,
				_mainCardData);

			_frontViewCanvas.SetDateTimeTextVisibility(true);
			GetMainCard().transform.parent = transform;
		}

		/// <summary>
		/// Keeps the canvas date text, HUD date and slider value in step with the card before the
		/// base class applies the date.
		/// </summary>
		public override void UpdateCardDate(DateTime p_dateTime) {
			_frontViewCanvas.UpdateDateTimeText(p_dateTime.ToString("MMM dd, yyyy"));
			_frontViewCanvas.SetCompetitionHUDDate(p_dateTime);
			_frontViewCanvas.SetPeriodSliderValue(GetCardCurrentStepInPeriod() /
			                                      (GetCardTimePeriodData().currentPeriod.endStep -
			                                       GetCardTimePeriodData().currentPeriod.startStep));
			base.UpdateCardDate(p_dateTime);
		}

		/// <summary>
		/// Lateral triggers are off while the scale transition runs and go back to their earlier
		/// state in its callback, before p_callbackFinish.
		/// </summary>
		public override void ScaleCardToShowAllBusinessObjects(bool p_playTransition = true,
			Action p_callbackFinish = null) {
			bool lastMainCardLateralGesturesState = EnableLateralTriggersGestures(false);
			base.ScaleCardToShowAllBusinessObjects(p_playTransition, () => {
				EnableLateralTriggersGestures(lastMainCardLateralGesturesState);
				p_callbackFinish?.Invoke();
			});
		}

		public override void ChangeCardAxisValueTypes(Card.AxisValueType p_axisValueTypeX, Card.AxisValueType p_axisValueTypeY,
			Action p_callbackFinish) {
			base.ChangeCardAxisValueTypes(p_axisValueTypeX, p_axisValueTypeY, p_callbackFinish);
		}

		/// <summary>
		/// Restores the canvas date text, canvas and rulers that a swipe hid, then reverses the
		/// camera animation.
		/// </summary>
		public void RewindCameraAnimation(CameraAnimations p_animation, Action p_callbackFinish = null) {
			_frontViewCanvas.SetDateTimeTextVisibility(true);
			SetCardDateShowType(Card.DateShowType.HIDDEN);

			ShowCanvas(GetMainCardPlayedSteps(), GetCardAnalysisFrequency(), false);
			ShowRulers(0.4f);

			CameraManager.instance.RewindAnimation(
				CameraManager.instance.GetAnimationForAspectRatio(p_animation), p_callbackFinish);
		}

		/// <summary>
		/// Starts at index 1, so the first fake card, which sits on the main card, is never toggled
		/// here.
		/// </summary>
		public void EnableDisableCard(bool p_value) {
			for (int i = 1; i < _listFrontViewCards.Count; i++) {
				_listFrontViewCards[i].EnableDisableCard(p_value);
			}
		}

		public void SetAnimationProgress(CameraAnimations p_animation, float p_progress) {
			CameraManager.instance.PlayAnimation(
				CameraManager.instance.GetAnimationForAspectRatio(p_animation), 0.0f, p_progress);
		}

		public void DisableMainCardPress() {
			_isCircularFadeToSandboxStarted = false;
			_isMainCardPressed = false;
		}

		/// <summary>
		/// Played steps round up: a step of 12.2 counts as 13, while 12.0 stays 12.
		/// </summary>
		public int GetMainCardPlayedSteps() {
			float current = GetCardCurrentStepInPeriod();
			return Mathf.CeilToInt(current);
		}

		protected override void HandleOnMainCardStartTransitionToCurrentForm(FormType p_previousForm,
			FormType p_nextForm) {
			// Saves the lateral trigger state and turns the triggers off for the form transition.
			_latestLateralTriggerGestures = EnableLateralTriggersGestures(false);
			base.HandleOnMainCardStartTransitionToCurrentForm(p_previousForm, p_nextForm);
		}

		bool _latestLateralTriggerGestures;

		protected override void HandleOnMainCardFinishedTransitionToCurrentForm(FormType p_nextForm,
			FormType p_previousForm) {
			// Restores the triggers only when the new form is spatial tile or spatial point; other
			// forms leave them off.
			if (p_nextForm == FormType.SPATIAL_TILE ||
			    p_nextForm == FormType.SPATIAL_POINT) {
				EnableLateralTriggersGestures(_latestLateralTriggerGestures);
			}

			base.HandleOnMainCardFinishedTransitionToCurrentForm(p_nextForm, p_previousForm);
		}

		protected override void HandleTapOnMainCard(TapGesture p_tapEvent) {
			// Taps on the main card are ignored in the trading period.
			if (_currentPeriodType == TimePeriodType.TRADING) {
				return;
			}
			
			base.HandleTapOnMainCard(p_tapEvent);
		}
		
		protected override void HandleOnMainCardRequestBusinessObjectSelector(FingerUpEvent p_fingerEvent, List<BusinessObject> p_listSelectedBusinessObject) {
			// Turns off slider and toggles while the selector is open, saving their states for the
			// select and cancel handlers below.
			_lastBusinessObjectSelectorState = EnablePeriodSliderBarInputs(false, true);
			_lastPortfolioToggleState = EnablePortfolioToggleButtonInput(false);
			_lastSecurityToggleState = EnableSecurityToggleButtonInput(false);
			
			base.HandleOnMainCardRequestBusinessObjectSelector(p_fingerEvent, p_listSelectedBusinessObject);
		}

		protected override void HandleOnBusinessObjectSelectorCancelSelection(List<BusinessObjectSerializedData> p_listBusinessObjectInstances) {
			EnablePeriodSliderBarInputs(_lastBusinessObjectSelectorState, true);
			EnablePortfolioToggleButtonInput(_lastPortfolioToggleState);
			EnableSecurityToggleButtonInput(_lastSecurityToggleState);

			base.HandleOnBusinessObjectSelectorCancelSelection(p_listBusinessObjectInstances);
		}

		protected override void HandleOnBusinessObjectSelectorSelectBusinessObject(
			BusinessObject.BusinessObjectType p_selectedBusinessObjectType,
			string p_selectedBusinessObjectUniqueID,
			List<BusinessObjectSerializedData> p_listBusinessObjectInstances) {
			EnablePeriodSliderBarInputs(_lastBusinessObjectSelectorState, true);
			EnablePortfolioToggleButtonInput(_lastPortfolioToggleState);
			EnableSecurityToggleButtonInput(_lastSecurityToggleState);
			
			base.HandleOnBusinessObjectSelectorSelectBusinessObject(
				p_selectedBusinessObjectType,
				p_selectedBusinessObjectUniqueID,
				p_listBusinessObjectInstances);
		}

		#endregion //OverridenMethods

		#endregion //CardMethods

		/// <summary>
		/// Turns off main card and slider input while the popup is open, and in the close callback
		/// restores them, using the saved slider state, before p_callbackFinish.
		/// </summary>
		public void ShowSandboxCheckPopup(Action p_callbackFinish = null) {
			EnableMainCardInputs(false);
			bool __periodSliderInteractable = _frontViewCanvas.EnablePeriodSliderInputs(false);
			_isSandBoxCheckPopupOpen = true;
			_frontViewCanvas.ShowSandboxCheckPopup(() => {
				EnableMainCardInputs(true);
				_frontViewCanvas.EnablePeriodSliderInputs(__periodSliderInteractable);
				_isSandBoxCheckPopupOpen = false;
				p_callbackFinish?.Invoke();
			});
		}

		public void HideSandboxCheckPopup(Action p_callbackFinish = null) {
			_frontViewCanvas.HideSandboxCheckPopup(false, p_callbackFinish);
		}

		#region InfoCardViewCanvasCalls

		#region SetupMethods

		/// <summary>
		/// Opens only from IDLE; any other state drops the request. Locks every canvas input, hides
		/// the cash text of the first cash object (at least one must exist), records the type and
		/// OPEN_INFO_CARD state, then opens the card.
		/// </summary>
		private void OpenInfoCard(InfoCard.InfoCardType p_infoCardType, InfoCardAttributes p_attributes) {
			if (_viewState != FrontViewStateType.IDLE) {
				return;
			}

			LockInputsForAllCanvasElements();
			
			GetCardListBusinessObjectByType<Cash>(BusinessObject.BusinessObjectType.CASH)[0].HideCashInfoText();

			_currentInfoCardType = p_infoCardType;
			_viewState = FrontViewStateType.OPEN_INFO_CARD;

			_dictInfoCards[_currentInfoCardType].OpenInfoCard(p_attributes);
		}


		/// <summary>
		/// Lock and unlock switch slider, main card, hierarchy and toggles together; even when
		/// unlocked, the slider stays off unless the axes are risk/return.
		/// </summary>
		public void LockInputsForAllCanvasElements() {
			EnablePeriodSliderBarInputs(false, true);
			EnableMainCardInputs(false);
			EnablePortfolioHierarchyInputs(false);
			EnableToggleButtonsInputs(false);
		}

		public void UnlockInputsForAllCanvasElements() {
			EnablePeriodSliderBarInputs(true, true);
			EnableMainCardInputs(true);
			EnablePortfolioHierarchyInputs(true);
			EnableToggleButtonsInputs(true);
		}
		#endregion //SetupMethods

		

		#region OpenCardMethods

		public void OpenSecurityInfoCardForPosition(Position p_position, bool p_editMode, float p_leverageMultiplier) {
			// Finds the security sharing the position's unique ID and opens its info card; logs an
			// error when none matches.
			Security position = GetCardListBusinessObjectByType<Security>(BusinessObject.BusinessObjectType.SECURITY).Find(x => x.GetUniqueID() == p_position.GetUniqueID());
			if (position == null) {
				Debug.LogError("No security found for Position: " + p_position.GetUniqueID());
			}
			
			OpenInfoCardForSecurity(position, p_editMode, p_leverageMultiplier);
		}

		/// <summary>
		/// Chooses the card by security type: equities and groups have their own, and every other
		/// type uses the predefined security card. Groups also get their member securities in the
		/// attributes.
		/// </summary>
		public void OpenInfoCardForSecurity(Security p_security, bool p_editMode, float p_leverageMultiplier) {
			p_security.HideSymbolText();
			
			InfoCard.InfoCardType infoCardType = InfoCard.InfoCardType.NONE;
			switch (p_security.GetSecurityType()) {
				case Security.SecurityType.EQUITY: {
					infoCardType = InfoCard.InfoCardType.EQUITY_INFO;
					break;
				}
				case Security.SecurityType.SECURITY_GROUP: {
					infoCardType = InfoCard.InfoCardType.GROUP_INFO;
					break;
				}
				default: {
					infoCardType = InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO;
					break;
				}
			}
			
			InfoCardAttributes attributes;
			switch (p_security.GetSecurityType()) {
				case Security.SecurityType.SECURITY_GROUP: {
					attributes =
						CreateSecurityGroupInfoCardAttributes(p_security as SecurityGroup, p_leverageMultiplier, p_editMode);
					break;
				}
				default: {
					attributes =
						CreateSecurityInfoCardAttributes(p_security, p_leverageMultiplier, p_editMode);
					break;
				}
			}
			
			// In edit mode the hint depends on the period; without edit mode only the analysis
			// period raises a hint.
			if (p_editMode) {
				if (_currentPeriodType == TimePeriodType.ANALYSIS) {
					onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_SELECT_SECURITY_WITH_TRANSACTION);
				}
				else if (_currentPeriodType == TimePeriodType.TRADING) {
					onHintEvent?.Invoke(FrontViewHintEventType.TRADING_SELECT_SECURITY_WITH_TRANSACTION);
				}
			}
			else {
				if (_currentPeriodType == TimePeriodType.ANALYSIS) {
					onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_SELECT_SECURITY_WITHOUT_TRANSACTION);
				}
			}
			
			OpenInfoCard(infoCardType, attributes);
		}

		public void OpenInfoCardForPortfolio(Portfolio p_portfolio) {
			OpenInfoCard(InfoCard.InfoCardType.PORTFOLIO_INFO,
				CreatePortfolioInfoCardAttributes(p_portfolio));
		}

		/// <summary>
		/// Maps STRATEGY_SUB, STRATEGY and MASTER portfolios to their compete info cards; any other
		/// portfolio type logs an error and opens nothing.
		/// </summary>
		public void OpenInfoCardForCompetePortfolio(Portfolio p_portfolio, bool p_editMode) {
			InfoCard.InfoCardType infoCardType = InfoCard.InfoCardType.NONE;
			switch (p_portfolio.GetPortfolioData().portfolioType) {
				case PortfolioType.STRATEGY_SUB: {
					infoCardType = InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO;
					break;
				}
				case PortfolioType.STRATEGY: {
					infoCardType = InfoCard.InfoCardType.STRATEGY_PORTFOLIO_INFO;
					break;
				}
				case PortfolioType.MASTER: {
					infoCardType = InfoCard.InfoCardType.MASTER_PORTFOLIO_INFO;
					break;
				}
			}

			if (infoCardType == InfoCard.InfoCardType.NONE) {
				Debug.LogError("Portfolio Type is not of a Compete Portfolio!");
				return;
			}

			OpenInfoCard(infoCardType, CreateCompetePortfolioInfoCardAttributes(p_portfolio, p_editMode));
		}
		
		/// <summary>
		/// The creation card is built from the master portfolio; without one it logs an error and
		/// returns.
		/// </summary>
		public void OpenCompetePortfolioCreationInfoCard(StrategyType p_strategyType) {
			Portfolio masterPortfolio = GetCardListBusinessObjectByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO)
				.Find(x => x.GetPortfolioData().portfolioType == PortfolioType.MASTER);

			if (masterPortfolio == null) {
				Debug.LogError("Portfolio Type is not of a Compete Portfolio!");
				return;
			}

			OpenInfoCard(InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO, CreateCompetePortfolioCreationInfoCardAttributes(masterPortfolio, p_strategyType));
		}

		public void OpenSimulateResultsPortfolioInfoCard(Portfolio p_portfolio) {
			OpenInfoCard(InfoCard.InfoCardType.SIMULATE_RESULT_INFO, CreatePortfolioInfoCardAttributes(p_portfolio));
		}

		public void OpenIntroModulePortfolioInfoCard(Portfolio p_portfolio, bool p_isFromHUB) {
			OpenInfoCard(InfoCard.InfoCardType.INTRO_MODULE_INFO, CreateIntroModulePortfolioInfoCardAttributes(p_portfolio, p_isFromHUB));
		}

		/// <summary>
		/// Asks the current info card to close; with cancel, HandleOnFinishedCloseInfoCard skips
		/// transaction handling. Nothing happens when the current type has no entry.
		/// </summary>
		public void CloseInfoCard(bool p_isCancel = false) {
			if (_dictInfoCards.ContainsKey(_currentInfoCardType)) {
				_dictInfoCards[_currentInfoCardType].CloseInfoCard(p_isCancel);
			}
		}

		/// <summary>
		/// Owned tiles for one transaction direction from whichever security info card is open; 0
		/// when the open card is not a security card.
		/// </summary>
		public int GetSecurityInfoCardTargetTransactionOwnedTiles(
			SecurityInfoCard.TypeOfTransaction p_typeOfTransaction) {
			switch (_currentInfoCardType) {
				case InfoCard.InfoCardType.EQUITY_INFO: {
					return ((_dictInfoCards[_currentInfoCardType] as SecurityInfoCard)
						.GetTargetTransactionOwnedTiles(p_typeOfTransaction));
				}
				case InfoCard.InfoCardType.GROUP_INFO: {
					return ((_dictInfoCards[_currentInfoCardType] as SecurityInfoCard)
						.GetTargetTransactionOwnedTiles(p_typeOfTransaction));
				}
				case InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO: {
					return ((_dictInfoCards[_currentInfoCardType] as SecurityInfoCard)
						.GetTargetTransactionOwnedTiles(p_typeOfTransaction));
				}
			}

			return 0;
		}

		public InfoCard.InfoCardType GetCurrentInfoCardType() {
			return _currentInfoCardType;
		}

		public InfoCard GetCurrentInfoCard() {
			if (_dictInfoCards.ContainsKey(_currentInfoCardType)) {
				return _dictInfoCards[_currentInfoCardType];
			}

			return null;
		}

		/// <summary>
		/// Nothing happens when the current type has no entry.
		/// </summary>
		public void SetInfoCardInput(bool p_enabled, bool p_closeButton = true) {
			if (_dictInfoCards.ContainsKey(_currentInfoCardType)) {
				_dictInfoCards[_currentInfoCardType].EnableInputs(p_enabled, p_closeButton);
			}
		}

		#endregion //OpenCardMethods

		#region InitInfoCardMethods

		/// <summary>
		/// A new dictionary on each activation; the previous one's cards were returned to their
		/// pools by DeactivateView.
		/// </summary>
		private void InitializeInfoCardDictionary() {
			_dictInfoCards = new Dictionary<InfoCard.InfoCardType, InfoCard>();
			InitializeInfoCards();
		}

		/// <summary>
		/// Spawns one card per listed type from its pool, parents it under this view, initialises
		/// it, wires its events and stores it under the type it reports. The master portfolio card
		/// also receives the subscription screen and purchase controller. Dictionary.Add throws if
		/// two cards report the same type.
		/// </summary>
		private void InitializeInfoCards() {
			List<InfoCard.InfoCardType> infoCardList = new List<InfoCard.InfoCardType>();
			infoCardList.Add(InfoCard.InfoCardType.EQUITY_INFO);
			infoCardList.Add(InfoCard.InfoCardType.GROUP_INFO);
			infoCardList.Add(InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO);
			infoCardList.Add(InfoCard.InfoCardType.PORTFOLIO_INFO);
			infoCardList.Add(InfoCard.InfoCardType.INTRO_MODULE_INFO);
			infoCardList.Add(InfoCard.InfoCardType.SIMULATE_RESULT_INFO);
			infoCardList.Add(InfoCard.InfoCardType.MASTER_PORTFOLIO_INFO);
			infoCardList.Add(InfoCard.InfoCardType.STRATEGY_PORTFOLIO_INFO);
			infoCardList.Add(InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO);
			infoCardList.Add(InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO);

			{
				for (int i = 0; i < infoCardList.Count; i++) {
					InfoCard infoCard;
					switch (infoCardList[i]) {
						case InfoCard.InfoCardType.EQUITY_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.EQUITY_INFO_CARD, null, false, true)
								.GetComponent<EquityInfoCard>();
							break;
						}
						case InfoCard.InfoCardType.GROUP_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.SECURITY_GROUP_INFO_CARD, null, false, true)
								.GetComponent<SecurityGroupInfoCard>();
							break;
						}
						case InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.PREDEFINED_SECURITY_INFO_CARD, null, false, true)
								.GetComponent<PredefinedSecurityInfoCard>();
							break;
						}
						case InfoCard.InfoCardType.PORTFOLIO_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.PORTFOLIO_INFO_CARD, null, false, true)
								.GetComponent<PortfolioInfoCard>();
							break;
						}
						case InfoCard.InfoCardType.INTRO_MODULE_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.INTRO_PORTFOLIO_INFO_CARD, null, false, true)
								.GetComponent<IntroModulePortfolioInfoCard>();
							break;
						}
						case InfoCard.InfoCardType.SIMULATE_RESULT_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.SIMULATE_PORTFOLIO_INFO_CARD, null, false, true)
								.GetComponent<SimulatePortfolioInfoCard>();
							break;
						}
						case InfoCard.InfoCardType.MASTER_PORTFOLIO_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.COMPETE_MASTER_PORTFOLIO_CARD, null, false, true)
								.GetComponent<CompeteMasterPortfolioInfoCard>();
							(infoCard as CompeteMasterPortfolioInfoCard).InitSubscriptionButtonController(_subscriptionScreen, _subscriptionPurchaseController);
							break;
						}
						case InfoCard.InfoCardType.STRATEGY_PORTFOLIO_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.COMPETE_STRATEGY_INFOCARD, null, false, true)
								.GetComponent<CompeteStrategyPortfolioInfoCard>();
							break;
						}
						case InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.COMPETE_SUBPORTFOLIO_INFOCARD, null, false, true)
								.GetComponent<CompeteSubPortfolioInfoCard>();
							break;
						}
						case InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO: {
							infoCard = PoolManager.Instance.Spawn(PoolManager.PoolType.COMPETE_CREATE_STRATEGY_CARD, null, false, true)
								.GetComponent<CompeteCreateStrategyPortfolioInfoCard>();
							break;
						}
						default: {
							infoCard = null;
							break;
						}
					}

					infoCard.transform.SetParent(transform);
					infoCard.AInitialize();
					ListenInfoCardEvents(infoCard);
					_dictInfoCards.Add(infoCard.GetInfoCardType(), infoCard);
				}
			}
		}

		/// <summary>
		/// Every handler is removed before being added, because pooled cards can come back still
		/// holding handlers from an earlier activation. All cards relay close start, open and close
		/// finish, tap restriction and exit trigger alpha.
		/// </summary>
		private void ListenInfoCardEvents(InfoCard p_infoCard) {
			p_infoCard.onStartCloseInfoCard -= HandleOnStartCloseInfoCard;
			p_infoCard.onStartCloseInfoCard += HandleOnStartCloseInfoCard;

			p_infoCard.onFinishedOpenInfoCard -= HandleOnFinishedOpenInfoCard;
			p_infoCard.onFinishedOpenInfoCard += HandleOnFinishedOpenInfoCard;

			p_infoCard.onFinishedCloseInfoCard -= HandleOnFinishedCloseInfoCard;
			p_infoCard.onFinishedCloseInfoCard += HandleOnFinishedCloseInfoCard;

			p_infoCard.onTapRestrictionTrigger -= HandleTapInfoCardRestrictionTrigger;
			p_infoCard.onTapRestrictionTrigger += HandleTapInfoCardRestrictionTrigger;

			p_infoCard.onRequestSetInfoCardExitTriggerAlpha -= HandleOnRequestSetInfoCardExitTriggerAlpha;
			p_infoCard.onRequestSetInfoCardExitTriggerAlpha += HandleOnRequestSetInfoCardExitTriggerAlpha;

			// Per-type wiring: security cards relay hints, confirm presses and long and short tile
			// changes; intro and simulate cards relay their buttons; compete cards relay
			// show-contents from both the button and the preview card, plus create, apply and
			// close requests.
			switch (p_infoCard.GetInfoCardType()) {
				case InfoCard.InfoCardType.EQUITY_INFO: {
					p_infoCard.onHintEvent -= HandleSecurityInfoCardHintEvents;
					p_infoCard.onHintEvent += HandleSecurityInfoCardHintEvents;

					var card = (SecurityInfoCard) p_infoCard;
					card.onButtonConfirm -= HandleSecurityInfoCardPressedButtonConfirm;
					card.onButtonConfirm += HandleSecurityInfoCardPressedButtonConfirm;

					card.GetLongGridManager<IGridManagerEvents>().UnSubscribeTilesChanged(HandleSecurityInfoCardLongTilesChange);
					card.GetLongGridManager<IGridManagerEvents>().SubscribeTilesChanged(HandleSecurityInfoCardLongTilesChange);
					card.GetShortGridManager<IGridManagerEvents>().UnSubscribeTilesChanged(HandleSecurityInfoCardShortTilesChange);
					card.GetShortGridManager<IGridManagerEvents>().SubscribeTilesChanged(HandleSecurityInfoCardShortTilesChange);
					// Adds the delegate value onConfirmButton holds now; later assignments to the
					// field do not reach this subscription.
					card.onButtonConfirm -= onConfirmButton;
					card.onButtonConfirm += onConfirmButton;
					break;
				}
				case InfoCard.InfoCardType.GROUP_INFO: {
					p_infoCard.onHintEvent -= HandleSecurityInfoCardHintEvents;
					p_infoCard.onHintEvent += HandleSecurityInfoCardHintEvents;
					
					var card = (SecurityInfoCard) p_infoCard;
					card.onButtonConfirm -= HandleSecurityInfoCardPressedButtonConfirm;
					card.onButtonConfirm += HandleSecurityInfoCardPressedButtonConfirm;
					
					card.GetLongGridManager<IGridManagerEvents>().UnSubscribeTilesChanged(HandleSecurityInfoCardLongTilesChange);
					card.GetLongGridManager<IGridManagerEvents>().SubscribeTilesChanged(HandleSecurityInfoCardLongTilesChange);
					card.GetShortGridManager<IGridManagerEvents>().UnSubscribeTilesChanged(HandleSecurityInfoCardShortTilesChange);
					card.GetShortGridManager<IGridManagerEvents>().SubscribeTilesChanged(HandleSecurityInfoCardShortTilesChange);
					card.onButtonConfirm -= onConfirmButton;
					card.onButtonConfirm += onConfirmButton;
					break;
				}
				case InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO: {
					p_infoCard.onHintEvent -= HandleSecurityInfoCardHintEvents;
					p_infoCard.onHintEvent += HandleSecurityInfoCardHintEvents;
					
					var card = (SecurityInfoCard) p_infoCard;
					card.onButtonConfirm -= HandleSecurityInfoCardPressedButtonConfirm;
					card.onButtonConfirm += HandleSecurityInfoCardPressedButtonConfirm;
					
					card.GetLongGridManager<IGridManagerEvents>().UnSubscribeTilesChanged(HandleSecurityInfoCardLongTilesChange);
					card.GetLongGridManager<IGridManagerEvents>().SubscribeTilesChanged(HandleSecurityInfoCardLongTilesChange);
					card.GetShortGridManager<IGridManagerEvents>().UnSubscribeTilesChanged(HandleSecurityInfoCardShortTilesChange);
					card.GetShortGridManager<IGridManagerEvents>().SubscribeTilesChanged(HandleSecurityInfoCardShortTilesChange);
					card.onButtonConfirm -= onConfirmButton;
					card.onButtonConfirm += onConfirmButton;
					break;
				}
				case InfoCard.InfoCardType.INTRO_MODULE_INFO: {
					(p_infoCard as IntroModulePortfolioInfoCard).onRetryButtonTap -= HandleIntroModulePortfolioInfoCardPressedOnRetryButton;
					(p_infoCard as IntroModulePortfolioInfoCard).onRetryButtonTap += HandleIntroModulePortfolioInfoCardPressedOnRetryButton;

					(p_infoCard as IntroModulePortfolioInfoCard).onContinueButtonTap -= HandleIntroModulePortfolioInfoCardPressedOnContinueButton;
					(p_infoCard as IntroModulePortfolioInfoCard).onContinueButtonTap += HandleIntroModulePortfolioInfoCardPressedOnContinueButton;
					break;
				}
				case InfoCard.InfoCardType.SIMULATE_RESULT_INFO: {
					(p_infoCard as SimulatePortfolioInfoCard).onButtonNextTap -= HandleSimulateResultsPortfolioInfoCardPressedOnNextButton;
					(p_infoCard as SimulatePortfolioInfoCard).onButtonNextTap += HandleSimulateResultsPortfolioInfoCardPressedOnNextButton;
					break;
				}
				case InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO:
				case InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO:
				case InfoCard.InfoCardType.STRATEGY_PORTFOLIO_INFO:
				case InfoCard.InfoCardType.MASTER_PORTFOLIO_INFO: {
					(p_infoCard as CompetePortfolioInfoCard).onPressedShowContentsButton -=
						HandleOnInfoCardShowContents;
					(p_infoCard as CompetePortfolioInfoCard).onPressedShowContentsButton +=
						HandleOnInfoCardShowContents;

					(p_infoCard as CompetePortfolioInfoCard).onPressedPortfolioPreviewCard -=
						HandleOnInfoCardShowContents;
					(p_infoCard as CompetePortfolioInfoCard).onPressedPortfolioPreviewCard +=
						HandleOnInfoCardShowContents;

					(p_infoCard as CompetePortfolioInfoCard).onTapRestrictionTrigger -=
						HandleOnInfoCardTapRestrictionTrigger;
					(p_infoCard as CompetePortfolioInfoCard).onTapRestrictionTrigger +=
						HandleOnInfoCardTapRestrictionTrigger;
					if (p_infoCard.GetInfoCardType() == InfoCard.InfoCardType.MASTER_PORTFOLIO_INFO) {
						(p_infoCard as CompeteMasterPortfolioInfoCard).onPressedCreatePortfolioButton -=
							HandleOnInfoCardPressedCreatePortfolioButton;
						(p_infoCard as CompeteMasterPortfolioInfoCard).onPressedCreatePortfolioButton +=
							HandleOnInfoCardPressedCreatePortfolioButton;
					}
					if (p_infoCard.GetInfoCardType() == InfoCard.InfoCardType.STRATEGY_PORTFOLIO_INFO) {
						(p_infoCard as CompeteStrategyPortfolioInfoCard).onPressedCreatePortfolioButton -=
							HandleOnInfoCardPressedCreatePortfolioButton;
						(p_infoCard as CompeteStrategyPortfolioInfoCard).onPressedCreatePortfolioButton +=
							HandleOnInfoCardPressedCreatePortfolioButton;
					}

					if (p_infoCard.GetInfoCardType() == InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO) {
						(p_infoCard as CompeteCreateStrategyPortfolioInfoCard).onPressedCreatePortfolioButton -=
							HandleOnCreateStrategyInfoCardPressedCreatePortfolioButton;
						(p_infoCard as CompeteCreateStrategyPortfolioInfoCard).onPressedCreatePortfolioButton +=
							HandleOnCreateStrategyInfoCardPressedCreatePortfolioButton;
					}

					if (p_infoCard.GetInfoCardType() == InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO) {
						(p_infoCard as CompeteSubPortfolioInfoCard).onPressedApplyChanges -=
							HandleOnSubPortfolioInfoCardPressedApplyChanges;
						(p_infoCard as CompeteSubPortfolioInfoCard).onPressedApplyChanges +=
							HandleOnSubPortfolioInfoCardPressedApplyChanges;

						(p_infoCard as CompeteSubPortfolioInfoCard).onClosePortfolioRequest -=
							HandleOnSubPortfolioRequestClosePortfolio;
						(p_infoCard as CompeteSubPortfolioInfoCard).onClosePortfolioRequest +=
							HandleOnSubPortfolioRequestClosePortfolio;
					}

					break;
				}
			}
		}

		private void HandleOnStartCloseInfoCard(InfoCard.InfoCardType p_infoCardType) {
			onStartCloseInfoCard?.Invoke(p_infoCardType);
		}

		private void HandleOnFinishedOpenInfoCard(InfoCard.InfoCardType p_infoCardType) {
			onFinishedOpenInfoCard?.Invoke(p_infoCardType);
		}

		/// <summary>
		/// Ends an info card session: clears the current type, then either finishes at once on
		/// cancel or, for security cards, commits the transaction first and finishes in its
		/// callback.
		/// </summary>
		private void HandleOnFinishedCloseInfoCard(InfoCard.InfoCardType p_infoCardType,
			InfoCardLeaveAttributes p_infoCardLeaveAttributes) {
			_currentInfoCardType = InfoCard.InfoCardType.NONE;

			Action __activateInputs = () => {
				UnlockInputsForAllCanvasElements();
			};

			// Finish: back to IDLE, cash text shown, exit trigger and dim hidden, card refreshed,
			// then onFinishedCloseInfoCard.
			Action __callbackFinish = () => {
				_viewState = FrontViewStateType.IDLE;

				GetCardListBusinessObjectByType<Cash>(BusinessObject.BusinessObjectType.CASH)[0]
					.ShowCashInfoText();

				SetInfoCardExitTriggerAlpha(0.0f);
				UpdateCardObjectsRepresentation();
				onFinishedCloseInfoCard?.Invoke(p_infoCardType);
			};

			if (p_infoCardLeaveAttributes.isCancel) {
				__activateInputs();
				__callbackFinish();
			}
			else {
				switch (p_infoCardType) {
					case InfoCard.InfoCardType.EQUITY_INFO: {
						CreateTransaction((p_infoCardLeaveAttributes as SecurityInfoCardLeaveAttributes), () => {
							__activateInputs();
							__callbackFinish();
						});

						break;
					}
					case InfoCard.InfoCardType.GROUP_INFO: {
						CreateTransaction((p_infoCardLeaveAttributes as SecurityInfoCardLeaveAttributes), () => {
							__activateInputs();
							__callbackFinish();
						});

						break;
					}
					case InfoCard.InfoCardType.PREDEFINED_SECURITY_INFO: {
						CreateTransaction((p_infoCardLeaveAttributes as SecurityInfoCardLeaveAttributes), () => {
							__activateInputs();
							__callbackFinish();
						});
						break;
					}
					// When the creation card reports a created portfolio the inputs stay locked
					// and only the finish step runs.
					case InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO: {
						if (!(p_infoCardLeaveAttributes as CompeteCreateStrategyPortfolioInfoCardLeaveAttributes).createdPortfolio)
							__activateInputs();
						__callbackFinish();
						break;
					}
					case InfoCard.InfoCardType.STRATEGY_SUB_PORTFOLIO_INFO: {
						__activateInputs();
						__callbackFinish();
						
						break;
					}
					default: {
						__activateInputs();
						__callbackFinish();
						break;
					}
				}
			}
		}

		private void HandleOnRequestSetInfoCardExitTriggerAlpha(float p_alpha) {
			SetInfoCardExitTriggerAlpha(p_alpha);
		}

		private void HandleTapInfoCardRestrictionTrigger() {
			onInfoCardTapRestrictionTrigger?.Invoke();
		}

		/// <summary>
		/// Open hints are raised only in analysis and close hints only in trading; other hint types
		/// are ignored.
		/// </summary>
		private void HandleSecurityInfoCardHintEvents(InfoCard.HintEventType p_hintEventType) {
			switch (p_hintEventType) {
				case InfoCard.HintEventType.OPEN_LONG: {
					if (_currentPeriodType == TimePeriodType.ANALYSIS) {
						onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_SECURITY_CARD_OPEN_LONG);
					}

					break;
				}
				case InfoCard.HintEventType.OPEN_SHORT: {
					if (_currentPeriodType == TimePeriodType.ANALYSIS) {
						onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_SECURITY_CARD_OPEN_SHORT);
					}

					break;
				}
				case InfoCard.HintEventType.CLOSE_LONG: {
					if (_currentPeriodType == TimePeriodType.TRADING) {
						onHintEvent?.Invoke(FrontViewHintEventType.TRADING_SECURITY_CARD_CLOSE_LONG);
					}

					break;
				}
				case InfoCard.HintEventType.CLOSE_SHORT: {
					if (_currentPeriodType == TimePeriodType.TRADING) {
						onHintEvent?.Invoke(FrontViewHintEventType.TRADING_SECURITY_CARD_CLOSE_SHORT);
					}

					break;
				}
			}
		}

		private void HandleSecurityInfoCardLongTilesChange(int p_tilesOwned, int p_previousOwnedTiles) {
			onLongTilesChanged?.Invoke(p_tilesOwned, p_previousOwnedTiles);
		}

		private void HandleSecurityInfoCardShortTilesChange(int p_tilesOwned, int p_previousOwnedTiles) {
			onShortTilesChanged?.Invoke(p_tilesOwned, p_previousOwnedTiles);
		}

		/// <summary>
		/// Closing without cancel sends the card's leave attributes to
		/// HandleOnFinishedCloseInfoCard, which creates the transaction.
		/// </summary>
		private void HandleSecurityInfoCardPressedButtonConfirm() {
			CloseInfoCard();
			onConfirmButton?.Invoke();
		}

		private void HandleIntroModulePortfolioInfoCardPressedOnRetryButton() {
			onIntroModulePortfolioInfoCardPressedOnRetryButton?.Invoke();
		}

		private void HandleIntroModulePortfolioInfoCardPressedOnContinueButton() {
			onIntroModulePortfolioInfoCardPressedOnContinueButton?.Invoke();
		}

		private void HandleSimulateResultsPortfolioInfoCardPressedOnNextButton() {
			onSimulatePortfolioInfoCardPressedOnNextButton?.Invoke();
		}

		private void HandleOnInfoCardShowContents(Portfolio p_portfolio) {
			onStrategyPortfolioShowContents?.Invoke(p_portfolio);
		}

		private void HandleOnInfoCardTapRestrictionTrigger() {
			onInfoCardTapRestrictionTrigger?.Invoke();
		}

		private void HandleOnInfoCardPressedCreatePortfolioButton(StrategyType p_strategyType) {
			onStrategyPressedCreatePortfolioButton?.Invoke(p_strategyType);
		}

		private void HandleOnCreateStrategyInfoCardPressedCreatePortfolioButton(StrategyType p_strategyType,
			float p_risk, int p_initialCash) {
			onRequestCreatePortfolio?.Invoke(p_strategyType, p_risk, p_initialCash);
		}

		private void HandleOnSubPortfolioInfoCardPressedApplyChanges(string p_portfolioID, float p_newCash) {
			onStrategyPressedApplyChanges?.Invoke(p_portfolioID, p_newCash);
		}

		private void HandleOnSubPortfolioRequestClosePortfolio(string p_portfolioID) {
			onStrategyClosePortfolioRequest?.Invoke(p_portfolioID);
		}

		#endregion //InitInfoCardMethods

		#region CreateInfoCardMethods

		/// <summary>
		/// Fills the fields every info card needs; callers pass a subclass instance they have
		/// partly filled and cast the result back. The step is the page step for page data and the
		/// period step otherwise.
		/// </summary>
		private InfoCardAttributes CreateInfoCardAttributes(BusinessObject p_businessObject,
			InfoCardAttributes p_attributes = null) {
			if (p_attributes == null) {
				p_attributes = new InfoCardAttributes();
			}

			p_attributes.businessObject = p_businessObject;
			p_attributes.currentStep = _dataContainerType == DataContainerType.PAGE_DATA
				? GetCardCurrentStepInPage()
				: GetCardCurrentStepInPeriod();
			p_attributes.cardSize = GetCardSize();
			p_attributes.dataContainerType = _dataContainerType;
			p_attributes.currentDate = GetCardDate();
			p_attributes.XAxisValueType = GetCardHorizontalAxisValueType();
			p_attributes.YAxisValueType = GetCardVerticalAxisValueType();
			p_attributes.timePeriodType = _currentPeriodType;

			return p_attributes;
		}

		/// <summary>
		/// Adds period data, composite index data, all card objects and connectors and the current
		/// form, then the common fields.
		/// </summary>
		private PortfolioInfoCardAttributes CreatePortfolioInfoCardAttributes(BusinessObject p_portfolio,
			PortfolioInfoCardAttributes p_attributes = null) {
			if (p_attributes == null) {
				p_attributes = new PortfolioInfoCardAttributes();
			}

			p_attributes.timePeriodVO = GetCardTimePeriodData();
			p_attributes.timePeriodType = _currentPeriodType;
			p_attributes.listCompositeIndexData =
				GetCardData().GetListBusinessObjectDataForType<CompositeIndexSerializedData>(
					BusinessObject.BusinessObjectType.COMPOSITE_INDEX);
			p_attributes.listAllCardBusinessObject = GetCardListOfAllBusinessObjects();
			p_attributes.listAllCardConnectors = GetCardListOfAllConnectors();
			p_attributes.formType = GetCardCurrentForm();

			return CreateInfoCardAttributes(p_portfolio, p_attributes) as PortfolioInfoCardAttributes;
		}

		private IntroModulePortfolioInfoCardAttributes CreateIntroModulePortfolioInfoCardAttributes(
			Portfolio p_portfolio, bool p_isFromHUB) {
			IntroModulePortfolioInfoCardAttributes __attributes = new IntroModulePortfolioInfoCardAttributes();
			__attributes.isFromHUB = p_isFromHUB;
			return CreatePortfolioInfoCardAttributes(p_portfolio, __attributes) as
				IntroModulePortfolioInfoCardAttributes;
		}
		
		/// <summary>
		/// Portfolio totals come from the active portfolio, replaced by the master portfolio when
		/// the active one is a strategy or strategy sub portfolio, and are read at the rounded page
		/// step. If the security already has a position, its open tiles, unrealised gain and
		/// direction at the current step are added.
		/// </summary>
		private SecurityInfoCardAttributes CreateSecurityInfoCardAttributes(Security p_security, float p_leverage, bool p_editMode,
			SecurityInfoCardAttributes p_attributes = null) {
			if (p_attributes == null) {
				p_attributes = new SecurityInfoCardAttributes();
			}

			float marketCap = 0.0f;
			float totalLong = 0.0f;
			float totalShort = 0.0f;

			Portfolio portfolio = GetMainCard().GetActivePortfolioObject() as Portfolio;
			switch (portfolio.GetPortfolioType()) {
				case PortfolioType.STRATEGY:
				case PortfolioType.STRATEGY_SUB: {
					portfolio = GetCardListBusinessObjectByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO)
						.Find(x => x.GetPortfolioData().portfolioType == PortfolioType.MASTER); 
					break;
				}
			}
			if (portfolio != null) {
				marketCap = portfolio.GetPortfolioData().listMarketValue[GetCardRoundedCurrentStepInPage()];
				totalShort = portfolio.GetPortfolioData().listTotalShort[GetCardRoundedCurrentStepInPage()];
				totalLong = portfolio.GetPortfolioData().listTotalLong[GetCardRoundedCurrentStepInPage()];
			}
			else {
				Debug.LogError("Couldn't find Portfolio in Main Card");
			}

			p_attributes.currentPeriodEndDate = GetCardTimePeriodData().currentPeriod.endDate;
			p_attributes.canDoTransactions = p_editMode;
			p_attributes.leverage = p_leverage;
			p_attributes.marketCap = marketCap;
			p_attributes.totalLong = totalLong;
			p_attributes.totalShort = totalShort;

			Position position = GetCardListBusinessObjectByType<Position>(BusinessObject.BusinessObjectType.POSITION).Find(
				x => x.GetUniqueID() == p_security.GetUniqueID());

			if (position != null) {
				int currentStep = _dataContainerType == DataContainerType.PAGE_DATA
					? GetCardRoundedCurrentStepInPage()
					: GetCardRoundedCurrentStepInPeriod();

				float positionBookValue = position.GetPositionData().listBookValue[currentStep];
				float unrealizedGain = position.GetPositionData().listUnrealizedGain[currentStep];

				// Tiles = round(|book value / 20000|), the same per-tile amount used when building
				// transactions; a book value of -60000 gives 3.
				p_attributes.numberOfOpenTiles = Mathf.RoundToInt(Mathf.Abs(positionBookValue / 20000.0f));
				p_attributes.unrealizedGain = unrealizedGain;
				p_attributes.positionType = position.GetPositionData().listPositionType[currentStep];
			}

			return CreateInfoCardAttributes(p_security, p_attributes) as SecurityInfoCardAttributes;
		}

		/// <summary>
		/// Looks up each member security of the group by ID, then adds the ordinary security
		/// fields.
		/// </summary>
		private SecurityGroupInfoCardAttributes CreateSecurityGroupInfoCardAttributes(SecurityGroup p_securityGroup,
			float p_leverage, bool p_editMode) {
			SecurityGroupInfoCardAttributes __attributes = new SecurityGroupInfoCardAttributes();
			__attributes.listSecurities = new List<Security>();

			List<string> listSecurityIDs = p_securityGroup.GetSecurityGroupData().listSecurityIDs;
			for (int i = 0; i < listSecurityIDs.Count; i++) {
				Security currentSecurity =
					GetCardBusinessObjectByUniqueID<Security>(BusinessObject.BusinessObjectType.SECURITY,
						listSecurityIDs[i]);
				__attributes.listSecurities.Add(currentSecurity);
			}

			return CreateSecurityInfoCardAttributes(p_securityGroup, p_leverage, p_editMode, __attributes) as
				SecurityGroupInfoCardAttributes;
		}
		
		/// <summary>
		/// Benchmark data is null when no benchmark composite index exists, and the master data is
		/// null when the card data has no master portfolio.
		/// </summary>
		private CompetePortfolioInfoCardAttributes CreateCompetePortfolioInfoCardAttributes(Portfolio p_portfolio,
			bool p_editMode, CompetePortfolioInfoCardAttributes p_attributes = null) {
			if (p_attributes == null) {
				p_attributes = new CompetePortfolioInfoCardAttributes();
			}

			p_attributes.canEditContents = p_editMode;
			p_attributes.analysisFrequencyType = GetCardAnalysisFrequency();
			p_attributes.timePeriodVO = GetCardTimePeriodData();
			CompositeIndex benchmarkCompositeIndex = GetBenchmarkCompositeIndex();
			p_attributes.benchmarkCompositeIndexData = benchmarkCompositeIndex?.GetCompositeIndexData();

			List<PortfolioSerializedData> listPortfolioSerializedData = GetCardData().GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
			p_attributes.masterPortfolioData = listPortfolioSerializedData.Find(x => x.portfolioType == PortfolioType.MASTER);

			return CreateInfoCardAttributes(p_portfolio, p_attributes) as CompetePortfolioInfoCardAttributes;
		}
		
		/// <summary>
		/// Uses the portfolio's count per strategy, or an empty dictionary when it has none.
		/// </summary>
		private CompeteCreateStrategyPortfolioInfoCardAttributes CreateCompetePortfolioCreationInfoCardAttributes(
			Portfolio p_portfolio, StrategyType p_strategyType) {
			CompeteCreateStrategyPortfolioInfoCardAttributes __attributes =
				new CompeteCreateStrategyPortfolioInfoCardAttributes();
			__attributes.StrategyType = p_strategyType;
			if (p_portfolio.GetPortfolioData().dictPortfoliosAmount != null) {
				__attributes.dictPortfoliosAmount = p_portfolio.GetPortfolioData().dictPortfoliosAmount;
			}
			else {
				__attributes.dictPortfoliosAmount = new Dictionary<StrategyType, int>();
			}

			return CreateInfoCardAttributes(p_portfolio, __attributes) as
				CompeteCreateStrategyPortfolioInfoCardAttributes;
		}

		/// <summary>
		/// These three reach the creation info card through the dictionary, so they need an
		/// activated view; a missing entry throws.
		/// </summary>
		public void SetCompeteCreatePortfolioInfoCardToleranceRisk(float p_normalizedRiskTolerance) {
			(_dictInfoCards[InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO] as
				CompeteCreateStrategyPortfolioInfoCard)
				.SetRiskTolerance(p_normalizedRiskTolerance);
		}

		public Vector2 GetCompeteCreateInfoCardSlidersOutlineDimension() {
			return (_dictInfoCards[InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO] as
					CompeteCreateStrategyPortfolioInfoCard)
				.GetSlidersOutlineDimension();
		}

		public Vector2 GetCompeteCreateInfoCardSlidersOutlinePosition() {
			return ((_dictInfoCards[InfoCard.InfoCardType.CREATE_STRATEGY_PORTFOLIO_INFO] as
				CompeteCreateStrategyPortfolioInfoCard)
				.GetSlidersOutlinePosition());
		}
		#endregion //CreateInfoCardMethods

		/// <summary>
		/// Turns a closed security info card into a transaction. When the tiles did not change or
		/// the active portfolio is closed, only p_callbackFinish runs. Page data commits through
		/// the compete backend and updates objects from its reply; value-object data creates or
		/// removes the position locally, sends the transaction through DataManager and recalculates
		/// the portfolio.
		/// </summary>
		private void CreateTransaction(SecurityInfoCardLeaveAttributes p_attributes, Action p_callbackFinish = null) {
			TransactionVO transactionVO = CalculateSecurityTransactionData(p_attributes);
			Portfolio activePortfolio = GetCardActivePortfolio();
			if (transactionVO == null || activePortfolio.GetPortfolioData().isClosed) {
				p_callbackFinish?.Invoke();
				return;
			}

			Security analysedSecurity = p_attributes.businessObject as Security;
			
			AudioManager.instance.PlaySaveCorrect();

			if (_dataContainerType == DataContainerType.PAGE_DATA) {
				// The request carries the rounded period step and the transaction value rounded to
				// a whole number.
				BeltatoBackend.instance.CompeteManager.CommitTransactionInPortfolio(
					activePortfolio.GetUniqueID(),
					GetCardAnalysisFrequency(),
					GetCardTimePeriodData().currentPeriod.startDate,
					analysedSecurity.GetSecurityType(),
					analysedSecurity.GetUniqueID(),
					analysedSecurity.symbolText.text,
					GetCardRoundedCurrentStepInPeriod(),
					transactionVO.type,
					Mathf.RoundToInt(transactionVO.txnValue),
					BeltatoBackend.instance.CurrentDate,
					(p_src, p_args) => {
						// On success, an open position is modified by tiles × 20000 or created
						// from the reply's page data, and a closed one has its latest date closed;
						// each portfolio in the reply is updated and the active one flagged as
						// traded.
						if (p_args.IsSuccess) {
							Position positionOfThisSecurity = GetCardBusinessObjectByUniqueID<Position>(
								BusinessObject.BusinessObjectType.POSITION, analysedSecurity.GetUniqueID());

							if (p_args.TransactionPageData.isPositionOpen) {
								if (positionOfThisSecurity != null) {
									positionOfThisSecurity.ModifyData(20000.0f * transactionVO.numberOfOpenTiles,
										p_args.TransactionPageData);
								}
								else {
									CreatePositionForTransaction(transactionVO, analysedSecurity, p_args.TransactionPageData.positionPageData);
								}
							} else {
								if (positionOfThisSecurity != null) {
									positionOfThisSecurity.CloseLatestDate();
									UpdateCardBusinessObjectRepresentation(positionOfThisSecurity);
								}
							}
							
							for (int i = 0; i < p_args.ListPortfolioModifyPageData.Count; i++) {
								Portfolio portfolioOfThisTransaction = GetCardBusinessObjectByUniqueID<Portfolio>(
									BusinessObject.BusinessObjectType.PORTFOLIO,
									p_args.ListPortfolioModifyPageData[i].portfolioID);

								if (portfolioOfThisTransaction != null) {
									portfolioOfThisTransaction.ModifyData(p_args.ListPortfolioModifyPageData[i]);
									if (portfolioOfThisTransaction.GetUniqueID() ==
									    activePortfolio.GetUniqueID()) {
										portfolioOfThisTransaction.GetPortfolioData().isTradedFlag =
											true;
									}
								}
							}
							
							SetLastTransactionDate(GetCardDate());
						}
						else {
							// Failures map to AskType values for
							// onCompetitionFailedToCompleteTransaction: FORBIDDEN errors by their
							// add-transaction subtype, and DATE_MISMATCH only with the ERROR type.
							// Other failures raise nothing, but p_callbackFinish still runs.
							if (p_args.RequestErrorType == RequestErrorType.FORBIDDEN_ERROR) {
								if (p_args._addTransactionErrorType ==
								    OnAddTransactionFinishEventArgs.AddTransactionErrorType.ERROR_MARKET_OPEN) {
									onCompetitionFailedToCompleteTransaction?.Invoke(AskType.EDIT_WHEN_MARKET_IS_OPEN);
								} else if (p_args._addTransactionErrorType ==
								           OnAddTransactionFinishEventArgs.AddTransactionErrorType.TAXLOT_ALREADY_ADDED) {
									onCompetitionFailedToCompleteTransaction?.Invoke(AskType.TAXLOT_ALREADY_ADDED);
								} else if (p_args._addTransactionErrorType ==
								           OnAddTransactionFinishEventArgs.AddTransactionErrorType.TRANSACTION_DIRECTION_MISMATCH) {
									onCompetitionFailedToCompleteTransaction?.Invoke(AskType.TRANSACTION_DIRECTION_MISMATCH);
								} else if (p_args._addTransactionErrorType ==
								           OnAddTransactionFinishEventArgs.AddTransactionErrorType.TRANSACTION_GREATER_THAN_TAXLOTS_VALUE) {
									onCompetitionFailedToCompleteTransaction?.Invoke(AskType.TRANSACTION_GREATER_THAN_TAXLOTS_VALUE);
								}
							}

							if (p_args.RequestErrorType == RequestErrorType.ERROR &&
							    p_args._addTransactionErrorType ==
							    OnAddTransactionFinishEventArgs.AddTransactionErrorType.DATE_MISMATCH) {
								onCompetitionFailedToCompleteTransaction?.Invoke(AskType.DATE_MISMATCH_ERROR);
							}
						}

						p_callbackFinish?.Invoke();
					});
			}
			else {
				//Create Transaction using old api
				transactionVO.portfolioID = int.Parse(activePortfolio.GetPortfolioData().id);
				DateTime earliestTransactionDate = activePortfolio.GetPortfolioData().earliestTransactionDate;
				
				Position positionOfThisSecurity = GetCardBusinessObjectByUniqueID<Position>(
					BusinessObject.BusinessObjectType.POSITION, analysedSecurity.GetUniqueID());

				// Opening or keeping tiles: creates the position if missing, moves the earliest
				// transaction date back when this transaction is earlier, and raises the open hint
				// matching the period and direction.
				if (transactionVO.numberOfOpenTiles > 0) {
					if (positionOfThisSecurity == null) {
						CreatePositionForTransaction(transactionVO, analysedSecurity);
					}
					
					if (transactionVO.dateCreated < earliestTransactionDate) {
						earliestTransactionDate = transactionVO.dateCreated;
					}

					if (_currentPeriodType == TimePeriodType.ANALYSIS) {
						onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_TRANSACTION_OPENED_POSITION);
					}
					else if (_currentPeriodType == TimePeriodType.TRADING && transactionVO.type == TransactionType.OL) {
						onHintEvent?.Invoke(FrontViewHintEventType.TRADING_TRANSACTION_OPEN_LONG_POSITION);
					}
					else if (_currentPeriodType == TimePeriodType.TRADING && transactionVO.type == TransactionType.OS) {
						onHintEvent?.Invoke(FrontViewHintEventType.TRADING_TRANSACTION_OPEN_SHORT_POSITION);
					}
				}
				else {
					// Closing to zero tiles: reports a non-zero gain at the current step, removes
					// the position and, on the trading end date, raises a hint that depends on
					// whether any position remains.
					if (positionOfThisSecurity != null) {
						if (positionOfThisSecurity.GetPositionData().listCumulativeTotalGain[GetCardRoundedCurrentStepInPeriod()] != 0) {
							onStrategyClosePositionWithGain?.Invoke(positionOfThisSecurity.GetUniqueID());
						}
						
						RemovePositionForTransaction(transactionVO);

						if (_currentPeriodType == TimePeriodType.TRADING &&
						    GetCardDate() == _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate) {
							if (GetCardListBusinessObjectByType<Position>(
								    BusinessObject.BusinessObjectType.POSITION).Count == 0) {
								onHintEvent?.Invoke(FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_ALL_POSITIONS);
							}
							else {
								onHintEvent?.Invoke(FrontViewHintEventType.TRADING_TRANSACTION_CLOSED_POSITION);
							}
						}
					}
				}

				DataManager.instance.createTransaction(transactionVO, activePortfolio.GetPortfolioVO(),
					analysedSecurity.GetSecurityVO(), _dictTimePeriods[_currentPeriodType],
					earliestTransactionDate);
				// Pushes the earliest transaction date up the parent chain until a parent ID no
				// longer matches a portfolio on the card.
				Portfolio targetPortfolio = activePortfolio;
				do {
					targetPortfolio.UpdateEarliestTransactionDate(earliestTransactionDate);
					targetPortfolio =
						GetCardBusinessObjectByUniqueID<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO,
							targetPortfolio.GetPortfolioVO().parentPortfolioID.ToString());
				} while (targetPortfolio != null);

				activePortfolio.UpdateCurrentCash();
				// The cash text uses the floored period step.
				GetCardListBusinessObjectByType<Cash>(BusinessObject.BusinessObjectType.CASH)[0]
					.UpdateCashInfoText(
						activePortfolio.GetPortfolioData().listCurrentCash[Mathf.FloorToInt(GetCardCurrentStepInPeriod())]);

				// Rebuilds the active portfolio's value object, then refreshes it and every
				// position; in trading the playforward zoom keys are rebuilt from the current step
				// without rescaling.
				_backendBusinessObjectData.RecalculateIndividualBusinessObjectVO(
					BusinessObject.BusinessObjectType.PORTFOLIO, activePortfolio.GetPortfolioVO(),
					_currentPeriodType, _dictTimePeriods, GetCardListDataRequest(),
					() => {
						RecalculateCardBusinessObjectData(activePortfolio, DataContainerType.VALUE_OBJECT,
							activePortfolio.GetPortfolioVO());
						UpdateCardBusinessObjectRepresentation(activePortfolio);
		
						List<Position> listPosition =
							GetCardListBusinessObjectByType<Position>(BusinessObject.BusinessObjectType.POSITION);
						for (int i = 0; i < listPosition.Count; i++) {
							UpdateCardBusinessObjectRepresentation(listPosition[i]);
						}

						if (_currentPeriodType == TimePeriodType.TRADING) {
							CreateZoomKeyStepsForPeriod(false, true, null);
						}

						SetLastTransactionDate(GetCardDate());

						p_callbackFinish?.Invoke();
					}, ((PortfolioSerializedData) activePortfolio.GetBusinessObjectData()).earliestTransactionDate, true);
			}
		}

		/// <summary>
		/// Builds the transaction from tile counts, each changed tile being worth 20000. LONG from
		/// 2 to 5 tiles gives OL for 60000, from 5 to 2 gives CL for 60000; SHORT works the same
		/// with OS and CS. NONE opens long when there are long tiles, else short when there are
		/// short tiles. Equal counts, or NONE with no tiles, return null.
		/// </summary>
		private TransactionVO CalculateSecurityTransactionData(SecurityInfoCardLeaveAttributes p_attributes) {
			TransactionVO transaction = new TransactionVO();
			Security security = p_attributes.businessObject as Security;
			transaction.cusip = security.GetUniqueID();
			transaction.dateCreated = GetCardDate();

			int currentStep = _dataContainerType == DataContainerType.PAGE_DATA
				? GetCardRoundedCurrentStepInPage()
				: GetCardRoundedCurrentStepInPeriod();

			// Price is the adjusted price at the rounded page or period step.
			transaction.price = security.GetSecurityData().listAdjustedPrice[currentStep];

			switch (p_attributes.typeOfTransaction) {
				case SecurityInfoCard.TypeOfTransaction.LONG: {
					transaction.numberOfOpenTiles = p_attributes.numberLongOpenTiles;
					transaction.txnValue =
						Mathf.Abs(p_attributes.startOpenTiles - transaction.numberOfOpenTiles) * 20000.0f;

					if (transaction.numberOfOpenTiles > p_attributes.startOpenTiles) {
						transaction.type = TransactionType.OL;
					}
					else if (transaction.numberOfOpenTiles < p_attributes.startOpenTiles) {
						transaction.type = TransactionType.CL;
					}
					else {
						transaction = null;
					}

					break;
				}
				case SecurityInfoCard.TypeOfTransaction.SHORT: {
					transaction.numberOfOpenTiles = p_attributes.numberShortOpenTiles;
					transaction.txnValue =
						Mathf.Abs(p_attributes.startOpenTiles - transaction.numberOfOpenTiles) * 20000.0f;

					if (transaction.numberOfOpenTiles > p_attributes.startOpenTiles) {
						transaction.type = TransactionType.OS;
					}
					else if (transaction.numberOfOpenTiles < p_attributes.startOpenTiles) {
						transaction.type = TransactionType.CS;
					}
					else {
						transaction = null;
					}

					break;
				}
				case SecurityInfoCard.TypeOfTransaction.NONE: {
					if (p_attributes.numberLongOpenTiles > 0) {
						transaction.numberOfOpenTiles = p_attributes.numberLongOpenTiles;
						transaction.txnValue =
							Mathf.Abs(p_attributes.startOpenTiles - transaction.numberOfOpenTiles) * 20000.0f;

						transaction.type = TransactionType.OL;
					}
					else if (p_attributes.numberShortOpenTiles > 0) {
						transaction.numberOfOpenTiles = p_attributes.numberShortOpenTiles;
						transaction.txnValue =
							Mathf.Abs(p_attributes.startOpenTiles - transaction.numberOfOpenTiles) * 20000.0f;

						transaction.type = TransactionType.OS;
					}
					else {
						transaction = null;
					}

					break;
				}
			}

			return transaction;
		}

		/// <summary>
		/// OL and CL count as long and every other type as short, for analytics and the position's
		/// direction. Page data builds the position from p_args[0], the reply's page data;
		/// value-object data builds it from the transaction, labelled with the symbol, or "Group "
		/// plus the group number or its override.
		/// </summary>
		private void CreatePositionForTransaction(TransactionVO p_transactionData, Security p_security, params object[] p_args) {
			//Analytics
			DirectionType directionType =
				(p_transactionData.type == TransactionType.OL || p_transactionData.type == TransactionType.CL)
					? DirectionType.LONG
					: DirectionType.SHORT;
			AnalyticsManager.InvestmentConfirmedEvent("OPEN", directionType.ToString());

			Position position = null;

			if (_dataContainerType == DataContainerType.PAGE_DATA) {
				position = (Position)AddBusinessObjectOnCard(
					BusinessObject.BusinessObjectType.POSITION,
					DataContainerType.PAGE_DATA, p_args[0]);

				position.ModifyData(p_transactionData.txnValue, null);
			}
			else {
				String securityGroupDependentName = "";
				if (p_security.GetSecurityType() != Security.SecurityType.SECURITY_GROUP) {
					securityGroupDependentName = p_security.GetSecurityData().symbol;
				} else {
					string securityGroupName = ((SecurityGroup)p_security).GetSecurityGroupData().groupNumber.ToString();
					if (((SecurityGroup)p_security).GetSecurityGroupData().groupNumberNameOverride != null &&
					    ((SecurityGroup)p_security).GetSecurityGroupData().groupNumberNameOverride != "") {
						securityGroupName = ((SecurityGroup)p_security).GetSecurityGroupData().groupNumberNameOverride;
					}
					securityGroupDependentName = "Group " + securityGroupName;
				}

				position = (Position)AddBusinessObjectOnCard(
					BusinessObject.BusinessObjectType.POSITION,
					DataContainerType.VALUE_OBJECT,
					p_transactionData.cusip, //SecurityUniqueID
					directionType,
					p_transactionData.dateCreated,
					securityGroupDependentName,
					p_transactionData.portfolioID.ToString());
			}

			// Connects the new position (first entry) and the security (second entry) with a
			// transaction connector in the position's colour at full alpha, then records the
			// security as invested in the active portfolio.
			List<ConnectedBusinessObjectInfo> listOfBosToConnect = new List<ConnectedBusinessObjectInfo>();
			ConnectedBusinessObjectInfo securityConnection = new ConnectedBusinessObjectInfo();
			securityConnection.businessObjectType = position.GetBusinessObjectType();
			securityConnection.businessObjectUniqueID = position.GetUniqueID();
			listOfBosToConnect.Add(securityConnection);
			ConnectedBusinessObjectInfo portfolioConnection = new ConnectedBusinessObjectInfo();
			portfolioConnection.businessObjectType = p_security.GetBusinessObjectType();
			portfolioConnection.businessObjectUniqueID = p_security.GetUniqueID();
			listOfBosToConnect.Add(portfolioConnection);
			AddConnectorOnCard(Connector.ConnectorType.TRANSACTION_CONNECTOR, _dataContainerType, listOfBosToConnect,
				new Color(position.GetShapeInteriorColor().r, position.GetShapeInteriorColor().g,
					position.GetShapeInteriorColor().b,
					1.0f),
				0.02f).Activate(false);

			GetCardActivePortfolio().GetPortfolioData().AddInvestedSecurity(position.GetCUSIP());
		}

		/// <summary>
		/// Removes transaction connectors touching the security, then the position; the lists are
		/// copied first because the card lists change while removing.
		/// </summary>
		private void RemovePositionForTransaction(TransactionVO p_transactionData) {
			//Analytics
			DirectionType directionType =
				(p_transactionData.type == TransactionType.OL || p_transactionData.type == TransactionType.CL)
					? DirectionType.LONG
					: DirectionType.SHORT;
			AnalyticsManager.InvestmentConfirmedEvent("CLOSE", directionType.ToString());

			List<TransactionConnector> listOfTransactionConnectors = new List<TransactionConnector>(
				GetCardListConnectorByType<TransactionConnector>(Connector.ConnectorType.TRANSACTION_CONNECTOR));

			for (int i = 0; i < listOfTransactionConnectors.Count; i++) {
				if (listOfTransactionConnectors[i].GetListConnectedBOInfo().Find(
					    x => x.businessObjectUniqueID ==
					         p_transactionData
						         .cusip) !=
				    null) {
					RemoveConnectorOnCard(listOfTransactionConnectors[i]);
				}
			}

			List<Position> listOfPositions =
				new List<Position>(GetCardListBusinessObjectByType<Position>(BusinessObject.BusinessObjectType.POSITION));

			Position position = listOfPositions.Find(x => x.GetCUSIP() == p_transactionData.cusip);

			if (position == null) {
				return;
			}

			// The security leaves the invested list only when every cumulative gain is exactly
			// zero: [0, 0, 0] removes it, [0, 120, 0] keeps it. An empty list keeps it, since max
			// and min stay at their start values.
			float maxGain = float.MinValue;
			float minGain = float.MaxValue;
			for (int i = 0; i < position.GetPositionData().listCumulativeTotalGain.Count; i++) {
				float currentGain = position.GetPositionData().listCumulativeTotalGain[i];
				maxGain = Mathf.Max(maxGain, currentGain);
				minGain = Mathf.Min(minGain, currentGain);
			}

			if (minGain == 0.0f && maxGain == 0.0f) {
				GetCardActivePortfolio().GetPortfolioData().RemoveInvestedSecurity(p_transactionData.cusip);
			}

			RemoveBusinessObjectOnCard(position);
		}
		

		#endregion //InfoCardViewCanvasCalls

		private void InitializeInfoCardExitTrigger() {
			SetInfoCardExitTriggerAlpha(0.0f);
		}

		/// <summary>
		/// Any alpha above zero shows the exit trigger and dims the canvas at that alpha; zero or
		/// less hides both.
		/// </summary>
		private void SetInfoCardExitTriggerAlpha(float p_alpha) {
			if (p_alpha > 0.0f) {
				infoCardExitTrigger.SetActive(true);
				_frontViewCanvas.EnableDimBackground(true);
				_frontViewCanvas.SetDimBackgroundAlpha(p_alpha);
			}
			else {
				infoCardExitTrigger.SetActive(false);
				_frontViewCanvas.EnableDimBackground(false);
			}
		}

		/// <summary>
		/// Dispatches on the data container type; any other type does nothing and no callback runs.
		/// </summary>
		public void AttemptToStartPlayForward(Action p_callbackFinishPlayforward, Action p_callbackFinishArrange, Action p_callbackFailed = null, bool p_displayDate = true) {
			switch (_dataContainerType) {
				case DataContainerType.VALUE_OBJECT: {
					AttemptToStartPlayforwardForValueObjectData(p_callbackFinishPlayforward, p_callbackFinishArrange, p_callbackFailed, p_displayDate);
					break;
				}
				case DataContainerType.PAGE_DATA: {
					AttemptToStartPlayforwardForPageData(p_callbackFinishPlayforward, p_callbackFinishArrange, p_callbackFailed, p_displayDate);
					break;
				}
			}
		}

		/// <summary>
		/// At the end of the analysis period with a trading period available, moves every object to
		/// the card's axis origin over 0.75 s, switches to trading at step 0 and starts playback
		/// after building zoom keys. At the end of any other period, or with no trading period,
		/// nothing happens and no callback runs. Before the end, playback starts from the current
		/// step.
		/// </summary>
		private void AttemptToStartPlayforwardForValueObjectData(Action p_callbackFinishPlayforward, Action p_callbackFinishArrange, Action p_callbackFailed = null, bool p_displayDate = true) {
				//Time Perspective (Should leave only analysis and go to trading if card is at analysis end date)
				if (GetCardDate() == _dictTimePeriods[_currentPeriodType].currentPeriod.endDate) {
					if (_currentPeriodType == TimePeriodType.ANALYSIS) {
						if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING)) {
								EnableMainCardInputs(false);

								List<BusinessObject> listBusinessObjectsToMove = GetCardListOfAllBusinessObjects();
								List<Vector3> listBusinessObjectsInitialPositions = new List<Vector3>();
								List<Vector3> listBusinessObjectsDistanceToFinalPosition = new List<Vector3>();

								for (int i = 0; i < listBusinessObjectsToMove.Count; i++) {
									Vector3 initialPosition = listBusinessObjectsToMove[i].transform.position;
									// Displacement from the current position to the axis origin
									// (0, 0) offset by the card's original position.
									Vector3 finalPosition = GetCardPositionForAxisCoordinates(0, 0) +
									                        GetCardData().originalCardPosition - initialPosition;

									listBusinessObjectsInitialPositions.Add(initialPosition);
									listBusinessObjectsDistanceToFinalPosition.Add(finalPosition);
								}

								onHintEvent?.Invoke(FrontViewHintEventType.TRADING_PLAYFORWARD_START);

								StopCardScaling();

								// A fixed z offset of -0.032 is added for the whole move.
								float __zOffset = -0.032F;
								_playforwardTweenService.StartNewTween(0.0f, 1.0f, 0.75f, EaseType.CUBIC_OUT,
									(float p_value) => {
										for (int i = 0; i < listBusinessObjectsToMove.Count; i++) {
											listBusinessObjectsToMove[i].transform.position =
												listBusinessObjectsInitialPositions[i] +
												listBusinessObjectsDistanceToFinalPosition[i] * p_value +
												new Vector3(0.0f, 0.0f, __zOffset);
											listBusinessObjectsToMove[i].UpdateGraphicsRendering(GetCardBackgroundLocalScale());
										}

										UpdateCardConnectorsRepresentation();
									}, () => {
										ChangeTimePeriodTypeAndRecalculateVOs(TimePeriodType.TRADING, () => {
											SetCardCurrentStepInPeriod(0.0f);


											UpdateCardObjectsRepresentation();

											CreateZoomKeyStepsForPeriod(_canDoDynamicScale, false, () => {
												p_callbackFinishArrange?.Invoke();
												StartPlayforward(p_callbackFinishPlayforward, p_callbackFailed, p_displayDate);
											});
										}); 
									});
						}
					}
				}
				else {
					// Both branches start playback the same way; with dynamic zoom on, main card
					// input is turned off first.
					if (GetCanDoDynamicScale()) {
						EnableMainCardInputs(false);

						CreateZoomKeyStepsForPeriod(_canDoDynamicScale, false, () => {
							p_callbackFinishArrange?.Invoke();
							StartPlayforward(p_callbackFinishPlayforward, p_callbackFailed, p_displayDate);
						});
					}
					else {
						CreateZoomKeyStepsForPeriod(_canDoDynamicScale, false, () => {
							p_callbackFinishArrange?.Invoke();
							StartPlayforward(p_callbackFinishPlayforward, p_callbackFailed, p_displayDate);
						});
					}

					//We don't need to show indicators and make inputs work when game is in trading time. The "else" case will happen in that scenario. 
					if (_currentPeriodType == TimePeriodType.TRADING) {
						// The trading resume hint is raised at once, before zoom keys and
						// playback, which may begin frames later.
						onHintEvent?.Invoke(FrontViewHintEventType.TRADING_PLAYFORWARD_RESUME);
					}
				}
		}

		/// <summary>
		/// Same flow for page data, except that the new period's data is fetched before the move,
		/// objects move to the axis origin without the card offset or z shift, and the period is
		/// switched directly; a failed fetch calls p_callbackFailed.
		/// </summary>
		private void AttemptToStartPlayforwardForPageData(Action p_callbackFinishPlayforward, Action p_callbackFinishArrange, Action p_callbackFailed = null, bool p_displayDate = true) {
			//Time Perspective (Should leave only analysis and go to trading if card is at analysis end date)
			if (GetCardDate() == _dictTimePeriods[_currentPeriodType].currentPeriod.endDate) {
				if (_currentPeriodType == TimePeriodType.ANALYSIS) {
					if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING)) {
							EnableMainCardInputs(false);

							//THIS IS DONE BY INTERACTING WITH THE SERVER (USING AN API CALL)
							//THIS WILL CHANGE THE CARD DATA TO THE NEW TIME PERIOD
							RecalculateDataForPage(GetMainCard(), _dictTimePeriods, GetCardDate(), () => {
								List<BusinessObject> listBusinessObjectsToMove = GetCardListOfAllBusinessObjects();
								List<Vector3> listBusinessObjectsInitialPositions = new List<Vector3>();
								List<Vector3> listBusinessObjectsDistanceToFinalPosition = new List<Vector3>();

								for (int i = 0; i < listBusinessObjectsToMove.Count; i++) {
									Vector3 initialPosition = listBusinessObjectsToMove[i].transform.position;
									Vector3 finalPosition = GetCardPositionForAxisCoordinates(0, 0) - initialPosition;

									listBusinessObjectsInitialPositions.Add(initialPosition);
									listBusinessObjectsDistanceToFinalPosition.Add(finalPosition);
								}

								onHintEvent?.Invoke(FrontViewHintEventType.TRADING_PLAYFORWARD_START);

								StopCardScaling();

								_playforwardTweenService.StartNewTween(0.0f, 1.0f, 0.75f, EaseType.CUBIC_OUT,
									(float p_value) => {
										for (int i = 0; i < listBusinessObjectsToMove.Count; i++) {
											listBusinessObjectsToMove[i].transform.position =
												listBusinessObjectsInitialPositions[i] +
												listBusinessObjectsDistanceToFinalPosition[i] * p_value;
											listBusinessObjectsToMove[i].UpdateGraphicsRendering(GetCardBackgroundLocalScale());
										}

										UpdateCardConnectorsRepresentation();
									}, () => {
										_currentPeriodType = TimePeriodType.TRADING;
										_frontViewCanvas.ChangeCurrentPeriodSliderTimePeriod(_currentPeriodType);
										SetCardTimePeriod(_dictTimePeriods[_currentPeriodType]);
										SetCardCurrentStepInPeriod(0.0f);

										UpdateCardObjectsRepresentation();

										CreateZoomKeyStepsForPeriod(_canDoDynamicScale, false, () => {
											p_callbackFinishArrange?.Invoke();
											StartPlayforward(p_callbackFinishPlayforward, p_callbackFailed, p_displayDate);
										});
									});
							}, p_callbackFailed, true, false);
					}
				}
			}
			else {
				// Not at the period end: input is turned off and playback starts once the zoom
				// keys are built.
				EnableMainCardInputs(false);
				CreateZoomKeyStepsForPeriod(_canDoDynamicScale, false, () => {
					p_callbackFinishArrange?.Invoke();
					StartPlayforward(p_callbackFinishPlayforward, p_callbackFailed, p_displayDate);
				});
			}
		}
		
		#region ProceduralPlayforward

		 /// <summary>
		 /// Splits the rest of the period into zoom segments. From the start step it tracks four
		 /// running bounds per axis and starts a new segment when a step leaves them, storing a
		 /// padded, aspect-matched key for the finished segment. Keys within five of a kept key are
		 /// merged into it. Slider keys cover the whole period and never rescale; playforward keys
		 /// start at the current step and, with p_canDoScale, the card tweens to the first key
		 /// after three frames.
		 /// </summary>
		 public void CreateZoomKeyStepsForPeriod(bool p_canDoScale,bool p_createKeysForSlider ,Action p_callbackFinish = null)
		{
				Dictionary<int, ZoomKeyStruct> p_dictZoomKeys = new Dictionary<int, ZoomKeyStruct>();
					
					
				// Length of the period in steps; page data uses the page length instead.
				int endStep = GetCardTimePeriodData().currentPeriod.endStep-GetCardTimePeriodData().currentPeriod.startStep;

				int lastStepAvaliable = 0;
				if(_dataContainerType == DataContainerType.VALUE_OBJECT)
				{
					lastStepAvaliable = endStep;
				}
				else if(_dataContainerType == DataContainerType.PAGE_DATA)
				{
					lastStepAvaliable = GetCardTimePeriodData().currentPeriod.currentPage.endPageStep - GetCardTimePeriodData().currentPeriod.currentPage.startPageStep;
				}

				
				int startStep = 0;
				// Slider keys always start at step 0, playforward keys at the current rounded
				// step.
				if(p_createKeysForSlider == false)
				{
					if(_dataContainerType == DataContainerType.VALUE_OBJECT)
					{
						startStep = GetCardRoundedCurrentStepInPeriod(); 
					}
					else if(_dataContainerType == DataContainerType.PAGE_DATA)
					{
						startStep = GetCardRoundedCurrentStepInPage(); 
					}
				}
				else
				{
					_sliderCurrentZoomKey = -1;
				}


				Vector2 cardMinScaling; 
				Vector2 cardMaxScaling;
				GetCardMinMaxAxisValueForAllSteps(out cardMinScaling, out cardMaxScaling);

				Vector2 cardMinMaxDifference = new Vector2(cardMaxScaling.x - cardMinScaling.x,
				                                                      cardMaxScaling.y - cardMinScaling.y);
				// Width / height of the card's full range over all steps; every key is reshaped to
				// this ratio.
				float cardDifferenceRatio = cardMinMaxDifference.x / cardMinMaxDifference.y;

				ChangeCardMinMaxAxisValueForStep(startStep);
				// maxAx holds the largest max, minMaxAx the smallest max, minAx the smallest min
				// and maxMinAx the largest min of the current segment; all start at the start
				// step's values.
				Vector2 maxAx= GetCardMaxAxisValues();
				Vector2 minMaxAx= GetCardMaxAxisValues();
				
				Vector2 minAx= GetCardMinAxisValues(); 
				Vector2 maxMinAx= GetCardMinAxisValues(); 

				// Key counter; offset by the page start for page data so keys line up with the
				// page-based lookups.
				int cardSizeDependentStartStep = startStep;
				if (_dataContainerType == DataContainerType.PAGE_DATA) {
					cardSizeDependentStartStep = startStep + GetCardTimePeriodData().currentPeriod.currentPage.startPageStep;
				}

				
				for (int currentStep = startStep+1; currentStep <= lastStepAvaliable; currentStep++) { 

					ChangeCardMinMaxAxisValueForStep(currentStep);
					Vector2 minGrant = GetCardMinAxisValues();
					Vector2 maxGrant = GetCardMaxAxisValues();

					bool checkForMark = false;
					// Break limits on y: above, the smallest max plus 75% of its gap to the
					// largest min; below, the segment's smallest min. With min 0 and max 10, a
					// step max above 17.5 or below 0 starts a new segment, while 12 only widens
					// the segment.
					float minYLim = minMaxAx.y + ((minMaxAx.y - maxMinAx.y) * 0.75f);
					float maxYLim = maxAx.y - (maxAx.y-minAx.y);
					
					// The x test uses the step's minimum x against the same construction on x.
					float minXLim = minMaxAx.x + ((minMaxAx.x - maxMinAx.x) * 0.75f);
					float maxXLim = maxAx.x - (maxAx.x-minAx.x);

					if(maxGrant.y > minYLim || maxGrant.y < maxYLim)
					{
						checkForMark = true;
					}
					else if(minGrant.x > minXLim || minGrant.x < maxXLim)
					{
						checkForMark = true;
					}


							
					if(checkForMark)
					{
						ZoomKeyStruct thisZoomKey = new ZoomKeyStruct();
						// The key is built from the segment's bounds before this step.
						thisZoomKey.minScaling = GetMainCardMinScalingForAxisValues(minAx, maxAx);
						thisZoomKey.maxScaling = GetMainCardMaxScalingForAxisValues(minAx, maxAx);

						Vector2 cardMinMaxScalingDifference = new Vector2(thisZoomKey.maxScaling.x - thisZoomKey.minScaling.x,thisZoomKey.maxScaling.y - thisZoomKey.minScaling.y);
						Vector2 cardMinMaxScalingMidPoint = new Vector2(thisZoomKey.minScaling.x + (cardMinMaxScalingDifference.x / 2),thisZoomKey.minScaling.y + (cardMinMaxScalingDifference.y/2));
						// Reshapes around the midpoint to the full-range ratio: a narrower key is
						// widened in x, a wider key is raised in y. With ratio 2, a 1 × 1 key
						// centred at (0, 0) becomes −1..1 in x.
						if(cardMinMaxScalingDifference.y > 0)
						{
							float cardScalingDifferenceRatio = cardMinMaxScalingDifference.x / cardMinMaxScalingDifference.y;
							
							if(cardScalingDifferenceRatio < cardDifferenceRatio)
							{
								cardMinMaxScalingDifference.x = cardMinMaxScalingDifference.y * cardDifferenceRatio;  
							}
							else if(cardScalingDifferenceRatio > cardDifferenceRatio)
							{
								cardMinMaxScalingDifference.y = cardMinMaxScalingDifference.x / cardDifferenceRatio;
							}

							thisZoomKey.minScaling.x = cardMinMaxScalingMidPoint.x -  cardMinMaxScalingDifference.x / 2;
							thisZoomKey.maxScaling.x = cardMinMaxScalingMidPoint.x + (cardMinMaxScalingDifference.x  /2);

							thisZoomKey.minScaling.y = cardMinMaxScalingMidPoint.y -  cardMinMaxScalingDifference.y / 2;
							thisZoomKey.maxScaling.y = cardMinMaxScalingMidPoint.y + (cardMinMaxScalingDifference.y  /2); 
						}

						// With risk on the horizontal axis the key is shifted right so its left
						// edge is no further left than −10% of width / 1.2; width 1.2 gives a
						// limit of −0.1, so a left edge at −0.3 moves both edges by +0.2.
						if(GetCardHorizontalAxisValueType() == Card.AxisValueType.RISK)
						{
							float borderOffset = ((thisZoomKey.maxScaling.x - thisZoomKey.minScaling.x) / 1.2f) * 0.1f;
							float leftOffset = -borderOffset - thisZoomKey.minScaling.x;
							if(thisZoomKey.minScaling.x < -borderOffset)
							{
								thisZoomKey.minScaling.x += leftOffset;
								thisZoomKey.maxScaling.x += leftOffset;  
							}
						} 

						p_dictZoomKeys.Add(cardSizeDependentStartStep, thisZoomKey);

						// The new segment starts from this step's bounds, and the counter moves to
						// the next key.
						minMaxAx = maxGrant;
						maxAx = maxGrant;

						minAx = minGrant; 
						maxMinAx = minGrant; 

						cardSizeDependentStartStep+= 1;
					}
					else
					{
						
						// No break: widen the outer bounds and tighten the inner ones with this
						// step's values.
						if(maxGrant.x > maxAx.x)
						{
							maxAx.x = maxGrant.x;
						}

						if(minGrant.x < minAx.x)
						{
							minAx.x = minGrant.x;
						}

						if(maxGrant.x < minMaxAx.x)
						{
							minMaxAx.x = maxGrant.x;
						}

						if(minGrant.x > maxMinAx.x)
						{
							maxMinAx.x = minGrant.x;
						}


								
						if(maxGrant.y > maxAx.y)
						{
							maxAx.y = maxGrant.y;
						}

						if(minGrant.y < minAx.y)
						{
							minAx.y = minGrant.y;
						}

						if(maxGrant.y < minMaxAx.y)
						{
							minMaxAx.y = maxGrant.y;
						}

						if(minGrant.y > maxMinAx.y)
						{
							maxMinAx.y = minGrant.y;
						}


					}
				}
						
						
						
						
						
							
				// The remaining segment always gets a final key, reshaped and shifted the same
				// way.
				ZoomKeyStruct lastZoomKey = new ZoomKeyStruct();
				lastZoomKey.minScaling = GetMainCardMinScalingForAxisValues(minAx, maxAx);
				lastZoomKey.maxScaling = GetMainCardMaxScalingForAxisValues(minAx, maxAx);

				Vector2 lastCardMinMaxScalingDifference = new Vector2(lastZoomKey.maxScaling.x - lastZoomKey.minScaling.x,lastZoomKey.maxScaling.y - lastZoomKey.minScaling.y);
				Vector2 lastCardMinMaxScalingMidPoint = new Vector2(lastZoomKey.minScaling.x + (lastCardMinMaxScalingDifference.x / 2),lastZoomKey.minScaling.y + (lastCardMinMaxScalingDifference.y/2));
				if(lastCardMinMaxScalingDifference.y > 0)
				{
					float lastCardScalingDifferenceRatio = lastCardMinMaxScalingDifference.x / lastCardMinMaxScalingDifference.y;
							
					if(lastCardScalingDifferenceRatio < cardDifferenceRatio)
					{
						lastCardMinMaxScalingDifference.x = lastCardMinMaxScalingDifference.y * cardDifferenceRatio;  
					}
					else if(lastCardScalingDifferenceRatio > cardDifferenceRatio)
					{
						lastCardMinMaxScalingDifference.y = lastCardMinMaxScalingDifference.x / cardDifferenceRatio;
					}

					lastZoomKey.minScaling.x = lastCardMinMaxScalingMidPoint.x -  lastCardMinMaxScalingDifference.x / 2;
					lastZoomKey.maxScaling.x = lastCardMinMaxScalingMidPoint.x + (lastCardMinMaxScalingDifference.x  /2);

					lastZoomKey.minScaling.y = lastCardMinMaxScalingMidPoint.y -  lastCardMinMaxScalingDifference.y / 2;
					lastZoomKey.maxScaling.y = lastCardMinMaxScalingMidPoint.y + (lastCardMinMaxScalingDifference.y  /2); 
				}

				if(GetCardHorizontalAxisValueType() == Card.AxisValueType.RISK)
				{
					float borderOffset = ((lastZoomKey.maxScaling.x - lastZoomKey.minScaling.x) / 1.2f) * 0.1f;
					float leftOffset = -borderOffset - lastZoomKey.minScaling.x;
					if(lastZoomKey.minScaling.x < -borderOffset)
					{
						lastZoomKey.minScaling.x += leftOffset;
						lastZoomKey.maxScaling.x += leftOffset;  
					}
				} 

				p_dictZoomKeys.Add(cardSizeDependentStartStep, lastZoomKey);

				List<int> listDictKeys = new List<int>(p_dictZoomKeys.Keys);
				List<int> listKeysToRemove = new List<int>();

				// Merge pass: each surviving key takes the widest bounds of keys 1 to 5 above it,
				// which are then removed. Keys 0..7 leave 0, covering 1..5, and 6, covering 7.
				foreach (int keys in listDictKeys)
				{
					if(!listKeysToRemove.Contains(keys))
					{
						Vector2 maxScale = p_dictZoomKeys[keys].maxScaling;
						Vector2 minScale = p_dictZoomKeys[keys].minScaling;
						for (int keysAfterToCheck = keys+1; keysAfterToCheck <= keys+5; keysAfterToCheck++)
						{
							if(p_dictZoomKeys.ContainsKey(keysAfterToCheck))
							{
								if( p_dictZoomKeys[keysAfterToCheck].maxScaling.x > maxScale.x)
								{
									maxScale.x = p_dictZoomKeys[keysAfterToCheck].maxScaling.x;
								}

								if( p_dictZoomKeys[keysAfterToCheck].minScaling.x < minScale.x)
								{
									minScale.x = p_dictZoomKeys[keysAfterToCheck].minScaling.x;
								}

								if( p_dictZoomKeys[keysAfterToCheck].maxScaling.y > maxScale.y)
								{
									maxScale.y = p_dictZoomKeys[keysAfterToCheck].maxScaling.y;
								}

								if( p_dictZoomKeys[keysAfterToCheck].minScaling.y < minScale.y)
								{
									minScale.y = p_dictZoomKeys[keysAfterToCheck].minScaling.y;
								}

								listKeysToRemove.Add(keysAfterToCheck);
							}

						}
						ZoomKeyStruct alteredZoomKey = new ZoomKeyStruct();
						alteredZoomKey.maxScaling = maxScale;
						alteredZoomKey.minScaling = minScale;
						p_dictZoomKeys[keys] = alteredZoomKey;
					}
				}

				for (int i = 0; i < listKeysToRemove.Count; i++)
				{ 
					p_dictZoomKeys.Remove(listKeysToRemove[i]);
				}

				// Slider keys are stored without scaling the card.
				if(p_createKeysForSlider)
				{
					_dictSliderZoomKeys = p_dictZoomKeys;
					p_canDoScale = false; 
				}
				else
				{
					_dictPlayforwardZoomKeys = p_dictZoomKeys; 
				}

				if(p_canDoScale)
				{
						// Waits three frames, then tweens to the key for the start step over 0.75
						// s, removes that key and calls back; if the key is missing it logs the
						// step values and calls back anyway.
						Timer.WaitFrames(3, () => {
							int stepToSet = startStep;
							if (_dataContainerType == DataContainerType.PAGE_DATA) {
								stepToSet = startStep + GetCardTimePeriodData().currentPeriod.currentPage.startPageStep;
							}

							if (_dictPlayforwardZoomKeys.ContainsKey(stepToSet))
							{
								SetCardScaleAndRecalculateObjectsPositions(_dictPlayforwardZoomKeys[stepToSet].minScaling,_dictPlayforwardZoomKeys[stepToSet].maxScaling,true, 0.75f, () => { 
									_dictPlayforwardZoomKeys.Remove(stepToSet);
									p_callbackFinish?.Invoke();
								}); 
							}
							else
							{
								Debug.LogError($"---- Intro To Market Crash ({Time.timeSinceLevelLoad}) ----\n" +
								               $"__stepToSet = (_dataContainerType == DataContainerType.PAGE_DATA) ? __startStep + GetCardTimePeriodData().currentPeriod.currentPage.startPageStep : __startStep:\n" +
								               $"{stepToSet} = {_dataContainerType == DataContainerType.PAGE_DATA} ? {startStep} + {GetCardTimePeriodData().currentPeriod.currentPage.startPageStep} : {startStep}");
								p_callbackFinish?.Invoke();
							}
						});
				}
				else
				{
					p_callbackFinish?.Invoke();
				}
		} 

		 /// <summary>
		 /// Lower axis bounds with padding: x drops by 10% of its range but not below minus that
		 /// offset; y drops by its range times (0.1 + ruler length / card height) and is then
		 /// raised by that ruler ratio. Values within 0.001 of zero become −0.1 for x or −1 for y
		 /// before the ruler shift. For x from −0.5 to 1.5 the offset is 0.2, so −0.7 is held at
		 /// −0.2.
		 /// </summary>
		 private Vector2 GetMainCardMinScalingForAxisValues(Vector2 p_minAxisValues, Vector2 p_maxAxisValues)
		 {
				float testlenght = _cardRulers.GetRulersLength() / GetCardSize ().y;

				float borderOffsetX = (p_maxAxisValues.x - p_minAxisValues.x) * 0.1f;
				float borderOffsetY = (p_maxAxisValues.y - p_minAxisValues.y) * (0.1f +  testlenght);
				float minX = Mathf.Clamp(p_minAxisValues.x - borderOffsetX, -borderOffsetX, p_minAxisValues.x - borderOffsetX);
				float minY = p_minAxisValues.y - borderOffsetY;

				minX = (Math.Abs(minX) < 0.001f) ? -0.1f : minX;
				minY = (Math.Abs(minY) < 0.001f) ? -1f : minY;

				minY += testlenght;

				return new Vector2(minX, minY);
		} 

		 /// <summary>
		 /// Upper bounds padded by 10% of each range; values within 0.001 of zero become 1.
		 /// </summary>
		 private Vector2 GetMainCardMaxScalingForAxisValues(Vector2 p_minAxisValues, Vector2 p_maxAxisValues)
		 {
				float borderOffsetX = (p_maxAxisValues.x - p_minAxisValues.x) * 0.1f;
				float borderOffsetY = (p_maxAxisValues.y - p_minAxisValues.y) * 0.1f;
				float maxX = p_maxAxisValues.x + borderOffsetX;
				float maxY = p_maxAxisValues.y + borderOffsetY;
				maxX = (Math.Abs(maxX) < 0.001f) ? 1f : maxX;
				maxY = (Math.Abs(maxY) < 0.001f) ? 1f : maxY;
				return new Vector2(maxX, maxY);
		 } 
		 
		 /// <summary>
		 /// Enters PLAYFORWARD, shows the date, switches object texts to percentages, turns toggles
		 /// off, enables main card input and runs the playback action. The action tweens the step
		 /// from its current value to the end of the period, or of the page for page data, at a
		 /// fixed time per step; page data reaching a page end loads the next page, animates across
		 /// and runs the action again.
		 /// </summary>
		 private void StartPlayforward(Action p_callbackFinishPlayforward, Action p_callbackFailed = null, bool p_showDate = true) {
			
			AlbezaDebug.Log(DebugTagType.FRONTVIEW, "StartPlayforward");
			_viewState = FrontViewStateType.PLAYFORWARD;

			if (p_showDate) {
				ShowFrontViewDate();
			}

			ChangeCardBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType.PERCENTAGE);
			EnableToggleButtonsInputs(false);

			if (_currentPeriodType == TimePeriodType.ANALYSIS) {
				onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_PLAYFORWARD_PLAY);
			}
			
			EnableMainCardInputs(true);
			
			Action __actionPlayforwardAnimation = null;
			__actionPlayforwardAnimation = () => {
				float current = _dataContainerType == DataContainerType.PAGE_DATA ? GetCardCurrentStepInPage() : GetCardCurrentStepInPeriod();
				float goal = 0.0f;
				if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
					goal = _dictTimePeriods[_currentPeriodType].currentPeriod.endStep -
					       _dictTimePeriods[_currentPeriodType].currentPeriod.startStep;
				}
				else {
					goal = _dictTimePeriods[_currentPeriodType].currentPeriod.currentPage.endPageStep -
					       _dictTimePeriods[_currentPeriodType].currentPeriod.currentPage.startPageStep;
				}

				float __durationToChangeBetweenEachDate =
					_currentPeriodType == TimePeriodType.ANALYSIS ? _analysisStepDuration : _tradingStepDuration;

				EditorDataManager.GetField("playforwardDuration", (float p_value) => {
					__durationToChangeBetweenEachDate = p_value;
				});

				// Linear duration: from step 40 to 100 at 0.1 s per step takes 6 s.
				float duration = (goal - current) * __durationToChangeBetweenEachDate;

				StopCardScaling();

				int __lastRoundedStep = -1;

				int __lastRoundedStepTest = -1;
				
				_playforwardTweenService.StartNewTween(current, goal, duration, EaseType.LINEAR, (float p_step) => {
					//Change scaling zoom key for proceduarl based on step
					if(_canDoDynamicScale) {
						
						int cardSizeDependentKey = 0;
						if (_dataContainerType == DataContainerType.PAGE_DATA) {
							cardSizeDependentKey = UnityEngine.Mathf.FloorToInt(p_step) + GetCardTimePeriodData().currentPeriod.currentPage.startPageStep;
						}
						else { 
							cardSizeDependentKey = UnityEngine.Mathf.FloorToInt(p_step);
						}

						if(__lastRoundedStepTest != cardSizeDependentKey){
							__lastRoundedStepTest  = cardSizeDependentKey;
						}
						
							// Once per whole step, the key two above the current one is applied
							// over two step durations, passing its minScaling and maxScaling in
							// that order; it is skipped when either bound is the zero vector.
							if(_dictPlayforwardZoomKeys.ContainsKey(cardSizeDependentKey + 2) && __lastRoundedStep != cardSizeDependentKey)
							{
								__lastRoundedStep = cardSizeDependentKey;
								Vector2 maxScale = _dictPlayforwardZoomKeys[cardSizeDependentKey + 2].minScaling;
								Vector2 minScale = _dictPlayforwardZoomKeys[cardSizeDependentKey + 2].maxScaling;
								if(maxScale != Vector2.zero && minScale != Vector2.zero)
								{									
									float tweenDuration = 2 * __durationToChangeBetweenEachDate;
									SetCardScaleAndRecalculateObjectsPositions(maxScale, minScale, true, tweenDuration); 
								}
							} 
						 
					}
					
					// Sets the step in the period or page, then updates card, date text, HUD,
					// slider, inception step, frequency and benchmark markers on every tween
					// frame.
					if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
						SetCardCurrentStepInPeriod(p_step);
						
						onChangeStep?.Invoke(p_step);
					}
					else if (_dataContainerType == DataContainerType.PAGE_DATA) {
						SetCardCurrentStepInPage(p_step);
						
						onChangeStep?.Invoke(p_step);
					}

					UpdateCardObjectsRepresentation();
					_frontViewCanvas.UpdateDateTimeText(GetCardDate().ToString("MMM dd, yyyy"));
					_frontViewCanvas.SetCompetitionHUDDate(GetCardDate());
					_frontViewCanvas.SetPeriodSliderValue(GetCardCurrentStepInPeriod() /
					                                      (GetCardTimePeriodData().currentPeriod.endStep -
					                                       GetCardTimePeriodData().currentPeriod.startStep));
					_frontViewCanvas.UpdatePortfolioInceptionCurrentStep(GetMainCardPlayedSteps());
					_frontViewCanvas.SetAnalysisFrequencyType(GetCardAnalysisFrequency());
					UpdateRulersBenchmarkRiskAndReturnMarkers();
				}, () => {
					ChangeCardBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType.TICKER);

					// Value-object data finishes here: IDLE, colliders and toggles back on, then
					// the finish callback.
					if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
						_viewState = FrontViewStateType.IDLE;
						EnableCardBusinessObjectColliders(true);
						EnableToggleButtonsInputs(true);
						p_callbackFinishPlayforward?.Invoke();
					}
					else if (_dataContainerType == DataContainerType.PAGE_DATA) {
						// Page data before the period end moves on to the next page.
						if (GetCardDate().Ticks < _dictTimePeriods[_currentPeriodType].currentPeriod.endDate.Ticks) {
							Debug.Log("<Start Transition Between Pages During Playforward>");
							
							Vector2 __previousMinScaling = GetCardMinScaling();
							Vector2 __previousMaxScaling = GetCardMaxScaling();
							
							Dictionary<BusinessObject.BusinessObjectType, List<string>> __dictListBusinessObjectIDs = new Dictionary<BusinessObject.BusinessObjectType, List<string>>();
							Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, Vector3>> __dictBusinessObjectsInitialPosition = new Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, Vector3>>();
							
							// Records the in-card position of every activated object present at
							// the current page step, keyed by type and ID.
							List<BusinessObject> listOfAllBO = GetCardListOfAllBusinessObjects();
							for (int i = 0; i < listOfAllBO.Count; i++) {
								if (listOfAllBO[i].IsActivated() && listOfAllBO[i].DoesExistInStep(GetCardRoundedCurrentStepInPage())) {
									if (!__dictBusinessObjectsInitialPosition.ContainsKey(listOfAllBO[i].GetBusinessObjectType())) {
										__dictBusinessObjectsInitialPosition.Add(listOfAllBO[i].GetBusinessObjectType(), new Dictionary<string, Vector3>());
										__dictListBusinessObjectIDs.Add(listOfAllBO[i].GetBusinessObjectType(), new List<string>());
									}

									__dictBusinessObjectsInitialPosition[listOfAllBO[i].GetBusinessObjectType()].Add(listOfAllBO[i].GetUniqueID(), GetCardBusinessObjectPositionInsideCard(listOfAllBO[i]));
									__dictListBusinessObjectIDs[listOfAllBO[i].GetBusinessObjectType()].Add(listOfAllBO[i].GetUniqueID());
								}
							}

							// Loads the page for the step after the current one; if that fails,
							// playback stops and p_callbackFailed runs once it has settled.
							DateTime __nextDate = _dictTimePeriods[_currentPeriodType].getDateForStepInPeriod(GetCardRoundedCurrentStepInPeriod() + 1);
							RecalculateDataForPage(GetMainCard(), _dictTimePeriods, __nextDate, () => {
								    UpdateCardDate(__nextDate);
								    ChangeCardMinMaxAxisValueForStep(GetCardRoundedCurrentStepInPage());

								    //Cache the distances
								    Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, Vector3>> __dictBusinessObjectsDistanceToFinalPosition = new Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, Vector3>>();
								    // Objects still activated and present after the load get a
								    // displacement to their new position; the others are dropped
								    // from the move.
								    foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<string>> kp in
								             __dictListBusinessObjectIDs) {
									    BusinessObject.BusinessObjectType businessObjectType = kp.Key;
									    List<string> listUniqueID = kp.Value;

									    for (int i = 0; i < listUniqueID.Count; i++) {
										    var currentBO =
											    GetCardBusinessObjectByUniqueID<BusinessObject>(businessObjectType,
												    listUniqueID[i]);

										    if (currentBO != null) {
											    if (currentBO.IsActivated() &&
											        currentBO.DoesExistInStep(GetCardRoundedCurrentStepInPage())) {
												    if (!__dictBusinessObjectsDistanceToFinalPosition.ContainsKey(
													        businessObjectType)) {
													    __dictBusinessObjectsDistanceToFinalPosition.Add(
														    businessObjectType, new Dictionary<string, Vector3>());
												    }

												    Vector3 __distanceToFinalPosition = GetCardBusinessObjectPositionInsideCard(currentBO) -
												                                        __dictBusinessObjectsInitialPosition[
													                                        businessObjectType][
													                                        currentBO.GetUniqueID()];

												    __dictBusinessObjectsDistanceToFinalPosition[businessObjectType]
													    .Add(currentBO.GetUniqueID(), __distanceToFinalPosition);
											    } else {
												    __dictBusinessObjectsInitialPosition[businessObjectType].Remove(
													    listUniqueID[i]);
											    }
										    } else {
											    __dictBusinessObjectsInitialPosition[businessObjectType].Remove(
												    listUniqueID[i]);
										    }
									    }
								    }

								    //Move each initial position to final position
								    foreach (var __objectTypeKeyValuePair in __dictBusinessObjectsInitialPosition) {
									    // Puts objects back at their old positions so the tween
									    // can carry them across.
									    BusinessObject.BusinessObjectType __businessObjectType =
										    __objectTypeKeyValuePair.Key;
									    foreach (var __positionKeyValuePair in __objectTypeKeyValuePair.Value) {
										    string __uniqueID = __positionKeyValuePair.Key;
										    Vector3 __position = __positionKeyValuePair.Value;

										    GetCardBusinessObjectByUniqueID<BusinessObject>(__businessObjectType,
												    __uniqueID).transform.localPosition =
											    __position;
										     
									    }
								    }
								    
								    Vector2 __newMinScaling = GetCardMinScaling();
								    Vector2 __newMaxScaling = GetCardMaxScaling();

								    // Restores the old scaling as the tween start; an axis whose
								    // new max grew to at least 1.75 times the old one starts at
								    // the new value, so old 2 and new 3.6 jump straight to 3.6.
								    SetCardMinMaxScaling(__previousMinScaling, __previousMaxScaling);

								    if (__newMaxScaling.x >= __previousMaxScaling.x + (__previousMaxScaling.x * 0.75f)) {
									    __previousMaxScaling.x = __newMaxScaling.x;
								    }

								    if (__newMaxScaling.y >= __previousMaxScaling.y + (__previousMaxScaling.y * 0.75f)) {
									    __previousMaxScaling.y = __newMaxScaling.y;
								    }

								    if (__newMinScaling.x <=  __previousMinScaling.x - (__previousMinScaling.x)) {
									    __previousMinScaling.x = __newMinScaling.x;
								    }

								    if (__newMinScaling.y <= __previousMinScaling.y - (__previousMinScaling.y)) {
									    __previousMinScaling.y = __newMinScaling.y;
								    }

								    StopCardScaling();

								    // Tweens scaling and object positions over one step duration.
								    _playforwardTweenService.StartNewTween(0.0f, 1.0f, __durationToChangeBetweenEachDate,
									    EaseType.LINEAR, (float p_value) => {
										    Vector2 __actualMinScaling = __previousMinScaling + (__newMinScaling -
										                                                         __previousMinScaling) *
										                                 p_value;
										    Vector2 __actualMaxScaling = __previousMaxScaling + (__newMaxScaling -
										                                                         __previousMaxScaling) *
										                                 p_value;

										    SetCardMinMaxScaling(__actualMinScaling, __actualMaxScaling);

										    float totalSteps = GetCardTimePeriodData().currentPeriod.endStep -
										                       GetCardTimePeriodData().currentPeriod.startStep;
										    // Slider = (progress + page start − 1) / period
										    // length; page start 31 in 100 steps at half progress
										    // gives 0.305.
										    float percentage = (p_value / totalSteps) +
										                       (GetCardTimePeriodData().currentPeriod.currentPage
											                        .startPageStep - 1) / totalSteps;

										    _frontViewCanvas.SetPeriodSliderValue(percentage);

										    foreach (var __objectTypeKeyValuePair in
										             __dictBusinessObjectsInitialPosition) {
											    BusinessObject.BusinessObjectType __businessObjectType =
												    __objectTypeKeyValuePair.Key;
											    foreach (var __positionKeyValuePair in __objectTypeKeyValuePair.Value) {
												    string __uniqueID = __positionKeyValuePair.Key;
												    Vector3 __position = __positionKeyValuePair.Value;

												    GetCardBusinessObjectByUniqueID<BusinessObject>(
														    __businessObjectType, __uniqueID).transform.localPosition =
													    __position + (__dictBusinessObjectsDistanceToFinalPosition
																    [__businessObjectType][__uniqueID] *
															    p_value);
											    }
										    }


										    UpdateCardBusinessObjectVisualIntensity();
										    UpdateCardConnectorsRepresentation();
									    }, () => {
										    Debug.Log("<Finished Transition Between Pages During Playforward>");

										    // Rebuilds the playforward zoom keys for the new page
										    // and continues playback.
										    CreateZoomKeyStepsForPeriod(_canDoDynamicScale, false, () => {
												__actionPlayforwardAnimation();
											 });
										    
									    }, TweenLoopType.NONE);
							    }, () => {//Go back to trading period if you can't go with this new time period do to fail request
									    StopPlayforward(p_callbackFailed);
								    }, false, false);
						}
						else {
							// Page data at the period end: back to IDLE and the finish callback,
							// then StopPlayforward to settle the step.
							EnableCardBusinessObjectColliders(true);
							EnableToggleButtonsInputs(true);
							_viewState = FrontViewStateType.IDLE;
							p_callbackFinishPlayforward?.Invoke();
							StopPlayforward();
						}
					}
				}, TweenLoopType.NONE);
				// Colliders stay off while playback runs and come back when it finishes or is
				// stopped.
				EnableCardBusinessObjectColliders(false);
			};
			__actionPlayforwardAnimation();
		}
		 
		
		#region PlayforwardScaleCalculation
		
			/// <summary>
			/// Looks one and two steps ahead and returns axis bounds plus a code: 1 when fewer than
			/// two steps remain or the one-step range wins, 2 when the two are averaged or the
			/// second step is used. Bounds are padded by 10% in x and 15% in y of the current
			/// range; the axis state is reset to p_currentStep before the final return.
			/// </summary>
			private int CalculateScaleForPeriodStep(int p_currentStep, float p_endStep, ref Vector2 p_calculatedMinScale, ref Vector2 p_calculatedMaxScale){
			 	

				int codeResult = 0;
				int currentStep = p_currentStep;
				

				Vector2 cardScalingRatio = GetCardAxisRange();
				
				float borderOffsetX = cardScalingRatio.x * 0.1f;
				float borderOffsetY = cardScalingRatio.y * 0.15f;
				
				Vector2 secondStepEndRanges = Vector2.zero;
				Vector2 thirdStepMinRanges = Vector2.zero;
				Vector2 thirdStepMaxRanges = Vector2.zero;
				
				currentStep+=1;
				if(currentStep <= p_endStep)
				{
					ChangeCardMinMaxAxisValueForStep(currentStep);
					secondStepEndRanges = GetCardAxisRange();
					thirdStepMinRanges = GetCardMinAxisValues();
					thirdStepMaxRanges = GetCardMaxAxisValues();
				}
				else
				{
					p_calculatedMinScale = GetCardMinAxisValues();
					p_calculatedMaxScale = GetCardMaxAxisValues();
					return 1;
				}
				
				Vector2 fourthStepEndRanges = Vector2.zero;
				Vector2 fifthStepMinRanges = Vector2.zero;
				Vector2 fifthStepMaxRanges = Vector2.zero;
				
				currentStep+=1;
				if(currentStep <= p_endStep)
				{
					ChangeCardMinMaxAxisValueForStep(currentStep);
					fourthStepEndRanges = GetCardAxisRange();
					fifthStepMinRanges = GetCardMinAxisValues();
					fifthStepMaxRanges = GetCardMaxAxisValues();
				}
				else
				{
					float resultMinX = Mathf.Clamp(thirdStepMinRanges.x    - borderOffsetX, -borderOffsetX, thirdStepMinRanges.x - borderOffsetX);
					float resultMaxX = thirdStepMaxRanges.x    + borderOffsetX;
					float resultMinY = thirdStepMinRanges.y    - borderOffsetY;
					float resultMaxY = thirdStepMaxRanges.y    + borderOffsetY;

					resultMinX = (Math.Abs(resultMinX) < 0.001f) ? -0.1f : resultMinX;
					resultMaxX = (Math.Abs(resultMaxX) < 0.001f) ? 1f : resultMaxX;
					resultMinY = (Math.Abs(resultMinY) < 0.001f) ? -1f : resultMinY;
					resultMaxY = (Math.Abs(resultMaxY) < 0.001f) ? 1f : resultMaxY;

					p_calculatedMinScale = new Vector2(resultMinX, resultMinY);
					p_calculatedMaxScale = new Vector2(resultMaxX, resultMaxY);
					return 1;
				}
				
				
				
				
				
				
				
				Vector2 cardMaxScaleRange = Vector2.zero;
				Vector2 cardMinScaleRange =  Vector2.zero;
				
				
				
				
				// When the current range is larger than both look-ahead ranges the two steps are
				// averaged; otherwise the step with the larger range is used.
				if(cardScalingRatio.magnitude > secondStepEndRanges.magnitude && cardScalingRatio.magnitude > fourthStepEndRanges.magnitude)
				{
			       cardMaxScaleRange = (thirdStepMaxRanges + fifthStepMaxRanges) / 2;
		           cardMinScaleRange = (thirdStepMinRanges + fifthStepMinRanges) / 2;
				  
				   codeResult = 2;
				}else if(secondStepEndRanges.magnitude > fourthStepEndRanges.magnitude)
				{
			       cardMaxScaleRange = thirdStepMaxRanges;
				   cardMinScaleRange = thirdStepMinRanges;
				  
				   codeResult = 1;
				}else
				{
			       cardMaxScaleRange = fifthStepMaxRanges;
				   cardMinScaleRange = fifthStepMinRanges;
				  
				   codeResult = 2;
				}
				
				
				
				cardMaxScaleRange.x = cardMaxScaleRange.x + borderOffsetX;
				cardMaxScaleRange.y = cardMaxScaleRange.y + borderOffsetY;
				
				// Lower x never goes below 0.
				cardMinScaleRange.x = Mathf.Clamp(cardMinScaleRange.x    - borderOffsetX,0,cardMinScaleRange.x - borderOffsetX);
				cardMinScaleRange.y =             cardMinScaleRange.y    - borderOffsetY;
					
				ChangeCardMinMaxAxisValueForStep(p_currentStep);
				
				p_calculatedMinScale = cardMinScaleRange;
				p_calculatedMaxScale = cardMaxScaleRange;
				
				return codeResult;
			}
			
			/// <summary>
			/// Scans up to ten following steps, takes the widest x and y bounds among them, pads x
			/// by 10% and y by 25% of that span, keeps lower x at or above minus its offset and
			/// snaps near-zero values to 0. Returns the number of steps scanned; at the period end
			/// that is 0, with the current bounds.
			/// </summary>
			private int CalculateBestScaleForNextPeriods(int p_currentStep, float p_endStep, ref Vector2 p_calculatedMinScale, ref Vector2 p_calculatedMaxScale) {
				int currentStep = p_currentStep;

				List<Vector2> listOfMinSteps = new List<Vector2>();
				List<Vector2> listOfMaxSteps = new List<Vector2>();

				for (int i = 1; i <= 10; i++) {
					if (currentStep + i > p_endStep) {
						break;
					}

					ChangeCardMinMaxAxisValueForStep(currentStep + i);
					listOfMinSteps.Add(GetCardMinAxisValues());
					listOfMaxSteps.Add(GetCardMaxAxisValues());
				}

				if (listOfMaxSteps.Count == 0) {
					p_calculatedMinScale = GetCardMinAxisValues();
					p_calculatedMaxScale = GetCardMaxAxisValues();
					return 0;
				}

				int indexOfMaxOfListOfMaxSteps = 0;
				int indexOfMaxOfListOfMinSteps = 0;
				int indexOfMinOfListOfMinSteps = 0;
				int indexOfMinOfListOfMaxSteps = 0;
				for (int i = 0; i < listOfMaxSteps.Count; i++) {
					if (listOfMaxSteps[indexOfMaxOfListOfMaxSteps].x < listOfMaxSteps[i].x)
						indexOfMaxOfListOfMaxSteps = i;
					if (listOfMinSteps[indexOfMaxOfListOfMinSteps].x > listOfMinSteps[i].x)
						indexOfMaxOfListOfMinSteps = i;

					if (listOfMaxSteps[indexOfMinOfListOfMaxSteps].y < listOfMaxSteps[i].y)
						indexOfMinOfListOfMaxSteps = i;
					if (listOfMinSteps[indexOfMinOfListOfMinSteps].y > listOfMinSteps[i].y)
						indexOfMinOfListOfMinSteps = i;
				}

				Vector2 finalMaxValues =
					new Vector2(listOfMaxSteps[indexOfMaxOfListOfMaxSteps].x,
						listOfMaxSteps[indexOfMinOfListOfMaxSteps].y);
				Vector2 finalMinValues =
					new Vector2(listOfMinSteps[indexOfMaxOfListOfMinSteps].x,
						listOfMinSteps[indexOfMinOfListOfMinSteps].y);

				float axisOffsetX = (finalMaxValues.x - finalMinValues.x) * 0.1f;
				float axisOffsetY = (finalMaxValues.y - finalMinValues.y) * 0.25f;

				finalMaxValues.x += axisOffsetX;
				finalMaxValues.y += axisOffsetY;

				finalMinValues.x = Mathf.Clamp(finalMinValues.x - axisOffsetX, -axisOffsetX,
					finalMinValues.x - axisOffsetX);
				finalMinValues.y -= axisOffsetY;

				ChangeCardMinMaxAxisValueForStep(p_currentStep);
				finalMinValues.x = (Math.Abs(finalMinValues.x) < 0.001f) ? 0f : finalMinValues.x;
				finalMaxValues.x = (Math.Abs(finalMaxValues.x) < 0.001f) ? 0f : finalMaxValues.x;
				finalMinValues.y = (Math.Abs(finalMinValues.y) < 0.001f) ? 0f : finalMinValues.y;
				finalMaxValues.y = (Math.Abs(finalMaxValues.y) < 0.001f) ? 0f : finalMaxValues.y;
				p_calculatedMinScale = finalMinValues;
				p_calculatedMaxScale = finalMaxValues;

				return listOfMaxSteps.Count;
			}
		#endregion //PlayforwardScaleCalculation		
		 
		
		/// <summary>
		/// Winds playback down: cancels the step tween, eases to the nearest whole step over 1 s,
		/// then re-enables input and, for value-object data, raises a reached-end or pause hint.
		/// The finish is also stored in _onStopPlayforwardFinish so a slider drag can run it early.
		/// </summary>
		public void StopPlayforward(Action p_callbackStopPlayforward = null, bool p_isDragging = false) {
			_viewState = FrontViewStateType.IDLE;

			AudioManager.instance.TurnDownBackgroundVolume();
			ChangeCardBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType.TICKER);
			SetCardDateShowType(Card.DateShowType.HIDDEN);

			float __startingStep = _dataContainerType == DataContainerType.PAGE_DATA
				? GetCardCurrentStepInPage()
				: GetCardCurrentStepInPeriod();

			Action<float> __stopPlayforwardFinish = (float p_currentStep) => {
				_onStopPlayforwardFinish = null;
				
				EnableMainCardInputs(true);
				EnableCardBusinessObjectColliders(true); 
				UpdateCardDate(GetCardDate());
				EnableToggleButtonsInputs(true);

				_cardRulers.FadeIn(0.4f);
				if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
					if (_currentPeriodType == TimePeriodType.ANALYSIS) {
						if (p_currentStep ==
						    _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endStep -
						    _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startStep) {
							onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_PLAYFORWARD_REACHED_END);
						}
						else if (!p_isDragging) {
							onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_PLAYFORWARD_PAUSE);
						}
					}
					else if (_currentPeriodType == TimePeriodType.TRADING) {
						if (p_currentStep ==
						    _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endStep -
						    _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.startStep) {
							onHintEvent?.Invoke(FrontViewHintEventType.TRADING_PLAYFORWARD_REACHED_END);
						}
						else if (!p_isDragging) {
							onHintEvent?.Invoke(FrontViewHintEventType.TRADING_PLAYFORWARD_PAUSE);
						}
					}
				}

				p_callbackStopPlayforward?.Invoke();				
			};

			_playforwardTweenService.CancelTween();
			// 49.6 rounds to 50; if 50 is the period length REACHED_END fires, otherwise PAUSE
			// unless p_isDragging.
			float __finalStep = Mathf.Round(__startingStep);
			
			ChangeCardMinMaxAxisValueForStep(__finalStep);
			
			// The stored finish clears the field when it runs.
			_onStopPlayforwardFinish = () => {
				__stopPlayforwardFinish(__finalStep);
			};

			_mainCardDimensionTweenService.StartNewTween(0.0f,
				1.0f, 1.0f, EaseType.CUBIC_IN_OUT, (float p_value) => {
					float currentStep = __startingStep + (__finalStep - __startingStep) * p_value;

					if (_dataContainerType == DataContainerType.VALUE_OBJECT) {
						SetCardCurrentStepInPeriod(currentStep);
					}
					else if (_dataContainerType == DataContainerType.PAGE_DATA) {
						SetCardCurrentStepInPage(currentStep);
					}

					UpdateCardObjectsRepresentation();

					if (_currentPeriodType == TimePeriodType.ANALYSIS) {
						_frontViewCanvas.SetPeriodSliderValue(GetCardCurrentStepInPeriod() /
						                                      (GetCardTimePeriodData().currentPeriod.endStep -
						                                       GetCardTimePeriodData().currentPeriod.startStep));
					}
					else if (_currentPeriodType == TimePeriodType.TRADING) {
						_frontViewCanvas.SetPeriodSliderValue(GetCardCurrentStepInPeriod() /
						                                      (GetCardTimePeriodData().currentPeriod.endStep -
						                                       GetCardTimePeriodData().currentPeriod.startStep));
					}

					UpdateRulersBenchmarkRiskAndReturnMarkers();
				}, () => {
					_onStopPlayforwardFinish?.Invoke();
				}, TweenLoopType.NONE);

			EnableCardBusinessObjectColliders(false);
		}
		
		
		/// <summary>
		/// Looks for the nearest slider key at step + 2 or below by checking currentKey + 2 for
		/// currentKey from the step down to −2. The first key found is applied over 1 s unless it
		/// is already current. Step 7 with keys {0, 6} applies key 6; step 0 with key {0} applies
		/// key 0.
		/// </summary>
		public void UpdateCardScalingForSliderStep(int p_step)
		{
			if(_canDoDynamicScale) {
				
				int cardSizeDependentKey = 0;
				if (_dataContainerType == DataContainerType.PAGE_DATA) {
					cardSizeDependentKey = UnityEngine.Mathf.FloorToInt(p_step) + GetCardTimePeriodData().currentPeriod.currentPage.startPageStep;
				}
				else { 
					cardSizeDependentKey = UnityEngine.Mathf.FloorToInt(p_step);
				}
				
					for (int currentKey = cardSizeDependentKey  ; currentKey >= -2; currentKey--)
					{ 
						int keyAfterCurrentKey = currentKey + 2;
						if(_dictSliderZoomKeys.ContainsKey(keyAfterCurrentKey))
						{
							if(keyAfterCurrentKey == _sliderCurrentZoomKey)
							{
								break;
							}
							else
							{
								_sliderCurrentZoomKey = keyAfterCurrentKey;
								Vector2 maxScale = _dictSliderZoomKeys[_sliderCurrentZoomKey].minScaling;
								Vector2 minScale = _dictSliderZoomKeys[_sliderCurrentZoomKey].maxScaling;
								if(maxScale != Vector2.zero && minScale != Vector2.zero)
								{									
									float tweenDuration = 1f;
									
									// Cancels the playforward tween before rescaling the card.
									_playforwardTweenService.CancelTween();
									SetCardScaleAndRecalculateObjectsPositions(maxScale, minScale, true, tweenDuration); 
								}
								break;
							} 
							 
						}
					}
				}
		}
		
		public void CancelDynamicScaling()
		{
			_canDoDynamicScale = false;
		}

		#endregion //ProceduralPlayforward

		#region Render

		/// <summary>
		/// Sizes each lateral trigger to 15% of the visible world width and the full height, with
		/// width = orthographic size × aspect × 2; size 5 at 16:9 gives about 17.8 by 10, so
		/// triggers about 2.67 wide. The left trigger's right edge sits 0.2 right of the card's
		/// left edge plus the rulers, the right trigger's left edge 0.2 inside the card's right
		/// edge, both at z −0.11.
		/// </summary>
		private void CalculateLateralTriggersScaleAndPosition() {
			float screenDistance = UnityEngine.Camera.main.orthographicSize * ((float) CameraManager.instance.screenWidth / (float) CameraManager.instance.screenHeight) * 2;
			float screenHeight = screenDistance / ((float) CameraManager.instance.screenWidth / (float) CameraManager.instance.screenHeight);
			Vector3 lateralTriggerOriginalScale = new Vector3(screenDistance * 0.15f, screenHeight,
				_verticalLeftSliderGestureListener.transform.localScale.z);
			Vector3 lateralTriggerOriginalScale2 = new Vector3(screenDistance * 0.15f, screenHeight,
				_verticalRightSliderGestureListener.transform.localScale.z);
			Vector2 minXAndMaxX = GetMainCard().GetBackgroundMinXAndMaxX();
			Vector3 lateralTriggerLeftPosition =
				new Vector3(minXAndMaxX.x + _cardRulers.GetRulersLength() -
				            lateralTriggerOriginalScale.x / 2 + 0.2f, 0.0f, 0.0f);
			Vector3 lateralTriggerRightPosition =
				new Vector3(minXAndMaxX.y + lateralTriggerOriginalScale2.x / 2 - 0.2f, 0.0f, 0.0f);

			_verticalLeftSliderGestureListener.transform.localScale = lateralTriggerOriginalScale;
			_verticalRightSliderGestureListener.transform.localScale = lateralTriggerOriginalScale2;
			_verticalLeftSliderGestureListener.transform.position = new Vector3(lateralTriggerLeftPosition.x,
				lateralTriggerLeftPosition.y, -0.11f);
			_verticalRightSliderGestureListener.transform.position = new Vector3(lateralTriggerRightPosition.x,
				lateralTriggerRightPosition.y, -0.11f);
		}

		#endregion //Render

		public void ReactivatePlayforwardDynamicScaling() {
			_canDoDynamicScale = true;
		}
		
		public bool GetCanDoDynamicScale() {
			return _canDoDynamicScale;
		}

		#region Transitions

		/// <summary>
		/// Cancels the fade and press, then refuses a move to the sandbox from the trading period
		/// unless the backend mode is COMPETE, returning without calling back. Otherwise enters
		/// LEAVING_VIEW, turns triggers and input off, hides the canvas when the next view differs
		/// and runs the per-view change.
		/// </summary>
		public override void ChangeToView(View.ViewType p_nextView, Action p_callbackFinish) {
			StopChangeCardBackgroundWithCircularFade();
			DisableMainCardPress();

			if (p_nextView == View.ViewType.SANDBOX_VIEW && _currentPeriodType == TimePeriodType.TRADING &&
			    BeltatoBackend.instance.CurrentMode != ModeType.COMPETE) {
				return;
			}

			_viewState = FrontViewStateType.LEAVING_VIEW;
			
			EnableLateralTriggersGestures(false);
			EnableMainCardInputs(false);
			DisableMainCardPress();

			if (_currentViewType != p_nextView) {
				_frontViewCanvas.Hide();
			}
			
			switch (p_nextView) {
				case View.ViewType.TIME_PERSPECTIVE_VIEW: {
					ChangeToTimePerspectiveView(p_callbackFinish);

					break;
				}
				case View.ViewType.SANDBOX_VIEW: {
					ChangeToSandboxView(p_callbackFinish);

					break;
				}
				default: {
					p_callbackFinish?.Invoke();
					break;
				}
			}
		}

		/// <summary>
		/// Fades the rulers, hides object texts, raises the trading hint when in trading, clears
		/// card events and the striped background, then calls back at once.
		/// </summary>
		private void ChangeToTimePerspectiveView(Action p_callbackFinish) {
			_cardRulers.FadeOut(0.4f);

			ChangeCardBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType.HIDDEN);
			
			if (_currentPeriodType == TimePeriodType.TRADING) {
				onHintEvent?.Invoke(FrontViewHintEventType.TRADING_ATTEMPT_TO_ENTER_TIME_VIEW);
			}

			ClearCardEvents();

			DisableCardStrippedBackground();
			p_callbackFinish?.Invoke();
		}

		/// <summary>
		/// Clears card events, raises the analysis hint when in analysis, plays the sandbox sound
		/// and calls back.
		/// </summary>
		private void ChangeToSandboxView(Action p_callbackFinish) {
			ClearCardEvents();

			if (_currentPeriodType == TimePeriodType.ANALYSIS) {
				onHintEvent?.Invoke(FrontViewHintEventType.ANALYSIS_ATTEMPT_TO_ENTER_SANDBOX_VIEW);
			}
			
			AudioManager.instance.PlaySandboxChange();
			
			p_callbackFinish?.Invoke();
		}

		/// <summary>
		/// Press-and-hold: each press restarts the 0.25 s timer, and when it fires the circular
		/// fade begins; AUpdate on release and card drags cancel it.
		/// </summary>
		public void AttemptToStartCircularTransitionToSandbox(FingerDownEvent p_fingerDownEvent, Action p_callbackFinish) {
			_isMainCardPressed = true;

			_pressTimerCountNodule?.Cancel();
			_pressTimerCountNodule = Timer.WaitSeconds(_constTimePressToGoToSandbox,
				() => { StartCircularTransitionToSandbox(p_fingerDownEvent, p_callbackFinish); });
		}

		public void CancelCircularTransitionToSandbox(Action p_callbackFinish = null) {
			CancelAttemptToCircularTransitionToSandbox(p_callbackFinish);
		}

		/// <summary>
		/// Fades the card background to the sandbox look from the touched point and fades
		/// portfolio, cash, position and composite index objects out. When the background fade
		/// ends, p_callbackFinish runs and must not be null.
		/// </summary>
		private void StartCircularTransitionToSandbox(FingerDownEvent p_fingerDownEvent, Action p_callbackFinish) {
			Card.CardBackgroundType cardBackgroundType = Card.CardBackgroundType.SANDBOX;
			ScreenRaycastData screenRaycastData = p_fingerDownEvent.Raycast;

			ChangeCardBackgroundWithCircularFade(cardBackgroundType, screenRaycastData.Hit3D.point, () => {
				_isMainCardPressed = false;
				p_callbackFinish.Invoke();
			});
			_isCircularFadeToSandboxStarted = true;

			_changeToSandboxViewTweenService.StartNewTween(1f, 0f, _constTimeCircularFadeToSandbox,
				EaseType.LINEAR, (float p_value) => {
					SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, p_value);
					SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType.CASH, p_value);
					SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType.POSITION, p_value);
					SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, p_value);
				});
		}

		/// <summary>
		/// Always cancels the timer; if the fade had started, it reverts the background and fades
		/// the objects back to full alpha, starting from _changeToSandboxViewTweenProgress.
		/// </summary>
		private void CancelAttemptToCircularTransitionToSandbox(Action p_callbackFinish = null) {
			_pressTimerCountNodule?.Cancel();

			if (!_isCircularFadeToSandboxStarted) {
				return;
			}

			_isCircularFadeToSandboxStarted = false;
			DisableMainCardPress();
			ChangeCardBackgroundWithCircularFade(Card.CardBackgroundType.DEFAULT, Vector3.zero);

			float start = _changeToSandboxViewTweenProgress;
			float goal = 1.0f;

			_changeToSandboxViewTweenService.StartNewTween(start, goal, _constTimeCircularFadeToSandbox,
				EaseType.LINEAR, (float p_value) => {
					SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, p_value);
					SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType.CASH, p_value);
					SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType.POSITION, p_value);
					SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, p_value);

					_changeToSandboxViewTweenProgress = p_value;
				}, () => {
					_changeToSandboxViewTweenProgress = 0.0f;
					p_callbackFinish?.Invoke();
				}, TweenLoopType.NONE);
		}

		/// <summary>
		/// Changes one period boundary and rebuilds both periods: trading always starts at the
		/// analysis end and keeps the analysis frequency, and the trading end stays
		/// DateTime.MaxValue when there is no trading period. An ANALYSIS entry must exist.
		/// Recalculates for trading when the trading end changed, else for analysis.
		/// </summary>
		public void SetPeriodDateByType(TimePerspectiveView.DateType p_dateType, DateTime p_dateTime) {
			DateTime analysisStartDate = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate;
			DateTime analysisEndDate = _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;
			DateTime tradingEndDate = _dictTimePeriods.ContainsKey(TimePeriodType.TRADING)
				? _dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate
				: DateTime.MaxValue;

			switch (p_dateType) {
				case TimePerspectiveView.DateType.ANALYSIS_START: {
					analysisStartDate = p_dateTime;
					break;
				}
				case TimePerspectiveView.DateType.ANALYSIS_END: {
					analysisEndDate = p_dateTime;
					break;
				}
				case TimePerspectiveView.DateType.TRADING_END: {
					tradingEndDate = p_dateTime;
					break;
				}
			}

			AnalysisFrequencyType analysisFrequencyType =
				_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.analysisFrequencyType;

			_dictTimePeriods[TimePeriodType.ANALYSIS].SetCurrentPeriod(analysisStartDate, analysisEndDate,
				TimePeriodType.ANALYSIS,
				analysisFrequencyType);
			if (_dictTimePeriods.ContainsKey(TimePeriodType.TRADING)) {
				_dictTimePeriods[TimePeriodType.TRADING].SetCurrentPeriod(analysisEndDate, tradingEndDate,
					TimePeriodType.TRADING,
					analysisFrequencyType);
			}


			Dictionary<string, DateTime> dictPortfolioIdToEarliestTransactionDate = new Dictionary<string, DateTime>();
			List<Portfolio> allPortfolios =
				GetCardListBusinessObjectByType<Portfolio>(BusinessObject.BusinessObjectType.PORTFOLIO);
			for (int i = 0; i < allPortfolios.Count; i++) {
				dictPortfolioIdToEarliestTransactionDate.Add(allPortfolios[i].GetPortfolioData().id,
					allPortfolios[i].GetPortfolioData().earliestTransactionDate);
			}

			if (p_dateType == TimePerspectiveView.DateType.TRADING_END) {
				_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.TRADING,
					_dictTimePeriods,
					GetCardListDataRequest(),
					() => {
						this.SetCardTimePeriod(_dictTimePeriods[TimePeriodType.TRADING]);
					}, dictPortfolioIdToEarliestTransactionDate);
			}
			else {
				_backendBusinessObjectData.RecalculateBusinessObjectVOs(TimePeriodType.ANALYSIS,
					_dictTimePeriods, GetCardListDataRequest(),
					() => {
						this.SetCardTimePeriod(_dictTimePeriods[TimePeriodType.ANALYSIS]);
					}, dictPortfolioIdToEarliestTransactionDate);
			}

			// This loop reads dictBusinessObjectVO right after the request call returns, not
			// inside its callback.
			foreach (var __objectTypeKeyValuePair in _backendBusinessObjectData.dictBusinessObjectVO) {
				BusinessObject.BusinessObjectType __businessObjectType = __objectTypeKeyValuePair.Key;
				List<object> __positionKeyValuePair = __objectTypeKeyValuePair.Value;
				RecalculateCardBusinessObjectDataForType(__businessObjectType, DataContainerType.VALUE_OBJECT,
					__positionKeyValuePair);
			}

			RecalculateCardConnectorsDataForType(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, null, DataContainerType.VALUE_OBJECT);

			UpdateCardDate(GetCardDate());
			UpdateCardObjectsRepresentation();
		}

		/// <summary>
		/// Starts the camera on the final frame of camera_time_out.
		/// </summary>
		public override void SetCameraToStartPosition() {
			CameraManager.instance.SetAnimationToEndFrame(
				CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_out));
		}
		
		/// <summary>
		/// p_analysisStepDuration holds unless the editor supplies playforwardDuration, which then
		/// replaces it.
		/// </summary>
		public void SetAnalysisPlayforwardStepDuration(float p_analysisStepDuration) {
			_analysisStepDuration = p_analysisStepDuration;

			EditorDataManager.GetField("playforwardDuration", (float p_value) => {
				_analysisStepDuration = p_value;
			});
		}

		/// <summary>
		/// Same rule for the trading step duration.
		/// </summary>
		public void SetTradingPlayforwardStepDuration(float p_tradingStepDuration) {
			_tradingStepDuration = p_tradingStepDuration;

			EditorDataManager.GetField("playforwardDuration", (float p_value) => {
				_tradingStepDuration = p_value;
			});
		}

		#endregion //Transitions

		#region HintEvents

		/// <summary>
		/// Removes every hint subscriber at once.
		/// </summary>
		public override void ClearHintEvent() {
			onHintEvent = null;
		}

		/// <summary>
		/// The date is shown in the canvas text and hidden on the card itself.
		/// </summary>
		private void ShowFrontViewDate() {
			AlbezaDebug.Log(DebugTagType.FRONTVIEW, "ShowFrontViewDate");
			_frontViewCanvas.SetDateTimeTextVisibility(true);
			SetCardDateShowType(Card.DateShowType.HIDDEN);
			_frontViewCanvas.UpdateDateTimeText(GetCardDate().ToString("MMM dd, yyyy"));
		}

		#endregion //HintEvents
	}
}
