/*
 * Plain data holder for a scene name, a receive method type, arguments and game objects.
 */
using UnityEngine;

namespace CalraRia {
    public class SceneDataParams {
        public string sceneName = "";
        public Albeza.ReceiveArgsMethodType receiveMethodType;
        public object[] argsToSend;
        public GameObject[] gameObjectsToSend;
    }
}
