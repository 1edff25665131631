/*
 * Three narrow connector contracts: aborting requests, either all of them or by RequestProcessType
 * with an overload that adds an int tag; sending bio, phone, city and LinkedIn for an e-mail, with
 * the result delivered through an EventHandler; and opening the learn-more page for a platform and
 * region.
 */
using System;

namespace Beltato.Backend.Connector
{    
    public interface IRequestAbortController
    {
        void AbortAllRequests();
        void AbortRequestProcess(RequestProcessType p_requestProcessType);
        void AbortRequestProcess(RequestProcessType p_requestProcessType, int p_tag);
    }

    public interface IUserInfoSenderService
    {
        void FillUserRegistrationBio(string p_userEmail, string p_bio, string p_phone, string p_city, string p_linkedin, EventHandler<OnConnectFinishEventArgs> p_callbackFinish);
    }

    public interface IWebsiteConnector
    {
        void OpenSubscriptionLearnMoreURL(string p_platform, string p_region);
    }
}
