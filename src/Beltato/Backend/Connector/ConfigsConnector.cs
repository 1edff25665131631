/*
 * Asks the backend for all version records through a REQUIRED-process GET and passes the unaltered
 * request result to the caller.
 */
using Beltato.Backend.Request;
using BestHTTP;
using System;


namespace Beltato.Backend.Connector
{
    public class ConfigsConnector : BaseBeltatoAPIConnector
    {
        public enum TagType
        {
            AUTO_UPDATE = 0
        }

        public ConfigsConnector()
        {
            _urlEndpoint = "configs";
        }

        #region API

        //api_configs_getBeltatoVersion_get
        public void GetBeltatoVersion(EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            // The callback receives the request's own event args, so the caller parses the
            // response body itself.
            StartRequest(HTTPMethods.Get, RequestProcessType.REQUIRED, 0, $"{GetBaseURL()}/getAllVersions/", null, (p_source, p_eventArgs) =>
            {
                //Will return the whole response
                p_callbackFinish?.Invoke(null, p_eventArgs);
            });
        }
        #endregion
    }
}
