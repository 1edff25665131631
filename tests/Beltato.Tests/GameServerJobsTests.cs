using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Reflection;
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;
using Beltato.Hub;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>Compete through the CompeteManager calls that PortfolioViewerApplyStrategy and its screens make, against the game-server stand-in.</summary>
    public class CompeteTests
    {
        private static readonly DateTime INCEPTION = new DateTime(2024, 1, 10), LAST_DAY = new DateTime(2024, 1, 22);

        internal static T Wait<T>(Action<Action<T>> p_request) where T : class
        {
            T __result = null;
            p_request(r => __result = r);
            TestSupport.RunUntil(() => __result != null);
            return __result;
        }

        /// <summary>Enters Compete and creates a strategy portfolio; returns its ID and a fetch of its page as the viewer pages it.</summary>
        private static string CreateStrategyPortfolio(StrategyType p_strategy, out Func<CompetePaginationObject> p_page)
        {
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            string __email = BeltatoBackend.instance.UserManager.User.email;
            Assert.True(Wait<OnEnterFinishEventArgs>(cb => __compete.Enter(__email, LAST_DAY, 10, (s, a) => cb(a))).IsSuccess);
            var __created = Wait<OnCreateFinishEventArgs>(cb => __compete.CreatePortfolio(__email, PortfolioType.STRATEGY, p_strategy, 100000, INCEPTION, (s, a) => cb(a)));
            Assert.True(__created.IsSuccess);
            string __id = __created.CreatedPortfolioID;
            p_page = () => Wait<CompetePaginationObject>(cb => __compete.GetPagination(RequestProcessType.USER_GET, CompeteConnector.TagType.COMPETE, __id, INCEPTION, LAST_DAY, 10, 0, AnalysisFrequencyType.DAILY, cb, null, true));
            return __id;
        }

        // Create a strategy portfolio (its create card previews it first): its page comes back calculated (so the viewer's
        // change of level calls its finish); pick two of its ratios' securities, buy one and sell part of it: the page carries
        // the picks and the open position.
        [Fact]
        public void AStrategyPortfolioIsCreatedPickedBoughtAndSoldAndItsPageComesBackCalculated()
        {
            using var __server = TestSupport.StartGame();
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            string __id = CreateStrategyPortfolio(StrategyType.MOMENTUM, out var __page);
            __compete.StartCacheCreatePortfolioPreview(BeltatoBackend.instance.UserManager.User.email, INCEPTION);
            Assert.Equal(3, Wait<CompetePaginationObject>(cb => __compete.GetCachedCreatePortfolioPreview(StrategyType.MOMENTUM, cb)).listSecurityPageData.Count);
            Assert.True(__page().calculated);

            var __ratios = Wait<List<EquityRatioPaginationObject>>(cb => __compete.GetEquityRatiosForPortfolio(RequestProcessType.USER_GET, __id, StrategyType.MOMENTUM, cb, null));
            Assert.Equal(3, __ratios.Count);
            var __picked = new List<string> { __ratios[0].cusip, __ratios[2].cusip };
            var __saved = Wait<OnSaveSecurityFinishEventArgs>(cb => __compete.CommitEquitiesSelectionToPortfolio(__id, __picked, INCEPTION, INCEPTION, LAST_DAY, 10, AnalysisFrequencyType.DAILY, (s, a) => cb(a)));
            Assert.Equal(__picked, __saved.ListSecurityPageData.ConvertAll(e => e.cusip));

            foreach (var (__type, __value, __day) in new[] { (TransactionType.OL, 10000, 11), (TransactionType.CL, 4000, 12) })
            {
                var __transaction = Wait<OnAddTransactionFinishEventArgs>(cb => __compete.CommitTransactionInPortfolio(__id, AnalysisFrequencyType.DAILY, INCEPTION, Security.SecurityType.EQUITY, __picked[0], __ratios[0].symbol, __day - 10, __type, __value, new DateTime(2024, 1, __day), (s, a) => cb(a)));
                Assert.True(__transaction.IsSuccess);
            }

            CompetePaginationObject __traded = __page();
            Assert.Equal(__picked, __traded.listSecurityPageData.ConvertAll(e => e.cusip));
            Assert.Equal("LARGE", __traded.listSecurityPageData[0].marketCapType);
            Assert.Equal(__picked[0], Assert.Single(__traded.listPositionPageData).cusip);
        }

        // A pairs-trading portfolio's sandbox: every pair of its securities is offered, the picked pair and a group are saved.
        [Fact]
        public void APortfoliosPairsAreOfferedAndItsPairAndGroupSaved()
        {
            using var __server = TestSupport.StartGame();
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            string __id = CreateStrategyPortfolio(StrategyType.PAIRS_TRADING, out var __page);
            __page();
            var __securities = new List<string> { "000000A01", "000000B02", "000000C03" };

            var __offered = Wait<OnCheckAllPossibleFinishEventArgs>(cb => __compete.GetAllPossibleSecurityPairs(INCEPTION, LAST_DAY, __securities, (s, a) => cb(a)));
            Assert.Equal(3, __offered.ListSecurityPairsPageData.Count);
            var __pairs = Wait<OnSaveSecurityPairsFinishEventArgs>(cb => __compete.CommitSecurityPairsToPortfolio(__id, AnalysisFrequencyType.DAILY, INCEPTION, new List<List<string>> { new List<string> { "000000A01", "000000C03" } }, (s, a) => cb(a)));
            var __pair = Assert.Single(__pairs.ListSecurityPairsPageData);
            Assert.Equal(("000000A01", "000000C03"), (__pair.predictorEquityCUSIP, __pair.predictedEquityCUSIP));
            Assert.Equal(9, __pair.dictDataPerDate.Count);

            var __groups = Wait<OnSaveSecurityGroupFinishEventArgs>(cb => __compete.CommitSecurityGroupsToPortfolio(__id, new Dictionary<string, List<string>> { { "1", new List<string> { "000000A01", "000000B02" } } }, INCEPTION, LAST_DAY, INCEPTION, LAST_DAY, 10, AnalysisFrequencyType.DAILY, (s, a) => cb(a)));
            var __group = Assert.Single(__groups.ListSecurityGroupPageData);
            Assert.Equal(new[] { "000000A01", "000000B02" }, __group.listSecurityCUSIPs);
        }

        // Two create cards that wait on the same strategy's preview before it arrives both get it.
        [Fact]
        public void TwoCardsWaitingOnOnePreviewBothGetIt()
        {
            using var __server = TestSupport.StartGame();
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            CreateStrategyPortfolio(StrategyType.MOMENTUM, out _);
            __compete.StartCacheCreatePortfolioPreview(BeltatoBackend.instance.UserManager.User.email, INCEPTION);
            CompetePaginationObject __first = null, __second = null;
            __compete.GetCachedCreatePortfolioPreview(StrategyType.MOMENTUM, p => __first = p);
            __compete.GetCachedCreatePortfolioPreview(StrategyType.MOMENTUM, p => __second = p);
            TestSupport.RunUntil(() => __first != null && __second != null);
            Assert.Same(__first, __second);
        }

        // On a device whose culture writes a decimal comma (German), the offered pairs' R² and reliability are the server's decimals.
        [Fact]
        public void OnACommaDecimalDeviceThePairsRSquaredAndReliabilityAreTheServers()
        {
            using var __server = TestSupport.StartGame();
            CultureInfo __culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var __offered = Wait<OnCheckAllPossibleFinishEventArgs>(cb => BeltatoBackend.instance.CompeteManager.GetAllPossibleSecurityPairs(INCEPTION, LAST_DAY, new List<string> { "000000A01", "000000B02", "000000C03" }, (s, a) => cb(a)));
                Assert.Equal(3, __offered.ListSecurityPairsPageData.Count);
                foreach (var __pair in __offered.ListSecurityPairsPageData)
                {
                    Assert.InRange(__pair.rSquared, 0f, 1f);
                    Assert.InRange(__pair.reliability, -1f, 1f);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = __culture;
            }
        }

        // The past-performance screen's simulation: one result per week's end before the last, a third of the region per group,
        // each result's (and its benchmark's) Risk and CumulativeReturn the reply's risk and return.
        [Fact]
        public void ThePastPerformanceOfAStrategyHasAResultPerPastWeek()
        {
            using var __server = TestSupport.StartGame();
            var __simulation = Wait<OnCheckPastPerformanceSimulationFinishEventArgs>(cb => BeltatoBackend.instance.CompeteManager.GetPastPerformanceSimulation(StrategyType.MOMENTUM, "NA", (s, a) => cb(a))).PastPerformanceSimulation;
            Assert.Equal(new[] { new DateTime(2024, 1, 5), new DateTime(2024, 1, 12), new DateTime(2024, 1, 19) }, __simulation.ListPastPerformancePortfolio.ConvertAll(p => p.AnalysisEndDate));
            Assert.Equal(33.33f, __simulation.PerGroup, 2);
            using var __http = new HttpClient();
            var __results = SimpleJSON.JSON.Parse(__http.GetStringAsync(EnvironmentVariables.serverURL + "/api/pastPerformanceSimulation/getStrategy/MOMENTUM/NA").Result)["response"]["data"]["results"];
            for (int i = 0; i < __results.Count; i++)
            {
                var __result = __simulation.ListPastPerformancePortfolio[i];
                var __served = (__results[i]["risk"].AsFloat, __results[i]["return"].AsFloat);
                Assert.Equal(__served, (__result.Performance.Risk, __result.Performance.CumulativeReturn));
                Assert.Equal(__served, (__result.Benchmark.Risk, __result.Benchmark.CumulativeReturn));
            }
        }

        // The tester panel's dates: none until the panel stores some, then those.
        [Fact]
        public void TheTesterPanelsDatesAreNoneUntilStored()
        {
            using var __server = TestSupport.StartGame();
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            string __email = BeltatoBackend.instance.UserManager.User.email;
            var __none = Wait<OnGetCompeteTestDataFinishEventArgs>(cb => __compete.GetCompeteTestData(__email, (s, a) => cb(a)));
            Assert.True(__none.IsSuccess);
            Assert.Null(__none.CompeteTestUser);

            Assert.True(Wait<OnAddCompeteTestDataFinishEventArgs>(cb => __compete.AddCompeteTestData(__email, LAST_DAY, INCEPTION, LAST_DAY, true, false, (s, a) => cb(a))).IsSuccess);
            var __stored = Wait<OnGetCompeteTestDataFinishEventArgs>(cb => __compete.GetCompeteTestData(__email, (s, a) => cb(a))).CompeteTestUser;
            Assert.Equal((LAST_DAY, INCEPTION, true, false), (__stored.CurrentDate, __stored.StartDate, __stored.TestMode, __stored.FirstPlayAttempt));
        }

        // The tester panel loads a day stored three days past the last applied one: a week or a month back is refused, and its
        // button applies that day instead of resetting the tester's competition.
        [Fact]
        public void TheTesterPanelAppliesAStoredDayAndStepsNoFurtherBackThanTheLastApplied()
        {
            using var __server = TestSupport.StartGame();
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            DateTime __latest = DateTime.Today.AddDays(-3);
            Assert.True(Wait<OnAddCompeteTestDataFinishEventArgs>(cb => __compete.AddCompeteTestData(BeltatoBackend.instance.UserManager.User.email, DateTime.Today, __latest.AddMonths(-1), __latest, true, false, (s, a) => cb(a))).IsSuccess);

            var __panel = EngineLoop.CreateSceneObject<CanvasSelectionDate>();
            Button __Button(string p_name) => __panel.transform.Find(p_name).GetComponent<Button>();
            void __Press(string p_name) => __Button(p_name).OnPointerClick(new PointerEventData(EventSystem.current));
            // The user-type button's image and label, as the panel's prefab has them.
            __Button("_buttonUserType").gameObject.AddComponent<Image>();
            new GameObject("Text", typeof(Text)).transform.SetParent(__Button("_buttonUserType").transform);
            bool __applied = false;
            __panel.onClickApply = () => __applied = true;
            try
            {
                __panel.AInitialize();
                TestSupport.RunUntil(() => __Button("_buttonSync").interactable);

                __Press("_buttonRemoveWeek");
                __Press("_buttonRemoveMonth");
                Assert.Equal(DateTime.Today, __panel.currentDay);
                __Press("_buttonResetOrApply");
                Assert.True(__applied);
                Assert.Equal(__latest, __panel.GetLatestDate());
            }
            finally
            {
                // The panel's switch is process-wide; later tests start without the panel.
                typeof(CanvasSelectionDate).GetField("_isEnabled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            }
        }

        // A weekly card: the page's end step is a week, and the snapshot walks the period's visible daily dates through that week's date.
        [Fact]
        public void ALevelSnapshotOfAWeeklyCardCoversTheDailyDatesThroughThePageEndWeek()
        {
            var __compete = new CompeteManager();
            var __daily = new List<DateTime>();
            for (int i = 0; i < 15; i++) __daily.Add(new DateTime(2024, 1, 1).AddDays(i));
            __compete.competeTradeDates[AnalysisFrequencyType.DAILY] = __daily;
            __compete.competeTradeDates[AnalysisFrequencyType.WEEKLY] = __daily.FindAll(x => x.DayOfWeek == DayOfWeek.Friday);
            __compete.competeVisibleTradeDates = __daily.GetRange(2, 12);
            var __page = new PortfolioPaginationObject { portfolioID = "p1", dictDataPerDate = new Dictionary<DateTime, PortfolioPaginationObject.PerDateData>() };
            foreach (DateTime __date in __compete.competeVisibleTradeDates)
                __page.dictDataPerDate[__date] = new PortfolioPaginationObject.PerDateData { asOfDate = __date, marketValue = __date.Day };

            List<float> __chart = null;
            Vector2Int __range = __compete.GetFrequenceCompetitionRange(AnalysisFrequencyType.WEEKLY, 0);
            __compete.GetPortfolioSnapshotForChartData(new Color[0], new List<PortfolioPaginationObject> { __page }, __range, null, (p_id, p_requestType, p_data) => __chart = p_data, null, null);

            Assert.Equal(new[] { 3f, 4f, 5f }, __chart);
        }

        // The leaderboards row asks for the entered player's rank in its region, then in a group it is not ranked in:
        // the second answer is the group's (none), asked of the server, not the region's rank again.
        [Fact]
        public void ARankAskedForAnotherGroupIsThatGroupsRank()
        {
            using var __server = TestSupport.StartGame();
            CompeteManager __compete = BeltatoBackend.instance.CompeteManager;
            string __email = BeltatoBackend.instance.UserManager.User.email;
            Assert.True(Wait<OnEnterFinishEventArgs>(cb => __compete.Enter(__email, LAST_DAY, 10, (s, a) => cb(a))).IsSuccess);
            Assert.Equal(1, Wait<LeaderboardUserRank>(cb => __compete.GetLeaderboardsRank(__email, BeltatoBackend.instance.UserManager.User.region, (r, c) => cb(r))).rank);

            (LeaderboardUserRank rank, bool cached)? __group = null;
            __compete.GetLeaderboardsRank(__email, "GROUP1", (r, c) => __group = (r, c));
            TestSupport.RunUntil(() => __group != null);
            Assert.Equal(((LeaderboardUserRank)null, false), __group.Value);
        }

        // The tester panel with no stored dates is at today: a week forward, like a day or a month forward, stays at today.
        [Fact]
        public void TheTesterPanelAtTodayStepsNoWeekIntoTheFuture()
        {
            using var __server = TestSupport.StartGame();
            var __panel = EngineLoop.CreateSceneObject<CanvasSelectionDate>();
            Button __Button(string p_name) => __panel.transform.Find(p_name).GetComponent<Button>();
            __Button("_buttonUserType").gameObject.AddComponent<Image>();
            new GameObject("Text", typeof(Text)).transform.SetParent(__Button("_buttonUserType").transform);
            try
            {
                __panel.AInitialize();
                TestSupport.RunUntil(() => __Button("_buttonSync").interactable);

                __Button("_buttonAddWeek").OnPointerClick(new PointerEventData(EventSystem.current));
                Assert.Equal(DateTime.Today, __panel.currentDay);
            }
            finally
            {
                typeof(CanvasSelectionDate).GetField("_isEnabled", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
            }
        }
    }

    /// <summary>The subscription screen, its products and descriptions synced from the game-server stand-in at start-up.</summary>
    public class SubscriptionTests
    {
        // The start-up's sync fills the products and feature descriptions; a locked lab of the TOC opens the menu's
        // subscription screen, which lists the region's products with the lab's banner.
        [Fact]
        public void ALockedLabOpensTheSubscriptionScreenWithTheRegionsProducts()
        {
            using var __server = TestSupport.StartGame();
            bool __synced = false;
            BeltatoBackend.instance.SyncDataService.Sync(null, () => __synced = true, null);
            TestSupport.RunUntil(() => __synced);

            // HUBManager.Initialize's first part builds the screen (its menu states come from the scene); then the TOC click's path.
            HUBManager __hub = EngineLoop.CreateSceneObject<HUBManager>();
            typeof(HUBManager).GetMethod("RegisterObjectGraph", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__hub, new object[] { null, null });
            TOCVO __lab = BeltatoBackend.instance.UserManager.GetListUserTOC(ModeType.LEARN).Find(t => t.type == ContentType.EXPERIMENT);
            typeof(HUBManager).GetMethod("WindowsShowHideSubscriptionScreen", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(__hub, new object[] { __lab });

            var __screen = (SubscriptionScreenContainer)typeof(HUBManager).GetField("_subscriptionScreenContainer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(__hub);
            var __products = __screen.parentProducts.GetComponentsInChildren<SubscriptionProductView>();
            // 59.99 less 5 a year is dearer per month than 49.99 a year, which is listed last as the best value.
            Assert.Equal(new[] { "VALUE INVESTING", "MOMENTUM" }, Array.ConvertAll(__products, p => p.transform.Find("_textButton").GetComponent<TMPro.TextMeshProUGUI>().text));
            Assert.Equal("Momentum", __screen.textBannerHeader.text);
        }
    }

    /// <summary>Facebook sign-in's poll of the game-server stand-in.</summary>
    public class FacebookSignInTests
    {
        // No Facebook sign-in reaches the stand-in: the poll is refused until it gives up, and the sign-in gets no account.
        [Fact]
        public void AnUnauthorizedFacebookPollEndsWithNoAccount()
        {
            using var __server = TestSupport.StartGame();
            var __finish = CompeteTests.Wait<GetFacebookAccountFinish>(cb => BeltatoBackend.instance.UserManager.GetFacebookAccount((s, a) => cb(a)));
            Assert.False(__finish.IsSuccess);
            Assert.Null(__finish.FacebookAccount);
        }
    }
}
