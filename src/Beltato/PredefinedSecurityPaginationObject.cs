/*
 * Extends the base security page object, which supplies the CUSIP key, ratios and per-date data,
 * with descriptive fields such as symbol, company, market, region and validity dates.
 */
using System;

namespace Beltato
{
    public class PredefinedSecurityPaginationObject : SecurityPaginationObject
    {
        public string symbol;
        public string companyName;
        public string sector;
        public string securityType;
        public MarketType marketType;
        public CountryCode region;
        public float latestMarketCap;
        public DateTime effectiveStartDate;
        public DateTime effectiveEndDate;
        public string securityColorHex;
        public string displayedSymbol;
    }
}
