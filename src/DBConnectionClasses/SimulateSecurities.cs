/*
 * Lists a security for a region with its company name, sector, color and latest market cap held as
 * a float.
 */
namespace DBConnectionClasses
{
    public class SimulateSecurities
    {
        public float latestMarketCap { get; set; }
        public string cusip { get; set; }
        public string symbol { get; set; }
        public string companyName { get; set; }
        public string sector { get; set; }
        public string region { get; set; }
        public string securityColor { get; set; }
    }
}
