/*
 * Fetches table-of-contents data for one region from base/getByRegion/{region}. The reply is
 * parsed into data and a timestamp.
 */
using System;

using Beltato.Backend.Request;
using SimpleJSON;

namespace Beltato.Backend.Connector
{
    public class TOCConnector : DataConnector
    {
        public TOCConnector() : base()
        {
            _urlEndpoint = "toc";
        }

        public void GetData(string p_region, EventHandler<OnGetDataFinishEventArgs> p_callbackFinish)
        {
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, GetBaseURL(false) + "/getByRegion/" + p_region, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // A null Response is replaced by "" before parsing.
                p_callbackFinish?.Invoke(null, CreateGetDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response == null ? "" : p_eventArgs.Response.dataAsString));
            });
        }
    }
}
