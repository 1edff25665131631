/*
 * Fetches the experience space data with one GET to the endpoint root. The reply goes to the
 * shared parser, which returns data and a timestamp.
 */
using Beltato.Backend.Request;
using System;

namespace Beltato.Backend.Connector
{
    public class ExperienceSpaceConnector : DataConnector
    {
        public ExperienceSpaceConnector() : base()
        {
            _urlEndpoint = "experience_space/app/alone";
        }

        public void GetData(EventHandler<OnGetDataFinishEventArgs> p_callbackFinish)
        {
            // The ?? "" makes sure a null base URL reaches StartRequest as an empty string.
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, GetBaseURL(false) ?? "", null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // A missing Response is replaced by an empty string before parsing.
                p_callbackFinish?.Invoke(null, CreateGetDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response != null ? p_eventArgs.Response.dataAsString : string.Empty));
            });
        }
    }
}
