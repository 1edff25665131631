/*
 * Holds the app-wide managers, services and product sources in one persistent Unity component that
 * is created lazily the first time instance is read. Callers must run Initialize once before using
 * the managers. Initialize builds the update service first, then the input service that subscribes
 * to it, then the remaining managers, and finally hands a list of connection models to the sync
 * service. The product and feature-description objects are each exposed twice, as provider and as
 * bucket, and the same instances go to the sync models. The class also stores the current mode and
 * game, maps strategy types to labels, and handles the quit and forced-update flows.
 */
using Beltato.Backend.Internal;
using UnityEngine;
using Beltato.Static.Popup;
using System.Collections.Generic;
using Beltato.InputHandling;
using Beltato.Models;
using Beltato.Backend.Connector;
using System;

namespace Beltato
{
    /// <summary>
    /// Singleton created when app start running.
    /// Contain all singleton of the app.
    /// </summary>
    public class BeltatoBackend : MonoBehaviour
    {
        #region Managers

        public CompeteManager CompeteManager;
        public IAPManager InAppPurchaseManager;
        public UserManager UserManager;
        public TOCDataService TOCDataService;
        public FileStreamManager FileStreamManager;
        public SyncDataService SyncDataService;
        #endregion

        #region Help Services

        public InputService inputService;
        /// <summary>
        /// Contain list of all subscribers to Update() on this app.
        /// </summary>
        public UpdateService updateService;
        #endregion

        #region Products
        /// <summary>
        /// Set only in Initialize. productsProvider and productsBucket refer to one object, and the
        /// two feature-description properties likewise share one object.
        /// </summary>
        public IIAPProductsProvider productsProvider { get; private set; }
        public IIAPProductsBucket productsBucket { get; private set; }
        public IIAPFeatureDescriptionProvider featureDescriptionProvider { get; private set; }
        public IIAPFeatureDescriptionBucket featureDescriptionBucket { get; private set; }
        #endregion

        /// <summary>
        /// Returns the day picked on the date selection canvas when that canvas is enabled and the
        /// user is a tester. Otherwise it returns the machine's local time.
        /// </summary>
        public DateTime CurrentDate
        {
            get
            {
                if ((CanvasSelectionDate.isEnabled != false) && (CanvasSelectionDate.instance.IsTester() == true))
                    return CanvasSelectionDate.instance.currentDay;
                else
                    return DateTime.Now;
            }
        }

