using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Contain list of all subscribers to Update() on this app.
    /// </summary>
    public class UpdateService : MonoBehaviour
    {
        private List<IUpdatable> _updatables;
        /// <summary>
        /// This gameObject that run this commponent will not destroy when change layer.
        /// </summary>
        public void Initialize()
        {
            _updatables = new List<IUpdatable>();
            DontDestroyOnLoad(gameObject);
        }
        /// <summary>
        /// Call all instance update() one time per app's frame.
        /// </summary>
        private void Update()
        {
            // Iterates over a copy, so subscribers can subscribe or unsubscribe during their own
            // update without breaking the loop.
            IUpdatable[] updatablesArray = _updatables.ToArray();

            for (int i = 0; i < updatablesArray.Length; i++)
            {
                if (_updatables != null)
                {
                    updatablesArray[i].AUpdate();
                }
                else
                {
                    _updatables.RemoveAt(i);
                }
            }
        }
        public void Subscribe(IUpdatable p_updatable)
        {
            // A subscriber already in the list is not added again, so each gets one update per
            // frame.
            if (!_updatables.Contains(p_updatable)) _updatables.Add(p_updatable);
        }

        public void UnSubscribe(IUpdatable p_updatable)
        {
            _updatables.Remove(p_updatable);
        }

    }
}
