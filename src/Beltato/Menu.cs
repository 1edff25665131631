/*
 * Slides a side menu in and out and routes traffic between a header, a body of switchable states
 * and a user panel. Init must run before Show, Hide or SetState: it creates the slide tween,
 * builds the user panel's controller graph and color scheme services, and wires the header and
 * body callbacks. The current mode tab is held in _currentMenuTab and pushed to the header, the
 * body and the menu color scheme whenever it changes. Body clicks and purchase requests are
 * re-raised through onClickTOCElement and onProductPurchase. The USER_PROFILE state opens the user
 * panel over the body instead of switching body states.
 */
namespace Beltato {
    using System;
    using UnityEngine;
    using Albeza;
    using Albeza.TweenService;
    using Optimization.Render;
    using Albeza.Utilities;
    using Hub;
    using Debug = UnityEngine.Debug;

    public class Menu : MonoBehaviour {
		#region Events
		public event Action<TOCVO> onProductPurchase;
		public Action onClickSignOut;
        public EventHandler<OnClickTOCElementArgs> onClickTOCElement;
        #endregion

        #region Editor Fields
        [SerializeField] private MenuHeader _header;
        [SerializeField] private MenuBody _body;
        [SerializeField] private CanvasGroup _canvasGroup;
        #endregion

        #region Fields
        /// <summary>
        /// Starts at COMPETE, which is also the tab the header and body are initialized with.
        /// </summary>
        private ModeType _currentMenuTab = ModeType.COMPETE;
        private ITweenService _animationTweenService;
        private RectTransform _rectTransform;
        [SerializeField] private UserPanelContainer _userPanelContainer;
        [SerializeField] private UserProfileScreenContainer _userProfileScreenContainer;
        private IRefreshButtonController _refreshButtonController;
        private IUserPanelController _userPanelController;
        [SerializeField] private ModeColorSkinSchemeProvider _menuPanelColorSchemeProvider;

        

        private IModeSkinSchemeService _userPanelColorSchemeService;
        private IModeSkinSchemeService _userProfileWindowColorSchemeService;
        private IRenderFrameRateController _renderFrameRateController;
        private IModeSkinSchemeService _menuPanelColorSchemeService;
        [Header("Refresh Button")]
        [SerializeField] private DefaultUIButton _buttonRefresh;
        [SerializeField] private RefreshIconStateSwitcher _refreshIconStateSwitcher;
        #endregion

        #region Properties
        public bool IsShowing { get; private set; }
        #endregion
        #region Public Methods
		public void Init (ISignOutService p_signOutService) {
            // One tween service serves every slide of this menu, which lets StartAnimation cancel
            // a running slide before starting the next.
            _animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            // The menu starts hidden; Show reactivates it.
            gameObject.SetActive(false);
            _rectTransform = GetComponent<RectTransform>();
            RegisterObjectGraph(p_signOutService);
            InitHeader();
            InitBody();

        }

