/*
 * Carries a security's info-card state: period end date, transaction flag, open tiles, unrealized
 * gain, market cap, leverage, long and short totals, and position direction.
 */
using System;

namespace Beltato
{
    public class SecurityInfoCardAttributes : InfoCardAttributes
    {

        public System.DateTime currentPeriodEndDate;

        public bool usePortfolioLeverage
        {
            get
            {
                // Since leverage defaults to 1, this stays true unless leverage is set below 1.
                return leverage >= 1;
            }
        }

        public bool canDoTransactions;

        public int numberOfOpenTiles;

        public float unrealizedGain;

        public float marketCap;

        public float leverage = 1;

        public float totalLong;

        public float totalShort;

        public DirectionType positionType;
    }
}
