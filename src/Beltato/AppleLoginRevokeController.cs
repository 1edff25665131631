/*
 * Signs the user out when their Apple sign-in is revoked, either through the connector's revoke
 * event or through a credential check each time the app resumes. Enable wires both handlers and
 * Disable unhooks them, so revocation is acted on only between those two calls.
 */
using AppleAuth.Enums;
using Beltato.Backend.Connector.External;

namespace Beltato
{
    public class AppleLoginRevokeController : IAppleLoginRevokeController
    {
        private readonly IAppleSignInConnector _appleConnector;
        private readonly ISignOutService _signOutService;
        private readonly IAppSuspendEventListener _suspendEventListener;
        private readonly IUserInfoProvider _userProvider;

        public AppleLoginRevokeController(IAppleSignInConnector p_appleConnector,
                                          ISignOutService p_signOutService,
                                          IAppSuspendEventListener p_suspendEventListener,
                                          IUserInfoProvider p_userProvider)
        {
            _appleConnector = p_appleConnector;
            _signOutService = p_signOutService;
            _suspendEventListener = p_suspendEventListener;
            _userProvider = p_userProvider;
        }
        
        public void Enable()
        {
            // Removing before adding keeps each handler registered once, so calling Enable twice
            // does not make one revoke or one resume trigger two sign-outs.
            _appleConnector.onSignInRevoke -= _signOutService.SignOut;
            _appleConnector.onSignInRevoke += _signOutService.SignOut;
            
            _suspendEventListener.onAppResume -= CheckRevokeOnResume;
            _suspendEventListener.onAppResume += CheckRevokeOnResume;
        }

        public void Disable()
        {
            _appleConnector.onSignInRevoke -= _signOutService.SignOut;
            _suspendEventListener.onAppResume -= CheckRevokeOnResume;
        }

        /// <summary>
        /// Only users whose type is "apple" are checked; for anyone else nothing is queried. The
        /// outcome comes back through the callbacks: only a Revoked state signs out, and any error
        /// code is ignored.
        /// </summary>
        private void CheckRevokeOnResume()
        {
            if (_userProvider.User.type == "apple")
            {
                _appleConnector.CheckCredentialStatusForUserId(_userProvider.User.userID,
                            p_credentialState =>
                            {
                                if (p_credentialState == CredentialState.Revoked)
                                {
                                    _signOutService.SignOut();
                                }
                            },
                            p_errorCode => { });
            }
        }
    }
}
