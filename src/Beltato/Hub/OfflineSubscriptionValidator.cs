/*
 * Accepts a non-null subscription while today is still before one day past its expiration, so an
 * expiry at midnight stays valid that whole day.
 */
using System;
using UnityEngine;

namespace Beltato.Hub
{
    public class OfflineSubscriptionValidator : ISubscriptionValidator
    {
        public bool Validate(UserProfileVO.Subscription p_subscription)
        {
            return p_subscription != null ? p_subscription.expirationDate.AddDays(1).Ticks > DateTime.Today.Ticks : false;
        }
    }
}
