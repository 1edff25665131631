using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Albeza.TimerService;
using Albeza.Utilities.Unity;
using Beltato.Optimization.Render;
using Mono.Data.Sqlite;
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

        // The end of a lesson (SaveUserPortfolioPerformance) hands its row to UserManager.AddUserPerformance: it is stored,
        // and marked sent once the server takes it; a row the server never got stays unsent for the next sync.
        [Fact]
        public void TheEndOfALessonStoresItsPerformanceAndMarksOnlyItSentOnceTheServerTakesIt()
        {
            using var server = TestSupport.StartGame();
            UserManager users = BeltatoBackend.instance.UserManager;
            string email = users.User.email, serverURL = Environment.GetEnvironmentVariable("BELTATO_SERVER_URL");

            Environment.SetEnvironmentVariable("BELTATO_SERVER_URL", "http://127.0.0.1:" + TestSupport.FreePort());
            AddPerformance(users, email, 1);
            Environment.SetEnvironmentVariable("BELTATO_SERVER_URL", serverURL);
            AddPerformance(users, email, 2);

            List<UserPerformanceVO> rows = null, unsent = null;
            users.GetListUserPerformance(email, ModeType.LEARN, r => rows = r);
            new Beltato.Backend.DAO.UserPerformanceDAO("UserPerformance").GetUnsentUserPerformance(email, r => unsent = r);
            TestSupport.RunUntil(() => rows != null && unsent != null);
            Assert.Equal(new[] { (1, 0), (2, 1) }, rows.ConvertAll(r => (r.level, r.playAttempt)));
            Assert.Equal(1, Assert.Single(unsent).level);
        }

        private static void AddPerformance(UserManager p_users, string p_email, int p_level)
        {
            var performance = new UserPerformanceVO { userEmail = p_email, scenario = 1, level = p_level, datePlayed = DateTime.Today, playMode = ModeType.LEARN.ToString(), portfolioInitialCash = 100000f, portfolioCumulativeReturn = 0.03f };
            bool finished = false;
            p_users.AddUserPerformance(performance, new List<PortfolioVO.PortfolioRiskReturn>(), () => finished = true);
            TestSupport.RunUntil(() => finished);
        }

        private static OpenExperimentStrategy Activate(int p_level)
        {
            AddExperimentLevel(p_level);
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

        /// <summary>The shipped data has no experiment (scenario -1) levels: the level borrows lesson 1's experience space and securities.</summary>
        private static void AddExperimentLevel(int p_level)
        {
            using var connection = new SqliteConnection(DatabaseUtils.DB_CONNECTOR_PATH);
            connection.Open();
            using var command = connection.CreateCommand();
            command.CommandText = "INSERT INTO ExperienceSpace SELECT -1, " + p_level + ", region, analysisFrequency, tradingFrequency, initialCash, analysisTimer, tradingTimer, tileMultiplier, baseCurrency, participationMode, analysisStartDate, analysisEndDate, tradingStartDate, tradingEndDate, compositeIndex FROM ExperienceSpace WHERE scenario = 1 AND level = 1;"
                + "INSERT INTO SecurityFilter SELECT cusip, symbol, -1, " + p_level + ", region FROM SecurityFilter WHERE scenario = 1 AND level = 1;";
            command.ExecuteNonQuery();
        }
    }
}