        public ModeType CurrentMode { get; private set; }
        public GameInfo CurrentGame { get; private set; }
        /// <summary>
        /// Singleton of the all app can only run once.
        /// </summary>
        private static BeltatoBackend _instance;
        /// <summary>
        /// Unity's null check also treats a destroyed component as null, so a fresh GameObject is
        /// built in that case too. DontDestroyOnLoad keeps it across scene loads. The getter does
        /// not call Initialize, so the managers stay null until someone does.
        /// </summary>
        public static BeltatoBackend instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject g = new GameObject("Beltato");
                    _instance = g.AddComponent(typeof(BeltatoBackend)) as BeltatoBackend;
                    DontDestroyOnLoad(g);
                }
                return _instance;
            }
        }

        public void Initialize()
        {
            // Initialize the backend
            CompeteManager = new CompeteManager();
            //Assign a game object
            updateService = new GameObject("UpdateService", typeof(UpdateService)).GetComponent<UpdateService>();
            updateService.Initialize();

            // The update service must already exist and be initialized here, because
            // InitializeInputHandler subscribes the input service to it.
            InitializeInputHandler();

            InAppPurchaseManager = new IAPManager(null);
            UserManager = new UserManager();            
            FileStreamManager = new FileStreamManager();

            TOCDataService = new TOCDataService();

            // One object acts as both provider and bucket and is also passed to
            // ServerInitializeProductsModel below, so all three views see the same instance.
            ServerProductsProvider _serverProductsProvider = new ServerProductsProvider();
            productsProvider = _serverProductsProvider;
            productsBucket = _serverProductsProvider;

            IAPFeaturesDescriptionProvider _iapFeaturesDescriptionProvider = new IAPFeaturesDescriptionProvider();
            featureDescriptionProvider = _iapFeaturesDescriptionProvider;
            featureDescriptionBucket = _iapFeaturesDescriptionProvider;

            SyncDataService = new SyncDataService();
            // The product and feature-description models receive the instances exposed above, each
            // paired with a new connector of its own.
            SyncDataService.AInitialize(new List<ConnectionModel>()
            {
                new TOCModel(),
                new ExperienceSpaceModel(),
                new SecuritySimulateModel(),
                new ServerInitializeProductsModel(_serverProductsProvider,new ProductConnector()),
                new IAPFeaturesDescriptionModel(_iapFeaturesDescriptionProvider,new IAPFeatureDescriptionConnector()),
                new IAPPremiumFeaturesModel(),
                new UserManagerModel()
            });
        }

        private void InitializeInputHandler()
        {
            inputService = new InputService();
            // Once subscribed, the update service calls the input service's AUpdate on every
            // frame.
            updateService.Subscribe(inputService);
            GlobalAppBindings();
        }

        /// <summary>
        /// Only the macOS standalone player gets a binding here. On other platforms this adds
        /// nothing.
        /// </summary>
        private void GlobalAppBindings()
        {
            //If the game currently running on Mac
            if (Application.platform == RuntimePlatform.OSXPlayer)
            {
                //ESCAPE FROM FULLSCREEN MODE
                inputService.BindAction("ExitFullScreen", delegate ()
                {
                    // Escape leaves full screen and does nothing while already windowed.
                    if (Screen.fullScreen == true)
                        Screen.fullScreen = false;
                }, KeyCode.Escape);
            }
        }

        /// <summary>
        /// This is the only place CurrentMode and CurrentGame change. Both are stored as given.
        /// </summary>
        public void SetCurrentGameInfo(ModeType p_modeType, GameInfo p_modeInfo)
        {
            CurrentMode = p_modeType;
            CurrentGame = p_modeInfo;
        }

        /// <summary>
        /// Returns the display label of a strategy. Any value not listed gives an empty string.
        /// </summary>
        public static string GetStrategyName(StrategyType p_strategyType)
        {
            switch (p_strategyType)
            {
                case StrategyType.BASIC_KNOWLEDGE: return "Basic Knowledge";
                case StrategyType.AD_HOC: return "Freeform";
                case StrategyType.MOMENTUM: return "Momentum";
                case StrategyType.PAIRS_TRADING: return "Pairs Trading";
                case StrategyType.VALUE_INVESTING: return "Value Investing";
                case StrategyType.ACCRUAL: return "Accrual";
                case StrategyType.F_SCORE: return "F Score";
                default: return "";
            }
        }
        
        /// <summary>
        /// Uses the same mapping as GetStrategyName, except that PAIRS_TRADING gives "Pairs" and
        /// VALUE_INVESTING gives "Value". Unlisted values give an empty string.
        /// </summary>
        public static string GetSubPortfolioName(StrategyType p_strategyType)
        {
            switch (p_strategyType)
            {
                case StrategyType.BASIC_KNOWLEDGE: return "Basic Knowledge";
                case StrategyType.AD_HOC: return "Freeform";
                case StrategyType.MOMENTUM: return "Momentum";
                case StrategyType.PAIRS_TRADING: return "Pairs";
                case StrategyType.VALUE_INVESTING: return "Value";
                case StrategyType.ACCRUAL: return "Accrual";
                case StrategyType.F_SCORE: return "F Score";
                default: return "";
            }
        }

        public void ForceAppUpdate()
        {
            // Shows a version-mismatch prompt with two callbacks. One only quits the app; the
            // other opens the installer download page and then quits. Either choice ends the app.
            AskPopup.Instance.Show(
                new AskPopupOpenOptions(AskType.CURRENT_BELTATO_VERSION_INCORRECT
                    ,() => { Application.Quit(); }),
                () => { Application.OpenURL("https://downloads.example/App_Setup.exe"); Application.Quit(); });
        }

        #region Garbage Collector

        private void OnApplicationQuit()
        {
            // Forces a full collection and blocks until pending finalizers have run before the app
            // exits.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        #endregion
    }
}
