// Stand-in for the Facebook SDK for Unity (Facebook.Unity). Sign-in is not rebuilt: Init succeeds,
// but every log-in and Graph API call answers with an error and nobody is logged in, unless a test
// itself sets SignedInResult (the raw JSON of a log-in), which then signs that user in.
using System;
using System.Collections.Generic;
using SimpleJSON;

namespace Facebook.Unity
{
    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        /// <summary>Null or empty when the call succeeded.</summary>
        string Error { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string p_userId)
        {
            UserId = p_userId;
        }

        /// <summary>Null while nobody is logged in.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }
    }

    public static class FB
    {
        private const string NOT_AVAILABLE = "Facebook is not available on this machine";

        /// <summary>The raw JSON of the log-in to answer with; null (nobody) unless a test sets it.</summary>
        public static string SignedInResult { get; set; }

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(Action p_onInitComplete, Action<bool> p_onHideUnity, string p_authResponse)
        {
            IsInitialized = true;
            p_onInitComplete?.Invoke();
        }

        public static void LogInWithReadPermissions(IEnumerable<string> p_permissions, Action<ILoginResult> p_callback)
        {
            LogIn(p_callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> p_permissions, Action<ILoginResult> p_callback)
        {
            LogIn(p_callback);
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void API(string p_query, HttpMethod p_method, Action<IGraphResult> p_callback, IDictionary<string, string> p_formData)
        {
            p_callback?.Invoke(new Result(NOT_AVAILABLE, null));
        }

        private static void LogIn(Action<ILoginResult> p_callback)
        {
            string __rawResult = SignedInResult;
            if (__rawResult == null)
            {
                p_callback?.Invoke(new Result(NOT_AVAILABLE, null));
                return;
            }
            AccessToken.CurrentAccessToken = new AccessToken(JSON.Parse(__rawResult)["user_id"]);
            p_callback?.Invoke(new Result(null, __rawResult));
        }

        private class Result : ILoginResult, IGraphResult
        {
            public Result(string p_error, string p_rawResult)
            {
                Error = p_error;
                RawResult = p_rawResult;
            }

            public string Error { get; private set; }

            public string RawResult { get; private set; }
        }
    }
}
