/*
 * Enable and disable contract for the user profile button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Beltato.Hub
{
    public interface IUserProfileButtonController
    {
        void Disable();
        void Enable();
    }
}
