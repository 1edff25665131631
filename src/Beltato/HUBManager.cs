/*
 * Sets up and runs the hub's slide-out menu. Initialize builds the subscription screen's
 * controller graph, initializes and shows the menu, sets the show/hide buttons and the menu button
 * color, shows the game placeholder and wires the buttons. Afterwards the class mostly forwards
 * calls to the Menu, keeping exactly one of the show and hide buttons active. Table-of-contents
 * clicks from the menu are routed by validity and lock state either to outside listeners or to the
 * subscription screen. That screen opens only when the backend's product bucket has products;
 * otherwise a region error is shown.
 */
#region Includes

using System;
using Beltato.Backend.Connector;
using Beltato.Hub;
using Beltato.Optimization.Render;
using Beltato.Static.Popup;
using UnityEngine;
using UnityEngine.UI;
using Albeza.Utilities;

#endregion

namespace Beltato
{
    public class HUBManager : MonoBehaviour
    {
        #region Public vars
        /// <summary>
        /// Raised before the menu starts showing, both in ShowMenu and during initialization.
        /// callbackHideMenu, by contrast, fires only after the hide finishes.
        /// </summary>
        public Action callbackShowMenu;
        public Action callbackHideMenu;
        public Action onClickSignOut;
        /// <summary>
        /// Receives clicks on TOC elements that are valid and unlocked. Invalid elements go to
        /// onClickInvalidTOCElement with their mode instead.
        /// </summary>
        public EventHandler<OnClickTOCElementArgs> onClickTOCElement;
        public Action<ModeType> onClickInvalidTOCElement;

        #endregion

        #region Private vars

        [SerializeField]
        private Canvas _canvas;

        [SerializeField]
        private Button _buttonShowMenu;

        [SerializeField]
        private Button _buttonHideMenu;

        [SerializeField] 
        private Image _imagePlaceholderGame;

        [SerializeField]
        private Menu _menu;

        [SerializeField]
        private SubscriptionScreenContainer _subscriptionScreenContainer;
        
        private ISubscriptionScreenController _subscriptionScreenController;

        /// <summary>
        /// Looked up on the PopupManager singleton at each access rather than stored.
        /// </summary>
        private PremiumFeaturePopup premiumFeaturePopup => PopupManager.instance.premiumFeaturePopup;
        
        #endregion
        
        #region Public properties

        public Menu menu
        {
            get
            {
                return _menu;
            }
        }

        #endregion
        
        #region Public methods

        public void Initialize(ModeType p_initialMode, IGameStateController p_gameStateController, ISignOutService p_signOutService)
        {
            // Built first so the subscription screen controller exists before any menu event or
            // HideMenu call can reach it.
            RegisterObjectGraph(p_gameStateController, p_signOutService);
            
            InitMenu(p_signOutService);
            // The show and hide buttons start in their post-show state, matching the menu being
            // shown during InitMenu.
            _buttonHideMenu.gameObject.SetActive(true);
            _buttonShowMenu.gameObject.SetActive(false);
            SetMenuButtonColorForMode(p_initialMode);

            ShowPlaceholder(true);
            
            ListenButtonEvents();

            InitializeSubscriptionPopup();
        }
        
