/*
 * Fetches the whole set of per-region composite index data with one unpaged parallel GET and
 * forwards the raw response text, or the error, to the callback.
 */
using BestHTTP;
using System;

namespace Beltato.Backend.Connector
{
    public class CompositeIndexPerRegionConnector : DataConnector
    {
        public CompositeIndexPerRegionConnector()
        {
            _urlEndpoint = "composite_index/region";
        }

        public void GetData(EventHandler<OnGetDataFinishEventArgs> p_callbackFinish)
        {
            // A null base URL falls back to an empty string.
            StartRequest(HTTPMethods.Get, RequestProcessType.PARALLEL, 0, GetBaseURL() ?? "", null, (p_source, p_eventArgs) =>
            {
                p_callbackFinish?.Invoke(null, CreateGetDataFinishEventArgs(
                    p_eventArgs.Error,
                    p_eventArgs.Response != null ? p_eventArgs.Response.dataAsString : string.Empty
                ));
            });
        }
    }
}
