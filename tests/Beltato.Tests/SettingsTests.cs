using System;
using System.Reflection;
using Beltato.GameServer;
using Beltato.Hub;
using Beltato.Static.Popup;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>What the game keeps from one start to the next: the sound setting, and the version gate against the server's build.</summary>
    public class SettingsTests
    {
        private static string ActiveScene()
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        // The user panel's sound toggle (joined as Menu.RegisterObjectGraph joins it) stores the setting; the next start's GameScene applies it.
        [Fact]
        public void MutingIsStoredAndTheNextStartAppliesIt()
        {
            TestSupport.FreshEngine();
            string __persistent = Application.persistentDataPath;
            ToggleSwitch __toggle = EngineLoop.CreateSceneObject<UserPanelContainer>().toggleSoundEffects;
            new SoundSettingsController(__toggle, AudioManager.instance).Enable();
            __toggle.Toggle();
            Assert.True(PlayerPreferencesManager.MusicMuted);
            Assert.Equal(0f, AudioListener.volume);

            // A new start on the same PlayerPrefs file.
            TestSupport.FreshEngine();
            EngineLoop.SetPaths(TestSupport.AssetsFolder, __persistent, Application.streamingAssetsPath);
            typeof(GameScene).GetMethod("InitializeAudioManager", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new GameObject("game").AddComponent<GameScene>(), null);
            Assert.True(AudioManager.instance.GetIsMuted());
            Assert.Equal(0f, AudioListener.volume);
        }

        [Fact]
        public void ANewerServerBuildAsksForTheUpdateAndSignsNobodyInAnOlderOneRunsInRC()
        {
            TestSupport.FreshEngine();
            int __port = TestSupport.FreePort();
            Environment.SetEnvironmentVariable(EnvironmentVariables.SERVER_URL_VARIABLE, "http://127.0.0.1:" + __port);
            using var __server = GameServerHost.Start(__port, null);

            // The server has a newer build: the force-update pop-up opens and the start goes no further.
            __server.SetWindowsVersionForTest("1.1.0");
            Beltato.Player.Program.Start();
            TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<AskPopup>() != null);
            Assert.Equal("New version available", UnityEngine.Object.FindObjectOfType<AskPopup>().transform.Find("_headerText").GetComponent<Text>().text);
            for (int i = 0; i < 100; i++) EngineLoop.RunFrame();
            Assert.Equal("", ActiveScene());

            // The server has an older build: this one is a release candidate, and the start goes on to sign-in.
            TestSupport.FreshEngine();
            __server.SetWindowsVersionForTest("0.9.0");
            Beltato.Player.Program.Start();
            TestSupport.RunUntil(() => ActiveScene() == "login");
            Assert.Equal(EnvironmentType.RC, EnvironmentVariables.currentEnvironment);
            Assert.Null(UnityEngine.Object.FindObjectOfType<AskPopup>());
        }
    }
}
