/*
 * Checks one UserProfileVO.Subscription and returns true or false.
 */
using UnityEngine;

namespace Beltato.Hub
{
    public interface ISubscriptionValidator
    {
        bool Validate(UserProfileVO.Subscription p_subscription);
    }
}
