/*
 * Links a portfolio ID to one security ID and its security type.
 */
namespace DBConnectionClasses
{
    public class PortfolioSecurity
    {
        public int portfolioID { get; set; }
        public string securityID { get; set; }
        public string securityType { get; set; }
    }
}
