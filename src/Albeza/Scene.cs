using UnityEngine;
using CalraRia;

namespace Albeza
{
    /// <summary>
    /// Root component of a scene. Unity's callbacks are forwarded to the Scene* methods; the
    /// arguments of the SceneManager.LoadScene call that loaded the scene go to SceneAwake or to
    /// SceneStart, as its ReceiveArgsMethodType says, and the other one receives null.
    /// </summary>
    public abstract class Scene : MonoBehaviour
    {
        private SceneDataParams _sceneDataParams;

        public virtual void SceneAwake(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null) { }

        public virtual void SceneStart(object[] p_argsToReceive = null, GameObject[] p_objectsToReceive = null) { }

        public virtual void SceneUpdate() { }

        public virtual void SceneLateUpdate() { }

        public virtual void SceneOnGUI() { }

        public virtual void SceneOnApplicationPaused(bool p_paused) { }

        /// <summary>
        /// Called when the scene's root is destroyed, which a single-mode load of another scene does.
        /// </summary>
        public virtual void OnUnloadedScene() { }

        private void Awake()
        {
            _sceneDataParams = SceneManager.TakeSceneDataParams(out System.Action __callbackSceneLoaded) ?? new SceneDataParams();
            bool __receive = _sceneDataParams.receiveMethodType == ReceiveArgsMethodType.AWAKE;
            SceneAwake(__receive ? _sceneDataParams.argsToSend : null, __receive ? _sceneDataParams.gameObjectsToSend : null);
            __callbackSceneLoaded?.Invoke();
        }

        private void Start()
        {
            bool __receive = _sceneDataParams.receiveMethodType == ReceiveArgsMethodType.START;
            SceneStart(__receive ? _sceneDataParams.argsToSend : null, __receive ? _sceneDataParams.gameObjectsToSend : null);
        }

        private void Update()
        {
            SceneUpdate();
        }

        private void LateUpdate()
        {
            SceneLateUpdate();
        }

        private void OnGUI()
        {
            SceneOnGUI();
        }

        private void OnApplicationPause(bool p_paused)
        {
            SceneOnApplicationPaused(p_paused);
        }

        private void OnDestroy()
        {
            OnUnloadedScene();
        }
    }
}
