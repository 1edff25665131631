/*
 * Fetches simulation security data for one composite index from the perRegion path. The reply is
 * parsed as unpaged data with a timestamp.
 */
using Beltato.Backend.Request;
using System;

namespace Beltato.Backend.Connector
{
    public class SecuritySimulateConnector : DataConnector
    {
        public SecuritySimulateConnector() : base() 
        {
            _urlEndpoint = "securitySimulate";
        }

        public void GetData(string p_compositeIndex, EventHandler<OnGetDataFinishEventArgs> p_callbackFinish)
        {
            // For example, index X gives base/perRegion/X.
            string url = GetBaseURL(false) + "/perRegion/" + p_compositeIndex;
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, url, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // A missing Response becomes an empty string before parsing.
                p_callbackFinish?.Invoke(null, CreateGetDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response != null ? p_eventArgs.Response.dataAsString : string.Empty));
            });
        }
    }
}
