using System;
using System.Collections.Generic;

namespace Beltato
{
    /// <summary>
    /// Keyed by CUSIP alone, so a collection that mixes portfolios may hold colliding IDs. Pair it
    /// with portfolioID when the key must be unique.
    /// </summary>
    public struct PositionPaginationObject : IBusinessObjectPaginationObject
    {
        public string portfolioID;
        public string cusip;
        public string symbol;
        public float unrealizedGain;
        public DateTime creationDate;
        public DateTime lastTransactionDate;
        public DirectionType inceptionPositionType;
        public float cumulativeReturn;

        public Dictionary<DateTime, PerDateData> dictDataPerDate;

        public string GetUniqueID()
        {
            return cusip;
        }

        public struct PerDateData
        {
            public DateTime asOfDate;
            public int stepInPeriod; // don't include
            public float cumulativeReturn; // Cumulative Return of a Security. But Adjusted according to Long or Short Directionality. This is also the Position CumulativeReturn.
            public float cumulativeRisk;
            public float unrealizedGain; // Unrealized Gain
            public float bookValue; // Market Value - Unrealized
            public float cumulativeTotalGain; // % Cumulative Gain or Return. This Equals the return Per Security * % of Position Compared to Total Portfolio Asset.
            public DirectionType positionType; // Position Type Direction at this Date
            public bool isClosed; // Position Status at this Date
        }
    }
}
