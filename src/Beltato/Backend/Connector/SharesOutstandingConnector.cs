/*
 * Requests one page of shares-outstanding records for a composite index over a refresh date
 * window. The paged reply goes through the shared parser.
 */
using Beltato.Backend.Request;
using System;

namespace Beltato.Backend.Connector
{
    public class SharesOutstandingConnector : DataConnector
    {
        public SharesOutstandingConnector() : base()
        {
            _urlEndpoint = "sharesOutstanding";
        }

        public void GetData(string p_compositeIndex, int p_page, string p_lastRefreshDate, string p_currentDateString, EventHandler<OnGetRefreshDataFinishEventArgs> p_callbackFinish)
        {
            // The path layout matches equity history:
            // base/index/{index}/{page}/{lastRefresh}/{current}.
            string url = string.Format("{0}/index/{1}/{2}/{3}/{4}", GetBaseURL(false), p_compositeIndex, p_page, p_lastRefreshDate, p_currentDateString);
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, url, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // The ?. operator yields null when Response is missing; the parser reads the text
                // only on success.
                p_callbackFinish?.Invoke(null, CreateGetRefreshDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response?.dataAsString));
            });
        }
    }
}
