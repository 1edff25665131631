using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Albeza.TimerService;
using Albeza.Utilities.Unity;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Beltato.Optimization.Render;
using Mono.Data.Sqlite;
using UnityEngine;
using Xunit;

// The engine stand-in, the game's singletons and the environment are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beltato.Tests
{
    /// <summary>A fresh engine and fresh folders for one test: Application's paths, PlayerPrefs and the game's Documents folder (HOME) under a new temporary folder.</summary>
    public static class TestSupport
    {
        public static readonly string AssetsFolder = Path.Combine(FindRepositoryRoot(), "src", "Assets");

        public static string FreshEngine()
        {
            string __root = Directory.CreateTempSubdirectory("beltato").FullName;
            Environment.SetEnvironmentVariable("HOME", __root);
            Directory.CreateDirectory(Path.Combine(__root, "Documents"));
            EngineLoop.Reset();
            EnvironmentVariables.ForceSetCurrentEnvironment(EnvironmentType.PROD);
            Albeza.Timer.ClearAllNodes();
            Albeza.Tween.ClearAllNodes();
            // A new process starts with no interpreters: the signed-in user and its caches go with the old ones.
            foreach (var __field in typeof(Beltato.Backend.BeltatoModel).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                __field.SetValue(null, null);
            EngineLoop.SetPaths(AssetsFolder, Path.Combine(__root, "persistent"), Path.Combine(__root, "StreamingAssets"));
            Directory.CreateDirectory(Application.streamingAssetsPath);
            return __root;
        }

        /// <summary>Runs frames until the condition holds; fails after p_maxFrames frames, or by default after 3000 frames and 5 s (on a slow machine the replies of the network take more frames).</summary>
        public static void RunUntil(Func<bool> p_condition, int p_maxFrames = 0)
        {
            var __clock = System.Diagnostics.Stopwatch.StartNew();
            for (int i = 0; p_maxFrames > 0 ? i < p_maxFrames : i < 3000 || __clock.ElapsedMilliseconds < 5000; i++)
            {
                if (p_condition()) return;
                EngineLoop.RunFrame();
                if (i % 10 == 9) System.Threading.Thread.Sleep(1);
            }
            Assert.True(p_condition(), "the condition did not hold within " + (p_maxFrames > 0 ? p_maxFrames + " frames" : "3000 frames and 5 s"));
        }

        /// <summary>The first value that a query of the local database gives, its values taken as parameters.</summary>
        public static object Scalar(string p_sql, params (string name, object value)[] p_parameters)
        {
            using var __connection = new SqliteConnection(DatabaseUtils.DB_CONNECTOR_PATH);
            __connection.Open();
            using var __command = __connection.CreateCommand();
            __command.CommandText = p_sql;
            foreach (var __parameter in p_parameters) __command.Parameters.AddWithValue(__parameter.name, __parameter.value);
            return __command.ExecuteScalar();
        }

        /// <summary>The start's database, managers and a signed-in player, against an in-process game server.</summary>
        public static Beltato.GameServer.GameServerHost StartGame()
        {
            FreshEngine();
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
            RunUntil(() => registered != null);
            OnLogInFinishEventArgs login = null;
            BeltatoBackend.instance.UserManager.LogInWithEmail(email, "Secret12", a => login = a);
            RunUntil(() => login != null);
            Assert.Equal(LoginResponse.SUCCESS, login.LoginResponse);
            return server;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string FindRepositoryRoot()
        {
            for (var __dir = new DirectoryInfo(AppContext.BaseDirectory); __dir != null; __dir = __dir.Parent)
                if (File.Exists(Path.Combine(__dir.FullName, "Beltato.sln"))) return __dir.FullName;
            throw new DirectoryNotFoundException("Beltato.sln");
        }
    }
}
