/*
 * Requests one page of security records changed in a date window. The paged reply goes through the
 * shared parser.
 */
using Beltato.Backend.Request;
using System;

namespace Beltato.Backend.Connector
{
    public class SecurityConnector : DataConnector
    {
        public SecurityConnector() : base()
        {
            _urlEndpoint = "security";
        }

        public void GetData(int p_page, string p_lastRefreshDate, string p_currentDateString, EventHandler<OnGetRefreshDataFinishEventArgs> p_callbackFinish)
        {
            // The path is base/{page}/{lastRefresh}/{current}, with no composite index segment.
            string url = string.Format("{0}/{1}/{2}/{3}", GetBaseURL(false), p_page, p_lastRefreshDate, p_currentDateString);
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, url, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // The ?. operator passes null when Response is missing; the parser ignores the
                // text unless Error is None.
                p_callbackFinish?.Invoke(null, CreateGetRefreshDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response?.dataAsString));
            });
        }
    }
}
