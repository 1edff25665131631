/*
 * Carries the outcome of a deleted-data check: the request error, a list of string-keyed
 * dictionaries describing deleted records, and the server's current time, all set once in the
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    public class OnCheckForDeletedDataFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnCheckForDeletedDataFinishEventArgs(Request.RequestErrorType p_requestError, List<Dictionary<string, string>> p_listDataToDelete, DateTime p_serverCurrentTime) : base(p_requestError) {
            ListDataToDelete = p_listDataToDelete;
            ServerCurrentTime = p_serverCurrentTime;
        }

        public List<Dictionary<string, string>> ListDataToDelete { get; private set; }
        public DateTime ServerCurrentTime { get; private set; }
    }
}
