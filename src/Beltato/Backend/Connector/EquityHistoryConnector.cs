/*
 * Requests one page of weekly equity history for a composite index, covering the span from a last
 * refresh date to the current date. The paged reply is parsed by the shared DataConnector parser.
 */
using Beltato.Backend.Request;
using System;

namespace Beltato.Backend.Connector
{
    public class EquityHistoryConnector : DataConnector
    {
        public EquityHistoryConnector() : base()
        {
            _urlEndpoint = "equityHistoryWeekly";
        }

        public void GetData(string p_compositeIndex, int p_page, string p_lastRefreshDate, string p_currentDateString, EventHandler<OnGetRefreshDataFinishEventArgs> p_callbackFinish) 
        {
            // The path is base/index/{index}/{page}/{lastRefresh}/{current}; for example, index SP
            // and page 3 give base/index/SP/3/{lastRefresh}/{current}.
            string url = string.Format("{0}/index/{1}/{2}/{3}/{4}", GetBaseURL(false), p_compositeIndex, p_page, p_lastRefreshDate, p_currentDateString);
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, url, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // A null Response becomes an empty string, which the parser only reads when Error
                // is None.
                p_callbackFinish?.Invoke(null, CreateGetRefreshDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response != null ? p_eventArgs.Response.dataAsString : string.Empty));
            });
        }
    }
}
