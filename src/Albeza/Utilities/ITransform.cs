/*
 * Wraps a Unity Transform; SetParent takes another ITransform wrapper rather than a Transform.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface ITransform
    {
        Transform transform { get; }

        void SetParent(ITransform p_transform);
    }
}
