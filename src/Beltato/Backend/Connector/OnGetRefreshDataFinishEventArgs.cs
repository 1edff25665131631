/*
 * Holds the result of one paged refresh request: the request error, that page's parsed JSON
 * results, the total page count and the server's current time, all fixed at construction.
 */
using Beltato.Backend.Request;
using SimpleJSON;
using System;

namespace Beltato.Backend.Connector
{
    public class OnGetRefreshDataFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnGetRefreshDataFinishEventArgs(Request.RequestErrorType p_requestError, JSONNode p_nodeResults, int p_totalPages, DateTime p_serverCurrentTime) : base(p_requestError)
        {
            NodeResults = p_nodeResults;
            TotalPages = p_totalPages;
            ServerCurrentTime = p_serverCurrentTime;
        }

        public JSONNode NodeResults { get; private set; }
        public int TotalPages { get; private set; }
        public DateTime ServerCurrentTime { get; private set; }
    }
}
