/*
 * Keeps an in-memory copy of paginated portfolio analytics so that a page already fetched can be
 * rebuilt without another request. AddPageRequestDataToCache splits a page response into two
 * parts: a header map keyed by portfolio, frequency, period start date and page index, and
 * per-entity maps for portfolios, positions, equities, security groups, equity pairs and composite
 * indices that hold per-date values. GetCachedPageData reverses the split, joining header and
 * entity data back into one page object for a frequency and start date. The Cache* methods apply
 * local edits such as trades, selections and ratio fetches to the entity maps. Some of them also
 * trim header entries so the affected pages miss and are requested again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;
using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// Implements the backend cache interface. Every map is keyed first by portfolio ID. All state
    /// lives in the seven dictionaries created in the constructor and emptied by Clear.
    /// </summary>
    public class CompeteCache : Backend.Cache.ICache
    {
        /// <summary>
        /// Only page header values live here. The per-date lists of a page are stored in the entity
        /// maps below and reattached on read. A path present down to the page index is what
        /// HasCachedPageData treats as a hit, so removing a portfolio, frequency or start date here
        /// forces those pages to be fetched again.
        /// </summary>
        Dictionary<string, Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<int, PaginationCache>>>> _dictPageCacheMap;    // MAP: [PortfolioID] = [analysisFrequencyType] = [periodStartDate] = [PageIndex]

        /// <summary>
        /// Publicly readable but only replaced inside this class. It holds every portfolio seen in
        /// any page, including parents and children. GetCachedPageData walks it both upward and
        /// downward to rebuild the portfolio hierarchy.
        /// </summary>
        public Dictionary<string, PortfolioCache> dictPortfolioCache { get; private set; }                              // MAP: [PortfolioID] = PortfolioCache
        /// <summary>
        /// Keyed by portfolio and then CUSIP, with no page level. A cached read therefore returns
        /// every position of the portfolio, whatever page index is asked for.
        /// </summary>
        Dictionary<string, Dictionary<string, PositionCache>> _dictPositionCache;                               // MAP: [PortfolioID] = [CUSIP] = PositionCache
        /// <summary>
        /// Group entries can be filled from the equity map of the same portfolio when the server
        /// sends no per-date values for them.
        /// </summary>
        Dictionary<string, Dictionary<string, SecurityGroupCache>> _dictSecurityGroupCache;                     // MAP: [PortfolioID] = [CUSIP] = SecurityGroupCache
        /// <summary>
        /// A list rather than a map because a pair is found by its two CUSIPs in either order; see
        /// AddListEquityPairPageDataToCache.
        /// </summary>
        Dictionary<string, List<EquityPairCache>> _dictEquityPairCache;                                         // MAP: [PortfolioID] = List EquityPairCache
        /// <summary>
        /// Each entry also carries per-strategy flags telling whether its ratio fields are filled,
        /// which HasEquityRatioForStrategy checks.
        /// </summary>
        Dictionary<string, Dictionary<string, EquityCache>> _dictEquityCache;                                   // MAP: [PortfolioID] = [CUSIP] = EquityCache
        /// <summary>
        /// Composite indices hold periodic values only; they have no fixed per-date part.
        /// </summary>
        Dictionary<string, Dictionary<string, CompositeIndexCache>> _dictCompositeIndexCache;                   // MAP: [PortfolioID] = [CompositeIndexCode] = CompositeIndexCache



        /// <summary>
        /// Starts with all seven maps empty. Clear returns the cache to this same state without
        /// reallocating the maps.
        /// </summary>
        public CompeteCache()
        {
            _dictPageCacheMap = new Dictionary<string, Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<int, PaginationCache>>>>();
            dictPortfolioCache = new Dictionary<string, PortfolioCache>();
            _dictPositionCache = new Dictionary<string, Dictionary<string, PositionCache>>();
            _dictEquityCache = new Dictionary<string, Dictionary<string, EquityCache>>();
            _dictSecurityGroupCache = new Dictionary<string, Dictionary<string, SecurityGroupCache>>();
            _dictEquityPairCache = new Dictionary<string, List<EquityPairCache>>();
            _dictCompositeIndexCache = new Dictionary<string, Dictionary<string, CompositeIndexCache>>();
        }


        /// <summary>
        /// Stores one page response. The header is filed under the page's own startPeriodDate, not
        /// under a separate parameter. An existing entry for the same four keys is overwritten.
        /// Each entity list of the page is then merged into its map for the same frequency and
        /// start date.
        /// </summary>
        public void AddPageRequestDataToCache(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, int p_pageIndex, CompetePaginationObject p_pageRequestData)
        {
            // Copies the header fields only; the page's entity lists are not kept in the header
            // entry.
            Func<CompetePaginationObject, PaginationCache> __ConvertPaginationObjectToPaginationCache = (CompetePaginationObject p_pageData) =>
            {
                PaginationCache __cacheData = new PaginationCache
                {
                    analysisFrequencyType = p_pageData.analysisFrequencyType,
                    datesPerPage = p_pageData.datesPerPage,
                    endPageRangeDate = p_pageData.endPageRangeDate,
                    endPageRangeStep = p_pageData.endPageRangeStep,
                    endPeriodDate = p_pageData.endPeriodDate,
                    endPeriodIndex = p_pageData.endPeriodIndex,
                    pageIndex = p_pageData.pageIndex,
                    periodNumberOfDates = p_pageData.periodNumberOfDates,
                    portfolioOrUserID = p_pageData.portfolioOrUserID,
                    startPageRangeDate = p_pageData.startPageRangeDate,
                    startPageRangeStep = p_pageData.startPageRangeStep,
                    startPeriodDate = p_pageData.startPeriodDate,
                    startPeriodIndex = p_pageData.startPeriodIndex,
                    totalPages = p_pageData.totalPages,
                };
                return __cacheData;
            };

            // Walks down the four map levels and creates whichever level is missing, with the rest
            // of the path filled in one step. After this block the path portfolio, frequency,
            // start date, page index always exists.
            if (_dictPageCacheMap.ContainsKey(p_portfolioID))
            {
                if (_dictPageCacheMap[p_portfolioID].ContainsKey(p_analysisFrequencyType))
                {
                    if (_dictPageCacheMap[p_portfolioID][p_analysisFrequencyType].ContainsKey(p_pageRequestData.startPeriodDate))
                    {
                        if (_dictPageCacheMap[p_portfolioID][p_analysisFrequencyType][p_pageRequestData.startPeriodDate].ContainsKey(p_pageIndex))
                        {
                            // All four keys are already present, so the newer header replaces the
                            // old one.
                            _dictPageCacheMap[p_portfolioID][p_analysisFrequencyType][p_pageRequestData.startPeriodDate][p_pageIndex] = __ConvertPaginationObjectToPaginationCache(p_pageRequestData);
                        }
                        else
                        {
                            _dictPageCacheMap[p_portfolioID][p_analysisFrequencyType][p_pageRequestData.startPeriodDate].Add(p_pageIndex, __ConvertPaginationObjectToPaginationCache(p_pageRequestData));
                        }
                    }
                    else
                    {
                        _dictPageCacheMap[p_portfolioID][p_analysisFrequencyType].Add(p_pageRequestData.startPeriodDate, new Dictionary<int, PaginationCache>
                        {
                            { p_pageIndex, __ConvertPaginationObjectToPaginationCache(p_pageRequestData) }
                        });
                    }
                }
                else
                {
                    _dictPageCacheMap[p_portfolioID].Add(p_analysisFrequencyType, new Dictionary<DateTime, Dictionary<int, PaginationCache>>
                    {
                        {
                            p_pageRequestData.startPeriodDate, new Dictionary<int, PaginationCache> {
                                { p_pageIndex, __ConvertPaginationObjectToPaginationCache(p_pageRequestData) }
                            }
                        }
                    });
                }
            }
            else
            {
                _dictPageCacheMap.Add(p_portfolioID, new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<int, PaginationCache>>>
                {
                    {
                        p_analysisFrequencyType, new Dictionary<DateTime, Dictionary<int, PaginationCache>>
                        {
                            {
                                p_pageRequestData.startPeriodDate, new Dictionary<int, PaginationCache>
                                {
                                    { p_pageIndex, __ConvertPaginationObjectToPaginationCache(p_pageRequestData) }
                                }
                            }
                        }
                    }
                });
            }

            // Portfolios take no portfolio ID because each page object carries its own. Child
            // portfolios are merged recursively under their own IDs.
            AddListPortfolioPageDataToCache(p_pageRequestData.startPeriodDate, p_analysisFrequencyType, p_pageIndex, p_pageRequestData.listPortfolioPageData);
            AddListPositionPageDataToCache(p_portfolioID, p_pageRequestData.startPeriodDate, p_analysisFrequencyType, p_pageIndex, p_pageRequestData.listPositionPageData);
            // Equities are merged before security groups. A group sent without per-date values is
            // averaged from the equity map, so this page's equities must already be in it.
            AddListEquityPageDataToCache(p_portfolioID, p_pageRequestData.startPeriodDate, p_analysisFrequencyType, p_pageIndex, p_pageRequestData.listSecurityPageData);
            AddListSecurityGroupPageDataToCache(p_portfolioID, p_pageRequestData.startPeriodDate, p_analysisFrequencyType, p_pageIndex, p_pageRequestData.listSecurityGroupPageData);
            AddListEquityPairPageDataToCache(p_portfolioID, p_pageRequestData.startPeriodDate, p_analysisFrequencyType, p_pageIndex, p_pageRequestData.listEquityPairPageData);
            AddListCompositeIndexPageDataToCache(p_portfolioID, p_pageRequestData.startPeriodDate, p_analysisFrequencyType, p_pageIndex, p_pageRequestData.listCompositeIndexPageData);
        }


        /// <summary>
        /// Reports a hit only when every level down to the page index exists. A null or empty ID
        /// returns false before any lookup, so ContainsKey is never called with null.
        /// </summary>
        public bool HasCachedPageData(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            if (!string.IsNullOrEmpty(p_portfolioID)
                && _dictPageCacheMap.ContainsKey(p_portfolioID)
                && _dictPageCacheMap[p_portfolioID].ContainsKey(p_analysisFrequencyType)
                && _dictPageCacheMap[p_portfolioID][p_analysisFrequencyType].ContainsKey(p_startPeriodDate)
                && _dictPageCacheMap[p_portfolioID][p_analysisFrequencyType][p_startPeriodDate].ContainsKey(p_pageIndex))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the portfolio has an equity map and every equity in it flags the strategy
        /// as cached. A portfolio present with an empty equity map yields true because the loop
        /// never runs. An absent portfolio yields false.
        /// </summary>
        public bool HasEquityRatioForStrategy(string p_portfolioID, StrategyType p_strategyType)
        {
            bool __hasCachedRatio = true;

            if (_dictEquityCache.ContainsKey(p_portfolioID))
            {
                foreach (EquityCache __eqCache in _dictEquityCache[p_portfolioID].Values)
                {
                    // The flags come from AddListEquityPageDataToCache. There AD_HOC and
                    // PAIRS_TRADING start true, and MOMENTUM, VALUE_INVESTING and ACCRUAL start
                    // false until CacheGetEquityRatios marks them.
                    if (!__eqCache.dictCachedEquityRatios[p_strategyType])
                    {
                        __hasCachedRatio = false;
                        break;
                    }
                }

            }
            else
            {
                __hasCachedRatio = false;
            }

            return __hasCachedRatio;
        }

        /// <summary>
        /// Returns the latest start date cached for the portfolio and frequency. For example, with
        /// two cached period starts it returns the later one. It returns DateTime.MinValue when
        /// either key is absent.
        /// </summary>
        public DateTime GetLatestPeriod(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType)
        {
            DateTime __latestPeriod = DateTime.MinValue;

            if (_dictPageCacheMap.ContainsKey(p_portfolioID) && _dictPageCacheMap[p_portfolioID].ContainsKey(p_analysisFrequencyType))
            {
                // Max runs over the start-date keys, and each key was filed from a page's
                // startPeriodDate.
                __latestPeriod = _dictPageCacheMap[p_portfolioID][p_analysisFrequencyType].Max(x => x.Key);
            }

            return __latestPeriod;
        }

        /// <summary>
        /// Rebuilds a page from the cache, or returns null when HasCachedPageData misses. The
        /// header comes from the page map. Every list is regenerated from the entity maps and
        /// filtered to the requested frequency and start date.
        /// </summary>
        public CompetePaginationObject GetCachedPageData(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            CompetePaginationObject __pageRequestData = null;

            bool __hasCachedData = HasCachedPageData(p_portfolioID, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex);
            // Logs the lookup, colored by whether it was a hit or a miss, before the result is
            // used.
            AlbezaDebug.Log(DebugTagType.PRELOAD, __hasCachedData ? AlbezaDebug.DebugColor.lightblue : AlbezaDebug.DebugColor.orange, "GetCachedPageData: " + p_portfolioID + " | " + p_analysisFrequencyType + " | " + p_startPeriodDate.ToString("yyyy-MM-dd") + " | PageIndex: " + p_pageIndex + " | Exists: " + __hasCachedData);
            if (__hasCachedData)
            {
                __pageRequestData = new CompetePaginationObject();

                var __pageCache = _dictPageCacheMap[p_portfolioID][p_analysisFrequencyType][p_startPeriodDate][p_pageIndex];
                // This field-by-field copy mirrors the one made when the page was stored, so the
                // same fourteen header fields round-trip.
                __pageRequestData.analysisFrequencyType = __pageCache.analysisFrequencyType;
                __pageRequestData.datesPerPage = __pageCache.datesPerPage;
                __pageRequestData.endPageRangeDate = __pageCache.endPageRangeDate;
                __pageRequestData.endPageRangeStep = __pageCache.endPageRangeStep;
                __pageRequestData.endPeriodDate = __pageCache.endPeriodDate;
                __pageRequestData.endPeriodIndex = __pageCache.endPeriodIndex;
                __pageRequestData.pageIndex = __pageCache.pageIndex;
                __pageRequestData.periodNumberOfDates = __pageCache.periodNumberOfDates;
                __pageRequestData.portfolioOrUserID = __pageCache.portfolioOrUserID;
                __pageRequestData.startPageRangeDate = __pageCache.startPageRangeDate;
                __pageRequestData.startPageRangeStep = __pageCache.startPageRangeStep;
                __pageRequestData.startPeriodDate = __pageCache.startPeriodDate;
                __pageRequestData.startPeriodIndex = __pageCache.startPeriodIndex;
                __pageRequestData.totalPages = __pageCache.totalPages;

                // The portfolio list is built in order: the requested portfolio first, then its
                // ancestors from the nearest parent upward, then its children for this frequency
                // and page index.
                __pageRequestData.listPortfolioPageData = new List<PortfolioPaginationObject>();
                // Requires the portfolio itself to be in the portfolio map; the indexer throws if
                // it is absent.
                PortfolioCache __cache = dictPortfolioCache[p_portfolioID];
                __pageRequestData.listPortfolioPageData.Add(ConvertPortfolioCacheDataToPageData(__cache, false, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                // The parent and ancestors are converted with false, so their children are not
                // expanded. Only the requested portfolio's own children are expanded, and those
                // are added further down.
                if (dictPortfolioCache.ContainsKey(__cache.parentPortfolioID))
                {
                    PortfolioCache __parentCache = dictPortfolioCache[__cache.parentPortfolioID];
                    __pageRequestData.listPortfolioPageData.Add(ConvertPortfolioCacheDataToPageData(__parentCache, false, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                    // Climbs parent links until a parent ID is not in the map, so an ancestor that
                    // was never cached ends the chain.
                    while (dictPortfolioCache.ContainsKey(__parentCache.parentPortfolioID))
                    {
                        __parentCache = dictPortfolioCache[__parentCache.parentPortfolioID];
                        __pageRequestData.listPortfolioPageData.Add(ConvertPortfolioCacheDataToPageData(__parentCache, false, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                    }
                }
                // Children are listed per frequency and page index, so different pages of the same
                // portfolio can show different child portfolios.
                if (__cache.dictPeriodicChildPortfolioIDs != null && __cache.dictPeriodicChildPortfolioIDs.Count > 0 &&
                    __cache.dictPeriodicChildPortfolioIDs.ContainsKey(p_analysisFrequencyType) && __cache.dictPeriodicChildPortfolioIDs[p_analysisFrequencyType].ContainsKey(p_pageIndex))
                {
                    // Each child is converted with true, so its own cached children are nested
                    // inside it recursively. Every listed child ID must be in the portfolio map;
                    // the indexer throws otherwise.
                    __cache.dictPeriodicChildPortfolioIDs[p_analysisFrequencyType][p_pageIndex].ForEach(x =>
                    {
                        __pageRequestData.listPortfolioPageData.Add(ConvertPortfolioCacheDataToPageData(dictPortfolioCache[x], true, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                    });
                }

                // Each entity list stays null when the portfolio has nothing cached for it, which
                // matches a page that arrived without that list.
                if (_dictPositionCache.ContainsKey(p_portfolioID) && _dictPositionCache[p_portfolioID] != null && _dictPositionCache[p_portfolioID].Count > 0)
                {
                    __pageRequestData.listPositionPageData = new List<PositionPaginationObject>();
                    // All cached positions of the portfolio are returned because the position map
                    // has no page level.
                    foreach (var __positionKvp in _dictPositionCache[p_portfolioID])
                    {
                        __pageRequestData.listPositionPageData.Add(ConvertPositionCacheDataToPageData(__positionKvp.Value, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                    }
                }

                if (_dictEquityCache.ContainsKey(p_portfolioID) && _dictEquityCache[p_portfolioID] != null && _dictEquityCache[p_portfolioID].Count > 0)
                {

                    __pageRequestData.listSecurityPageData = new List<PredefinedSecurityPaginationObject>();
                    // As with positions, every cached equity of the portfolio is returned. Each
                    // one carries only the dates stored under this frequency and start date.
                    foreach (var __equityKvp in _dictEquityCache[p_portfolioID])
                    {
                        __pageRequestData.listSecurityPageData.Add(ConvertEquityCacheDataToPageData(__equityKvp.Value, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                    }
                }

                if (_dictSecurityGroupCache.ContainsKey(p_portfolioID) && _dictSecurityGroupCache[p_portfolioID] != null && _dictSecurityGroupCache[p_portfolioID].Count > 0)
                {

                    __pageRequestData.listSecurityGroupPageData = new List<SecurityGroupPaginationObject>();
                    foreach (var __sgCache in _dictSecurityGroupCache[p_portfolioID])
                    {
                        __pageRequestData.listSecurityGroupPageData.Add(ConvertSecurityGroupCacheDataToPageData(__sgCache.Value, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                    }
                }


                if (_dictEquityPairCache.ContainsKey(p_portfolioID) && _dictEquityPairCache[p_portfolioID] != null && _dictEquityPairCache[p_portfolioID].Count > 0)
                {
                    __pageRequestData.listEquityPairPageData = new List<EquityPairPaginationObject>();
                    // Pairs are read by list position, so they come back in the order in which
                    // they were first added.
                    for (int i = 0; i < _dictEquityPairCache[p_portfolioID].Count; i++)
                    {
                        __pageRequestData.listEquityPairPageData.Add(ConvertEquityPairCacheDataToPageData(_dictEquityPairCache[p_portfolioID][i], p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                    }
                }

                // Composite indices are returned by code, each with periodic values for this
                // period only.
                if (_dictCompositeIndexCache.ContainsKey(p_portfolioID) && _dictCompositeIndexCache[p_portfolioID] != null && _dictCompositeIndexCache[p_portfolioID].Count > 0)
                {
                    __pageRequestData.listCompositeIndexPageData = new List<CompositeIndexPaginationObject>();
                    foreach (var __ciKvp in _dictCompositeIndexCache[p_portfolioID])
                    {
                        __pageRequestData.listCompositeIndexPageData.Add(ConvertCompositeIndexCacheDataToPageData(__ciKvp.Value, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                    }
                }
            }

            return __pageRequestData;
        }

        /// <summary>
        /// Returns null when HasEquityRatioForStrategy is false, so callers can tell a missing
        /// ratio set from an empty one. Otherwise it builds one entry per cached equity.
        /// </summary>
        public List<EquityRatioPaginationObject> GetEquityRatioPageData(string p_portfolioID, StrategyType p_strategyType)
        {
            List<EquityRatioPaginationObject> __listRatioPagedata = null;
            if (HasEquityRatioForStrategy(p_portfolioID, p_strategyType))
            {
                __listRatioPagedata = new List<EquityRatioPaginationObject>();

                foreach (EquityCache equityCache in _dictEquityCache[p_portfolioID].Values)
                {
                    EquityRatioPaginationObject __equityRatioPageData = new EquityRatioPaginationObject
                    {
                        cusip = equityCache.cusip,
                        companyName = equityCache.companyName,
                        securityColorHex = equityCache.securityColorHex,
                        sector = equityCache.sector,
                        symbol = equityCache.symbol,
                    };
                    // Only the ratio fields of the requested strategy are filled. Any other
                    // strategy, such as AD_HOC, yields entries with identity fields only.
                    // VALUE_INVESTING and ACCRUAL both carry earningsToPrice.
                    switch (p_strategyType)
                    {
                        case StrategyType.MOMENTUM:
                            __equityRatioPageData.slope = equityCache.slope;
                            __equityRatioPageData.correlation = equityCache.correlation;
                            break;
                        case StrategyType.VALUE_INVESTING:
                            __equityRatioPageData.bookToMarket = equityCache.bookToMarket;
                            __equityRatioPageData.earningsToPrice = equityCache.earningsToPrice;
                            break;
                        case StrategyType.ACCRUAL:
                            __equityRatioPageData.earningsToPrice = equityCache.earningsToPrice;
                            __equityRatioPageData.accrual = equityCache.accrual;
                            break;
                    }

                    __listRatioPagedata.Add(__equityRatioPageData);
                }
            }

            return __listRatioPagedata;
        }

        /// <summary>
        /// Drops header pages, not entity data, for the first STRATEGY portfolio found with the
        /// given strategy. It also drops the pages of that portfolio's parent and of every child
        /// listed under any frequency and page. The loop stops after that first match.
        /// </summary>
        public void CacheCreateNewPortfolio(StrategyType p_investmentStrategy)
        {
            Debug.Log("################### CacheCreateNewPortfolio: " + p_investmentStrategy);
            foreach (string __key in dictPortfolioCache.Keys.ToArray())
            {
                if (dictPortfolioCache[__key].portfolioType == PortfolioType.STRATEGY && dictPortfolioCache[__key].investmentStrategy == p_investmentStrategy)
                {
                    // Dictionary.Remove on a key that is not present returns false and changes
                    // nothing, so these removals need no ContainsKey check.
                    _dictPageCacheMap.Remove(__key);
                    _dictPageCacheMap.Remove(dictPortfolioCache[__key].parentPortfolioID);
                    if (dictPortfolioCache[__key].dictPeriodicChildPortfolioIDs != null && dictPortfolioCache[__key].dictPeriodicChildPortfolioIDs.Count > 0)
                    {
                        foreach (AnalysisFrequencyType __frequency in dictPortfolioCache[__key].dictPeriodicChildPortfolioIDs.Keys)
                        {
                            foreach (int __pageIndex in dictPortfolioCache[__key].dictPeriodicChildPortfolioIDs[__frequency].Keys)
                            {
                                // A child listed under several pages or frequencies is removed
                                // once and then ignored on later passes.
                                dictPortfolioCache[__key].dictPeriodicChildPortfolioIDs[__frequency][__pageIndex].ForEach(x => _dictPageCacheMap.Remove(x));
                            }
                        }
                    }
                    break;
                }
            }

        }

        /// <summary>
        /// Applies a committed trade locally. First, every listed portfolio that is in the cache
        /// gets its cash and totals updated on the transaction date. Then the traded position is
        /// adjusted, created or closed on that date.
        /// </summary>
        public void CacheCommitTransactionToPortfolio(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, string p_cusip, int p_stepInPeriod, TransactionType p_transactionType, float p_transactionValue, TransactionPaginationObject p_transactionPageData, List<PortfolioModifyPaginationObject> p_listPortfolioModifyPageData)
        {
            for (int i = 0; i < p_listPortfolioModifyPageData.Count; i++)
            {
                if (dictPortfolioCache.ContainsKey(p_listPortfolioModifyPageData[i].portfolioID))
                {
                    PortfolioCache __pCache = dictPortfolioCache[p_listPortfolioModifyPageData[i].portfolioID];

                    // The helper returns the same entry it was given, with isClosed and, if
                    // present, the fixed values on the transaction date replaced.
                    __pCache = ModifyPortfolioCacheDataWithModifyPageData(__pCache, p_listPortfolioModifyPageData[i], p_transactionPageData.transactionDate, 0);
                    // Only the portfolio the trade was made in is flagged as traded. Other listed
                    // portfolios get new totals but keep their flag.
                    if (__pCache.portfolioID == p_portfolioID)
                    {
                        __pCache.tradedFlag = true;
                    }
                    dictPortfolioCache[p_listPortfolioModifyPageData[i].portfolioID] = __pCache;
                }
            }

            // isPositionOpen chooses between adding to or opening a position and closing it.
            // p_cusip is read only by the closing branch; the open branch reads the CUSIP from the
            // position page data.
            if (p_transactionPageData.isPositionOpen)
            {
                // Replaces the position page data's per-date dictionary with a single entry for
                // the transaction date. In that entry the book value equals the transaction value,
                // cumulative values start at zero and the position is open. This mutates the page
                // object passed in by the caller.
                Func<PositionPaginationObject, PositionPaginationObject> __CreatePositionPerDateDataDictionaryIfNull = (PositionPaginationObject p_pageData) =>
                {
                    p_pageData.dictDataPerDate = new Dictionary<DateTime, PositionPaginationObject.PerDateData>();
                    PositionPaginationObject.PerDateData __perDateData = new PositionPaginationObject.PerDateData
                    {
                        asOfDate = p_transactionPageData.transactionDate,
                        bookValue = p_transactionValue,
                        cumulativeReturn = 0,
                        cumulativeRisk = 0,
                        cumulativeTotalGain = 0,
                        unrealizedGain = p_transactionPageData.positionPageData.unrealizedGain,
                        stepInPeriod = p_stepInPeriod,
                        positionType = p_transactionPageData.positionPageData.inceptionPositionType,
                        isClosed = false
                    };

                    p_pageData.dictDataPerDate.Add(__perDateData.asOfDate, __perDateData);
                    return p_pageData;
                };

                // Trims the page map of every portfolio in the modify list down to this frequency
                // and start date. Other frequencies are removed whole, and other start dates of
                // this frequency are removed. Pages of the remaining start date stay cached.
                Action __RemovePortfolioIDsOfPageRequestCacheMapExceptForAnalysisAndFrequency = () =>
                {
                    // Enum.GetValues lists every frequency, so no frequency key is left behind.
                    AnalysisFrequencyType[] __frequencyArray = (AnalysisFrequencyType[])Enum.GetValues(typeof(AnalysisFrequencyType));
                    foreach (var __portfolioIDs in p_listPortfolioModifyPageData)
                    {
                        foreach (AnalysisFrequencyType __frequency in __frequencyArray)
                        {
                            if (__frequency != p_analysisFrequencyType)
                            {
                                if (_dictPageCacheMap.ContainsKey(__portfolioIDs.portfolioID))
                                {
                                    _dictPageCacheMap[__portfolioIDs.portfolioID].Remove(__frequency);
                                }
                            }
                            else
                            {
                                if (_dictPageCacheMap.ContainsKey(__portfolioIDs.portfolioID))
                                {
                                    if (_dictPageCacheMap[__portfolioIDs.portfolioID].ContainsKey(__frequency))
                                    {
                                        // Keys are copied to an array first because removing from
                                        // a dictionary while enumerating its key collection
                                        // throws.
                                        foreach (var __iteratedDate in _dictPageCacheMap[__portfolioIDs.portfolioID][__frequency].Keys.ToArray())
                                        {
                                            // Start dates are compared by Ticks, the same
                                            // comparison that DateTime equality uses.
                                            if (__iteratedDate.Ticks != p_startPeriodDate.Ticks)
                                            {
                                                _dictPageCacheMap[__portfolioIDs.portfolioID][__frequency].Remove(__iteratedDate);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                };

                // There are three cases. A cached position with data on the transaction date is
                // adjusted in place. Otherwise a position entry is built from the transaction and
                // the page map is trimmed. When the portfolio has no position map yet, that map is
                // created first.
                if (_dictPositionCache.ContainsKey(p_portfolioID))
                {
                    // The date check matters because ModifyPositionPageDataCacheWithPageData only
                    // adjusts an existing entry for that date. A position without one goes down
                    // the create path instead.
                    if (_dictPositionCache[p_portfolioID].ContainsKey(p_transactionPageData.positionPageData.cusip) && _dictPositionCache[p_portfolioID][p_transactionPageData.positionPageData.cusip].dictFixedPerDateData.ContainsKey(p_transactionPageData.transactionDate))
                    {
                        PositionCache __pCache = _dictPositionCache[p_portfolioID][p_transactionPageData.positionPageData.cusip];
                        __pCache = ModifyPositionPageDataCacheWithPageData(__pCache, p_transactionValue, p_transactionType, p_transactionPageData, 0);
                        _dictPositionCache[p_portfolioID][p_transactionPageData.positionPageData.cusip] = __pCache;
                    }
                    else
                    {
                        // CreatePositionCacheData reuses the cached position when the CUSIP is
                        // known, so the new date is merged into its history rather than replacing
                        // it.
                        PositionCache __positionCacheData = CreatePositionCacheData(__CreatePositionPerDateDataDictionaryIfNull(p_transactionPageData.positionPageData), p_portfolioID, p_analysisFrequencyType, p_startPeriodDate,0);
                        // The log can index the transaction date safely, because the per-date
                        // dictionary was just set to that single date.
                        Debug.Log("Adding position: " + __positionCacheData.cusip + " | " + __positionCacheData.dictFixedPerDateData[p_transactionPageData.transactionDate].bookValue + " type " + __positionCacheData.dictFixedPerDateData[p_transactionPageData.transactionDate].positionType);
                        if (_dictPositionCache[p_portfolioID].ContainsKey(p_transactionPageData.positionPageData.cusip))
                        {
                            _dictPositionCache[p_portfolioID][p_transactionPageData.positionPageData.cusip] = __positionCacheData;
                        }
                        else
                        {
                            _dictPositionCache[p_portfolioID].Add(p_transactionPageData.positionPageData.cusip, __positionCacheData);
                        }

                        // Only the create path trims the page map. An adjustment to an existing
                        // date leaves the cached pages in place.
                        __RemovePortfolioIDsOfPageRequestCacheMapExceptForAnalysisAndFrequency();
                    }

                }
                else
                {
                    // The inner map must exist before CreatePositionCacheData runs, because that
                    // method looks the CUSIP up in it.
                    _dictPositionCache.Add(p_portfolioID, new Dictionary<string, PositionCache>());
                    PositionCache __positionCacheData = CreatePositionCacheData(__CreatePositionPerDateDataDictionaryIfNull(p_transactionPageData.positionPageData), p_portfolioID, p_analysisFrequencyType, p_startPeriodDate, 0);
                    _dictPositionCache[p_portfolioID].Add(p_transactionPageData.positionPageData.cusip, __positionCacheData);
                    __RemovePortfolioIDsOfPageRequestCacheMapExceptForAnalysisAndFrequency();
                }
            }
            else
            {
                // Closing expects the portfolio, the CUSIP and the transaction date all to be
                // cached. A missing portfolio raises an ArgumentException; a missing CUSIP or date
                // throws from the indexer.
                Debug.Log("Position is CLOSED, trying to remove " + p_cusip + " from portfolio id: " + p_portfolioID);
                if (_dictPositionCache.ContainsKey(p_portfolioID))
                {
                    PositionCache.FixedPerDateData __postionData = _dictPositionCache[p_portfolioID][p_cusip].dictFixedPerDateData[p_transactionPageData.transactionDate];
                    // A closed position keeps its entry for that date, with zero book value and
                    // gains and isClosed set. ModifyPositionPageDataCacheWithPageData reopens it
                    // if a later trade lands on the same date.
                    __postionData.bookValue = 0;
                    __postionData.cumulativeTotalGain = 0;
                    __postionData.unrealizedGain = 0;
                    __postionData.isClosed = true;
                    _dictPositionCache[p_portfolioID][p_cusip].dictFixedPerDateData[p_transactionPageData.transactionDate] = __postionData;
                }
                else
                {
                    throw new ArgumentException("Transaction portfolio does not exist in cache");
                }
            }
        }

        /// <summary>
        /// Stores ratios fetched for a strategy. Entries whose unique ID is not a cached key are
        /// ignored. The portfolio must already have an equity map, since it is indexed directly.
        /// </summary>
        public void CacheGetEquityRatios(string p_portfolioID, List<EquityRatioPaginationObject> p_listEquityRatioPageData, StrategyType p_strategyType)
        {
            for (int i = 0; i < p_listEquityRatioPageData.Count; i++)
            {
                if (_dictEquityCache[p_portfolioID].ContainsKey(p_listEquityRatioPageData[i].GetUniqueID()))
                {
                    EquityCache __equityCacheData = _dictEquityCache[p_portfolioID][p_listEquityRatioPageData[i].GetUniqueID()];
                    // This also marks the strategy as cached for the equity.
                    // HasEquityRatioForStrategy turns true once every equity of the portfolio has
                    // been marked this way.
                    __equityCacheData = ModifyEquityCacheDataWithRatioPageData(__equityCacheData, p_listEquityRatioPageData[i], p_strategyType);

                    _dictEquityCache[p_portfolioID][p_listEquityRatioPageData[i].GetUniqueID()] = __equityCacheData;
                }
            }
        }

        /// <summary>
        /// Keeps only the equities whose CUSIP is in the card list, then merges the given page data
        /// under page index 0. The portfolio must already have an equity map.
        /// </summary>
        public void CacheCommitEquitiesSelectionToPortfolio(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, List<string> p_listCardEquityCusips, List<PredefinedSecurityPaginationObject> p_listEquitiesPageData)
        {
            Debug.Log("CacheCommitEquitiesSelectionToPortfolio " + string.Format("{0} > {1} > {2} > {3}", p_portfolioID, p_startPeriodDate.ToString("yyyy-MM-dd"), p_analysisFrequencyType, 0));
            // Keys are copied before the loop because entries are removed while iterating.
            string[] __cusipKeys = _dictEquityCache[p_portfolioID].Keys.ToArray();
            for (int i = 0; i < __cusipKeys.Length; i++)
            {
                string __iteratedCusip = __cusipKeys[i];
                // Matching uses exact string equality. A card CUSIP that is not cached is not
                // created here unless it appears in p_listEquitiesPageData.
                if (p_listCardEquityCusips.FindIndex(x => x == __iteratedCusip) == -1)
                {
                    _dictEquityCache[p_portfolioID].Remove(__iteratedCusip);
                }
            }

            // Surviving equities keep their entries. The merge only adds or overwrites dates for
            // this frequency and start date.
            AddListEquityPageDataToCache(p_portfolioID, p_startPeriodDate, p_analysisFrequencyType, 0, p_listEquitiesPageData);
        }

        /// <summary>
        /// Replaces all cached groups of the portfolio. The page map is trimmed to this frequency
        /// and start date, the group map is dropped, and the groups are added again under page
        /// index 0. Groups without per-date values are averaged from the equity map, so equities
        /// should be committed before this call.
        /// </summary>
        public void CacheCommitSecurityGroupsToPortfolio(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, List<SecurityGroupPaginationObject> p_listSecurityGroupsPageData)
        {
            Debug.Log("###########CacheCommitSecurityGroupsToPortfolio " + string.Format("{0} > {1} > {2} > {3}", p_portfolioID, p_startPeriodDate.ToString("yyyy-MM-dd"), p_analysisFrequencyType, 0));

            // The portfolio must have a page map entry, because the trim indexes it directly.
            RemovePortfolioOfPageCacheMapExceptForAnalysisAndPeriod(p_portfolioID, p_analysisFrequencyType, p_startPeriodDate);

            _dictSecurityGroupCache.Remove(p_portfolioID);
            AddListSecurityGroupPageDataToCache(p_portfolioID, p_startPeriodDate, p_analysisFrequencyType, 0, p_listSecurityGroupsPageData);
        }

        /// <summary>
        /// Replaces all cached pairs of the portfolio. Unlike the group commit, this removes the
        /// current start date too, so no start date of this frequency remains and every page of it
        /// misses.
        /// </summary>
        public void CacheCommitEquityPairsToPortfolio(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, List<EquityPairPaginationObject> p_listEquityPairPageData)
        {
            Debug.Log("CacheCommitEquityPairsToPortfolio " + string.Format("{0} > {1} > {2} > {3}", p_portfolioID, p_startPeriodDate.ToString("yyyy-MM-dd"), p_analysisFrequencyType, 0));

            // Requires the portfolio and frequency to be in the page map, since both are indexed
            // directly.
            _dictPageCacheMap[p_portfolioID][p_analysisFrequencyType].Remove(p_startPeriodDate);
            RemovePortfolioOfPageCacheMapExceptForAnalysisAndPeriod(p_portfolioID, p_analysisFrequencyType, p_startPeriodDate);

            // Dropping the list first means pairs not in the new data disappear, and the new ones
            // are appended in the given order.
            _dictEquityPairCache.Remove(p_portfolioID);
            AddListEquityPairPageDataToCache(p_portfolioID, p_startPeriodDate, p_analysisFrequencyType, 0, p_listEquityPairPageData);
        }

        /// <summary>
        /// For each listed portfolio that is cached, sets isClosed. When an entry exists for
        /// p_date, it also sets that entry's cash, totals and values. Portfolios that are not
        /// cached are skipped.
        /// </summary>
        public void CacheModifyPortfolioAttributes(DateTime p_date, List<PortfolioModifyPaginationObject> p_listPortfolioModifyPageData)
        {
            Debug.Log("CacheModifyPortfolioAttributes");

            for (int i = 0; i < p_listPortfolioModifyPageData.Count; i++)
            {
                if (dictPortfolioCache.ContainsKey(p_listPortfolioModifyPageData[i].portfolioID))
                {
                    PortfolioCache __pCache = dictPortfolioCache[p_listPortfolioModifyPageData[i].portfolioID];

                    __pCache = ModifyPortfolioCacheDataWithModifyPageData(__pCache, p_listPortfolioModifyPageData[i], p_date, 0);

                    dictPortfolioCache[p_listPortfolioModifyPageData[i].portfolioID] = __pCache;
                }
            }
        }

        /// <summary>
        /// Runs the same steps as CacheModifyPortfolioAttributes; the closed state comes from each
        /// modify object's isClosed value.
        /// </summary>
        public void CacheClosePortfolio(DateTime p_date, List<PortfolioModifyPaginationObject> p_listPortfolioModifyPageData)
        {
            Debug.Log("CacheClosePortfolio");

            for (int i = 0; i < p_listPortfolioModifyPageData.Count; i++)
            {
                if (dictPortfolioCache.ContainsKey(p_listPortfolioModifyPageData[i].portfolioID))
                {
                    PortfolioCache __pCache = dictPortfolioCache[p_listPortfolioModifyPageData[i].portfolioID];

                    __pCache = ModifyPortfolioCacheDataWithModifyPageData(__pCache, p_listPortfolioModifyPageData[i], p_date, 0);

                    dictPortfolioCache[p_listPortfolioModifyPageData[i].portfolioID] = __pCache;
                }
            }
        }

        /// <summary>
        /// Empties all seven maps but keeps the dictionaries themselves, so the public portfolio
        /// map reference stays valid.
        /// </summary>
        public void Clear()
        {
            _dictPageCacheMap.Clear();
            dictPortfolioCache.Clear();
            _dictPositionCache.Clear();
            _dictEquityCache.Clear();
            _dictSecurityGroupCache.Clear();
            _dictEquityPairCache.Clear();
            _dictCompositeIndexCache.Clear();
        }

        /// <summary>
        /// Builds or extends one position entry. When the portfolio's position map already holds
        /// the CUSIP, that entry is reused and the new dates are merged into it; otherwise a fresh
        /// entry is made from the page data. Fixed values are stored per date for all frequencies,
        /// and periodic values only under the given frequency and start date. With no per-date
        /// values, the entry comes back without new dates. The caller stores the result.
        /// </summary>
        PositionCache CreatePositionCacheData(PositionPaginationObject p_positionPageData, string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            PositionCache __cacheData;
            // Requires the portfolio's inner map to exist; every caller creates it first.
            if (!_dictPositionCache[p_portfolioID].TryGetValue(p_positionPageData.cusip, out __cacheData))
            {
                __cacheData = new PositionCache
                {
                    cusip = p_positionPageData.cusip,
                    portfolioID = p_positionPageData.portfolioID,
                    creationDate = p_positionPageData.creationDate,
                    symbol = p_positionPageData.symbol,
                    dictFixedPerDateData = new Dictionary<DateTime, PositionCache.FixedPerDateData>(),
                    dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PositionCache.PeriodicPerDateData>>>()
                };
            }

            if (p_positionPageData.dictDataPerDate != null && p_positionPageData.dictDataPerDate.Count > 0)
            {
                var __cacheDictFixedPerDateData = __cacheData.dictFixedPerDateData;
                var __cacheDictPeriodicPerDateData = __cacheData.dictPeriodicPerDateData;
                // Ensures the frequency and start date levels exist before the loop writes into
                // them.
                if (__cacheDictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                {
                    if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                    {
                        __cacheDictPeriodicPerDateData[p_analysisFrequencyType].Add(p_startPeriodDate, new Dictionary<DateTime, PositionCache.PeriodicPerDateData>());
                    }
                }
                else
                {
                    __cacheDictPeriodicPerDateData.Add(p_analysisFrequencyType, new Dictionary<DateTime, Dictionary<DateTime, PositionCache.PeriodicPerDateData>>
                        {
                            { p_startPeriodDate , new Dictionary<DateTime, PositionCache.PeriodicPerDateData>() }
                        }
                    );
                }

                // The fixed part does not depend on frequency: step, book value, total and
                // unrealized gain, position type and closed flag.
                Func<PositionPaginationObject.PerDateData, PositionCache.FixedPerDateData> __ConvertPositionPageDataToCachedFixedData = (PositionPaginationObject.PerDateData p_perDateData) =>
                {
                    PositionCache.FixedPerDateData __posCacheData = new PositionCache.FixedPerDateData
                    {
                        stepInPeriod = p_perDateData.stepInPeriod,
                        bookValue = p_perDateData.bookValue,
                        cumulativeTotalGain = p_perDateData.cumulativeTotalGain,
                        unrealizedGain = p_perDateData.unrealizedGain,
                        positionType = p_perDateData.positionType,
                        isClosed = p_perDateData.isClosed
                    };
                    return __posCacheData;
                };
                // The periodic part depends on the period the page was computed for: cumulative
                // return and risk.
                Func<PositionPaginationObject.PerDateData, PositionCache.PeriodicPerDateData> __ConvertPositionPageDataToCachedPeriodicData = (PositionPaginationObject.PerDateData p_perDateData) =>
                {
                    PositionCache.PeriodicPerDateData __posCacheData = new PositionCache.PeriodicPerDateData
                    {
                        stepInPeriod = p_perDateData.stepInPeriod,
                        cumulativeReturn = p_perDateData.cumulativeReturn,
                        cumulativeRisk = p_perDateData.cumulativeRisk
                    };
                    return __posCacheData;
                };

                // A date already cached is overwritten, so the newest data wins for each date.
                // Example: with D1 and D2 cached and a page bringing D2 and D3, D1 is kept, D2 is
                // replaced and D3 is added.
                foreach (DateTime __iteratedDate in p_positionPageData.dictDataPerDate.Keys)
                {
                    PositionPaginationObject.PerDateData __iteratedData = p_positionPageData.dictDataPerDate[__iteratedDate];

                    if (!__cacheDictFixedPerDateData.ContainsKey(__iteratedDate))
                    {
                        __cacheDictFixedPerDateData.Add(__iteratedDate, __ConvertPositionPageDataToCachedFixedData(__iteratedData));
                    }
                    else
                    {
                        __cacheDictFixedPerDateData[__iteratedDate] = __ConvertPositionPageDataToCachedFixedData(__iteratedData);
                    }

                    if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].ContainsKey(__iteratedDate))
                    {
                        __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Add(__iteratedDate, __ConvertPositionPageDataToCachedPeriodicData(__iteratedData));
                    }
                    else
                    {
                        __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate] = __ConvertPositionPageDataToCachedPeriodicData(__iteratedData);
                    }
                }

                // The entry gets new outer dictionaries holding the same entries. The inner
                // per-period dictionaries remain the same objects as before.
                __cacheData.dictFixedPerDateData = new Dictionary<DateTime, PositionCache.FixedPerDateData>(__cacheDictFixedPerDateData);
                __cacheData.dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PositionCache.PeriodicPerDateData>>>(__cacheDictPeriodicPerDateData);
            }

            return __cacheData;
        }

        /// <summary>
        /// Merges composite index values keyed by index code. Indices have periodic values only,
        /// filed under the given frequency and start date. A null or empty list changes nothing,
        /// not even the portfolio key.
        /// </summary>
        void AddListCompositeIndexPageDataToCache(string p_portfolioID, DateTime p_startPeriodDate, AnalysisFrequencyType p_analysisFrequencyType, int p_pageIndex, List<CompositeIndexPaginationObject> p_listCompositeIndexPageData)
        {
            if (p_listCompositeIndexPageData == null || p_listCompositeIndexPageData.Count <= 0)
            {
                return;
            }

            if (!_dictCompositeIndexCache.ContainsKey(p_portfolioID))
            {
                _dictCompositeIndexCache.Add(p_portfolioID, new Dictionary<string, CompositeIndexCache>());
            }

            for (int i = 0; i < p_listCompositeIndexPageData.Count; i++)
            {
                CompositeIndexPaginationObject __pageData = p_listCompositeIndexPageData[i];

                CompositeIndexCache __cacheData;
                // An existing index entry is reused, so values from other periods stay in it.
                if (!_dictCompositeIndexCache[p_portfolioID].TryGetValue(__pageData.code, out __cacheData))
                {
                    __cacheData = new CompositeIndexCache
                    {
                        code = __pageData.code,
                        dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, CompositeIndexCache.PeriodicPerDateData>>>()
                    };
                }

                if (__pageData.dictDataPerDate != null && __pageData.dictDataPerDate.Count > 0)
                {
                    var __cacheDictPeriodicPerDateData = __cacheData.dictPeriodicPerDateData;
                    if (__cacheDictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                    {
                        if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType].Add(p_startPeriodDate, new Dictionary<DateTime, CompositeIndexCache.PeriodicPerDateData>());
                        }
                    }
                    else
                    {
                        __cacheDictPeriodicPerDateData.Add(p_analysisFrequencyType, new Dictionary<DateTime, Dictionary<DateTime, CompositeIndexCache.PeriodicPerDateData>>
                        {
                            {p_startPeriodDate , new Dictionary<DateTime, CompositeIndexCache.PeriodicPerDateData>()}
                        }
                        );
                    }

                    Func<CompositeIndexPaginationObject.PerDateData, CompositeIndexCache.PeriodicPerDateData> __ConvertCompositeIndexPageDataToCachedPeriodicData = (CompositeIndexPaginationObject.PerDateData p_perDateData) =>
                    {
                        CompositeIndexCache.PeriodicPerDateData __ciCacheData = new CompositeIndexCache.PeriodicPerDateData
                        {
                            stepInPeriod = p_perDateData.stepInPeriod,
                            averagePeriodicReturn = p_perDateData.averagePeriodicReturn,
                            cumulativeReturn = p_perDateData.cumulativeReturn,
                            cumulativeRisk = p_perDateData.cumulativeRisk,
                            gain = p_perDateData.gain,
                            sharpeRatio = p_perDateData.sharpeRatio,
                        };

                        return __ciCacheData;
                    };

                    foreach (DateTime __iteratedDate in __pageData.dictDataPerDate.Keys)
                    {
                        CompositeIndexPaginationObject.PerDateData __iteratedData = __pageData.dictDataPerDate[__iteratedDate];

                        // A date already present for this period is overwritten, and new dates are
                        // added.
                        if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].ContainsKey(__iteratedDate))
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Add(__iteratedDate, __ConvertCompositeIndexPageDataToCachedPeriodicData(__iteratedData));
                        }
                        else
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate] = __ConvertCompositeIndexPageDataToCachedPeriodicData(__iteratedData);
                        }
                    }

                    __cacheData.dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, CompositeIndexCache.PeriodicPerDateData>>>(__cacheDictPeriodicPerDateData);
                }

                // The entry is written back each time. This also stores a new index that came
                // without per-date values.
                _dictCompositeIndexCache[p_portfolioID][__pageData.code] = __cacheData;
            }
        }

        /// <summary>
        /// Merges equity pairs into the portfolio's list. A pair is identified by its two CUSIPs,
        /// regardless of which is the predicted and which is the predictor.
        /// </summary>
        void AddListEquityPairPageDataToCache(string p_portfolioID, DateTime p_startPeriodDate, AnalysisFrequencyType p_analysisFrequencyType, int p_pageIndex, List<EquityPairPaginationObject> p_listEquityPairPageData)
        {
            if (p_listEquityPairPageData == null || p_listEquityPairPageData.Count <= 0)
            {
                return;
            }

            if (!_dictEquityPairCache.ContainsKey(p_portfolioID))
            {
                _dictEquityPairCache.Add(p_portfolioID, new List<EquityPairCache>());
            }

            for (int i = 0; i < p_listEquityPairPageData.Count; i++)
            {
                EquityPairPaginationObject __pageData = p_listEquityPairPageData[i];

                EquityPairCache __cacheData;
                int __index = -1;

                // Linear search: the page's predicted CUSIP must equal either CUSIP of a cached
                // pair, and so must its predictor. Example: a page pair with predicted A and
                // predictor B matches a cached pair with predicted B and predictor A.
                for (int j = 0; j < _dictEquityPairCache[p_portfolioID].Count; j++)
                {
                    if (__pageData.predictedEquityCUSIP == _dictEquityPairCache[p_portfolioID][j].predictedEquityCusip || __pageData.predictedEquityCUSIP == _dictEquityPairCache[p_portfolioID][j].predictorEquityCusip)
                    {
                        if (__pageData.predictorEquityCUSIP == _dictEquityPairCache[p_portfolioID][j].predictedEquityCusip || __pageData.predictorEquityCUSIP == _dictEquityPairCache[p_portfolioID][j].predictorEquityCusip)
                        {
                            __index = j;
                            break;
                        }
                    }
                }


                // An existing pair keeps its stored reliability and rSquared; only a new pair
                // takes them from the page. A new pair is appended, and its index is remembered
                // for the write-back below.
                if (__index != -1)
                {
                    __cacheData = _dictEquityPairCache[p_portfolioID][__index];
                }
                else
                {
                    __cacheData = new EquityPairCache
                    {
                        predictedEquityCusip = __pageData.predictedEquityCUSIP,
                        predictorEquityCusip = __pageData.predictorEquityCUSIP,
                        reliability = __pageData.reliability,
                        rSquared = __pageData.rSquared,
                        dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, EquityPairCache.PeriodicPerDateData>>>()
                    };
                    _dictEquityPairCache[p_portfolioID].Add(__cacheData);
                    __index = (_dictEquityPairCache[p_portfolioID].Count - 1);


                }

                if (__pageData.dictDataPerDate != null && __pageData.dictDataPerDate.Count > 0)
                {
                    var __cacheDictPeriodicPerDateData = __cacheData.dictPeriodicPerDateData;
                    if (__cacheDictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                    {
                        if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType].Add(p_startPeriodDate, new Dictionary<DateTime, EquityPairCache.PeriodicPerDateData>());
                        }
                    }
                    else
                    {
                        __cacheDictPeriodicPerDateData.Add(p_analysisFrequencyType, new Dictionary<DateTime, Dictionary<DateTime, EquityPairCache.PeriodicPerDateData>>
                        {
                            {p_startPeriodDate , new Dictionary<DateTime, EquityPairCache.PeriodicPerDateData>()}
                        }
                        );
                    }

                    Func<EquityPairPaginationObject.PerDateData, EquityPairCache.PeriodicPerDateData> __ConvertEquityPairPageDataToCachedPeriodicData = (EquityPairPaginationObject.PerDateData p_perDateData) =>
                    {
                        EquityPairCache.PeriodicPerDateData __epCacheData = new EquityPairCache.PeriodicPerDateData
                        {
                            stepInPeriod = p_perDateData.stepInPeriod,
                            sigmaVariance = p_perDateData.sigmaVariance
                        };

                        return __epCacheData;
                    };

                    // Only step and sigma variance are kept per date. Dates already cached for
                    // this period are overwritten, and new ones are added.
                    foreach (DateTime __iteratedDate in __pageData.dictDataPerDate.Keys)
                    {
                        EquityPairPaginationObject.PerDateData __iteratedData = __pageData.dictDataPerDate[__iteratedDate];

                        if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].ContainsKey(__iteratedDate))
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Add(__iteratedDate, __ConvertEquityPairPageDataToCachedPeriodicData(__iteratedData));
                        }
                        else
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate] = __ConvertEquityPairPageDataToCachedPeriodicData(__iteratedData);
                        }
                    }

                    __cacheData.dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, EquityPairCache.PeriodicPerDateData>>>(__cacheDictPeriodicPerDateData);
                }

                // Writes the entry back at the index found or appended above.
                _dictEquityPairCache[p_portfolioID][__index] = __cacheData;
            }
        }

        /// <summary>
        /// Merges security groups keyed by CUSIP. When a group arrives with per-date values, they
        /// are stored directly. When it arrives without them, values are derived by averaging its
        /// member equities cached for the same portfolio, frequency and start date.
        /// </summary>
        void AddListSecurityGroupPageDataToCache(string p_portfolioID, DateTime p_startPeriodDate, AnalysisFrequencyType p_analysisFrequencyType, int p_pageIndex, List<SecurityGroupPaginationObject> p_listSecurityGroupPageData)
        {
            if (p_listSecurityGroupPageData == null || p_listSecurityGroupPageData.Count <= 0)
            {
                return;
            }

            if (!_dictSecurityGroupCache.ContainsKey(p_portfolioID))
            {
                _dictSecurityGroupCache.Add(p_portfolioID, new Dictionary<string, SecurityGroupCache>());
            }

            for (int i = 0; i < p_listSecurityGroupPageData.Count; i++)
            {
                SecurityGroupPaginationObject __pageData = p_listSecurityGroupPageData[i];

                SecurityGroupCache __cacheData;
                // An existing group keeps its stored ratios, group number, creation date and
                // member list; only per-date values are merged.
                if (!_dictSecurityGroupCache[p_portfolioID].TryGetValue(__pageData.cusip, out __cacheData))
                {
                    __cacheData = new SecurityGroupCache
                    {
                        cusip = __pageData.cusip,
                        groupNumber = __pageData.groupNumber,
                        creationDate = __pageData.creationDate,
                        slope = __pageData.slope,
                        correlation = __pageData.correlation,
                        bookToMarket = __pageData.bookToMarket,
                        earningsToPrice = __pageData.earningsToPrice,
                        accrual = __pageData.accrual,
                        listSecurityCusips = new List<string>(__pageData.listSecurityCUSIPs),
                        dictFixedPerDateData = new Dictionary<DateTime, SecurityGroupCache.FixedPerDateData>(),
                        dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, SecurityGroupCache.PeriodicPerDateData>>> ()
                    };
                }

                // Shared by both branches below. It merges a date-keyed set of security values
                // into the group's fixed map, which spans all frequencies, and into its periodic
                // map for this frequency and start date, overwriting dates already present.
                Action<Dictionary<DateTime, SecurityPaginationObject.PerDateData>> __SaveSecurityGroupPerDateDictFromSecurityGroupPageData = (Dictionary<DateTime, SecurityPaginationObject.PerDateData> p_dictPerDateData) =>
                 {
                     var __cacheDictFixedPerDateData = __cacheData.dictFixedPerDateData;
                     var __cacheDictPeriodicPerDateData = __cacheData.dictPeriodicPerDateData;
                     if (__cacheDictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                     {
                         if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                         {
                             __cacheDictPeriodicPerDateData[p_analysisFrequencyType].Add(p_startPeriodDate, new Dictionary<DateTime, SecurityGroupCache.PeriodicPerDateData>());
                         }
                     }
                     else
                     {
                         __cacheDictPeriodicPerDateData.Add(p_analysisFrequencyType, new Dictionary<DateTime, Dictionary<DateTime, SecurityGroupCache.PeriodicPerDateData>>
                        {
                            { p_startPeriodDate , new Dictionary<DateTime, SecurityGroupCache.PeriodicPerDateData>() }
                        }
                         );
                     }

                     Func<SecurityPaginationObject.PerDateData, SecurityGroupCache.FixedPerDateData> __ConvertSecurityGroupPageDataToCachedFixedData = (SecurityPaginationObject.PerDateData p_perDateData) =>
                     {
                         SecurityGroupCache.FixedPerDateData __eqCacheData = new SecurityGroupCache.FixedPerDateData
                         {
                             stepInPeriod = p_perDateData.stepInPeriod,
                             adjustedPrice = p_perDateData.adjustedPrice,
                             bookValue = p_perDateData.bookValue,
                             closePrice = p_perDateData.closePrice,
                             marketCap = p_perDateData.marketCap,
                             sharesOutstanding = p_perDateData.sharesOutstanding,
                             totalAssets = p_perDateData.totalAssets,
                             totalEarnings = p_perDateData.totalEarnings
                         };
                         return __eqCacheData;
                     };
                     Func<SecurityPaginationObject.PerDateData, SecurityGroupCache.PeriodicPerDateData> __ConvertEquityPageDataToCachedPeriodicData = (SecurityPaginationObject.PerDateData p_perDateData) =>
                     {
                         SecurityGroupCache.PeriodicPerDateData __eqCacheData = new SecurityGroupCache.PeriodicPerDateData
                         {
                             stepInPeriod = p_perDateData.stepInPeriod,
                             cumulativeReturn = p_perDateData.cumulativeReturn,
                             cumulativeRisk = p_perDateData.cumulativeRisk
                         };
                         return __eqCacheData;
                     };

                     foreach (DateTime __iteratedDate in p_dictPerDateData.Keys)
                     {
                         SecurityPaginationObject.PerDateData __iteratedData = p_dictPerDateData[__iteratedDate];

                         if (!__cacheDictFixedPerDateData.ContainsKey(__iteratedDate))
                         {
                             __cacheDictFixedPerDateData.Add(__iteratedDate, __ConvertSecurityGroupPageDataToCachedFixedData(__iteratedData));
                         }
                         else
                         {
                             __cacheDictFixedPerDateData[__iteratedDate] = __ConvertSecurityGroupPageDataToCachedFixedData(__iteratedData);
                         }

                         if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].ContainsKey(__iteratedDate))
                         {
                             __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Add(__iteratedDate, __ConvertEquityPageDataToCachedPeriodicData(__iteratedData));
                         }
                         else
                         {
                             __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate] = __ConvertEquityPageDataToCachedPeriodicData(__iteratedData);
                         }
                     }

                     __cacheData.dictFixedPerDateData = new Dictionary<DateTime, SecurityGroupCache.FixedPerDateData>(__cacheDictFixedPerDateData);
                     __cacheData.dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, SecurityGroupCache.PeriodicPerDateData>>>(__cacheDictPeriodicPerDateData);
                 };

                if (__pageData.dictDataPerDate != null && __pageData.dictDataPerDate.Count > 0)
                {
                    __SaveSecurityGroupPerDateDictFromSecurityGroupPageData(__pageData.dictDataPerDate);
                }
                else
                {
                    // Derives values from the members. For each date after the group's creation
                    // date, it sums each member equity's fixed values, then adds periodic
                    // cumulative return and risk on those same dates, then divides every sum by
                    // the number of member CUSIPs.
                    Dictionary<DateTime, SecurityPaginationObject.PerDateData> __calculatedDictData = new Dictionary<DateTime, SecurityPaginationObject.PerDateData>();
                    // With no equity map for the portfolio, the derived set stays empty and
                    // nothing is merged, but the group is still stored below.
                    if (_dictEquityCache.ContainsKey(p_portfolioID))
                    {
                        for (int j = 0; j < __cacheData.listSecurityCusips.Count; j++)
                        {
                            // Members that are not in the equity cache add nothing to the sums.
                            if (_dictEquityCache[p_portfolioID].ContainsKey(__cacheData.listSecurityCusips[j]))
                            {
                                EquityCache __eqCacheData = _dictEquityCache[p_portfolioID][__cacheData.listSecurityCusips[j]];

                                foreach (DateTime __iteratedDate in __eqCacheData.dictFixedPerDateData.Keys)
                                {
                                    // The comparison is strict, so the creation date itself is
                                    // excluded and only later dates count.
                                    if (__cacheData.creationDate.Ticks < __iteratedDate.Ticks)
                                    {
                                        if (!__calculatedDictData.TryGetValue(__iteratedDate, out SecurityPaginationObject.PerDateData __sgPerDateData))
                                        {
                                            __sgPerDateData = new SecurityPaginationObject.PerDateData
                                            {
                                                stepInPeriod = 0,
                                                asOfDate = __iteratedDate,
                                                adjustedPrice = 0,
                                                bookValue = 0,
                                                closePrice = 0,
                                                cumulativeReturn = 0,
                                                cumulativeRisk = 0,
                                                marketCap = 0,
                                                sharesOutstanding = 0,
                                                totalAssets = 0,
                                                totalEarnings = 0
                                            };
                                            __calculatedDictData.Add(__iteratedDate, __sgPerDateData);
                                        }

                                        var __iteratedFixedData = __eqCacheData.dictFixedPerDateData[__iteratedDate];
                                        // stepInPeriod is assigned, not summed, so it ends up as
                                        // the value of the last member seen for that date.
                                        __sgPerDateData.stepInPeriod = __iteratedFixedData.stepInPeriod;
                                        __sgPerDateData.adjustedPrice += __iteratedFixedData.adjustedPrice;
                                        __sgPerDateData.bookValue += __iteratedFixedData.bookValue;
                                        __sgPerDateData.closePrice += __iteratedFixedData.closePrice;
                                        __sgPerDateData.marketCap += __iteratedFixedData.marketCap;
                                        __sgPerDateData.sharesOutstanding += __iteratedFixedData.sharesOutstanding;
                                        __sgPerDateData.totalAssets += __iteratedFixedData.totalAssets;
                                        __sgPerDateData.totalEarnings += __iteratedFixedData.totalEarnings;

                                        __calculatedDictData[__iteratedDate] = __sgPerDateData;
                                    }
                                }

                                // Requires each cached member to have periodic values for this
                                // frequency and start date; the indexer throws otherwise. Periodic
                                // values are added only on dates that the fixed pass already
                                // created.
                                foreach (DateTime __iteratedDate in __eqCacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Keys)
                                {
                                    if (__cacheData.creationDate.Ticks < __iteratedDate.Ticks && __calculatedDictData.TryGetValue(__iteratedDate, out SecurityPaginationObject.PerDateData __sgPerDateData))
                                    {
                                        var __iteratedPeriodicData = __eqCacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate];
                                        __sgPerDateData.cumulativeReturn += __iteratedPeriodicData.cumulativeReturn;
                                        __sgPerDateData.cumulativeRisk += __iteratedPeriodicData.cumulativeRisk;

                                        __calculatedDictData[__iteratedDate] = __sgPerDateData;
                                    }
                                }

                            }
                        }

                        // Example: members with close prices 10 and 20 on a date sum to 30 and
                        // become 15. The keys are copied to an array first so entries can be
                        // reassigned inside the loop.
                        DateTime[] __dateArray = __calculatedDictData.Keys.ToArray();
                        for (int j = 0; j < __dateArray.Length; j++)
                        {
                            SecurityPaginationObject.PerDateData __iteratedStepSGPerDateData = __calculatedDictData[__dateArray[j]];
                            __iteratedStepSGPerDateData.adjustedPrice /= __cacheData.listSecurityCusips.Count;
                            __iteratedStepSGPerDateData.bookValue /= __cacheData.listSecurityCusips.Count;
                            __iteratedStepSGPerDateData.closePrice /= __cacheData.listSecurityCusips.Count;
                            __iteratedStepSGPerDateData.cumulativeReturn /= __cacheData.listSecurityCusips.Count;
                            __iteratedStepSGPerDateData.cumulativeRisk /= __cacheData.listSecurityCusips.Count;
                            __iteratedStepSGPerDateData.marketCap /= __cacheData.listSecurityCusips.Count;
                            __iteratedStepSGPerDateData.sharesOutstanding /= __cacheData.listSecurityCusips.Count;
                            __iteratedStepSGPerDateData.totalAssets /= __cacheData.listSecurityCusips.Count;
                            __iteratedStepSGPerDateData.totalEarnings /= __cacheData.listSecurityCusips.Count;
                            __calculatedDictData[__dateArray[j]] = __iteratedStepSGPerDateData;
                        }
                    }

                    // The derived set goes through the same merge as server-sent values, so it
                    // overwrites earlier values on the same dates.
                    __SaveSecurityGroupPerDateDictFromSecurityGroupPageData(__calculatedDictData);
                }

                // The group is stored whether or not any values were merged.
                _dictSecurityGroupCache[p_portfolioID][__pageData.cusip] = __cacheData;
            }
        }

        /// <summary>
        /// Merges equities keyed by CUSIP. A new entry is created only when the page item has a
        /// security type. New entries start with AD_HOC and PAIRS_TRADING flagged as cached and
        /// MOMENTUM, VALUE_INVESTING and ACCRUAL not cached. An existing entry keeps its metadata,
        /// ratios and flags; only its per-date values are merged.
        /// </summary>
        void AddListEquityPageDataToCache(string p_portfolioID, DateTime p_startPeriodDate, AnalysisFrequencyType p_analysisFrequencyType, int p_pageIndex, List<PredefinedSecurityPaginationObject> p_listEquityPageData)
        {
            if (p_listEquityPageData == null || p_listEquityPageData.Count <= 0)
            {
                return;
            }

            if (!_dictEquityCache.ContainsKey(p_portfolioID))
            {
                _dictEquityCache.Add(p_portfolioID, new Dictionary<string, EquityCache>());
            }

            for (int i = 0; i < p_listEquityPageData.Count; i++)
            {
                PredefinedSecurityPaginationObject __pageData = p_listEquityPageData[i];

                EquityCache __cacheData;
                if (!_dictEquityCache[p_portfolioID].TryGetValue(__pageData.cusip, out __cacheData) && __pageData.securityType != null)
                {
                    __cacheData = new EquityCache
                    {
                        cusip = __pageData.cusip,
                        symbol = __pageData.symbol,
                        companyName = __pageData.companyName,
                        sector = __pageData.sector,
                        region = __pageData.region,
                        securityColorHex = __pageData.securityColorHex,
                        latestMarketCap = __pageData.latestMarketCap,
                        slope = __pageData.slope,
                        correlation = __pageData.correlation,
                        bookToMarket = __pageData.bookToMarket,
                        earningsToPrice = __pageData.earningsToPrice,
                        accrual = __pageData.accrual,
                        securityType = __pageData.securityType,
                        marketType = __pageData.marketType,
                        dictCachedEquityRatios =  new Dictionary<StrategyType, bool>(),
                        dictFixedPerDateData = new Dictionary<DateTime, EquityCache.FixedPerDateData>(),
                        dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, EquityCache.PeriodicPerDateData>>>()
                    };

                    __cacheData.dictCachedEquityRatios.Add(StrategyType.AD_HOC, true);
                    __cacheData.dictCachedEquityRatios.Add(StrategyType.MOMENTUM, false);
                    __cacheData.dictCachedEquityRatios.Add(StrategyType.PAIRS_TRADING, true);
                    __cacheData.dictCachedEquityRatios.Add(StrategyType.VALUE_INVESTING, false);
                    __cacheData.dictCachedEquityRatios.Add(StrategyType.ACCRUAL , false);
                }

                // An entry without a fixed map is skipped and not stored.
                if (__cacheData.dictFixedPerDateData == null)
                {
                    continue;
                }

                if (__pageData.dictDataPerDate != null && __pageData.dictDataPerDate.Count > 0)
                {
                    var __cacheDictFixedPerDateData = __cacheData.dictFixedPerDateData;
                    var __cacheDictPeriodicPerDateData = __cacheData.dictPeriodicPerDateData;
                    if (__cacheDictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                    {
                        if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType].Add(p_startPeriodDate, new Dictionary<DateTime, EquityCache.PeriodicPerDateData>());
                        }
                    }
                    else
                    {
                        __cacheDictPeriodicPerDateData.Add(p_analysisFrequencyType, new Dictionary<DateTime, Dictionary<DateTime, EquityCache.PeriodicPerDateData>>
                        {
                            { p_startPeriodDate , new Dictionary<DateTime, EquityCache.PeriodicPerDateData>() }
                        }
                        );
                    }

                    Func<SecurityPaginationObject.PerDateData, EquityCache.FixedPerDateData> __ConvertEquityPageDataToCachedFixedData = (SecurityPaginationObject.PerDateData p_perDateData) =>
                    {
                        EquityCache.FixedPerDateData __eqCacheData = new EquityCache.FixedPerDateData
                        {
                            stepInPeriod = p_perDateData.stepInPeriod,
                            adjustedPrice = p_perDateData.adjustedPrice,
                            bookValue = p_perDateData.bookValue,
                            closePrice = p_perDateData.closePrice,
                            marketCap = p_perDateData.marketCap,
                            sharesOutstanding = p_perDateData.sharesOutstanding,
                            totalAssets = p_perDateData.totalAssets,
                            totalEarnings = p_perDateData.totalEarnings
                        };
                        return __eqCacheData;
                    };
                    Func<SecurityPaginationObject.PerDateData, EquityCache.PeriodicPerDateData> __ConvertEquityPageDataToCachedPeriodicData = (SecurityPaginationObject.PerDateData p_perDateData) =>
                    {
                        EquityCache.PeriodicPerDateData __eqCacheData = new EquityCache.PeriodicPerDateData
                        {
                            stepInPeriod = p_perDateData.stepInPeriod,
                            cumulativeReturn = p_perDateData.cumulativeReturn,
                            cumulativeRisk = p_perDateData.cumulativeRisk,
                        };
                        return __eqCacheData;
                    };

                    // Uses the same merge rule as positions. Fixed prices and fundamentals are
                    // stored per date across frequencies, and cumulative return and risk under
                    // this frequency and start date, with newer values overwriting older ones.
                    foreach (DateTime __iteratedDate in __pageData.dictDataPerDate.Keys)
                    {
                        SecurityPaginationObject.PerDateData __iteratedData = __pageData.dictDataPerDate[__iteratedDate];

                        if (!__cacheDictFixedPerDateData.ContainsKey(__iteratedDate))
                        {
                            __cacheDictFixedPerDateData.Add(__iteratedDate, __ConvertEquityPageDataToCachedFixedData(__iteratedData));
                        }
                        else
                        {
                            __cacheDictFixedPerDateData[__iteratedDate] = __ConvertEquityPageDataToCachedFixedData(__iteratedData);
                        }

                        if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].ContainsKey(__iteratedDate))
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Add(__iteratedDate, __ConvertEquityPageDataToCachedPeriodicData(__iteratedData));
                        }
                        else
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate] = __ConvertEquityPageDataToCachedPeriodicData(__iteratedData);
                        }
                    }

                    __cacheData.dictFixedPerDateData = new Dictionary<DateTime, EquityCache.FixedPerDateData>(__cacheDictFixedPerDateData);
                    __cacheData.dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, EquityCache.PeriodicPerDateData>>>(__cacheDictPeriodicPerDateData);
                }

                _dictEquityCache[p_portfolioID][__pageData.cusip] = __cacheData;
            }
        }

        /// <summary>
        /// Merges positions through CreatePositionCacheData, creating the portfolio's position map
        /// when it is missing. A null or empty list returns before the map is created.
        /// </summary>
        void AddListPositionPageDataToCache(string p_portfolioID, DateTime p_startPeriodDate, AnalysisFrequencyType p_analysisFrequencyType, int p_pageIndex, List<PositionPaginationObject> p_listPositionPageData)
        {
            if (p_listPositionPageData == null || p_listPositionPageData.Count <= 0)
            {
                return;
            }

            if (!_dictPositionCache.ContainsKey(p_portfolioID))
            {
                _dictPositionCache.Add(p_portfolioID, new Dictionary<string, PositionCache>());
            }

            for (int i = 0; i < p_listPositionPageData.Count; i++)
            {
                PositionPaginationObject __pageData = p_listPositionPageData[i];

                if (_dictPositionCache[__pageData.portfolioID].ContainsKey(__pageData.cusip))
                {
                    _dictPositionCache[__pageData.portfolioID][__pageData.cusip] = CreatePositionCacheData(__pageData, p_portfolioID, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex);
                }
                else
                {
                    _dictPositionCache[p_portfolioID].Add(__pageData.cusip, CreatePositionCacheData(__pageData, p_portfolioID, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                }
            }
        }

        /// <summary>
        /// Merges portfolio page objects and, recursively, the child page data each one carries,
        /// all under the same frequency, start date and page index. A new portfolio is put into the
        /// map before its values are merged, so the recursion and later lookups find it.
        /// </summary>
        void AddListPortfolioPageDataToCache(DateTime p_startPeriodDate, AnalysisFrequencyType p_analysisFrequencyType, int p_pageIndex, List<PortfolioPaginationObject> p_listPortfolioPageData)
        {
            if (p_listPortfolioPageData == null || p_listPortfolioPageData.Count <= 0)
            {
                return;
            }

            for (int i = 0; i < p_listPortfolioPageData.Count; i++)
            {
                PortfolioPaginationObject __pageData = p_listPortfolioPageData[i];

                PortfolioCache __cacheData;
                if (!dictPortfolioCache.TryGetValue(__pageData.portfolioID, out __cacheData))
                {
                    __cacheData = new PortfolioCache
                    {
                        portfolioID = __pageData.portfolioID,
                        parentPortfolioID = __pageData.parentPortfolioID,
                        tradedFlag = __pageData.tradedFlag,
                        isAutomatic = __pageData.isAutomatic,
                        isClosed = __pageData.isClosed,
                        inceptionDate = __pageData.inceptionDate,
                        analysisStartDate = __pageData.analysisStartDate,
                        analysisEndDate = __pageData.analysisEndDate,
                        tradingStartDate = __pageData.tradingStartDate,
                        tradingEndDate = __pageData.tradingEndDate,
                        asOfDate = __pageData.asOfDate,
                        portfolioType = __pageData.portfolioType,
                        investmentStrategy = __pageData.investmentStrategy,
                        dictPeriodicChildPortfolioIDs = new Dictionary<AnalysisFrequencyType, Dictionary<int, List<string>>>(),
                        dictFixedPerDateData = new Dictionary<DateTime, PortfolioCache.FixedPerDateData>(),
                        dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PortfolioCache.PeriodicPerDateData>>>()
                    };
                    dictPortfolioCache.Add(__pageData.portfolioID, __cacheData);
                }

                // showAsSub is refreshed on every merge, and the portfolio amounts map is replaced
                // whenever the page sends one. All other metadata is set only when the entry is
                // created.
                __cacheData.showAsSub = __pageData.showAsSub;
                if (__pageData.dictPortfoliosAmount != null)
                {
                    __cacheData.dictPortfoliosAmount = new Dictionary<StrategyType, int>(__pageData.dictPortfoliosAmount);
                }
                // Child IDs are stored per frequency and page index, and a later page for the same
                // keys replaces the list. A null list leaves the existing IDs as they are.
                if (__pageData.listChildPortfoliosID != null)
                {
                    var __cacheDictChildPortfolioIDs = __cacheData.dictPeriodicChildPortfolioIDs;
                    if (__cacheDictChildPortfolioIDs.ContainsKey(p_analysisFrequencyType))
                    {
                        if (__cacheDictChildPortfolioIDs[p_analysisFrequencyType].ContainsKey(p_pageIndex))
                        {
                            __cacheDictChildPortfolioIDs[p_analysisFrequencyType][p_pageIndex] = new List<string>(__pageData.listChildPortfoliosID);
                        }
                        else
                        {
                            // When the page index or frequency is new, the page object's own list
                            // is stored; the replacement path stores a copy.
                            __cacheDictChildPortfolioIDs[p_analysisFrequencyType].Add(p_pageIndex, __pageData.listChildPortfoliosID);
                        }
                    }
                    else
                    {
                        __cacheDictChildPortfolioIDs.Add(p_analysisFrequencyType, new Dictionary<int, List<string>>
                        {
                            { p_pageIndex , __pageData.listChildPortfoliosID }
                        });
                    }

                    __cacheData.dictPeriodicChildPortfolioIDs = __cacheDictChildPortfolioIDs;
                }
                // The fixed part holds cash, book and market value, sub-portfolio number and long
                // and short totals per date. The periodic part holds returns, risk, gains, alpha,
                // beta and the Sharpe ratio under this frequency and start date.
                if (__pageData.dictDataPerDate != null && __pageData.dictDataPerDate.Count > 0)
                {
                    var __cacheDictFixedPerDateData = __cacheData.dictFixedPerDateData;
                    var __cacheDictPeriodicPerDateData = __cacheData.dictPeriodicPerDateData;
                    if (__cacheDictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                    {
                        if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType].Add(p_startPeriodDate, new Dictionary<DateTime, PortfolioCache.PeriodicPerDateData>());
                        }
                    }
                    else
                    {
                        __cacheDictPeriodicPerDateData.Add(p_analysisFrequencyType, new Dictionary<DateTime, Dictionary<DateTime, PortfolioCache.PeriodicPerDateData>>
                        {
                            { p_startPeriodDate , new Dictionary<DateTime, PortfolioCache.PeriodicPerDateData>() }
                        }
                        );
                    }

                    Func<PortfolioPaginationObject.PerDateData, PortfolioCache.FixedPerDateData> __ConvertPortfolioPageDataToCachedFixedData = (PortfolioPaginationObject.PerDateData p_perDateData) =>
                    {
                        PortfolioCache.FixedPerDateData __pCacheData = new PortfolioCache.FixedPerDateData
                        {
                            bookValue = p_perDateData.bookValue,
                            currentCash = p_perDateData.currentCash,
                            initialCash = p_perDateData.initialCash,
                            marketValue = p_perDateData.marketValue,
                            stepInPeriod = p_perDateData.stepInPeriod,
                            subPortfolioNumber = p_perDateData.subPortfolioNumber,
                            totalLong = p_perDateData.totalLong,
                            totalShort = p_perDateData.totalShort,
                            unallocatedCash = p_perDateData.unallocatedCash
                        };

                        return __pCacheData;
                    };
                    Func<PortfolioPaginationObject.PerDateData, PortfolioCache.PeriodicPerDateData> __ConvertPortfolioPageDataToCachedPeriodicData = (PortfolioPaginationObject.PerDateData p_perDateData) =>
                    {
                        PortfolioCache.PeriodicPerDateData __pCacheData = new PortfolioCache.PeriodicPerDateData
                        {
                            alpha = p_perDateData.alpha,
                            averagePeriodicReturns = p_perDateData.averagePeriodicReturns,
                            beta = p_perDateData.beta,
                            periodicTotalGains = p_perDateData.periodicTotalGains,
                            realizedGains = p_perDateData.realizedGains,
                            totalGains = p_perDateData.totalGains,
                            unrealizedGains = p_perDateData.unrealizedGains,
                            cumulativeReturn = p_perDateData.cumulativeReturn,
                            cumulativeRisk = p_perDateData.cumulativeRisk,
                            periodicReturn = p_perDateData.periodReturn,
                            sharpeRatio = p_perDateData.sharpeRatio,
                            stepInPeriod = p_perDateData.stepInPeriod
                        };

                        return __pCacheData;
                    };

                    foreach (DateTime __iteratedDate in __pageData.dictDataPerDate.Keys)
                    {
                        PortfolioPaginationObject.PerDateData __iteratedData = __pageData.dictDataPerDate[__iteratedDate];

                        if (!__cacheDictFixedPerDateData.ContainsKey(__iteratedDate))
                        {
                            __cacheDictFixedPerDateData.Add(__iteratedDate, __ConvertPortfolioPageDataToCachedFixedData(__iteratedData));
                        }
                        else
                        {
                            __cacheDictFixedPerDateData[__iteratedDate] = __ConvertPortfolioPageDataToCachedFixedData(__iteratedData);
                        }

                        if (!__cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].ContainsKey(__iteratedDate))
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Add(__iteratedDate, __ConvertPortfolioPageDataToCachedPeriodicData(__iteratedData));
                        }
                        else
                        {
                            __cacheDictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate] = __ConvertPortfolioPageDataToCachedPeriodicData(__iteratedData);
                        }
                    }

                    __cacheData.dictFixedPerDateData = new Dictionary<DateTime, PortfolioCache.FixedPerDateData>(__cacheDictFixedPerDateData);
                    __cacheData.dictPeriodicPerDateData = new Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PortfolioCache.PeriodicPerDateData>>>(__cacheDictPeriodicPerDateData);

                    // Reassigned by ID; it is the same entry obtained or added above.
                    dictPortfolioCache[__pageData.portfolioID] = __cacheData;
                }

                // Recursion ends at a portfolio with no child page data, because the method
                // returns on a null or empty list.
                AddListPortfolioPageDataToCache(p_startPeriodDate, p_analysisFrequencyType, p_pageIndex, __pageData.listChildPortfoliosPageData);
            }
        }


        /// <summary>
        /// Copies only the ratio fields that belong to the strategy, then flags the strategy as
        /// cached, even for strategies that have no ratio fields.
        /// </summary>
        EquityCache ModifyEquityCacheDataWithRatioPageData(EquityCache p_source, EquityRatioPaginationObject p_equityRatioPageData, StrategyType p_strategyType)
        {
            EquityCache __cacheData = p_source;

            switch (p_strategyType)
            {
                case StrategyType.MOMENTUM:
                    __cacheData.slope = p_equityRatioPageData.slope;
                    __cacheData.correlation = p_equityRatioPageData.correlation;
                    break;
                case StrategyType.VALUE_INVESTING:
                    __cacheData.bookToMarket = p_equityRatioPageData.bookToMarket;
                    __cacheData.earningsToPrice = p_equityRatioPageData.earningsToPrice;
                    break;
                case StrategyType.ACCRUAL:
                    __cacheData.earningsToPrice = p_equityRatioPageData.earningsToPrice;
                    __cacheData.accrual = p_equityRatioPageData.accrual;
                    break;
            }

            // The indexer is used rather than Add, so a flag that is already present is
            // overwritten instead of throwing.
            __cacheData.dictCachedEquityRatios[p_strategyType] = true;

            return __cacheData;
        }

        /// <summary>
        /// isClosed is always taken from the modify data. Cash, totals and values change only when
        /// the portfolio already has a fixed entry for p_date, so no entry is created for a date
        /// that is not cached.
        /// </summary>
        PortfolioCache ModifyPortfolioCacheDataWithModifyPageData(PortfolioCache p_source, PortfolioModifyPaginationObject p_modifyPageData, DateTime p_date, int p_pageIndex)
        {
            PortfolioCache __cacheData = p_source;

            __cacheData.isClosed = p_modifyPageData.isClosed;
            if (__cacheData.dictFixedPerDateData.TryGetValue(p_date, out PortfolioCache.FixedPerDateData __fixedData))
            {
                __fixedData.currentCash = p_modifyPageData.currentCash;
                __fixedData.initialCash = p_modifyPageData.initialCash;
                __fixedData.totalLong = p_modifyPageData.totalLong;
                __fixedData.totalShort = p_modifyPageData.totalShort;
                __fixedData.unallocatedCash = p_modifyPageData.unallocatedCash;
                // The fixed marketValue is fed from the modify object's marketCap field.
                __fixedData.marketValue = p_modifyPageData.marketCap;
                __fixedData.bookValue = p_modifyPageData.bookValue;
                __cacheData.dictFixedPerDateData[p_date] = __fixedData;
            }

            return __cacheData;
        }

        /// <summary>
        /// Adjusts the position's entry on the transaction date. OL and CS add the transaction
        /// value to the book value, and OS and CL subtract it. Example: with a book value of 1000,
        /// an OL of 250 gives 1250 and a CL of 250 gives 750. Other types leave the book value
        /// alone. A missing date is logged and the entry is returned unchanged.
        /// </summary>
        PositionCache ModifyPositionPageDataCacheWithPageData(PositionCache p_source, float p_transactionValue, TransactionType p_transactionType, TransactionPaginationObject p_transactionPageData, int p_pageIndex)
        {
            PositionCache __pCacheData = p_source;

            if (__pCacheData.dictFixedPerDateData.TryGetValue(p_transactionPageData.transactionDate, out PositionCache.FixedPerDateData fixedPerDateData))
            {
                switch (p_transactionType)
                {
                    case TransactionType.OL:
                    case TransactionType.CS:
                        fixedPerDateData.bookValue += p_transactionValue;
                        break;
                    case TransactionType.OS:
                    case TransactionType.CL:
                        fixedPerDateData.bookValue -= p_transactionValue;
                        break;
                }

                // Unrealized gain, cumulative return and position type are taken from the
                // transaction's position data in every case.
                fixedPerDateData.unrealizedGain = p_transactionPageData.positionPageData.unrealizedGain;
                fixedPerDateData.cumulativeReturn = p_transactionPageData.positionPageData.cumulativeReturn;
                fixedPerDateData.positionType = p_transactionPageData.positionPageData.inceptionPositionType;
                // A trade on a date where the position was closed reopens it. The gains reset to
                // zero, and cumulative return and risk on that date are zeroed in every frequency
                // and period that has an entry for it.
                if (__pCacheData.dictFixedPerDateData[p_transactionPageData.transactionDate].isClosed)
                {
                    fixedPerDateData.cumulativeTotalGain = 0;
                    fixedPerDateData.unrealizedGain = 0;
                    fixedPerDateData.isClosed = false;

                    foreach (var __analysisFrequencyKvp in __pCacheData.dictPeriodicPerDateData)
                    {
                        foreach (var __startDateKvp in __analysisFrequencyKvp.Value)
                        {
                            if (__startDateKvp.Value.TryGetValue(p_transactionPageData.transactionDate, out PositionCache.PeriodicPerDateData periodicPerDateData))
                            {
                                periodicPerDateData.cumulativeReturn = 0;
                                periodicPerDateData.cumulativeRisk = 0;
                                __startDateKvp.Value[p_transactionPageData.transactionDate] = periodicPerDateData;
                            }
                        }
                    }
                }

                // The updated entry is written back under the same date.
                __pCacheData.dictFixedPerDateData[p_transactionPageData.transactionDate] = fixedPerDateData;
            }
            else
            {
                Debug.Log("Position Transaction Date does not exist: " + p_transactionPageData.transactionDate);
            }

            return __pCacheData;
        }

        /// <summary>
        /// Removes the portfolio's whole header map; an ID that is not present changes nothing.
        /// </summary>
        void RemovePortfolioOfPageCacheMap(string p_portfolioID)
        {
            if (_dictPageCacheMap.ContainsKey(p_portfolioID))
            {
                _dictPageCacheMap.Remove(p_portfolioID);
            }
        }
        /// <summary>
        /// Keeps only one start date of one frequency in a portfolio's page map. Other frequencies
        /// are dropped, and other start dates of this frequency are removed. The portfolio must
        /// have an entry, since it is indexed directly.
        /// </summary>
        void RemovePortfolioOfPageCacheMapExceptForAnalysisAndPeriod(string p_portfolioID, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate)
        {
            // Keys are copied to arrays at both levels because entries are removed while looping.
            var __portfolioKeys = _dictPageCacheMap[p_portfolioID].Keys.ToArray();

            foreach (var (__analysisKey, i) in __portfolioKeys.Select((v, i) => (v, i)))
            {
                if (__analysisKey == p_analysisFrequencyType)
                {
                    var __analysisKeys = _dictPageCacheMap[p_portfolioID][__analysisKey].Keys.ToArray();
                    foreach (var (__dateKey, j) in __analysisKeys.Select((v, j) => (v, j)))
                    {
                        if (__dateKey.Ticks != p_startPeriodDate.Ticks)
                        {
                            _dictPageCacheMap[p_portfolioID][__analysisKey].Remove(__dateKey);
                        }
                    }
                }
                else
                {
                    _dictPageCacheMap[p_portfolioID].Remove(__analysisKey);
                }
            }
        }

        /// <summary>
        /// The converters below share one shape: copy identity fields, then create one per-date
        /// entry for each date in the periodic map under the frequency and start date. An absent
        /// start date is logged as an error. An absent frequency returns the object with an empty
        /// date map.
        /// </summary>
        CompositeIndexPaginationObject ConvertCompositeIndexCacheDataToPageData(CompositeIndexCache p_cacheData, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            CompositeIndexPaginationObject __pd = new CompositeIndexPaginationObject
            {
                code = p_cacheData.code,
                dictDataPerDate = new Dictionary<DateTime, CompositeIndexPaginationObject.PerDateData>()
            };

            // Composite indices carry periodic values only, so no fixed data is joined in.
            if (p_cacheData.dictPeriodicPerDateData != null && p_cacheData.dictPeriodicPerDateData.Count > 0)
            {
                if (p_cacheData.dictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                {
                    if (p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                    {
                        foreach (DateTime __iteratedDate in p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Keys)
                        {
                            CompositeIndexCache.PeriodicPerDateData __cacheData = p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate];
                            CompositeIndexPaginationObject.PerDateData __perDateData = new CompositeIndexPaginationObject.PerDateData
                            {
                                asOfDate = __iteratedDate,
                                stepInPeriod = __cacheData.stepInPeriod,
                                averagePeriodicReturn = __cacheData.averagePeriodicReturn,
                                gain = __cacheData.gain,
                                sharpeRatio = __cacheData.sharpeRatio,
                                cumulativeReturn = __cacheData.cumulativeReturn,
                                cumulativeRisk = __cacheData.cumulativeRisk
                            };
                            __pd.dictDataPerDate.Add(__iteratedDate, __perDateData);
                        }
                    }
                    else
                    {
                        Debug.LogError("dictPeriodicPerDateData[" + p_analysisFrequencyType + "] does not contain: " + p_startPeriodDate.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    // For composite indices, a missing frequency is logged only when it is DAILY.
                    if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
                    {
                        Debug.LogError("dictPeriodicPerDateData does not contain: " + p_analysisFrequencyType + ". This should not happen in DAILY frequency");
                    }
                }
            }

            return __pd;
        }

        /// <summary>
        /// Pairs carry only step and sigma variance per date. A missing frequency is logged for
        /// every frequency.
        /// </summary>
        EquityPairPaginationObject ConvertEquityPairCacheDataToPageData(EquityPairCache p_cacheData, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            EquityPairPaginationObject __pd = new EquityPairPaginationObject
            {
                predictedEquityCUSIP = p_cacheData.predictedEquityCusip,
                predictorEquityCUSIP = p_cacheData.predictorEquityCusip,
                reliability = p_cacheData.reliability,
                rSquared = p_cacheData.rSquared,
                dictDataPerDate = new Dictionary<DateTime, EquityPairPaginationObject.PerDateData>()
            };

            if (p_cacheData.dictPeriodicPerDateData != null && p_cacheData.dictPeriodicPerDateData.Count > 0)
            {
                if (p_cacheData.dictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                {
                    if (p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                    {
                        foreach (DateTime __iteratedDate in p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Keys)
                        {
                            EquityPairPaginationObject.PerDateData __perDateData = new EquityPairPaginationObject.PerDateData();
                            EquityPairCache.PeriodicPerDateData __cacheData = p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate];
                            __perDateData.asOfDate = __iteratedDate;
                            __perDateData.stepInPeriod = __cacheData.stepInPeriod;
                            __perDateData.sigmaVariance = __cacheData.sigmaVariance;

                            __pd.dictDataPerDate.Add(__iteratedDate, __perDateData);
                        }
                    }
                    else
                    {
                        Debug.LogError("dictPeriodicPerDateData[" + p_analysisFrequencyType + "] does not contain: " + p_startPeriodDate.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    Debug.LogError("dictPeriodicPerDateData does not contain: " + p_analysisFrequencyType);
                }
            }
            return __pd;
        }

        /// <summary>
        /// Dates come from the periodic map, and the fixed values for the same date are joined in.
        /// A date missing from the fixed map is logged and keeps default fixed fields, including
        /// stepInPeriod.
        /// </summary>
        SecurityGroupPaginationObject ConvertSecurityGroupCacheDataToPageData(SecurityGroupCache p_cacheData, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            SecurityGroupPaginationObject __spo = new SecurityGroupPaginationObject
            {
                accrual = p_cacheData.accrual,
                bookToMarket = p_cacheData.bookToMarket,
                correlation = p_cacheData.correlation,
                cusip = p_cacheData.cusip,
                earningsToPrice = p_cacheData.earningsToPrice,
                slope = p_cacheData.slope,
                creationDate = p_cacheData.creationDate,
                groupNumber = p_cacheData.groupNumber,
                listSecurityCUSIPs = new List<string>(p_cacheData.listSecurityCusips),
                dictDataPerDate = new Dictionary<DateTime, SecurityPaginationObject.PerDateData>()
            };

            if (p_cacheData.dictPeriodicPerDateData != null && p_cacheData.dictPeriodicPerDateData.Count > 0)
            {
                if (p_cacheData.dictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                {
                    if (p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                    {
                        foreach (DateTime __iteratedDate in p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Keys)
                        {
                            SecurityPaginationObject.PerDateData __perDateData = new SecurityPaginationObject.PerDateData();
                            SecurityGroupCache.PeriodicPerDateData __cacheData = p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate];
                            __perDateData.asOfDate = __iteratedDate;
                            __perDateData.cumulativeReturn = __cacheData.cumulativeReturn;
                            __perDateData.cumulativeRisk = __cacheData.cumulativeRisk;

                            if (p_cacheData.dictFixedPerDateData.ContainsKey(__iteratedDate))
                            {
                                SecurityGroupCache.FixedPerDateData __fixedPerDateData = p_cacheData.dictFixedPerDateData[__iteratedDate];
                                __perDateData.stepInPeriod = __fixedPerDateData.stepInPeriod;
                                __perDateData.adjustedPrice = __fixedPerDateData.adjustedPrice;
                                __perDateData.bookValue = __fixedPerDateData.bookValue;
                                __perDateData.closePrice = __fixedPerDateData.closePrice;
                                __perDateData.marketCap = __fixedPerDateData.marketCap;
                                __perDateData.sharesOutstanding = __fixedPerDateData.sharesOutstanding;
                                __perDateData.totalAssets = __fixedPerDateData.totalAssets;
                                __perDateData.totalEarnings = __fixedPerDateData.totalEarnings;
                            }
                            else
                            {
                                Debug.LogError("dictFixedPerDateData does not contains: " + __iteratedDate.ToString("yyyy-MM-dd"));
                            }

                            __spo.dictDataPerDate.Add(__iteratedDate, __perDateData);
                        }
                    }
                    else
                    {
                        Debug.LogError("dictPeriodicPerDateData[" + p_analysisFrequencyType + "] does not contain: " + p_startPeriodDate.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    Debug.LogError("dictPeriodicPerDateData does not contain: " + p_analysisFrequencyType);
                }
            }

            return __spo;
        }

        /// <summary>
        /// Uses the same join as security groups, plus the equity's descriptive fields. The
        /// per-strategy ratio flags are not part of the page object.
        /// </summary>
        PredefinedSecurityPaginationObject ConvertEquityCacheDataToPageData(EquityCache p_cacheData, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            PredefinedSecurityPaginationObject __spo = new PredefinedSecurityPaginationObject
            {
                accrual = p_cacheData.accrual,
                bookToMarket = p_cacheData.bookToMarket,
                companyName = p_cacheData.companyName,
                correlation = p_cacheData.correlation,
                cusip = p_cacheData.cusip,
                earningsToPrice = p_cacheData.earningsToPrice,
                latestMarketCap = p_cacheData.latestMarketCap,
                region = p_cacheData.region,
                securityColorHex = p_cacheData.securityColorHex,
                slope = p_cacheData.slope,
                symbol = p_cacheData.symbol,
                sector = p_cacheData.sector,
                securityType = p_cacheData.securityType,
                marketType = p_cacheData.marketType,
                dictDataPerDate = new Dictionary<DateTime, SecurityPaginationObject.PerDateData>()
            };

            if (p_cacheData.dictPeriodicPerDateData != null && p_cacheData.dictPeriodicPerDateData.Count > 0)
            {
                if (p_cacheData.dictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                {
                    if (p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                    {
                        foreach (DateTime __iteratedDate in p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Keys)
                        {
                            SecurityPaginationObject.PerDateData __perDateData = new SecurityPaginationObject.PerDateData();
                            EquityCache.PeriodicPerDateData __cacheData = p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate];
                            __perDateData.asOfDate = __iteratedDate;
                            __perDateData.cumulativeReturn = __cacheData.cumulativeReturn;
                            __perDateData.cumulativeRisk = __cacheData.cumulativeRisk;

                            if (p_cacheData.dictFixedPerDateData.ContainsKey(__iteratedDate))
                            {
                                EquityCache.FixedPerDateData __fixedPerDateData = p_cacheData.dictFixedPerDateData[__iteratedDate];
                                __perDateData.stepInPeriod = __fixedPerDateData.stepInPeriod;
                                __perDateData.adjustedPrice = __fixedPerDateData.adjustedPrice;
                                __perDateData.bookValue = __fixedPerDateData.bookValue;
                                __perDateData.closePrice = __fixedPerDateData.closePrice;
                                __perDateData.marketCap = __fixedPerDateData.marketCap;
                                __perDateData.sharesOutstanding = __fixedPerDateData.sharesOutstanding;
                                __perDateData.totalAssets = __fixedPerDateData.totalAssets;
                                __perDateData.totalEarnings = __fixedPerDateData.totalEarnings;
                            }
                            else
                            {
                                Debug.LogError("dictFixedPerDateData does not contains: " + __iteratedDate.ToString("yyyy-MM-dd"));
                            }

                            __spo.dictDataPerDate.Add(__iteratedDate, __perDateData);
                        }
                    }
                    else
                    {
                        Debug.LogError("dictPeriodicPerDateData[" + p_analysisFrequencyType + "] does not contain: " + p_startPeriodDate.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    Debug.LogError("dictPeriodicPerDateData does not contain: " + p_analysisFrequencyType);
                }
            }

            return __spo;
        }

        /// <summary>
        /// Uses the same join. A position's fixed part adds book value, gains, position type and
        /// the closed flag.
        /// </summary>
        PositionPaginationObject ConvertPositionCacheDataToPageData(PositionCache p_cacheData, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            PositionPaginationObject __positionPageData = new PositionPaginationObject
            {
                creationDate = p_cacheData.creationDate,
                cusip = p_cacheData.cusip,
                portfolioID = p_cacheData.portfolioID,
                symbol = p_cacheData.symbol,
                dictDataPerDate = new Dictionary<DateTime, PositionPaginationObject.PerDateData>()
            };

            if (p_cacheData.dictPeriodicPerDateData != null && p_cacheData.dictPeriodicPerDateData.Count > 0)
            {
                if (p_cacheData.dictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                {
                    if (p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                    {
                        foreach (DateTime __iteratedDate in p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Keys)
                        {
                            PositionPaginationObject.PerDateData __perDateData = new PositionPaginationObject.PerDateData();
                            PositionCache.PeriodicPerDateData __cacheData = p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate];
                            __perDateData.asOfDate = __iteratedDate;
                            __perDateData.cumulativeReturn = __cacheData.cumulativeReturn;
                            __perDateData.cumulativeRisk = __cacheData.cumulativeRisk;

                            if (p_cacheData.dictFixedPerDateData.ContainsKey(__iteratedDate))
                            {
                                PositionCache.FixedPerDateData __fixedPerDateData = p_cacheData.dictFixedPerDateData[__iteratedDate];
                                __perDateData.stepInPeriod = __fixedPerDateData.stepInPeriod;
                                __perDateData.bookValue = __fixedPerDateData.bookValue;
                                __perDateData.cumulativeTotalGain = __fixedPerDateData.cumulativeTotalGain;
                                __perDateData.unrealizedGain = __fixedPerDateData.unrealizedGain;
                                __perDateData.positionType = __fixedPerDateData.positionType;
                                __perDateData.isClosed = __fixedPerDateData.isClosed;
                            }
                            else
                            {
                                Debug.LogError("dictFixedPerDateData does not contains: " + __iteratedDate.ToString("yyyy-MM-dd"));
                            }

                            __positionPageData.dictDataPerDate.Add(__iteratedDate, __perDateData);
                        }
                    }
                    else
                    {
                        Debug.LogError("dictPeriodicPerDateData[" + p_analysisFrequencyType + "] does not contain: " + p_startPeriodDate.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    Debug.LogError("dictPeriodicPerDateData does not contain: " + p_analysisFrequencyType);
                }
            }
            return __positionPageData;
        }

        /// <summary>
        /// Converts one portfolio with its periodic and fixed values for the period. Child IDs come
        /// from the entry for this frequency and page index, or from an empty list. When
        /// p_getChildrenPortfolios is true, each cached child is converted with children too, which
        /// builds the whole cached subtree.
        /// </summary>
        PortfolioPaginationObject ConvertPortfolioCacheDataToPageData(PortfolioCache p_cacheData, bool p_getChildrenPortfolios, AnalysisFrequencyType p_analysisFrequencyType, DateTime p_startPeriodDate, int p_pageIndex)
        {
            PortfolioPaginationObject pd = new PortfolioPaginationObject
            {
                portfolioID = p_cacheData.portfolioID,
                parentPortfolioID = p_cacheData.parentPortfolioID,
                portfolioType = p_cacheData.portfolioType,
                investmentStrategy = p_cacheData.investmentStrategy,
                tradedFlag = p_cacheData.tradedFlag,
                isAutomatic = p_cacheData.isAutomatic,
                isClosed = p_cacheData.isClosed,
                showAsSub = p_cacheData.showAsSub,
                inceptionDate = p_cacheData.inceptionDate,
                asOfDate = p_cacheData.asOfDate,
                analysisStartDate = p_cacheData.analysisStartDate,
                analysisEndDate = p_cacheData.analysisEndDate,
                tradingStartDate = p_cacheData.tradingStartDate,
                tradingEndDate = p_cacheData.tradingEndDate,
                dictDataPerDate = new Dictionary<DateTime, PortfolioPaginationObject.PerDateData>(),
            };

            if (p_cacheData.dictPeriodicPerDateData != null && p_cacheData.dictPeriodicPerDateData.Count > 0)
            {
                if (p_cacheData.dictPeriodicPerDateData.ContainsKey(p_analysisFrequencyType))
                {
                    if (p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType].ContainsKey(p_startPeriodDate))
                    {
                        foreach (DateTime __iteratedDate in p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate].Keys)
                        {
                            PortfolioPaginationObject.PerDateData __perDateData = new PortfolioPaginationObject.PerDateData();
                            PortfolioCache.PeriodicPerDateData __cacheData = p_cacheData.dictPeriodicPerDateData[p_analysisFrequencyType][p_startPeriodDate][__iteratedDate];
                            __perDateData.asOfDate = __iteratedDate;
                            __perDateData.alpha = __cacheData.alpha;
                            __perDateData.averagePeriodicReturns = __cacheData.averagePeriodicReturns;
                            __perDateData.beta = __cacheData.beta;
                            __perDateData.periodicTotalGains = __cacheData.periodicTotalGains;
                            __perDateData.realizedGains = __cacheData.realizedGains;
                            __perDateData.totalGains = __cacheData.totalGains;
                            __perDateData.unrealizedGains = __cacheData.unrealizedGains;
                            __perDateData.cumulativeReturn = __cacheData.cumulativeReturn;
                            __perDateData.cumulativeRisk = __cacheData.cumulativeRisk;
                            __perDateData.periodReturn = __cacheData.periodicReturn;
                            __perDateData.sharpeRatio = __cacheData.sharpeRatio;

                            if (p_cacheData.dictFixedPerDateData.ContainsKey(__iteratedDate))
                            {
                                PortfolioCache.FixedPerDateData __fixedPerDateData = p_cacheData.dictFixedPerDateData[__iteratedDate];
                                __perDateData.stepInPeriod = __fixedPerDateData.stepInPeriod;
                                __perDateData.bookValue = __fixedPerDateData.bookValue;
                                __perDateData.currentCash = __fixedPerDateData.currentCash;
                                __perDateData.initialCash = __fixedPerDateData.initialCash;
                                __perDateData.marketValue = __fixedPerDateData.marketValue;
                                __perDateData.subPortfolioNumber = __fixedPerDateData.subPortfolioNumber;
                                __perDateData.totalLong = __fixedPerDateData.totalLong;
                                __perDateData.totalShort = __fixedPerDateData.totalShort;
                                __perDateData.unallocatedCash = __fixedPerDateData.unallocatedCash;
                            }
                            else
                            {
                                Debug.LogError("dictFixedPerDateData does not contains: " + __iteratedDate.ToString("yyyy-MM-dd"));
                            }

                            pd.dictDataPerDate.Add(__iteratedDate, __perDateData);
                        }
                    }
                    else
                    {
                        Debug.LogError("dictPeriodicPerDateData[" + p_analysisFrequencyType + "] does not contain: " + p_startPeriodDate.ToString("yyyy-MM-dd"));
                    }
                }
                else
                {
                    // For portfolios, a missing frequency is logged only when it is DAILY.
                    if (p_analysisFrequencyType == AnalysisFrequencyType.DAILY)
                    {
                        Debug.LogError("dictPeriodicPerDateData does not contain: " + p_analysisFrequencyType + ". This should not happen in DAILY frequency.");
                    }
                }
            }

            if (p_cacheData.dictPortfoliosAmount != null)
            {
                pd.dictPortfoliosAmount = new Dictionary<StrategyType, int>(p_cacheData.dictPortfoliosAmount);
            }

            // When dictPeriodicChildPortfolioIDs is null, both child fields stay unset on the page
            // object.
            if (p_cacheData.dictPeriodicChildPortfolioIDs != null)
            {
                if (p_cacheData.dictPeriodicChildPortfolioIDs.ContainsKey(p_analysisFrequencyType) && p_cacheData.dictPeriodicChildPortfolioIDs[p_analysisFrequencyType].ContainsKey(p_pageIndex))
                {
                    pd.listChildPortfoliosID = new List<string>(p_cacheData.dictPeriodicChildPortfolioIDs[p_analysisFrequencyType][p_pageIndex]);
                }
                else
                {
                    pd.listChildPortfoliosID = new List<string>();
                }

                if (p_getChildrenPortfolios)
                {
                    pd.listChildPortfoliosPageData = new List<PortfolioPaginationObject>();
                    for (int i = 0; i < pd.listChildPortfoliosID.Count; i++)
                    {
                        // Child IDs that are not in the portfolio map are skipped here, unlike in
                        // GetCachedPageData, which indexes them directly.
                        if (dictPortfolioCache.ContainsKey(pd.listChildPortfoliosID[i]))
                        {
                            pd.listChildPortfoliosPageData.Add(ConvertPortfolioCacheDataToPageData(dictPortfolioCache[pd.listChildPortfoliosID[i]], p_getChildrenPortfolios, p_analysisFrequencyType, p_startPeriodDate, p_pageIndex));
                        }
                    }
                }
            }

            return pd;
        }
    }
}
