// Stand-in for Best HTTP (the game's HTTP client library): one HTTP request, sent for real through
// HttpClient. Its Callback runs on the engine's main loop (see HTTPUpdateDelegator), once, after the
// request has ended in one of the states Finished, Error, ConnectionTimedOut or TimedOut.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace BestHTTP
{
    public delegate void OnRequestFinishedDelegate(HTTPRequest p_originalRequest, HTTPResponse p_response);

    /// <summary>
    /// Unlike Best HTTP's HTTPRequest, this stub has no Abort method, so nothing here ever puts a
    /// request in the Aborted state.
    /// </summary>
    public class HTTPRequest
    {
        private static readonly HttpRequestOptionsKey<TimeSpan> _connectTimeoutKey = new HttpRequestOptionsKey<TimeSpan>("ConnectTimeout");
        /// <summary>
        /// Cookies are turned off here (UseCookies is false), so cookies that replies set are
        /// neither kept nor sent back on later requests; Best HTTP keeps and sends cookies by
        /// default.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient(new SocketsHttpHandler { ConnectCallback = ConnectAsync, UseCookies = false, UseProxy = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        private readonly Uri _uri;
        private readonly HTTPMethods _method;
        private readonly List<KeyValuePair<string, string>> _listHeaders = new List<KeyValuePair<string, string>>();
        private readonly List<KeyValuePair<string, byte[]>> _listBinaryData = new List<KeyValuePair<string, byte[]>>();
        private int _id;

        public HTTPRequest(Uri p_uri, HTTPMethods p_method)
        {
            _uri = p_uri;
            _method = p_method;
            State = HTTPRequestStates.Initial;
            ConnectTimeout = TimeSpan.FromSeconds(20);
            Timeout = TimeSpan.FromSeconds(60);
        }

        public OnRequestFinishedDelegate Callback { get; set; }

        public TimeSpan ConnectTimeout { get; set; }

        /// <summary>The longest the whole request may take before it ends in TimedOut.</summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>The body, sent as it is.</summary>
        public byte[] RawData { get; set; }

        public HTTPRequestStates State { get; private set; }

        /// <summary>Why the request ended in Error; null otherwise.</summary>
        public Exception Exception { get; private set; }

        /// <summary>The reply, once the request is Finished.</summary>
        public HTTPResponse Response { get; private set; }

        /// <summary>A number the caller gives this request.</summary>
        public void SetID(int p_id)
        {
            _id = p_id;
        }

        /// <summary>Setting a header again replaces its value.</summary>
        public void SetHeader(string p_name, string p_value)
        {
            _listHeaders.RemoveAll(h => string.Equals(h.Key, p_name, StringComparison.OrdinalIgnoreCase));
            _listHeaders.Add(new KeyValuePair<string, string>(p_name, p_value));
        }

        /// <summary>Adds a field to a multipart/form-data body, which is sent instead of RawData.</summary>
        public void AddBinaryData(string p_fieldName, byte[] p_content)
        {
            _listBinaryData.Add(new KeyValuePair<string, byte[]>(p_fieldName, p_content));
        }

        /// <summary>Starts the request and returns at once; the Callback comes on a later frame.</summary>
        public HTTPRequest Send()
        {
            HTTPUpdateDelegator.CheckInstance();
            State = HTTPRequestStates.Processing;
            HttpRequestMessage __message = CreateMessage();
            Task.Run(() => SendAsync(__message));
            return this;
        }

        internal void CallCallback()
        {
            Callback?.Invoke(this, Response);
        }

        private HttpRequestMessage CreateMessage()
        {
            HttpRequestMessage __message = new HttpRequestMessage(new HttpMethod(_method.ToString().ToUpperInvariant()), _uri);
            __message.Options.Set(_connectTimeoutKey, ConnectTimeout);
            if (_listBinaryData.Count > 0)
            {
                MultipartFormDataContent __form = new MultipartFormDataContent();
                foreach (KeyValuePair<string, byte[]> __field in _listBinaryData)
                {
                    __form.Add(new ByteArrayContent(__field.Value), __field.Key, __field.Key);
                }
                __message.Content = __form;
            }
            else if (RawData != null)
            {
                __message.Content = new ByteArrayContent(RawData);
            }
            foreach (KeyValuePair<string, string> __header in _listHeaders)
            {
                // Content headers such as Content-Type belong to the body.
                if (!__message.Headers.TryAddWithoutValidation(__header.Key, __header.Value) && __message.Content != null)
                {
                    __message.Content.Headers.Remove(__header.Key);
                    __message.Content.Headers.TryAddWithoutValidation(__header.Key, __header.Value);
                }
            }
            return __message;
        }

        private async Task SendAsync(HttpRequestMessage p_message)
        {
            using (CancellationTokenSource __timeout = new CancellationTokenSource(Timeout))
            {
                try
                {
                    using (HttpResponseMessage __reply = await _client.SendAsync(p_message, __timeout.Token))
                    {
                        byte[] __data = await __reply.Content.ReadAsByteArrayAsync(__timeout.Token);
                        Response = new HTTPResponse((int)__reply.StatusCode, __data);
                        State = HTTPRequestStates.Finished;
                    }
                }
                catch (Exception e) when (IsConnectTimeout(e))
                {
                    State = HTTPRequestStates.ConnectionTimedOut;
                }
                catch (OperationCanceledException) when (__timeout.IsCancellationRequested)
                {
                    State = HTTPRequestStates.TimedOut;
                }
                catch (Exception e)
                {
                    Exception = e;
                    State = HTTPRequestStates.Error;
                }
                finally
                {
                    p_message.Dispose();
                }
            }
            HTTPUpdateDelegator.Enqueue(this);
        }

        private static bool IsConnectTimeout(Exception p_exception)
        {
            for (Exception e = p_exception; e != null; e = e.InnerException)
            {
                if (e is ConnectTimeoutException)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Opens the connection within the ConnectTimeout of the request that asked for it.</summary>
        private static async ValueTask<Stream> ConnectAsync(SocketsHttpConnectionContext p_context, CancellationToken p_token)
        {
            TimeSpan __connectTimeout;
            p_context.InitialRequestMessage.Options.TryGetValue(_connectTimeoutKey, out __connectTimeout);
            Socket __socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            using (CancellationTokenSource __connect = CancellationTokenSource.CreateLinkedTokenSource(p_token))
            {
                if (__connectTimeout > TimeSpan.Zero)
                {
                    __connect.CancelAfter(__connectTimeout);
                }
                try
                {
                    await __socket.ConnectAsync(p_context.DnsEndPoint, __connect.Token);
                    return new NetworkStream(__socket, true);
                }
                catch (OperationCanceledException) when (!p_token.IsCancellationRequested)
                {
                    __socket.Dispose();
                    throw new ConnectTimeoutException();
                }
                catch
                {
                    __socket.Dispose();
                    throw;
                }
            }
        }

        private sealed class ConnectTimeoutException : TimeoutException
        {
        }
    }
}
