using System;
using System.Collections.Generic;

namespace Beltato
{
    /// <summary>
    /// A class rather than a struct so predefined securities and security groups can derive from it
    /// and share the CUSIP key and the ratios.
    /// </summary>
    public class SecurityPaginationObject : IBusinessObjectPaginationObject
    {
        public string cusip;

        public float slope;
        public float correlation;
        public float bookToMarket;
        public float earningsToPrice;
        public float accrual;

        public string marketCapType;

        public Dictionary<DateTime, PerDateData> dictDataPerDate;

        public string GetUniqueID()
        {
            return cusip;
        }

        public struct PerDateData
        {
            public DateTime asOfDate;
            public int stepInPeriod; 		   /// don't include
            /// <summary>
            /// Callers should read this field for performance instead of recomputing it from
            /// prices.
            /// </summary>
            public float cumulativeReturn;     /// negative for inverted security. this is the FINAL performance value to be used by frontend
            public float cumulativeRisk;
            public float sharesOutstanding;
            public float adjustedPrice; 	   /// for computations backend ONLY
            public float closePrice;           /// close price before dividends 
            public float bookValue;
            public float marketCap;
            public float totalEarnings;
            public float totalAssets;
        }
    }
}
