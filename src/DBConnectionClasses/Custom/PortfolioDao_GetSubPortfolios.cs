/*
 * Sub-portfolio shape that keeps ParentPortfolioID like PortfolioDao_GetPortfolio. It drops userID
 * and adds strategy, type, an active flag, and analysis and trading date windows.
 */
using System;

namespace DBConnectionClasses.Custom
{
    public class PortfolioDao_GetSubPortfolios
    {
        public int portfolioID { get; set; }
        public int ParentPortfolioID { get; set; }
        public float cash { get; set; }
        public float initialCash { get; set; }
        public string investmentStrategy { get; set; }
        public string description { get; set; }
        public string type { get; set; }
        public string playMode { get; set; }
        public bool activeFlag { get; set; }
        public DateTime inceptionDate { get; set; }
        /// <summary>
        /// Unset window dates stay DateTime.MinValue, so an unset window reads the same as one set
        /// to that minimum.
        /// </summary>
        public DateTime analysisStartDate { get; set; }
        public DateTime analysisEndDate { get; set; }
        public DateTime tradingStartDate { get; set; }
        public DateTime tradingEndDate { get; set; }
    }
}