        /// <summary>
        /// Builds the user panel's controllers by hand. The panel controller receives display
        /// updaters for basic and subscription info, a learn-more button, sound settings, a second
        /// refresh button, and a user profile button whose screen has its own slide animation, save
        /// button, info updater and field switcher. It also receives the back and sign-out buttons
        /// and the panel's own slide animation, and each slide animation gets a fresh tween
        /// service.
        /// </summary>
        void RegisterObjectGraph (ISignOutService p_signOutService) {
            _refreshButtonController = new RefreshButtonController(_refreshIconStateSwitcher, DataManager.instance.External, _buttonRefresh);
            _userPanelController = new UserPanelController(new UserSubscriptionInfoDisplayUpdater(new UserBasicInfoDisplayUpdater(BeltatoBackend.instance.UserManager, _userPanelContainer.textUserName, _userPanelContainer.textUserEmail), BeltatoBackend.instance.UserManager, new OfflineSubscriptionValidator(), _userPanelContainer.textBasicSubscription, _userPanelContainer.textPremiumSubscription, _userPanelContainer.textUserSubscriptionEnd, _userPanelContainer.imagePremiumCheckmark, _userPanelContainer.textUserSubscriptionStore, _userPanelContainer.spacingUserSubscriptionStore), new SubscriptionLearnMoreButtonController(_userPanelContainer.buttonLearnMore, _userPanelContainer.spacingLearnMore, BeltatoBackend.instance.UserManager, Backend.Connector.ConnectorManager.Beltato.websiteConnector, new OfflineSubscriptionValidator()), new SoundSettingsController(_userPanelContainer.toggleSoundEffects, AudioManager.instance), new RefreshButtonController(_userPanelContainer.refreshIconStateSwitcher, DataManager.instance.External, _userPanelContainer.buttonRefresh), new UserProfileButtonController(_userPanelContainer.buttonUserProfile, new UserProfileScreenController(_userProfileScreenContainer.canvasGroup, new LeftToRightDisplayAnimationController(_userProfileScreenContainer.screenRectTransformPosition, RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create(), _userProfileScreenContainer.screenWidth, _userProfileScreenContainer.animationDuration), new UserProfileSaveButtonController(_userProfileScreenContainer.saveButton, BeltatoBackend.instance.UserManager, _userProfileScreenContainer.inputBlocker, _userProfileScreenContainer.nameInputField, _userProfileScreenContainer.loginIDInputField, _userProfileScreenContainer.mobileNumberInputField, _userProfileScreenContainer.linkedInProfileInputField, _userProfileScreenContainer.cityInputField, _userProfileScreenContainer.bioInputField), new UserProfileInfoDisplayUpdater(new UserBasicInfoDisplayUpdater(BeltatoBackend.instance.UserManager, _userProfileScreenContainer.nameInputField, _userProfileScreenContainer.loginIDInputField), BeltatoBackend.instance.UserManager, _userProfileScreenContainer.mobileNumberInputField, _userProfileScreenContainer.linkedInProfileInputField, _userProfileScreenContainer.cityInputField, _userProfileScreenContainer.bioInputField), new SelectableSwitcher(new EventSystemFacade(), gameObject.AddComponent<KeyboardInputDetector>(), new ISelectable[] { _userProfileScreenContainer.nameSelectable, _userProfileScreenContainer.loginIDSelectable, _userProfileScreenContainer.mobileNumberSelectable, _userProfileScreenContainer.linkedInProfileSelectable, _userProfileScreenContainer.citySelectable }))), _userPanelContainer.buttonBack, new SignOutButtonController(_userPanelContainer.buttonSignOut, p_signOutService), _userPanelContainer.panelGameObject, new LeftToRightDisplayAnimationController(_userPanelContainer.panelPosition, RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create(), _userPanelContainer.panelWidth, _userPanelContainer.showAnimationDuration));
            // Three color scheme services recolor the user panel, the menu panel and the profile
            // window for a given mode.
            _userPanelColorSchemeService = new ModeColorSkinSchemeService(_userPanelContainer.colorSchemeProvider);
            _menuPanelColorSchemeService = new ModeColorSkinSchemeService(_menuPanelColorSchemeProvider);
            _userProfileWindowColorSchemeService = new ModeColorSkinSchemeService(_userProfileScreenContainer.colorSchemeProvider);
            _renderFrameRateController = RenderFrameRateServiceLocator.instance.renderFrameRateController;
        }

        public void OnUpdate () {
            _body.OnUpdate();
        }

		/// <summary>
		/// Inputs stay disabled during the slide and are re-enabled only in the finish callback, so
		/// the menu can't be clicked mid-animation; p_callbackFinish runs after that.
		/// </summary>
		public void Show (ModeType p_selectedModeType, bool p_immediately, Action p_callbackFinish = null) {
			gameObject.SetActive(true);
			EnableInputs(false);
			IsShowing = true;
            SetMenuTab(p_selectedModeType);
            _refreshButtonController.Enable();
			StartAnimation(true, p_immediately, () => {
				EnableInputs(true);
				p_callbackFinish?.Invoke();
			});
		}

		/// <summary>
		/// The object is deactivated only after the slide-out finishes, so the animation stays
		/// visible; refresh input stops at once, but its animation stops only at the end.
		/// </summary>
		public void Hide (bool p_immediately, Action p_callbackFinish) {
			IsShowing = false;
			EnableInputs(false);
            _refreshButtonController.DisableInput();
            StartAnimation(false, p_immediately, () => {
				gameObject.SetActive(false);
                _refreshButtonController.DisableAnimation();
                p_callbackFinish?.Invoke();
			});
		}

		/// <summary>
		/// USER_PROFILE is not a body state: it locks inputs on the header and the current body
		/// state, then opens the user panel on top, and HandleUserPanelBack restores them. Every
		/// other value goes to the body.
		/// </summary>
		public void SetState (MenuStateType p_menuStates, BaseMenuBodyStateArgs p_args = null) {
            if (p_menuStates == MenuStateType.USER_PROFILE) {
                _header.EnableInputs(false);
                _body.GetState<BaseMenuBodyState>(_body.currentMenuState).EnableInputs(false);
                ShowUserPanel();
            } else {
                _body.SetState(p_menuStates, p_args);
            }
        }

