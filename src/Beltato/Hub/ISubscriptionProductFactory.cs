/*
 * Creates one subscription product view per call.
 */
using UnityEngine;

namespace Beltato.Hub
{
    public interface ISubscriptionProductFactory
    {
        ISubscriptionProductView Create();
    }
}
