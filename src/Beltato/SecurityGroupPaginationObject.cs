/*
 * Adds a group number, a creation date and a list of member CUSIPs to the base security page
 * object.
 */
using System;
using System.Collections.Generic;

namespace Beltato
{
    public class SecurityGroupPaginationObject : SecurityPaginationObject
    {
        public string groupNumber;
        public DateTime creationDate;

        public List<string> listSecurityCUSIPs;
    }
}
