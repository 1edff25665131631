/*
 * Tests the start sequence across three starts against a local game server: with no stored user it
 * ends in the login scene, after a sign-in through the screen the next start signs the user in by
 * itself, and once the account expires the start falls back to login. Type, ActiveScene and
 * ReadState are internal so that SignInTests drives the same screen the same way.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Beltato.Backend.Connector;
using Beltato.GameServer;
using Beltato.Hub;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Beltato.Tests
{
    public class StartTests
    {
        /// <summary>What the user does in the scene: types into the screen's field and leaves it.</summary>
        internal static void Type(SignInUpScreen p_screen, string p_field, string p_text)
        {
            // Reflection on the private field. A wrong field name gives null here and a
            // NullReferenceException on the next line.
            var __field = (BeltatoInputField)typeof(SignInUpScreen).GetField(p_field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(p_screen);
            __field.text = p_text;
            // Setting text alone raises no onEndEdit, so it is invoked to run what the screen does
            // when the user leaves the field.
            __field.GetComponent<InputField>().onEndEdit.Invoke(p_text);
        }

        internal static string ActiveScene()
        {
            return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        [Fact]
        public void NoUserGoesToLoginASignedInUserToTheGameOnTheNextStartAndAnExpiredOneBackToLogin()
        {
            // The returned home folder is kept so that the later starts can point HOME back to it
            // and find the stored last user.
            string __home = TestSupport.FreshEngine();
            int __port = TestSupport.FreePort();
            Environment.SetEnvironmentVariable(EnvironmentVariables.SERVER_URL_VARIABLE, "http://127.0.0.1:" + __port);
            using var __server = GameServerHost.Start(__port, null);

            // No user signed in: the start chain ends in the login scene, whose window opens.
            Beltato.Player.Program.Start();
            TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<LoginWindow>() != null);
            Assert.Equal("login", ActiveScene());
            bool __opened = false;
            // The handler is attached only once the window exists. Waiting for the open ensures
            // the screen accepts input before typing.
            UnityEngine.Object.FindObjectOfType<LoginWindow>().onLoginWindowOpened += () => __opened = true;
            TestSupport.RunUntil(() => __opened);

            using (var __http = new HttpClient())
            {
                var __body = new StringContent("{\"email\":\"ana@example.com\",\"password\":\"Secret123\",\"firstname\":\"Ana\",\"lastname\":\"Lima\"}", Encoding.UTF8, "application/json");
                // The account is created directly on the server. The sign-in below then finds the
                // e-mail registered.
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
            // HOME is set back after FreshEngine so that this start reads the data saved by the
            // first one.
            Environment.SetEnvironmentVariable("HOME", __home);
            Beltato.Player.Program.Start();
            TestSupport.RunUntil(() => BeltatoBackend.instance.CurrentGame != null);
            Assert.Equal("game", ActiveScene());
            Assert.Equal("ana@example.com", BeltatoBackend.instance.UserManager.User.email);

            // The account expires on the server; the next start's auto sign-in ends in USER_EXPIRED and the login scene.
            Application.Quit();
            EngineLoop.RunFrame();
            // The expiration is set to yesterday before the restart, so the next auto sign-in sees
            // an expired account.
            __server.SetExpirationForTest("ana@example.com", DateTime.Today.AddDays(-1));
            TestSupport.FreshEngine();
            Environment.SetEnvironmentVariable("HOME", __home);
            Beltato.Player.Program.Start();
            TestSupport.RunUntil(() => ActiveScene() == "login");
            Assert.Null(BeltatoBackend.instance.UserManager.User);
            AutoLogInResponseType? __response = null;
            // Calling the auto sign-in again shows the reason: the last user is still stored, and
            // the answer is USER_EXPIRED, not a missing user.
            BeltatoBackend.instance.UserManager.LogInLastLoggedInUser(p_response => __response = p_response);
            TestSupport.RunUntil(() => __response != null);
            Assert.Equal(AutoLogInResponseType.USER_EXPIRED, __response);
        }

        internal static string ReadState(SignInUpScreen p_screen)
        {
            // ToString gives the enum member's name, so callers compare it with strings such as
            // "EMAIL_REGISTERED".
            return typeof(SignInUpScreen).GetField("_currentStateType", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(p_screen).ToString();
        }
    }
}
