/*
 * Sends HTTP requests through BestHTTP and turns each completion into a single
 * OnRequestFinishEventArgs callback. The public Get, Post, Put and Delete overloads either fill in
 * a 60-second request timeout or take one from the caller. They all reach one of three Send
 * methods: no body, a raw byte body, or a dictionary of named binary fields. Each Send builds the
 * request, attaches the shared finish handler and a sequential ID through InitializeRequest, then
 * adds headers and body and starts it. HandleRequestFinish maps the request's final state and
 * status code onto RequestErrorType values.
 */
using System;
using System.Collections.Generic;
using BestHTTP;

namespace Beltato.Backend.Request
{
    public static class WebRequest
    {
        /// <summary>
        /// Sixty seconds serves two roles: it is the fixed connect timeout on every request and the
        /// default request timeout for overloads given no TimeSpan; new TimeSpan(0, 0, 60) is one
        /// minute.
        /// </summary>
        private const int TIME_OUT_SECONDS = 60;

        /// <summary>
        /// Static and shared by every request in the process; it starts at 0 and only grows as
        /// GetNextRequestID hands out IDs.
        /// </summary>
        private static int _totalCreatedRequests = 0;

        /// <summary>
        /// Timeout-free convenience form: it builds the 60-second TimeSpan and defers to the
        /// overload below.
        /// </summary>
        public static HTTPRequest Get(string p_url, Dictionary<string, string> p_headers,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Get(p_url, p_headers, new TimeSpan(0, 0, TIME_OUT_SECONDS), p_callbackFinish);
        }

        /// <summary>
        /// Uses the body-less Send, so a GET never carries a body no matter which overload is
        /// called.
        /// </summary>
        public static HTTPRequest Get(string p_url, Dictionary<string, string> p_headers, TimeSpan p_timeOutTime,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Send(HTTPMethods.Get, p_url, p_headers, p_timeOutTime, p_callbackFinish);
        }

        /// <summary>
        /// Raw-body POST with the default timeout; the bytes become the request's RawData as they
        /// are.
        /// </summary>
        public static HTTPRequest Post(string p_url, Dictionary<string, string> p_headers, byte[] p_rawData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Post(p_url, p_headers, new TimeSpan(0, 0, TIME_OUT_SECONDS), p_rawData, p_callbackFinish);
        }

        public static HTTPRequest Post(string p_url, Dictionary<string, string> p_headers, TimeSpan p_timeOutTime,
            byte[] p_rawData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Send(HTTPMethods.Post, p_url, p_headers, p_rawData, p_timeOutTime, p_callbackFinish);
        }

        /// <summary>
        /// Form-style POST: each dictionary entry becomes a binary field named by its key, rather
        /// than a single raw body.
        /// </summary>
        public static HTTPRequest Post(string p_url, Dictionary<string, string> p_headers,
            Dictionary<string, byte[]> p_binaryData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Post(p_url, p_headers, new TimeSpan(0, 0, TIME_OUT_SECONDS), p_binaryData, p_callbackFinish);
        }

        public static HTTPRequest Post(string p_url, Dictionary<string, string> p_headers, TimeSpan p_timeOutTime,
            Dictionary<string, byte[]> p_binaryData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Send(HTTPMethods.Post, p_url, p_headers, p_binaryData, p_timeOutTime, p_callbackFinish);
        }

        /// <summary>
        /// PUT follows the same raw-versus-fields split as POST.
        /// </summary>
        public static HTTPRequest Put(string p_url, Dictionary<string, string> p_headers, byte[] p_rawData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Put(p_url, p_headers, new TimeSpan(0, 0, TIME_OUT_SECONDS), p_rawData, p_callbackFinish);
        }

        public static HTTPRequest Put(string p_url, Dictionary<string, string> p_headers, TimeSpan p_timeOutTime,
            byte[] p_rawData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Send(HTTPMethods.Put, p_url, p_headers, p_rawData, p_timeOutTime, p_callbackFinish);
        }

