/*
 * Connects the app to Facebook through the Facebook Unity SDK. The SDK is initialized once, then
 * the code logs in with read or publish permissions, queries the user's profile through the Graph
 * API, and logs out. Each asynchronous SDK result is parsed with SimpleJSON into a plain object
 * (LoginData or FacebookAccountObject). That object is handed to the caller's EventHandler
 * together with an error type, which is ERROR whenever the SDK result has a non-empty Error
 * string. BaseFacebookConnector defines the operations as empty virtual methods, and the mobile
 * connector overrides them with SDK calls.
 */
using Facebook.Unity;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato.Backend.Connector.External
{
    /// <summary>
    /// Event args for CheckUserData Finish event
    /// </summary>
    public class OnCheckUserDataFinishEventArgs : OnConnectFinishEventArgs
    {
        /// <summary>
        /// FacebookAccount is null whenever the error type is ERROR.
        /// </summary>
        public OnCheckUserDataFinishEventArgs(Request.RequestErrorType p_requestError, FacebookAccountObject p_userData) : base(p_requestError)
        {
            FacebookAccount = p_userData;
        }

        /// <summary>
        /// User data fetched from Facebook
        /// </summary>
        public FacebookAccountObject FacebookAccount { get; private set; }
    }

    /// <summary>
    /// Event args for the LogInFinish event
    /// </summary>
    public class OnFacebookLogInFinishEventArgs : OnConnectFinishEventArgs
    {
        /// <summary>
        /// LoginData is null whenever the error type is ERROR.
        /// </summary>
        public OnFacebookLogInFinishEventArgs(Request.RequestErrorType p_requestError, LoginData p_loginData) : base(p_requestError)
        {
            LoginData = p_loginData;
        }

        /// <summary>
        /// The data returned by login
        /// </summary>
        public LoginData LoginData { get; private set; }
    }

    /// <summary>
    /// The data returned by connecting to Facebook 
    /// </summary>
    public class LoginData
    {
        /// <summary>
        /// Immutable snapshot of one login result. Either permission list may be null when the SDK
        /// returned none.
        /// </summary>
        public LoginData(string p_accessToken, string p_expirationTimestamp, string p_lastRefresh, string p_permissions, string p_userID, List<string> p_listGrantedPermissions, List<string> p_listDeclinedPermissions)
        {
            AccessToken = p_accessToken;
            ExpirationTimestamp = p_expirationTimestamp;
            LastRefresh = p_lastRefresh;
            Permissions = p_permissions;
            UserID = p_userID;
            ListGrantedPermissions = p_listGrantedPermissions;
            ListDeclinedPermissions = p_listDeclinedPermissions;
        }

        /// <summary>
        /// The access token
        /// </summary>
        public string AccessToken { get; private set; }

        /// <summary>
        /// The expiration timestamp
        /// </summary>
        public string ExpirationTimestamp { get; private set; }

        /// <summary>
        /// The last refresh timestamp
        /// </summary>
        public string LastRefresh { get; private set; }

        /// <summary>
        /// The list of all granted premissions
        /// </summary>
        public List<string> ListGrantedPermissions { get; private set; }

        /// <summary>
        /// The list of all declined premissions
        /// </summary>
        public List<string> ListDeclinedPermissions { get; private set; }

        /// <summary>
        /// The permissions
        /// </summary>
        public string Permissions { get; private set; }

        /// <summary>
        /// The user id
        /// </summary>
        public string UserID { get; private set; }
    }

    /// <summary>
    /// Base for Facebook connectors. Each operation is an empty virtual method, so on a subclass
    /// that does not override it, a call does nothing and never runs its callback.
    /// </summary>
    public abstract class BaseFacebookConnector : BaseConnector
    {
        /// <summary>
        /// The Facebook application ID
        /// </summary>
        public const string APP_ID = "YOUR_FACEBOOK_APP_ID";

        /// <summary>
        /// Initializes Facebook SDK
        /// </summary>
        /// <param name="p_callbackFinish"></param>
        public virtual void Initialize(Action p_callbackFinish = null) { }

        /// <summary>
        /// Check specific user data
        /// </summary>
        /// <param name="p_dataTypeFlags"></param>
        /// <param name="p_callbackFinish"></param>
        public virtual void CheckUserData(FacebookDataType p_dataTypeFlags, EventHandler<OnCheckUserDataFinishEventArgs> p_callbackFinish) { }

        /// <summary>
        /// Login into Fabeook
        /// </summary>
        /// <param name="p_askForPublishPermissions"></param>
        /// <param name="p_permissions"></param>
        /// <param name="p_callbackLoginCompleted"></param>
        public virtual void LogIn(bool p_askForPublishPermissions, List<string> p_permissions, EventHandler<OnFacebookLogInFinishEventArgs> p_callbackLoginCompleted) { }
    }

    /// <summary>
    /// Facebook connector for mobile, built on the static FB API. UserID reads the SDK's current
    /// access token and so is only meaningful after a successful login.
    /// </summary>
    public class FacebookMobileConnector : BaseFacebookConnector
    {
        /// <summary>
        /// Checks if Facebook Sdk is initialized
        /// </summary>
        public bool IsInitialized { get { return FB.IsInitialized; } }

        /// <summary>
        /// Checks if the user is logged with Facebook
        /// </summary>
        public bool IsLoggedIn { get { return FB.IsLoggedIn; } }

        /// <summary>
        /// Fetches the logged user ID
        /// </summary>
        public string UserID { get { return AccessToken.CurrentAccessToken.UserId; } }

        /// <summary>
        /// Initialises Facebook SDK
        /// </summary>
        /// <param name="p_callbackFinish"></param>
        public override void Initialize(Action p_callbackFinish = null)
        {
            // Initializes the SDK only once. When it is already initialized, the callback runs
            // right away instead of waiting for FB.Init.
            if (!IsInitialized)
            {
                FB.Init(() =>
                {
                    p_callbackFinish?.Invoke();

                }, null, "");
            }
            else
            {
                p_callbackFinish?.Invoke();
            }
        }

        /// <summary>
        /// Check specific user data
        /// </summary>
        /// <param name="p_dataTypeFlags"></param>
        /// <param name="p_callbackFinish"></param>
        public override void CheckUserData(FacebookDataType p_dataTypeFlags, EventHandler<OnCheckUserDataFinishEventArgs> p_callbackFinish)
        {
            // Always asks for id and name, and adds the requested flags as extra fields.
            // EMAIL|PICTURE gives "me?fields=id,name,email,picture", and EMAIL alone gives
            // "me?fields=id,name,email".
            var __query = "me?fields=id,name";

            if (p_dataTypeFlags != 0)
            {
                var __fields = new List<string>();
                __query += ",";
                if ((p_dataTypeFlags & FacebookDataType.EMAIL) == FacebookDataType.EMAIL)
                {
                    __fields.Add("email");
                }
                if ((p_dataTypeFlags & FacebookDataType.PICTURE) == FacebookDataType.PICTURE)
                {
                    __fields.Add("picture");
                }
                for (var i = 0; i < __fields.Count; i++)
                {
                    __query += __fields[i];
                    // Comma between fields but not after the last one.
                    if (i < __fields.Count - 1)
                    {
                        __query += ",";
                    }
                }
            }

            var __formData = (Dictionary<string, string>)null;
            // A GET request with no form data. The lambda runs when the SDK returns the Graph
            // response.
            FB.API(__query, HttpMethod.GET, (p_result) =>
            {
                var result = (FacebookAccountObject)null;
                // Success is decided only by an empty Error string, not by the contents of
                // RawResult.
                var __errorCode = string.IsNullOrEmpty(p_result.Error) ? Request.RequestErrorType.NONE : Request.RequestErrorType.ERROR;
                if (__errorCode == Request.RequestErrorType.NONE)
                {
                    var __json = JSON.Parse(p_result.RawResult);
                    var __name = (string)__json["name"];
                    var __firstName = string.Empty;
                    var __lastName = string.Empty;
                    var __id = (string)__json["id"];
                    // Email is present only when it was requested and the user granted it.
                    var __email = (string)__json["email"];
                    // Splits on single spaces and keeps the first and last tokens. "Jane Ann Doe"
                    // gives Jane and Doe, dropping the middle token. A one-word name becomes the
                    // first name, with an empty last name.
                    var __nameSplited = __name.Split(' ');
                    if (__nameSplited.Length > 1)
                    {
                        __firstName = __nameSplited[0];
                        __lastName = __nameSplited[__nameSplited.Length - 1];
                    }
                    else
                    {
                        __firstName = __name;
                        __lastName = "";
                    }
                    result = new FacebookAccountObject(__firstName, __lastName, __email, __id);
                }
                else
                {
                    Debug.LogWarning(p_result.Error);
                }
                // The callback runs on success and on error. The sender is always null.
                p_callbackFinish?.Invoke(null, new OnCheckUserDataFinishEventArgs(__errorCode, result));
            }, __formData);
        }

        /// <summary>
        /// Logs in Facebook
        /// </summary>
        /// <param name="p_askForPublishPermissions"></param>
        /// <param name="p_listPermissions"></param>
        /// <param name="p_callbackFinish"></param>
        public override void LogIn(bool p_askForPublishPermissions, List<string> p_listPermissions, EventHandler<OnFacebookLogInFinishEventArgs> p_callbackFinish)
        {
            // Callback fired after login is completed
            Action<ILoginResult> __callbackLogInFinish = (p_result) =>
            {
                var __loginData = (LoginData)null;
                // As with the profile query, only the Error string decides success.
                var __errorCode = string.IsNullOrEmpty(p_result.Error) ? Request.RequestErrorType.NONE : Request.RequestErrorType.ERROR;
                if (__errorCode == Request.RequestErrorType.NONE)
                {
                    var __rawData = JSON.Parse(p_result.RawResult);
                    var __permissions = (string)__rawData["permissions"];
                    var __expirationTimestamp = (string)__rawData["expiration_timestamp"];
                    var __accessToken = (string)__rawData["access_token"];
                    var __userID = (string)__rawData["user_id"];
                    var __lastRefresh = (string)__rawData["last_refresh"];
                    List<string> __listGrantedPermissions = null;
                    List<string> __listDeclinedPermissions = null;
                    // Each list is created only when its JSON array is non-empty, so an empty
                    // array leaves it null instead of an empty list.
                    if (__rawData["granted_permissions"].Count > 0)
                    {
                        __listGrantedPermissions = new List<string>();
                        for (int i = 0; i < __rawData["granted_permissions"].Count; i++)
                        {
                            __listGrantedPermissions.Add((string)__rawData["granted_permissions"][i]);
                        }
                    }
                    if (__rawData["declined_permissions"].Count > 0)
                    {
                        __listDeclinedPermissions = new List<string>();
                        for (int i = 0; i < __rawData["declined_permissions"].Count; i++)
                        {
                            __listDeclinedPermissions.Add((string)__rawData["declined_permissions"][i]);
                        }
                    }
                    __loginData = new LoginData(__accessToken, __expirationTimestamp, __lastRefresh, __permissions, __userID, __listGrantedPermissions, __listDeclinedPermissions);
                }
                p_callbackFinish?.Invoke(null, new OnFacebookLogInFinishEventArgs(__errorCode, __loginData));
            };

            // Selects the publish-permission or read-permission SDK login for the same permission
            // list. Both routes end in the same result handling.
            if (p_askForPublishPermissions)
            {
                FB.LogInWithPublishPermissions(p_listPermissions, (p_result) => __callbackLogInFinish(p_result));
            }
            else
            {
                FB.LogInWithReadPermissions(p_listPermissions, (p_result) => __callbackLogInFinish(p_result));
            }
        }

        /// <summary>
        /// Log out of Facebook
        /// </summary>
        public void Logout()
        {
            // LogOut is called only while a session exists, so calling Logout when not logged in
            // does nothing.
            if (FB.IsLoggedIn)
            {
                FB.LogOut();
            }
        }
    }
}
