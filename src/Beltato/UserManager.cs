/*
 * Gives the rest of the app one object for user session and account work. Most members pass their
 * arguments and callbacks straight to the static Beltato.Backend.BeltatoModel.User, so results
 * arrive through those callbacks. A few members compute locally: IsValidEmail checks the shape of
 * an address, and GetCurrencySymbol and GetDefaultIndex pick values from the cached user's region.
 * IsLogged and User ask the backend again on every read, so callers always see its current state.
 * GetListUserTOC needs a cached user, because it reads that user's email and region.
 */
using System;
using System.Collections.Generic;
using static Beltato.Backend.BeltatoModel;
using Beltato.Backend.Connector;

namespace Beltato
{
    /// <summary>
    /// One instance serves all three interfaces, so callers that use different roles still reach
    /// the same backend user state.
    /// </summary>
    public class UserManager : IUserInfoProvider, IUserLogOutRequestSender, IUserInfoSenderService
    {
        public bool IsLogged => Beltato.Backend.BeltatoModel.User.IsUserLogged();

        /// <summary>
        /// Each read calls GetCachedUser again, so GetCurrencySymbol and GetDefaultIndex query the
        /// backend several times per call.
        /// </summary>
        public UserProfileVO User => Beltato.Backend.BeltatoModel.User.GetCachedUser();
        
        public void AddUserPerformance(UserPerformanceVO p_userPerformanceVO, List<PortfolioVO.PortfolioRiskReturn> p_listPortfolioRiskReturn, Action p_callbackFinish = null)
        {
            Beltato.Backend.BeltatoModel.User.AddUserPerformance(p_userPerformanceVO, p_listPortfolioRiskReturn, p_callbackFinish);
        }

        /// <summary>
        /// Builds a new record with sentToServer set to 0 and lastUpdated set to local
        /// DateTime.Now, then hands it to the overload below.
        /// </summary>
        public void AddUserTOC(string p_userEmail, int p_tocID, TOCVO.TOCVOStateType p_completionState, Action p_callbackFinish = null)
        {
            AddUserTOC(new UserTOCVO()
            {
                userEmail = p_userEmail,
                tocID = p_tocID,
                completionState = p_completionState,
                sentToServer = 0,
                lastUpdated = DateTime.Now
            }, p_callbackFinish);
        }

        /// <summary>
        /// Unlike the overload above, this callback has no default value, so callers must pass it,
        /// even if only as null.
        /// </summary>
        public void AddUserTOC(UserTOCVO p_userTOCVO, Action p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.AddUserTOC(p_userTOCVO, p_callbackFinish);
        }

        public void CheckEmail(string p_userEmail, Action<CheckEmailResponse> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.CheckEmail(p_userEmail, p_callbackFinish);
        }
        
        public void CheckId(string p_userId, Action<CheckUserIDResponse> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.CheckId(p_userId, p_callbackFinish);
        }

        public void ForgetPassword(string p_emailAddress, Action<ForgetPasswordResponse> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.ForgetPassword(p_emailAddress, p_callbackFinish);
        }
        
        public void ChangePassword(string p_userEmail, string p_password, Action<ChangePasswordResponse> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.ChangePassword(p_userEmail, p_password, p_callbackFinish);
        }

        public void GetFacebookAccount(EventHandler<GetFacebookAccountFinish> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.GetFacebookAccount(p_callbackFinish);
        }
        public void GetAppleAccount(EventHandler<GetAppleAccountFinish> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.GetAppleAccount( p_callbackFinish);
        }

        /// <summary>
        /// The list arrives only through the callback; this method returns nothing.
        /// </summary>
        public void GetListUserPerformance(string p_userEmail, ModeType p_mode, Action<List<UserPerformanceVO>> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.GetListUserPerformanceVO(p_userEmail, p_mode, p_callbackFinish);
        }

        /// <summary>
        /// Returns synchronously. It reads User.email and User.region, so with no cached user it
        /// throws NullReferenceException.
        /// </summary>
        public List<TOCVO> GetListUserTOC(ModeType p_mode)
        {
            return Beltato.Backend.BeltatoModel.User.GetListTOCVO(User.email, User.region, p_mode);
        }

        /// <summary>
        /// The outcome is reported as an AutoLogInResponseType through the callback.
        /// </summary>
        public void LogInLastLoggedInUser(Action<AutoLogInResponseType> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.LogInLastLoggedInUser(p_callbackFinish);
        }
        
        public void LogInWithEmail(string p_userEmail, string p_password, Action<OnLogInFinishEventArgs> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.LogInWithEmail(p_userEmail, p_password, p_callbackFinish);
        }
        
        public void LogInWithFacebook(string p_userID, Action<OnLogInFinishEventArgs> p_callbackSuccess)
        {
            Beltato.Backend.BeltatoModel.User.LogInWithFacebook(p_userID, p_callbackSuccess);
        }
        
        public void LogInWithApple(string p_userID, Action<OnLogInFinishEventArgs> p_callbackSuccess)
        {
            Beltato.Backend.BeltatoModel.User.LogInWithApple(p_userID, p_callbackSuccess);
        }
        /// <summary>
        /// The bool passed to the callback is whatever GetUserSubscription reports for the given
        /// profile.
        /// </summary>
        public void GetSubscriptionData(UserProfileVO p_userProfileVO, Action<bool> p_callBackFinish)
        {
            Beltato.Backend.BeltatoModel.User.GetUserSubscription(p_userProfileVO, p_callBackFinish);
        }
        
