/*
 * Holds the result of an unpaged data request: the request error, the parsed JSON result tree and
 * the server's current time, each fixed at construction through private setters.
 */
using SimpleJSON;
using System;

namespace Beltato.Backend.Connector
{
    public class OnGetDataFinishEventArgs : OnConnectFinishEventArgs
    {
        /// <summary>
        /// Get data finish event args
        /// </summary>
        public OnGetDataFinishEventArgs(Request.RequestErrorType p_requestError, JSONNode p_nodeResults, DateTime p_serverCurrentTime) : base(p_requestError)
        {
            NodeResults = p_nodeResults;
            ServerCurrentTime = p_serverCurrentTime;
        }

        public JSONNode NodeResults { get; private set; }
        public DateTime ServerCurrentTime { get; private set; }
    }
}
