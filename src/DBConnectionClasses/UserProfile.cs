/*
 * Account data for one user: IDs, email, device, region, default currency, group, team, initial
 * cash, and an active flag with activation and expiration dates.
 */
using System;

namespace DBConnectionClasses
{
    public class UserProfile
    {
        public bool active { get; set; }
        /// <summary>
        /// market is held as an int here, not as a string.
        /// </summary>
        public int market { get; set; }
        public float initialCash { get; set; }
        public DateTime activationDate { get; set; }
        public DateTime expirationDate { get; set; }
        public string userID { get; set; }
        public string region { get; set; }
        public string defaultCurrency { get; set; }
        public string deviceID { get; set; }
        public string email { get; set; }
        public string userGroup { get; set; }
        public string userTeam { get; set; }
    }
}
