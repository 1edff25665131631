/*
 * Wraps Sign in with Apple behind one persistent Unity object, created the first time instance is
 * read. Initialize must succeed first, because it creates the auth manager that the credential
 * check, quick login and full sign-in all call, and Update drives that manager every frame. A
 * successful sign-in becomes an AppleAccountObject: the user id comes from the identity token, and
 * email and name are kept in PlayerPrefs because later logins may not carry them. Revoked
 * credentials are reported through onSignInRevoke.
 */
using UnityEngine;
using AppleAuth;
using AppleAuth.Interfaces;
using AppleAuth.Native;
using AppleAuth.Enums;
using System.Text;
using System;
using SimpleJSON;

namespace Beltato.Backend.Connector.External
{
    /// <summary>
    /// Carries the outcome of a Sign in with Apple attempt: an error type plus the account data
    /// built from the credential.
    /// </summary>
    public class OnAppleLogInFinishEventArgs : OnConnectFinishEventArgs
    {
        /// <summary>
        /// LoginData is always set. On error it holds an empty AppleAccountObject, not null.
        /// </summary>
        public OnAppleLogInFinishEventArgs(Request.RequestErrorType p_requestError, AppleAccountObject p_loginData) : base(p_requestError) {
            LoginData = p_loginData;
        }

        public AppleAccountObject LoginData { get; private set; }
    }

    public class AppleSignInConnector : MonoBehaviour, IAppleSignInConnector
    {
        /// <summary>
        /// PlayerPrefs keys. The stored user id lets SetupAppleData tell whether cached email and
        /// name belong to the account now signing in.
        /// </summary>
        private const string _AppleUserIdKey = "AppleUserId";
        private const string _AppleUserEmail = "AppleUserEmail";
        private const string _AppleUserFirstName = "AppleUserFirstName";
        private const string _AppleUserLastName = "AppleUserLastName";

        /// <summary>
        /// Raised from the manager's credentials-revoked callback, which is registered in
        /// Initialize.
        /// </summary>
        public event Action onSignInRevoke;

        private IAppleAuthManager _appleAuthManager;
        /// <summary>
        /// Backing field for the lazily created singleton. Once set it is reused for the rest of
        /// the session.
        /// </summary>
        private static IAppleSignInConnector _instance = null;

        private bool _initialized = false;

        public static IAppleSignInConnector instance
        {
            get
            {
                // The object is created on first access and kept across scene loads with
                // DontDestroyOnLoad, so its Update keeps running and callbacks still arrive after
                // a scene change.
                if (_instance == null)
                {
                    var go = new GameObject("AppleSignInConnector");
                    _instance = go.AddComponent(typeof(AppleSignInConnector)) as AppleSignInConnector;
                    DontDestroyOnLoad(go);
                }
                return _instance;
            }
        }


        /// <summary>
        /// Reports false on an unsupported platform and leaves the manager unset. A second call on
        /// a supported platform reports true again without creating a new manager or registering
        /// the revoke callback twice.
        /// </summary>
        public void Initialize(Action<bool> p_callbackFinish)
        {
            if (AppleAuthManager.IsCurrentPlatformSupported)
            {
                if (!_initialized)
                {
                    var deserializer = new PayloadDeserializer();
                    this._appleAuthManager = new AppleAuthManager(deserializer);
                    this._appleAuthManager.SetCredentialsRevokedCallback((result) =>
                    {
                        this.onSignInRevoke?.Invoke();
                    });
                    _initialized = true;
                }
                p_callbackFinish?.Invoke(true);
            }
            else
            {
                p_callbackFinish?.Invoke(false);
            }

        }

        /// <summary>
        /// Needs a successful Initialize first, because it calls the manager directly. Errors are
        /// logged and passed on as an AuthorizationErrorCode.
        /// </summary>
        public void CheckCredentialStatusForUserId(string p_appleUserId, Action<CredentialState> p_successCallback, Action<AuthorizationErrorCode> p_callbackError)
        {
            this._appleAuthManager.GetCredentialState(
                p_appleUserId,
                p_successCallback,
                (IAppleError error) => {
                    var authorizationErrorCode = error.GetAuthorizationErrorCode();
                    Debug.Log("Error while trying to get credential state " + authorizationErrorCode.ToString() + " " + error.ToString());
                    p_callbackError?.Invoke(authorizationErrorCode);
                }
              );
        }

        /// <summary>
        /// Reports true for any credential returned by quick login and false on any error. The
        /// credential itself is not kept.
        /// </summary>
        public void AttemptQuickLogin(Action<bool> p_callback)
        {
            var quickLoginArgs = new AppleAuthQuickLoginArgs();

            this._appleAuthManager.QuickLogin(
                quickLoginArgs,
                credential => {
                    p_callback?.Invoke(true);
                },
                error => {
                    p_callback?.Invoke(false);
                }
              );
        }

        /// <summary>
        /// Asks for email and full name. If the credential is not an Apple ID credential, the
        /// callback still reports NONE, with an empty account object.
        /// </summary>
        public void SignInWithApple(EventHandler<OnAppleLogInFinishEventArgs> p_callbackFinish)
        {
            var loginArgs = new AppleAuthLoginArgs(LoginOptions.IncludeEmail | LoginOptions.IncludeFullName);
            AppleAccountObject __loginData = new AppleAccountObject();

            this._appleAuthManager.LoginWithAppleId(
                loginArgs,
                credential => {
                    // Obtained credential, cast it to IAppleIDCredential
                    var appleIdCredential = credential as IAppleIDCredential;
                    if (appleIdCredential != null)
                    {
                        // Apple User ID
                        __loginData = SetupAppleData(appleIdCredential);                       
                    }
                    p_callbackFinish?.Invoke(null, new OnAppleLogInFinishEventArgs(Request.RequestErrorType.NONE, __loginData));
                },
                error => {
                    var authorizationErrorCode = error.GetAuthorizationErrorCode();
                    p_callbackFinish?.Invoke(null, new OnAppleLogInFinishEventArgs(Request.RequestErrorType.ERROR, __loginData));
                }
            );
        }

