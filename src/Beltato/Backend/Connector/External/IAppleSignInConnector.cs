/*
 * Sign in with Apple contract in which every call reports through callbacks; the credential check
 * separates AppleAuth's CredentialState on success from an AuthorizationErrorCode on failure, and
 * onSignInRevoke is offered to listeners.
 */
using System;
using AppleAuth.Enums;

namespace Beltato.Backend.Connector.External
{
    public interface IAppleSignInConnector
    {
        event Action onSignInRevoke;

        void Initialize(Action<bool> p_callbackFinish);
        void AttemptQuickLogin(Action<bool> p_callback);
        void SignInWithApple(EventHandler<OnAppleLogInFinishEventArgs> p_callbackFinish);
        void CheckCredentialStatusForUserId(string p_appleUserId, Action<CredentialState> p_successCallback, Action<AuthorizationErrorCode> p_callbackError);
    }
}
