// The start. Unity is the game's host and is not on this machine, so this program does the host's part
// and no more: it sets the engine stand-in's folders (the server address is EnvironmentVariables' setting), builds the shipped
// database from its dump when it is missing (the editor's build step), names the Scene component of each
// scene that the game loads, creates the first scene's root object with the game's own StarterScene and
// runs the frame loop until the game quits or a frame limit is reached.
using System;
using System.IO;
using Beltato;
using UnityEngine;

namespace Beltato.Player
{
    public static class Program
    {
        public static int Main(string[] p_args)
        {
            int __frames = 3000;
            for (int i = 0; i + 1 < p_args.Length; i++)
                if (p_args[i] == "--frames") __frames = int.Parse(p_args[i + 1]);

            EngineLoop.SetPaths(Path.Combine(FindRepositoryRoot(), "src", "Assets"), Application.persistentDataPath);
            Start();
            int __run = EngineLoop.Run(__frames);
            Debug.Log("player: stopped after " + __run + " frames" + (EngineLoop.quitRequested ? " (the game quit)" : ""));
            return 0;
        }

        /// <summary>What Unity does when the game starts: the first scene's root object, and the registry of the scenes it loads.</summary>
        public static StarterScene Start()
        {
            // The game keeps its database under the user's Documents folder, which a desktop has.
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);
            Directory.CreateDirectory(Application.streamingAssetsPath);
            if (!File.Exists(Beltato.Backend.DatabaseUtils.DB_STREAMING_ASSETS))
                BuildShippedDatabase();

            EngineLoop.RegisterScene("login", typeof(LoginScene));
            EngineLoop.RegisterScene("game", typeof(GameScene));
            return EngineLoop.CreateSceneObject<StarterScene>();
        }

        private static void BuildShippedDatabase()
        {
            string __error = LocalConnector.CreateStreamingAssetsDB();
            if (__error != "")
            {
                Beltato.Backend.DatabaseUtils.DeleteStreamingAssetsDB();
                throw new InvalidOperationException(__error);
            }
            Beltato.Backend.SecureFile.Encrypt(Beltato.Backend.DatabaseUtils.DB_STREAMING_ASSETS, Beltato.Backend.DatabaseUtils.DB_STREAMING_ASSETS);
        }

        private static string FindRepositoryRoot()
        {
            for (var __dir = new DirectoryInfo(AppContext.BaseDirectory); __dir != null; __dir = __dir.Parent)
                if (File.Exists(Path.Combine(__dir.FullName, "Beltato.sln"))) return __dir.FullName;
            return Directory.GetCurrentDirectory();
        }
    }
}
