/*
 * Runs xUnit tests against hub and menu screens that are built in an engine created for each test,
 * driving them through the same calls the scenes make and checking what they show. Tests that need
 * the sandbox popup or the subscription screen first call Start, which builds the render tween
 * services those objects rely on. Tests that talk to a game server start one on a local port and
 * point the backend at it before initialising it. Asynchronous results arrive only as the engine
 * runs frames, so every wait goes through TestSupport.RunUntil. Menu tests fill a PoolManager with
 * a single prefab row before the menu is built, because the menu's rows are taken from that pool.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Albeza.Utilities.Unity;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;
using Beltato.Hub;
using Beltato.Optimization.Render;
using Beltato.Static;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Beltato.Tests
{
    public class HubTests
    {
        /// <summary>A fresh engine and the tween services that StarterScene.SceneAwake builds.</summary>
        private static void Start()
        {
            TestSupport.FreshEngine();
            // One controller is passed to both the tween factory and the locator, so tweens made
            // later and the locator act on the same frame-rate state.
            var __frameRateController = new RenderFrameRateController(new OnDemandRenderingService(), new FrameRateService(), new Albeza.TimerService.TimerService());
            // The locator is not kept in a variable. The subscription test reads it back through
            // RenderFrameRateServiceLocator.instance, so building it here is what makes that
            // instance available.
            new RenderFrameRateServiceLocator(new RenderFrameRateTweenServiceFactory(__frameRateController), __frameRateController);
        }

        [Fact]
        public void TheSandboxHintLeftOnDontShowIsNotShownAgain()
        {
            Start();
            FrontViewCanvas __canvas = EngineLoop.CreateSceneObject<FrontViewCanvas>();
            SandboxCheckPopup __popup = __canvas.GetComponentInChildren<SandboxCheckPopup>(true);
            // The OK button is found by its child name. If the prefab renames that child, Find
            // returns null and the test fails on GetComponent.
            Button __buttonOK = __popup.transform.Find("_buttonOK").GetComponent<Button>();
            // Counts how many times the enter callback runs. It should be 1 after the first call
            // and 2 after the second.
            int __entered = 0;

            // First time: the hint opens with its 'don't show again' box ticked, and the sandbox waits for OK.
            __canvas.ShowSandboxCheckPopup(() => __entered++);
            Assert.True(__popup.gameObject.activeSelf);
            Assert.True(__popup.transform.Find("_checkToggle").GetComponent<Toggle>().isOn);
            // OK cannot be clicked as soon as the popup opens. The loop runs frames until the
            // button becomes interactable, and clicking earlier would test nothing.
            TestSupport.RunUntil(() => __buttonOK.interactable);
            __buttonOK.onClick.Invoke();
            // The callback does not run synchronously on the click, so frames are run until the
            // counter reaches 1.
            TestSupport.RunUntil(() => __entered == 1);
            Assert.False(__popup.gameObject.activeSelf);

            // Second time: not shown, the sandbox is entered at once.
            __canvas.ShowSandboxCheckPopup(() => __entered++);
            // No RunUntil is used here. When the hint is suppressed, the callback has already run
            // by the time ShowSandboxCheckPopup returns.
            Assert.Equal(2, __entered);
            Assert.False(__popup.gameObject.activeSelf);
        }

        [Fact]
        public void TheSubscriptionScreenListsTheProductsItIsGivenCheapestPerMonthLast()
        {
            Start();
            // Initialize must come before the buckets below are filled, so that the providers the
            // screen reads see these entries.
            BeltatoBackend.instance.Initialize();
            BeltatoBackend __backend = BeltatoBackend.instance;
            __backend.featureDescriptionBucket.Add(new List<IAPFeatureDescriptionData> { new IAPFeatureDescriptionData { featureID = "default", description = "All lessons" } });
            // The yearly plan is 60 with a discount of 12, which gives 48 a year, or 4 a month.
            __backend.productsBucket.Add(new IAPConnector.StoreSpecificDefinition { storeIndependentID = "yearly", label = "Yearly", localizedPrice = 60, discount = 12, isoCurrencyCode = "USD", subscriptionPeriod = SubscriptionPeriodType.YEARLY, interval = 1 });
            // The quarterly plan is 27 for an interval of 3 months, which gives 9 a month.
            __backend.productsBucket.Add(new IAPConnector.StoreSpecificDefinition { storeIndependentID = "quarterly", label = "Quarterly", localizedPrice = 27, isoCurrencyCode = "USD", subscriptionPeriod = SubscriptionPeriodType.MONTHLY, interval = 3 });

            // The screen's object graph as HUBManager.RegisterObjectGraph builds it (600: the screen's width).
            SubscriptionScreenContainer __c = EngineLoop.CreateSceneObject<SubscriptionScreenContainer>();
            // The same creator is given both to the screen and to the purchase controller, so both
            // work on the one list of product views checked below.
            var __creator = new SubscriptionProductsCreator(new SubscriptionProductFactory(__c.prefabSubscriptionProduct, __c.parentProducts), __backend.productsProvider, new ServerSubscriptionPricingStrategy());
            var __screen = new SubscriptionScreenController(__c.canvasGroup,
                new MenuSubscriptionScreenAnimationController(new LeftToRightDisplayAnimationController(__c.screenRectTransformPosition, RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create(), 600f, __c.animationDuration), __c.canvasGroup),
                __c.verticalLayout,
                new SubscriptionScreenBannerController(__c.bannerInfoProvider, __backend.featureDescriptionProvider, __c.gameObjectBannerParent, __c.gameObjectBannerSpacing, __c.imageBannerIcon, __c.textBannerHeader, __c.textBannerBody, __c.verticalLayoutBanner),
                new SubscriptionScreenDescriptionController(__backend.featureDescriptionProvider, __c.textFeatureDescription),
                __creator,
                new ServerSubscriptionPurchaseController(__creator, __backend.InAppPurchaseManager, __backend.UserManager, null),
                new PremiumSubscriptionButtonController(__c.buttonPremiumSubscription, __backend.UserManager, ConnectorManager.Beltato.websiteConnector),
                new CompositeModeSkinSchemeService(new ModeColorSkinSchemeService(__c.colorSchemeProvider), new ModeSpriteSkinSchemeService(__c.spriteSchemeProvider)));

            __screen.SetMode(ModeType.LEARN);
            __screen.Show();

            Assert.True(__screen.isShowing);
            // Two products are expected, one for each definition added to productsBucket.
            Assert.Equal(2, __creator.products.Length);
            var __views = (SubscriptionProductView)__creator.products[0];
            var __last = (SubscriptionProductView)__creator.products[1];
            // The factory puts each created view under parentProducts, the parent taken from the
            // container.
            Assert.Same(__c.parentProducts, __views.transform.parent);
            // 27 for 3 months is 9 a month; 60 less 12 for a year is 4 a month, the best value.
            Assert.Equal("QUARTERLY", __views.transform.Find("_textButton").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal("YEARLY", __last.transform.Find("_textButton").GetComponent<TMPro.TextMeshProUGUI>().text);
            // The best-value marker is shown on the cheapest-per-month plan only. That plan is the
            // last one listed, so the first view's marker stays hidden.
            Assert.False(__views.transform.Find("_bestValueDisplay").gameObject.activeSelf);
            Assert.True(__last.transform.Find("_bestValueDisplay").gameObject.activeSelf);
        }

        // A scene that reads the external data manager before the start has made the data manager (the tutorial's hints):
        // it gets the data manager's own, which loads the shipped database's hints.
        [Fact]
        public void TheExternalDataManagerReadBeforeTheDataManagerIsMadeLoadsTheHints()
        {
            TestSupport.FreshEngine();
            // Builds the streaming-assets database and then encrypts the file onto its own path,
            // so later reads find the encrypted file where the plain one was.
            Assert.Equal("", LocalConnector.CreateStreamingAssetsDB());
            SecureFile.Encrypt(DatabaseUtils.DB_STREAMING_ASSETS, DatabaseUtils.DB_STREAMING_ASSETS);

            Dictionary<string, HintVO> __hints = null;
            // The hints arrive through a callback for region "NA". Until frames run, the variable
            // stays null, which is why the loop below waits on it.
            ExternalDataManager.instance.LoadAllHints("NA", p_hints => __hints = p_hints);
            TestSupport.RunUntil(() => __hints != null);

            // Confirms that the instance reached through ExternalDataManager.instance is the same
            // object DataManager exposes as External.
            Assert.Same(DataManager.instance.External, ExternalDataManager.instance);
            // The expected text is read from the database by the same state and region. The test
            // therefore follows whatever that database holds instead of a fixed string.
            Assert.Equal(TestSupport.Scalar("SELECT standaloneText FROM Hint WHERE state = @state AND region = @region", ("@state", "PAIR_TRANSACTION_TIP"), ("@region", "NA")), __hints["PAIR_TRANSACTION_TIP"].hintText);
        }

        [Fact]
        public void ASingleMonthPlanIsListedByItsMonthlyPriceAndTheCheapestPerMonthIsTheBestValue()
        {
            Start();
            BeltatoBackend.instance.Initialize();
            BeltatoBackend __backend = BeltatoBackend.instance;
            // This yearly plan has no discount, so it costs 60 a year, or 5 a month.
            __backend.productsBucket.Add(new IAPConnector.StoreSpecificDefinition { storeIndependentID = "yearly", label = "Yearly", localizedPrice = 60, isoCurrencyCode = "USD", subscriptionPeriod = SubscriptionPeriodType.YEARLY, interval = 1 });
            // The monthly plan has an interval of 1, so its monthly price is its full price of 10.
            __backend.productsBucket.Add(new IAPConnector.StoreSpecificDefinition { storeIndependentID = "monthly", label = "Monthly", localizedPrice = 10, isoCurrencyCode = "USD", subscriptionPeriod = SubscriptionPeriodType.MONTHLY, interval = 1 });
            SubscriptionScreenContainer __c = EngineLoop.CreateSceneObject<SubscriptionScreenContainer>();
            var __creator = new SubscriptionProductsCreator(new SubscriptionProductFactory(__c.prefabSubscriptionProduct, __c.parentProducts), __backend.productsProvider, new ServerSubscriptionPricingStrategy());

            // No screen is built in this test. CreateProducts is called directly, which shows the
            // ordering and marker come from the creator and its pricing strategy alone.
            __creator.CreateProducts();

            // 10 a month for the month, 60 for a year is 5 a month: the year is listed last, as the best value.
            var __first = (SubscriptionProductView)__creator.products[0];
            var __last = (SubscriptionProductView)__creator.products[1];
            Assert.Equal("MONTHLY", __first.transform.Find("_textButton").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Equal("YEARLY", __last.transform.Find("_textButton").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.False(__first.transform.Find("_bestValueDisplay").gameObject.activeSelf);
            Assert.True(__last.transform.Find("_bestValueDisplay").gameObject.activeSelf);
        }

        [Fact]
        public void TheMenuLocksATOCItemWhosePremiumFeatureIsNotHeld()
        {
            TestSupport.FreshEngine();
            Assert.Equal("", LocalConnector.CreateStreamingAssetsDB());
            SecureFile.Encrypt(DatabaseUtils.DB_STREAMING_ASSETS, DatabaseUtils.DB_STREAMING_ASSETS);
            // Binding to port 0 makes the system choose a free port. The listener is stopped
            // straight after, so the game server can bind that port.
            var __freePort = new TcpListener(IPAddress.Loopback, 0);
            __freePort.Start();
            int __port = ((IPEndPoint)__freePort.LocalEndpoint).Port;
            __freePort.Stop();
            // The server URL is set before the backend's Initialize call below, so the backend's
            // requests go to the local server started on that port.
            Environment.SetEnvironmentVariable(EnvironmentVariables.SERVER_URL_VARIABLE, "http://127.0.0.1:" + __port);
            // The using declaration disposes the server when the test ends.
            using var __server = Beltato.GameServer.GameServerHost.Start(__port, null);
            BeltatoBackend.instance.Initialize();
            // DataManager is created and initialised here, after the backend, as the menu below
            // reads its data.
            new GameObject("DataManager", typeof(DataManager)).GetComponent<DataManager>().AInitialize();
            UserManager __users = BeltatoBackend.instance.UserManager;
            RegisterResponse? __registered = null;
            // Registration must finish before login, so each step waits for its callback before
            // the next starts.
            __users.RegisterWithEmail("ana@example.com", "Ana", "Lima", "Secret123", p_response => __registered = p_response);
            TestSupport.RunUntil(() => __registered != null);
            OnLogInFinishEventArgs __loggedIn = null;
            __users.LogInWithEmail("ana@example.com", "Secret123", p_args => __loggedIn = p_args);
            TestSupport.RunUntil(() => __loggedIn != null);
            // The logged-in user's region is checked before the menu is built, since the menu rows
            // are expected for that region.
            Assert.Equal("NA", __users.User.region);

            // The scene's pool of Simulate rows: a prefab of the game's own row, with the SMALL icon settings that its scene sets.
            SimulateTOCElement __prefab = EngineLoop.CreateSceneObject<SimulateTOCElement>();
            __prefab.gameObject.AddComponent<VerticalLayoutGroup>();
            RectTransform __text = new GameObject("text", typeof(RectTransform)).GetComponent<RectTransform>();
            // Writes BaseTOCElement's private _listIconSettingsData field by reflection. If that
            // field is renamed, GetField returns null and SetValue throws.
            typeof(BaseTOCElement).GetField("_listIconSettingsData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(__prefab,
                new List<BaseTOCElement.IconSettingsData> { new BaseTOCElement.IconSettingsData { iconSettings = BaseTOCElement.IconSettingsType.SMALL, iconTransform = __text, textTransform = __text } });
            PoolManager __pool = EngineLoop.CreateSceneObject<PoolManager>();
            // The pool holds a single type, the Simulate row, buffered with one copy of the
            // prefab.
            __pool.poolData = new List<PoolManager.PoolData> { new PoolManager.PoolData { type = PoolManager.PoolType.TOC_ELEMENT_SIMULATE, prefabObject = __prefab.gameObject, buffer = 1 } };
            // PoolManager.Instance is only set once frames have run, and the menu needs the pool
            // before SetMenuTab takes rows from it.
            TestSupport.RunUntil(() => PoolManager.Instance != null);

            MenuTOCState __toc = EngineLoop.CreateSceneObject<MenuTOCState>();
            // Init is called once with the mode. SetMenuTab is then called each time the rows need
            // to be rebuilt.
            __toc.Init(ModeType.SIMULATE);

            // Not held: the dump's row 4 is listed (it has a product to sell), locked and drawn in the locked colour.
            __toc.SetMenuTab(ModeType.SIMULATE);
            SimulateTOCElement __row = Assert.Single(__toc.GetComponentsInChildren<SimulateTOCElement>());
            Assert.Equal("Momentum simulation", __row.Data.textMessage);
            Assert.True(__row.Data.isLocked);
            Assert.Equal(Colors.ui_body_element_text_locked(false), __row.transform.Find("_textMessage").GetComponent<Text>().color);

            // Held: a granted product, fetched by the game's premium-feature refresh, unlocks the same row.
            __server.GrantForTest("ana@example.com", "1", DateTime.Today.AddDays(30));
            bool __refreshed = false;
            // Only the success callback is supplied. The wait ends when the refresh reports that
            // it is done.
            BeltatoBackend.instance.InAppPurchaseManager.StartRefresh("ana@example.com", null, () => __refreshed = true, null);
            TestSupport.RunUntil(() => __refreshed);
            // The tab is set again so the rows are rebuilt from the refreshed premium state.
            // Assert.Single checks that the rebuild leaves one row, not two.
            __toc.SetMenuTab(ModeType.SIMULATE);
            __row = Assert.Single(__toc.GetComponentsInChildren<SimulateTOCElement>());
            Assert.False(__row.Data.isLocked);
            Assert.Equal(Colors.ui_body_element_text(ModeType.SIMULATE, false), __row.transform.Find("_textMessage").GetComponent<Text>().color);
        }

        // The Compete tab after entering the competition (the viewer caches the entrance page): the first load lists the master;
        // a reload keeps its rows and offers "New Strategy Portfolio"; after a strategy portfolio is created and its page fetched
        // (the viewer's change of level), the next reload lists it too.
        [Fact]
        public void TheCompeteTabKeepsItsRowsOnReloadAndOffersANewStrategyPortfolio()
        {
            // StartGame returns the server as a disposable, and the using declaration stops it at
            // the end of the test.
            using var __server = TestSupport.StartGame();
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            string __email = BeltatoBackend.instance.UserManager.User.email;
            DateTime __inception = new DateTime(2024, 1, 10), __lastDay = new DateTime(2024, 1, 22);
            // CompeteTests.Wait turns the callback API into a returned value by waiting for the
            // callback to fire.
            OnEnterFinishEventArgs __entered = CompeteTests.Wait<OnEnterFinishEventArgs>(cb => __compete.Enter(__email, __lastDay, 10, (s, a) => cb(a)));
            Assert.True(__entered.IsSuccess);
            CompetePaginationObject __entrancePage = __entered.CompeteEntranceData.pageRequestData;
            // The master portfolio's id is taken from the entrance page. If that page had no
            // MASTER entry, Find would return null and this line would throw.
            string __masterId = __entrancePage.listPortfolioPageData.Find(p => p.portfolioType == PortfolioType.MASTER).portfolioID;
            // The pagination and the game info below both name the master as the current
            // portfolio, which gives the tab its starting state.
            __compete.SetCurrentPagination(__entrancePage, __masterId, 10, AnalysisFrequencyType.DAILY, CompetitionHUDManager.TimeRangeType.MAX, 0);
            BeltatoBackend.instance.SetCurrentGameInfo(ModeType.COMPETE, new CompeteInfo(ContentType.COMPETITION) { currentStrategy = StrategyType.PORTFOLIO_VIEWER, currentPortfolioID = __masterId, currentAnalysisFrequencyType = AnalysisFrequencyType.DAILY });

            // The scene's pool of Compete rows: a prefab of the game's own row, with the SMALL icon settings.
            CompeteTOCElement __prefab = EngineLoop.CreateSceneObject<CompeteTOCElement>();
            __prefab.gameObject.AddComponent<VerticalLayoutGroup>();
            RectTransform __text = new GameObject("text", typeof(RectTransform)).GetComponent<RectTransform>();
            typeof(BaseTOCElement).GetField("_listIconSettingsData", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(__prefab,
                new List<BaseTOCElement.IconSettingsData> { new BaseTOCElement.IconSettingsData { iconSettings = BaseTOCElement.IconSettingsType.SMALL, iconTransform = __text, textTransform = __text } });
            PoolManager __pool = EngineLoop.CreateSceneObject<PoolManager>();
            __pool.poolData = new List<PoolManager.PoolData> { new PoolManager.PoolData { type = PoolManager.PoolType.TOC_ELEMENT_COMPETE, prefabObject = __prefab.gameObject, buffer = 1 } };
            TestSupport.RunUntil(() => PoolManager.Instance != null);
            MenuTOCState __toc = EngineLoop.CreateSceneObject<MenuTOCState>();
            __toc.Init(ModeType.COMPETE);
            // Reads the row texts again on each call, so each assertion sees the rows present
            // after the latest SetMenuTab.
            Func<string[]> __rows = () => Array.ConvertAll(__toc.GetComponentsInChildren<CompeteTOCElement>(), r => r.Data.textMessage);

            __toc.SetMenuTab(ModeType.COMPETE);
            // The first load lists only the master portfolio.
            Assert.Equal(new[] { "Master Portfolio" }, __rows());
            __toc.SetMenuTab(ModeType.COMPETE);
            // A second load keeps the master row and adds the "New Strategy Portfolio" entry after
            // it.
            Assert.Equal(new[] { "Master Portfolio", "New Strategy Portfolio" }, __rows());

            // Creating the portfolio is not enough on its own. The tab lists it only after its
            // page has been fetched on the next line.
            var __created = CompeteTests.Wait<OnCreateFinishEventArgs>(cb => __compete.CreatePortfolio(__email, PortfolioType.STRATEGY, StrategyType.MOMENTUM, 100000, __inception, (s, a) => cb(a)));
            Assert.True(__created.IsSuccess);
            // The returned page is discarded. Only the fetch itself is needed before the reload.
            CompeteTests.Wait<CompetePaginationObject>(cb => __compete.GetPagination(RequestProcessType.USER_GET, CompeteConnector.TagType.COMPETE, __created.CreatedPortfolioID, __inception, __lastDay, 10, 0, AnalysisFrequencyType.DAILY, cb, null));
            __toc.SetMenuTab(ModeType.COMPETE);
            // The new strategy portfolio appears between the master and the "New Strategy
            // Portfolio" entry.
            Assert.Equal(new[] { "Master Portfolio", "Momentum Portfolio", "New Strategy Portfolio" }, __rows());
        }
    }
}
