/*
 * Manages a user's account and progress data by connecting the remote user API, platform sign-in
 * connectors, an in-memory user cache and several local DAOs. Login paths turn the server's user
 * object into a UserProfileVO, put it in the cache and the local profile table, and store its
 * email in the encrypted data for later automatic login. LogInLastLoggedInUser picks the automatic
 * login path from the stored profile's type. Performance and TOC records are written locally
 * first, then sent to the server and marked as sent. A refresh builds four nested commands in a
 * fixed order and runs them through a command query whose finish and stop events drive the
 * progress, success and failure callbacks.
 */
using Beltato.Backend.Connector;
using Beltato.Backend.Connector.External;
using Beltato.Backend.Cache;
using Beltato.Backend.DAO;
using Beltato.Utility;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Beltato.Backend
{
    public class UserInterpreter
    {
		#region Private Properties
		/// <summary>
		/// Each value names one refresh step. It is also the command type that the nested update
		/// classes pass to their base and return from Execute, so CommandQuery_OnCommandFinish can
		/// tell which step just ended.
		/// </summary>
		private enum UpdateProcessType
        {
			SAVE_UNSENT_USER_TOC_TO_SERVER,
			SAVE_UNSENT_USER_PERFORMANCE_TO_SERVER,
			UPDATE_LOCAL_USER_TOC_DATA,
			UPDATE_LOCAL_USER_PERFORMANCE_DATA
		}

		/// <summary>
		/// Fixed order of the refresh steps, built once in the static constructor and wrapped
		/// read-only. StartUserRefresh enqueues commands in this order. Its last entry is the one
		/// whose completion fires the refresh success callback, and its Count is the denominator of
		/// the progress value.
		/// </summary>
		private static readonly IList<UpdateProcessType> LIST_UPDATE_PROCESS_ORDER;
		#endregion Private Properties

		#region Private Properties
		//REFRESH
		private System.Action<float> _callbackRefreshProgress;
		/// <summary>
		/// Refresh callbacks live in fields rather than closures because the command query event
		/// handlers need them after StartUserRefresh returns. A second StartUserRefresh overwrites
		/// them, so only the latest caller's callbacks are invoked.
		/// </summary>
		private System.Action _callbackRefreshFinish;
		private System.Action _callbackRefreshFail;
		#endregion Private Properties

		#region Private Properties
		/// <summary>
		/// Holds the logged-in profile. Login paths set it, LogOut clears it, and IsUserLogged,
		/// GetCachedUser and the Fill methods read it or change it in place.
		/// </summary>
		private Backend.Cache.UserCache _userCache;
		#endregion Private Properties

		#region DAO
		/// <summary>
		/// Each DAO is built in the constructor with its own name string and is shared by the
		/// public methods and the nested refresh commands, which reach these private fields through
		/// their interpreter reference.
		/// </summary>
		private EncryptedDataDAO _encryptedDataDAO;
		private TOCDAO _tocDAO;
        private UserProfileDAO _userProfileDAO;
        private UserPerformanceDAO _userPerformanceDAO;
        private UserTOCDAO _userTOCDAO;
        #endregion DAO

        /// <summary>
        /// Runs the refresh commands keyed by UpdateProcessType. It is created once and reused:
        /// StartUserRefresh clears it before adding a new set.
        /// </summary>
        private CommandQuery<UpdateProcessType> _commandQuery;

        #region Public Methods
        public UserInterpreter ()
        {
			_userCache = new Cache.UserCache ();
			
			_tocDAO = new TOCDAO ("TOC");
			_encryptedDataDAO = new EncryptedDataDAO ("EncryptedData");
			_userProfileDAO = new UserProfileDAO ("UserProfile");
			_userPerformanceDAO = new UserPerformanceDAO ("UserPerformance");
			_userTOCDAO = new UserTOCDAO ("UserTOC");

			_commandQuery = new CommandQuery<UpdateProcessType> ();
		}

		//DATABASE
		public void AddUserPerformance(UserPerformanceVO p_userPerformanceVO, List<PortfolioVO.PortfolioRiskReturn> p_listPortfolioRiskReturn, System.Action p_callbackFinish)
		{
			// The record is added locally first. Only once that completes is it sent to the
			// server. After the server accepts it, the portfolio risk and return list is sent. If
			// the server rejects the record, p_callbackFinish is used as the fail callback, so the
			// caller is still notified but the portfolio step is skipped.
			_userPerformanceDAO.Add (p_userPerformanceVO, () => 
			{
				AddUserPerformanceToServer(p_userPerformanceVO, () => 
				{ 
					AddPortfolioPerformanceToServer(p_userPerformanceVO, p_listPortfolioRiskReturn, p_callbackFinish);
				}, p_callbackFinish);
			});
		}

		public void AddUserTOC(UserTOCVO p_userTOCVO, System.Action p_callbackFinish)
		{
			_userTOCDAO.Add (p_userTOCVO, () => 
			{
				// The same callback is passed for both success and failure, so the caller is
				// notified either way and cannot tell whether the server accepted the record.
				AddUserTOCToServer(p_userTOCVO, p_callbackFinish, p_callbackFinish);
			});
		}

		//CONNECTOR
		public void ChangePassword(string p_userEmail, string p_newPassword, System.Action<ChangePasswordResponse> p_callbackFinish)
		{
			// Thin wrapper: unpacks the response from the event args and hands only it to the
			// caller. The callback may be null.
			ConnectorManager.BeltatoAPI.UserRegistration.ChangePassword (p_userEmail, p_newPassword, (object p_source, OnChangePasswordFinishEventArgs p_eventArgs) => 
			{
				p_callbackFinish?.Invoke(p_eventArgs.ChangePasswordResponse);
			});
		}

		public void CheckEmail(string p_userEmail, System.Action<CheckEmailResponse> p_callbackFinish)
		{
			// The request is sent with RequestProcessType.USER_GET, and only the email response
			// reaches the caller.
			ConnectorManager.BeltatoAPI.UserRegistration.CheckEmail (RequestProcessType.USER_GET, p_userEmail, (object p_source, OnCheckEmailFinishEventArgs p_eventArgs) => 
			{
				p_callbackFinish?.Invoke (p_eventArgs.EmailResponse);
			});
		}

		public void CheckId(string p_userId, System.Action<CheckUserIDResponse> p_callbackFinish)
		{
			// Same shape as CheckEmail, but for a user ID.
			ConnectorManager.BeltatoAPI.UserRegistration.CheckUserID (RequestProcessType.USER_GET, p_userId, (object p_source, OnCheckUserIDFinishEventArgs p_eventArgs) =>
			{
				p_callbackFinish?.Invoke (p_eventArgs.UserIDResponse);
			});
		}

		public void CheckUserDetails(string p_userEmail, System.Action<bool, UserProfileVO> p_calllbackFinish)
		{
			// On failure the callback receives false and a null profile. On success the server's
			// user object is converted, including the "null" to empty string mapping in
			// ConvertUserObjectToValueObject.
			ConnectorManager.BeltatoAPI.UserRegistration.CheckUserDetails (p_userEmail, (object p_source, OnCheckUserDetailsFinishEventArgs p_eventArgs) =>
			{
				UserProfileVO __userProfileVO = null;
				if (p_eventArgs.IsSuccess)
				{
					__userProfileVO = ConvertUserObjectToValueObject(p_eventArgs.UserObject);
				}

				p_calllbackFinish?.Invoke(p_eventArgs.IsSuccess, __userProfileVO);
			});
		}

		public void GetUserSubscription(UserProfileVO p_userProfileVO, System.Action<bool> p_calllbackFinish)
		{
			// Looks up the subscription by the profile's email. On success the data is written
			// into the passed profile object in place. On failure that object is left unchanged.
			// Either way the caller gets the success flag.
			ConnectorManager.BeltatoAPI.UserRegistration.GetSubscription (p_userProfileVO.email, (object p_source, OnGetSubscriptionFinishEventArgs p_eventArgs) =>
			{
				if (p_eventArgs.IsSuccess)
				{
					AddSubscriptionDataToValueObject(p_userProfileVO, p_eventArgs.SubscriptionData);
				}

				p_calllbackFinish?.Invoke(p_eventArgs.IsSuccess);
			});
		}

		public void UpdateCurrentUserSubscription(System.Action<bool> p_calllbackFinish)
		{
			// Works on the cached profile object itself, so the subscription that
			// GetUserSubscription writes into it is what gets persisted. The cache must hold a
			// profile, or reading its email throws.
			GetUserSubscription(_userCache.UserProfileVO, (bool p_success) => 
			{
				if (p_success)
                {
					// The profile is saved locally only after a successful lookup, so a failed
					// request leaves the stored row as it was.
					_userProfileDAO.InsertOrUpdate(_userCache.UserProfileVO);
                }
				
				p_calllbackFinish?.Invoke (p_success);
			});
		}

		public void ForgetPassword(string p_userEmail, System.Action<ForgetPasswordResponse> p_callbackFinish)
		{
			ConnectorManager.BeltatoAPI.UserRegistration.ForgetPassword(p_userEmail, (object p_source, OnForgetPasswordFinishEventArgs p_eventArgs) => 
			{
				p_callbackFinish?.Invoke(p_eventArgs.ForgetPasswordResponse);
			});
		}

		//EXTERNAL
		public void GetFacebookAccount(System.EventHandler<GetFacebookAccountFinish> p_callbackFinish)
        {
			//Request Token
			string __requestToken = System.Guid.NewGuid().ToString();

			//Open Facebook Register
			ConnectorManager.Beltato.RegisterNew.OpenFacebookRegister(__requestToken);

			//Check Authorization
			ConnectorManager.BeltatoAPI.UserRegistration.CheckFacebookRegisterAuthorization (__requestToken, (object p_source, OnCheckFacebookRegisterAuthorization p_facebookAuthorizationArgs) =>
			{
				// The same GUID token goes to the register page and to the authorization check,
				// which ties the two requests together. A failed check reports false with a null
				// account.
				if (p_facebookAuthorizationArgs.IsSuccess)
				{
					p_callbackFinish?.Invoke(null, new GetFacebookAccountFinish(true, p_facebookAuthorizationArgs.FacebookAccount));
				}
				else
				{
					p_callbackFinish?.Invoke(null, new GetFacebookAccountFinish(false, null));
				}
			});
		}

		public void GetAppleAccount(System.EventHandler<GetAppleAccountFinish> p_callbackFinish)
		{
			// Sign-in is attempted only after the connector initializes.
			AppleSignInConnector.instance.Initialize((bool p_success) =>
			{
				if (p_success)
				{
					AppleSignInConnector.instance.SignInWithApple((object p_source, OnAppleLogInFinishEventArgs p_logInEventArgs) =>
					{
						// A failed sign-in reports false with a null account.
						if (p_logInEventArgs.IsSuccess)
							p_callbackFinish?.Invoke(null, new GetAppleAccountFinish(true, p_logInEventArgs.LoginData));
						else
							p_callbackFinish?.Invoke(null, new GetAppleAccountFinish(false, null));
					});
				}
				else
				{
					// An initialization failure reports false with a new empty AppleAccountObject
					// rather than null, so callers should test the flag, not the account.
					p_callbackFinish?.Invoke(null, new GetAppleAccountFinish(false, new AppleAccountObject()));
				}
			});
		}

		public void GetListUserPerformanceVO(string p_userEmail, ModeType p_modeType, System.Action<List<UserPerformanceVO>> p_callbackFinish)
        {
			// Asynchronous pass-through: the DAO delivers the list straight to the caller's
			// callback.
			_userPerformanceDAO.GetListUserPerformanceVO (p_userEmail, p_modeType, p_callbackFinish);
		}

		public List<TOCVO> GetListTOCVO(string p_userEmail, string p_userRegion, ModeType p_mode)
        {
			// Synchronous, unlike the performance lookup above.
			return _tocDAO.GetListTOCVO (p_userEmail, p_userRegion, p_mode);
		}

		public void LogInLastLoggedInUser(System.Action<AutoLogInResponseType> p_callbackFinish)
        {
			// The last profile is read through BeltatoBackend's UserManager, not directly through
			// GetLastLoggedInUserProfileVO on this instance.
			UserProfileVO __lastUserProfileLoggedIn = BeltatoBackend.instance.UserManager.GetLastLoggedInUserProfileVO();
			if (__lastUserProfileLoggedIn != null)
            {
				// The type string picks the login path: "facebook" and "apple" are matched
				// exactly, and any other value, including an unexpected one, falls through to the
				// email path.
				switch (__lastUserProfileLoggedIn.type)
                {
					case "facebook":
						AutoLoginWithFacebook(__lastUserProfileLoggedIn, p_callbackFinish);
						break;
					case "apple":
						AutoLoginWithApple(__lastUserProfileLoggedIn, p_callbackFinish);
						break;
					default:
						AutoLoginWithEmail(__lastUserProfileLoggedIn, p_callbackFinish);
						break;
                }
            }
			else
			{
				// With no stored profile, no network request is made.
				p_callbackFinish?.Invoke(AutoLogInResponseType.NO_LAST_LOGGED_IN_EMAIL);
			}
		}

		private void AutoLoginWithApple(UserProfileVO p_lastLoggedUserProfileVO, System.Action<AutoLogInResponseType> p_callbackFinish)
		{
			AppleSignInConnector.instance.Initialize((bool p_success) => 
			{
				if (p_success)
				{
					// The connector checks the stored userID's credential state before the server
					// login. Only Authorized goes on to LogInWithApple, and the server's answer is
					// mapped by ConvertLoginResponseToAutoLogin.
					AppleSignInConnector.instance.CheckCredentialStatusForUserId(p_lastLoggedUserProfileVO.userID, (AppleAuth.Enums.CredentialState p_credentialState) =>
					{
						if (p_credentialState == AppleAuth.Enums.CredentialState.Authorized)
						{
							LogInWithApple(p_lastLoggedUserProfileVO.userID, (OnLogInFinishEventArgs p_args) =>
							{
								p_callbackFinish?.Invoke(ConvertLoginResponseToAutoLogin(p_args.LoginResponse));
							});
						}
						else
						{
							// Any credential state other than Authorized is reported as an expired
							// user.
							p_callbackFinish?.Invoke(AutoLogInResponseType.USER_EXPIRED);
						}
					},

					(AppleAuth.Enums.AuthorizationErrorCode authorizationError) =>
					{
						// An error from the credential check is reported as no matching profile,
						// as is an initialization failure below.
						p_callbackFinish?.Invoke(AutoLogInResponseType.NO_MATCHING_USER_PROFILE);
					});
				}
				else
				{
					p_callbackFinish?.Invoke(AutoLogInResponseType.NO_MATCHING_USER_PROFILE);
				}
			});
		}

		private void AutoLoginWithFacebook(UserProfileVO __lastLoggedUserProfileVO, System.Action<AutoLogInResponseType> p_callbackFinish)
		{
			// There is no credential pre-check here: the stored userID goes straight to the server
			// login, and its response is mapped to an auto-login result.
			LogInWithFacebook(__lastLoggedUserProfileVO.userID, (OnLogInFinishEventArgs p_args) => 
			{
				p_callbackFinish?.Invoke(ConvertLoginResponseToAutoLogin(p_args.LoginResponse));
			});
		}

		/// <summary>
		/// Maps server login results to auto-login results: EXPIRED gives USER_EXPIRED, SUCCESS
		/// gives SUCCESS, and every other value falls through to NO_MATCHING_USER_PROFILE.
		/// </summary>
		private AutoLogInResponseType ConvertLoginResponseToAutoLogin(LoginResponse p_loginResponse)
        {
			switch (p_loginResponse)
			{
				case LoginResponse.EXPIRED:
					return AutoLogInResponseType.USER_EXPIRED;

				case LoginResponse.SUCCESS:
					return AutoLogInResponseType.SUCCESS;
			}

			return AutoLogInResponseType.NO_MATCHING_USER_PROFILE;
		}

		private void AutoLoginWithEmail(UserProfileVO p_lastLoggedUserProfileVO, System.Action<AutoLogInResponseType> p_callbackFinish)
		{
			// Only EMAIL_NOT_REGISTERED and EMAIL_REGISTERED go on to the details request. Any
			// other response ends with NO_MATCHING_USER_PROFILE and no further calls.
			BeltatoBackend.instance.UserManager.CheckEmail(p_lastLoggedUserProfileVO.email, (CheckEmailResponse p_response) => 
			{
				if (p_response == CheckEmailResponse.EMAIL_NOT_REGISTERED || p_response == CheckEmailResponse.EMAIL_REGISTERED)
				{
					CheckUserDetails(p_lastLoggedUserProfileVO.email, (bool p_requestSuccess, UserProfileVO p_serverUserProfileVO) => 
					{
						// The success flag covers the request, not the match. A successful request
						// with a null profile means the server had no user for the email.
						if (p_requestSuccess)
						{
							if (p_serverUserProfileVO != null)
							{
								// A profile from the server is accepted only after its
								// subscription data loads, and only if it has not expired. A failed
								// subscription request or an expired profile reports USER_EXPIRED.
								BeltatoBackend.instance.UserManager.GetSubscriptionData(p_serverUserProfileVO, (bool success) => 
                                {
									if (success && SetLoggedInUserProfileData(p_serverUserProfileVO))
                                    {
										p_callbackFinish?.Invoke(AutoLogInResponseType.SUCCESS);										
                                    }
									else
                                    {
										p_callbackFinish?.Invoke(AutoLogInResponseType.USER_EXPIRED);
									}
                                });								
							}
							else
                            {
								p_callbackFinish?.Invoke(AutoLogInResponseType.NO_MATCHING_USER_PROFILE);
							}
						}
						else
						{
							// When the details request fails, the locally stored profile is used
							// instead, and it is accepted only if its stored expiration date is
							// still in the future.
							if (SetLoggedInUserProfileData(p_lastLoggedUserProfileVO))
                            {
								p_callbackFinish?.Invoke(AutoLogInResponseType.SUCCESS);
							}
							else
                            {
								p_callbackFinish?.Invoke(AutoLogInResponseType.USER_EXPIRED);
							}
						}
					});
				}
				else
				{
					p_callbackFinish?.Invoke(AutoLogInResponseType.NO_MATCHING_USER_PROFILE);
				}
            });
		}

		private bool SetLoggedInUserProfileData(UserProfileVO p_userProfileVO)
        {
			// Compares ticks against local DateTime.Now, and the expiration must be strictly
			// later. A date equal to now, or any past date, returns false and leaves both the
			// cache and the table untouched.
			if (p_userProfileVO.expirationDate.Ticks > System.DateTime.Now.Ticks)
			{
				// Cache and table are updated together, and only for an unexpired profile.
				_userCache.Set(p_userProfileVO);
				_userProfileDAO.InsertOrUpdate (p_userProfileVO);

				return true;
			}

			return false;
		}

		public void LogInWithEmail(string p_userEmail, string p_password, System.Action<OnLogInFinishEventArgs> p_callbackFinish)
        {
			ConnectorManager.BeltatoAPI.UserRegistration.LogInWithEmail (p_userEmail, p_password, (object p_source, OnLogInFinishEventArgs p_eventArgs) => 
			{
				// Only a SUCCESS response changes local state. Every response, including failures,
				// is passed to the caller.
				if (p_eventArgs.LoginResponse == LoginResponse.SUCCESS)
				{
					UserProfileVO __userProfileVO = ConvertUserObjectToValueObject(p_eventArgs.UserObject);
					if (__userProfileVO != null)
					{
						// Order: cache, profile table, then the encrypted data holding the email
						// that GetLastLoggedInUserProfileVO later reads.
						_userCache.Set(__userProfileVO);
						_userProfileDAO.InsertOrUpdate (__userProfileVO);

						_encryptedDataDAO.Set(new EncryptedDataVO()
						{
							logInEmail = __userProfileVO.email,
							logInType = LoginWindow.LogInType.EMAIL
						});

						// The subscription request is started but not awaited. The caller's
						// callback below runs at once, and the profile row is written a second
						// time only if this request later reports success.
						BeltatoBackend.instance.UserManager.GetSubscriptionData(__userProfileVO, (bool success) =>
						{
							if (success)
							{
								_userProfileDAO.InsertOrUpdate(__userProfileVO);
							}
						});
					}
				}

				p_callbackFinish?.Invoke(p_eventArgs);
			});
		}

		public void LogInWithFacebook(string p_userId, System.Action<OnLogInFinishEventArgs> p_callbackFinish)
		{
			ConnectorManager.BeltatoAPI.UserRegistration.LogInWithFacebook (p_userId, (object p_source, OnLogInFinishEventArgs p_eventArgs) => 
			{
				if (p_eventArgs.LoginResponse == LoginResponse.SUCCESS)
				{
					// Same sequence as LogInWithEmail: cache, profile table, encrypted data with
					// the profile's email, and a subscription fetch that is not awaited. The
					// server's response decides success, and no expiration check is done here.
					UserProfileVO __userProfileVO = ConvertUserObjectToValueObject(p_eventArgs.UserObject);
					if (__userProfileVO != null)
					{
						_userCache.Set(__userProfileVO);
						_userProfileDAO.InsertOrUpdate (__userProfileVO);

						_encryptedDataDAO.Set(new EncryptedDataVO()
						{
							logInEmail = __userProfileVO.email,
							logInType = LoginWindow.LogInType.EMAIL
						});

						BeltatoBackend.instance.UserManager.GetSubscriptionData(__userProfileVO, (bool success) =>
						{
							if (success)
							{
								_userProfileDAO.InsertOrUpdate(__userProfileVO);
							}
						});
					}
				}

				p_callbackFinish?.Invoke(p_eventArgs);
			});
		}

		public void LogInWithApple(string p_userId, System.Action<OnLogInFinishEventArgs> p_callbackFinish)
		{
			ConnectorManager.BeltatoAPI.UserRegistration.LogInWithApple(p_userId, (object p_source, OnLogInFinishEventArgs p_eventArgs) =>
			{
				if (p_eventArgs.LoginResponse == LoginResponse.SUCCESS)
				{
					// Same sequence as the email and Facebook logins, keyed by the Apple user ID
					// sent to the server.
					UserProfileVO __userProfileVO = ConvertUserObjectToValueObject(p_eventArgs.UserObject);
					if (__userProfileVO != null)
					{
						_userCache.Set(__userProfileVO);
						_userProfileDAO.InsertOrUpdate(__userProfileVO);

						_encryptedDataDAO.Set(new EncryptedDataVO()
						{
							logInEmail = __userProfileVO.email,
							logInType = LoginWindow.LogInType.EMAIL
						});

						BeltatoBackend.instance.UserManager.GetSubscriptionData(__userProfileVO, (bool success) =>
						{
							if (success)
							{
								_userProfileDAO.InsertOrUpdate(__userProfileVO);
							}
						});
					}
				}

				p_callbackFinish?.Invoke(p_eventArgs);
			});
		}

		public void LogOut(System.Action p_callbackFinish)
		{
			// Only the cache and the encrypted login data are cleared. Stored profiles stay in the
			// profile table, so HasUserProfileOnDatabase can still be true after logging out.
			_userCache.Clear ();
			_encryptedDataDAO.Clear ();

			p_callbackFinish?.Invoke ();
		}

		public void RegisterWithEmail(string p_userEmail, string p_password, string p_firstName, string p_lastName, System.Action<RegisterResponse> p_callbackFinish)
		{
			ConnectorManager.BeltatoAPI.UserRegistration.RegisterWithEmail (p_userEmail, p_password, p_firstName, p_lastName, (object p_source, OnRegisterFinishEventArgs p_eventArgs) => 
			{
				p_callbackFinish?.Invoke (p_eventArgs.registerResponse);
			});
		}

		public void RegisterWithFacebook(string p_userID, string p_userEmail, string p_firstName, string p_lastName, System.Action<RegisterResponse> p_callbackFinish)
		{
			// The API call takes the email before the user ID, which is the reverse of this
			// method's own parameter order.
			ConnectorManager.BeltatoAPI.UserRegistration.RegisterWithFacebook(p_userEmail, p_userID, p_firstName, p_lastName, (object p_sorce, OnRegisterFinishEventArgs p_eventArgs) => 
			{
				p_callbackFinish?.Invoke(p_eventArgs.registerResponse);
			});
		}

		public void RegisterWithApple(string p_userID, string p_userEmail, string p_firstName, string p_lastName, System.Action<RegisterResponse> p_callbackFinish)
		{
			// As with Facebook registration, the email goes before the user ID in the API call.
			ConnectorManager.BeltatoAPI.UserRegistration.RegisterWithApple(p_userEmail, p_userID, p_firstName, p_lastName, (object p_sorce, OnRegisterFinishEventArgs p_eventArgs) =>
			{
				p_callbackFinish?.Invoke(p_eventArgs.registerResponse);
			});
		}

		public bool HasUserProfileOnDatabase()
        {
			// Reports whether the profile table has any rows, not whether anyone is logged in. See
			// IsUserLogged for that.
			return _userProfileDAO.CheckIfTableHasData ();
		}

		public bool IsUserLogged()
        {
			return _userCache.IsLogged;
		}

		public UserProfileVO GetCachedUser()
        {
			return _userCache.UserProfileVO;
		}

		public UserProfileVO GetLastLoggedInUserProfileVO()
        {
			// Returns null when no encrypted login data exists. Otherwise the stored email is
			// looked up in the profile table, which may itself return no profile.
			EncryptedDataVO __encryptedDataVO = _encryptedDataDAO.Get ();
			if (__encryptedDataVO == null)
            {
				return null;
            }

			return GetUserProfileVO (__encryptedDataVO.logInEmail);
		}

		public UserProfileVO GetUserProfileVO(string p_userEmail)
        {
			return _userProfileDAO.GetUserProfile (p_userEmail);
		}

		//REFRESH
		public void StartUserRefresh(string p_userEmail, System.Action<float> p_callbackProgress, System.Action p_callbackSuccess, System.Action p_callbackFail)
        {
			_callbackRefreshProgress = p_callbackProgress;
			// Progress starts at 0 before any command is queued, so the caller sees a value before
			// the first step ends.
			_callbackRefreshProgress?.Invoke (0f);

			_callbackRefreshFinish = p_callbackSuccess;

			_callbackRefreshFail = p_callbackFail;

			// Clearing drops commands left over from an earlier refresh before the new set is
			// added.
			_commandQuery.ClearQuery ();
			// The handlers are attached with += on each call and are not removed anywhere in this
			// class.
			_commandQuery.onCommandFinish += CommandQuery_OnCommandFinish;
			_commandQuery.onCommandStop += CommandQuery_OnCommandStop;


			// One command per entry in LIST_UPDATE_PROCESS_ORDER, added in that order. Each gets
			// the same email and a reference to this interpreter so it can reach the private DAOs
			// and helpers.
			for (int i = 0; i < LIST_UPDATE_PROCESS_ORDER.Count; i++)
            {
				BaseUserUpdateProcess __updateProcess = null;
				switch (LIST_UPDATE_PROCESS_ORDER[i])
                {
					case UpdateProcessType.SAVE_UNSENT_USER_TOC_TO_SERVER:
						__updateProcess = new SaveUnsentUserTocToSever(UpdateProcessType.SAVE_UNSENT_USER_TOC_TO_SERVER, p_userEmail, this);
						break;

					case UpdateProcessType.SAVE_UNSENT_USER_PERFORMANCE_TO_SERVER:
						__updateProcess = new SaveUnsentUserPerformanceToServer(UpdateProcessType.SAVE_UNSENT_USER_PERFORMANCE_TO_SERVER, p_userEmail, this);
						break;

					case UpdateProcessType.UPDATE_LOCAL_USER_TOC_DATA:
						__updateProcess = new UpdateLocalUserTOCData(UpdateProcessType.UPDATE_LOCAL_USER_TOC_DATA, p_userEmail, this);
						break;

					case UpdateProcessType.UPDATE_LOCAL_USER_PERFORMANCE_DATA:
						__updateProcess = new UpdateLocalUserPerformanceData(UpdateProcessType.UPDATE_LOCAL_USER_PERFORMANCE_DATA, p_userEmail, this);
						break;
                }

				// The switch covers all four enum values, so a null command could only come from a
				// type added to the order list without a matching case.
				_commandQuery.AddCommand(__updateProcess);
			}
		}

		public void StopUserRefresh()
        {
			// Whether stopping raises onCommandStop, and so the fail callback, depends on
			// CommandQuery.
			_commandQuery.StopQueries ();
		}

		//PRIVATE METHODS
		private void AddUserPerformanceToServer(UserPerformanceVO p_userPerformanceVO, System.Action p_callbackFinish, System.Action p_callbackFail)
        {
			// On success the server's play attempt and last-updated time overwrite the local
			// values, and sentToServer is set to 1 before the local update. The finish callback
			// runs only after that update completes.
			ConnectorManager.BeltatoAPI.UserPerformance.AddUserPerformance (p_userPerformanceVO, (object p_source, OnAddUserPerformanceFinishEventArgs p_eventArgs) => 
			{
				if (p_eventArgs.IsSuccess)
				{
					p_userPerformanceVO.playAttempt = p_eventArgs.PlayAttempt;
					p_userPerformanceVO.lastUpdated = p_eventArgs.LastUpdated;
					p_userPerformanceVO.sentToServer = 1;

					_userPerformanceDAO.Update(p_userPerformanceVO, p_callbackFinish);
				}
				else
				{
					// On failure the local record is not updated, and only the fail callback runs.
					UnityEngine.Debug.LogWarning ($"User Performance from {p_userPerformanceVO.userEmail} ({p_userPerformanceVO.playMode} - {p_userPerformanceVO.level}) cannot be added to the server");

					p_callbackFail?.Invoke ();
				}
			});
		}

		private void AddPortfolioPerformanceToServer(UserPerformanceVO p_userPerformanceVO, List<PortfolioVO.PortfolioRiskReturn> p_listPortfolioRiskReturn, System.Action p_callbackFinish)
		{
			// Both outcomes invoke the same finish callback, so a failed portfolio upload still
			// completes AddUserPerformance.
			ConnectorManager.BeltatoAPI.UserPerformance.AddPortfolioPerformance(p_userPerformanceVO, p_listPortfolioRiskReturn, (object p_source, OnConnectFinishEventArgs p_eventArgs) =>
			{
				if (p_eventArgs.IsSuccess)
				{
					p_callbackFinish?.Invoke();
				}
				else
				{
					p_callbackFinish?.Invoke();
				}
			});
		}

		private void AddUserTOCToServer(UserTOCVO p_userTOCVO, System.Action p_callbackFinish, System.Action p_callbackFail)
        {
			// Mirrors AddUserPerformanceToServer: on success the record is marked sent, takes the
			// server's last-updated time and is updated locally before finish runs.
			ConnectorManager.BeltatoAPI.UserTOC.AddUserTOC (p_userTOCVO, (object p_source, OnAddUserTOCFinishEventArgs p_eventArgs) => 
			{
				if (p_eventArgs.IsSuccess)
				{
					p_userTOCVO.sentToServer = 1;
					p_userTOCVO.lastUpdated = p_eventArgs.LastUpdated;

					_userTOCDAO.Update(p_userTOCVO, p_callbackFinish);
				}
				else
				{
					UnityEngine.Debug.LogWarning ($"User TOC ({p_userTOCVO.tocID} - {p_userTOCVO.completionState}) cannot be added to the server");

					p_callbackFail?.Invoke ();
				}
			});
		}

		/// <summary>
		/// Uploads the list one record at a time, starting the next only after the previous local
		/// update finishes. For three records, indexes 0, 1 and 2 are sent, then index 3 is at
		/// least the count of 3 and finish runs. An empty list finishes at once. The first failure
		/// calls p_callbackFail and the remaining records are not sent. The list must not be null.
		/// </summary>
		private void AddUserPerformanceToServerRecursion(string p_userEmail, int p_index, List<UserPerformanceVO> p_listUserPerformanceVO, System.Action p_callbackFinish, System.Action p_callbackFail)
        {
			if (p_index >= p_listUserPerformanceVO.Count)
            {
				p_callbackFinish?.Invoke();
				return;
            }

			AddUserPerformanceToServer(p_listUserPerformanceVO[p_index], () => 
			{
				AddUserPerformanceToServerRecursion(p_userEmail, p_index + 1, p_listUserPerformanceVO, p_callbackFinish, p_callbackFail);
			}, p_callbackFail);
		}

		/// <summary>
		/// Same sequential pattern as the performance upload: one TOC record per step, finish after
		/// the last, and stop at the first failure.
		/// </summary>
		private void AddUserTOCToServerRecursion(int p_index, List<UserTOCVO> p_listUserTOCVO, System.Action p_callbackFinish, System.Action p_callbackFail)
        {
			if (p_index >= p_listUserTOCVO.Count)
			{
				p_callbackFinish?.Invoke();
				return;
			}

			AddUserTOCToServer(p_listUserTOCVO[p_index], () => 
			{
				AddUserTOCToServerRecursion(p_index + 1, p_listUserTOCVO, p_callbackFinish, p_callbackFail);
			}, p_callbackFail);
		}

		/// <summary>
		/// Always returns a new profile. Text fields from the server are copied as-is, except the
		/// optional ones (bio, contact email, LinkedIn ID, school, phone, course grade, city),
		/// where the literal string "null" becomes an empty string.
		/// </summary>
		private UserProfileVO ConvertUserObjectToValueObject(UserObject p_userObject)
        {
			UserProfileVO __userProfileVO = new UserProfileVO ();
			__userProfileVO.userID = p_userObject.UserID;
			__userProfileVO.firstName = p_userObject.FirstName;
			__userProfileVO.lastName = p_userObject.LastName;
			__userProfileVO.email = p_userObject.Email;
			__userProfileVO.active = p_userObject.Active;
			__userProfileVO.activationDate = p_userObject.ActivationDate;
			__userProfileVO.expirationDate = p_userObject.ExpirationDate;
			__userProfileVO.userGroup = p_userObject.UserGroup;
			__userProfileVO.userTeam = p_userObject.UserTeam;
			__userProfileVO.userGroupName = p_userObject.UserGroupName;
			__userProfileVO.type = p_userObject.Type;
			__userProfileVO.region = p_userObject.Region;
			__userProfileVO.bio = p_userObject.Bio == "null" ? string.Empty : p_userObject.Bio;
			__userProfileVO.contactEmail = p_userObject.ContactEmail == "null" ? string.Empty : p_userObject.ContactEmail;
			__userProfileVO.linkedInID = p_userObject.linkedInID == "null" ? string.Empty : p_userObject.linkedInID;
			__userProfileVO.school = p_userObject.school == "null" ? string.Empty : p_userObject.school;
			__userProfileVO.phone = p_userObject.phone == "null" ? string.Empty : p_userObject.phone;
			__userProfileVO.courseGrade = p_userObject.courseGrade == "null" ? string.Empty : p_userObject.courseGrade;
			__userProfileVO.dateOfBirth = p_userObject.dateOfBirth;
			__userProfileVO.city = p_userObject.city == "null" ? string.Empty : p_userObject.city;

			return __userProfileVO;
		}

		private void AddSubscriptionDataToValueObject(UserProfileVO p_userProfileVO, UserObject.Subscription p_subscription)
        {
			// A null subscription leaves any existing SubscriptionData on the profile untouched.
			if (p_subscription == null)
            {
				return;
            }

			// Otherwise SubscriptionData is replaced with a new object, and only its description
			// gets the "null" to empty string mapping.
			p_userProfileVO.SubscriptionData = new UserProfileVO.Subscription();
			p_userProfileVO.SubscriptionData.description = p_subscription.description == "null" ? string.Empty : p_subscription.description;
			p_userProfileVO.SubscriptionData.expirationDate = p_subscription.expirationDate;
			p_userProfileVO.SubscriptionData.interval = p_subscription.interval;
			p_userProfileVO.SubscriptionData.type = p_subscription.type;
			p_userProfileVO.SubscriptionData.label = p_subscription.label;
			p_userProfileVO.SubscriptionData.period = p_subscription.period;
			p_userProfileVO.SubscriptionData.productName = p_subscription.productName;
		}

		private void UpdateUserRefreshProgress(float p_value)
        {
			// Clamp01 keeps the reported value between 0 and 1 whatever fraction the caller
			// computes.
			_callbackRefreshProgress?.Invoke(UnityEngine.Mathf.Clamp01 (p_value));
		}

		private void CommandQuery_OnCommandFinish(UpdateProcessType p_processType)
        {
			// The float cast avoids integer division. With count at 3 and four steps, the result
			// is 1 - 3/4.0 = 0.25; without the cast, 3/4 would be 0 and progress would jump to 1.
			UpdateUserRefreshProgress(1f - (_commandQuery.count / (float)LIST_UPDATE_PROCESS_ORDER.Count));

			// Success is raised when the finished command's type equals the last entry in the
			// order list. Changing that list's last entry changes which step completes the
			// refresh.
			if (p_processType == LIST_UPDATE_PROCESS_ORDER[LIST_UPDATE_PROCESS_ORDER.Count - 1])
			{
				_callbackRefreshFinish?.Invoke();
			}
		}

		private void CommandQuery_OnCommandStop(UpdateProcessType p_processType)
        {
			// A stop from any step reports the whole refresh as failed. The step type is not
			// passed on.
			_callbackRefreshFail?.Invoke();
		}

		/// <summary>
		/// Base for the refresh steps. It keeps the user email and a reference to the owning
		/// interpreter, which the nested classes use to reach its private DAOs and upload helpers.
		/// </summary>
		private class BaseUserUpdateProcess : BaseCommand<UpdateProcessType>
		{
			protected string _userEmail;

			protected UserInterpreter _interpreter;

			public BaseUserUpdateProcess(UpdateProcessType p_commandType, string p_userEmail, UserInterpreter p_interpreter) : base(p_commandType)
			{
				_userEmail = p_userEmail;
				_interpreter = p_interpreter;
			}
		}

		private class SaveUnsentUserTocToSever : BaseUserUpdateProcess
		{
			public SaveUnsentUserTocToSever(UpdateProcessType p_commandType, string p_userEmail, UserInterpreter p_interpreter) : base(p_commandType, p_userEmail, p_interpreter)
			{
			}

			/// <summary>
			/// Execute returns its step type at once while the work continues in callbacks.
			/// Completion is signalled later through Finish, or through Stop on the first failed
			/// upload.
			/// </summary>
			public override UpdateProcessType Execute()
			{
				_interpreter._userTOCDAO.GetUnsentUserTOC(_userEmail, (List<UserTOCVO> p_listUserTOCVO) =>
				{
					_interpreter.AddUserTOCToServerRecursion(0, p_listUserTOCVO, Finish, Stop);
				});

				return UpdateProcessType.SAVE_UNSENT_USER_TOC_TO_SERVER;
			}
		}

		private class SaveUnsentUserPerformanceToServer : BaseUserUpdateProcess
		{
			public SaveUnsentUserPerformanceToServer(UpdateProcessType p_commandType, string p_userEmail, UserInterpreter p_interpreter) : base(p_commandType, p_userEmail, p_interpreter)
			{
			}

			public override UpdateProcessType Execute()
			{
				// Loads unsent performance records for the email and uploads them one by one. An
				// empty list reaches Finish at once.
				_interpreter._userPerformanceDAO.GetUnsentUserPerformance(_userEmail, (List<UserPerformanceVO> p_listUserPerformanceVO) =>
				{
					_interpreter.AddUserPerformanceToServerRecursion(_userEmail, 0, p_listUserPerformanceVO, Finish, Stop);
				});

				return UpdateProcessType.SAVE_UNSENT_USER_PERFORMANCE_TO_SERVER;
			}
		}
		
		private class UpdateLocalUserTOCData : BaseUserUpdateProcess
		{
			public UpdateLocalUserTOCData(UpdateProcessType p_commandType, string p_userEmail, UserInterpreter p_interpreter) : base(p_commandType, p_userEmail, p_interpreter)
			{
			}

			public override UpdateProcessType Execute()
			{
				// The local DAO supplies a last-updated date, which is sent with the email in the
				// server details request. A successful response is added to the local TOC table,
				// and Finish runs only after that add completes. A failed request calls Stop.
				_interpreter._userTOCDAO.GetNearestLastUpdatedUserTOC(_userEmail, (System.DateTime p_nearestLastUpdatedDate) =>
				{
					ConnectorManager.BeltatoAPI.UserTOC.CheckUserTOCDetails(_userEmail, p_nearestLastUpdatedDate, (object p_source, OnCheckUserTOCDetailsFinishEventArgs p_eventArgs) =>
					{
						if (p_eventArgs.IsSuccess)
						{
							_interpreter._userTOCDAO.Add(p_eventArgs.ListUserTOC, Finish);
						}
						else
						{
							Stop();
						}
					});
				});

				return UpdateProcessType.UPDATE_LOCAL_USER_TOC_DATA;
			}
		}
		
		private class UpdateLocalUserPerformanceData : BaseUserUpdateProcess
		{
			public UpdateLocalUserPerformanceData(UpdateProcessType p_commandType, string p_userEmail, UserInterpreter p_interpreter) : base(p_commandType, p_userEmail, p_interpreter)
			{
			}

			public override UpdateProcessType Execute()
			{
				// Same flow as the TOC update, using the performance DAO and the performance
				// details request.
				_interpreter._userPerformanceDAO.GetNearestLastUpdatedUserPerformance(_userEmail, (System.DateTime p_nearestLastUpdatedDate) =>
				{
					ConnectorManager.BeltatoAPI.UserPerformance.CheckUserPerformanceDetails(_userEmail, p_nearestLastUpdatedDate, (object p_source, OnCheckUserPerformanceDetailsFinishEventArgs p_eventArgs) =>
					{
						if (p_eventArgs.IsSuccess)
						{
							_interpreter._userPerformanceDAO.Add(p_eventArgs.ListUserPerformance, Finish);
						}
						else
						{
							Stop();
						}
					});
				});

				return UpdateProcessType.UPDATE_LOCAL_USER_PERFORMANCE_DATA;
			}
		}
		#endregion Public Methods

		static UserInterpreter()
		{
			// The two upload steps come before the two local update steps in this list, and
			// StartUserRefresh enqueues them in this order.
			List<UpdateProcessType> __listUpdateProcessOrder = new List<UpdateProcessType>();
			__listUpdateProcessOrder.Add(UpdateProcessType.SAVE_UNSENT_USER_TOC_TO_SERVER);
			__listUpdateProcessOrder.Add(UpdateProcessType.SAVE_UNSENT_USER_PERFORMANCE_TO_SERVER);
			__listUpdateProcessOrder.Add(UpdateProcessType.UPDATE_LOCAL_USER_TOC_DATA);
			__listUpdateProcessOrder.Add(UpdateProcessType.UPDATE_LOCAL_USER_PERFORMANCE_DATA);

			// The read-only wrapper stops changes through the field, so the order and Count used
			// for progress stay fixed.
			LIST_UPDATE_PROCESS_ORDER = new ReadOnlyCollection<UpdateProcessType>(__listUpdateProcessOrder);
		}

        public void FillUserRegistrationBio(string p_userEmail, string p_bio, System.EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
			// Only on success is the cached profile's bio updated. The profile table is not
			// written here. The cache must hold a profile, or the assignment throws.
			ConnectorManager.BeltatoAPI.UserRegistration.FillUserRegistrationBio(p_userEmail, p_bio, (object p_source, OnConnectFinishEventArgs p_args) =>
			{
				if (p_args.IsSuccess)
                {
					_userCache.UserProfileVO.bio = p_bio;
				}

				p_callbackFinish?.Invoke (p_source, p_args);
			});
		}

		public void FillUserRegistrationBio(string p_userEmail, string p_bio, string p_phone, string p_city, string p_linkedin, System.EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
			ConnectorManager.BeltatoAPI.UserRegistration.FillUserRegistrationBio(p_userEmail, p_bio, p_phone, p_city, p_linkedin, (object p_source, OnConnectFinishEventArgs p_args) =>
			{
				// On success the four fields are updated on the cached profile only, with no write
				// to the profile table.
				if (p_args.IsSuccess)
				{
					_userCache.UserProfileVO.bio = p_bio;
					_userCache.UserProfileVO.phone = p_phone;
					_userCache.UserProfileVO.city = p_city;
					_userCache.UserProfileVO.linkedInID = p_linkedin;
				}

				p_callbackFinish?.Invoke(p_source, p_args);
			});
		}

		public void FillUserContact(string p_userEmail, string p_contactEmail, System.EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
			// On success only the cached contact email changes. The caller gets the original
			// source and args in every case.
			ConnectorManager.BeltatoAPI.UserRegistration.FillUserContact(p_userEmail, p_contactEmail, (object p_source, OnConnectFinishEventArgs p_args) =>
			{
				if (p_args.IsSuccess)
				{
					_userCache.UserProfileVO.contactEmail = p_contactEmail;
				}

				p_callbackFinish?.Invoke(p_source, p_args);
			});
		}
	}
}