        /// <summary>
        /// Recolors the panel and profile window for the current tab before showing; the -= / +=
        /// pair keeps a single onBack subscription across repeated opens.
        /// </summary>
        void ShowUserPanel() {
            _userPanelColorSchemeService.Apply(_currentMenuTab);
            _userProfileWindowColorSchemeService.Apply(_currentMenuTab);
            _refreshButtonController.DisableInput();
            _userPanelController.Show(_refreshButtonController.DisableAnimation);
            _userPanelController.onBack -= HandleUserPanelBack;
            _userPanelController.onBack += HandleUserPanelBack;
        }
        /// <summary>
        /// Reverses ShowUserPanel: re-enables the header, the current body state and the refresh
        /// button, then hides the panel with no callback.
        /// </summary>
        void HandleUserPanelBack() {
            _header.EnableInputs(true);
            _body.GetState<BaseMenuBodyState>(_body.currentMenuState).EnableInputs(true);
            _refreshButtonController.Enable();
            _userPanelController.Hide(null);
        }

        public T GetState<T> (MenuStateType p_menuState) where T : BaseMenuBodyState  {
			return _body.GetState<T>(p_menuState);
		}

		/// <summary>
		/// Forwards to the loading state, whose Show must have run first, because Show creates the
		/// tween service that UpdateProgress uses.
		/// </summary>
		public void UpdateMenuLoadingProgress (float p_progress) {
			_body.MenuLoading.UpdateProgress(p_progress);
		}
		#endregion

		#region Animation
		/// <summary>
		/// Slides along x between 0 (shown) and minus the menu's width (hidden) over 0.25 with
		/// linear easing. Example: for a width of 400, hide tweens 0 to 1, so x moves from 0 to
		/// -400. Cancelling first means a Show issued during a Hide restarts from the fully hidden
		/// side.
		/// </summary>
		void StartAnimation (bool p_show, bool p_immediately, Action p_callbackFinish) {
			float finalValue = p_show ? 0 : 1;
			_animationTweenService.CancelTween();
			if (p_immediately) {
				// The immediate path jumps to the end position and finishes synchronously.
				_rectTransform.anchoredPosition = new Vector2(-_rectTransform.rect.width * finalValue, _rectTransform.anchoredPosition.y);
				p_callbackFinish?.Invoke();
			} else {
				float initialValue = p_show ? 1 : 0;
				_animationTweenService.StartNewTween(initialValue, finalValue, 0.25f, EaseType.LINEAR, (p_value) => {
					_rectTransform.anchoredPosition = new Vector2(-_rectTransform.rect.width * p_value, _rectTransform.anchoredPosition.y);
				}, p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
			}
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// The user icon opens the user panel through SetState; tab picks in the header go through
		/// ChangeMenuTab.
		/// </summary>
		void InitHeader () {
			_header.onClickUserIcon = () => {
                SetState(MenuStateType.USER_PROFILE);
			};
			_header.onSelectMenuTab = ChangeMenuTab;
			_header.Init(_currentMenuTab);
		}

		/// <summary>
		/// onClickTOCElement is assigned, replacing any earlier handler, while the purchase handler
		/// is removed before being added, so a repeated call keeps one subscription.
		/// </summary>
		void InitBody () {
			_body.Init(_currentMenuTab);
			_body.onClickTOCElement = BodyOnClickTOCElement;
            _body.onProductPurchase -= BodyOnProductPurchase;
            _body.onProductPurchase += BodyOnProductPurchase;
        }

		/// <summary>
		/// Show uses this path, which calls SetMenuTab on the header and body; ChangeMenuTab, used
		/// for header tab picks, calls their ChangeTab instead.
		/// </summary>
		public void SetMenuTab (ModeType p_modeType) {
            SetModeType(p_modeType);
			_header.SetMenuTab(p_modeType);
			_body.SetMenuTab(p_modeType);
		}

		public void ChangeMenuTab (ModeType p_menuTabType) {
            SetModeType(p_menuTabType);
			_header.ChangeTab(_currentMenuTab);
			_body.ChangeTab(_currentMenuTab);
		}

        /// <summary>
        /// The current tab changes here and in no other method, and each change also recolors the
        /// menu panel.
        /// </summary>
        private void SetModeType(ModeType p_modeType) {
            _currentMenuTab = p_modeType;
            _menuPanelColorSchemeService.Apply(_currentMenuTab);
        }

		public void EnableInputs (bool p_value) {
			_canvasGroup.interactable = p_value;
            _renderFrameRateController.ActivateForFrames(30);
		}

		public void SetTOCElementIsValidState (bool p_isValid) {
			_body.SetTOCElementIsValidState(p_isValid);
		}

		/// <summary>
		/// Re-raises the body's click with the original sender unchanged.
		/// </summary>
		void BodyOnClickTOCElement (object p_source, OnClickTOCElementArgs p_args) {
			onClickTOCElement?.Invoke(p_source, p_args);
        }

        void BodyOnProductPurchase (TOCVO p_tocVO) {
            onProductPurchase?.Invoke(p_tocVO);
        }
		#endregion
	}
}
