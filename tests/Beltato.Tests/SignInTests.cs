using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text;
using AppleAuth;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using Beltato.Hub;
using Beltato.Static.Popup;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Beltato.Tests
{
    /// <summary>The login scene's sign-in screen and what follows a sign-in, on the game-server stand-in.</summary>
    public class SignInTests
    {
        /// <summary>The test's own Apple account; its state is what Apple answers for it.</summary>
        private class AppleCredential : IAppleIDCredential
        {
            public string User { get; set; }
            public byte[] IdentityToken => Encoding.UTF8.GetBytes("token");
            public byte[] AuthorizationCode => null;
            public CredentialState State { get; set; }
            public string[] AuthorizedScopes => null;
            public IPersonName FullName => null;
            public string Email => null;
        }

        private static T Field<T>(object p_object, string p_name)
        {
            for (Type __type = p_object.GetType(); __type != null; __type = __type.BaseType)
            {
                FieldInfo __field = __type.GetField(p_name, BindingFlags.Instance | BindingFlags.NonPublic);
                if (__field != null) return (T)__field.GetValue(p_object);
            }
            throw new MissingFieldException(p_name);
        }

        /// <summary>The game-server stand-in with one account (posted to p_path), and the start up to the opened login window.</summary>
        private static Beltato.GameServer.GameServerHost StartAtLogin(string p_path, string p_body, out string p_url)
        {
            TestSupport.FreshEngine();
            int __port = TestSupport.FreePort();
            p_url = "http://127.0.0.1:" + __port;
            Environment.SetEnvironmentVariable(EnvironmentVariables.SERVER_URL_VARIABLE, p_url);
            var __server = Beltato.GameServer.GameServerHost.Start(__port, null);
            using (var __http = new HttpClient())
                Assert.Contains("User created", __http.PostAsync(p_url + "/api/user_registration/" + p_path, new StringContent(p_body, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result);

            Beltato.Player.Program.Start();
            TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<LoginWindow>() != null);
            bool __opened = false;
            UnityEngine.Object.FindObjectOfType<LoginWindow>().onLoginWindowOpened += () => __opened = true;
            TestSupport.RunUntil(() => __opened);
            return __server;
        }

        /// <summary>Starts at login with an e-mail account, types its address, continues to the password and, given one, types it and continues.</summary>
        private static Beltato.GameServer.GameServerHost StartAtPassword(string p_password, out SignInUpScreen p_screen, out string p_url)
        {
            var __server = StartAtLogin("register", "{\"email\":\"ana@example.com\",\"password\":\"Secret123\",\"firstname\":\"Ana\",\"lastname\":\"Lima\"}", out p_url);
            var __screen = p_screen = UnityEngine.Object.FindObjectOfType<SignInUpScreen>();
            StartTests.Type(__screen, "_emailTextField", "ana@example.com");
            __screen.HandleButtonClick("ContinueButton");
            TestSupport.RunUntil(() => StartTests.ReadState(__screen) == "EMAIL_REGISTERED");
            if (p_password != null)
            {
                StartTests.Type(__screen, "_passwordTextField", p_password);
                __screen.HandleButtonClick("ContinueButton");
            }
            return __server;
        }

        [Fact]
        public void AWrongPasswordIsMarkedOnThePasswordField()
        {
            using var __server = StartAtPassword("Wrong1234", out var __screen, out _);
            var __password = Field<BeltatoInputField>(__screen, "_passwordTextField");
            TestSupport.RunUntil(() => __password.state == InputFieldState.INVALID);
            Assert.Equal("Wrong Password", Field<Text>(__password, "_invalidText").text);
            Assert.Equal("login", StartTests.ActiveScene());
        }

        [Fact]
        public void ForgotPasswordShowsItsPopupAndTheServerHoldsATemporaryPassword()
        {
            using var __server = StartAtPassword(null, out var __screen, out string __url);
            var __console = Console.Out;
            var __mail = new StringWriter();
            Console.SetOut(__mail);
            try
            {
                __screen.HandleButtonClick("ForgottenButton");
                TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<ErrorPopup>()?.gameObject.activeSelf == true);
                Assert.Equal("FORGOT PASSWORD", Field<Text>(UnityEngine.Object.FindObjectOfType<ErrorPopup>(), "_popupHeader").text);
            }
            finally
            {
                Console.SetOut(__console);
            }

            // The stand-in's mail: the temporary password signs in, and the account must define a new one.
            string __temporary = __mail.ToString().Split("temporary password: ")[1].Trim();
            using var __http = new HttpClient();
            string __login = __http.PostAsync(__url + "/api/user_registration/login", new StringContent("{\"email\":\"ana@example.com\",\"password\":\"" + __temporary + "\"}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
            Assert.Contains("\"changePassword\":1", __login);
        }

        // Apple sign-in with the test's own credential reaches the game; the credential found revoked when the app
        // resumes signs out through GameScene's SignOutService: the login scene, with no last user.
        [Fact]
        public void AppleSignInReachesTheGameAndARevokeSeenOnResumeSignsOutToLogin()
        {
            // A new process has no Apple connector yet (its interface-typed singleton outlives the engine's reset).
            typeof(Beltato.Backend.Connector.External.AppleSignInConnector).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            var __credential = new AppleCredential { User = "apple-ana", State = CredentialState.Authorized };
            using var __server = StartAtLogin("register/apple", "{\"email\":\"ana@example.com\",\"userID\":\"apple-ana\",\"firstname\":\"Ana\",\"lastname\":\"Lima\"}", out _);
            AppleAuthManager.IsCurrentPlatformSupported = true;
            AppleAuthManager.SignedInCredential = __credential;
            try
            {
                UnityEngine.Object.FindObjectOfType<SignInUpScreen>().HandleButtonClick("AppleSignInButton");
                TestSupport.RunUntil(() => BeltatoBackend.instance.CurrentGame != null);
                Assert.Equal("apple", BeltatoBackend.instance.UserManager.User.type);

                __credential.State = CredentialState.Revoked;
                UnityEngine.Object.FindObjectOfType<GameScene>().SceneOnApplicationPaused(false);
                TestSupport.RunUntil(() => StartTests.ActiveScene() == "login");
                Assert.Null(BeltatoBackend.instance.UserManager.GetLastLoggedInUserProfileVO());
            }
            finally
            {
                AppleAuthManager.IsCurrentPlatformSupported = false;
                AppleAuthManager.SignedInCredential = null;
            }
        }

        // At the password, an Apple sign-in whose id check meets a server that is gone shows its error; closing it
        // gives the registered e-mail state and the inputs back.
        [Fact]
        public void AnAppleSignInWhoseIdCheckFailsGivesThePasswordStateBack()
        {
            typeof(Beltato.Backend.Connector.External.AppleSignInConnector).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            using var __server = StartAtPassword(null, out var __screen, out _);
            AppleAuthManager.IsCurrentPlatformSupported = true;
            AppleAuthManager.SignedInCredential = new AppleCredential { User = "apple-ana", State = CredentialState.Authorized };
            try
            {
                __server.Dispose();
                __screen.HandleButtonClick("AppleSignInButton");
                var __popup = ErrorPopup.Instance;
                TestSupport.RunUntil(() => __popup.gameObject.activeSelf && Field<CanvasGroup>(__popup, "_canvas").interactable);
                Field<Button>(__popup, "_confirmButton").onClick.Invoke();
                TestSupport.RunUntil(() => Field<CanvasGroup>(__screen, "_loginButtonsCanvasGroup").interactable);
                Assert.Equal("EMAIL_REGISTERED", StartTests.ReadState(__screen));
            }
            finally
            {
                AppleAuthManager.IsCurrentPlatformSupported = false;
                AppleAuthManager.SignedInCredential = null;
            }
        }

        // The check that the start began goes on in the game scene: the server stops, and the loss is reported.
        [Fact]
        public void ALostConnectionIsReportedAfterASceneChange()
        {
            using var __server = StartAtPassword(null, out var __screen, out _);
            bool __connected = false, __lost = false;
            DataManager.instance.External.onInternetConnectionSuccess += () => __connected = true;
            TestSupport.RunUntil(() => __connected);
            // A check has just ended and the next one waits; game time stands still while the user signs in,
            // so no check is under way when the game scene loads.
            float __frameTime = EngineLoop.frameTime;
            EngineLoop.frameTime = 0f;
            try
            {
                StartTests.Type(__screen, "_passwordTextField", "Secret123");
                __screen.HandleButtonClick("ContinueButton");
                TestSupport.RunUntil(() => StartTests.ActiveScene() == "game");
            }
            finally
            {
                EngineLoop.frameTime = __frameTime;
            }
            DataManager.instance.External.onInternetConnectionLost += () => __lost = true;
            __server.Dispose();
            TestSupport.RunUntil(() => __lost);
        }

        // A new e-mail goes on to the sign-up form (its slide in done); the e-mail check at its continue meets a server that is gone:
        // the form gives its inputs and its back button back, so the user can go on.
        [Fact]
        public void ASignUpWhoseEmailCheckFailsGivesItsInputsBack()
        {
            using var __server = StartAtLogin("register", "{\"email\":\"ana@example.com\",\"password\":\"Secret123\",\"firstname\":\"Ana\",\"lastname\":\"Lima\"}", out _);
            var __signIn = UnityEngine.Object.FindObjectOfType<SignInUpScreen>();
            StartTests.Type(__signIn, "_emailTextField", "bia@example.com");
            __signIn.HandleButtonClick("ContinueButton");
            TestSupport.RunUntil(() => StartTests.ReadState(__signIn) == "EMAIL_NOT_REGISTERED");
            __signIn.HandleButtonClick("ContinueButton");
            TestSupport.RunUntil(() => UnityEngine.Object.FindObjectOfType<MailSignUpScreen>()?.backButton.interactable == true);
            var __signUp = UnityEngine.Object.FindObjectOfType<MailSignUpScreen>();
            foreach (var (__name, __text) in new[] { ("_passwordTextField", "Secret123"), ("_confirmPasswordTextField", "Secret123"), ("_firstNameTextField", "Bia"), ("_lastNameTextField", "Reis") })
            {
                var __field = Field<BeltatoInputField>(__signUp, __name);
                __field.text = __text;
                __field.GetComponent<InputField>().onEndEdit.Invoke(__text);
            }

            __server.Dispose();
            __signUp.HandleButtonClick("ContinueButton");
            Assert.False(__signUp.backButton.interactable);
            TestSupport.RunUntil(() => __signUp.backButton.interactable);
        }
    }
}
