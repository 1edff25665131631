using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Json;
using Albeza;
using Beltato.Backend.Request;
using BestHTTP;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Base of every connector. Requests go out through WebRequest; each one is kept with its
    /// process type and tag until its reply comes, so it can be aborted by either. An aborted
    /// request reaches its callback at once as ABORTED, and its late reply is dropped.
    /// </summary>
    public abstract class BaseConnector : IRequestAbortController
    {
        private class RunningRequest
        {
            public RequestProcessType processType;
            public int tag;
            public HTTPRequest request;
            public EventHandler<OnRequestFinishEventArgs> callbackFinish;
        }

        private static readonly Dictionary<string, string> JSON_HEADERS = new Dictionary<string, string>()
        {
            { "Content-Type", "application/json" }
        };

        private static readonly JsonSerializerOptions JSON_OPTIONS = new JsonSerializerOptions() { IncludeFields = true };

        private readonly List<RunningRequest> _listRunningRequests = new List<RunningRequest>();

        /// <summary>
        /// p_data is the body: null for none, a string sent as it is (JSON text), or a struct whose
        /// fields are sent as a JSON object, the field names as keys.
        /// </summary>
        protected void StartRequest(HTTPMethods p_method, RequestProcessType p_requestProcessType, int p_tag, string p_url, object p_data,
            EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            RunningRequest __runningRequest = AddRunningRequest(p_requestProcessType, p_tag, p_callbackFinish);
            Send(p_method, p_url, p_data, __runningRequest, (p_source, p_eventArgs) => FinishRequest(__runningRequest, p_eventArgs));
        }

        /// <summary>
        /// Sends the request again every p_secondsBetweenRequests seconds until a reply with a 2xx
        /// status comes, at most p_maxRequests times in all; the callback gets that reply, or the
        /// last one.
        /// </summary>
        protected void StartPoolingRequest(HTTPMethods p_method, RequestProcessType p_requestProcessType, int p_tag, string p_url, object p_data,
            int p_secondsBetweenRequests, int p_maxRequests, EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            RunningRequest __runningRequest = AddRunningRequest(p_requestProcessType, p_tag, p_callbackFinish);
            SendPooling(p_method, p_url, p_data, p_secondsBetweenRequests, p_maxRequests, __runningRequest);
        }

        public void AbortAllRequests()
        {
            AbortRequests(p_request => true);
        }

        public void AbortRequestProcess(RequestProcessType p_requestProcessType)
        {
            AbortRequests(p_request => p_request.processType == p_requestProcessType);
        }

        public void AbortRequestProcess(RequestProcessType p_requestProcessType, int p_tag)
        {
            AbortRequests(p_request => p_request.processType == p_requestProcessType && p_request.tag == p_tag);
        }

        private RunningRequest AddRunningRequest(RequestProcessType p_requestProcessType, int p_tag, EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            RunningRequest __runningRequest = new RunningRequest()
            {
                processType = p_requestProcessType,
                tag = p_tag,
                callbackFinish = p_callbackFinish
            };
            _listRunningRequests.Add(__runningRequest);
            return __runningRequest;
        }

        private void SendPooling(HTTPMethods p_method, string p_url, object p_data, int p_secondsBetweenRequests, int p_requestsLeft, RunningRequest p_runningRequest)
        {
            Send(p_method, p_url, p_data, p_runningRequest, (p_source, p_eventArgs) =>
            {
                bool __isAnswered = p_eventArgs.Error == RequestErrorType.NONE && p_eventArgs.Response != null
                    && p_eventArgs.Response.httpStatus >= 200 && p_eventArgs.Response.httpStatus < 300;

                if (__isAnswered || p_requestsLeft <= 1)
                {
                    FinishRequest(p_runningRequest, p_eventArgs);
                    return;
                }

                Timer.WaitSeconds(p_secondsBetweenRequests, () =>
                {
                    // An abort during the wait ends the pooling.
                    if (_listRunningRequests.Contains(p_runningRequest))
                    {
                        SendPooling(p_method, p_url, p_data, p_secondsBetweenRequests, p_requestsLeft - 1, p_runningRequest);
                    }
                });
            });
        }

        private void Send(HTTPMethods p_method, string p_url, object p_data, RunningRequest p_runningRequest, EventHandler<OnRequestFinishEventArgs> p_callbackFinish)
        {
            byte[] __rawData = ToRawData(p_data);
            Dictionary<string, string> __headers = __rawData != null ? JSON_HEADERS : null;

            switch (p_method)
            {
                case HTTPMethods.Get:
                    p_runningRequest.request = WebRequest.Get(p_url, null, p_callbackFinish);
                    break;
                case HTTPMethods.Post:
                    p_runningRequest.request = WebRequest.Post(p_url, __headers, __rawData, p_callbackFinish);
                    break;
                case HTTPMethods.Put:
                    p_runningRequest.request = WebRequest.Put(p_url, __headers, __rawData, p_callbackFinish);
                    break;
                case HTTPMethods.Delete:
                    p_runningRequest.request = WebRequest.Delete(p_url, __headers, __rawData, p_callbackFinish);
                    break;
            }
        }

        private void FinishRequest(RunningRequest p_runningRequest, OnRequestFinishEventArgs p_eventArgs)
        {
            // A request that is no longer kept was aborted, and its callback has already run.
            if (!_listRunningRequests.Remove(p_runningRequest))
            {
                return;
            }

            if (EnvironmentVariables.ConnectionTestInterface)
            {
                ConnectionTestInterface.Instance.TryModifyRequestEventArgsResponse(p_runningRequest.processType, ref p_eventArgs);
            }

            p_runningRequest.callbackFinish?.Invoke(this, p_eventArgs);
        }

        private void AbortRequests(Predicate<RunningRequest> p_match)
        {
            List<RunningRequest> __listAborted = _listRunningRequests.FindAll(p_match);
            _listRunningRequests.RemoveAll(p_match);

            for (int i = 0; i < __listAborted.Count; i++)
            {
                __listAborted[i].callbackFinish?.Invoke(this, new OnRequestFinishEventArgs(RequestErrorType.ABORTED, __listAborted[i].request));
            }
        }

        private static byte[] ToRawData(object p_data)
        {
            if (p_data == null)
            {
                return null;
            }

            string __text = p_data as string;
            if (__text != null)
            {
                return Encoding.UTF8.GetBytes(__text);
            }

            return JsonSerializer.SerializeToUtf8Bytes(p_data, p_data.GetType(), JSON_OPTIONS);
        }
    }
}
