/*
 * Enable and disable contract for the sound settings control.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Beltato.Hub
{
    public interface ISoundSettingsController
    {
        void Disable();
        void Enable();
    }
}
