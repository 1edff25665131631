/*
 * Enable and disable contract for the learn-more button.
 */
using UnityEngine.EventSystems;

namespace Beltato.Hub
{
    public interface ISubscriptionLearnMoreButtonController
    {
        void Disable();
        void Enable();
    }
}
