/*
 * Enable and disable contract for the premium subscription button.
 */
using UnityEngine.EventSystems;

namespace Beltato.Hub
{
    public interface IPremiumSubscriptionButtonController
    {
        void Disable();
        void Enable();
    }
}
