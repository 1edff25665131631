using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Albeza.TimerService;
using Albeza.Utilities.Unity;
using Beltato.Optimization.Render;
using UnityEngine;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>The experiment module (ExperimentStrategy over LearnStrategy): the level picks the lab; the end of a lesson keeps its performance.</summary>
    public class StrategyTests
    {
        /// <summary>Opens the strategy's protected step factory, which Activate's START step goes through.</summary>
        private sealed class OpenExperimentStrategy : ExperimentStrategy
        {
            public StrategyStep Step(StepType p_step) => CreateStep(p_step);
            public void EndLesson(PortfolioSerializedData p_portfolio, int p_level) => SaveUserPortfolioPerformance(p_portfolio, null, null, p_level);
            public View.ViewType CurrentView => _currentView;
            public bool HasLeveraged { get => _hasLeveraged; set => _hasLeveraged = value; }
        }

        // A plain lab and a leverage lab. (Level 0 and unknown levels take the introduction lab, whose fixed 2011 series the shipped data does not cover.)
        [Fact]
        public void TheLevelPicksItsLabForTheStartStep()
        {
            using var server = TestSupport.StartGame();
            foreach (var (level, lab) in new[] { (2, typeof(LabMakingTrades)), (10, typeof(LabLeverage)) })
            {
                OpenExperimentStrategy strategy = Activate(level);
                Assert.Equal(lab, strategy.Step(Strategy.StepType.START).GetType().DeclaringType);
            }
        }

        // The lab that the seeded TOC lists builds its level's data from the shipped rows and moves to the front view,
        // where its first step starts (the view's card is a pooled prefab, so the test stops at the move).
        [Fact]
        public void TheTOCsLabBuildsItsLevelAndOpensTheFrontView()
        {
            using var server = TestSupport.StartGame();
            TOCVO lab = BeltatoBackend.instance.UserManager.GetListUserTOC(ModeType.LEARN).Find(t => t.type == ContentType.EXPERIMENT);
            OpenExperimentStrategy strategy = Activate(lab.level);
            TestSupport.RunUntil(() => strategy.CurrentView == View.ViewType.FRONT_VIEW);
        }

        // The end of a lesson (the strategy's SaveUserPortfolioPerformance) stores the level's performance,
        // and marks it sent once the server takes it; a row the server never got stays unsent for the next sync.
        [Fact]
        public void TheEndOfALessonStoresItsPerformanceAndMarksOnlyItSentOnceTheServerTakesIt()
        {
            using var server = TestSupport.StartGame();
            string email = BeltatoBackend.instance.UserManager.User.email, serverURL = Environment.GetEnvironmentVariable("BELTATO_SERVER_URL");
            var strategy = new OpenExperimentStrategy();

            Environment.SetEnvironmentVariable("BELTATO_SERVER_URL", "http://127.0.0.1:" + TestSupport.FreePort());
            strategy.EndLesson(LevelPortfolio(), 2);
            TestSupport.RunUntil(() => Performance(email).rows.Count == 1);
            // The failed send ends before the server is back.
            for (int i = 0; i < 60; i++) { EngineLoop.RunFrame(); System.Threading.Thread.Sleep(1); }
            Environment.SetEnvironmentVariable("BELTATO_SERVER_URL", serverURL);
            strategy.EndLesson(LevelPortfolio(), 3);
            TestSupport.RunUntil(() => Performance(email) is var p && p.rows.Count == 2 && p.unsent.TrueForAll(r => r.level != 3));

            var (rows, unsent) = Performance(email);
            Assert.Equal(new[] { (2, 0), (3, 1) }, rows.ConvertAll(r => (r.level, r.playAttempt)));
            Assert.Equal(2, Assert.Single(unsent).level);
        }

        // A lab played again on the same strategy (GameManager keeps one per mode) starts without the leverage of the run before,
        // which the graph step shows as the run's outcome.
        [Fact]
        public void ALabPlayedAgainStartsWithoutTheLeverageOfTheRunBefore()
        {
            using var server = TestSupport.StartGame();
            var views = new Dictionary<View.ViewType, View>
            {
                { View.ViewType.FRONT_VIEW, EngineLoop.CreateSceneObject<FrontView>() },
                { View.ViewType.GRAPH_VIEW, EngineLoop.CreateSceneObject<GraphView>() },
            };
            var strategy = new OpenExperimentStrategy();
            strategy.AInitialize();
            strategy.Activate(views, EngineLoop.CreateSceneObject<GenericCanvas>(), null, 10);
            // The run traded beyond its cash (what the trading step's leverage check records).
            strategy.HasLeveraged = true;

            strategy.Activate(views, EngineLoop.CreateSceneObject<GenericCanvas>(), null, 10);
            Assert.False(strategy.HasLeveraged);
        }

        // Leaving the accrual lesson while its level still loads (no step has started yet) ends the strategy.
        [Fact]
        public void LeavingTheAccrualLessonWhileItsLevelLoadsEndsIt()
        {
            using var server = TestSupport.StartGame();
            // The shipped data has no accrual scenario (4): its level 1 takes scenario 1's rows.
            using (var __connection = new Mono.Data.Sqlite.SqliteConnection(DatabaseUtils.DB_CONNECTOR_PATH))
            {
                __connection.Open();
                using var __command = __connection.CreateCommand();
                __command.CommandText = "INSERT INTO ExperienceSpace SELECT 4, level, region, analysisFrequency, tradingFrequency, initialCash, analysisTimer, tradingTimer, tileMultiplier, baseCurrency, participationMode, analysisStartDate, analysisEndDate, tradingStartDate, tradingEndDate, compositeIndex FROM ExperienceSpace WHERE scenario = 1 AND level = 1;"
                    + "INSERT INTO SecurityFilter SELECT cusip, symbol, 4, level, region FROM SecurityFilter WHERE scenario = 1 AND level = 1";
                __command.ExecuteNonQuery();
            }
            var views = new Dictionary<View.ViewType, View> { { View.ViewType.FRONT_VIEW, EngineLoop.CreateSceneObject<FrontView>() } };
            var strategy = new AccrualInvestingLearnStrategy();
            strategy.AInitialize();
            strategy.Activate(views, EngineLoop.CreateSceneObject<GenericCanvas>(), null, 1);

            strategy.Deactivate();
            Assert.False(strategy.isActive);
        }

        // On a device whose culture writes a decimal comma (German), the end of a lesson sends the level's return as a
        // decimal that the server reads.
        [Fact]
        public void OnACommaDecimalDeviceALessonsReturnReachesTheServer()
        {
            using var server = TestSupport.StartGame();
            string email = BeltatoBackend.instance.UserManager.User.email;
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                new OpenExperimentStrategy().EndLesson(LevelPortfolio(), 2);
                // The two reads of Performance may fall before and after the row's insert, so the row itself must show the play
                // attempt that the server's reply gives it.
                TestSupport.RunUntil(() => Performance(email) is var p && p.rows.Count == 1 && p.rows[0].playAttempt == 1 && p.unsent.Count == 0);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }

            using var http = new System.Net.Http.HttpClient();
            var served = SimpleJSON.JSON.Parse(http.GetStringAsync(EnvironmentVariables.serverURL + "/api/userPerformance/" + email).Result)["response"]["data"][0];
            Assert.Equal(0.03, double.Parse(served["portfolioCumulativeReturn"], CultureInfo.InvariantCulture), 6);
        }

        // The end of a lesson removes the tax lots of its level's game portfolio, so a replay of the level starts without them.
        [Fact]
        public void TheEndOfALessonRemovesItsPortfoliosTaxLots()
        {
            using var server = TestSupport.StartGame();
            DataManager data = DataManager.instance;
            DateTime open = new DateTime(2024, 1, 11), end = new DateTime(2024, 1, 22);
            TimePeriodVO time = data.GetDefaultTimePeriod(ModeType.LEARN, StrategyType.MOMENTUM, new List<AnalysisFrequencyType> { AnalysisFrequencyType.DAILY }, "NA", 1, 1);
            time.SetEarliestAndLatestDates(open, end, AnalysisFrequencyType.DAILY);
            time.SetCurrentPeriod(open, end, TimePeriodType.TRADING, AnalysisFrequencyType.DAILY);
            var portfolio = new PortfolioVO { userID = BeltatoBackend.instance.UserManager.User.userID, portfolioType = PortfolioType.GAME, investmentStrategy = StrategyType.MOMENTUM, playMode = ModeType.LEARN, initialCash = 100000f };
            portfolio.setCurrentCash(portfolio.initialCash);
            data.createPortfolio(portfolio);
            var alfa = (Beltato.Backend.VO.PredefinedSecurityVO)data.getSecurity("000000A01");
            data.loadPriceData(new List<Beltato.Backend.VO.PredefinedSecurityVO> { alfa }, time);
            var trade = new TransactionVO { type = TransactionType.OL, cusip = alfa.cusip, dateCreated = open, price = alfa.priceDataHistory.Find(p => p.date == open).adjustedPrice, txnValue = 40000f, portfolioID = portfolio.portfolioID };
            data.createTransaction(trade, portfolio, alfa, time, open);
            Func<long> lots = () => (long)TestSupport.Scalar("SELECT COUNT(*) FROM TaxLot WHERE portfolioID = @id", ("@id", portfolio.portfolioID));
            Assert.Equal(1, lots());

            PortfolioSerializedData level = LevelPortfolio();
            level.portfolioVO = portfolio;
            new OpenExperimentStrategy().EndLesson(level, 2);
            Assert.Equal(0, lots());
            // The lesson's performance is stored and sent after the lesson ends: the test ends once the server took it, so that
            // none of that work runs on into the next test's database.
            TestSupport.RunUntil(() => Performance(BeltatoBackend.instance.UserManager.User.email).rows is var rows && rows.Count == 1 && rows[0].playAttempt == 1);
        }

        /// <summary>The level's portfolio at a lesson's end: one trading date, 3% up. (Scenario 1's levels 2 and 3 are not its last level, whose end would also close the portfolio.)</summary>
        private static PortfolioSerializedData LevelPortfolio()
        {
            var zero = new List<float> { 0f };
            return new PortfolioSerializedData { portfolioVO = new PortfolioVO { playMode = ModeType.LEARN, investmentStrategy = (StrategyType)1 }, analysisEndDate = DateTime.Today,
                listMarketValue = new List<float> { 103000f }, listInitialCash = new List<float> { 100000f }, listReturn = new List<float> { 0.03f }, listTotalGains = new List<float> { 3000f },
                listAveragePeriodicReturns = zero, listRisk = zero, listSharpeRatio = zero };
        }

        /// <summary>The user's stored lesson performance, and the rows not yet sent.</summary>
        private static (List<UserPerformanceVO> rows, List<UserPerformanceVO> unsent) Performance(string p_email)
        {
            List<UserPerformanceVO> rows = null, unsent = null;
            BeltatoBackend.instance.UserManager.GetListUserPerformance(p_email, ModeType.LEARN, r => rows = r);
            new Beltato.Backend.DAO.UserPerformanceDAO("UserPerformance").GetUnsentUserPerformance(p_email, r => unsent = r);
            TestSupport.RunUntil(() => rows != null && unsent != null);
            return (rows, unsent);
        }

        private static OpenExperimentStrategy Activate(int p_level)
        {
            var views = new Dictionary<View.ViewType, View>
            {
                { View.ViewType.FRONT_VIEW, EngineLoop.CreateSceneObject<FrontView>() },
                { View.ViewType.GRAPH_VIEW, EngineLoop.CreateSceneObject<GraphView>() },
            };
            var strategy = new OpenExperimentStrategy();
            strategy.AInitialize();
            strategy.Activate(views, EngineLoop.CreateSceneObject<GenericCanvas>(), null, p_level);
            return strategy;
        }
    }
}
