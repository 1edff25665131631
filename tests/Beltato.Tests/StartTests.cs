using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Beltato.Hub;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Beltato.Tests
{
    public class StartTests
    {
        private static int FreePort()
        {
            var __listener = new TcpListener(IPAddress.Loopback, 0);
            __listener.Start();
            int __port = ((IPEndPoint)__listener.LocalEndpoint).Port;
            __listener.Stop();
            return __port;
        }

        /// <summary>What the user does in the scene: types into the screen's field and leaves it.</summary>
        private static void Type(SignInUpScreen p_screen, string p_field, string p_text)
        {
            var __field = (BeltatoInputField)typeof(SignInUpScreen).GetField(p_field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(p_screen);
            __field.text = p_text;
            __field.GetComponent<InputField>().onEndEdit.Invoke(p_text);
        }

        private static string ActiveScene()
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        [Fact]
        public void NoUserGoesToLoginAndASignedInUserGoesToTheGameOnTheNextStart()
        {
            string __home = TestSupport.FreshEngine();
            int __port = FreePort();
            Environment.SetEnvironmentVariable(EnvironmentVariables.SERVER_URL_VARIABLE, "http://127.0.0.1:" + __port);
            using var __server = Beltato.GameServer.GameServerHost.Start(__port, null);

            // No user signed in: the start chain ends in the login scene, whose window opens.
            Beltato.Player.Program.Start();
            TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<LoginWindow>() != null);
            Assert.Equal("login", ActiveScene());
            bool __opened = false;
            UnityEngine.Object.FindObjectOfType<LoginWindow>().onLoginWindowOpened += () => __opened = true;
            TestSupport.RunUntil(() => __opened);

            using (var __http = new HttpClient())
            {
                var __body = new StringContent("{\"email\":\"ana@example.com\",\"password\":\"Secret123\",\"firstname\":\"Ana\",\"lastname\":\"Lima\"}", Encoding.UTF8, "application/json");
                Assert.Contains("User created", __http.PostAsync("http://127.0.0.1:" + __port + "/api/user_registration/register", __body).Result.Content.ReadAsStringAsync().Result);
            }

            // Sign-in through the sign-in screen: e-mail, continue, password, continue.
            var __screen = UnityEngine.Object.FindObjectOfType<SignInUpScreen>();
            Type(__screen, "_emailTextField", "ana@example.com");
            __screen.HandleButtonClick("ContinueButton");
            TestSupport.RunUntil(() => ReadState(__screen) == "EMAIL_REGISTERED");
            Type(__screen, "_passwordTextField", "Secret123");
            __screen.HandleButtonClick("ContinueButton");
            TestSupport.RunUntil(() => ActiveScene() == "game");

            // The game quits; the next start signs the same user in by itself.
            Application.Quit();
            EngineLoop.RunFrame();
            TestSupport.FreshEngine();
            Environment.SetEnvironmentVariable("HOME", __home);
            Beltato.Player.Program.Start();
            TestSupport.RunUntil(() => BeltatoBackend.instance.CurrentGame != null);
            Assert.Equal("game", ActiveScene());
            Assert.Equal("ana@example.com", BeltatoBackend.instance.UserManager.User.email);
        }

        private static string ReadState(SignInUpScreen p_screen)
        {
            return typeof(SignInUpScreen).GetField("_currentStateType", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(p_screen).ToString();
        }
    }
}
