/*
 * Requests one page of income statements for a composite index over a refresh date window. The
 * paged reply goes through the shared parser.
 */
using Beltato.Backend.Request;
using System;

namespace Beltato.Backend.Connector
{
    public class IncomeStatementConnector : DataConnector
    {
        public IncomeStatementConnector() : base()
        {
            _urlEndpoint = "incomeStatement";
        }

        public void GetData(string p_compositeIndex, int p_page, string p_lastRefreshDate, string p_currentDateString, EventHandler<OnGetRefreshDataFinishEventArgs> p_callbackFinish)
        {
            // Unlike equity history, the path carries an extra segment:
            // base/v3_3/index/{index}/{page}/{lastRefresh}/{current}.
            string url = string.Format("{0}/v3_3/index/{1}/{2}/{3}/{4}", GetBaseURL(false), p_compositeIndex, p_page, p_lastRefreshDate, p_currentDateString);
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, url, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // A null Response becomes an empty string; it is parsed only when Error is None.
                p_callbackFinish?.Invoke(null, CreateGetRefreshDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response != null ? p_eventArgs.Response.dataAsString : string.Empty));
            });
        }
    }
}
