/*
 * Reduced portfolio shape whose members are a subset of Portfolio's, plus ParentPortfolioID, which
 * Portfolio does not have.
 */
using System;

namespace DBConnectionClasses.Custom
{
    public class PortfolioDao_GetPortfolio
    {
        public int portfolioID { get; set; }
        public int ParentPortfolioID { get; set; }
        public float cash { get; set; }
        public float initialCash { get; set; }
        public string userID { get; set; }
        public string description { get; set; }
        public string playMode { get; set; }
        public DateTime inceptionDate { get; set; }
    }
}