        /// <summary>
        /// Builds the account object and updates the PlayerPrefs cache. The stored user id is
        /// compared before it is overwritten, so cached email and name from a different account are
        /// discarded, not reused.
        /// </summary>
        private AppleAccountObject SetupAppleData(ICredential receivedCredential)
        {
            var appleIdCredential = receivedCredential as IAppleIDCredential;
            AppleAccountObject __appleIdCredential = new AppleAccountObject();
            if (appleIdCredential != null)
            {
                __appleIdCredential.CredentialState = appleIdCredential.State;
                // If a user logins for the first time in the app, the email and fullname will be non-null
                if (appleIdCredential.IdentityToken != null)
                {
                    // The identity token arrives as bytes. It is turned back into the JWT text,
                    // which is both kept and decoded.
                    var encodedToken = Encoding.UTF8.GetString(appleIdCredential.IdentityToken, 0, appleIdCredential.IdentityToken.Length);
                    __appleIdCredential.IdentityToken = encodedToken;
                    __appleIdCredential.AppleId = this.DecodeJWT(encodedToken);
                    // If the token cannot be split into a payload, fall back to the credential's
                    // User value for the id.
                    if (__appleIdCredential.AppleId == null)
                    {
                        __appleIdCredential.AppleId = receivedCredential.User;
                    }
                }

                if (appleIdCredential.AuthorizationCode != null)
                {
                    var encodedCode = Encoding.UTF8.GetString(appleIdCredential.AuthorizationCode, 0, appleIdCredential.AuthorizationCode.Length);
                    __appleIdCredential.AuthorizationCode = encodedCode;
                }

                if (appleIdCredential.AuthorizedScopes != null)
                {
                    __appleIdCredential.AuthorizationScopes = appleIdCredential.AuthorizedScopes;
                }

                // A different user id, or none stored yet, clears the cached email and names. The
                // fallbacks below then cannot return another account's data.
                if (__appleIdCredential.AppleId != PlayerPrefs.GetString(_AppleUserIdKey))
                {
                    PlayerPrefs.DeleteKey(_AppleUserEmail);
                    PlayerPrefs.DeleteKey(_AppleUserFirstName);
                    PlayerPrefs.DeleteKey(_AppleUserLastName);
                }

                if (appleIdCredential.Email != null)
                {
                    // It's the user's email address, which is either the same as the user's registered
                    // email address, or the email from the private email relay.                    
                    __appleIdCredential.Email = appleIdCredential.Email;
                    PlayerPrefs.SetString(_AppleUserEmail, __appleIdCredential.Email);
                }
                else
                {
                    // With no email in the credential, the value cached by an earlier login of the
                    // same account is used.
                    __appleIdCredential.Email = PlayerPrefs.GetString(_AppleUserEmail);
                }
                if (appleIdCredential.FullName != null) {
                    var fullName = appleIdCredential.FullName.ToLocalizedString();
                    // Splitting on null splits on whitespace. "Jane Doe" gives Jane and Doe, and
                    // "Jane Ann Doe" gives Jane and Ann, because only the second token becomes the
                    // last name. A single word leaves the last name empty.
                    var fullNameSplited = fullName.Split(null);
                    __appleIdCredential.FirstName = fullNameSplited[0];
                    __appleIdCredential.LastName = fullNameSplited.Length > 1 ? fullNameSplited[1] : string.Empty;
                    PlayerPrefs.SetString(_AppleUserFirstName, __appleIdCredential.FirstName);
                    PlayerPrefs.SetString(_AppleUserLastName, __appleIdCredential.LastName);
                }
                else {
                    __appleIdCredential.FirstName = PlayerPrefs.GetString(_AppleUserFirstName);
                    __appleIdCredential.LastName = PlayerPrefs.GetString(_AppleUserLastName);
                }
                // Saved last, so the next call compares against the id of this account.
                PlayerPrefs.SetString(_AppleUserIdKey, __appleIdCredential.AppleId);
            }
            else
            {
                Debug.LogError("SET UP APPLE DATA appleIdCredential is NULL");
            }
            
            return __appleIdCredential;
        }

         /// <summary>
         /// Returns the "sub" claim from the JWT payload, which is the second dot-separated
         /// segment. A token with fewer than three segments returns null.
         /// </summary>
         private string DecodeJWT(string token)
        {
                string[] parts = token.Split('.');

                if (parts.Length > 2) {
                    // Converts base64url to standard base64, then pads to a multiple of four. A
                    // length of 10 gives 4 - 2 = 2, so "==" is added; a length of 12 gives 4, so
                    // nothing is added.
                    string decode = parts[1].Replace('-', '+').Replace('_', '/');
                    int padLength = 4 - decode.Length % 4;
                    if (padLength < 4)
                    {
                        decode += new string('=', padLength);
                    }

                    byte[] bytes = System.Convert.FromBase64String(decode);
                    string userInfo = System.Text.ASCIIEncoding.ASCII.GetString(bytes);

                    JSONNode json = JSON.Parse(userInfo);
                    return (string) json["sub"];

                }
                return null;
        }

        /// <summary>
        /// Pumps the auth manager each frame so its pending callbacks are delivered. This does
        /// nothing until Initialize has created the manager.
        /// </summary>
        private void Update()
        {
            if (this._appleAuthManager != null)
            {
                this._appleAuthManager.Update();
            }
        }

    }
}
