/*
 * Describes one portfolio on a page: its identity and parent, type and strategy, dates and flags,
 * children, and a per-date series of returns, risk, cash, gains and market figures. GetUniqueID
 * keys it by portfolioID, and portfolioState turns isClosed into the card state. Children appear
 * both as IDs and as nested page objects of the same type.
 */
using System;
using System.Collections.Generic;

namespace Beltato
{
    public struct PortfolioPaginationObject : IBusinessObjectPaginationObject
    {
        public string portfolioID;
        public string parentPortfolioID;
        public PortfolioType portfolioType;
        public StrategyType investmentStrategy;
        public DateTime inceptionDate;
        public DateTime asOfDate;
        public DateTime analysisStartDate;
        public DateTime analysisEndDate;
        public DateTime tradingStartDate;
        public DateTime tradingEndDate;
        public bool tradedFlag;
        public bool isAutomatic;
        public bool isClosed;
        public bool showAsSub;
        public List<string> listChildPortfoliosID;
        /// <summary>
        /// A struct can nest its own type here only because List is a reference type. Copying this
        /// struct copies the list reference, so every copy shares the same children.
        /// </summary>
        public List<PortfolioPaginationObject> listChildPortfoliosPageData;
        public Dictionary<StrategyType, int> dictPortfoliosAmount;
        public Dictionary<DateTime, PerDateData> dictDataPerDate;

        public string GetUniqueID()
        {
            return portfolioID;
        }

        /// <summary>
        /// The state a card portfolio of this page holds before it is selected: activated, or its
        /// closed form when the server sent a close date.
        /// </summary>
        public Portfolio.PortfolioState portfolioState
        {
            // Only isClosed decides the state; every other field is ignored.
            get { return isClosed ? Portfolio.PortfolioState.ACTIVATED_CLOSED : Portfolio.PortfolioState.ACTIVATED; }
        }

        public struct PerDateData
        {
            public DateTime asOfDate;
            public int stepInPeriod;
            public float cumulativeReturn;
            public float cumulativeRisk;
            public float periodReturn;
            public float averagePeriodicReturns;
            public float initialCash;
            public float currentCash;
            public float unallocatedCash;
            public float realizedGains;
            public float unrealizedGains;
            public float totalGains;
            public float periodicTotalGains;
            public float bookValue;
            public float marketValue;
            public float sharpeRatio;
            public float benchmarkReturn;
            public float alpha;
            public float beta;
            public float totalLong;
            public float totalShort;
            public int subPortfolioNumber;
        }
    }
}
