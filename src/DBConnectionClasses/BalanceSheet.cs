/*
 * Data holder for one symbol's balance-sheet figures, with no logic. Amounts are single-precision
 * floats, and the three dates stay DateTime.MinValue until assigned.
 */
using System;

namespace DBConnectionClasses
{
    public class BalanceSheet
    {
        public int fiscalQuarter { get; set; }
        /// <summary>
        /// YYYYQ is kept separate from fiscalQuarter, and nothing here keeps the two consistent.
        /// </summary>
        public int YYYYQ { get; set; }
        public float cashAndEquivalent { get; set; }
        public float totalCurrentAssets { get; set; }
        public float totalAssets { get; set; }
        public float totalCurrentLiabilities { get; set; }
        public float shortTermDebt { get; set; }
        public float currentDefaultTaxLiabilities { get; set; }
        public float totalEquity { get; set; }
        public float totalNonCurrentLiabilities { get; set; }
        public string ID { get; set; }
        public string symbol { get; set; }
        public string reportType { get; set; }
        public DateTime asOfDate { get; set; }
        public DateTime reportDate { get; set; }
        public DateTime lastUpdated { get; set; }
    }
}
