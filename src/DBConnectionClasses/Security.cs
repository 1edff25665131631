/*
 * Describes one security by cusip and symbol, with type, class, currency, country, market, sector,
 * company name and color, all strings that stay null until set.
 */
namespace DBConnectionClasses
{
    public class Security
    {
        public string cusip { get; set; }
        public string symbol { get; set; }
        public string securityType { get; set; }
        public string localCurrency { get; set; }
        public string securityClass { get; set; }
        public string countryCode { get; set; }
        public string market { get; set; }
        public string sector { get; set; }
        public string companyName { get; set; }
        public string color { get; set; }
    }
}
