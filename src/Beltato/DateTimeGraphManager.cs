/*
 * Plots one or more float series against a list of dates on a 3D line graph, spacing samples
 * evenly along X by their index. Initialize stores the dates, the Y series and the colors.
 * GenerateLinePositions and UpdateMeshLines turn each series into Line3D points inside the graph's
 * local bounds. BuildXLabels places date labels under the samples and interpolates by whole days
 * for label dates that fall between samples. The lookup helpers work the other way, from a date to
 * an interpolated Y value or local point, and from a screen position to the nearest sample date.
 * All of them assume _listDatesInTime is in ascending order with one date per Y value.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Beltato
{
    public class DateTimeGraphManager : AbstractGraph
    {
        
        #region Variables

        /// <summary>
        /// The X value range starts as 0 to 1 centred on 0.5, since the min field defaults to 0.
        /// XValueCenter and XValueScale keep the center midway between min and max.
        /// </summary>
        protected float _graphXValueCenter = 0.5f;
        protected float _graphMaxXValue = 1f;

        /// <summary>
        /// Working date list that every date lookup, label placement and the Earliest/Latest
        /// properties read.
        /// </summary>
        protected List<DateTime> _listDatesInTime;
        protected List<BusinessObject> _listBusinessObjects;
        protected DateTime _earliestDate;
        protected DateTime _latestDate;
        
        /// <summary>
        /// Start and end X values that FitGraphWidthToXValues copies into the X range.
        /// </summary>
        protected float _XStartValue;
        protected float _XEndValue;

        protected float _graphMinXValue;

        protected List<DateTime> _listDatesInTimeDaily;
        protected List<List<float>> _YValuesDailyList;
        /// <summary>
        /// Starts empty so BuildXLabels can run before any label dates are assigned.
        /// </summary>
        protected List<DateTime> _listDateTimeLabelValues = new List<DateTime>();
        

        /// <summary>
        /// Local Z given to every X label.
        /// </summary>
        private float _zLabelX = -1f;
        
        #endregion

        
        

        #region UnityAccesors

        public GameObject graphBackdroObject
        {
            get {  return _graphBackdrop.gameObject; }
        }
        #endregion
        
        #region Initialize

        public void Initialize(List<DateTime> p_TimeValues, List<List<float>> p_YValues, List<Color> p_colors)
        {
            // The parameterless Initialize runs before the lists are stored.
            Initialize();
            
            // The outer lists are copied, so the caller adding or removing entries later does not
            // change the graph, but each inner Y list is still the caller's own instance. The
            // daily and working lists are the same object.
            _listDatesInTimeDaily = new List<DateTime>(p_TimeValues);
            _listDatesInTime = _listDatesInTimeDaily;
            
            _YValuesDailyList = new List<List<float>>(p_YValues);
            _YValues = _YValuesDailyList;
            
            _colors = new List<Color>(p_colors);
        }

        /// <summary>
        /// X comes from the index, not the date, at i/(count-1) of the width. Five values land at
        /// 0, 0.25, 0.5, 0.75 and 1 of _graphTotalLocalX past _graphMinLocalX. Y is normalised by
        /// the Y range: with min 10 and scale 20, a value of 15 sits at half of _graphTotalLocalY
        /// above _graphMinLocalY.
        /// </summary>
        protected override void GenerateLinePositions(List<float> p_lineYValues, Line3D p_line3D)
        {
            float YScale = YValueScale;
            float XScale = XValueScale;

            for (int i = 0; i < p_lineYValues.Count; i++)
            {
                Vector3 linePoint = new Vector3((float)i / (float)(p_lineYValues.Count - 1) * _graphTotalLocalX + _graphMinLocalX,
                    ((p_lineYValues[i] - _graphMinYValue) / YScale * _graphTotalLocalY) + _graphMinLocalY, 0f);

                
                p_line3D.LinePoint_Update(i, linePoint);
            }
            
            // Points are updated one at a time and the line is rebuilt once, after the loop.
            p_line3D.Positions_Rebuild();
        }
        
        #endregion

        #region Label Updates

        protected override void BuildXLabels()
        {
            // The first pass counts the label dates inside the data range so the pooled label
            // objects can be matched to that count.
            int numberOfLabels = 0;
            for (int i = 0; i < _listDateTimeLabelValues.Count; i++)
            {
                if (_listDateTimeLabelValues[i] >= EarliestDate && _listDateTimeLabelValues[i] <= LatestDate)
                {
                    numberOfLabels++;
                }
            }
            
            // Surplus labels are destroyed from the front of the list. Missing ones are
            // instantiated, aligned to the graph's rotation and parented under the line parent.
            while (_XLabelTransformList.Count > numberOfLabels)
            {
                Destroy(_XLabelTransformList[0].gameObject);
                _XLabelTransformList.RemoveAt(0);
            }
            while (_XLabelTransformList.Count < numberOfLabels)
            {
                GameObject newLabel = Instantiate(_labelPrefab);
                newLabel.transform.rotation = _graphLinesParent.rotation;
                newLabel.transform.parent = _graphLinesParent;
                _XLabelTransformList.Add(newLabel.transform);
                // New labels start hidden while X labels are off.
                if (!_showingXLabels)
                {
                    newLabel.SetActive(false);
                }
            }


            // The second pass walks the same in-range dates in the same order, so currentLabel
            // indexes the pool built above.
            int currentLabel = 0;
            for (int i = 0; i < _listDateTimeLabelValues.Count; i++)
            {

                if (_listDateTimeLabelValues[i] >= EarliestDate && _listDateTimeLabelValues[i] <= LatestDate)
                {
                    // Labels are only switched on here, never off, so they stay hidden while X
                    // labels are off.
                    if (_showingXLabels)
                    {
                        _XLabelTransformList[currentLabel].gameObject.SetActive(true);
                    }

                    // The text shows the abbreviated month, a two-digit day and a four-digit year.
                    _XLabelTransformList[currentLabel].GetComponent<TextMesh>().text = _listDateTimeLabelValues[i].ToString("MMM dd, yyyy");
                    // The first and last dates are pinned to local X 0 and XWorldLength; every
                    // other date is placed from the sample positions.
                    if (_listDateTimeLabelValues[i] == EarliestDate)
                    {
                        _XLabelTransformList[currentLabel].localPosition = new Vector3(0f, _graphMinLocalY + XLabelOffsetFromLine, _zLabelX);
                    }
                    else if (_listDateTimeLabelValues[i] == LatestDate)
                    {
                        _XLabelTransformList[currentLabel].localPosition = new Vector3(XWorldLength, _graphMinLocalY + XLabelOffsetFromLine, _zLabelX);
                    }
                    else
                    {
                        // A date equal to a sample takes that sample's index position, matching
                        // GenerateLinePositions.
                        for (int j = 0; j < _listDatesInTime.Count; j++)
                        {
                            if (_listDatesInTime[j] == _listDateTimeLabelValues[i])
                            {
                                _XLabelTransformList[currentLabel].localPosition = new Vector3(((float)j) / ((float)(_listDatesInTime.Count - 1)) * _graphTotalLocalX + _graphMinLocalX,
                                    _graphMinLocalY + XLabelOffsetFromLine, _zLabelX);
                                break;
                            }
                            // interpolation
                            else if (_listDatesInTime[j] < _listDateTimeLabelValues[i] && _listDatesInTime[j + 1] > _listDateTimeLabelValues[i])
                            {
                                // A date between samples j and j+1 is placed proportionally inside
                                // that segment. With 5 samples and j=1 the segment spans 0.25 to
                                // 0.5 of the width; if the samples are 10 days apart and the label
                                // is 5 days after sample j, X lands at 0.375 of _graphTotalLocalX.
                                // This relies on the first Y series having as many values as there
                                // are dates.
                                float graphStart = (float)j / (float)(_YValues[0].Count - 1);
                                float graphLenghtPercentage = (float)(j + 1) / (float)(_YValues[0].Count - 1) - graphStart;
                                // calculate the time difference
                                var startToEnd = _listDatesInTime[j + 1] - _listDatesInTime[j];
                                // calculate the percentage of this date during all the time difference, fitted to a number over 0
                                var startToMiddle = _listDateTimeLabelValues[i] - _listDatesInTime[j];
                                // Days are whole numbers, so any part of a day is dropped before
                                // dividing.
                                float percentageOfTime = startToMiddle.Days / (float)startToEnd.Days;
                                // get the percentage of graph width
                                float percentageInX = graphStart + graphLenghtPercentage * percentageOfTime;
                                _XLabelTransformList[currentLabel].localPosition = new Vector3(percentageInX * _graphTotalLocalX + _graphMinLocalX,
                                    _graphMinLocalY + XLabelOffsetFromLine, _zLabelX);

                                break;
                            }

                        }
                    }
                    currentLabel++;
                }
            }
        }
        
        
        /// <summary>
        /// Replaces the X range with the stored start and end values and recentres on their
        /// midpoint, so 2 and 6 give min 2, max 6 and center 4.
        /// </summary>
        public override void FitGraphWidthToXValues()
        { 
            _graphMinXValue = _XStartValue;
            _graphMaxXValue = _XEndValue;
            _graphXValueCenter = (_graphMaxXValue + _graphMinXValue) / 2f;

        }
        #endregion

        #region Utilities

        /// <summary>
        /// Dates at or beyond either end return the first or last value. Otherwise the series is
        /// searched for an exact date or the pair of samples around it, and Y is interpolated
        /// linearly by whole days: for samples 10 days apart with values 10 and 20, a date 3 days
        /// after the first gives 10 + 10 × 0.3 = 13.
        /// </summary>
        public float GetLineYValueAtDateTime(int p_lineIndex, DateTime p_DateTimeValue)
        {
            if (p_DateTimeValue <= EarliestDate)
            {
                return _YValues[p_lineIndex][0];
            }
            else if (p_DateTimeValue >= LatestDate)
            {
                return _YValues[p_lineIndex][_YValues[p_lineIndex].Count - 1];
            }
            else
            {
                for (int i = 0; i < _YValues[p_lineIndex].Count; i++)
                {
                    var currentDateTimeVal = _listDatesInTime[i];
                    if (currentDateTimeVal == p_DateTimeValue)
                    {
                        return _YValues[p_lineIndex][i];
                    }
                    else
                    {
                        DateTime nextDateTimeVal = _listDatesInTime[i + 1];
                        if (currentDateTimeVal < p_DateTimeValue && nextDateTimeVal > p_DateTimeValue)
                        {
                            float timeDifference = (nextDateTimeVal - currentDateTimeVal).Days;
                            var percentage = (p_DateTimeValue - currentDateTimeVal).Days / timeDifference;

                            return ((_YValues[p_lineIndex][i + 1] - _YValues[p_lineIndex][i]) * percentage) + _YValues[p_lineIndex][i];
                        }
                    }
                }
            }

            // Reached only when no sample matches or brackets the date; negative infinity marks
            // the failure for callers.
            Debug.LogWarning($"GetLineYValueAtX broke with a p_lineIndex: {p_lineIndex} and p_DateTimeValue: {p_DateTimeValue}");
            
            return Mathf.NegativeInfinity;
        }
                
        
        /// <summary>
        /// Returns false with a default DateTime when the ray misses the graph.
        /// </summary>
        public bool GetDateTimeValueOfScreenPosition(Vector3 p_screenPosition, out DateTime p_dateTimeValue, out RaycastHit p_outHit)
        {
            if (RayCastGraph(p_screenPosition, out p_outHit))
            {
                // A temporary GameObject parented to the backdrop converts the world hit point
                // into backdrop-local X and is destroyed right after.
                Transform intersectionPoint = new GameObject().transform;
                intersectionPoint.position = p_outHit.point;
                intersectionPoint.parent = _graphBackdropTransform;
                // Local X is clamped to the backdrop half-range and mapped to a 0 to 1 fraction.
                float clampedOutputInPercentage = (Mathf.Clamp(intersectionPoint.localPosition.x, BackgroundOverHalfNegative, BackgroundOverHalf) + BackgroundOverHalf) / BackgroundOverPercentage;
                Destroy(intersectionPoint.gameObject);

                // The fraction snaps to the nearest sample, so no date between samples is ever
                // returned: with 11 dates, 0.34 gives index round(3.4) = 3.
                int listPosition = Mathf.RoundToInt(clampedOutputInPercentage * (_listDatesInTime.Count - 1));

                p_dateTimeValue = _listDatesInTime[listPosition];
                return true;
            }

            p_dateTimeValue = new DateTime();
            return false;
        }
        
        /// <summary>
        /// Returns one local point per line for the date, each with _linesTemporaryCenterOffset
        /// added. The points are read from the built Line3D geometry, so the lines must already be
        /// generated. An empty Y list, or a date that neither matches nor falls between samples,
        /// gives an empty list.
        /// </summary>
        public List<Vector3> GetLineLocalPositionsAtDateTime(DateTime p_DateTimeValue)
        {
            List<Vector3> toReturn = new List<Vector3>();
            if (_YValues.Count > 0)
            {
                if (p_DateTimeValue <= EarliestDate)
                {
                    for (int i = 0; i < _YValues.Count; i++)
                    {
                        toReturn.Add(_listLine3DGraphLines[i].GetLinePoint(0) + _linesTemporaryCenterOffset);
                    }
                }
                else if (p_DateTimeValue >= LatestDate)
                {
                    for (int i = 0; i < _YValues.Count; i++)
                    {
                        toReturn.Add(_listLine3DGraphLines[i].GetLinePoint(_listLine3DGraphLines[i].GetListLinePointsCount() - 1) + 
                                     _linesTemporaryCenterOffset);
                    }
                }
                else
                {
                    for (int i = 0; i < _YValues[0].Count; i++)
                    {
                        var currentDateTimeVal = _listDatesInTime[i];
                        
                        if (currentDateTimeVal == p_DateTimeValue)
                        {
                            for (int j = 0; j < _YValues.Count; j++)
                            {
                                toReturn.Add(_listLine3DGraphLines[j].GetLinePoint(i) + _linesTemporaryCenterOffset);
                            }
                            return toReturn;
                        }
                        else
                        {
                            DateTime nextDateTimeVal = _listDatesInTime[i+1];
                            
                            if (currentDateTimeVal < p_DateTimeValue && nextDateTimeVal > p_DateTimeValue)
                            {
                                // Sample spacing along X: XWorldLength 8 over 5 samples gives 2
                                // per step. X advances from point i by this spacing times the
                                // whole-day fraction, and Y moves the same fraction toward point
                                // i+1.
                                float IntervalTime = XWorldLength / (_YValues[0].Count - 1);

                                for (int j = 0; j < _YValues.Count; j++)
                                {
                                    // time difference and fraction of it to match p_DateTimeValue
                                    float timeDifference = (nextDateTimeVal - currentDateTimeVal).Days;
                                    var percentage = (p_DateTimeValue - currentDateTimeVal).Days / timeDifference;

                                    // compute difference in Y from point to point of the graph
                                    float differenceInYAxis = _listLine3DGraphLines[j].GetLinePoint(i + 1).y -
                                                              _listLine3DGraphLines[j].GetLinePoint(i).y;
                                    
                                    // Result = position of p_DateTimeValue
                                    toReturn.Add(new Vector3(_listLine3DGraphLines[j].GetLinePoint(
                                                                   i).x + percentage * IntervalTime,
                                                               differenceInYAxis * percentage + 
                                                               _listLine3DGraphLines[j].GetLinePoint(i).y) + 
                                                 _linesTemporaryCenterOffset);
                                }

                                return toReturn;
                            }
                        }
                    }
                }
            }

            return toReturn;
        }
            
        #region Accesors
        
        public TimeSpan TimeDuration
        {
            get
            {
                // Needs at least two dates; otherwise it returns a zero TimeSpan.
                if (_listDatesInTime != null && _listDatesInTime.Count >= 2)
                {
                    return _listDatesInTime[_listDatesInTime.Count - 1] - _listDatesInTime[0];
                }
                
                return new TimeSpan();
            }
        }
        
        public DateTime EarliestDate
        {
            get
            {
                // With no dates, returns default(DateTime).
                if (_listDatesInTime != null && _listDatesInTime.Count > 0)
                {
                    return _listDatesInTime[0];
                }
                
                return new DateTime();
            }
        }
        public DateTime LatestDate
        {
            get
            {
                if (_listDatesInTime != null && _listDatesInTime.Count > 0)
                {
                    return _listDatesInTime[_listDatesInTime.Count - 1];
                }
                
                return new DateTime();
            }
        }

        public List<DateTime> CurrentDateTimesList()
        {
            // Returns a copy, so callers cannot change the working date list.
            return new List<DateTime>(_listDatesInTime);
        }
        
        #endregion
        
        #region Accesors: Different from BusinessObject

        public List<DateTime> DateTimeLabelValue
        {
            get { return _listDateTimeLabelValues; }
            set
            { 
                // The caller's list is stored by reference, not copied, and the labels are rebuilt
                // at once.
                _listDateTimeLabelValues = value;
                BuildXLabels();
            }
        }

        public float XValueCenter
        {
            get
            {
                return _graphXValueCenter;
            }
            set
            {
                // Moves the range without changing its width: with center 0.5 and range 0 to 1,
                // setting 2 shifts both ends by 1.5, to 1.5 and 2.5.
                float differenceInValues = value - _graphXValueCenter;

                _graphXValueCenter = value;
                _graphMaxXValue = _graphMaxXValue + differenceInValues;
                _graphMinXValue = _graphMinXValue + differenceInValues;

            }
        }

        public float XValueScale
        {
            get
            {
                return _graphMaxXValue - _graphMinXValue;
            }
            set
            {
                // The width is applied symmetrically around the current center and its sign is
                // ignored: center 0.5 with scale -4 gives min -1.5 and max 2.5.
                float totalValueDistanceOverTwo = Mathf.Abs(value) / 2f;

                _graphMaxXValue = _graphXValueCenter + totalValueDistanceOverTwo;
                _graphMinXValue = _graphXValueCenter - totalValueDistanceOverTwo;
            }
        } 

        public float XValueMin
        {
            get
            {
                return _graphMinXValue;
            }
        }

        public float XValueMax
        {
            get
            {
                return _graphMaxXValue;
            }
        }

        #endregion
        
        #region GraphInterface - Functions

        public void FitXValuesToDataCenter()
        {
            // The center assigned here first shifts min and max; FitGraphWidthToXValues then sets
            // min, max and center again from the start and end values.
            XValueCenter = _XEndValue + _XStartValue / 2.0f;
            FitGraphWidthToXValues();
        }

        public void UpdateMeshLines()
        {
            // Rebuilds each line from the Y series at the same index, so _YValues needs at least
            // one series per line.
            for (int i = 0; i < _listLine3DGraphLines.Count; i++)
            {
                GenerateLinePositions(_YValues[i], _listLine3DGraphLines[i]);
            }
        }
        #endregion
        
        #endregion
        
    }
}
