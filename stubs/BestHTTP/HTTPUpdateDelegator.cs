// Stand-in for Best HTTP (the game's HTTP client library): a hidden object, kept across scene loads,
// whose Update runs the callbacks of the finished requests on the engine's main loop.
using System.Collections.Concurrent;
using UnityEngine;

namespace BestHTTP
{
    internal class HTTPUpdateDelegator : MonoBehaviour
    {
        private static HTTPUpdateDelegator _instance;
        private static readonly ConcurrentQueue<HTTPRequest> _queueFinished = new ConcurrentQueue<HTTPRequest>();

        /// <summary>Creates the object on first use, or again after it was destroyed.</summary>
        internal static void CheckInstance()
        {
            if (_instance == null)
            {
                GameObject __gameObject = new GameObject("HTTP Update Delegator");
                _instance = __gameObject.AddComponent<HTTPUpdateDelegator>();
                DontDestroyOnLoad(__gameObject);
            }
        }

        /// <summary>Called from the thread that finished the request.</summary>
        internal static void Enqueue(HTTPRequest p_request)
        {
            _queueFinished.Enqueue(p_request);
        }

        private void Update()
        {
            HTTPRequest __request;
            while (_queueFinished.TryDequeue(out __request))
            {
                // One failing callback does not hold back the others.
                try
                {
                    __request.CallCallback();
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
