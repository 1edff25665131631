/*
 * Wraps the backend's user account calls as asynchronous methods that each take a finish handler:
 * login, registration, password change and recovery, email and user ID checks, profile updates and
 * subscription lookup. Every public method builds its URL from GetBaseURL(false) plus a sub-path.
 * POST and PUT calls pack their arguments into one of the nested parameter structs and pass it as
 * the body, and all calls hand the request to StartRequest or StartPoolingRequest of
 * BaseBeltatoAPIConnector. Most completion lambdas parse the JSON body, read response.data,
 * convert it with a protected method from the Conversions region, and invoke the caller's handler
 * with a null sender. The handler fires on failure too, with the error and a per-method default
 * result, so callers must check Error before trusting the result.
 */
using BestHTTP;
using System;
using SimpleJSON;
using Object = System.Object;
using System.Globalization;
using Beltato.Backend.Request;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Asynchronous service class for user registration.
    ///  It connects to the back end to authenticate user's login
    /// </summary>
    public class UserRegistrationConnector : BaseBeltatoAPIConnector
    {
        /// <summary>
        /// Set endpoint
        /// </summary>
        public UserRegistrationConnector()
        {
            // Sets the base connector's _urlEndpoint for this connector. GetSubscription blanks
            // this field while building its URL and then writes it back, so any new code that
            // changes it has to keep that restore.
            _urlEndpoint = "user_registration";
        }

        public enum TagType
        {
            USER_REGISTRATION = 0
        }

        /// <summary>
        /// Each nested struct groups the arguments of one call. The login, registration, password
        /// change and profile methods pass their struct to StartRequest as the request body.
        /// CheckEmail and ForgetPassword build a struct only to carry the email into the query
        /// string and send no body.
        /// </summary>
        internal struct EmaiLoginParams
        {
            public string email;
            public string password;
        }

        internal struct FacebookLoginParams
        {
            public string userID;
        }
        internal struct AppleLoginParams
        {
            public string userID;
        }

        internal struct ChangePasswordParams
        {
            public string email;
            public string password;
        }

        internal struct ForgetPasswordParams
        {
            public string email;
        }

        internal struct RegisterEmailParams
        {
            public string email;
            public string password;
            public string firstname;
            public string lastname;
        }
        
        internal struct RegisterFacebookParams
        {
            public string email;
            public string userID;
            public string firstname;
            public string lastname;
        }
        
        internal struct RegisterAppleParams
        {
            public string email;
            public string userID;
            public string firstname;
            public string lastname;
            public string userType;
        }

        internal struct CheckEmailParams
        {
            public string email;

        }
        
        internal struct CheckUserIDParams
        {
            public string userID;

        }
        
        internal struct UserDetailsParams
        {
            public string email;

        }
        
        internal struct CheckRegistrationCodeParams
        {
            public string registrationCode;
        }
        
        internal struct UserBioParams
        {
            public string email;
            public string bio;
        }

        /// <summary>
        /// Carries the same email and bio as UserBioParams plus phone, city and linkedin. The
        /// longer FillUserRegistrationBio overload sends it to the same /fillUserRegistrationBio
        /// path.
        /// </summary>
        internal struct UserProfileParams
        {
            public string email;
            public string bio;
            public string phone;
            public string city;
            public string linkedin;
        }

        internal struct UserContactParams
        {
            public string email;
            public string contactEmail;
        }

        /// <summary>
        /// Change password
        /// </summary>
        /// <param name="p_userEmail">User email</param>
        /// <param name="p_userPassword">New password</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void ChangePassword(string p_userEmail, string p_userPassword, EventHandler<OnChangePasswordFinishEventArgs> p_callbackFinish)
        {
            var ChangePasswordParam = new ChangePasswordParams
            {
                email = p_userEmail,
                password = p_userPassword
            };

            // POSTs the email and new password to /changePassword. The outcome comes only from the
            // response.data text, mapped by ConvertResponseToChangePasswordResponse.
            StartRequest(
                HTTPMethods.Post,
                RequestProcessType.USER_GET,

                0,

                GetBaseURL(false) + "/changePassword",
                ChangePasswordParam,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    // NONE is both the value for a transport error and the converter's value for
                    // unknown text, so callers must look at Error to tell the two apart.
                    ChangePasswordResponse changePasswordResponse = ChangePasswordResponse.NONE;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        // response.data is a JSONNode and becomes the converter's string argument
                        // through SimpleJSON's implicit conversion to string.
                        changePasswordResponse = ConvertResponseToChangePasswordResponse(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                    }

                    // The sender is always null, and this line runs on success and on failure
                    // alike.
                    p_callbackFinish?.Invoke(null, new OnChangePasswordFinishEventArgs(p_eventArgs.Error, changePasswordResponse));
                });
        }


        /// <summary>
        /// Check email
        /// </summary>
        /// <param name="p_requestProcessType"></param>
        /// <param name="p_userEmail">User email</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void CheckEmail(RequestProcessType p_requestProcessType, string p_userEmail, EventHandler<OnCheckEmailFinishEventArgs> p_callbackFinish)
        {
            // The struct only holds the email on its way into the query string; this GET has no
            // body.
            var checkEmailParams = new CheckEmailParams {email = p_userEmail};

            // Uri.EscapeDataString percent-encodes reserved characters so the address stays one
            // query value. For example, "a+b@c" becomes "a%2Bb%40c". The ?? turns a null email
            // into an empty value, because EscapeDataString throws ArgumentNullException on null.
            // The caller picks the RequestProcessType here, unlike most methods in this class,
            // which fix it.
            StartRequest(
                HTTPMethods.Get,
                p_requestProcessType,

                0,

                GetBaseURL(false) + "/checkMail?email=" + Uri.EscapeDataString(checkEmailParams.email ?? string.Empty),
                null,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    // Stays NONE only when the request fails. After a successful request,
                    // ConvertResponseToCheckEmailResponse can still return NONE for text it does
                    // not recognise.
                    CheckEmailResponse checkEmailResponse = CheckEmailResponse.NONE;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        checkEmailResponse = ConvertResponseToCheckEmailResponse(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                    }

                    p_callbackFinish?.Invoke(null, new OnCheckEmailFinishEventArgs(p_eventArgs.Error, checkEmailResponse));
                });
        }

        /// <summary>
        /// Poll the service for an authorization code,
        ///  which was set by the user under his account page.
        /// </summary>
        /// <param name="p_token"></param>
        /// <param name="p_callbackFinish"></param>
        public void CheckFacebookRegisterAuthorization(string p_token,
                                                       EventHandler<OnCheckFacebookRegisterAuthorization> p_callbackFinish)
        {
            // Sends the GET through StartPoolingRequest instead of StartRequest, with the token as
            // the last path segment. The base class's polling rules therefore decide how often
            // this handler can run.
            StartPoolingRequest(
                HTTPMethods.Get,
                RequestProcessType.USER_GET,

                0,

                GetBaseURL(false) + "/facebookLogin/" + p_token,
                null,

                1,
                30,
                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    // Stays null whenever Error is not NONE, so the handler gets a null account on
                    // failure.
                    FacebookAccountObject fBAccountObj = null;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        // response.data must be an object with name, email and facebookId. The
                        // name is split into first and last name by the converter.
                        fBAccountObj = ConvertJSONNodeToFacebookAuthorizationModel(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                    }

                    p_callbackFinish?.Invoke(null, new OnCheckFacebookRegisterAuthorization(p_eventArgs.Error, fBAccountObj));
                });
        }

        /// <summary>
        /// Check user ID.
        /// </summary>
        /// <param name="p_requestProcessType"></param>
        /// <param name="p_userID">User ID.</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void CheckUserID(RequestProcessType p_requestProcessType,
                                string p_userID,
                                EventHandler<OnCheckUserIDFinishEventArgs> p_callbackFinish)
        {
            // Queries by user ID in the query string and leaves the process type to the caller,
            // like CheckEmail.
            StartRequest(
                    HTTPMethods.Get,
                    p_requestProcessType,

                    0,

                    GetBaseURL(false) + "/checkUserID?userID=" + p_userID,
                    null,

                    (p_source, p_eventArgs) =>
                    {
                        // NONE can survive only a failed request.
                        // ConvertResponseToCheckUserIDResponse has a default branch, so every
                        // successful response yields either registered or not registered.
                        CheckUserIDResponse checkUserIDResponse = CheckUserIDResponse.NONE;
                        
                        if (p_eventArgs.Error == RequestErrorType.NONE)
                            checkUserIDResponse = ConvertResponseToCheckUserIDResponse(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);

                        p_callbackFinish?.Invoke(null, new OnCheckUserIDFinishEventArgs(p_eventArgs.Error, checkUserIDResponse));
                    }

            );
        }
        
        /// <summary>
        /// Fetches the full user record, with the email given as a path segment and the request
        /// sent in PARALLEL mode. The record goes through the same ConvertJSONNodeToUserObject as
        /// login, so its date parsing rules apply here as well.
        /// </summary>
        public void CheckUserDetails(string p_userEmail, EventHandler<OnCheckUserDetailsFinishEventArgs> p_callbackFinish)
        {
            StartRequest(
                HTTPMethods.Get,
                RequestProcessType.PARALLEL,

                0,

                GetBaseURL(false) + "/details/" + p_userEmail,
                null,
                
                (p_source, p_eventArgs) =>
                {
                    // Null tells the handler that the request failed.
                    UserObject userObject = null;
                    
                     if (p_eventArgs.Error == RequestErrorType.NONE)
                     {
                         userObject = ConvertJSONNodeToUserObject(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                     }

                     p_callbackFinish?.Invoke(null, new OnCheckUserDetailsFinishEventArgs(p_eventArgs.Error, userObject));
                });
        }
        
        /// <summary>
        /// Takes no input and reports the region text returned in response.data.
        /// </summary>
        public void CheckUserRegion(EventHandler<OnCheckUserRegionFinishEventArgs> p_callbackFinish)
        {
            StartRequest(
                HTTPMethods.Get,
                RequestProcessType.PARALLEL,

                0,

                GetBaseURL(false) + "/defineRegion",
                null,
                
                (p_source, p_eventArgs) =>
                {
                    // An empty string, not null, is what the handler receives when the request
                    // failed.
                    string defineRegion = string.Empty;
                    
                     if (p_eventArgs.Error == RequestErrorType.NONE)
                     {
                         // Assigned through SimpleJSON's implicit JSONNode-to-string conversion,
                         // so response.data is expected to be a JSON string value.
                         defineRegion = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                     }
                
                     p_callbackFinish?.Invoke(null, new OnCheckUserRegionFinishEventArgs(p_eventArgs.Error, defineRegion));
                });
        }

        /// <summary>
        /// Recover password
        /// </summary>
        /// <param name="p_email">Forget password email</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void ForgetPassword(string p_email, EventHandler<OnForgetPasswordFinishEventArgs> p_callbackFinish)
        {
            var forgetPassword = new ForgetPasswordParams {email = p_email};
            
            // Requests a password recovery email. The address is escaped into the query string the
            // same way as in CheckEmail, with null treated as empty.
            StartRequest(
                HTTPMethods.Get,
                RequestProcessType.USER_GET,
                
                0,

                GetBaseURL(false) + "/forgotPassword?email=" + Uri.EscapeDataString(forgetPassword.email ?? string.Empty),
                null,
                
                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    // EMAIL_NOT_SENT is the result for transport errors too. The converter returns
                    // EMAIL_SENT only for the exact text "E-mail sent", so every other outcome
                    // looks the same to the caller.
                    ForgetPasswordResponse forgetPasswordResponse = 
                        ForgetPasswordResponse.EMAIL_NOT_SENT;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        forgetPasswordResponse =
                            ConvertResponseToForgetPasswordResponse(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                    }

                    p_callbackFinish?.Invoke(null, new OnForgetPasswordFinishEventArgs(p_eventArgs.Error, forgetPasswordResponse));
                });
        }

        /// <summary>
        /// Login with email.
        /// </summary>
        /// <param name="p_email">User's email.</param>
        /// <param name="p_password">Password.</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void LogInWithEmail(string p_userEmail, string p_password, EventHandler<OnLogInFinishEventArgs> p_callbackFinish)
        {
            var emailLoginParam = new EmaiLoginParams
            {
                email = p_userEmail,
                password = p_password
            };

            // POSTs the credentials to /login. LogInWithFacebook and LogInWithApple share this
            // completion logic and differ only in path and body struct.
            StartRequest(
                HTTPMethods.Post,
                RequestProcessType.USER_GET,

                0,

                GetBaseURL(false) + "/login",
                emailLoginParam,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    UserObject userObject = null;
                    // LOGIN_FAIL remains on transport errors. userObject is non-null only together
                    // with SUCCESS.
                    LoginResponse loginResponse = LoginResponse.LOGIN_FAIL;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        // SimpleJSON's ToString() renders a string node with its JSON quotes, so a
                        // type of error appears as the quoted text "\"error\"". Any other rendered
                        // type takes the success branch.
                        if (JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["type"].ToString() == "\"error\"")
                        {
                            // In the error case, response.data holds a message such as "Expired"
                            // or "empty value", which ConvertResponseToLoginResponse maps to a
                            // LoginResponse.
                            loginResponse = ConvertResponseToLoginResponse(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                        }
                        else
                        {
                            loginResponse = LoginResponse.SUCCESS;
                            // In the success case, response.data is the user record. If its
                            // activation or expiration date does not match FORMAT_DATE,
                            // ConvertJSONNodeToUserObject throws, and the exception leaves this
                            // lambda before the handler is invoked.
                            userObject = ConvertJSONNodeToUserObject(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                        }
                    }

                    p_callbackFinish?.Invoke(null, new OnLogInFinishEventArgs(p_eventArgs.Error, userObject, loginResponse));
                });
        }
        
        
         /// <summary>
        /// Get active user subscription for this user.
        /// </summary>
        /// <param name="p_userEmail">User's userID/email.</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void GetSubscription(string p_userEmail, EventHandler<OnGetSubscriptionFinishEventArgs> p_callbackFinish)
        {
            // Saves _urlEndpoint so it can be blanked while the /products/getSubscription URL is
            // built.
            string startUrl = _urlEndpoint;

            _urlEndpoint = "";

            // GetBaseURL(false) is evaluated as an argument before StartRequest runs, so it sees
            // the blank endpoint. The response arrives later, but the restore below happens right
            // after StartRequest returns.
            StartRequest(
                HTTPMethods.Get,
                RequestProcessType.USER_GET,

                0,

                GetBaseURL(false) + "/products/getSubscription/" + p_userEmail,
                null,
                
                (p_source, p_eventArgs) =>
                {
                    // Null covers three cases: no active subscription, a server error type, and a
                    // failed request. Only Error separates the failed request from the other two.
                    UserObject.Subscription activeSubscription = null;

                    // A request that succeeds but whose response.type renders as the quoted error
                    // text also leaves the result null.
                    if (p_eventArgs.Error == RequestErrorType.NONE
                        && JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["type"].ToString() != "\"error\"")
                    {
                        var subscription = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                        
                        // An empty data array means no subscription. Removing spaces turns "[ ]"
                        // into "[]", so both spellings are skipped, as is blank text.
                        if (!string.IsNullOrWhiteSpace(subscription.ToString())
                            && subscription.ToString().Replace(" ","") != "[]")
                        {
                            // Expects productName, label, description, period, interval, type and
                            // an expirationDate in FORMAT_DATE.
                            activeSubscription = ConvertJSONNodeToSubscriptionObject(subscription);
                        }
                    }

                    p_callbackFinish?.Invoke(null, new OnGetSubscriptionFinishEventArgs(p_eventArgs.Error, activeSubscription));
                });

            // Puts back the saved endpoint so later calls on this connector build URLs under
            // user_registration again.
            _urlEndpoint = startUrl;
        }

        /// <summary>
        /// Login with Facebook
        /// </summary>
        /// <param name="p_userID">Facebook ID.</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void LogInWithFacebook(string p_userID, EventHandler<OnLogInFinishEventArgs> p_callbackFinish)
        {
            // The body carries only the Facebook user ID. Response handling matches
            // LogInWithEmail, posted to /login/facebook.
            var emailLoginParam = new FacebookLoginParams { userID = p_userID };

            StartRequest(
                HTTPMethods.Post,
                RequestProcessType.USER_GET,

                0,

                GetBaseURL(false) + "/login/facebook",
                emailLoginParam,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    UserObject userObject = null;
                    LoginResponse loginResponse = LoginResponse.LOGIN_FAIL;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        if (JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["type"].ToString() == "\"error\"")
                        {
                            loginResponse = ConvertResponseToLoginResponse(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                        }
                        else
                        {
                            loginResponse = LoginResponse.SUCCESS;
                            userObject = ConvertJSONNodeToUserObject(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                        }
                    }

                    p_callbackFinish?.Invoke(null, new OnLogInFinishEventArgs(p_eventArgs.Error, userObject, loginResponse));
                });
        }
        
        /// <summary>
        /// Login with Apple
        /// </summary>
        /// <param name="p_userID">Apple ID.</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void LogInWithApple(string p_userID, EventHandler<OnLogInFinishEventArgs> p_callbackFinish)
        {
            // The body carries only the Apple user ID. Response handling matches LogInWithEmail,
            // posted to /login/apple.
            var emailLoginParam = new AppleLoginParams { userID = p_userID };

            StartRequest(
                HTTPMethods.Post,
                RequestProcessType.USER_GET,

                0,

                GetBaseURL(false) + "/login/apple",
                emailLoginParam,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    UserObject userObject = null;
                    LoginResponse loginResponse = LoginResponse.LOGIN_FAIL;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        if (JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["type"].ToString() == "\"error\"")
                        {
                            loginResponse = ConvertResponseToLoginResponse(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                        }
                        else
                        {
                            loginResponse = LoginResponse.SUCCESS;
                            userObject = ConvertJSONNodeToUserObject(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                        }
                    }

                    p_callbackFinish?.Invoke(null, new OnLogInFinishEventArgs(p_eventArgs.Error, userObject, loginResponse));
                });
        }

        /// <summary>
        /// Registers new user with email.
        /// </summary>
        /// <param name="p_emailAddress">User's email.</param>
        /// <param name="p_password">Password.</param>
        /// <param name="p_firstName">First name</param>
        /// <param name="p_lastName">Last name</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void RegisterWithEmail(string p_emailAddress,
                                      string p_password,
                                      string p_firstName,
                                      string p_lastName,
                                      EventHandler<OnRegisterFinishEventArgs> p_callbackFinish)
        {
            var registerParams = new RegisterEmailParams
            {
                email = p_emailAddress,
                password = p_password,
                firstname = p_firstName,
                lastname = p_lastName
            };

            // POSTs email, password and names to /register, and reads the outcome from the
            // response.data text.
            StartRequest(

                    HTTPMethods.Post,
                    RequestProcessType.USER_GET,

                    0,

                    GetBaseURL(false) + "/register",
                    registerParams,

                    //Subscribe for finish event -> this begins the HttpCall
                    (p_source, p_eventArgs) =>
                    {
                        // NONE is kept only for transport errors. A successful response always
                        // goes through ConvertResponseToRegisterResponse, whose default is
                        // REGISTRY_CREATED.
                        RegisterResponse registerResponse = RegisterResponse.NONE;

                        if (p_eventArgs.Error == RequestErrorType.NONE)
                        {
                            registerResponse = ConvertResponseToRegisterResponse(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                        }

                        p_callbackFinish?.Invoke(null, new OnRegisterFinishEventArgs(p_eventArgs.Error, registerResponse));
                    }
            );
        }
        
        /// <summary>
        /// Registers new user with Facebook.
        /// </summary>
        /// <param name="p_emailAddress">User's email.</param>
        /// <param name="p_userID">User's Facebook id.</param>
        /// <param name="p_firstName">First name</param>
        /// <param name="p_lastName">Last name</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void RegisterWithFacebook(string p_emailAddress,
                                         string p_userID,
                                         string p_firstName,
                                         string p_lastName,
                                         EventHandler<OnRegisterFinishEventArgs> p_callbackFinish)
        {
            var registerParams = new RegisterFacebookParams
            {
                email = p_emailAddress,
                userID = p_userID,
                firstname = p_firstName,
                lastname = p_lastName
            };

            // POSTs email, Facebook user ID and names to /register/facebook.
            StartRequest(

                HTTPMethods.Post,
                RequestProcessType.USER_GET,

                0,

                GetBaseURL(false) + "/register/facebook",
                registerParams,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    RegisterResponse registerResponse = RegisterResponse.NONE;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        registerResponse = ConvertResponseToRegisterResponse(p_eventArgs.Response.dataAsString);
                    }

                    p_callbackFinish?.Invoke(null, new OnRegisterFinishEventArgs(p_eventArgs.Error, registerResponse));
                }
            );
        }
        
        /// <summary>
        /// Registers new user with Apple.
        /// </summary>
        /// <param name="p_emailAddress">User's email.</param>
        /// <param name="p_userID">User's Apple id.</param>
        /// <param name="p_firstName">First name</param>
        /// <param name="p_lastName">Last name</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void RegisterWithApple(string p_emailAddress,
            string p_userID,
            string p_firstName,
            string p_lastName,
            EventHandler<OnRegisterFinishEventArgs> p_callbackFinish)
        {
            var registerParams = new RegisterAppleParams
            {
                email = p_emailAddress,
                userID = p_userID,
                firstname = p_firstName,
                lastname = p_lastName
            };

            // POSTs email, Apple user ID and names to /register/apple.
            StartRequest(

                HTTPMethods.Post,
                RequestProcessType.USER_GET,

                0,

                GetBaseURL(false) + "/register/apple",
                registerParams,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    RegisterResponse registerResponse = RegisterResponse.NONE;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        registerResponse = ConvertResponseToRegisterResponse(p_eventArgs.Response.dataAsString);
                    }

                    p_callbackFinish?.Invoke(null, new OnRegisterFinishEventArgs(p_eventArgs.Error, registerResponse));
                }
            );
        }
        /// <summary>
        /// Update user with email.
        /// </summary>
        /// <param name="p_userEmail">User's email.</param>
        /// <param name="p_bio">User's text.</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void FillUserRegistrationBio(string p_userEmail,
                                            string p_bio,
                                            EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            var userBioParam = new UserBioParams
            {
                email = p_userEmail,
                bio = p_bio
            };

            // PUTs just the bio for the given email. Nothing is read from the response, so the
            // handler receives only the error status.
            StartRequest(
                HTTPMethods.Put,
                RequestProcessType.USER_SAVE,

                0,

                GetBaseURL(false) + "/fillUserRegistrationBio",
                userBioParam,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    p_callbackFinish?.Invoke(null, new OnConnectFinishEventArgs(p_eventArgs.Error));
                }
            );
        }

        /// <summary>
        /// Update user's bio, phone, city and linkedin with email.
        /// </summary>
        /// <param name="p_userEmail">User's email.</param>
        /// <param name="p_bio">User's text.</param>
        /// <param name="p_phone">User's phone.</param>
        /// <param name="p_city">User's city.</param>
        /// <param name="p_linkedin">User's linkedin.</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void FillUserRegistrationBio(string p_userEmail,
                                            string p_bio,
                                            string p_phone,
                                            string p_city,
                                            string p_linkedin,
                                            EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            var userProfileParam = new UserProfileParams
            {
                email = p_userEmail,
                bio = p_bio,
                phone = p_phone,
                city = p_city,
                linkedin = p_linkedin
            };

            // Same path and response handling as the two-argument overload, with a body that also
            // carries phone, city and linkedin.
            StartRequest(
                HTTPMethods.Put,
                RequestProcessType.USER_SAVE,

                0,

                GetBaseURL(false) + "/fillUserRegistrationBio",
                userProfileParam,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    p_callbackFinish?.Invoke(null, new OnConnectFinishEventArgs(p_eventArgs.Error));
                }
            );
        }
        
        /// <summary>
        /// Update user with email.
        /// </summary>
        /// <param name="p_userEmail">User's email.</param>
        /// <param name="p_contactEmail">Contact email.</param>
        /// <param name="p_callbackFinish">Finished calback.</param>
        public void FillUserContact(string p_userEmail,
                                    string p_contactEmail,
                                    EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            var userContactEmailParam = new UserContactParams {email = p_userEmail, contactEmail = p_contactEmail};

            // PUTs the contact email for the account email to /contactEmail. Only the error status
            // reaches the handler.
            StartRequest(
                HTTPMethods.Put,
                RequestProcessType.USER_SAVE,

                0,

                GetBaseURL(false) + "/contactEmail",
                userContactEmailParam,

                //Subscribe for finish event -> this begins the HttpCall
                (p_source, p_eventArgs) =>
                {
                    p_callbackFinish?.Invoke(null, new OnConnectFinishEventArgs(p_eventArgs.Error));
                }
            );
        }

        #region Conversions

        /// <summary>
        /// Builds a Facebook account from response.data by splitting name on spaces. With two or
        /// more parts, the first part becomes the first name and the last part the last name, so
        /// "first middle last" gives "first" and "last" and drops the middle. A single word becomes
        /// the first name with an empty last name, and an empty name gives two empty strings.
        /// </summary>
        protected FacebookAccountObject ConvertJSONNodeToFacebookAuthorizationModel(JSONNode p_node)
        {
            var name = (string) p_node["name"];
            var arr = name.Split(' ');
            
            string fname;
            string lname;
            if (arr.Length > 1)
            {
                fname = arr[0];
                lname = arr[arr.Length-1];
            }
            else
            {
                fname = name;
                lname = "";
            }
            
            return new FacebookAccountObject(
                fname,
                lname,
                (string) p_node["email"],
                (string) p_node["facebookId"]
            );
        }

        /// <summary>
        /// Maps the user record onto UserObject's constructor by position, so the order of the
        /// arguments below must match that constructor exactly.
        /// </summary>
        protected UserObject ConvertJSONNodeToUserObject(JSONNode p_node)
        {
            // ParseExact with the invariant culture throws FormatException unless the text matches
            // FORMAT_DATE exactly. Both expirationDate and activationDate are therefore required
            // in that format.
            DateTime expirationDate = DateTime.ParseExact(p_node["expirationDate"].Value, FORMAT_DATE, System.Globalization.CultureInfo.InvariantCulture);
            DateTime activationDate = DateTime.ParseExact(p_node["activationDate"].Value, FORMAT_DATE, System.Globalization.CultureInfo.InvariantCulture);
            // Date of birth is optional. If the value is missing or malformed, TryParseExact
            // leaves dateOfBirth at DateTime.MinValue instead of throwing.
            DateTime dateOfBirth = default(DateTime);
            string dateOfBirthValue = p_node["dateOfBirth"].Value;
            if (dateOfBirthValue != null)
            {
                DateTime.TryParseExact(dateOfBirthValue, FORMAT_DATE, System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out dateOfBirth);
            }
            
            // active uses SimpleJSON's AsBool. changePassword counts as true only when its number
            // is exactly 1, so 0, 2 or a missing value all give false.
            return new UserObject(
                    (string) p_node["userID"],
                    (string) p_node["fname"],
                    (string) p_node["lname"],
                    (string) p_node["email"],
                    (string) p_node["userTeam"],
                    (string) p_node["userGroup"],
                    (string) p_node["userGroupName"],
                    (string) p_node["type"],
                    (string) p_node["region"],
                    (string) p_node["bio"],
                    (string) p_node["contactEmail"],
                    p_node["active"].AsBool,
                    p_node["changePassword"].AsInt == 1,
                    activationDate,
                    expirationDate,
                    (string) p_node["linkedin"],
                    (string) p_node["school"],
                    (string) p_node["courseGrade"],
                    (string) p_node["phone"],
                    dateOfBirth,
                    (string) p_node["city"]
            );
        }

        /// <summary>
        /// Only expirationDate is parsed strictly and throws on a mismatch. period and interval go
        /// through AsInt, which yields 0 when the value is absent or not numeric.
        /// </summary>
        protected UserObject.Subscription ConvertJSONNodeToSubscriptionObject(JSONNode p_node)
        {
            DateTime expirationDate = DateTime.ParseExact(p_node["expirationDate"].Value, FORMAT_DATE, System.Globalization.CultureInfo.InvariantCulture);
            
            return new UserObject.Subscription()
            {
                productName = (string) p_node["productName"],
                label = (string) p_node["label"],
                description = (string) p_node["description"],
                period = p_node["period"].AsInt,
                interval = p_node["interval"].AsInt,
                type = (string) p_node["type"],
                expirationDate = expirationDate
            };
        }

        //Callback loginResponse values conversion
        protected LoginResponse ConvertResponseToLoginResponse(string p_response)
        {
            // Matches exact, case-sensitive phrases. "empty value" and "Expired" get their own
            // values, and anything else, including "Login fail", becomes LOGIN_FAIL.
            switch (p_response)
            {
                case "empty value":
                    return LoginResponse.EMAIL_EMPTY;
                case "Expired":
                    return LoginResponse.EXPIRED;
                case "Login fail":
                default:
                    return LoginResponse.LOGIN_FAIL;
            }
        }

        //Callback forgetPasswordResponse values conversion
        protected ForgetPasswordResponse ConvertResponseToForgetPasswordResponse(string p_response)
        {
            // The three named failure phrases share the default branch, so they mean the same as
            // any unknown text.
            switch (p_response)
            {
                case "E-mail sent":
                    return ForgetPasswordResponse.EMAIL_SENT;
                case "E-mail not provided":
                case "User not found":
                case "Internal server error":
                default:
                    return ForgetPasswordResponse.EMAIL_NOT_SENT;
            }
        }

        //Callback registerResponse values conversion
        protected RegisterResponse ConvertResponseToRegisterResponse(string p_response)
        {
            // Only the exact phrases below map to specific failures. Any other text, including a
            // success message, yields REGISTRY_CREATED.
            switch (p_response)
            {
                case "Invalid password":
                    return RegisterResponse.INVALID_PASSWORD;
                case "E-mail already registered":
                    return RegisterResponse.INVALID_PASSWORD;
                case "UserID not provided":
                    return RegisterResponse.USERID_NOT_PROVIDED;
                case "UserID already registered":
                    return RegisterResponse.USERID_ALREADY_REGISTERED;
                case "Wrong registration code":
                    return RegisterResponse.WRONG_REGISTRATION_CODE;
                case "Team doesn't have a template ID.":
                    return RegisterResponse.TEAM_MISSING_TEMPLATE_ID;
                case "User doesn't have a register code.":
                    return RegisterResponse.USER_MISSING_REGISTER_CODE;
                default:
                    return RegisterResponse.REGISTRY_CREATED;
            }
        }
        
        protected CheckEmailResponse ConvertResponseToCheckEmailResponse(string p_response)
        {
            // Unknown text yields NONE, the same value CheckEmail reports when the request itself
            // fails.
            switch (p_response)
            {
                case "Valid E-mail":
                    return CheckEmailResponse.VALID_EMAIL;
                case "Change password":
                    return CheckEmailResponse.CHANGE_PASSWORD;
                case "E-mail registered":
                    return CheckEmailResponse.EMAIL_REGISTERED;
                case "Inactive user":
                    return CheckEmailResponse.INACTIVE_USER;
                case "Invalid E-mail":
                    return CheckEmailResponse.INVALID_EMAIL;
                case "Facebook registered":
                    return CheckEmailResponse.FACEBOOK_REGISTERED;
                case "Apple registered":
                    return CheckEmailResponse.APPLE_REGISTERED;
                default:
                    return CheckEmailResponse.NONE;
            }
        }
        
        protected CheckUserIDResponse ConvertResponseToCheckUserIDResponse(string p_response)
        {
            // Only the exact phrase "UserID registered" yields USERID_REGISTRED. Every other text
            // counts as not registered.
            switch (p_response)
            {
                case "UserID registered":
                    return CheckUserIDResponse.USERID_REGISTRED;
                case "UserID not registered":
                default:
                    return CheckUserIDResponse.USERID_NOT_REGISTRED;
            }
        }
        
        //Callback changePasswordResponse values conversion
        protected ChangePasswordResponse ConvertResponseToChangePasswordResponse(string p_response)
        {
            // Matching is case-sensitive, so the success phrase must arrive as "user updated" in
            // lower case to yield USER_UPDATED. Unknown text gives NONE.
            switch (p_response)
            {
                case "Invalid password":
                    return ChangePasswordResponse.INVALID_PASSWORD;
                case "empty value":
                    return ChangePasswordResponse.EMPTY_VALUES;
                case "User not found":
                    return ChangePasswordResponse.USER_NOT_FOUND;
                case "user updated":
                    return ChangePasswordResponse.USER_UPDATED;
                default:
                    return ChangePasswordResponse.NONE;
            }
        }
        #endregion
    }
}
