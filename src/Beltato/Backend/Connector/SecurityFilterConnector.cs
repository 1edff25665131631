/*
 * Requests one page of security filter data from securityFilter/app, addressed only by page
 * number. The reply is parsed as a paged result.
 */
using Beltato.Backend.Request;
using System;

namespace Beltato.Backend.Connector
{
    public class SecurityFilterConnector : DataConnector
    {
        public SecurityFilterConnector() : base()
        {
            _urlEndpoint = "securityFilter/app";
        }

        public void GetData(int p_page, EventHandler<OnGetRefreshDataFinishEventArgs> p_callbackFinish)
        {
            // For example, page 2 gives base/2.
            string url = string.Format("{0}/{1}", GetBaseURL(false), p_page);
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, url, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // A null Response becomes an empty string before parsing.
                p_callbackFinish?.Invoke(null, CreateGetRefreshDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response != null ? p_eventArgs.Response.dataAsString : string.Empty));
            });
        }
    }
}
