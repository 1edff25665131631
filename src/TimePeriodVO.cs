/*
 * Keeps per-frequency lists of trade dates in ascending order, plus a selected period and page
 * within them, and converts between dates and step indexes. InitializeTradeDatesForFrequency
 * registers a full list, SetEarliestAndLatestDates copies the slice between two of its dates into
 * the environment list, and SetCurrentPeriod then finds the period's dates in that environment
 * list; the calls must come in this order because each one reads the dictionary the previous one
 * fills. Period steps are offsets from _currentPeriod.startStep, while environment steps are raw
 * indexes into the environment list. Clone copies the period and page but shares both dictionaries
 * with the original.
 */
using System;
using Beltato;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TimePeriodVO : System.ICloneable
{
    /// <summary>
    /// Each list is stored by reference exactly as passed to InitializeTradeDatesForFrequency, not
    /// copied.
    /// </summary>
    private   Dictionary<AnalysisFrequencyType, List<DateTime>>   _dictListTradeDates;        // A stripped down dates for 1D, 1W, 1M
    /// <summary>
    /// Replaced by a new list on every SetEarliestAndLatestDates call, so a list fetched earlier
    /// keeps the old dates.
    /// </summary>
    private   Dictionary<AnalysisFrequencyType, List<DateTime>>   _dictListEnvironmentDates;  // True trade dates. This is fed into the environment

    /// <summary>
    /// Null until a SetCurrentPeriod overload runs; GetStepForDate and the getDateForStep methods
    /// log and return a default value while it is null.
    /// </summary>
    private   CurrentTimePeriod                                   _currentPeriod;

    /// <summary>
    /// Returns the live dictionary, so callers can change the stored lists.
    /// </summary>
    public Dictionary<AnalysisFrequencyType, List<DateTime>> dictListEnvironmentDates
    {
        get{ return _dictListEnvironmentDates; }
    }

    public CurrentTimePeriod currentPeriod
    {
        get{ return _currentPeriod; }
    }

    /// <summary>
    /// Steps come from looking the dates up in the environment list for the frequency, so
    /// SetEarliestAndLatestDates must have filled that list first. Example: list [Jan 2, Jan 3, Jan
    /// 6, Jan 7] with Jan 4 to Jan 7 gives startStep 2 (snapped forward to Jan 6) and endStep 3,
    /// and the page covers period steps 0 to 1. The page dates keep Jan 4 as passed, not the
    /// snapped date. A start date after every list date makes startStep -1.
    /// </summary>
    public void SetCurrentPeriod(   DateTime            p_startDate, 
                                    DateTime            p_endDate, 
                                    TimePeriodType      p_timePeriodType,
                                    AnalysisFrequencyType p_analysisFrequencyType)
    {
        _currentPeriod = new CurrentTimePeriod();

        _currentPeriod.timePeriodType           = p_timePeriodType;
        _currentPeriod.analysisFrequencyType    = p_analysisFrequencyType;

        _currentPeriod.startDate                = p_startDate;
        _currentPeriod.endDate                  = p_endDate;

        // A start date missing from the list starts the period at the next date in the list.
        currentPeriod.startStep                 = _dictListEnvironmentDates[p_analysisFrequencyType].Contains(p_startDate) ? _dictListEnvironmentDates[p_analysisFrequencyType].FindIndex(x => x == p_startDate) : _dictListEnvironmentDates[p_analysisFrequencyType].FindIndex(x => x > p_startDate);
        // An end date missing from the list ends the period at the date before it in the list.
        currentPeriod.endStep                   = _dictListEnvironmentDates[p_analysisFrequencyType].Contains(p_endDate)   ? _dictListEnvironmentDates[p_analysisFrequencyType].FindIndex(x => x == p_endDate) : _dictListEnvironmentDates[p_analysisFrequencyType].FindLastIndex(x => x < p_endDate);

        _currentPeriod.currentPage                  = new CurrentTimePeriod.CurrentPeriodPage();
        _currentPeriod.currentPage.startPageDate    = _currentPeriod.startDate ;
        _currentPeriod.currentPage.endPageDate      = _currentPeriod.endDate;

        currentPeriod.currentPage.startPageStep     = 0;
        currentPeriod.currentPage.endPageStep       = currentPeriod.endStep - currentPeriod.startStep;
    }

    /// <summary>
    /// Stores the period and page exactly as given, with no lookup against the date lists, so the
    /// steps must already match the environment list; datesPerPage is left at 0.
    /// </summary>
    public void SetCurrentPeriod(   DateTime            p_startDate, 
                                    int                 p_startStep,
                                    DateTime            p_endDate, 
                                    int                 p_endStep,
                                    TimePeriodType      p_timePeriodType,
                                    AnalysisFrequencyType p_analysisFrequencyType,

                                    DateTime            p_pageStartDate, 
                                    int                 p_pageStartStep,
                                    DateTime            p_pageEndDate, 
                                    int                 p_pageEndStep)
    {
        _currentPeriod = new CurrentTimePeriod();

        _currentPeriod.timePeriodType           = p_timePeriodType;
        _currentPeriod.analysisFrequencyType    = p_analysisFrequencyType;

        _currentPeriod.startDate                = p_startDate;
        _currentPeriod.endDate                  = p_endDate;
        
        currentPeriod.startStep                 = p_startStep;
        currentPeriod.endStep                   = p_endStep;

        _currentPeriod.currentPage                  = new CurrentTimePeriod.CurrentPeriodPage();
        _currentPeriod.currentPage.startPageDate    = p_pageStartDate;
        _currentPeriod.currentPage.endPageDate      = p_pageEndDate;

        currentPeriod.currentPage.startPageStep     = p_pageStartStep;
        currentPeriod.currentPage.endPageStep       = p_pageEndStep;
    }


    /// <summary>
    /// Changes only the page dates; startPageStep and endPageStep keep their old values, and a
    /// period must already be set.
    /// </summary>
    public void SetCurrentPageDates(DateTime p_pageStartDate, DateTime p_pageEndDate)
    {
        _currentPeriod.currentPage.startPageDate    = p_pageStartDate;
        _currentPeriod.currentPage.endPageDate      = p_pageEndDate;
    }


    // This simply registers the list of dates for a specific frequency
    public void InitializeTradeDatesForFrequency(AnalysisFrequencyType p_analysisFrequencyType, List<DateTime> p_listTradeDates )
    {
        // Created on the first registration.
        if (_dictListTradeDates == null)
        {
            _dictListTradeDates = new Dictionary<AnalysisFrequencyType, List<DateTime>>();
        }

        // A second call for the same frequency replaces the stored list instead of merging into
        // it.
        if (!_dictListTradeDates.ContainsKey(p_analysisFrequencyType))
        {
            _dictListTradeDates.Add(p_analysisFrequencyType, p_listTradeDates);
        }
        else
        {
            _dictListTradeDates[p_analysisFrequencyType] = p_listTradeDates;
        }
    }


    /// <summary>
    /// Both dates need exact matches in the trade list. Example: trade list [A, B, C, D, E] with B
    /// and D copies [B, C, D]. A missing latest date gives index -1 and leaves the slice empty, an
    /// earliest date after the latest also leaves it empty, and a missing earliest date makes the
    /// loop start at index -1, where the list indexer throws.
    /// </summary>
    public void SetEarliestAndLatestDates(DateTime p_earliestDate, DateTime p_latestDate, AnalysisFrequencyType p_analysisFrequencyType)
    {
        int earliestIndex   = _dictListTradeDates[p_analysisFrequencyType].FindIndex(x => x == p_earliestDate);
        int latestIndex     = _dictListTradeDates[p_analysisFrequencyType].FindIndex(x => x == p_latestDate);

        if (_dictListEnvironmentDates == null)
        {
            _dictListEnvironmentDates = new Dictionary<AnalysisFrequencyType, List<DateTime>>();
        }

        if (!_dictListEnvironmentDates.ContainsKey(p_analysisFrequencyType))
        {
            _dictListEnvironmentDates.Add(p_analysisFrequencyType, new List<DateTime>());
        }
        else
        {
            // A fresh list is assigned rather than the old one cleared, so a clone sharing this
            // dictionary sees the new list too.
            _dictListEnvironmentDates[p_analysisFrequencyType] = new List<DateTime>();
        }
        
        for (int i=earliestIndex; i<=latestIndex; i++)
        {
            _dictListEnvironmentDates[p_analysisFrequencyType].Add(_dictListTradeDates[p_analysisFrequencyType][i]);
        }
    }


    /// <summary>
    /// Returns the date after p_date in the environment list; when p_date is the last date or is
    /// absent, p_date itself comes back, so an unchanged result means no later date was found.
    /// </summary>
    public DateTime getNextEnvironmentDate(DateTime p_date, AnalysisFrequencyType p_type)
    {
        DateTime       nearestDate        = p_date;
        int            findIndex;

        findIndex       = _dictListEnvironmentDates[p_type].FindIndex(x => x == p_date);
        if (findIndex != -1) // if found
        {
            if(findIndex != _dictListEnvironmentDates[p_type].Count - 1) // not last item
            {
                nearestDate = _dictListEnvironmentDates[p_type][findIndex + 1];   
            }
        }
        else
        {
            Debug.Log("Date not found for index " + p_date);
        }


        return nearestDate;        
    }

    /// <summary>
    /// Returns false when the date is the first one or is not in the list.
    /// </summary>
    public bool containsPreviousDate(DateTime p_date, AnalysisFrequencyType p_type)
    {
        int            findIndex        = _dictListEnvironmentDates[p_type].FindIndex(x => x == p_date);
        if (findIndex <= 0) // first item or not found ?
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Same as getNextEnvironmentDate in the other direction: it returns the date before p_date, or
    /// p_date itself when p_date is first or absent.
    /// </summary>
    public DateTime getPreviousEnvironmentDate(DateTime p_date, AnalysisFrequencyType p_type)
    {
        DateTime       nearestDate        = p_date;
        int            findIndex;

        findIndex       = _dictListEnvironmentDates[p_type].FindIndex(x => x == p_date);
        if (findIndex != -1) // if found
        {
            if (findIndex > 0) // not first item
            {
                nearestDate = _dictListEnvironmentDates[p_type][findIndex - 1];
            }
        }
        else
        {
            Debug.Log("Date not found for index " + p_date);
        }

        return nearestDate;
    }


    /// <summary>
    /// Uses the current period's frequency, so a period must be set before this is called.
    /// </summary>
    public int getStepForDate(DateTime p_date)
    {
        return GetStepForDate(p_date, _currentPeriod.analysisFrequencyType);
    }

    /// <summary>
    /// Converts a date into a step counted from the period start. Example: startStep 2 and a date
    /// at list index 5 give step 3; a date missing from the list gives -1 - startStep, here -3.
    /// </summary>
    public int GetStepForDate(DateTime p_dateTime, AnalysisFrequencyType p_analysisFrequencyType)
    {
        if (_currentPeriod == null)
        {
            Debug.Log("CURRENT PERIOD NOT SET!!!");

            return -1;
        }
        
        return _dictListEnvironmentDates[p_analysisFrequencyType].FindIndex(x => x == p_dateTime) - _currentPeriod.startStep;
    }


    /// <summary>
    /// Pages are counted backwards from the last environment date in blocks of 10 steps. Example:
    /// with 50 environment dates and startStep 5, periodStepIndex is 44; a date at step 30 is 14
    /// steps from the end and falls on page 1, and steps 35 to 44 form page 0.
    /// </summary>
    public int GetPageIndexForDate(DateTime p_date)
    {
        int     dateStepIndex       = getStepForDate(p_date);
        int     periodStepIndex     = _dictListEnvironmentDates[_currentPeriod.analysisFrequencyType].Count - 1 - _currentPeriod.startStep; // inversed, we start at the left. from 0 to x
        int     stepsPerPage        = 10;

        int     pageIndex           = Mathf.FloorToInt(Mathf.Abs(dateStepIndex - periodStepIndex) / (float)stepsPerPage);                      // since we start at the last page, the page index are inversed as well. From x to 0

        return pageIndex;
    }

    /// <summary>
    /// Same paging, but over raw environment indexes, after snapping the date down to the closest
    /// earlier trade date. A date before the first trade date snaps to DateTime.MinValue, which
    /// IndexOf gives as -1; with 50 dates that lands on page 5.
    /// </summary>
    public int GetPageIndexForDate(DateTime p_date, AnalysisFrequencyType p_analysisFrequencyType)
    {
        int     dateStepIndex       = _dictListEnvironmentDates[p_analysisFrequencyType].IndexOf(GetClosestTradeDateDescending(p_date, p_analysisFrequencyType));
        int     periodStepIndex     = _dictListEnvironmentDates[p_analysisFrequencyType].Count - 1; // inversed, we start at the left. from 0 to x
        int     stepsPerPage        = 10;

        int     pageIndex           = Mathf.FloorToInt(Mathf.Abs(dateStepIndex - periodStepIndex) / (float)stepsPerPage);    

        return pageIndex;
    }


    /// <summary>
    /// Adds p_step to startStep to index the environment list; an index at or past the end of the
    /// list returns DateTime.MinValue, the same value returned when no period is set.
    /// </summary>
    public DateTime getDateForStepInPeriod(int p_step)
    {
        DateTime       foundDate          = new DateTime();

        if (_currentPeriod == null)
        {
            Debug.Log("CURRENT PERIOD NOT SET!!!");

            return foundDate;
        }   

        int         findIndex           = _currentPeriod.startStep + p_step;
        if (findIndex < _dictListEnvironmentDates[_currentPeriod.analysisFrequencyType].Count)
        {
            foundDate = _dictListEnvironmentDates[_currentPeriod.analysisFrequencyType][findIndex];
        }

        return foundDate;
    }

    /// <summary>
    /// Like getDateForStepInPeriod, but also offset by the page's startPageStep. Example: startStep
    /// 2, startPageStep 10 and p_step 3 read list index 15.
    /// </summary>
    public DateTime getDateForStepInPage(int p_step)
    {
        DateTime       foundDate          = new DateTime();

        if (_currentPeriod == null)
        {
            Debug.Log("CURRENT PERIOD NOT SET!!!");

            return foundDate;
        }

        if (_currentPeriod.currentPage == null)
        {
            Debug.Log("CURRENT PAGE NOT SET!!!");

            return foundDate;
        }

        int         findIndex           = _currentPeriod.startStep + _currentPeriod.currentPage.startPageStep + p_step;
        if (findIndex < _dictListEnvironmentDates[_currentPeriod.analysisFrequencyType].Count)
        {
            foundDate = _dictListEnvironmentDates[_currentPeriod.analysisFrequencyType][findIndex];
        }


        return foundDate;
    }

    /// <summary>
    /// Returns the environment date before p_date through getPreviousEnvironmentDate, or p_date
    /// itself when it is first or absent.
    /// </summary>
    public DateTime getNearestDate(DateTime p_date, AnalysisFrequencyType p_type)
    {
        return  getPreviousEnvironmentDate(p_date, p_type);
    }


    /// <summary>
    /// Counts only the environment slice, not the full trade list registered for the frequency.
    /// </summary>
    public int getNumberOfTradeDatesForFrequency(AnalysisFrequencyType p_analysisFrequency)
    {
        return _dictListEnvironmentDates[p_analysisFrequency].Count;
    }


    /// <summary>
    /// Checks only the current period's frequency list, using exact DateTime equality that includes
    /// the time of day.
    /// </summary>
    public bool ContainsDate(DateTime p_date)
    {
        return _dictListEnvironmentDates[_currentPeriod.analysisFrequencyType].Contains(p_date);
    }


    // if not found, it'll find the closest date to this date
    public DateTime GetClosestTradeDateDescending(DateTime p_date)
    {
        return GetClosestTradeDateDescending(p_date, currentPeriod.analysisFrequencyType);
    }

    /// <summary>
    /// Scans from the newest date backwards, comparing ticks, and returns the latest list date at
    /// or before p_date. Example: for [Jan 2, Jan 3, Jan 6], Jan 5 gives Jan 3, and any date before
    /// Jan 2 gives DateTime.MinValue.
    /// </summary>
    public DateTime GetClosestTradeDateDescending(DateTime p_date, AnalysisFrequencyType p_analysisFrequency)
    {
        List<DateTime>  currentTradeDates   = _dictListEnvironmentDates[p_analysisFrequency];

        for (int i=currentTradeDates.Count-1; i>=0; i--)
        {
            if (currentTradeDates[i].Ticks <= p_date.Ticks)
            {
                return currentTradeDates[i];
            }
        }


        return DateTime.MinValue;
    }
    public DateTime GetClosestTradeDateAscending(DateTime p_date)
    {
        return GetClosestTradeDateAscending(p_date, _currentPeriod.analysisFrequencyType);
    }

    /// <summary>
    /// Scans forwards and returns the first list date at or after p_date. With the same list, Jan 5
    /// gives Jan 6, and a date after Jan 6 gives DateTime.MinValue.
    /// </summary>
    public DateTime GetClosestTradeDateAscending(DateTime p_date, AnalysisFrequencyType p_analysisFrequencyType)
    {
        List<DateTime>  currentTradeDates   = _dictListEnvironmentDates[p_analysisFrequencyType];

        for (int i=0; i < currentTradeDates.Count; i++)
        {
            if (p_date.Ticks <= currentTradeDates[i].Ticks)
            {
                return currentTradeDates[i];
            }
        }


        return DateTime.MinValue;
    }

    /// <summary>
    /// Index 0 is the earliest date only while the list stays ascending; an empty list throws here,
    /// as it does in GetLatestEnvironmentDate.
    /// </summary>
    public DateTime GetEarliestEnvironmentDate()
    {
        return _dictListEnvironmentDates[_currentPeriod.analysisFrequencyType][0];
    }

    public DateTime  GetLatestEnvironmentDate()
    {
        return GetLatestEnvironmentDate(currentPeriod.analysisFrequencyType);
    }

    public DateTime GetLatestEnvironmentDate(AnalysisFrequencyType p_analysisFrequency)
    {
        return _dictListEnvironmentDates[p_analysisFrequency][_dictListEnvironmentDates[p_analysisFrequency].Count-1];
    }


    /// <summary>
    /// Returns the raw environment index of the exact date, or -1 when it is absent; GetStepForDate
    /// subtracts startStep from this same index.
    /// </summary>
    public int GetStepForEnvironmentDate(DateTime p_date)
    {
        return GetStepForEnvironmentDate(p_date, _currentPeriod.analysisFrequencyType);
    }

    public int GetStepForEnvironmentDate(DateTime p_date, AnalysisFrequencyType p_analysisFrequency)
    {
        return _dictListEnvironmentDates[p_analysisFrequency].FindIndex(x => x == p_date);
    }

    public DateTime GetDateForEnvironmentStep(int p_step)
    {
        return GetDateForEnvironmentStep(p_step, _currentPeriod.analysisFrequencyType);
    }

    /// <summary>
    /// p_step is a raw index into the environment list, not a period step, and any step outside the
    /// list, negative or too large, returns DateTime.MinValue.
    /// </summary>
    public DateTime GetDateForEnvironmentStep(int p_step, AnalysisFrequencyType p_analysisFrequency)
    {
        List<DateTime>  currentTradeDates   = _dictListEnvironmentDates[p_analysisFrequency];

        if (p_step < 0 || p_step >= currentTradeDates.Count)
        {
            return DateTime.MinValue;
        }


        return currentTradeDates[p_step];
    }


    /// <summary>
    /// The period and page are new objects with their fields copied, and a null period or page in
    /// the source still gives an empty one in the clone. Both date dictionaries are shared once
    /// they exist, so calling SetEarliestAndLatestDates or InitializeTradeDatesForFrequency on
    /// either instance changes what both see.
    /// </summary>
    public object Clone()
    {
        TimePeriodVO clonedVO       = new TimePeriodVO();

        clonedVO._currentPeriod     = new CurrentTimePeriod();
        if (_currentPeriod != null)
        {
            clonedVO._currentPeriod.startDate       = _currentPeriod.startDate;
            clonedVO._currentPeriod.endDate         = _currentPeriod.endDate;
            clonedVO._currentPeriod.startStep       = _currentPeriod.startStep;
            clonedVO._currentPeriod.endStep         = _currentPeriod.endStep;

            clonedVO._currentPeriod.analysisFrequencyType   = _currentPeriod.analysisFrequencyType;
            clonedVO._currentPeriod.timePeriodType          = _currentPeriod.timePeriodType;

            clonedVO._currentPeriod.currentPage             = new CurrentTimePeriod.CurrentPeriodPage();
            if (_currentPeriod.currentPage != null)
            {
                clonedVO._currentPeriod.currentPage.startPageDate   = _currentPeriod.currentPage.startPageDate;
                clonedVO._currentPeriod.currentPage.endPageDate     = _currentPeriod.currentPage.endPageDate;

                clonedVO.currentPeriod.currentPage.startPageStep    = _currentPeriod.currentPage.startPageStep;
                clonedVO.currentPeriod.currentPage.endPageStep      = _currentPeriod.currentPage.endPageStep;
                clonedVO.currentPeriod.currentPage.datesPerPage     = _currentPeriod.currentPage.datesPerPage;
            }
            
        }

        clonedVO._dictListEnvironmentDates = _dictListEnvironmentDates;
        clonedVO._dictListTradeDates       = _dictListTradeDates;


        return clonedVO;
    }


    /// <summary>
    /// Mutable period state: the dates as requested, their step indexes in the environment list,
    /// and a page window whose steps are offsets added to startStep.
    /// </summary>
    public class CurrentTimePeriod
    {
        public AnalysisFrequencyType    analysisFrequencyType;
        public TimePeriodType           timePeriodType;

        public DateTime                 startDate;
        public DateTime                 endDate;
        public int                      startStep;
        public int                      endStep;

        public CurrentPeriodPage        currentPage;

        public class CurrentPeriodPage
        {
            public DateTime startPageDate;
            public DateTime endPageDate;

            public int      startPageStep;
            public int      endPageStep;
            /// <summary>
            /// Clone copies this, but neither SetCurrentPeriod overload sets it, so it stays 0
            /// unless assigned directly.
            /// </summary>
            public int      datesPerPage;
        }
    }
}
