/*
 * Passes competition requests on to BeltatoModel.Compete: previews, portfolio creation and
 * closing, transactions, security selections, pagination, leaderboards and test data. It also
 * keeps the local state that the snapshot methods read. Enter is the only method that fills
 * competeTradeDates: on success it stores the daily and weekly trade dates, which
 * GetFrequenceCompetitionRange and both snapshot builders index by frequency.
 * competeVisibleTradeDates is not written in this class and bounds the chart snapshots.
 * _dictCreationSnapshotEquity, filled through SetPortfolioCreationSnapshotEquityCachedResult,
 * supplies equity for dates the page data lacks. The two snapshot builders run synchronously and
 * have called their finish or failure callback before they return.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using UnityEngine;

namespace Beltato.Backend.Internal
{
    /// <summary>
    /// Thin facade over BeltatoModel.Compete: every call is forwarded unchanged, so behaviour,
    /// threading and callback timing are whatever the model does.
    /// </summary>
    public class CompeteManager : ICompeteCacheController
    {
        /// <summary>
        /// Returns the model's own dictionary object, so reads and changes through it act on the
        /// model's cache directly; CalculatePortfoliosEquityIndividual looks up portfolios here.
        /// </summary>
        public Dictionary<string, PortfolioCache> DictPortfolioCache
        {
            get { return BeltatoModel.Compete.dictPortfolioCache; }
        }

        /// <summary>
        /// The competition's trade dates per frequency, as the last compete entrance sent them.
        /// </summary>
        public Dictionary<AnalysisFrequencyType, List<DateTime>> competeTradeDates = new Dictionary<AnalysisFrequencyType, List<DateTime>>();

        /// <summary>
        /// The daily trade dates of the period that the current portfolio level shows.
        /// </summary>
        public List<DateTime> competeVisibleTradeDates = new List<DateTime>();

        // Equity per portfolio, frequency and trade-date index, for days the server holds no
        // history of (a portfolio created on the latest date).
        private Dictionary<(string, AnalysisFrequencyType, int), float> _dictCreationSnapshotEquity = new Dictionary<(string, AnalysisFrequencyType, int), float>();
        #region Data Connectivity

        /// <summary>
        /// Start, Stop, Get and Clear of the create-portfolio preview only forward to the model:
        /// starting is keyed by user and date, and stopping and reading are keyed by strategy. When
        /// p_callbackFinish runs is up to the model.
        /// </summary>
        public void StartCacheCreatePortfolioPreview(string p_userEmail, DateTime p_date)
        {
            BeltatoModel.Compete.StartCacheCreatePortfolioPreview(p_userEmail, p_date);
        }
        
        public void StopCacheCreatePortfolioPreview(StrategyType p_strategyType)
        {
            BeltatoModel.Compete.StopCacheCreatePortfolioPreview(p_strategyType);
        }
        
        public void GetCachedCreatePortfolioPreview(StrategyType p_strategyType, Action<CompetePaginationObject> p_callbackFinish)
        {
            BeltatoModel.Compete.GetCachedCreatePortfolioPreview(p_strategyType, p_callbackFinish);
        }
        
        public void ClearCachedCreatedPortfolioPreview()
        {
            BeltatoModel.Compete.ClearCachedCreatedPortfolioPreviewData();
        }
        
        public void CalculatePortfolioRecursionFromDateToDate(string p_portfolioId, DateTime p_periodStartDate, DateTime p_periodEndDate, Action<float, DateTime> p_callbackUpdate, Action p_callbackFinish, Action p_callbackFailed)
        {
            BeltatoModel.Compete.CalculatePortfolioRecursionFromDateToDate(p_portfolioId, p_periodStartDate, p_periodEndDate, p_callbackUpdate, p_callbackFinish, p_callbackFailed);
        }
        
        public void CreatePortfolio(string p_userEmail, PortfolioType p_portfolioType, StrategyType p_strategyType, int p_initialCash, DateTime p_date,
                                    EventHandler<OnCreateFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.CreatePortfolio(p_userEmail, p_portfolioType, p_strategyType, p_initialCash, p_date, p_callbackFinish);
        }

        public void ClosePortfolio(string p_portfolioId, DateTime p_date, EventHandler<OnCloseFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.ClosePortfolio(p_portfolioId, p_date, p_callbackFinish);
        }

        public void CommitTransactionInPortfolio(string p_portfolioId, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, Security.SecurityType p_securityType, string p_cusip,
                                                 string p_equitySymbol, int p_stepInPeriod, TransactionType p_transactionType, int p_transactionValue, DateTime p_transactionDate,
                                                 EventHandler<OnAddTransactionFinishEventArgs> p_callbackFinish)
        {
            // Normalises the security type before it reaches the model: SECURITY_GROUP stays
            // SECURITY_GROUP, while SECURITY and any other member arrive as SECURITY.
            Security.SecurityType securityType = p_securityType == Security.SecurityType.SECURITY_GROUP ? p_securityType : Security.SecurityType.SECURITY;
            BeltatoModel.Compete.CommitTransactionInPortfolio(p_portfolioId,
                                                                p_analysisFrequencyType,
                                                                p_startPeriodDate,
                                                                securityType,
                                                                p_cusip,
                                                                p_equitySymbol,
                                                                p_stepInPeriod,
                                                                p_transactionType,
                                                                p_transactionValue,
                                                                p_transactionDate,
                                                                p_callbackFinish);
        }

        public void CommitEquitiesSelectionToPortfolio(string p_portfolioID, List<string> p_listCardEquityCusips, DateTime p_asOfDate, DateTime p_startDate, DateTime p_endDate,
                                                       int p_daysPerPage, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnSaveSecurityFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.CommitEquitiesSelectionToPortfolio(p_portfolioID, p_listCardEquityCusips, p_asOfDate, p_startDate, p_endDate, p_daysPerPage,
                                                                      p_analysisFrequency, p_callbackFinish);
        }

        public void CommitSecurityPairsToPortfolio(string p_portfolioId, AnalysisFrequencyType p_analysisFrequency, DateTime p_startDate, List<List<string>> p_listSymbolsByPair,
                                                   EventHandler<OnSaveSecurityPairsFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.CommitSecurityPairsToPortfolio(p_portfolioId, p_analysisFrequency, p_startDate, p_listSymbolsByPair, p_callbackFinish);
        }
        
        public void CommitSecurityGroupsToPortfolio(string p_portfolioId, Dictionary<string, List<string>> p_dictGroups, DateTime p_creationDate, DateTime p_asOfDate, DateTime p_startDate, DateTime p_endDate, int p_daysPerPage, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnSaveSecurityGroupFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.CommitSecurityGroupsToPortfolio(p_portfolioId, p_dictGroups, p_creationDate, p_asOfDate, p_startDate, p_endDate, p_daysPerPage, p_analysisFrequency, p_callbackFinish);
        }

        public void Enter(string p_userEmail, DateTime p_asOfDate,
                          int p_daysPerPage, EventHandler<OnEnterFinishEventArgs> p_callbackFinish)
        {
            // Wraps the caller's handler so the trade dates are stored before it runs; on failure
            // the previously stored dates are left as they were and the handler still receives the
            // failed arguments.
            BeltatoModel.Compete.Enter(p_userEmail, p_asOfDate, p_daysPerPage, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    // Only the DAILY and WEEKLY keys are ever set, and each assignment replaces
                    // the previous list; looking up any other frequency in competeTradeDates
                    // throws KeyNotFoundException.
                    competeTradeDates[AnalysisFrequencyType.DAILY] = p_args.CompeteEntranceData.tradeDates.listDailyDates;
                    competeTradeDates[AnalysisFrequencyType.WEEKLY] = p_args.CompeteEntranceData.tradeDates.listWeeklyDates;
                }
                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }

        public DateTime GetLastPeriodStartDate(string p_portfolioId, AnalysisFrequencyType p_analysisFrequencyType)
        {
            return BeltatoModel.Compete.GetLatestPeriod(p_portfolioId,p_analysisFrequencyType);
        }

        public void GetAllPossibleSecurityPairs(DateTime p_startDate, DateTime p_endDate, List<string> p_listEquities,
            EventHandler<OnCheckAllPossibleFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.GetAllPossibleSecurityPairs(p_startDate, p_endDate, p_listEquities, p_callbackFinish);
        }

        public void GetEquityRatiosForPortfolio(RequestProcessType p_process, string p_portfolioId, StrategyType p_strategyType, Action<List<EquityRatioPaginationObject>> p_callbackFinish, Action p_callbackFailed)
        {
            BeltatoModel.Compete.GetEquityRatiosForPortfolio(
                p_process,
                p_portfolioId,
                p_strategyType,
                p_callbackFinish,
                p_callbackFailed);
        }

        public void GetPagination(string p_portfolioId, DateTime p_periodEndDate, int p_datesPerPage, int p_pageIndex, AnalysisFrequencyType p_analysisFrequencyType, Action<CompetePaginationObject> p_callbackSuccess, Action p_callbackFailed)
        {
            BeltatoModel.Compete.GetPagination(p_portfolioId, p_periodEndDate, p_datesPerPage, p_pageIndex, p_analysisFrequencyType, p_callbackSuccess, p_callbackFailed);
        }

        /// <summary>
        /// This overload also passes a request process, a CompeteConnector tag and a period start
        /// date; p_resetCache is false unless the caller sets it, and every argument reaches the
        /// model in the same order.
        /// </summary>
        public void GetPagination(RequestProcessType p_process, CompeteConnector.TagType p_tag, string p_portfolioId, DateTime p_periodStartDate, DateTime p_periodEndDate, int p_datesPerPage, int p_pageIndex, AnalysisFrequencyType p_analysisFrequencyType, Action<CompetePaginationObject> p_callbackSuccess, Action p_callbackFailed, bool p_resetCache=false)
        {
            BeltatoModel.Compete.GetPagination(p_process, p_tag, p_portfolioId, p_periodStartDate, p_periodEndDate, p_datesPerPage, p_pageIndex, p_analysisFrequencyType,p_callbackSuccess, p_callbackFailed, p_resetCache);
        }

        public void ModifyPortfolioAttributes(string p_portfolioId, int p_initialCash, DateTime p_date, DateTime p_periodStartDate, DateTime p_periodEndDate, int p_datesPerPage, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnModifyFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.ModifyPortfolioAttributes(p_portfolioId, p_initialCash, p_date, p_periodStartDate, p_periodEndDate, p_datesPerPage, p_analysisFrequency,
                                                             p_callbackFinish);
        }        
        
        public void SetCurrentPagination(CompetePaginationObject p_pagination, string p_portfolioID,
            int p_datesPerPage, AnalysisFrequencyType p_analysisFrequencyType, CompetitionHUDManager.TimeRangeType p_timeRangeType, int p_pageIndex)
        {
            BeltatoModel.Compete.SetCurrentPagination(p_pagination,p_portfolioID,p_datesPerPage,p_analysisFrequencyType,p_timeRangeType,p_pageIndex);
        }

        public void StopAllAsyncRequest()
        {
            BeltatoModel.Compete.StopAllAsyncRequest();
        }
        
        public void StopAllAsyncRequest(CompeteConnector.TagType p_tag)
        {
            BeltatoModel.Compete.StopAllAsyncRequest(p_tag);
        }

        public void ResetMasterPortfolio(string p_userEmail, EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.ResetMasterPortfolio(p_userEmail, p_callbackFinish);
        }

        public void GetPastPerformanceSimulation(StrategyType p_strategyType, string p_userRegion, EventHandler<OnCheckPastPerformanceSimulationFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.GetPastPerformanceSimulation(p_strategyType, p_userRegion, p_callbackFinish);
        }
        
        public void AddCompeteTestData(string p_userEmail, DateTime p_currentDate, DateTime p_startDate, DateTime p_latestDate,
            bool p_testMode, bool p_firstPlayAttempt, EventHandler<OnAddCompeteTestDataFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.AddCompeteTestData(p_userEmail, p_currentDate, p_startDate, p_latestDate, p_testMode, p_firstPlayAttempt, p_callbackFinish);
        }

        public void GetCompeteTestData(string p_userEmail, EventHandler<OnGetCompeteTestDataFinishEventArgs> p_callbackFinish)
        {
            BeltatoModel.Compete.GetCompeteTestData(p_userEmail, p_callbackFinish);
        }
        
        public void GetLeaderboardsRank(string p_userEmail, string p_filterOrGroup, Action<LeaderboardUserRank,bool> p_callbackFinish)
        {
            BeltatoModel.Compete.GetLeaderboardsRank(p_userEmail, p_filterOrGroup, p_callbackFinish);
        }

        #endregion
        #region Snapshots

        /// <summary>
        /// The visible daily trade dates that a batch of snapshots covers: from the period's first
        /// through the date of its step p_endStep at the card's frequency. x is the first index
        /// into competeVisibleTradeDates and y the number of dates, as in PaginationRequestData.
        /// </summary>
        public Vector2Int GetFrequenceCompetitionRange(AnalysisFrequencyType p_analysisFrequencyType, int p_endStep)
        {
            // Keeps the trade dates of the requested frequency that fall between the first and
            // last visible dates. Example: visible daily dates d1..d10 and weekly dates d1, d6,
            // d11 give periodDates [d1, d6]. An empty visible list makes the lambda false for
            // every date, so periodDates is empty. competeTradeDates must hold this frequency,
            // which needs a successful Enter and DAILY or WEEKLY.
            List<DateTime> __periodDates = competeTradeDates[p_analysisFrequencyType].FindAll(x => competeVisibleTradeDates.Count > 0 && x >= competeVisibleTradeDates[0] && x <= competeVisibleTradeDates[competeVisibleTradeDates.Count - 1]);
            // Clamps the step to the last period date: with periodDates [d1, d6], p_endStep 1 and
            // p_endStep 5 both give index 1, so the range ends at d6 and y counts d1..d6,
            // returning (0, 6).
            int __endIndex = Math.Min(p_endStep, __periodDates.Count - 1);
            // With no period dates, or a negative p_endStep, the index is below zero and the range
            // is (0, 0); x is always 0 because every range starts at the first visible date.
            return new Vector2Int(0, __endIndex < 0 ? 0 : competeVisibleTradeDates.FindAll(x => x <= __periodDates[__endIndex]).Count);
        }

        /// <summary>
        /// Stores or overwrites the equity for one (portfolio, frequency, step) key.
        /// GetPortfolioSnapshotForChartData only reads entries under DAILY whose step is the date's
        /// index in the daily trade dates, so a value must be stored under that key to be charted.
        /// </summary>
        public void SetPortfolioCreationSnapshotEquityCachedResult(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, int p_step, float p_equity, StrategyType p_strategyType)
        {
            _dictCreationSnapshotEquity[(p_portfolioID, p_analysisFrequencyType, p_step)] = p_equity;
        }

        /// <summary>
        /// Reads the portfolio's equity (market value) at each trade-date step of the request from
        /// the compete cache, and hands each one to p_callbackStepEquity. Steps the cache holds no
        /// data for are skipped.
        /// </summary>
        public void CalculatePortfoliosEquityIndividual(PaginationRequestData p_request, Action<string> p_callbackStart, Action<string, PortfolioCache.FixedPerDateData> p_callbackCashEquity,
                                                        Action<string, AnalysisFrequencyType, Vector2Int, float> p_callbackStepEquity, Action<string> p_callbackFinishPortfolio, Action p_callbackFinish, Action p_callbackFailed)
        {
            // Fails at once, before p_callbackStart, when the model has no cache for the portfolio
            // or its per-date data is null; no other callback runs in that case.
            if (!DictPortfolioCache.TryGetValue(p_request.portfolioID, out PortfolioCache __cache) || __cache.dictFixedPerDateData == null)
            {
                p_callbackFailed?.Invoke();
                return;
            }

            p_callbackStart?.Invoke(p_request.portfolioID);
            // Steps index the full trade-date list of the request's frequency, not
            // competeVisibleTradeDates; this lookup throws if Enter has not stored that frequency.
            List<DateTime> __dates = competeTradeDates[p_request.analysisFrequencyType];
            // Walks stepRange.y steps from stepRange.x and stops at the end of the date list.
            // Example: stepRange (2, 3) over 4 dates visits steps 2 and 3 only.
            for (int i = p_request.stepRange.x; i < p_request.stepRange.x + p_request.stepRange.y && i < __dates.Count; i++)
            {
                // Negative start steps are skipped instead of indexing out of range, as are dates
                // with no cached data.
                if (i >= 0 && __cache.dictFixedPerDateData.TryGetValue(__dates[i], out PortfolioCache.FixedPerDateData __data))
                {
                    p_callbackCashEquity?.Invoke(p_request.portfolioID, __data);
                    // Each reported step is a one-step range (i, 1) carrying that date's market
                    // value, sent right after the same date's full data goes to
                    // p_callbackCashEquity.
                    p_callbackStepEquity?.Invoke(p_request.portfolioID, p_request.analysisFrequencyType, new Vector2Int(i, 1), __data.marketValue);
                }
            }
            // Both finish callbacks run once the loop ends, also when no step had data.
            p_callbackFinishPortfolio?.Invoke(p_request.portfolioID);
            p_callbackFinish?.Invoke();
        }

        /// <summary>
        /// Builds each portfolio's equity over the visible trade dates inside p_stepRange, from its
        /// page data or else from the creation snapshot cache. A portfolio with no equity there yet
        /// starts at its inception, and is answered with INCEPTION_DATE.
        /// </summary>
        public void GetPortfolioSnapshotForChartData(Color[] p_colors, List<PortfolioPaginationObject> p_listPortfolioPageData, Vector2Int p_stepRange,
                                                     Action<string> p_callbackStart, Action<string, CompetePortfolioRequestType, List<float>> p_callbackData, Action p_callbackFinish, Action p_callbackFailed)
        {
            // Each portfolio is answered through p_callbackStart and then p_callbackData, in list
            // order; an empty list leads straight to p_callbackFinish.
            foreach (PortfolioPaginationObject __pageData in p_listPortfolioPageData)
            {
                p_callbackStart?.Invoke(__pageData.portfolioID);
                List<float> __listEquity = new List<float>();
                // Here p_stepRange indexes competeVisibleTradeDates and stops at its end;
                // p_stepRange.x must not be negative, since no lower bound is checked before
                // indexing.
                for (int i = p_stepRange.x; i < p_stepRange.x + p_stepRange.y && i < competeVisibleTradeDates.Count; i++)
                {
                    DateTime __date = competeVisibleTradeDates[i];
                    // Page data wins for a date; a null dictDataPerDate sends every date to the
                    // creation snapshot fallback.
                    if (__pageData.dictDataPerDate != null && __pageData.dictDataPerDate.TryGetValue(__date, out PortfolioPaginationObject.PerDateData __dateData))
                    {
                        __listEquity.Add(__dateData.marketValue);
                    }
                    else if (_dictCreationSnapshotEquity.TryGetValue((__pageData.portfolioID, AnalysisFrequencyType.DAILY, competeTradeDates[AnalysisFrequencyType.DAILY].IndexOf(__date)), out float __equity))
                    {
                        // The fallback key uses DAILY and the date's position in the daily trade
                        // dates. A date missing from that list gives IndexOf -1, which finds
                        // nothing, and a date with neither source adds no value.
                        __listEquity.Add(__equity);
                    }
                }
                // The list holds only dates that had a value, so it can be shorter than
                // p_stepRange.y and does not line up with it index for index. Example: range (0,
                // 5) with data on 3 dates sends 3 values as SNAPSHOT_EQUITY_AND_RISK_RETURN; a
                // range with no data sends an empty list as INCEPTION_DATE.
                p_callbackData?.Invoke(__pageData.portfolioID, __listEquity.Count > 0 ? CompetePortfolioRequestType.SNAPSHOT_EQUITY_AND_RISK_RETURN : CompetePortfolioRequestType.INCEPTION_DATE, __listEquity);
            }
            p_callbackFinish?.Invoke();
        }
        #endregion
        /// <summary>
        /// Only the model's cache is cleared: competeTradeDates, competeVisibleTradeDates and the
        /// creation snapshot equities here keep their contents.
        /// </summary>
        public void ClearCache()
        {
            BeltatoModel.Compete.ClearCache();
        }
    }
}