        public static HTTPRequest Put(string p_url, Dictionary<string, string> p_headers,
            Dictionary<string, byte[]> p_binaryData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Put(p_url, p_headers, new TimeSpan(0, 0, TIME_OUT_SECONDS), p_binaryData, p_callbackFinish);
        }

        public static HTTPRequest Put(string p_url, Dictionary<string, string> p_headers, TimeSpan p_timeOutTime,
            Dictionary<string, byte[]> p_binaryData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Send(HTTPMethods.Put, p_url, p_headers, p_binaryData, p_timeOutTime, p_callbackFinish);
        }

        /// <summary>
        /// DELETE takes a body as well, raw or as named binary fields, and sends it the same way
        /// POST and PUT do.
        /// </summary>
        public static HTTPRequest Delete(string p_url, Dictionary<string, string> p_headers,
            byte[] p_rawData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Delete(p_url, p_headers, new TimeSpan(0, 0, TIME_OUT_SECONDS), p_rawData, p_callbackFinish);
        }

        public static HTTPRequest Delete(string p_url, Dictionary<string, string> p_headers, TimeSpan p_timeOutTime,
            byte[] p_rawData, EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Send(HTTPMethods.Delete, p_url, p_headers, p_rawData, p_timeOutTime, p_callbackFinish);
        }

        public static HTTPRequest Delete(string p_url, Dictionary<string, string> p_headers,
            Dictionary<string, byte[]> p_binaryData,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Delete(p_url, p_headers, new TimeSpan(0, 0, TIME_OUT_SECONDS), p_binaryData, p_callbackFinish);
        }

        public static HTTPRequest Delete(string p_url, Dictionary<string, string> p_headers, TimeSpan p_timeOutTime,
            Dictionary<string, byte[]> p_binaryData, EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            return Send(HTTPMethods.Delete, p_url, p_headers, p_binaryData, p_timeOutTime, p_callbackFinish);
        }

