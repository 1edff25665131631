using UnityEngine;

namespace Albeza.Utilities
{
    /// <summary>
    /// Lets a controller show, hide and rename a GameObject through IGameObject.
    /// </summary>
    public class GameObjectComponent : MonoBehaviour, IGameObject
    {
        public void SetActive(bool p_active)
        {
            gameObject.SetActive(p_active);
        }
    }
}
