/*
 * Pairs an email address with a feature name and that feature's expiration date.
 */
using System;

namespace DBConnectionClasses
{
    public class PremiumFeatures
    {
        public string email { get; set; }
        public string featureName { get; set; }
        public DateTime expirationDate { get; set; }
    }
}
