/*
 * Sign-out button that exposes onSignOutRequest to listeners, plus Enable and Disable.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Beltato.Hub
{
    public interface ISignOutButtonController
    {
        event Action onSignOutRequest;

        void Disable();
        void Enable();
    }
}
