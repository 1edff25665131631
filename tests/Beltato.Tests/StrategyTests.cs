using System;
using System.Collections.Generic;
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
            public View.ViewType CurrentView => _currentView;
        }

        // A plain lab and a leverage lab. (Level 0 and unknown levels take the introduction lab, whose fixed 2011 series the shipped data does not cover.)
        [Fact]
        public void TheLevelPicksItsLabForTheStartStep()
        {
            using var server = StartGame();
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
            using var server = StartGame();
            TOCVO lab = BeltatoBackend.instance.UserManager.GetListUserTOC(ModeType.LEARN).Find(t => t.type == ContentType.EXPERIMENT);
            OpenExperimentStrategy strategy = Activate(lab.level);
            TestSupport.RunUntil(() => strategy.CurrentView == View.ViewType.FRONT_VIEW);
        }

        // The end of a lesson (SaveUserPortfolioPerformance) hands its row to UserManager.AddUserPerformance: it is stored,
        // and marked sent once the server takes it; a row the server never got stays unsent for the next sync.
        [Fact]
        public void TheEndOfALessonStoresItsPerformanceAndMarksOnlyItSentOnceTheServerTakesIt()
        {
            using var server = StartGame();
            UserManager users = BeltatoBackend.instance.UserManager;
            string email = users.User.email, serverURL = Environment.GetEnvironmentVariable("BELTATO_SERVER_URL");

            Environment.SetEnvironmentVariable("BELTATO_SERVER_URL", "http://127.0.0.1:" + FreePort());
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

        /// <summary>The start's database, managers and a signed-in player, against an in-process game server.</summary>
        internal static IDisposable StartGame()
        {
            TestSupport.FreshEngine();
            int port = FreePort();
            var server = Beltato.GameServer.GameServerHost.Start(port, null);
            Environment.SetEnvironmentVariable("BELTATO_SERVER_URL", "http://127.0.0.1:" + port);

            Assert.Equal("", LocalConnector.CreateStreamingAssetsDB());
            SecureFile.Encrypt(DatabaseUtils.DB_STREAMING_ASSETS, DatabaseUtils.DB_STREAMING_ASSETS);
            // What the scenes set up: StarterScene's render services, GameScene's camera.
            var frameRateController = new RenderFrameRateController(new OnDemandRenderingService(), new FrameRateService(), new TimerService());
            new RenderFrameRateServiceLocator(new RenderFrameRateTweenServiceFactory(frameRateController), frameRateController);
            EngineLoop.CreateSceneObject<CameraManager>().Initialize();
            BeltatoBackend.instance.Initialize();
            new GameObject("DataManager", typeof(DataManager)).GetComponent<DataManager>().AInitialize();

            string email = "lab" + port + "@example.com";
            RegisterResponse? registered = null;
            BeltatoBackend.instance.UserManager.RegisterWithEmail(email, "Lab", "Player", "Secret12", r => registered = r);
            TestSupport.RunUntil(() => registered != null);
            OnLogInFinishEventArgs login = null;
            BeltatoBackend.instance.UserManager.LogInWithEmail(email, "Secret12", a => login = a);
            TestSupport.RunUntil(() => login != null);
            Assert.Equal(LoginResponse.SUCCESS, login.LoginResponse);
            return server;
        }

        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
