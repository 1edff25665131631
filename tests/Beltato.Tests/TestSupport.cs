using System;
using System.IO;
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
            Albeza.Timer.ClearAllNodes();
            Albeza.Tween.ClearAllNodes();
            // A new process starts with no interpreters: the signed-in user and its caches go with the old ones.
            foreach (var __field in typeof(Beltato.Backend.BeltatoModel).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
                __field.SetValue(null, null);
            EngineLoop.SetPaths(AssetsFolder, Path.Combine(__root, "persistent"), Path.Combine(__root, "StreamingAssets"));
            Directory.CreateDirectory(Application.streamingAssetsPath);
            return __root;
        }

        /// <summary>Runs frames until the condition holds; fails after p_maxFrames.</summary>
        public static void RunUntil(Func<bool> p_condition, int p_maxFrames = 3000)
        {
            for (int i = 0; i < p_maxFrames; i++)
            {
                if (p_condition()) return;
                EngineLoop.RunFrame();
                if (i % 10 == 9) System.Threading.Thread.Sleep(1);
            }
            Assert.True(p_condition(), "the condition did not hold within " + p_maxFrames + " frames");
        }

        private static string FindRepositoryRoot()
        {
            for (var __dir = new DirectoryInfo(AppContext.BaseDirectory); __dir != null; __dir = __dir.Parent)
                if (File.Exists(Path.Combine(__dir.FullName, "Beltato.sln"))) return __dir.FullName;
            throw new DirectoryNotFoundException("Beltato.sln");
        }
    }
}
