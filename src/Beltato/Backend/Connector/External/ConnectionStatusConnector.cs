using System;
using System.Collections;
using Beltato.Backend.Request;
using BestHTTP;

namespace Beltato.Backend.Connector.External
{
    /// <summary>
    /// Tells whether the game's server can be reached: a success reply from its base URL counts as
    /// connected, a failed request (no connection, time-out, error status) as not.
    /// </summary>
    public class ConnectionStatusConnector : BaseBeltatoConnector
    {
        private const float CHECK_INTERVAL_SECONDS = 5f;

        /// <summary>
        /// Checks now and then every CHECK_INTERVAL_SECONDS, reporting each result, changed or not,
        /// until the check is aborted.
        /// </summary>
        public void StartContinuousCheckConnectionStatus(EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            StartRequest(HTTPMethods.Get, RequestProcessType.PARALLEL, 0, GetBaseURL() + "/", null, (p_source, p_eventArgs) =>
            {
                if (p_eventArgs.Error == RequestErrorType.ABORTED)
                {
                    return;
                }

                p_callbackFinish?.Invoke(this, new OnConnectFinishEventArgs(p_eventArgs.Error));

                // A scene load clears Timer's waits; the wait runs on ExternalDataManager, which is
                // kept across scenes, so the check goes on.
                ExternalDataManager.instance.StartCoroutine(CheckAfterInterval(p_callbackFinish));
            });
        }

        private IEnumerator CheckAfterInterval(EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            yield return new UnityEngine.WaitForSeconds(CHECK_INTERVAL_SECONDS);
            StartContinuousCheckConnectionStatus(p_callbackFinish);
        }
    }
}
