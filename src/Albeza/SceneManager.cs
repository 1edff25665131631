using System;
using UnityEngine;
using CalraRia;

namespace Albeza
{
    /// <summary>
    /// Loads a scene through Unity and hands the scene's Scene component the arguments and objects
    /// given here, in the method that ReceiveArgsMethodType names.
    /// </summary>
    public static class SceneManager
    {
        private static SceneDataParams _pendingSceneDataParams;
        private static Action _callbackSceneLoaded;

        public static void LoadScene(string p_sceneName, bool p_clearAllModules)
        {
            LoadScene(p_sceneName, LoadSceneMode.SINGLE, p_clearAllModules);
        }

        /// <summary>
        /// p_clearAllModules cancels every timer and tween first. With p_keepObject the root
        /// object named p_keepObjectName, if there is one, survives the load. p_callbackFinish runs
        /// once the new scene has received its SceneAwake.
        /// </summary>
        public static void LoadScene(string p_sceneName, LoadSceneMode p_loadMode = LoadSceneMode.SINGLE, bool p_clearAllModules = true,
                                     bool p_keepObject = false, string p_keepObjectName = null,
                                     ReceiveArgsMethodType p_receiveMethodType = ReceiveArgsMethodType.NONE, object[] p_argsToSend = null,
                                     GameObject[] p_gameObjectsToSend = null, Action p_callbackFinish = null)
        {
            if (p_clearAllModules)
            {
                Timer.ClearAllNodes();
                Tween.ClearAllNodes();
            }

            if (p_keepObject)
            {
                GameObject __keptObject = GameObject.Find(p_keepObjectName);
                if (__keptObject != null)
                {
                    UnityEngine.Object.DontDestroyOnLoad(__keptObject);
                }
            }

            _pendingSceneDataParams = new SceneDataParams
            {
                sceneName = p_sceneName,
                receiveMethodType = p_receiveMethodType,
                argsToSend = p_argsToSend,
                gameObjectsToSend = p_gameObjectsToSend
            };
            _callbackSceneLoaded = p_callbackFinish;

            // Albeza's LoadSceneMode lists ADDITIVE first, Unity's lists Single first.
            UnityEngine.SceneManagement.SceneManager.LoadScene(p_sceneName, p_loadMode == LoadSceneMode.ADDITIVE
                ? UnityEngine.SceneManagement.LoadSceneMode.Additive
                : UnityEngine.SceneManagement.LoadSceneMode.Single);
        }

        /// <summary>
        /// Called by the Scene that wakes up; the parameters of the last load go to it once.
        /// </summary>
        internal static SceneDataParams TakeSceneDataParams(out Action p_callbackSceneLoaded)
        {
            SceneDataParams __params = _pendingSceneDataParams;
            p_callbackSceneLoaded = _callbackSceneLoaded;
            _pendingSceneDataParams = null;
            _callbackSceneLoaded = null;
            return __params;
        }
    }
}
