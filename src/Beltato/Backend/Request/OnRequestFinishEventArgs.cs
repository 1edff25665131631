/*
 * Carries the outcome of a finished HTTP request to event handlers: the error kind, the request
 * that was sent, and, when there is one, the response and an exception. The properties can only be
 * set through the constructors.
 */
using BestHTTP;
using System;

namespace Beltato.Backend.Request
{
    public class OnRequestFinishEventArgs : EventArgs
    {
        /// <summary>
        /// For outcomes with no response: Response and Exception both stay null.
        /// </summary>
        public OnRequestFinishEventArgs(RequestErrorType p_error, HTTPRequest p_originalRequest)
        {
            Error = p_error;
            OriginalRequest = p_originalRequest;
            Response = null;
        }

        public OnRequestFinishEventArgs(RequestErrorType p_error, HTTPRequest p_originalRequest, WebRequestResponse p_response, WebRequestException p_exception = null)
        {
            Error = p_error;
            OriginalRequest = p_originalRequest;
            Response = p_response;
            Exception = p_exception;
        }

        public RequestErrorType Error { get; private set; }

        public WebRequestResponse Response { get; private set; }

        public WebRequestException Exception { get; private set; }

        public HTTPRequest OriginalRequest { get; private set; }
    }
}
