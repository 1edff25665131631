/*
 * Wraps a Unity GameObject with its name and a setter for its active state.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IGameObject
    {
        GameObject gameObject { get; }

        string name { get; set; }

        void SetActive(bool p_active);
    }
}
