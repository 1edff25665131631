/*
 * Fetches composite-index data over parallel GET requests in two ways: a paged refresh bounded by
 * the last refresh date and the current date, and a query for records deleted since the last
 * refresh. Both pass their outcome to the caller's callback with a null sender.
 */
using BestHTTP;

namespace Beltato.Backend.Connector
{
    public class CompositeIndexConnector : DataConnector
    {
        public CompositeIndexConnector()
        {
            _urlEndpoint = "composite_index";
        }

        public void GetData(int p_page, string p_lastRefreshDate, string p_currentDateString, System.EventHandler<OnGetRefreshDataFinishEventArgs> p_callbackFinish)
        {
            // Page and both dates follow the base URL directly, and a missing response becomes an
            // empty string before conversion.
            StartRequest(HTTPMethods.Get, RequestProcessType.PARALLEL, 0, $"{GetBaseURL()}/{p_page}/{p_lastRefreshDate}/{p_currentDateString}", null, (p_source, p_eventArgs) =>
            {
                p_callbackFinish?.Invoke(null, CreateGetRefreshDataFinishEventArgs(
                    p_eventArgs.Error,
                    p_eventArgs.Response != null ? p_eventArgs.Response.dataAsString : string.Empty
                ));
            });
        }

        public override void CheckForDeletedData(string p_region, string p_lastRefreshDate, System.EventHandler<OnCheckForDeletedDataFinishEventArgs> p_callbackFinish)
        {
            // p_region does not appear in the URL; only the last refresh date selects which
            // deleted records the server reports.
            StartRequest(HTTPMethods.Get, RequestProcessType.PARALLEL, 0, $"{GetBaseURL()}/getDeleted/{p_lastRefreshDate}", null, (p_source, p_eventArgs) => 
            {
                p_callbackFinish?.Invoke(null, CreateOnCheckForDeletedDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response));
            });
        }
    }
}
