/*
 * Tests the backend connector and user manager against real HTTP traffic on the loopback
 * interface. Listen answers every request with a fixed status and body and reports the requested
 * path. CheckUserDetails resets the engine, points the server URL variable at a free port, sends
 * one user-details request and pumps until its callback fires. The first tests check the request
 * path, the parsed envelope and how status codes map to request errors. The last test runs a game
 * server in process and walks through registration, a refused and an accepted login, a bio update
 * and an automatic login.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Beltato.Backend;
using Beltato.Backend.Connector;
using Beltato.Backend.Request;
using UnityEngine;
using Xunit;

namespace Beltato.Tests
{
    public class BackendTests
    {
        private const string DETAILS_REPLY = "{\"response\":{\"type\":\"success\",\"data\":{\"userID\":\"ana@example.com\",\"fname\":\"Ana\",\"lname\":\"Lima\","
            + "\"email\":\"ana@example.com\",\"region\":\"US\",\"active\":1,\"changePassword\":0,\"activationDate\":\"2024-01-02\",\"expirationDate\":\"2030-05-06\"},"
            + "\"dateTime\":\"2024-01-02 10:00:00\",\"error_code\":\"200\"}}";

        /// <summary>Answers each request on 127.0.0.1 with p_status and p_body, and keeps the path and query it was asked.</summary>
        private static HttpListener Listen(int p_port, int p_status, string p_body, Action<string> p_onPath)
        {
            var __listener = new HttpListener();
            __listener.Prefixes.Add("http://127.0.0.1:" + p_port + "/");
            __listener.Start();
            // The loop runs on a background task so the test thread stays free to send the request
            // and pump callbacks while replies are served.
            Task.Run(() =>
            {
                while (__listener.IsListening)
                {
                    HttpListenerContext __context;
                    // GetContext blocks until a request arrives; once the listener is disposed it
                    // throws, and the catch ends the task instead of letting the exception escape.
                    try { __context = __listener.GetContext(); } catch (Exception) { return; }
                    // The path is reported before any reply is written, so by the time the client
                    // sees a response the caller's path variable is already set.
                    p_onPath(__context.Request.Url.PathAndQuery);
                    byte[] __bytes = Encoding.UTF8.GetBytes(p_body);
                    // The status is set before the body is written, because the response headers
                    // go out with the first write to the output stream.
                    __context.Response.StatusCode = p_status;
                    __context.Response.OutputStream.Write(__bytes, 0, __bytes.Length);
                    __context.Response.Close();
                }
            });
            return __listener;
        }

        private static OnCheckUserDetailsFinishEventArgs CheckUserDetails(int p_status, string p_body, out string p_path)
        {
            TestSupport.FreshEngine();
            int __port = TestSupport.FreePort();
            // The variable is set before the request is made, so the connector sends it to this
            // listener's port.
            Environment.SetEnvironmentVariable(EnvironmentVariables.SERVER_URL_VARIABLE, "http://127.0.0.1:" + __port);
            string __path = null;
            OnCheckUserDetailsFinishEventArgs __result = null;
            using (HttpListener __listener = Listen(__port, p_status, p_body, p_requested => __path = p_requested))
            {
                ConnectorManager.BeltatoAPI.UserRegistration.CheckUserDetails("ana@example.com", (p_source, p_eventArgs) => __result = p_eventArgs);
                // After the callback fires, disposing the listener makes the pending GetContext
                // throw and stops the serving task.
                TestSupport.RunUntil(() => __result != null);
            }
            // This stays null if no request reached the listener.
            p_path = __path;
            return __result;
        }

        [Fact]
        public void AConnectorAsksTheSettingsServerAndReadsTheReplyEnvelope()
        {
            OnCheckUserDetailsFinishEventArgs __result = CheckUserDetails(200, DETAILS_REPLY, out string __path);

            // The identifier is placed in the path as a plain segment, with no escaping of its
            // characters.
            Assert.Equal("/api/user_registration/details/ana@example.com", __path);
            Assert.True(__result.IsSuccess);
            Assert.Equal("Ana", __result.UserObject.FirstName);
            Assert.Equal("US", __result.UserObject.Region);
            Assert.Equal(new DateTime(2030, 5, 6), __result.UserObject.ExpirationDate);
        }

        [Theory]
        [InlineData(500, RequestErrorType.INTERNAL_SERVER_ERROR)]
        [InlineData(403, RequestErrorType.FORBIDDEN_ERROR)]
        [InlineData(400, RequestErrorType.INVALID_FIELD_VALUE)]
        public void AnErrorStatusBecomesItsRequestError(int p_status, RequestErrorType p_expected)
        {
            // Every case sends the same error body, so the status code alone decides the error
            // type; for example 403 must give FORBIDDEN_ERROR.
            OnCheckUserDetailsFinishEventArgs __result = CheckUserDetails(p_status, "{\"response\":{\"type\":\"error\",\"data\":\"refused\"}}", out _);

            Assert.Equal(p_expected, __result.RequestErrorType);
            Assert.False(__result.IsSuccess);
            Assert.Null(__result.UserObject);
        }

        [Theory]
        [InlineData(404)]
        [InlineData(401)]
        public void AnyOtherErrorStatusBecomesAGeneralRequestError(int p_status)
        {
            // Statuses without a specific mapping, such as 404 and 401, fall back to the general
            // ERROR type.
            OnCheckUserDetailsFinishEventArgs __result = CheckUserDetails(p_status, "{\"response\":{\"type\":\"error\",\"data\":\"refused\"}}", out _);

            Assert.Equal(RequestErrorType.ERROR, __result.RequestErrorType);
            Assert.False(__result.IsSuccess);
            Assert.Null(__result.UserObject);
        }

        [Fact]
        public void AUserRegistersLogsInAndIsReadBackThroughTheUserManager()
        {
            TestSupport.FreshEngine();
            Assert.Equal("", LocalConnector.CreateStreamingAssetsDB());
            // The database file is encrypted in place, with the same path as source and
            // destination.
            SecureFile.Encrypt(DatabaseUtils.DB_STREAMING_ASSETS, DatabaseUtils.DB_STREAMING_ASSETS);
            int __port = TestSupport.FreePort();
            Environment.SetEnvironmentVariable(EnvironmentVariables.SERVER_URL_VARIABLE, "http://127.0.0.1:" + __port);
            // The in-process server listens on the port the variable names; the using declaration
            // disposes it when the test ends.
            using var __server = Beltato.GameServer.GameServerHost.Start(__port, null);
            BeltatoBackend.instance.Initialize();
            // The data manager is created and initialized only after the backend, so it can use
            // the backend's managers.
            new GameObject("DataManager", typeof(DataManager)).GetComponent<DataManager>().AInitialize();
            UserManager __users = BeltatoBackend.instance.UserManager;

            RegisterResponse? __registered = null;
            __users.RegisterWithEmail("ana@example.com", "Ana", "Lima", "Secret123", p_response => __registered = p_response);
            TestSupport.RunUntil(() => __registered != null);
            Assert.Equal(RegisterResponse.REGISTRY_CREATED, __registered);

            OnLogInFinishEventArgs __refused = null;
            __users.LogInWithEmail("ana@example.com", "Wrong1234", p_args => __refused = p_args);
            TestSupport.RunUntil(() => __refused != null);
            Assert.Equal(LoginResponse.LOGIN_FAIL, __refused.LoginResponse);
            // The refused login must leave the manager logged out, so the next login is tested
            // from a clean state.
            Assert.False(__users.IsLogged);

            OnLogInFinishEventArgs __accepted = null;
            __users.LogInWithEmail("ana@example.com", "Secret123", p_args => __accepted = p_args);
            TestSupport.RunUntil(() => __accepted != null);
            Assert.Equal(LoginResponse.SUCCESS, __accepted.LoginResponse);
            Assert.True(__users.IsLogged);

            // The bio reaches the server and the cached profile only; the start's auto-login then reads the details back from the server.
            OnConnectFinishEventArgs __bioSent = null;
            __users.FillUserRegistrationBio("ana@example.com", "Investor", (p_source, p_args) => __bioSent = p_args);
            TestSupport.RunUntil(() => __bioSent != null);
            Assert.True(__bioSent.IsSuccess);

            AutoLogInResponseType? __autoLogIn = null;
            __users.LogInLastLoggedInUser(p_response => __autoLogIn = p_response);
            TestSupport.RunUntil(() => __autoLogIn != null);
            Assert.Equal(AutoLogInResponseType.SUCCESS, __autoLogIn);
            // These values must match those sent at registration and in the bio call, showing they
            // survived the round trip.
            Assert.Equal("Ana", __users.User.firstName);
            Assert.Equal("Lima", __users.User.lastName);
            Assert.Equal("Investor", __users.User.bio);
        }
    }
}
