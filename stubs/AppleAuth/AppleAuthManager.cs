// Stand-in for the Sign in with Apple plug-in (AppleAuth). Sign-in is not rebuilt: this machine is
// not an Apple platform, so IsCurrentPlatformSupported is false, and even where a test makes it true
// nobody is signed in (sign-in fails, a credential is NotFound) unless the test itself sets
// SignedInCredential; its credential state is then the State that the test gave it. As with the
// plug-in, answers come on the next Update.
using System;
using System.Collections.Generic;
using AppleAuth.Enums;
using AppleAuth.Interfaces;
using AppleAuth.Native;

namespace AppleAuth
{
    public struct AppleAuthLoginArgs
    {
        public AppleAuthLoginArgs(LoginOptions p_options)
        {
        }
    }

    public struct AppleAuthQuickLoginArgs
    {
    }

    public interface IAppleAuthManager
    {
        void LoginWithAppleId(AppleAuthLoginArgs p_loginArgs, Action<ICredential> p_successCallback, Action<IAppleError> p_errorCallback);
        void QuickLogin(AppleAuthQuickLoginArgs p_quickLoginArgs, Action<ICredential> p_successCallback, Action<IAppleError> p_errorCallback);
        void GetCredentialState(string p_userId, Action<CredentialState> p_successCallback, Action<IAppleError> p_errorCallback);
        void SetCredentialsRevokedCallback(Action<string> p_credentialsRevokedCallback);
        /// <summary>Runs the answers that have come since the last call.</summary>
        void Update();
    }

    public class AppleAuthManager : IAppleAuthManager
    {
        /// <summary>False here; only a test sets it.</summary>
        public static bool IsCurrentPlatformSupported { get; set; }

        /// <summary>The account that is signed in; null (nobody) unless a test sets it.</summary>
        public static IAppleIDCredential SignedInCredential { get; set; }

        private readonly Queue<Action> _queueAnswers = new Queue<Action>();
        private Action<string> _credentialsRevokedCallback;

        public AppleAuthManager(PayloadDeserializer p_payloadDeserializer)
        {
        }

        public void LoginWithAppleId(AppleAuthLoginArgs p_loginArgs, Action<ICredential> p_successCallback, Action<IAppleError> p_errorCallback)
        {
            AnswerLogin(p_successCallback, p_errorCallback);
        }

        public void QuickLogin(AppleAuthQuickLoginArgs p_quickLoginArgs, Action<ICredential> p_successCallback, Action<IAppleError> p_errorCallback)
        {
            AnswerLogin(p_successCallback, p_errorCallback);
        }

        public void GetCredentialState(string p_userId, Action<CredentialState> p_successCallback, Action<IAppleError> p_errorCallback)
        {
            IAppleIDCredential __credential = SignedInCredential;
            CredentialState __state = __credential != null && __credential.User == p_userId ? __credential.State : CredentialState.NotFound;
            _queueAnswers.Enqueue(() => p_successCallback?.Invoke(__state));
        }

        public void SetCredentialsRevokedCallback(Action<string> p_credentialsRevokedCallback)
        {
            _credentialsRevokedCallback = p_credentialsRevokedCallback;
        }

        public void Update()
        {
            while (_queueAnswers.Count > 0)
            {
                _queueAnswers.Dequeue()();
            }
        }

        private void AnswerLogin(Action<ICredential> p_successCallback, Action<IAppleError> p_errorCallback)
        {
            IAppleIDCredential __credential = SignedInCredential;
            if (__credential != null)
            {
                _queueAnswers.Enqueue(() => p_successCallback?.Invoke(__credential));
            }
            else
            {
                _queueAnswers.Enqueue(() => p_errorCallback?.Invoke(new AppleError(AuthorizationErrorCode.Canceled)));
            }
        }

        private class AppleError : IAppleError
        {
            private readonly AuthorizationErrorCode _code;

            public AppleError(AuthorizationErrorCode p_code)
            {
                _code = p_code;
            }

            public AuthorizationErrorCode GetAuthorizationErrorCode()
            {
                return _code;
            }

            public override string ToString()
            {
                return "Sign in with Apple: " + _code;
            }
        }
    }
}
