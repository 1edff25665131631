/*
 * Full portfolio data holder: ID and owner, cash figures, strategy and type, base and local
 * currency, play and participation modes, and eight DateTime members. These run from inception
 * through the analysis and trading windows to the close date, and any date left unset is
 * DateTime.MinValue.
 */
using System;

namespace DBConnectionClasses
{
    public class Portfolio
    {
        public int portfolioID { get; set; }
        /// <summary>
        /// income is an int, while cash, capitalAppreciation and initialCash are floats, so income
        /// holds no fractional part.
        /// </summary>
        public int income { get; set; }
        public int YYYYQ { get; set; }
        public float cash { get; set; }
        public float capitalAppreciation { get; set; }
        public float initialCash { get; set; }
        public bool activeFlag { get; set; }
        public string investmentStrategy { get; set; }
        public string userID { get; set; }
        public string description { get; set; }
        public string type { get; set; }
        public string baseCurrency { get; set; }
        public string localCurrency { get; set; }
        public string playMode { get; set; }
        public string participationMode { get; set; }
        public DateTime asOfDate { get; set; }
        public DateTime inceptionDate { get; set; }
        public DateTime lastUpdated { get; set; }
        public DateTime analysisStartDate { get; set; }
        public DateTime analysisEndDate { get; set; }
        public DateTime tradingStartDate { get; set; }
        public DateTime tradingEndDate { get; set; }
        public DateTime closeDate { get; set; }        
    }
}
