/*
 * Enable and disable contract for the profile save button.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Beltato.Hub
{
    public interface IUserProfileSaveButtonController
    {
        void Disable();
        void Enable();
    }
}
