using System;
using Beltato.Backend.Request;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Base of the connectors' finish event args: the request error of the call, and IsSuccess when
    /// there was none.
    /// </summary>
    public class OnConnectFinishEventArgs : EventArgs
    {
        public OnConnectFinishEventArgs(RequestErrorType p_requestError)
        {
            RequestErrorType = p_requestError;
        }

        public RequestErrorType RequestErrorType { get; private set; }

        public bool IsSuccess
        {
            get { return RequestErrorType == RequestErrorType.NONE; }
        }
    }
}
