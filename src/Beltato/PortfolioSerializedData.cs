/*
 * Holds one portfolio's identity, dates and per-step performance series for the current analysis
 * period, filled either from a portfolio value object or from a pagination object. InitializeData
 * sets defaults and identity fields, then calls RecalculateData, which rebuilds every series list
 * and hands off to the value-object or page-data filler. Both fillers append exactly one entry per
 * step to each list they fill, so index k of every such list refers to the same date.
 * ModifyPortfolio and GetEquity then work on the last entry, and the copy and clone methods
 * duplicate the float lists but share the value object, child ID list and amount dictionary. A
 * separate list tracks which security CUSIPs the portfolio currently holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Serializable portfolio state built on BusinessObjectSerializedData, which supplies
    /// isSelected, businessObjectType and the listExistInStep, listRisk and listReturn series that
    /// the fillers here append to in step with the lists declared below.
    /// </summary>
    public class PortfolioSerializedData : BusinessObjectSerializedData
    {
        /// <summary>
        /// Source value object; assigned only on the value-object path, and the date setters below
        /// write through to it, so they need it to be non-null.
        /// </summary>
        public PortfolioVO portfolioVO;

        #region PortfolioData
        public PortfolioType portfolioType;
        public Portfolio.PortfolioState currentState;
        public StrategyType investmentStrategy;
        public String id;
        public String parentPortfolioID;

        public bool isAutomatic;
        public bool isTradedFlag;
        public bool isClosed;
        public bool showAsStrategyPortfolio;

        public DateTime creationDate;    //With respect to this, we need to calculate our business object list structure.
        public DateTime asOfDate;
        public DateTime analysisStartDate;  //Start Date and End Date for the analysis
        public DateTime analysisEndDate;
        public DateTime tradingStartDate;   //Start Date and End Date for Ongoing Trading
        public DateTime tradingEndDate;
        /// <summary>
        /// Starts at DateTime.MaxValue in InitializeData; on the value-object path a portfolio that
        /// is not MASTER or STRATEGY counts as not started at any step until this holds a real
        /// date.
        /// </summary>
        public DateTime earliestTransactionDate;

        public List<float> listTotalGains;
        public List<float> listUnrealizedGains;
        public List<float> listRealizedGains;
        public List<float> listPeriodicTotalGains;
        public List<float> listBookValue;
        public List<float> listMarketValue;
        public List<float> listPeriodReturn;
        public List<float> listAveragePeriodicReturns;
        public List<float> listSharpeRatio;
        public List<float> listInitialCash;
        public List<float> listCurrentCash;
        public List<float> listUnallocatedCash;
        public List<float> listAlpha;
        public List<float> listBeta;
        public List<float> listBenchmarkReturn;
        public List<float> listTotalLong;
        public List<float> listTotalShort;

        /// <summary>
        /// Filled only when portfolioType is STRATEGY_SUB, so for other types it stays empty and is
        /// not aligned with the step index.
        /// </summary>
        public List<int> listSubPortfolioNumber;    //number of sub_portfolio each date
        public List<string> listChildPortfolioID;   
        /// <summary>
        /// Taken by reference from the pagination object, so it is shared rather than copied, here
        /// and in the copy and clone methods.
        /// </summary>
        public Dictionary<StrategyType, int> dictPortfoliosAmount;
        #endregion

        /// <summary>
        /// Set of CUSIPs with an open position; it is null until InitializeData,
        /// CopyPortfolioSerializedData or Clone creates it, and the add and remove methods keep it
        /// free of duplicates.
        /// </summary>
        private List<String> _listInvestedSecuritiesCusip;

        /// <summary>
        /// virtual method for initializing data;
        /// For portfolio we need to initiate data for:
        /// general information and portfolio data
        /// </summary>
        /// <param name="p_dataArgs"> general information of Portfolio</param>
        public override void InitializeData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            // MinValue means that, unless a later step sets a real inception date, every step
            // counts as after creation in the value-object filler.
            creationDate = DateTime.MinValue;
            earliestTransactionDate = DateTime.MaxValue;

            isSelected = true;
            businessObjectType = BusinessObject.BusinessObjectType.PORTFOLIO;
            currentState = Portfolio.PortfolioState.ACTIVATED;
            // A fresh empty list on every initialization, so re-initializing drops any previously
            // tracked CUSIPs.
            _listInvestedSecuritiesCusip = new List<string>();

            // p_dataArgs[0] must match the container type: a PortfolioVO for VALUE_OBJECT and a
            // PortfolioPaginationObject for PAGE_DATA, or the cast throws. Any other container
            // type gets only the defaults above, and no series lists are created.
            if (p_dataContainerType == DataContainerType.VALUE_OBJECT)
            {
                PortfolioVO __data = (PortfolioVO) p_dataArgs[0];
                portfolioVO = __data;
                // The value object's numeric ID becomes the string ID returned by GetUniqueID;
                // parentPortfolioID and creationDate are left unset on this path.
                this.id = __data.portfolioID.ToString();
                this.isAutomatic = false;
                this.portfolioType = __data.portfolioType;
                this.investmentStrategy = __data.investmentStrategy;
                this.analysisStartDate = __data.analysisStartDate;
                this.analysisEndDate = __data.analysisEndDate;
                this.tradingStartDate = __data.tradingStartDate;
                this.tradingEndDate = __data.tradingEndDate;
                this.asOfDate = __data.asOfDate;
                RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, __data);
            }
            else if (p_dataContainerType == DataContainerType.PAGE_DATA)
            {
                PortfolioPaginationObject __data = (PortfolioPaginationObject)p_dataArgs[0];

                // These identity fields are assigned again inside RecalculateDataWithPageData, so
                // a later direct call to RecalculateData with page data refreshes them as well.
                this.id = __data.portfolioID;
                this.parentPortfolioID = __data.parentPortfolioID;
                this.portfolioType = __data.portfolioType;
                this.investmentStrategy = __data.investmentStrategy;
                this.isAutomatic = __data.isAutomatic;
                this.listChildPortfolioID = __data.listChildPortfoliosID;
                this.dictPortfoliosAmount = __data.dictPortfoliosAmount;
                this.isTradedFlag = __data.tradedFlag;
                this.creationDate = __data.inceptionDate;
                this.asOfDate = __data.asOfDate;
                this.analysisStartDate = __data.analysisStartDate;
                this.analysisEndDate = __data.analysisEndDate;
                this.tradingStartDate = __data.tradingStartDate;
                this.tradingEndDate = __data.tradingEndDate;
                this.isClosed = __data.isClosed;

                RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, __data);
            }
        }

        /// <summary>
        /// Modify the portfolio.
        /// </summary>
        /// <param name="p_portfolioPageData">The pagination object of the portfolio.</param>
        public void ModifyPortfolio(PortfolioModifyPaginationObject p_portfolioPageData)
        {
            // Overwrites only the newest step of eight series, plus the closed flag; gains totals,
            // returns, risk and ratios keep their earlier values. Every list touched must hold at
            // least one entry, so RecalculateData must already have filled them with at least one
            // step.
            listRealizedGains[listRealizedGains.Count - 1] = p_portfolioPageData.cumulativeRealizedGain;
            listMarketValue[listMarketValue.Count - 1] = p_portfolioPageData.marketCap;
            listCurrentCash[listCurrentCash.Count - 1] = p_portfolioPageData.currentCash;
            listInitialCash[listInitialCash.Count - 1] = p_portfolioPageData.initialCash;
            listUnallocatedCash[listUnallocatedCash.Count - 1] = p_portfolioPageData.unallocatedCash;
            listTotalLong[listTotalLong.Count - 1] = p_portfolioPageData.totalLong;
            listTotalShort[listTotalShort.Count - 1] = p_portfolioPageData.totalShort;
            listBookValue[listBookValue.Count - 1] = p_portfolioPageData.bookValue;
            isClosed = p_portfolioPageData.isClosed;
        }

        /// <summary>
        /// Virtual method for Recalculate Portfolio data with switch type to recalculate with different data object, like Value Object
        /// or Pagination Object;
        /// </summary>
        /// <param name="p_timePeriod"></param>
        /// <param name="p_listDataRequestType"></param>
        /// <param name="p_dataContainerType"></param>
        /// <param name="p_dataArgs"></param>
        public override void RecalculateData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            // The base class handles its own part first. Every list declared here is then replaced
            // with a new empty list, so a recalculation never appends to old values.
            base.RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType);

            listRealizedGains = new List<float>();
            listTotalGains = new List<float>();
            listBookValue = new List<float>();
            listPeriodReturn = new List<float>();
            listMarketValue = new List<float>();
            listPeriodicTotalGains = new List<float>();
            listAveragePeriodicReturns = new List<float>();
            listSharpeRatio = new List<float>();
            listCurrentCash = new List<float>();
            listInitialCash = new List<float>();
            listUnallocatedCash = new List<float>();
            listUnrealizedGains = new List<float>();
            listSubPortfolioNumber = new List<int>();
            listAlpha = new List<float>();
            listBeta = new List<float>();
            listBenchmarkReturn = new List<float>();
            listTotalLong = new List<float>();
            listTotalShort = new List<float>();

            // Any container type other than these two leaves all the new lists empty.
            switch (p_dataContainerType)
            {
                case DataContainerType.VALUE_OBJECT:
                    RecalculateDataWithValueObject(p_timePeriod, (PortfolioVO) p_dataArgs[0]);
                    break;
                case DataContainerType.PAGE_DATA:
                    RecalculateDataWithPageData(p_timePeriod, (PortfolioPaginationObject) p_dataArgs[0]);
                    break;
            }
        }


        /// <summary>
        /// Keeps the local fields and portfolioVO in agreement; portfolioVO must have been set
        /// through the value-object path.
        /// </summary>
        public void SetAnalisysStartAndEndDate(DateTime p_startDate, DateTime p_endDate)
        {
            analysisStartDate = p_startDate;
            analysisEndDate = p_endDate;
            portfolioVO.analysisStartDate = p_startDate;
            portfolioVO.analysisEndDate = p_endDate;
        }

        /// <summary>
        /// Same write-through as the analysis dates, with the same need for a non-null portfolioVO.
        /// </summary>
        public void SetTradingStartAndEndDate(DateTime p_startDate, DateTime p_endDate)
        {
            tradingStartDate = p_startDate;
            tradingEndDate = p_endDate;
            portfolioVO.tradingStartDate = p_startDate;
            portfolioVO.tradingEndDate = p_endDate;
        }

        /// <summary>
        /// Accordingly with creationDate & earliestTransactionDate, we calculate the period data.
        /// </summary>
        /// <param name="p_timePeriod">From main control, current time period (TimePeriodVO).</param>
        /// <param name="p_portfolioVO"></param>
        void RecalculateDataWithValueObject(TimePeriodVO p_timePeriod, PortfolioVO p_portfolioVO)
        {
            portfolioVO = p_portfolioVO;
            // The environment date list for the current analysis frequency, indexed by absolute
            // step number.
            List<DateTime> listDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];

            // Inclusive range, so a period with startStep 10 and endStep 14 appends five entries,
            // reading listDates[10] through listDates[14].
            for (int i = p_timePeriod.currentPeriod.startStep; i <= p_timePeriod.currentPeriod.endStep; i++)
            {
                // Zero-based position inside the period; in the example above it runs from 0 to 4.
                int __portfolioStep = i - p_timePeriod.currentPeriod.startStep;
                DateTime __currentDate = listDates[i];
                bool __isTransactionsStarted;
                // MASTER and STRATEGY portfolios are treated as trading from the first step; other
                // types wait for earliestTransactionDate.
                if (portfolioType == PortfolioType.MASTER || portfolioType == PortfolioType.STRATEGY)
                {
                    __isTransactionsStarted = true;
                }
                else
                {
                    __isTransactionsStarted = __currentDate.Ticks >= earliestTransactionDate.Ticks;
                }

                // Both checks compare ticks, so a step whose date equals the creation or earliest
                // transaction date already counts.
                bool __isPortfolioCreated = __currentDate.Ticks >= creationDate.Ticks;

                if (__isPortfolioCreated && __isTransactionsStarted)
                {
                    listExistInStep.Add(true);
                    // Exact DateTime equality, including time of day, selects the risk-return
                    // record for this step; if none matches, the zeroed branch below is used.
                    PortfolioVO.PortfolioRiskReturn __currentPortfolioRiskReturn = portfolioVO.listReturn.Find(x => x.asOfDate == __currentDate);

                    if (__currentPortfolioRiskReturn != null)
                    {
                        listRisk.Add((float) __currentPortfolioRiskReturn.risk);
                        listReturn.Add(__currentPortfolioRiskReturn.cumulativeTotalReturn);
                        listTotalGains.Add(__currentPortfolioRiskReturn.cumulativeTotalGain);
                        listRealizedGains.Add(__currentPortfolioRiskReturn.cumulativeRealizedGain);
                        listBookValue.Add(__currentPortfolioRiskReturn.totalBookValue);
                        listPeriodReturn.Add(__currentPortfolioRiskReturn.periodicTotalReturn);
                        listMarketValue.Add(__currentPortfolioRiskReturn.marketCap);
                        listUnrealizedGains.Add(__currentPortfolioRiskReturn.totalUnrealizedGain);
                        // The periodic total gain is looked up by date, while the average periodic
                        // return is given the list built so far and the period-relative step.
                        listPeriodicTotalGains.Add(portfolioVO.getPeriodicTotalGain(__currentDate));
                        listAveragePeriodicReturns.Add(portfolioVO.getAveragePeriodicReturn(listPeriodReturn, __portfolioStep));
                        // Adding startStep back turns the relative step into the absolute step i
                        // that the Sharpe calculation expects.
                        listSharpeRatio.Add(portfolioVO.getSharpeRatio(p_timePeriod, __portfolioStep + p_timePeriod.currentPeriod.startStep));
                        listCurrentCash.Add(portfolioVO.getCurrentCash());
                        listInitialCash.Add(portfolioVO.initialCash);
                        // On this path the unallocated cash series records the initial cash
                        // figure.
                        listUnallocatedCash.Add(portfolioVO.initialCash);
                        listTotalLong.Add(__currentPortfolioRiskReturn.totalLong);
                        listTotalShort.Add(__currentPortfolioRiskReturn.totalShort);
                    }
                    else
                    {
                        // The portfolio exists at this step but has no record: gains, returns and
                        // ratios are zero, and book and market value fall back to the initial
                        // cash, so valuation lines stay at the starting amount rather than
                        // dropping to zero.
                        listRisk.Add(0);
                        listReturn.Add(0);
                        listTotalGains.Add(0);
                        listRealizedGains.Add(0);
                        listUnrealizedGains.Add(0);
                        listPeriodReturn.Add(0);
                        listPeriodicTotalGains.Add(0);
                        listAveragePeriodicReturns.Add(0);
                        listSharpeRatio.Add(0);
                        listBookValue.Add(portfolioVO.initialCash);
                        listMarketValue.Add(portfolioVO.initialCash);
                        listCurrentCash.Add(portfolioVO.getCurrentCash());
                        listInitialCash.Add(portfolioVO.initialCash);
                        listUnallocatedCash.Add(portfolioVO.initialCash);
                        listTotalLong.Add(0);
                        listTotalShort.Add(0);
                    }
                }
                else
                {
                    // Before creation or before the first transaction the step is marked absent,
                    // yet it is still appended so the lists stay aligned with step indexes. It is
                    // given the same initial-cash baseline as a step with no record.
                    listExistInStep.Add(false);
                    listRisk.Add(0);
                    listReturn.Add(0);
                    listTotalGains.Add(0);
                    listRealizedGains.Add(0);
                    listUnrealizedGains.Add(0);
                    listPeriodReturn.Add(0);
                    listPeriodicTotalGains.Add(0);
                    listAveragePeriodicReturns.Add(0);
                    listSharpeRatio.Add(0);
                    listBookValue.Add(portfolioVO.initialCash);
                    listMarketValue.Add(portfolioVO.initialCash);
                    listCurrentCash.Add(portfolioVO.getCurrentCash());
                    listInitialCash.Add(portfolioVO.initialCash);
                    listUnallocatedCash.Add(portfolioVO.initialCash);
                    listTotalLong.Add(0);
                    listTotalShort.Add(0);
                }
            }
        }

        /// <summary>
        /// Fills the period data of the current page from the per-date data of the pagination object.
        /// </summary>
        /// <param name="p_timePeriod"></param>
        /// <param name="p_portfolioPageData"> pagination object of performance data</param>
        void RecalculateDataWithPageData(TimePeriodVO p_timePeriod, PortfolioPaginationObject p_portfolioPageData)
        {
            // Refreshes identity, flags and dates from the pagination object before filling the
            // series, so a page recalculation also picks up any changed state.
            id = p_portfolioPageData.portfolioID;
            parentPortfolioID = p_portfolioPageData.parentPortfolioID;
            portfolioType = p_portfolioPageData.portfolioType;
            investmentStrategy = p_portfolioPageData.investmentStrategy;
            isAutomatic = p_portfolioPageData.isAutomatic;
            listChildPortfolioID = p_portfolioPageData.listChildPortfoliosID;
            dictPortfoliosAmount = p_portfolioPageData.dictPortfoliosAmount;
            isTradedFlag = p_portfolioPageData.tradedFlag;
            creationDate = p_portfolioPageData.inceptionDate;
            analysisStartDate = p_portfolioPageData.analysisStartDate;
            analysisEndDate = p_portfolioPageData.analysisEndDate;
            tradingStartDate = p_portfolioPageData.tradingStartDate;
            tradingEndDate = p_portfolioPageData.tradingEndDate;
            isClosed = p_portfolioPageData.isClosed;
            asOfDate = p_portfolioPageData.asOfDate;
            List<DateTime> listDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];
            // Covers only the current page. With startPageStep 20 and endPageStep 29 it runs 10
            // times, so the lists hold page-relative entries rather than the whole period.
            for (int i = 0; i <= p_timePeriod.currentPeriod.currentPage.endPageStep - p_timePeriod.currentPeriod.currentPage.startPageStep; i++)
			{
                // Page steps are relative to the period start. With startStep 100 and
                // startPageStep 20, iteration i reads listDates[120 + i].
                DateTime __currentDate = listDates[p_timePeriod.currentPeriod.startStep + p_timePeriod.currentPeriod.currentPage.startPageStep + i];
                PortfolioPaginationObject.PerDateData __dateData = new PortfolioPaginationObject.PerDateData();
                // A date missing from dictDataPerDate marks the step absent and takes the zero
                // branch; the pagination data is keyed by exact DateTime.
                if (p_portfolioPageData.dictDataPerDate.TryGetValue(__currentDate, out __dateData))
                {
                    listExistInStep.Add(true);
                    listRisk.Add(__dateData.cumulativeRisk);
                    listReturn.Add(__dateData.cumulativeReturn);
                    listCurrentCash.Add(__dateData.currentCash);
                    listInitialCash.Add(__dateData.initialCash);
                    listUnallocatedCash.Add(__dateData.unallocatedCash);
                    listSharpeRatio.Add(__dateData.sharpeRatio);
                    listRealizedGains.Add(__dateData.realizedGains);
                    listUnrealizedGains.Add(__dateData.unrealizedGains);
                    listTotalGains.Add(__dateData.totalGains);
                    listBookValue.Add(__dateData.bookValue);
                    listMarketValue.Add(__dateData.marketValue);
                    listPeriodReturn.Add(__dateData.periodReturn);
                    listPeriodicTotalGains.Add(__dateData.periodicTotalGains);
                    listAveragePeriodicReturns.Add(__dateData.averagePeriodicReturns);
                    // Sub-portfolio counts are recorded only for STRATEGY_SUB portfolios, in both
                    // branches, so the list is either step-aligned or empty.
                    if (portfolioType == PortfolioType.STRATEGY_SUB)
                    {
                        listSubPortfolioNumber.Add(__dateData.subPortfolioNumber);
                    }
                    listAlpha.Add(__dateData.alpha);
                    listBeta.Add(__dateData.beta);
                    listBenchmarkReturn.Add(__dateData.benchmarkReturn);
                    listTotalLong.Add(__dateData.totalLong);
                    listTotalShort.Add(__dateData.totalShort);
                }
                else
                {
                    // Unlike the value-object path, a missing date here zeroes book value, market
                    // value and all cash series, not just returns.
                    listExistInStep.Add(false);
                    listRisk.Add(0);
                    listReturn.Add(0);
                    listTotalGains.Add(0);
                    listRealizedGains.Add(0);
                    listUnrealizedGains.Add(0);
                    listPeriodReturn.Add(0);
                    listMarketValue.Add(0);
                    listPeriodicTotalGains.Add(0);
                    listAveragePeriodicReturns.Add(0);
                    listSharpeRatio.Add(0);
                    listBookValue.Add(0);
                    listCurrentCash.Add(0);
                    listInitialCash.Add(0);
                    listUnallocatedCash.Add(0);
                    if (portfolioType == PortfolioType.STRATEGY_SUB)
                    {
                        listSubPortfolioNumber.Add(0);
                    }
                    listAlpha.Add(0);
                    listBeta.Add(0);
                    listBenchmarkReturn.Add(0);
                    listTotalLong.Add(0);
                    listTotalShort.Add(0);
                }
			}
        }

        #region SecuritiesCusipsList
        /// <summary>
        /// Ignoring a CUSIP that is already present keeps each one in the list at most once.
        /// </summary>
        public void AddInvestedSecurity(String p_securityCusip)
        {
            if (CheckIfSecurityHasPositionByCusip(p_securityCusip))
            {
                return;
            }
            _listInvestedSecuritiesCusip.Add(p_securityCusip);
        }

        public void RemoveInvestedSecurity(String p_securityCusip)
        {
            // The existence check means an unknown CUSIP is ignored rather than reported.
            if (CheckIfSecurityHasPositionByCusip(p_securityCusip))
            {
                _listInvestedSecuritiesCusip.Remove(p_securityCusip);
            }
        }

        public void ClearListInvestedSecurity()
        {
            // Tolerates a list that has not been created yet, which the other CUSIP methods do
            // not.
            if (_listInvestedSecuritiesCusip != null)
                _listInvestedSecuritiesCusip.Clear();
        }

        public bool CheckIfSecurityHasPositionByCusip(String p_cusip)
        {
            return _listInvestedSecuritiesCusip.Contains(p_cusip);
        }

        public List<String> GetListInvestedSecuritiesCusip()
        {
            // Returns the live list, so changes made by the caller also change this object's
            // tracked positions.
            return _listInvestedSecuritiesCusip;
        }
        #endregion

        #region Get

        public StrategyType GetPortfolioStrategy()
        {
            return (investmentStrategy);
        }

        /// <summary>
        /// The portfolio's equity (its market value) at the last step the lists hold.
        /// </summary>
        public float GetEquity()
        {
            // Reads the newest step of the market value series. An empty list makes the index -1
            // and throws ArgumentOutOfRangeException, so a recalculation must have produced at
            // least one step.
            return listMarketValue[listMarketValue.Count - 1];
        }

        public override String GetUniqueID()
        {
            return id;
        }
        #endregion
        /// <summary>
        /// Copies another instance into this one: scalar fields by value, each series into a new
        /// list, while portfolioVO, listChildPortfolioID and dictPortfoliosAmount stay shared with
        /// the source. Every source series must be non-null, because building a list from null
        /// throws ArgumentNullException.
        /// </summary>
        public void CopyPortfolioSerializedData(PortfolioSerializedData p_portfolioSerializedData)
        {
            this.CopyBusinessObjectSerializedData(p_portfolioSerializedData);
            this.portfolioVO = p_portfolioSerializedData.portfolioVO;
            this.portfolioType = p_portfolioSerializedData.portfolioType;
            this.currentState = p_portfolioSerializedData.currentState;
            this.investmentStrategy = p_portfolioSerializedData.investmentStrategy;
            this.id = p_portfolioSerializedData.id;
            this.listChildPortfolioID = p_portfolioSerializedData.listChildPortfolioID;
            this.dictPortfoliosAmount = p_portfolioSerializedData.dictPortfoliosAmount;
            this.parentPortfolioID = p_portfolioSerializedData.parentPortfolioID;
            this.isAutomatic = p_portfolioSerializedData.isAutomatic;
            this.isTradedFlag = p_portfolioSerializedData.isTradedFlag;
            this.creationDate = p_portfolioSerializedData.creationDate;
            this.asOfDate = p_portfolioSerializedData.asOfDate;
            this.isClosed = p_portfolioSerializedData.isClosed;
            this.showAsStrategyPortfolio = p_portfolioSerializedData.showAsStrategyPortfolio;
            this.analysisStartDate = p_portfolioSerializedData.analysisStartDate;
            this.analysisEndDate = p_portfolioSerializedData.analysisEndDate;
            this.tradingStartDate = p_portfolioSerializedData.tradingStartDate;
            this.tradingEndDate = p_portfolioSerializedData.tradingEndDate;
            this.listTotalGains = new List<float>(p_portfolioSerializedData.listTotalGains);
            this.listRealizedGains = new List<float>(p_portfolioSerializedData.listRealizedGains);
            this.listBookValue = new List<float>(p_portfolioSerializedData.listBookValue);
            this.listPeriodReturn = new List<float>(p_portfolioSerializedData.listPeriodReturn);
            this.listMarketValue = new List<float>(p_portfolioSerializedData.listMarketValue);
            this.listPeriodicTotalGains = new List<float>(p_portfolioSerializedData.listPeriodicTotalGains);
            this.listAveragePeriodicReturns = new List<float>(p_portfolioSerializedData.listAveragePeriodicReturns);
            this.listSharpeRatio = new List<float>(p_portfolioSerializedData.listSharpeRatio);
            this.listCurrentCash = new List<float>(p_portfolioSerializedData.listCurrentCash);
            this.listInitialCash = new List<float>(p_portfolioSerializedData.listInitialCash);
            this.listUnallocatedCash = new List<float>(p_portfolioSerializedData.listUnallocatedCash);
            this.listUnrealizedGains = new List<float>(p_portfolioSerializedData.listUnrealizedGains);
            this.listSubPortfolioNumber = new List<int>(p_portfolioSerializedData.listSubPortfolioNumber);
            this.listAlpha = new List<float>(p_portfolioSerializedData.listAlpha);
            this.listBeta = new List<float>(p_portfolioSerializedData.listBeta);
            this.listBenchmarkReturn = new List<float>(p_portfolioSerializedData.listBenchmarkReturn);
            this.listTotalLong = new List<float>(p_portfolioSerializedData.listTotalLong);
            this.listTotalShort = new List<float>(p_portfolioSerializedData.listTotalShort);


            // A null CUSIP list on the source is replaced on the source itself with an empty one,
            // so the copy that follows has a list to duplicate.
            if (p_portfolioSerializedData._listInvestedSecuritiesCusip == null)
            {
                p_portfolioSerializedData._listInvestedSecuritiesCusip = new List<string>();
            }

            this._listInvestedSecuritiesCusip = new List<string>(p_portfolioSerializedData._listInvestedSecuritiesCusip);

        }

        /// <summary>
        /// Builds a new instance field by field with the same split as the copy method: series and
        /// the CUSIP list are duplicated, reference-type identity data is shared. It also carries
        /// earliestTransactionDate, and it needs every source list, including the CUSIP list, to be
        /// non-null.
        /// </summary>
        public override System.Object Clone()
        {
            PortfolioSerializedData __portfolioSerializedData = new PortfolioSerializedData();
            __portfolioSerializedData.CopyBusinessObjectSerializedData(this);
            __portfolioSerializedData.portfolioVO = this.portfolioVO;
            __portfolioSerializedData.portfolioType = this.portfolioType;
            __portfolioSerializedData.currentState = this.currentState;
            __portfolioSerializedData.investmentStrategy = this.investmentStrategy;
            __portfolioSerializedData.id = this.id;
            __portfolioSerializedData.listChildPortfolioID = this.listChildPortfolioID;
            __portfolioSerializedData.dictPortfoliosAmount = this.dictPortfoliosAmount;
            __portfolioSerializedData.parentPortfolioID = this.parentPortfolioID;
            __portfolioSerializedData.earliestTransactionDate = this.earliestTransactionDate;
            __portfolioSerializedData.isAutomatic = this.isAutomatic;
            __portfolioSerializedData.isTradedFlag = this.isTradedFlag;
            __portfolioSerializedData.creationDate = this.creationDate;
            __portfolioSerializedData.asOfDate = this.asOfDate;
            __portfolioSerializedData.isClosed = this.isClosed;
            __portfolioSerializedData.showAsStrategyPortfolio = this.showAsStrategyPortfolio;
            __portfolioSerializedData.analysisStartDate = this.analysisStartDate;
            __portfolioSerializedData.analysisEndDate = this.analysisEndDate;
            __portfolioSerializedData.tradingStartDate = this.tradingStartDate;
            __portfolioSerializedData.tradingEndDate = this.tradingEndDate;
            __portfolioSerializedData.listTotalGains = new List<float>(this.listTotalGains);
            __portfolioSerializedData.listRealizedGains = new List<float>(this.listRealizedGains);
            __portfolioSerializedData.listBookValue = new List<float>(this.listBookValue);
            __portfolioSerializedData.listMarketValue = new List<float>(this.listMarketValue);
            __portfolioSerializedData.listPeriodReturn = new List<float>(this.listPeriodReturn);
            __portfolioSerializedData.listPeriodicTotalGains = new List<float>(this.listPeriodicTotalGains);
            __portfolioSerializedData.listAveragePeriodicReturns = new List<float>(this.listAveragePeriodicReturns);
            __portfolioSerializedData.listSharpeRatio = new List<float>(this.listSharpeRatio);
            __portfolioSerializedData.listCurrentCash = new List<float>(this.listCurrentCash);
            __portfolioSerializedData.listInitialCash = new List<float>(this.listInitialCash);
            __portfolioSerializedData.listUnallocatedCash = new List<float>(this.listUnallocatedCash);
            __portfolioSerializedData.listUnrealizedGains = new List<float>(this.listUnrealizedGains);
            __portfolioSerializedData.listSubPortfolioNumber = new List<int>(this.listSubPortfolioNumber);
            __portfolioSerializedData.listAlpha = new List<float>(this.listAlpha);
            __portfolioSerializedData.listBeta = new List<float>(this.listBeta);
            __portfolioSerializedData.listBenchmarkReturn = new List<float>(this.listBenchmarkReturn);
            __portfolioSerializedData.listTotalLong = new List<float>(this.listTotalLong);
            __portfolioSerializedData.listTotalShort = new List<float>(this.listTotalShort);
            __portfolioSerializedData._listInvestedSecuritiesCusip = new List<string>(_listInvestedSecuritiesCusip);
            return __portfolioSerializedData;
        }
    }
}
