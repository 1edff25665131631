/*
 * Requests one page of balance-sheet data for a composite index through the shared DataConnector
 * request path and hands the raw response text, or the error, to the caller's callback with a null
 * sender.
 */
using BestHTTP;

namespace Beltato.Backend.Connector
{
    public class BalanceSheetConnector : DataConnector
    {
        public BalanceSheetConnector()
        {
            _urlEndpoint = "balanceSheet";
        }

        public void GetData(string p_compositeIndex, int p_page, string p_lastRefreshDate, string p_currentDateString, System.EventHandler<OnGetRefreshDataFinishEventArgs> p_callbackFinish) 
        {
            // The path holds the version segment, then index, page and both date strings in that
            // order; a missing response is passed on as an empty string.
            StartRequest(HTTPMethods.Get, RequestProcessType.PARALLEL, 0, $"{GetBaseURL()}/v3_3/index/{p_compositeIndex}/{p_page}/{p_lastRefreshDate}/{p_currentDateString}", null, (p_source, p_eventArgs) =>
            {
                p_callbackFinish?.Invoke(null, CreateGetRefreshDataFinishEventArgs(
                    p_eventArgs.Error,
                    p_eventArgs.Response != null ? p_eventArgs.Response.dataAsString : string.Empty
                ));
            });
        }
    }
}
