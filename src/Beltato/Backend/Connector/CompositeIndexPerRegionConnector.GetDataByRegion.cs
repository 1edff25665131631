/*
 * Fetches composite index data for one region by appending the region as the last URL path
 * segment. The JSON reply goes to the shared DataConnector parser, which yields data plus a server
 * timestamp.
 */
using Beltato.Backend.Request;
using System;

namespace Beltato.Backend.Connector
{
    public class CompositeIndexPerRegionConnector : DataConnector
    {
        public CompositeIndexPerRegionConnector() : base()
        {
            _urlEndpoint = "compositeIndexPerRegion";
        }

        public void GetDataByRegion(string p_region, EventHandler<OnGetDataFinishEventArgs> p_callbackFinish)
        {
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, GetBaseURL(false) + "/" + p_region, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // The callback gets a null sender; on error the args carry null data and
                // DateTime.MinValue.
                p_callbackFinish?.Invoke(null, CreateGetDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response.dataAsString));
            });
        }
    }
}