        public void UpdateCurrentUserSubscription(Action<bool> p_callBackFinish)
        {
            Beltato.Backend.BeltatoModel.User.UpdateCurrentUserSubscription(p_callBackFinish);
        }

        /// <summary>
        /// The backend takes the password before the names, so the arguments are reordered here.
        /// Keep this mapping if either signature changes.
        /// </summary>
        public void RegisterWithEmail(string p_emailAddress, string p_firstName, string p_lastName, string p_password, Action<RegisterResponse> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.RegisterWithEmail(p_emailAddress, p_password, p_firstName, p_lastName, p_callbackFinish);
        }
        
        public void RegisterWithFacebook(string p_userID, string p_emailAddress, string p_firstName, string p_lastName, Action<RegisterResponse> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.RegisterWithFacebook(p_userID, p_emailAddress, p_firstName, p_lastName, p_callbackFinish);
        }
        
        public void RegisterWithApple(string p_userID, string p_emailAddress, string p_firstName, string p_lastName, Action<RegisterResponse> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.RegisterWithApple(p_userID, p_emailAddress, p_firstName, p_lastName, p_callbackFinish);
        }

        /// <summary>
        /// Progress is reported as a float, and success or failure through separate callbacks.
        /// StopRefresh asks the backend to end the refresh.
        /// </summary>
        public void StartRefresh(string p_userEmail, Action<float> p_callbackProgress, Action p_callbackSuccess, Action p_callbackFail)
        {
            Beltato.Backend.BeltatoModel.User.StartUserRefresh(p_userEmail, p_callbackProgress, p_callbackSuccess, p_callbackFail);
        }
        
        public void StopRefresh()
        {
            Beltato.Backend.BeltatoModel.User.StopUserRefresh();
        }
        
        public void LogOut(Action p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.LogOut(p_callbackFinish);
        }

        /// <summary>
        /// Checks only the shape of the address and never calls the backend. A null address throws
        /// at Split.
        /// </summary>
        public bool IsValidEmail( string p_emailAddress)
        {
            var parts = p_emailAddress.Split("@"[0]);
            if(parts.Length == 2)
            {
                var domainParts = parts[1].Split("."[0]);
                if(domainParts.Length < 2)
                {
                    return false;
                }
                else
                {
                    // Rejects a trailing dot: "a@b." splits into ["b",""]. The local part is never
                    // checked, so "@b.c" passes.
                    if(domainParts[domainParts.Length - 1].Length == 0)
                    {
                        return false;
                    }
                    
                    return true;
                }
            }
            
            return false;
            
        }

        public bool HasUserProfileOnDatabase()
        {
            return Beltato.Backend.BeltatoModel.User.HasUserProfileOnDatabase();
        }

        /// <summary>
        /// A missing user gives the dollar sign. Region "IN" gives the rupee sign. "NA", any other
        /// code and a null region all reach the default and also give the dollar sign.
        /// </summary>
        public string GetCurrencySymbol()
        {
            if (User == null)
            {
                return "$"; //fall back to dollar
            }

            switch (User.region)
            {
                case "IN":
                    return "₹";
                case "NA":
                default:
                    return "$";
            }
        }

        /// <summary>
        /// Uses the same fallback as GetCurrencySymbol: no cached user, or any region other than
        /// India, gives DOW.
        /// </summary>
        public DefaultIndexType GetDefaultIndex()
        {
            if (User == null)
            {
                return DefaultIndexType.DOW;
            }
            // CountryCode.IN.ToString() yields the enum member's name, "IN", so this matches the
            // literal used in GetCurrencySymbol.
            if (User.region == CountryCode.IN.ToString())
            {
                return DefaultIndexType.NIFTY50;
            }
            else
            {
                return DefaultIndexType.DOW;
            }
        }

        public UserProfileVO GetLastLoggedInUserProfileVO()
        {
            return Beltato.Backend.BeltatoModel.User.GetLastLoggedInUserProfileVO();
        }

        public UserProfileVO GetUserProfile(string p_userEmail)
        {
            return Beltato.Backend.BeltatoModel.User.GetUserProfileVO(p_userEmail);
        }

        /// <summary>
        /// This overload sends only the bio. The one below also sends phone, city and LinkedIn;
        /// both report through the same EventHandler type.
        /// </summary>
        public void FillUserRegistrationBio(string p_userEmail, string p_bio, EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.FillUserRegistrationBio(p_userEmail, p_bio, p_callbackFinish);
        }

        public void FillUserRegistrationBio(string p_userEmail, string p_bio, string p_phone, string p_city, string p_linkedin,
            EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            Beltato.Backend.BeltatoModel.User.FillUserRegistrationBio(p_userEmail, p_bio, p_phone,
                p_city, p_linkedin, p_callbackFinish);
        }

        /// <summary>
        /// Stores a contact address that can differ from the account email given as p_userEmail.
        /// </summary>
        public void FillUserContact(string p_userEmail, string p_contactEmail, EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
           Beltato.Backend.BeltatoModel.User.FillUserContact(p_userEmail, p_contactEmail, p_callbackFinish);
        }
    }
}
