/*
 * Holds the value objects of composite indexes, securities, portfolios and other business object
 * types, grouped by type, and recalculates their figures for a chosen time period through
 * DataManager. RecalculateBusinessObjectVOs walks the types in a fixed priority order and, within
 * a type, the objects one at a time. Each step starts only when the previous one calls its finish
 * callback. RecalculateIndividualBusinessObjectVO either copies a committed per-period snapshot
 * back into the object or computes fresh data, and it skips portfolios already computed for the
 * same start and end dates. AInitialize must run before recalculation and before the composite
 * index helpers, and the type dictionary exists only once AddBusinessObjectVO has been called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Backend.VO;

namespace Beltato
{
    /// <summary>
    /// Keeps one list per business object type, a portfolio recalculation marker, and two cache
    /// snapshots: a pending one being built and a committed one that
    /// RecalculateIndividualBusinessObjectVO reads.
    /// </summary>
    public class BackendBusinessObjectData
    {
        #region Properties

        /// <summary>
        /// Exposes the live dictionary, not a copy, so entries added through it bypass the
        /// duplicate check in AddBusinessObjectVO. It is null until the first AddBusinessObjectVO
        /// call.
        /// </summary>
        public Dictionary<BusinessObject.BusinessObjectType, List<object>> dictBusinessObjectVO { get { return _dictBusinessObjectVO; } }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets up the state the other methods rely on: an empty list of composite index codes in
        /// use, the type order used by RecalculateBusinessObjectVOs, and a cleared portfolio
        /// marker. It leaves the object dictionary and both caches alone, so calling it again keeps
        /// the registered objects.
        /// </summary>
        public void AInitialize()
        {
            // Replacing the list drops any codes added before this call.
            _listCompositeIndexCodesInUse = new List<string>();
            InitializeCalculationPriority();
            ResetPortfolioLastCalculatedPeriod();
        }

        /// <summary>
        /// Registers an object under its type, creating the dictionary and the type's list on first
        /// use. Objects keep their insertion order, which is also the order in which they are
        /// recalculated.
        /// </summary>
        public void AddBusinessObjectVO(BusinessObject.BusinessObjectType p_businessObjectType, object p_businessObjectVO)
        {
            if (_dictBusinessObjectVO == null)
            {
                _dictBusinessObjectVO = new Dictionary<BusinessObject.BusinessObjectType, List<object>>();
            }
            if (!_dictBusinessObjectVO.ContainsKey(p_businessObjectType))
            {
                _dictBusinessObjectVO.Add(p_businessObjectType, new List<object>());
            }
            // List.Contains compares with Equals, so adding the same object twice leaves a single
            // entry.
            if(!_dictBusinessObjectVO[p_businessObjectType].Contains(p_businessObjectVO))
            {
                _dictBusinessObjectVO[p_businessObjectType].Add(p_businessObjectVO);
            }
            
        }

        /// <summary>
        /// Removes the object from its type's list and needs the dictionary to exist already. An
        /// unknown type only logs a message. A known type whose list lacks the object is left
        /// unchanged with no message, because List.Remove just returns false.
        /// </summary>
        public void RemoveBusinessObjectVO(BusinessObject.BusinessObjectType p_businessObjectType, object p_businessObjectVO)
        {
            if (_dictBusinessObjectVO.ContainsKey(p_businessObjectType))
            {
                _dictBusinessObjectVO[p_businessObjectType].Remove(p_businessObjectVO);
            }
            else
            {
                Debug.Log("No BusinessObjectVO found!");
            }
        }

        /// <summary>
        /// Recalculates every registered object for p_timePeriodType, type by type, in the order
        /// set by InitializeCalculationPriority. Each type starts only after the previous one
        /// reports completion, and p_finishCallback runs once after the last type. p_dataArgs is
        /// passed unchanged to each type. For portfolios, its first element, if present, must be a
        /// Dictionary of string to DateTime keyed by portfolio ID text.
        /// </summary>
        public void RecalculateBusinessObjectVOs(TimePeriodType p_timePeriodType, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeridoVO, List<DataRequestType> p_listDataRequestType, Action p_finishCallback, params object[] p_dataArgs)
        {
            // The delegate is declared null first so that its own body can refer to it and call
            // itself with the next index.
            Action<int> __actionRecalculateForVOType = null;
            __actionRecalculateForVOType = delegate (int p_indexInPriorityList)
            {
                if (p_indexInPriorityList < _listCalculationPriority.Count)
                {
                    BusinessObject.BusinessObjectType __businessObjectVOType = _listCalculationPriority[p_indexInPriorityList];
                    // Types with no registered list go straight to the next index. Dictionary keys
                    // that are not in the priority list are never recalculated here. Example: if
                    // only PORTFOLIO is registered, indexes 0 and 1 are skipped, index 2 runs the
                    // portfolios, and index 3 reaches the finish callback.
                    if (_dictBusinessObjectVO.ContainsKey(__businessObjectVOType))
                    {
                        RecalculateBusinessObjectVOsForType(__businessObjectVOType, p_timePeriodType, p_dictTimePeridoVO, p_listDataRequestType, ()=> {
                            __actionRecalculateForVOType(p_indexInPriorityList + 1);
                        }, p_dataArgs);
                    }
                    else
                    {
                        __actionRecalculateForVOType(p_indexInPriorityList + 1);
                    }
                }
                else
                {
                    if(p_finishCallback != null)
                    {
                        p_finishCallback();
                    }
                }
            };
            __actionRecalculateForVOType(0);
        }

        /// <summary>
        /// Recalculates all objects of one type one after another, each started from the finish
        /// callback of the previous one, then calls p_finishCallback. The type must be a key in the
        /// dictionary, since this lookup is not guarded; RecalculateBusinessObjectVOs checks for
        /// the key before calling.
        /// </summary>
        public void RecalculateBusinessObjectVOsForType(BusinessObject.BusinessObjectType p_businessObjectType, TimePeriodType p_timePeriodType, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeridoVO, List<DataRequestType> p_listDataRequestType, Action p_finishCallback, params object[] p_dataArgs)
        {
            List<object> __listBusinessObjectVO = _dictBusinessObjectVO[p_businessObjectType];

            // Securities are split so that every PredefinedSecurityVO is recalculated before any
            // SecurityGroupVO, whatever their order in the registered list. Objects of neither
            // type are left out of both chains.
            if (p_businessObjectType == BusinessObject.BusinessObjectType.SECURITY)
            {
                List<PredefinedSecurityVO> __listEquityVO = new List<PredefinedSecurityVO>();
                List<SecurityGroupVO> __listSecurityGroupVO = new List<SecurityGroupVO>();
                for (int i=0; i< __listBusinessObjectVO.Count; i++)
                {
                    if(__listBusinessObjectVO[i] is PredefinedSecurityVO)
                    {
                        __listEquityVO.Add((PredefinedSecurityVO)__listBusinessObjectVO[i]);
                    }
                    else if(__listBusinessObjectVO[i] is SecurityGroupVO)
                    {
                        __listSecurityGroupVO.Add((SecurityGroupVO)__listBusinessObjectVO[i]);
                    }
                }

                Action<int> __actionRecalculateEquityVO = null;
                __actionRecalculateEquityVO = delegate (int p_indexEquityVOInList)
                {
                    if (p_indexEquityVOInList < __listEquityVO.Count)
                    {
                        RecalculateIndividualBusinessObjectVO(p_businessObjectType, __listEquityVO[p_indexEquityVOInList], p_timePeriodType, p_dictTimePeridoVO, p_listDataRequestType, () => {
                            __actionRecalculateEquityVO(p_indexEquityVOInList + 1);
                        });
                    }
                    else
                    {
                        // Reached once the last predefined security has finished. The group chain
                        // then starts at index 0, and its end calls p_finishCallback. With both
                        // lists empty, the callback runs at once.
                        Action<int> __actionRecalculateSecurityGroupVO = null;
                        __actionRecalculateSecurityGroupVO = delegate (int p_indexSecurityGroupVOInList)
                        {
                            if (p_indexSecurityGroupVOInList < __listSecurityGroupVO.Count)
                            {
                                RecalculateIndividualBusinessObjectVO(p_businessObjectType, __listSecurityGroupVO[p_indexSecurityGroupVOInList], p_timePeriodType, p_dictTimePeridoVO, p_listDataRequestType, () => {
                                    __actionRecalculateSecurityGroupVO(p_indexSecurityGroupVOInList + 1);
                                });
                            }
                            else
                            {
                                if (p_finishCallback != null)
                                {
                                    p_finishCallback();
                                }
                            }
                        };
                        __actionRecalculateSecurityGroupVO(0);
                    }
                };
                __actionRecalculateEquityVO(0);
            }
            else if(p_businessObjectType == BusinessObject.BusinessObjectType.PORTFOLIO)
            {
                Action<int> __actionRecalculatePortfolioVO = null;
                __actionRecalculatePortfolioVO = delegate (int p_indexPortfolioVOInList)
                {
                    if(p_indexPortfolioVOInList < __listBusinessObjectVO.Count)
                    {
                        // DateTime.MaxValue is passed when no holiday stock start date is known
                        // for this portfolio: p_dataArgs is empty, its first element is null, or
                        // the portfolio ID is not a key.
                        DateTime __holidayStockStartDate = DateTime.MaxValue;
                        if (p_dataArgs.Length > 0)
                        {
                            Dictionary<string, DateTime> _dictHolidayStockStartDate = (Dictionary<string, DateTime>)p_dataArgs[0];
                            if (_dictHolidayStockStartDate != null)
                            {
                                // Keys are matched against the ToString text of portfolioID. Items
                                // in the PORTFOLIO list must be PortfolioVO, or these casts throw.
                                if (_dictHolidayStockStartDate.ContainsKey(((PortfolioVO)__listBusinessObjectVO[p_indexPortfolioVOInList]).portfolioID.ToString()))
                                {
                                    __holidayStockStartDate = _dictHolidayStockStartDate[((PortfolioVO)__listBusinessObjectVO[p_indexPortfolioVOInList]).portfolioID.ToString()];
                                }
                            }
                        }

                        // The holiday date and true are passed as p_dataArgs to
                        // RecalculateIndividualBusinessObjectVO. For portfolios that are neither
                        // STRATEGY nor MASTER, it reads them as the holiday stock start date and
                        // the evaluation-period flag.
                        RecalculateIndividualBusinessObjectVO(p_businessObjectType, __listBusinessObjectVO[p_indexPortfolioVOInList], p_timePeriodType, p_dictTimePeridoVO, p_listDataRequestType, () => {
                            __actionRecalculatePortfolioVO(p_indexPortfolioVOInList + 1);
                        }, __holidayStockStartDate, true);
                    }
                    else
                    {
                        if (p_finishCallback != null)
                        {
                            p_finishCallback();
                        }
                    }
                };
                __actionRecalculatePortfolioVO(0);
            }
            else
            {
                // Composite indexes and any other type are recalculated in list order, with no
                // extra arguments.
                Action<int> __actionRecalculateBusinessObjectVO = null;
                __actionRecalculateBusinessObjectVO = delegate (int p_indexBusinessObjectVOInList)
                {
                    if (p_indexBusinessObjectVOInList < __listBusinessObjectVO.Count)
                    {
                        RecalculateIndividualBusinessObjectVO(p_businessObjectType, __listBusinessObjectVO[p_indexBusinessObjectVOInList], p_timePeriodType, p_dictTimePeridoVO, p_listDataRequestType, () => {
                            __actionRecalculateBusinessObjectVO(p_indexBusinessObjectVOInList + 1);
                        });
                    }
                    else
                    {
                        if (p_finishCallback != null)
                        {
                            p_finishCallback();
                        }
                    }
                };
                __actionRecalculateBusinessObjectVO(0);
            }
        }

        /// <summary>
        /// Recalculates one object for the period stored under p_timePeriodType and calls
        /// p_callbackFinish when done. The dictionary must contain p_timePeriodType. If a committed
        /// cache exists for the same time period type, the object is filled from it. Otherwise the
        /// branch for its type computes fresh data through DataManager. p_dataArgs is read only for
        /// portfolios that are neither STRATEGY nor MASTER, and there it must hold a DateTime and
        /// then a bool.
        /// </summary>
        public void RecalculateIndividualBusinessObjectVO(BusinessObject.BusinessObjectType p_businessObjectType, object p_businessObjectVO, TimePeriodType p_timePeriodType, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeridoVO, List<DataRequestType> p_listDataRequestType, Action p_callbackFinish, params object[] p_dataArgs)
        {
            // An unset bound (DateTime.MinValue) falls back to the other bound, so a period with
            // only an end date becomes a one-day range from that end date to itself. If both are
            // unset, both stay DateTime.MinValue.
            DateTime __currentPeriodStartDate = p_dictTimePeridoVO[p_timePeriodType].currentPeriod.startDate != DateTime.MinValue ? p_dictTimePeridoVO[p_timePeriodType].currentPeriod.startDate : p_dictTimePeridoVO[p_timePeriodType].currentPeriod.endDate;
            DateTime __currentPeriodEndDate = p_dictTimePeridoVO[p_timePeriodType].currentPeriod.endDate != DateTime.MinValue ? p_dictTimePeridoVO[p_timePeriodType].currentPeriod.endDate : p_dictTimePeridoVO[p_timePeriodType].currentPeriod.startDate;

            // The test compares the current period's own timePeriodType, not the p_timePeriodType
            // key, with the type the committed snapshot was built for. When they match, no
            // DataManager call is made, and the portfolio marker is neither checked nor updated.
            if (_businessObjectVOsCachedData != null && p_dictTimePeridoVO[p_timePeriodType].currentPeriod.timePeriodType == _businessObjectVOsCachedData.timePeriodType)
            {
                // The object's key (code, cusip or portfolio ID text) must be in the snapshot, or
                // the dictionary lookup inside throws.
                _businessObjectVOsCachedData.LoadCachedDataIntoBusinessObjectVO(p_businessObjectType, p_businessObjectVO);

                if(p_callbackFinish != null)
                {
                    p_callbackFinish();
                }
            }
            else
            {
                switch (p_businessObjectType)
                {
                    case BusinessObject.BusinessObjectType.SECURITY:
                        if (p_businessObjectVO is PredefinedSecurityVO)
                        {
                            PredefinedSecurityVO __securityVO = (PredefinedSecurityVO)p_businessObjectVO;

                            // Both lists hold the same single security. One goes to the price load
                            // and the other to the financial data load.
                            List<PredefinedSecurityVO> __listSecurityVO = new List<PredefinedSecurityVO>();
                            __listSecurityVO.Add(__securityVO);

                            List<PredefinedSecurityVO> __listEquityVO = new List<PredefinedSecurityVO>();
                            __listEquityVO.Add(__securityVO);

                            // Prices are loaded before calculateReturns runs. calculateReturns is
                            // then given the derived start and end dates and the period's analysis
                            // frequency.
                            DataManager.instance.loadPriceData(__listSecurityVO, p_dictTimePeridoVO[p_timePeriodType]);
                            __securityVO.calculateReturns(__currentPeriodStartDate,  __currentPeriodEndDate, p_dictTimePeridoVO[p_timePeriodType].currentPeriod.analysisFrequencyType);

                            DateTime __earliestDate = DateTime.MaxValue;
                            DateTime __latestDate = DateTime.MinValue;

                            if (p_listDataRequestType.Contains(DataRequestType.FINALCIAL_DATA))
                            {
                                // The derived end date is passed as the first date argument and
                                // the start date as the second.
                                DataManager.instance.getEquityCyrivexls(__listEquityVO, __currentPeriodEndDate, __currentPeriodStartDate);

                                // With cyrivexl data requested, the earliest date is the oldest
                                // balance sheet date. If there are no balance sheets, it stays at
                                // DateTime.MaxValue.
                                foreach (BalanceSheetVO __balanceSheetVO in __securityVO.balanceSheetHistory)
                                {
                                    if (__balanceSheetVO.asOfDate.Ticks < __earliestDate.Ticks)
                                    {
                                        __earliestDate = __balanceSheetVO.asOfDate;
                                    }
                                }

                                // The latest date is the greatest end date over every period in
                                // the dictionary, not just the one being recalculated.
                                foreach (TimePeriodVO __timePeriodVO in p_dictTimePeridoVO.Values)
                                {
                                    if (__timePeriodVO.currentPeriod.endDate.Ticks > __latestDate.Ticks)
                                    {
                                        __latestDate = __timePeriodVO.currentPeriod.endDate;
                                    }
                                }
                            }
                            else
                            {
                                // Without cyrivexl data, the earliest and latest dates are the
                                // outer bounds of all known periods.
                                foreach (TimePeriodVO __timePeriodVO in p_dictTimePeridoVO.Values)
                                {
                                    if (__timePeriodVO.currentPeriod.startDate.Ticks < __earliestDate.Ticks)
                                    {
                                        __earliestDate = __timePeriodVO.currentPeriod.startDate;
                                    }

                                    if (__timePeriodVO.currentPeriod.endDate.Ticks > __latestDate.Ticks)
                                    {
                                        __latestDate = __timePeriodVO.currentPeriod.endDate;
                                    }
                                }
                            }


                            // A security whose effective end date is set and falls before the
                            // latest date is outside the effective period. An effective end date
                            // of DateTime.MinValue counts as no end, so the start test decides
                            // instead.
                            if (__securityVO.effectiveEndDate.Ticks < __latestDate.Ticks && __securityVO.effectiveEndDate.Ticks != DateTime.MinValue.Ticks)
                            {
                                __securityVO.isOnEffectivePeriod = false;
                            }
                            else
                            {
                                // The security counts as effective only if it started on or before
                                // the earliest date. With cyrivexl data requested but no balance
                                // sheets, the earliest date is DateTime.MaxValue, so this test
                                // holds for any effective start date.
                                __securityVO.isOnEffectivePeriod = __securityVO.effectiveStartDate.Ticks <= __earliestDate.Ticks;
                            }
                            

                            if(p_callbackFinish != null)
                            {
                                p_callbackFinish();
                            }
                        }
                        else if(p_businessObjectVO is SecurityGroupVO)
                        {
                            // The price history is built for the whole TimePeriodVO first, and
                            // returns are then computed from the same TimePeriodVO. No derived
                            // dates or effective-period check are used for groups.
                            SecurityGroupVO __securityGroupVO = (SecurityGroupVO)p_businessObjectVO;
                            __securityGroupVO.createPriceDataHistory(p_dictTimePeridoVO[p_timePeriodType]);
                            __securityGroupVO.calculateReturns(p_dictTimePeridoVO[p_timePeriodType]);

                            if (p_callbackFinish != null)
                            {
                                p_callbackFinish();
                            }
                        }
                        break;
                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        if (p_businessObjectVO is PortfolioVO)
                        {
                            PortfolioVO __portfolioVO = (PortfolioVO)p_businessObjectVO;
                            // This start/end marker is held once per instance, together with the
                            // portfolios already calculated for those bounds. A portfolio already
                            // calculated for the same start and end finishes at once without
                            // computing. ResetPortfolioLastCalculatedPeriod clears the marker.
                            if (_portfolioLastRecalculatedPeriodStartDate == __currentPeriodStartDate && _portfolioLastRecalculatedPeriodEndDate == __currentPeriodEndDate && _setPortfolioVORecalculatedForLastPeriod.Contains(__portfolioVO))
                            {
                                if (p_callbackFinish != null)
                                {
                                    p_callbackFinish();
                                }
                            }
                            else
                            {
                                // The marker is set before the calculation runs, so a later call
                                // for this portfolio with the same bounds skips even if this run
                                // has not finished.
                                if (_portfolioLastRecalculatedPeriodStartDate != __currentPeriodStartDate || _portfolioLastRecalculatedPeriodEndDate != __currentPeriodEndDate)
                                {
                                    // New start or end dates begin a fresh set, so only portfolios
                                    // calculated for the current bounds are remembered. Example:
                                    // when the bounds move to another month, the set is emptied
                                    // and this portfolio becomes its only member.
                                    _setPortfolioVORecalculatedForLastPeriod.Clear();
                                }
                                _portfolioLastRecalculatedPeriodStartDate = __currentPeriodStartDate;
                                _portfolioLastRecalculatedPeriodEndDate = __currentPeriodEndDate;
                                _setPortfolioVORecalculatedForLastPeriod.Add(__portfolioVO);

                                // Strategy and master portfolios take their risk and return for
                                // each date straight from DataManager's aggregate. Every other
                                // portfolio type has its figures generated per date, using the
                                // holiday date and the evaluation flag.
                                if (__portfolioVO.portfolioType == PortfolioType.STRATEGY || __portfolioVO.portfolioType == PortfolioType.MASTER)
                                {
                                    // listReturn is replaced with a new empty list before the
                                    // walk, so returns from an earlier period are dropped rather
                                    // than appended to.
                                    __portfolioVO.listReturn = new List<PortfolioVO.PortfolioRiskReturn>();

                                    DateTime __currentDate = __currentPeriodStartDate;
                                    // The stop flag is updated from the current date before that
                                    // date is processed, so the first date at or past the end is
                                    // still added, and the loop ends after it. Example: a start
                                    // equal to the end gives exactly one entry; a start after the
                                    // end gives none.
                                    bool __isCurrentDateLargerThanCurrentPeriodEndDate = __currentDate > __currentPeriodEndDate;
                                    while (__isCurrentDateLargerThanCurrentPeriodEndDate == false)
                                    {
                                        __isCurrentDateLargerThanCurrentPeriodEndDate = __currentDate >= __currentPeriodEndDate;

                                        __portfolioVO.listReturn.Add(DataManager.instance.getAggregateRiskReturn(__portfolioVO.portfolioID, __currentDate));

                                        // getNextEnvironmentDate picks the next date by the
                                        // analysis frequency. The loop reaches the end date only
                                        // if that date moves forward.
                                        __currentDate = p_dictTimePeridoVO[p_timePeriodType].getNextEnvironmentDate(__currentDate, p_dictTimePeridoVO[p_timePeriodType].currentPeriod.analysisFrequencyType);
                                    }

                                    if (p_callbackFinish != null)
                                    {
                                        p_callbackFinish();
                                    }
                                }
                                else
                                {
                                    __portfolioVO.listReturn = new List<PortfolioVO.PortfolioRiskReturn>();
                                    // These casts require p_dataArgs to hold a DateTime at index 0
                                    // and a bool at index 1, as
                                    // RecalculateBusinessObjectVOsForType passes them.
                                    DateTime holidayStockStartDate = (DateTime)p_dataArgs[0];

                                    bool isEvaluationPeriod = (bool)p_dataArgs[1];

                                    // This walk starts from the stored currentPeriod.startDate,
                                    // not the derived start date used by the strategy and master
                                    // branch. It is compared against the derived end date by
                                    // Ticks.
                                    DateTime __currentDate = p_dictTimePeridoVO[p_timePeriodType].currentPeriod.startDate;
                                    bool __isCurrentDateLargerThanCurrentPeriodEndDate = __currentDate.Ticks > __currentPeriodEndDate.Ticks;
                                    while (__isCurrentDateLargerThanCurrentPeriodEndDate == false)
                                    {
                                        __isCurrentDateLargerThanCurrentPeriodEndDate = __currentDate.Ticks >= __currentPeriodEndDate.Ticks;

                                        // The per-date result is not added to listReturn here.
                                        // generatePortfolioRiskReturn receives the portfolio
                                        // itself, along with the date, the holiday stock start
                                        // date and the evaluation flag.
                                        DataManager.instance.generatePortfolioRiskReturn(__portfolioVO, __currentDate, holidayStockStartDate, isEvaluationPeriod);

                                        __currentDate = p_dictTimePeridoVO[p_timePeriodType].getNextEnvironmentDate(__currentDate, p_dictTimePeridoVO[p_timePeriodType].currentPeriod.analysisFrequencyType);
                                    }

                                    if (p_callbackFinish != null)
                                    {
                                        p_callbackFinish();
                                    }
                                }
                            }
                            
                        }
                        break;
                    case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                        // Every COMPOSITE_INDEX object must be a CompositeIndexVO, or this cast
                        // throws. Weekly prices are loaded for the stored start and end dates, not
                        // the derived ones, and risk and return are then computed from them.
                        CompositeIndexVO __compositeIndexVO = (CompositeIndexVO)p_businessObjectVO;
                        DataManager.instance.loadCIWeeklyPrices(__compositeIndexVO, p_dictTimePeridoVO[p_timePeriodType].currentPeriod.startDate, p_dictTimePeridoVO[p_timePeriodType].currentPeriod.endDate);
                        __compositeIndexVO.CalculateRiskReturnFromPriceDataList();

                        if(p_callbackFinish != null)
                        {
                            p_callbackFinish();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Clears the marker so the next portfolio recalculation computes every portfolio, even if
        /// the period bounds are unchanged. Setting both dates to DateTime.MinValue makes any real
        /// bounds differ from the marker.
        /// </summary>
        public void ResetPortfolioLastCalculatedPeriod()
        {
            _portfolioLastRecalculatedPeriodEndDate = DateTime.MinValue;
            _portfolioLastRecalculatedPeriodStartDate = DateTime.MinValue;
            _setPortfolioVORecalculatedForLastPeriod.Clear();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Fixes the order RecalculateBusinessObjectVOs works through: composite indexes first,
        /// then securities, then portfolios. Only these three types are ever recalculated by that
        /// method. Changing the order changes which type's results are already computed when the
        /// next type starts.
        /// </summary>
        private void InitializeCalculationPriority()
        {
            _listCalculationPriority = new List<BusinessObject.BusinessObjectType>();
            _listCalculationPriority.Add(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);
            _listCalculationPriority.Add(BusinessObject.BusinessObjectType.SECURITY);
            _listCalculationPriority.Add(BusinessObject.BusinessObjectType.PORTFOLIO);
        }

        #endregion

        #region Public methods - Helper methods

        /// <summary>
        /// Needs AInitialize to have created the list. The check is a linear scan with ordinal
        /// string equality.
        /// </summary>
        public bool CheckCompositeIndexInUse(string p_compositeIndexCode)
        {
            return _listCompositeIndexCodesInUse.Contains(p_compositeIndexCode);
        }

        /// <summary>
        /// Appends without checking, so a code can appear more than once, and
        /// CheckCompositeIndexInUse returns true either way. Nothing in this class removes codes;
        /// only AInitialize replaces the list.
        /// </summary>
        public void AddCompositeIndexCodeToUsedList(string p_compositeIndexCode)
        {
            _listCompositeIndexCodesInUse.Add(p_compositeIndexCode);
        }

        /// <summary>
        /// Returns a new list holding each registered object of the type cast to T, in registration
        /// order, and needs the dictionary to exist. An unregistered type gives an empty list, and
        /// an object that is not a T throws InvalidCastException. Changing the returned list leaves
        /// the registry unchanged, though the objects themselves are shared.
        /// </summary>
        public List<T> GetListBusinessObjectVOByType<T>(BusinessObject.BusinessObjectType p_businessObjectType)
        {
            if(!_dictBusinessObjectVO.ContainsKey(p_businessObjectType))
            {
                return new List<T>();
            }

            List<T> __listResult = new List<T>();
            for (int i=0; i< _dictBusinessObjectVO[p_businessObjectType].Count; i++)
            {
                __listResult.Add((T)_dictBusinessObjectVO[p_businessObjectType][i]);
            }

            return __listResult;
        }

        /// <summary>
        /// Empties the registry but keeps the dictionary, so later calls that need it still find
        /// it. The caches, composite index codes and portfolio marker are left as they are.
        /// </summary>
        public void ClearDictBusinessObjectsVO()
        {
            if(_dictBusinessObjectVO != null)
            {
                _dictBusinessObjectVO.Clear();
            }
        }

        #endregion

        #region Cache related

        /// <summary>
        /// Builds a pending snapshot of every registered object's lists, labelled with
        /// p_timePeriodType, and needs the dictionary to exist. It has no effect on recalculation
        /// until CommitBusinessObjectVOsDataCache makes it the committed snapshot.
        /// </summary>
        public void BuildCacheBusinessObjectVOsDataStructureForPeriod(TimePeriodType p_timePeriodType)
        {
            _tempBusinessObjectVOsCachedData = new BusinessObjectsCacheDataStructure();
            _tempBusinessObjectVOsCachedData.CacheBusinessObjectVOsDataForPeriod(p_timePeriodType, _dictBusinessObjectVO);
        }

        /// <summary>
        /// Makes the pending snapshot the committed one and empties the pending slot. Calling it
        /// with no pending snapshot sets the committed one to null, which turns off cache loading.
        /// </summary>
        public void CommitBusinessObjectVOsDataCache()
        {
            _businessObjectVOsCachedData = _tempBusinessObjectVOsCachedData;
            _tempBusinessObjectVOsCachedData = null;
        }

        /// <summary>
        /// Drops both snapshots, so every later recalculation computes fresh data.
        /// </summary>
        public void ClearBusinessObjectVOsDataCache()
        {
            _businessObjectVOsCachedData = null;
            _tempBusinessObjectVOsCachedData = null;
        }

        #endregion
        #region Private varaibles 

        /// <summary>
        /// Stores, for one time period type, copies of each registered object's period lists, keyed
        /// by composite index code, security cusip or portfolio ID text, and writes them back on
        /// request.
        /// </summary>
        private class BusinessObjectsCacheDataStructure
        {
            public TimePeriodType timePeriodType { get { return _timePeriodType; } }

            /// <summary>
            /// Replaces all earlier contents with copies of the current lists. Each list is copied
            /// with new List, so adding or removing items on the object afterwards does not change
            /// the snapshot, but reference-type items are shared. A null list stays null. Two
            /// objects with the same key make Dictionary.Add throw.
            /// </summary>
            public void CacheBusinessObjectVOsDataForPeriod(TimePeriodType p_timePeriodType, Dictionary<BusinessObject.BusinessObjectType, List<object>> p_dictBusinessObjectVO)
            {

                _timePeriodType = p_timePeriodType;

                _dictCompositeIndexVOPeriodDataCache.Clear();
                _dictSecurityVOPeriodDataCache.Clear();
                _dictPortfolioVOPeriodDataCache.Clear();

                foreach (KeyValuePair<BusinessObject.BusinessObjectType, List<object>> __entry in p_dictBusinessObjectVO)
                {
                    BusinessObject.BusinessObjectType __businessObjectVOType = __entry.Key;
                    List<object> __listBusinessObjectVO = __entry.Value;

                    for (int i = 0; i < __listBusinessObjectVO.Count; i++)
                    {
                        // Types other than these three are passed over. Every object in the
                        // SECURITY list, groups included, must be castable to SecurityVO here.
                        switch (__businessObjectVOType)
                        {
                            case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                                CompositeIndexVO __compositeIndexVO = (CompositeIndexVO)__listBusinessObjectVO[i];

                                CompositeIndexVOPeriodDataCache __compositeIndexVOPeriodDataCache = new CompositeIndexVOPeriodDataCache();
                                __compositeIndexVOPeriodDataCache.listIndexRiskReturn = __compositeIndexVO.listIndexRiskReturn != null ? new List<CompositeIndexVO.IndexRiskReturn>(__compositeIndexVO.listIndexRiskReturn) : null;
                                __compositeIndexVOPeriodDataCache.listIndexWeeklyPrice = __compositeIndexVO.listIndexWeeklyPrice != null ? new List<CompositeIndexVO.IndexWeeklyPrice>(__compositeIndexVO.listIndexWeeklyPrice) : null;
                                __compositeIndexVOPeriodDataCache.listSecurityCUSIP = __compositeIndexVO.listSecurityCUSIP != null ? new List<string>(__compositeIndexVO.listSecurityCUSIP) : null;
                                _dictCompositeIndexVOPeriodDataCache.Add(__compositeIndexVO.code, __compositeIndexVOPeriodDataCache);
                                break;
                            case BusinessObject.BusinessObjectType.SECURITY:
                                SecurityVO __securityVO = (SecurityVO)__listBusinessObjectVO[i];

                                SecurityVOPeriodDataCache __securityVOPeriodDataCache = new SecurityVOPeriodDataCache();
                                __securityVOPeriodDataCache.listSecurityRiskReturn = __securityVO.listSecurityRiskReturn != null ? new List<SecurityVO.SecurityRiskReturn>(__securityVO.listSecurityRiskReturn) : null;
                                __securityVOPeriodDataCache.priceDataHistory = __securityVO.priceDataHistory != null ? new List<SecurityVO.PriceData>(__securityVO.priceDataHistory) : null;
                                __securityVOPeriodDataCache.balanceSheetHistory = __securityVO.balanceSheetHistory != null ? new List<BalanceSheetVO>(__securityVO.balanceSheetHistory) : null;
                                __securityVOPeriodDataCache.incomeStatementHistory = __securityVO.incomeStatementHistory != null ? new List<IncomeStatementVO>(__securityVO.incomeStatementHistory) : null;
                                _dictSecurityVOPeriodDataCache.Add(__securityVO.cusip, __securityVOPeriodDataCache);
                                break;
                            case BusinessObject.BusinessObjectType.PORTFOLIO:
                                PortfolioVO __portfolioVO = (PortfolioVO)__listBusinessObjectVO[i];

                                PortfolioVOPeriodDataCache __portfolioVOPeriodDataCache = new PortfolioVOPeriodDataCache();
                                __portfolioVOPeriodDataCache.listReturn = __portfolioVO.listReturn != null ? new List<PortfolioVO.PortfolioRiskReturn>(__portfolioVO.listReturn) : null;
                                __portfolioVOPeriodDataCache.listPositionReturn = __portfolioVO.listPositionReturn != null ? new List<PortfolioVO.PositionRiskReturn>(__portfolioVO.listPositionReturn) : null;
                                __portfolioVOPeriodDataCache.listTaxLot = __portfolioVO.listTaxLot != null ? new List<TaxLotVO>(__portfolioVO.listTaxLot) : null;
                                // Portfolios are keyed by the ToString text of portfolioID,
                                // matching the lookup in LoadCachedDataIntoBusinessObjectVO.
                                _dictPortfolioVOPeriodDataCache.Add(__portfolioVO.portfolioID.ToString(), __portfolioVOPeriodDataCache);
                                break;
                        }
                    }
                }
            }

            /// <summary>
            /// Assigns the cached lists to the object directly, not copies, so the object and the
            /// snapshot then share those lists, and later in-place changes reach the snapshot too.
            /// The object's key must be present, or the lookup throws KeyNotFoundException. Objects
            /// of any other type are left unchanged.
            /// </summary>
            public void LoadCachedDataIntoBusinessObjectVO(BusinessObject.BusinessObjectType p_businessObjectType, object p_businessObjectVO)
            {
                switch (p_businessObjectType)
                {
                    case BusinessObject.BusinessObjectType.COMPOSITE_INDEX:
                        CompositeIndexVO __compositeIndexVO = (CompositeIndexVO)p_businessObjectVO;
                        CompositeIndexVOPeriodDataCache __compositeIndexVOPeriodDataCache = _dictCompositeIndexVOPeriodDataCache[__compositeIndexVO.code];
                        __compositeIndexVO.listIndexRiskReturn = __compositeIndexVOPeriodDataCache.listIndexRiskReturn;
                        __compositeIndexVO.listIndexWeeklyPrice = __compositeIndexVOPeriodDataCache.listIndexWeeklyPrice;
                        __compositeIndexVO.listSecurityCUSIP = __compositeIndexVOPeriodDataCache.listSecurityCUSIP;
                        break;
                    case BusinessObject.BusinessObjectType.SECURITY:
                        SecurityVO __securityVO = (SecurityVO)p_businessObjectVO;
                        SecurityVOPeriodDataCache __securityVOPeriodDataCache = _dictSecurityVOPeriodDataCache[__securityVO.cusip];
                        __securityVO.listSecurityRiskReturn = __securityVOPeriodDataCache.listSecurityRiskReturn;
                        __securityVO.priceDataHistory = __securityVOPeriodDataCache.priceDataHistory;
                        __securityVO.balanceSheetHistory = __securityVOPeriodDataCache.balanceSheetHistory;
                        __securityVO.incomeStatementHistory = __securityVOPeriodDataCache.incomeStatementHistory;
                        break;
                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        PortfolioVO __portfolioVO = (PortfolioVO)p_businessObjectVO;
                        PortfolioVOPeriodDataCache __portfolioVOPeriodDataCache = _dictPortfolioVOPeriodDataCache[__portfolioVO.portfolioID.ToString()];
                        __portfolioVO.listReturn = __portfolioVOPeriodDataCache.listReturn;
                        __portfolioVO.listPositionReturn = __portfolioVOPeriodDataCache.listPositionReturn;
                        __portfolioVO.listTaxLot = __portfolioVOPeriodDataCache.listTaxLot;
                        break;
                }
            }

            /// <summary>
            /// Logs the period type and, for each cached object, the counts of its lists, plus one
            /// line per position return for portfolios. It reads Count on every list, so it expects
            /// none of them to be null.
            /// </summary>
            public void DebugCachedData()
            {
                Debug.Log("-----------------------DebugCachedData-----------------------");

                Debug.Log("_timePeriodType: " + _timePeriodType);

                Debug.Log("----CompositeIndexVOPeriodDataCache");
                foreach (KeyValuePair<string, CompositeIndexVOPeriodDataCache> __entry in _dictCompositeIndexVOPeriodDataCache)
                {
                    Debug.Log("code: " + __entry.Key + " | listIndexRiskReturn: " + __entry.Value.listIndexRiskReturn.Count + " | listIndexWeeklyPrice: " + __entry.Value.listIndexWeeklyPrice.Count + " | listSecurityCUSIP: " + __entry.Value.listSecurityCUSIP.Count);
                }

                Debug.Log("----PortfolioVOPeriodDataCache");
                foreach (KeyValuePair<string, PortfolioVOPeriodDataCache> __entry in _dictPortfolioVOPeriodDataCache)
                {
                    Debug.Log("id: " + __entry.Key + " | listReturn: " + __entry.Value.listReturn.Count + " | listPositionReturn: " + __entry.Value.listPositionReturn.Count + " | listTaxLot: " + __entry.Value.listTaxLot.Count);
                    for (int i=0; i< __entry.Value.listPositionReturn.Count; i++)
                    {
                        Debug.Log("Position: " + __entry.Value.listPositionReturn[i].cusip + " | Date: " + __entry.Value.listPositionReturn[i].asOfDate + " | Risk: " + __entry.Value.listPositionReturn[i].riskByTotalReturn + " | Return: " + __entry.Value.listPositionReturn[i].cumulativeUnrealizedReturn);
                    }
                }

                Debug.Log("----SecurityVOPeriodDataCache");
                foreach (KeyValuePair<string, SecurityVOPeriodDataCache> __entry in _dictSecurityVOPeriodDataCache)
                {
                    Debug.Log("cusip: " + __entry.Key + " | listSecurityRiskReturn: " + __entry.Value.listSecurityRiskReturn.Count + " | priceDataHistory: " + __entry.Value.priceDataHistory.Count + " | balanceSheetHistory: " + __entry.Value.balanceSheetHistory.Count + " | incomeStatementHistory: " + __entry.Value.incomeStatementHistory.Count);
                }
            }

            #region Private variables

            /// <summary>
            /// Per-type snapshot tables. They are created once with the instance and emptied at
            /// each CacheBusinessObjectVOsDataForPeriod call.
            /// </summary>
            private Dictionary<string, CompositeIndexVOPeriodDataCache> _dictCompositeIndexVOPeriodDataCache = new Dictionary<string, CompositeIndexVOPeriodDataCache>();
            private Dictionary<string, SecurityVOPeriodDataCache> _dictSecurityVOPeriodDataCache = new Dictionary<string, SecurityVOPeriodDataCache>();
            private Dictionary<string, PortfolioVOPeriodDataCache> _dictPortfolioVOPeriodDataCache = new Dictionary<string, PortfolioVOPeriodDataCache>();

            /// <summary>
            /// RecalculateIndividualBusinessObjectVO compares this with the current period's type
            /// to decide whether the snapshot applies.
            /// </summary>
            private TimePeriodType _timePeriodType;

            #endregion
        }

        /// <summary>
        /// Holds one composite index's copied lists. Copying the struct on lookup copies only the
        /// list references, not the lists.
        /// </summary>
        private struct CompositeIndexVOPeriodDataCache
        {
            public List<CompositeIndexVO.IndexRiskReturn> listIndexRiskReturn;
            public List<CompositeIndexVO.IndexWeeklyPrice> listIndexWeeklyPrice;
            public List<string> listSecurityCUSIP;
        }

        /// <summary>
        /// Holds one portfolio's copied lists, found by portfolio ID text.
        /// </summary>
        private struct PortfolioVOPeriodDataCache
        {
            public List<TaxLotVO> listTaxLot;
            public List<PortfolioVO.PortfolioRiskReturn> listReturn;
            public List<PortfolioVO.PositionRiskReturn> listPositionReturn;
        }

        /// <summary>
        /// Holds one security's copied lists, found by cusip.
        /// </summary>
        private struct SecurityVOPeriodDataCache
        {
            public List<SecurityVO.PriceData> priceDataHistory;
            public List<SecurityVO.SecurityRiskReturn> listSecurityRiskReturn;
            public List<BalanceSheetVO> balanceSheetHistory;
            public List<IncomeStatementVO> incomeStatementHistory;
        }

        /// <summary>
        /// Registered objects per type; null until AddBusinessObjectVO first runs.
        /// </summary>
        private Dictionary<BusinessObject.BusinessObjectType, List<object>> _dictBusinessObjectVO;
        /// <summary>
        /// Filled by InitializeCalculationPriority; RecalculateBusinessObjectVOs walks it by index.
        /// </summary>
        private List<BusinessObject.BusinessObjectType> _listCalculationPriority;
        private List<string> _listCompositeIndexCodesInUse;

        /// <summary>
        /// Derived start and end dates of the last portfolio recalculation; both are
        /// DateTime.MinValue after a reset.
        /// </summary>
        private DateTime _portfolioLastRecalculatedPeriodStartDate;
        private DateTime _portfolioLastRecalculatedPeriodEndDate;
        /// <summary>
        /// Portfolios already calculated for the marker dates, compared by the HashSet's default
        /// equality for objects.
        /// </summary>
        private HashSet<object> _setPortfolioVORecalculatedForLastPeriod = new HashSet<object>();

        /// <summary>
        /// Pending snapshot from BuildCacheBusinessObjectVOsDataStructureForPeriod, moved to the
        /// committed field by CommitBusinessObjectVOsDataCache.
        /// </summary>
        private BusinessObjectsCacheDataStructure _tempBusinessObjectVOsCachedData;
        /// <summary>
        /// Committed snapshot read by RecalculateIndividualBusinessObjectVO; while it is null,
        /// every object is computed fresh.
        /// </summary>
        private BusinessObjectsCacheDataStructure _businessObjectVOsCachedData;
        #endregion
    }
}
