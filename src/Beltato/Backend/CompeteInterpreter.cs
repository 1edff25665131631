/*
 * Sits between the compete screens and the backend connector. Each public method forwards a
 * request through ConnectorManager.BeltatoAPI. Methods that change a portfolio update the shared
 * CompeteCache only when the response reports success, and do so before handing the response to
 * the caller's callback. Page-data and equity-ratio reads look in that cache first and call back
 * synchronously on a hit. Previews for five strategies are prefetched into per-strategy slots;
 * GetCachedCreatePortfolioPreview returns a finished slot at once or queues its callback until
 * that slot's request completes, and a generation counter drops responses from older prefetch
 * rounds.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Cache;
using Beltato.Backend.Connector;
using UnityEngine;

namespace Beltato.Backend
{
    /// <summary>
    /// Each instance owns its compete cache, preview slots and last leaderboard rank. The
    /// constructor builds the preview slots, so they exist before any preview method runs.
    /// </summary>
    public class CompeteInterpreter
    {
        /// <summary>
        /// Filled by the latest GetLeaderboardsRank response and never reset in this class; later
        /// calls get it back only for the same user and filter or group, kept in the key below.
        /// </summary>
        private LeaderboardUserRank _leaderboardUserRank;
        private string _leaderboardUserRankKey;
        
        /// <summary>
        /// Per-instance store that the success branches below write into and that the page-data and
        /// ratio lookups read from; ClearCache empties it.
        /// </summary>
        private CompeteCache _competeCache;

        /// <summary>
        /// Strategies prefetched by StartCacheCreatePortfolioPreview. They are also the only keys
        /// of the preview dictionary, so any other strategy throws in
        /// GetCachedCreatePortfolioPreview and is ignored by StopCacheCreatePortfolioPreview.
        /// </summary>
        private readonly StrategyType[] _previewStrategies = new[] { StrategyType.MOMENTUM, StrategyType.PAIRS_TRADING, StrategyType.VALUE_INVESTING, StrategyType.ACCRUAL, StrategyType.AD_HOC };
        /// <summary>
        /// One slot per preview strategy, created once in the constructor and then reused; methods
        /// reset slot contents but never remove slots.
        /// </summary>
        private Dictionary<StrategyType, CreatePortfolioPreviewCache> _dictCachedCreatePortfolioPreview;
        /// <summary>
        /// Generation number for prefetch rounds. Each StartCacheCreatePortfolioPreview increments
        /// it and captures the new value, so a response whose captured value no longer matches
        /// belongs to an older round and is dropped.
        /// </summary>
        private int _previewRequestId;

        public CompeteInterpreter()
        {
            _competeCache = new CompeteCache();

            // Must run before any preview method, since they all index the dictionary directly.
            InitDictPreviewStrategies();
        }

        public Dictionary<string, PortfolioCache> dictPortfolioCache
        {
            // Returns the cache's own dictionary object, so callers see and can change the live
            // entries.
            get { return _competeCache.dictPortfolioCache; }
        }

        /// <summary>
        /// Fires one preview request per strategy without waiting between them. Each slot's old
        /// pagination is wiped and its state set to STARTED first, so
        /// GetCachedCreatePortfolioPreview queues callers instead of serving stale data. Calling
        /// this twice raises the generation to 2, and any response still arriving from generation 1
        /// is discarded in the callback below. Waiters already attached to a slot stay attached and
        /// are served by the new round's result.
        /// </summary>
        public void StartCacheCreatePortfolioPreview(string p_userEmail, DateTime p_date)
        {
            _previewRequestId++;
            var requestId = _previewRequestId;
            for (int i = 0; i < _previewStrategies.Length; i++)
            {
                // Declared inside the loop so each lambda captures its own strategy rather than
                // the last one iterated.
                var strategyType = _previewStrategies[i];
                
                _dictCachedCreatePortfolioPreview[strategyType].pagination = null;
                
                _dictCachedCreatePortfolioPreview[strategyType].requestState = CreatePortfolioPreviewCache.RequestState.STARTED;
                GetPortfolioPreviewData(p_userEmail, strategyType, p_date, (p_pagination) =>
                {
                    // Stale round: the slot now belongs to a newer request, so it is left
                    // untouched and no waiter runs.
                    if (requestId != _previewRequestId)
                    {
                        return;
                    }

                    // State and data are set before the waiters run, so a waiter reading the slot
                    // sees the pagination, and a caller arriving during the invocation gets
                    // FINISHED straight away.
                    _dictCachedCreatePortfolioPreview[strategyType].requestState = CreatePortfolioPreviewCache.RequestState.FINISHED;
                    _dictCachedCreatePortfolioPreview[strategyType].pagination = p_pagination;

                    _dictCachedCreatePortfolioPreview[strategyType].onCacheFinished?.Invoke();
                });
            }
        }

        /// <summary>
        /// Delivers a strategy's preview pagination: synchronously when its slot is FINISHED,
        /// otherwise when the slot's request completes. A slot that was never started is not
        /// FINISHED either, so its callback waits for a later StartCacheCreatePortfolioPreview
        /// round. Throws for strategies outside the preview list.
        /// </summary>
        public void GetCachedCreatePortfolioPreview(StrategyType p_strategyType, Action<CompetePaginationObject> p_callbackFinish)
        {
            if (!_dictCachedCreatePortfolioPreview.ContainsKey(p_strategyType))
            {
                throw new ArgumentOutOfRangeException(string.Format("{0} is not in this dictionary.", p_strategyType));
            }
            
            var cache = _dictCachedCreatePortfolioPreview[p_strategyType];
            
            // Cache return
            if (cache.requestState == CreatePortfolioPreviewCache.RequestState.FINISHED)
            {
                p_callbackFinish?.Invoke(cache.pagination);
                return;
            }

            // Cache in progress
            var previousWaiter = cache.onCacheFinished;
            cache.onCacheFinished = () =>
            {
                cache.onCacheFinished = null;
                previousWaiter?.Invoke();
                p_callbackFinish?.Invoke(cache.pagination);
            };
        }

        /// <summary>
        /// Drops a strategy's unfinished preview by clearing its slot, while a finished result is
        /// kept for later callers. Unknown strategies are silently ignored here, unlike in
        /// GetCachedCreatePortfolioPreview.
        /// </summary>
        public void StopCacheCreatePortfolioPreview(StrategyType p_strategy)
        {
            if (!_dictCachedCreatePortfolioPreview.ContainsKey(p_strategy))
            {
                return;
            }
            
            // cache is done
            if (_dictCachedCreatePortfolioPreview[p_strategy].requestState == CreatePortfolioPreviewCache.RequestState.FINISHED)
            {
                return;
            }
            
            _dictCachedCreatePortfolioPreview[p_strategy].Clear();
        }

        public void ClearCachedCreatedPortfolioPreviewData()
        {
            // Clears every preview slot whatever its state, finished results included.
            foreach (var cache in _dictCachedCreatePortfolioPreview.Values)
            {
                cache.Clear();
            }
        }

        public void ClearCache()
        {
            // Empties only the compete cache; preview slots and the remembered leaderboard rank
            // are left as they are.
            _competeCache.Clear();
        }

        // SHOULD BE USED AT "ALWAYS START FROM INCEPTION DATE, SELECTED SECURITIES"
        public void Enter(string p_userEmail, DateTime p_asOfDate, int p_daysPerPage, EventHandler<OnEnterFinishEventArgs> p_callbackFinish)
        {
            // Straight pass-through to the connector; nothing from this response is cached.
            ConnectorManager.BeltatoAPI.Compete.Portfolio.Enter(p_userEmail, p_asOfDate, p_daysPerPage, p_callbackFinish);
        }

        /// <summary>
        /// Asks the server to recalculate a portfolio in weekly steps from the start date to the
        /// end date. Each request is sent only after the previous one succeeds, and the first
        /// failure stops the chain and calls p_callbackFailed. Periods shorter than seven days take
        /// a single request at the end date.
        /// </summary>
        public void CalculatePortfolioRecursionFromDateToDate(string p_portfolioId, DateTime p_periodStartDate, DateTime p_periodEndDate, Action<float, DateTime> p_callbackUpdate, Action p_callbackFinish, Action p_callbackFailed)
        {
            double dayDiff = (p_periodEndDate - p_periodStartDate).TotalDays;
            if (dayDiff >= 7)
            {
                // Example: a 20-day span gives ceil(20/7) = 3. Requests then go out for day 0, day
                // 7, day 14 and finally the end date at day 20, which is totalWeeks + 1 requests
                // in all.
                int totalWeeks = Mathf.CeilToInt((float) dayDiff / 7);
                
                DateTime __date = p_periodStartDate;
                int __counter = 1;

                // Assigned null first so the lambda can refer to itself and schedule the next step
                // from its own success callback.
                Action __callbackCalculateRecursionFinished = null;
               
                __callbackCalculateRecursionFinished = () =>
                {
                    DateTime dateRequest;
                    
                    // Intermediate steps move seven days at a time from the start. Once the
                    // counter reaches totalWeeks, the last request targets the exact end date, so
                    // a partial final week is still covered.
                    if (__counter < totalWeeks)
                    {
                        dateRequest = __date.AddDays(__counter * 7);   // ad-hoc return calculation is week by week

                        ConnectorManager.BeltatoAPI.Compete.Portfolio.CalculateRecursion(p_portfolioId, dateRequest, (p_src, p_args) =>
                        {
                            if (p_args.IsSuccess)
                            {
                                __callbackCalculateRecursionFinished?.Invoke();
                            }
                            else
                            {
                                p_callbackFailed?.Invoke();
                            }
                        });
                    }
                    else
                    {
                        dateRequest = p_periodEndDate;
                        
                        ConnectorManager.BeltatoAPI.Compete.Portfolio.CalculateRecursion(p_portfolioId, dateRequest, (p_src, p_args) =>
                        {
                            if (p_args.IsSuccess)
                            {
                                p_callbackFinish?.Invoke();
                            }
                            else
                            {
                                p_callbackFailed?.Invoke();
                            }
                        });
                    }

                    // Progress is reported when a step is sent, not when it completes. With 3
                    // weeks the updates are 1/3, 2/3 and 1.0, the last one paired with the end
                    // date. A 7-day span gives totalWeeks 1 and a single update of 1.0.
                    float percentage = (__counter / (float) totalWeeks);
                    __counter++;
                    
                    p_callbackUpdate?.Invoke(percentage, dateRequest);
                };
                
                // Execute.
                ConnectorManager.BeltatoAPI.Compete.Portfolio.CalculateRecursion(p_portfolioId, __date, (p_src, p_args) =>
                {
                    if (p_args.IsSuccess)
                    {
                        __callbackCalculateRecursionFinished?.Invoke();
                    }
                    else
                    {
                        p_callbackFailed?.Invoke();
                    }
                });
            }
            else
            {
                // Spans under seven days, zero and negative ones included, skip the weekly steps
                // and produce no progress updates.
                ConnectorManager.BeltatoAPI.Compete.Portfolio.CalculateRecursion(p_portfolioId, p_periodEndDate, (p_src, p_args) =>
                {
                    if (p_args.IsSuccess)
                    {
                        p_callbackFinish?.Invoke();
                    }
                    else
                    {
                        p_callbackFailed?.Invoke();
                    }
                });
            }
        }

        public void CreatePortfolio(string p_userEmail, PortfolioType p_porfolioType, StrategyType p_strategyType, int p_initialCash, DateTime p_inceptionDate, EventHandler<OnCreateFinishEventArgs> p_callbackFinish)
        {
            // Records the new portfolio's strategy in the cache only on success, then forwards the
            // response either way, so a successful callback already sees the updated cache.
            ConnectorManager.BeltatoAPI.Compete.Portfolio.Create(p_userEmail, p_porfolioType, p_initialCash, p_strategyType, p_inceptionDate, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _competeCache.CacheCreateNewPortfolio(p_strategyType);
                }

                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }

        public void ClosePortfolio(string p_portfolioId, DateTime p_date, EventHandler<OnCloseFinishEventArgs> p_callbackFinish)
        {
            // Same success-then-forward order; the cache update uses the close date and the
            // modified page data returned by the server.
            ConnectorManager.BeltatoAPI.Compete.Portfolio.Close(p_portfolioId, p_date, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _competeCache.CacheClosePortfolio(p_date, p_args.ListPortfolioModifyPageData);
                }

                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }

        // ARBITRARY SELECTION OF EQUITIES
        public void CommitEquitiesSelectionToPortfolio(string p_portfolioID, List<string> p_listCardEquityCusips, DateTime p_asOfDate, DateTime p_startDate, DateTime p_endDate, int p_daysPerPage, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnSaveSecurityFinishEventArgs> p_callbackFinish)
        {
            // On success the cache stores the chosen CUSIPs and the returned security pages,
            // together with the portfolio, frequency and start date.
            ConnectorManager.BeltatoAPI.Compete.Security.Save(p_portfolioID, p_listCardEquityCusips, p_asOfDate, p_startDate, p_endDate, p_daysPerPage, p_analysisFrequency, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _competeCache.CacheCommitEquitiesSelectionToPortfolio(p_portfolioID, p_analysisFrequency, p_startDate, p_listCardEquityCusips, p_args.ListSecurityPageData);
                }

                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }

        // COMMIT ANY ARBITRARY SELECTIONS OF GROUPS
        public void CommitSecurityGroupsToPortfolio(string p_portfolioId, Dictionary<string, List<string>> p_dictGroups, DateTime p_creationDate, DateTime p_asOfDate, DateTime p_startDate, DateTime p_endDate, int p_daysPerPage, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnSaveSecurityGroupFinishEventArgs> p_callbackFinish)
        {
            // Sends the grouping with both the creation and as-of dates. Only the group page data
            // returned by the server goes into the cache, not the submitted groups.
            ConnectorManager.BeltatoAPI.Compete.SecurityGroup.Save(p_portfolioId, p_dictGroups, p_creationDate, p_asOfDate, p_startDate, p_endDate, p_daysPerPage, p_analysisFrequency, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _competeCache.CacheCommitSecurityGroupsToPortfolio(p_portfolioId, p_analysisFrequency, p_startDate, p_args.ListSecurityGroupPageData);
                }

                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }

        public void CommitSecurityPairsToPortfolio(string p_portfolioId, AnalysisFrequencyType p_analysisFrequency, DateTime p_startDate, List<List<string>> p_listSymbolsByPair, EventHandler<OnSaveSecurityPairsFinishEventArgs> p_callbackFinish)
        {
            // Frequency and start date are not sent to the server; they only key the cache update
            // made on success.
            ConnectorManager.BeltatoAPI.Compete.SecurityPairs.Save(p_portfolioId, p_listSymbolsByPair, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _competeCache.CacheCommitEquityPairsToPortfolio(p_portfolioId, p_analysisFrequency, p_startDate, p_args.ListSecurityPairsPageData);
                }

                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }

        public void CommitTransactionInPortfolio(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate,
            Security.SecurityType p_securityType, string p_cusip, string p_equitySymbol, int p_stepInPeriod, TransactionType p_transactionType, int p_transactionValue, DateTime p_transactionDate, EventHandler<OnAddTransactionFinishEventArgs> p_callbackFinish)
        {
            // Adds one transaction at a step inside the period. On success the cache receives the
            // transaction page and the modified portfolio pages, along with the submitted CUSIP,
            // step, type and value.
            ConnectorManager.BeltatoAPI.Compete.Transaction.Add(p_portfolioID, p_securityType, p_cusip, p_stepInPeriod, p_transactionType, p_transactionValue, p_transactionDate, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _competeCache.CacheCommitTransactionToPortfolio(p_portfolioID, p_analysisFrequencyType, p_startPeriodDate, p_cusip, p_stepInPeriod, p_transactionType, p_transactionValue, p_args.TransactionPageData, p_args.ListPortfolioModifyPageData);
                }
                
                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }
        
        public DateTime GetLatestPeriod(string p_portfolioId, AnalysisFrequencyType p_analysisFrequencyType)
        {
            // Answered from the cache alone, so it reflects only what earlier successful calls
            // stored.
            return _competeCache.GetLatestPeriod(p_portfolioId, p_analysisFrequencyType);
        }

        public void GetEquityRatiosForPortfolio(RequestProcessType p_process, string p_portfolioId, StrategyType p_strategyType, Action<List<EquityRatioPaginationObject>> p_callbackFinish, Action p_callbackFailed)
        {
            // Cache-first: a hit calls back synchronously without a request. A miss fetches ratios
            // for the portfolio and stores them under the portfolio and strategy before returning
            // them. Failures are not cached, so the next call asks the server again.
            var pageData = _competeCache.GetEquityRatioPageData(p_portfolioId, p_strategyType);
            if (pageData != null)
            {
                p_callbackFinish?.Invoke(pageData);
                return;
            }
            
            ConnectorManager.BeltatoAPI.Compete.Security.GetRatios(p_process, p_portfolioId, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _competeCache.CacheGetEquityRatios(p_portfolioId, p_args.ListSecurityRatioPageData, p_strategyType);
                    p_callbackFinish?.Invoke(p_args.ListSecurityRatioPageData);
                }
                else
                {
                    p_callbackFailed?.Invoke();
                }
            });
        }

        public void GetAllPossibleSecurityPairs(DateTime p_startDate, DateTime p_endDate, List<string> p_listEquities, EventHandler<OnCheckAllPossibleFinishEventArgs> p_callbackFinish)
        {
            // Pass-through; the pairs result is neither checked nor cached here.
            ConnectorManager.BeltatoAPI.Compete.SecurityPairs.CheckAllPossible(p_listEquities, p_startDate, p_endDate, p_callbackFinish);
        }

        public void ModifyPortfolioAttributes(string p_portfolioId, int p_initialCash, DateTime p_date, DateTime p_periodStartDate, DateTime p_periodEndDate, int p_datesPerPage, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnModifyFinishEventArgs> p_callbackFinish)
        {
            // On success the cache is updated from the server's modified page data at p_date; the
            // cash and period arguments are only sent to the server.
            ConnectorManager.BeltatoAPI.Compete.Portfolio.Modify(p_portfolioId, p_initialCash, p_date, p_periodStartDate, p_periodEndDate, p_datesPerPage, p_analysisFrequency, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    _competeCache.CacheModifyPortfolioAttributes(p_date, p_args.ListPortfolioModifyPageData);
                }

                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }

        public void GetPagination(string p_portfolioId, DateTime p_periodEndDate, int p_datesPerPage, int p_pageIndex, AnalysisFrequencyType p_analysisFrequencyType, Action<CompetePaginationObject> p_callbackSuccess, Action p_callbackFailed)
        {
            // Always asks the server for a page ending at the given date and never caches the
            // result. Pending USER_GET requests tagged COMPETE are aborted first, so earlier page
            // requests under that tag are abandoned in favour of this one.
            StopAllAsyncRequest(CompeteConnector.TagType.COMPETE);
            ConnectorManager.BeltatoAPI.Compete.Portfolio.Paginate(RequestProcessType.USER_GET, CompeteConnector.TagType.COMPETE, p_portfolioId, p_periodEndDate, p_datesPerPage, p_pageIndex, p_analysisFrequencyType, (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    var pData = p_args.Pagination;
                    // Stamps the response with the request's identity; the other GetPagination
                    // overload compares these same fields before trusting a cached page.
                    pData.portfolioOrUserID = p_portfolioId;
                    pData.analysisFrequencyType = p_analysisFrequencyType;
                    pData.datesPerPage = p_datesPerPage;
                    
                    p_callbackSuccess?.Invoke(pData);
                }
                else
                {
                    p_callbackFailed?.Invoke();
                }
            });
        }

        // Data Serving Strategy (p_numDates = 31; p_datesPerPage = 13)
        // 1) User wants to see UPTO one month worth of data.
        // 2) Portfolio period calculation = 31 and 3 pages are created i.e. 13/13/5 distribution of data
        // 3) User request which takes 0th index page + view type (numDates)
        // 4) Calculation of how many pages is needed from 0th page in range of the user request amount ( page index  range = [0, ceil(31 / 13) = 3) 
        public void GetPagination(RequestProcessType p_process, CompeteConnector.TagType p_tag, string p_portfolioId, DateTime p_periodStartDate, DateTime p_periodEndDate, int p_datesPerPage, int p_pageIndex, AnalysisFrequencyType p_analysisFrequencyType, Action<CompetePaginationObject> p_callbackSuccess, Action p_callbackFailed, bool p_resetCache = false)
        {
            // The cache is looked up by portfolio, frequency, start date and page index, and then
            // every identifying field must also match, end date and page size included. A page
            // cached for 13 dates per page is refetched when 10 are asked for. p_resetCache forces
            // the network path.
            var cachedPageData = _competeCache.GetCachedPageData(p_portfolioId, p_analysisFrequencyType, p_periodStartDate, p_pageIndex);

            if (!p_resetCache && cachedPageData != null &&
                cachedPageData.pageIndex == p_pageIndex &&
                cachedPageData.portfolioOrUserID == p_portfolioId &&
                cachedPageData.analysisFrequencyType == p_analysisFrequencyType &&
                cachedPageData.startPeriodDate == p_periodStartDate &&
                cachedPageData.endPeriodDate == p_periodEndDate &&
                cachedPageData.datesPerPage == p_datesPerPage)
            {
                // On a hit, pending requests of the same process and tag are dropped and the
                // loading indicator is stopped before the synchronous callback.
                StopAllAsyncRequest(p_process, p_tag);
                PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                
                p_callbackSuccess?.Invoke(cachedPageData);
            }
            else
            {
                StopAllAsyncRequest(p_process, p_tag);
                
                ConnectorManager.BeltatoAPI.Compete.Portfolio.Paginate(p_process, p_tag, p_portfolioId, p_periodStartDate, p_periodEndDate, p_datesPerPage, p_pageIndex, p_analysisFrequencyType, (p_src, p_args) =>
                {
                    if (p_args.IsSuccess)
                    {
                        var pData = p_args.Pagination;
                        pData.portfolioOrUserID = p_portfolioId;
                        pData.analysisFrequencyType = p_analysisFrequencyType;
                        pData.datesPerPage = p_datesPerPage;

                        // Only the first page is cached; other page indexes are fetched from the
                        // server on every request.
                        if (p_pageIndex == 0)
                        {
                            _competeCache.AddPageRequestDataToCache(p_portfolioId, p_analysisFrequencyType, p_pageIndex, pData);
                        }
                        
                        p_callbackSuccess?.Invoke(pData);
                    }
                    else
                    {
                        p_callbackFailed?.Invoke();
                    }
                });
            }
        }

        /// <summary>
        /// Stamps the identity fields directly onto the passed object, so the caller's instance
        /// changes too, and caches it when it is page 0; nothing is requested from the server.
        /// </summary>
        public void SetCurrentPagination(CompetePaginationObject p_pagination, string p_portfolioID, int p_datesPerPage, AnalysisFrequencyType p_analysisFrequencyType, CompetitionHUDManager.TimeRangeType p_timeRangeType, int p_pageIndex)
        {
            var currentPaginationData = p_pagination;
            currentPaginationData.portfolioOrUserID = p_portfolioID;
            currentPaginationData.analysisFrequencyType = p_analysisFrequencyType;
            currentPaginationData.datesPerPage = p_datesPerPage;
            
            if (p_pageIndex == 0)
            {
                _competeCache.AddPageRequestDataToCache(p_portfolioID, p_analysisFrequencyType, p_pageIndex, currentPaginationData);
            }
        }

        public void ResetMasterPortfolio(string p_userEmail, EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            // Forwards the reset result unchanged; none of this class's caches are cleared here.
            ConnectorManager.BeltatoAPI.Compete.Portfolio.Reset(p_userEmail, (p_src, p_args) =>
            {
                p_callbackFinish?.Invoke(p_src, p_args);
            });
        }

        public void StopAllAsyncRequest()
        {
            // Aborts every compete request, whatever its process or tag.
            ConnectorManager.BeltatoAPI.Compete.AbortAllRequests();     // axe every calls
        }
        
        public void StopAllAsyncRequest(CompeteConnector.TagType p_tag)
        {
            // Public form that fixes the process to USER_GET; the private overload below lets
            // pagination abort requests within any process.
            ConnectorManager.BeltatoAPI.Compete.AbortRequestProcess(RequestProcessType.USER_GET, (int) p_tag);  // axe only compete calls
        }

        private void StopAllAsyncRequest(RequestProcessType p_processType, CompeteConnector.TagType p_tag)
        {
            ConnectorManager.BeltatoAPI.Compete.AbortRequestProcess(p_processType, (int) p_tag);  // axe only compete calls
        }

        public void GetPastPerformanceSimulation(StrategyType p_strategyType, string p_userRegion, EventHandler<OnCheckPastPerformanceSimulationFinishEventArgs> p_callbackFinish)
        {
            ConnectorManager.BeltatoAPI.Compete.PastPerformance.CheckPastPerformanceSimulation(p_strategyType, p_userRegion, p_callbackFinish);
        }

        public void AddCompeteTestData(string p_userEmail, DateTime p_currentDate, DateTime p_startDate, DateTime p_latestDate, bool p_testMode, bool p_firstPlayAttempt, EventHandler<OnAddCompeteTestDataFinishEventArgs> p_callbackFinish)
        {
            ConnectorManager.BeltatoAPI.Compete.CompeteTest.AddCompeteTestData(p_userEmail, p_currentDate, p_startDate, p_latestDate, p_testMode, p_firstPlayAttempt, p_callbackFinish);
        }

        public void GetCompeteTestData(string p_userEmail, EventHandler<OnGetCompeteTestDataFinishEventArgs> p_callbackFinish)
        {
            ConnectorManager.BeltatoAPI.Compete.CompeteTest.GetCompeteTestData(p_userEmail, p_callbackFinish);
        }

        /// <summary>
        /// Returns the remembered rank without a request when one exists and was fetched for the
        /// same email and filter or group. The boolean tells the callback whether the value came
        /// from memory (true) or the server (false). Asking for another user or filter replaces the
        /// remembered rank once its response arrives.
        /// </summary>
        public void GetLeaderboardsRank(string p_userEmail, string p_filterOrGroup, Action<LeaderboardUserRank, bool> p_callbackFinish)
        {
            // User u with filter f gives the key u/f, compared whole against the stored key.
            string __key = p_userEmail + "/" + p_filterOrGroup;
            if (_leaderboardUserRank == null || _leaderboardUserRankKey != __key)
            {
                ConnectorManager.BeltatoAPI.Leaderboards.GetUserRank(p_userEmail, p_filterOrGroup, (p_rank) =>
                {
                    _leaderboardUserRank = p_rank;
                    _leaderboardUserRankKey = __key;
                    
                    // NOT A CACHED DATA
                    p_callbackFinish.Invoke(_leaderboardUserRank, false);
                });
            }
            else
            {
                // CACHED DATA
                p_callbackFinish.Invoke(_leaderboardUserRank, true);
            }
        }

        /// <summary>
        /// Creates one empty slot per preview strategy; Add throws if _previewStrategies ever lists
        /// a strategy twice.
        /// </summary>
        private void InitDictPreviewStrategies()
        {
            _dictCachedCreatePortfolioPreview = new Dictionary<StrategyType, CreatePortfolioPreviewCache>();

            for (int i = 0; i < _previewStrategies.Length; i++)
            {
                _dictCachedCreatePortfolioPreview.Add(_previewStrategies[i], new CreatePortfolioPreviewCache());
            }
        }
        
        // Never fails -- do retry while until it succeeds
        private void GetPortfolioPreviewData(string p_userEmail, StrategyType p_strategyType, DateTime p_inceptionDate, Action<CompetePaginationObject> p_callbackFinish)
        {
            // Starts as null so the handler can pass itself to the retry call. Failures are
            // retried at once with the same arguments and no limit or delay, so p_callbackFinish
            // only ever receives a successful pagination and is not called while the server keeps
            // failing.
            EventHandler<OnPaginateFinishEventArgs> __callbackPreviewFinish = null;
            __callbackPreviewFinish = (p_src, p_args) =>
            {
                if (p_args.IsSuccess)
                {
                    p_callbackFinish?.Invoke(p_args.Pagination);
                }
                else
                {
                    ConnectorManager.BeltatoAPI.Compete.Portfolio.Preview(p_userEmail, p_strategyType, p_inceptionDate, __callbackPreviewFinish);
                }
            };
            ConnectorManager.BeltatoAPI.Compete.Portfolio.Preview(p_userEmail, p_strategyType, p_inceptionDate, __callbackPreviewFinish);
        }
    }
}
