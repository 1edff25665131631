/*
 * Carries the same ten string members as Security, with the same names and types, plus a single
 * date value.
 */
using System;
using DBConnectionClasses;

namespace DBConnectionClasses.Custom
{
    public class SecurityDao_GetLatestSecurities
    {
        public string securityType { get; set; }
        public string cusip { get; set; }
        public string symbol { get; set; }
        public string localCurrency { get; set; }
        public string securityClass { get; set; }
        public string countryCode { get; set; }
        public string market { get; set; }
        public string sector { get; set; }
        public string companyName { get; set; }
        public string color { get; set; }
        public DateTime date { get; set; }
    }
}