        /// <summary>
        /// GET form with no body. p_timeOutTime sets the request timeout; the connect timeout stays
        /// fixed.
        /// </summary>
        private static HTTPRequest Send(HTTPMethods p_methodType, string p_url, Dictionary<string, string> p_headers,
            TimeSpan p_timeOutTime, EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {

            // new Uri throws on a null or malformed URL, so the exception reaches the caller
            // before anything is sent and the callback is never invoked.
            var request = new HTTPRequest(new Uri(p_url), p_methodType);
            InitializeRequest(request, p_callbackFinish);
            // Replaces the request timeout only; InitializeRequest has already fixed the connect
            // timeout at 60 seconds.
            request.Timeout = p_timeOutTime;

            AddRequestHeaders(request, p_headers);

            // The request is sent asynchronously; its outcome reaches the caller only through the
            // callback wired in InitializeRequest.
            request.Send();

            // The returned HTTPRequest lets the caller inspect or abort it; an abort comes back
            // through the Aborted case.
            return request;
        }

        /// <summary>
        /// Raw-body variant; a null p_rawData leaves the body unset, which makes it behave like the
        /// body-less form.
        /// </summary>
        private static HTTPRequest Send(HTTPMethods p_methodType, string p_url, Dictionary<string, string> p_headers,
            byte[] p_rawData, TimeSpan p_timeOutTime,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {

            var request = new HTTPRequest(new Uri(p_url), p_methodType);
            InitializeRequest(request, p_callbackFinish);

            AddRequestHeaders(request, p_headers);
            // The body is attached before Send, since the request must be complete before it
            // starts.
            AddRequestData(request, p_rawData);
            request.Timeout = p_timeOutTime;

            request.Send();

            return request;
        }

        /// <summary>
        /// Field-based variant; every dictionary entry is added as a named binary field, and a null
        /// dictionary adds nothing.
        /// </summary>
        private static HTTPRequest Send(HTTPMethods p_methodType, string p_url, Dictionary<string, string> p_headers,
            Dictionary<string, byte[]> p_binaryData, TimeSpan p_timeOutTime,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {

            var request = new HTTPRequest(new Uri(p_url), p_methodType);
            InitializeRequest(request, p_callbackFinish);

            AddRequestHeaders(request, p_headers);
            AddRequestData(request, p_binaryData);
            request.Timeout = p_timeOutTime;

            request.Send();

            return request;
        }


        /// <summary>
        /// Shared setup for all three Send forms: a fixed connect timeout, a fresh ID, and a
        /// callback that routes every completion through HandleRequestFinish with the caller's
        /// handler.
        /// </summary>
        private static void InitializeRequest(HTTPRequest p_request, EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            // Connect timeout is always 60 seconds; callers can change only the overall request
            // timeout.
            p_request.ConnectTimeout = new TimeSpan(0, 0, TIME_OUT_SECONDS);
            // IDs follow creation order: the first request gets 0, the next 1, and so on.
            p_request.SetID(GetNextRequestID());

            // The lambda captures p_callbackFinish, so each request reports back to its own
            // caller's handler.
            p_request.Callback = ((p_originalRequest, p_response) =>
            {
                HandleRequestFinish(p_originalRequest, p_response, p_callbackFinish);
            });
        }

        /// <summary>
        /// A null dictionary sends no extra headers; otherwise every pair is set on the request in
        /// enumeration order.
        /// </summary>
        private static void AddRequestHeaders(HTTPRequest p_request, Dictionary<string, string> p_headers)
        {
            if (p_headers != null)
            {
                foreach (var headerPair in p_headers)
                {
                    p_request.SetHeader(headerPair.Key, headerPair.Value);
                }
            }
        }

        /// <summary>
        /// RawData is assigned only when bytes are given, so null leaves the request without a raw
        /// body.
        /// </summary>
        private static void AddRequestData(HTTPRequest p_request, byte[] p_rawData)
        {
            if (p_rawData != null)
            {
                p_request.RawData = p_rawData;
            }
        }

        /// <summary>
        /// Each key becomes the field name for its bytes; an empty or null dictionary adds no
        /// fields.
        /// </summary>
        private static void AddRequestData(HTTPRequest p_request, Dictionary<string, byte[]> p_binaryData)
        {
            if (p_binaryData != null)
            {
                foreach (var dataPair in p_binaryData)
                {
                    p_request.AddBinaryData(dataPair.Key, dataPair.Value);
                }
            }
        }

        /// <summary>
        /// Maps the final request state to one callback. Finished with a success status gives NONE
        /// plus a response built from the status code, text and bytes. Error gives
        /// CONNECTION_REFUSED or ERROR with a wrapped exception and no response. Aborted and both
        /// timeout states give their own kinds with no response. A state not listed here invokes no
        /// callback at all.
        /// </summary>
        private static void HandleRequestFinish(HTTPRequest p_originalRequest, HTTPResponse p_httpResponse,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            switch (p_originalRequest.State)
            {
                case HTTPRequestStates.Finished:
                    // IsSuccess is decided by BestHTTP from the status code; a completed transfer
                    // with an error status still passes the response body on.
                    if (p_httpResponse.IsSuccess)
                    {
                        p_callbackFinish?.Invoke(null,
                            new OnRequestFinishEventArgs(RequestErrorType.NONE, p_originalRequest,
                                new WebRequestResponse(p_httpResponse.StatusCode,
                                    p_httpResponse.DataAsText,
                                    p_httpResponse.Data)));
                    }
                    else
                    {
                        UnityEngine.Debug.Log("p_httpResponse.StatusCode: " + p_httpResponse.StatusCode);
                        // Only 500, 403 and 400 get their own error kinds. Any other non-success
                        // code, such as 404 or 401, falls through to ERROR below.
                        if (p_httpResponse.StatusCode == 500)
                        {
                            p_callbackFinish?.Invoke(null,
                                new OnRequestFinishEventArgs(RequestErrorType.INTERNAL_SERVER_ERROR,
                                    p_originalRequest,
                                    new WebRequestResponse(p_httpResponse.StatusCode,
                                        p_httpResponse.DataAsText,
                                        p_httpResponse.Data)));
                        }
                        else if (p_httpResponse.StatusCode == 403)
                        {
                            p_callbackFinish?.Invoke(null,
                                new OnRequestFinishEventArgs(RequestErrorType.FORBIDDEN_ERROR, p_originalRequest,
                                    new WebRequestResponse(p_httpResponse.StatusCode,
                                        p_httpResponse.DataAsText,
                                        p_httpResponse.Data)));
                        }
                        else if (p_httpResponse.StatusCode == 400)
                        {
                            p_callbackFinish?.Invoke(null,
                                new OnRequestFinishEventArgs(RequestErrorType.INVALID_FIELD_VALUE, p_originalRequest,
                                    new WebRequestResponse(p_httpResponse.StatusCode,
                                        p_httpResponse.DataAsText,
                                        p_httpResponse.Data)));
                        }
                        else
                        {
                            p_callbackFinish?.Invoke(null,
                                new OnRequestFinishEventArgs(RequestErrorType.ERROR, p_originalRequest,
                                    new WebRequestResponse(p_httpResponse.StatusCode,
                                        p_httpResponse.DataAsText,
                                        p_httpResponse.Data)));
                        }
                    }

                    break;

                case HTTPRequestStates.Error:
                    UnityEngine.Debug.LogWarning("Request Finished with Error! " +
                                                 (p_originalRequest.Exception != null
                                                     ? (p_originalRequest.Exception.Message + "\n" +
                                                        p_originalRequest.Exception.StackTrace)
                                                     : "No Exception"));
                    // Only the exception's message is kept; a null exception yields a null
                    // WebRequestException in the event args.
                    WebRequestException requestException =
                        p_originalRequest.Exception != null
                            ? new WebRequestException(p_originalRequest.Exception.Message)
                            : null;
                    // The kind is chosen by a substring match on the message text; any other
                    // message, or no exception at all, falls back to ERROR.
                    if (p_originalRequest.Exception != null &&
                        p_originalRequest.Exception.Message.Contains("Connection refused"))
                    {
                        p_callbackFinish?.Invoke(null,
                            new OnRequestFinishEventArgs(RequestErrorType.CONNECTION_REFUSED,
                                p_originalRequest, null, requestException));
                    }
                    else
                    {
                        p_callbackFinish?.Invoke(null,
                            new OnRequestFinishEventArgs(RequestErrorType.ERROR, p_originalRequest,
                                null, requestException));
                    }

                    break;
                // Aborted, and both timeout cases below, pass no response and no exception, only
                // the error kind and the request.
                case HTTPRequestStates.Aborted:
                    UnityEngine.Debug.LogWarning("Request Aborted!");
                    p_callbackFinish?.Invoke(null,
                        new OnRequestFinishEventArgs(RequestErrorType.ABORTED,
                            p_originalRequest));
                    break;

                // Connection timeout is the fixed 60-second connect limit set in
                // InitializeRequest, not the caller's request timeout.
                case HTTPRequestStates.ConnectionTimedOut:
                    UnityEngine.Debug.LogError("Connection Timed Out!");
                    p_callbackFinish?.Invoke(null,
                        new OnRequestFinishEventArgs(RequestErrorType.CONNECTION_TIMED_OUT,
                            p_originalRequest));
                    break;

                // Raised when the whole request took longer than the request timeout. That is
                // the timeout each Send sets from p_timeOutTime.
                case HTTPRequestStates.TimedOut:
                    UnityEngine.Debug.LogError("Processing the request Timed Out!");
                    p_callbackFinish?.Invoke(null,
                        new OnRequestFinishEventArgs(RequestErrorType.TIMED_OUT,
                            p_originalRequest));
                    break;
            }
        }

        /// <summary>
        /// Post-increment returns the current count and then advances it, so the first call yields
        /// 0 and leaves the counter at 1.
        /// </summary>
        private static int GetNextRequestID()
        {
            return _totalCreatedRequests++;
        }
    }
}
