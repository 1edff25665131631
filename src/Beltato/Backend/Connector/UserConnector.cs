/*
 * Defines the result types handed to user-related request handlers. Each extends
 * OnConnectFinishEventArgs, which carries the request error. Each adds one or two result
 * properties that are set only by its constructor and have private setters. Handlers therefore
 * read a fixed snapshot of the outcome together with its error value. Results may be null when the
 * error is not NONE, depending on what the code that builds them passes in.
 */
using Beltato.Backend.Request;
using BestHTTP;
using SimpleJSON;


namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Carries the user object returned by a user-details check.
    /// </summary>
    public class OnCheckUserDetailsFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnCheckUserDetailsFinishEventArgs(RequestErrorType p_requestError, UserObject p_user) : base(p_requestError)
        {
            this.UserObject = p_user;
        }
        public UserObject UserObject { get; private set; }
    }

    /// <summary>
    /// Wraps the response to an email check.
    /// </summary>
    public class OnCheckEmailFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnCheckEmailFinishEventArgs(RequestErrorType p_requestError, CheckEmailResponse p_EmailResponse) : base(p_requestError)
        {
            EmailResponse = p_EmailResponse;
        }

        public CheckEmailResponse EmailResponse { get; private set; }
    }

    /// <summary>
    /// Carries the Facebook account data from a registration authorization check.
    /// </summary>
    public class OnCheckFacebookRegisterAuthorization : OnConnectFinishEventArgs
    {
        public OnCheckFacebookRegisterAuthorization(RequestErrorType p_requestError, FacebookAccountObject p_authorization) : base(p_requestError)
        {
            FacebookAccount = p_authorization;
        }

        public FacebookAccountObject FacebookAccount { get; private set; }
    }

    /// <summary>
    /// Carries the region as a plain string.
    /// </summary>
    public class OnCheckUserRegionFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnCheckUserRegionFinishEventArgs(RequestErrorType p_requestError, string p_region) : base(p_requestError)
        {
            Region = p_region;
        }

        public string Region { get; private set; }
    }

    /// <summary>
    /// Wraps the response to a user id check.
    /// </summary>
    public class OnCheckUserIDFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnCheckUserIDFinishEventArgs(RequestErrorType p_requestError, CheckUserIDResponse p_checkUserIDResponse) : base(p_requestError)
        {
            UserIDResponse = p_checkUserIDResponse;
        }

        public CheckUserIDResponse UserIDResponse { get; private set; }
    }

    public class OnChangePasswordFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnChangePasswordFinishEventArgs(RequestErrorType p_requestError, ChangePasswordResponse p_changePasswordResponse) : base(p_requestError)
        {
            this.ChangePasswordResponse = p_changePasswordResponse;
        }

        public ChangePasswordResponse ChangePasswordResponse { get; private set; }
    }

    /// <summary>
    /// Wraps the response to a forgotten-password request.
    /// </summary>
    public class OnForgetPasswordFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnForgetPasswordFinishEventArgs(RequestErrorType p_requestError, ForgetPasswordResponse p_forgetPasswordResponse) : base(p_requestError)
        {
            this.ForgetPasswordResponse = p_forgetPasswordResponse;
        }

        public ForgetPasswordResponse ForgetPasswordResponse { get; private set; }
    }

    /// <summary>
    /// Carries the Subscription type nested in UserObject, not a whole user.
    /// </summary>
    public class OnGetSubscriptionFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnGetSubscriptionFinishEventArgs(RequestErrorType p_requestError, UserObject.Subscription p_subscription) : base(p_requestError)
        {
            SubscriptionData = p_subscription;
        }

        public UserObject.Subscription SubscriptionData { get; private set; }
    }

    /// <summary>
    /// Login is the only case here carrying two results: the user object and the login response,
    /// both set in the constructor.
    /// </summary>
    public class OnLogInFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnLogInFinishEventArgs(RequestErrorType p_requestError, UserObject p_userObject, LoginResponse p_loginResponse) : base(p_requestError)
        {
            this.UserObject = p_userObject;
            this.LoginResponse = p_loginResponse;
        }

        public UserObject UserObject { get; private set; }
        public LoginResponse LoginResponse { get; private set; }
    }

    public class OnRegisterFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnRegisterFinishEventArgs(RequestErrorType p_requestError, RegisterResponse p_registerResponse) : base(p_requestError)
        {
            this.registerResponse = p_registerResponse;
        }

        /// <summary>
        /// This property name starts with a lower-case letter, unlike the others, so handlers must
        /// use that spelling.
        /// </summary>
        public RegisterResponse registerResponse { get; private set; }
    }
}
