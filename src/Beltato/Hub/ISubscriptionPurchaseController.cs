/*
 * Purchase controller with onPurchaseSuccess, Enable and Disable.
 */
using System;

namespace Beltato.Hub
{
    public interface ISubscriptionPurchaseController
    {
        event Action onPurchaseSuccess;

        void Disable();
        void Enable();
    }
}
