using Albeza;
using UnityEngine;

namespace CalraRia
{
    /// <summary>
    /// Hidden object kept across scenes that drives the framework's modules from the frame loop:
    /// timers, tweens, sounds and the finish callbacks of threads. It also runs the coroutines
    /// started through CoroutineService. Created on first use.
    /// </summary>
    public class GameCore : MonoBehaviour
    {
        private static GameCore _instance;
        private static int _mainThreadId;

        public static GameCore instance
        {
            get
            {
                Ensure();
                return _instance;
            }
        }

        internal static void Ensure()
        {
            if (_instance == null)
            {
                _mainThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                GameObject __gameObject = new GameObject("GameCore");
                DontDestroyOnLoad(__gameObject);
                _instance = __gameObject.AddComponent<GameCore>();
            }
        }

        public bool IsMainThread()
        {
            return System.Threading.Thread.CurrentThread.ManagedThreadId == _mainThreadId;
        }

        private void Update()
        {
            Albeza.Thread.RunFinishedThreads();
            Timer.UpdateNodes();
            TweenModule.instance.UpdateNodes(UpdateTimeType.UPDATE);
            SoundNode.UpdateNodes();
        }

        private void LateUpdate()
        {
            TweenModule.instance.UpdateNodes(UpdateTimeType.LATE_UPDATE);
        }
    }
}