        private void RegisterObjectGraph(IGameStateController p_gameStateController, ISignOutService p_signOutService)
        {
            // One products creator instance is shared by the screen controller and the purchase
            // controller, so both work on the same set of created products.
            ISubscriptionProductsCreator subscriptionProductsCreator = new SubscriptionProductsCreator(
                new SubscriptionProductFactory(
                    _subscriptionScreenContainer.prefabSubscriptionProduct,
                    _subscriptionScreenContainer.parentProducts),
                BeltatoBackend.instance.productsProvider, new ServerSubscriptionPricingStrategy());

            // Combines several parts into one controller: the left-to-right slide animation, a
            // banner, description text, the product list, purchase handling, the premium button,
            // and a combined color and sprite skin service. The hub only shows, hides and feeds
            // TOC info to this controller.
            _subscriptionScreenController = new SubscriptionScreenController(_subscriptionScreenContainer.canvasGroup,
                new MenuSubscriptionScreenAnimationController(
                    new LeftToRightDisplayAnimationController(
                        _subscriptionScreenContainer.screenRectTransformPosition,
                        RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create(),
                        _subscriptionScreenContainer.screenWidth,
                        _subscriptionScreenContainer.animationDuration),
                _subscriptionScreenContainer.canvasGroup), 
                _subscriptionScreenContainer.verticalLayout, 
                new SubscriptionScreenBannerController(_subscriptionScreenContainer.bannerInfoProvider, BeltatoBackend.instance.featureDescriptionProvider, _subscriptionScreenContainer.gameObjectBannerParent, _subscriptionScreenContainer.gameObjectBannerSpacing, _subscriptionScreenContainer.imageBannerIcon, _subscriptionScreenContainer.textBannerHeader, _subscriptionScreenContainer.textBannerBody, _subscriptionScreenContainer.verticalLayoutBanner),
                new SubscriptionScreenDescriptionController(BeltatoBackend.instance.featureDescriptionProvider, _subscriptionScreenContainer.textFeatureDescription),
                subscriptionProductsCreator,
                new ServerSubscriptionPurchaseController(subscriptionProductsCreator, Beltato.Backend.Connector.ConnectorManager.Beltato.websiteConnector, BeltatoBackend.instance.UserManager, 
                new SignOutService(ConnectorManager.BeltatoAPI, BeltatoBackend.instance.UserManager, BeltatoBackend.instance.InAppPurchaseManager, BeltatoBackend.instance.CompeteManager, DataManager.instance.External, DataManager.instance.External, p_gameStateController, new Albeza.Utilities.SceneService(), BeltatoBackend.instance.featureDescriptionBucket, BeltatoBackend.instance.productsBucket)), 
                new PremiumSubscriptionButtonController(_subscriptionScreenContainer.buttonPremiumSubscription, BeltatoBackend.instance.UserManager, Beltato.Backend.Connector.ConnectorManager.Beltato.websiteConnector),
                new CompositeModeSkinSchemeService(
                    new ModeColorSkinSchemeService(_subscriptionScreenContainer.colorSchemeProvider),
                    new ModeSpriteSkinSchemeService(_subscriptionScreenContainer.spriteSchemeProvider)));
        }

        public void OnUpdate()
        {
            _menu.OnUpdate();
        }

        public bool IsPlaceholderActive()
        {
            return _imagePlaceholderGame.gameObject.activeSelf;
        }
        
        public void ShowPlaceholder(bool p_value)
        {
            _imagePlaceholderGame.gameObject.SetActive(p_value);
        }

        public void SetMenuState(MenuStateType p_menuState, BaseMenuBodyStateArgs p_args)
        {
            _menu.SetState(p_menuState, p_args);
        }

        public T GetMenuState<T>(MenuStateType p_menuState) where T : BaseMenuBodyState
        {
            return _menu.GetState<T>(p_menuState);
        }

        public void UpdateMenuLoadingProgress(float p_progress)
        {
            _menu.UpdateMenuLoadingProgress(p_progress);
        }
        
        public bool IsShowingMenu()
        {
            return _menu.IsShowing;
        }

        /// <summary>
        /// Hides the subscription screen together with the menu. callbackHideMenu and then the
        /// caller's callback run only once the menu's hide completes.
        /// </summary>
        public void HideMenu(Action p_callbackFinish = null)
        {
            _buttonHideMenu.gameObject.SetActive(false);
            _buttonShowMenu.gameObject.SetActive(true);

            _subscriptionScreenController.Hide();
            _menu.Hide(false, () =>
                {
                    callbackHideMenu?.Invoke();
                    p_callbackFinish?.Invoke();
                });
        }

