/*
 * Places a security, given by cusip and type, in a named group for one portfolio, with created and
 * updated timestamps.
 */
using System;

namespace DBConnectionClasses
{
    public class SecurityGroup
    {
        public string groupID { get; set; }
        public string cusip { get; set; }
        public string securityType { get; set; }
        public string groupName { get; set; }
        public DateTime dateCreated { get; set; }
        public DateTime lastUpdated { get; set; }
        public int portfolioID { get; set; }
    }
}