        public void ShowMenu(Action p_callbackFinish = null)
        {
            _buttonShowMenu.gameObject.SetActive(false);
            _buttonHideMenu.gameObject.SetActive(true);

            callbackShowMenu?.Invoke();
            // Opens on the backend's current mode, not on the mode last used for the button color.
            _menu.Show(BeltatoBackend.instance.CurrentMode, false, p_callbackFinish);
        }
        
        private void SetMenuButtonColorForMode(ModeType p_modeType)
        {
            _buttonShowMenu.image.color = Colors.ui_header_button(p_modeType);
        }

        public void SetTOCElementIsValidState(bool p_isValid)
        {
            _menu.SetTOCElementIsValidState(p_isValid);
        }

        public void EnableMenuInputs(bool p_value)
        {
            _menu.EnableInputs(p_value);
        }

        #endregion

        #region Private methods

        private void ListenButtonEvents()
        {
            // Each button hides itself and shows the other, so the pair acts as a single toggle.
            _buttonHideMenu.onClick.AddListener(() => { HideMenu();});
            _buttonShowMenu.onClick.AddListener(() => { ShowMenu();});
        }

        private void InitMenu(ISignOutService p_signOutService)
        {
            _menu.Init(p_signOutService);
            callbackShowMenu?.Invoke();
            // During initialization the menu opens on COMPETE whatever initial mode was passed;
            // only the menu button color uses p_initialMode.
            _menu.Show(ModeType.COMPETE, true);
            _menu.onClickSignOut = () => { onClickSignOut?.Invoke(); };
            _menu.onClickTOCElement = OnClickTOCElement;
            // Removing the handler before adding it keeps a single subscription if InitMenu runs
            // more than once.
            _menu.onProductPurchase -= WindowsShowHideSubscriptionScreen;
            _menu.onProductPurchase += WindowsShowHideSubscriptionScreen;
        }

        private void OnClickTOCElement(object p_source, OnClickTOCElementArgs p_args)
        {
            // The button color follows the clicked element's mode in every case, even when the
            // click leads nowhere else.
            SetMenuButtonColorForMode(p_args.modeType);

            BaseTOCElement tocElement = p_source as BaseTOCElement;
            // Checked in order: invalid elements report their mode, unlocked elements pass
            // through, and locked parents open the subscription screen. A locked element that is
            // not a parent does nothing beyond the color change.
            if(!tocElement.Data.isValid)
            {
                onClickInvalidTOCElement?.Invoke(p_args.modeType);
            }
            else if (!tocElement.Data.isLocked)
            {
                onClickTOCElement?.Invoke(p_source, p_args);
            } 
            else if(tocElement.Data.isParent)
            {
                DefaultTOCElementData defaultTocElementData = tocElement.Data as DefaultTOCElementData;
                WindowsShowHideSubscriptionScreen(defaultTocElementData.tocVO);
            }
        }

        private void ShowHideSubscriptionScreen(TOCVO p_tocVO)
        {
            // A second request while the screen already shows the same info closes it, so the same
            // TOC entry toggles the screen open and shut.
            if (!_subscriptionScreenController.IsShowingWithSameInfo(p_tocVO))
            {
                _subscriptionScreenController.SetInfo(p_tocVO);
                _subscriptionScreenController.SetMode(p_tocVO.mode);
                _subscriptionScreenController.Show();
            }
            else
            {
                _subscriptionScreenController.Hide();
            }
        }
        
        private void WindowsShowHideSubscriptionScreen(TOCVO p_tocVO)
        {
            // With no products in the bucket the screen is not opened, and the region error popup
            // is shown instead.
            if (BeltatoBackend.instance.productsBucket.IsEmpty())
            {
                ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.SUBSCRIPTION_REGION_NOT_AVAILABLE));
                return;
            }
            
            ShowHideSubscriptionScreen(p_tocVO);
        }

        private void InitializeSubscriptionPopup()
        {
            // Prepares the shared popup's tween service and button listeners; it is called from
            // Initialize.
            premiumFeaturePopup.AInitialize();
        }
        
        #endregion
    }
}
