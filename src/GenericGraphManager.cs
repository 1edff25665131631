/*
 * Draws line graphs whose Y samples are spread evenly from an X start value to an X end value, and
 * maps them into a movable X window running from _graphMinXValue to _graphMaxXValue. Initialize
 * stores the X range and copies of the series and colours. GenerateLinePositions scales each
 * sample into that window and the base-class Y window to get its local position.
 * FitGraphWidthToXValues, XValueCenter and XValueScale move or resize the window, and setting
 * XLabelValues rebuilds the axis labels against it. The query methods convert between X values,
 * interpolated line values or points, and screen raycast hits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class GenericGraphManager : AbstractGraph
{
    /// <summary>
    /// X of the first and last sample of every line; the samples in between are taken as evenly
    /// spaced.
    /// </summary>
    protected float _XStartValue;
    protected float _XEndValue;
    /// <summary>
    /// Left edge of the visible X window; together with _graphMaxXValue it defines XValueScale, and
    /// the defaults give a 0..1 window centred on 0.5.
    /// </summary>
    protected float _graphMinXValue;

    protected float _graphXValueCenter = 0.5f;
    protected float _graphMaxXValue = 1;

    protected List<float> _XLabelValues = new List<float>();

    public void Initialize(float p_XStartValue,
                           float p_XEndValue,
                           List<List<float>> p_YValues,
                           List<Color> p_colors)
    {
        Initialize();

        _XStartValue = p_XStartValue;
        _XEndValue = p_XEndValue;
        // The List copy constructors copy only the outer lists, so the inner Y series lists are
        // still the caller's objects.
        _YValues = new List<List<float>>(p_YValues);
        _colors = new List<Color>(p_colors);
    }

    protected override void GenerateLinePositions(List<float> p_lineYValues, Line3D p_line3D)
    {
        float graphWorldToValueYRatio = YValueScale;
        float graphWorldToValueXRatio = XValueScale;

        Vector3 newPosition;
        // Spacing in X between samples, for example start -1, end 1 and 6 samples gives 2/5 = 0.4
        // per step.
        float splitSize = Mathf.Abs((_XEndValue - _XStartValue) / (p_lineYValues.Count - 1));
        for (int i = 0; i < p_lineYValues.Count; i++)
        {
            // Each axis takes the value's fraction of its window and scales it to local size, for
            // example window -1..1 and sample i=1 at X -0.6 gives (-0.6+1)/2 = 0.2 of
            // _graphTotalLocalX past _graphMinLocalX.
            newPosition = new Vector3((i * splitSize + _XStartValue - _graphMinXValue) / graphWorldToValueXRatio * _graphTotalLocalX + _graphMinLocalX,
                                      (p_lineYValues[i] - _graphMinYValue) / graphWorldToValueYRatio * _graphTotalLocalY + _graphMinLocalY);
            p_line3D.LinePoint_Update(i, newPosition);
        }
        // Points are updated one at a time and the line is rebuilt once, after the loop.
        p_line3D.Positions_Rebuild();
    }

    public override void FitGraphWidthToXValues()
    {
        _graphMinXValue = _XStartValue;
        _graphMaxXValue = _XEndValue;
        // The centre is kept in step so that a later XValueScale change resizes around the data
        // midpoint, for example -1 and 1 give 0.
        _graphXValueCenter = (_graphMaxXValue + _graphMinXValue) / 2;
    }

    protected override void BuildXLabels()
    {
        // The first pass counts the labels inside the window, bounds included, so the pool of
        // label objects can be sized exactly.
        int labelsToInstantiate = 0;
        for (int i = 0; i < _XLabelValues.Count; i++)
        {
            if (_XLabelValues[i] >= _graphMinXValue && _XLabelValues[i] <= _graphMaxXValue)
            {
                labelsToInstantiate++;
            }
        }
        // Extra labels are destroyed from the front, and missing ones are created with the lines
        // parent's rotation before being parented to it.
        while (_XLabelTransformList.Count > labelsToInstantiate)
        {
            Destroy(_XLabelTransformList[0].gameObject);
            _XLabelTransformList.RemoveAt(0);
        }
        while (_XLabelTransformList.Count < labelsToInstantiate)
        {
            GameObject labelInstance = Instantiate(_labelPrefab) as GameObject;
            labelInstance.transform.rotation = _graphLinesParent.rotation;
            labelInstance.transform.parent = _graphLinesParent;
            _XLabelTransformList.Add(labelInstance.transform);
        }
        
        float XLocalWorldLength = _graphMaxXValue - _graphMinXValue;        
        int currentDisplayLabel = 0;
        // The second pass gives the visible values to the pooled transforms in list order; this
        // works because both passes use the same inclusive test. For example, in window -1..1 the
        // value 0.2 sits at 0.6 of the width, along the bottom edge offset by
        // XLabelOffsetFromLine, at z -1.
        for (int i = 0; i < _XLabelValues.Count; i++)
        {
            if (_XLabelValues[i] >= _graphMinXValue && _XLabelValues[i] <= _graphMaxXValue)
            {
                _XLabelTransformList[currentDisplayLabel].gameObject.SetActive(true);
                _XLabelTransformList[currentDisplayLabel].GetComponent<TextMesh>().text = _XLabelValues[i].ToString();
                _XLabelTransformList[currentDisplayLabel].localPosition = new Vector3((_XLabelValues[i] - _graphMinXValue) / XLocalWorldLength * _graphTotalLocalX + _graphMinLocalX, _graphMinLocalY + XLabelOffsetFromLine, -1f);
                currentDisplayLabel++;
            }
        }
    }

    /// <summary>
    /// X values at or outside the data range clamp to the first or last sample. Otherwise the loop
    /// finds the segment that holds X and interpolates linearly: with samples 0 and 1 at X -1 and
    /// -0.6, X -0.8 gives 0.5. Every result has _temporaryYValueOffset added. When no segment
    /// matches, a warning is logged and NegativeInfinity is returned.
    /// </summary>
    public float GetLineYValueAtX(int p_lineIndex, float p_XValue)
    {
        if (p_XValue <= _XStartValue) 
        {
            return _YValues[p_lineIndex][0] + _temporaryYValueOffset;
        }
        if (p_XValue >= _XEndValue)
        {
            return _YValues[p_lineIndex][_YValues[p_lineIndex].Count - 1] + _temporaryYValueOffset;
        }
        float firstSplitValueMagnitude;
        float secondSplitValueMagnitude;

        float splitSize = Mathf.Abs((_XEndValue - _XStartValue) / (_YValues[p_lineIndex].Count - 1));
        for (int i = 0; i < _YValues[p_lineIndex].Count; i++)
        {            
            firstSplitValueMagnitude = i * splitSize + _XStartValue;
            secondSplitValueMagnitude = firstSplitValueMagnitude + splitSize;

            if (firstSplitValueMagnitude == p_XValue)
            {
                return _YValues[p_lineIndex][i] + _temporaryYValueOffset;
            }
            else if (firstSplitValueMagnitude < p_XValue && secondSplitValueMagnitude > p_XValue)
            {
                float fractionBetweenDesiredX = (p_XValue - firstSplitValueMagnitude) / (secondSplitValueMagnitude - firstSplitValueMagnitude);
                return (_YValues[p_lineIndex][i + 1] - _YValues[p_lineIndex][i]) * fractionBetweenDesiredX + _YValues[p_lineIndex][i] + _temporaryYValueOffset;
            }
        }
        Debug.LogWarning("GetLineYValueAtX broke with a p_lineIndex: " + p_lineIndex + " and p_XValue: " + p_XValue);
        return Mathf.NegativeInfinity;
    }

    public bool GetXValueOfScreenPosition(Vector3 p_screenPosition, out float p_XValue, out RaycastHit p_outHit)
    {
        // A temporary child of the backdrop turns the world hit point into backdrop-local
        // coordinates. The clamped local x is shifted by BackgroundOverHalf and divided by
        // BackgroundOverPercentage to get a fraction of the X window, and the child is destroyed
        // afterwards. On a miss, X is 0 and the method returns false.
        if (RayCastGraph(p_screenPosition, out p_outHit))
        {
            Transform test = new GameObject().transform;
            test.position = p_outHit.point;
            test.parent = _graphBackdropTransform;

            p_XValue = XValueScale * ((Mathf.Clamp(test.localPosition.x, BackgroundOverHalfNegative, BackgroundOverHalf) + BackgroundOverHalf) / BackgroundOverPercentage) + XValueMin;
            Destroy(test.gameObject);
            return true;
        }
        p_XValue = 0;
        return false;
    }

    public bool GetXandYValueOfScreenPosition(Vector3 p_screenPosition,  out Vector2 p_XYValue, out RaycastHit p_outHit)
    {
        if (RayCastGraph(p_screenPosition, out p_outHit))
        {
            Transform testTransform = new GameObject().transform;
            testTransform.position = p_outHit.point;
            testTransform.parent = _graphBackdropTransform;

            // Local y + 0.5 is used as the fraction of the Y window, so local y -0.5 maps to
            // YValueMin. The offset is then added so that results agree with GetLineYValueAtX.
            p_XYValue = new Vector2(XValueScale * ((Mathf.Clamp(testTransform.localPosition.x, BackgroundOverHalfNegative, BackgroundOverHalf) + BackgroundOverHalf) / BackgroundOverPercentage) + XValueMin,
                                   YValueScale * (testTransform.localPosition.y + 0.5f) + YValueMin);
            p_XYValue.y += _temporaryYValueOffset;

            Destroy(testTransform.gameObject);
            return true;
        }
        p_XYValue = new Vector2();
        return false;
    }

    /// <summary>
    /// Returns one local point per line at the given X, read from the built Line3D points rather
    /// than from the raw values, so no Y offset is applied. The segment search uses the first
    /// line's sample count for every line, and with no lines the list comes back empty.
    /// </summary>
    public List<Vector3> GetLineLocalPositionsAtValueX(float p_XValue)
    {        
        List<Vector3> returnList = new List<Vector3>();
        if (_YValues.Count > 0)
        {
            if (p_XValue <= _XStartValue)
            {
                for (int i = 0; i < _YValues.Count; i++)
                {
                    returnList.Add(_listLine3DGraphLines[i].GetLinePoint(0));
                }
            }
            else if (p_XValue >= _XEndValue)
            {
                for (int i = 0; i < _YValues.Count; i++)
                {
                    returnList.Add(_listLine3DGraphLines[i].GetLinePoint(_listLine3DGraphLines[i].GetListLinePointsCount() - 1));
                }
            }
            else
            {
                float splitValueMagnitudeStart;
                float splitValueMagnitudeEnd;

                float splitSize = Mathf.Abs((_XEndValue - _XStartValue) / (_YValues[0].Count - 1));
                for (int i = 0; i < _YValues[0].Count; i++)
                {
                    splitValueMagnitudeStart = i * splitSize + _XStartValue;
                    splitValueMagnitudeEnd = splitValueMagnitudeStart + splitSize;

                    if (splitValueMagnitudeStart == p_XValue)
                    {
                        for (int j = 0; j < _YValues.Count; j++)
                        {
                            returnList.Add(_listLine3DGraphLines[j].GetLinePoint(i));
                        }
                    }
                    else if (splitValueMagnitudeStart < p_XValue && splitValueMagnitudeEnd > p_XValue)
                    {
                        float fractionBetweenDesiredX = (p_XValue - splitValueMagnitudeStart) / (splitValueMagnitudeEnd - splitValueMagnitudeStart);
                        // For example, XWorldLength 13 with 6 samples places points 2.6 world
                        // units apart in X.
                        float line3DRatioXToWorld = XWorldLength / (_YValues[0].Count - 1); //how many world units each linePoint X position is separated from another

                        float deltaY;
                        for (int j = 0; j < _YValues.Count; j++)
                        {
                            deltaY = _listLine3DGraphLines[j].GetLinePoint(i + 1).y - _listLine3DGraphLines[j].GetLinePoint(i).y;
                            // X advances by the same fraction of one step; Y is interpolated
                            // between the two stored points.
                            returnList.Add(new Vector3(_listLine3DGraphLines[j].GetLinePoint(i).x + (fractionBetweenDesiredX * line3DRatioXToWorld),
                                                                      deltaY * fractionBetweenDesiredX + _listLine3DGraphLines[j].GetLinePoint(i).y));
                        }
                        break;
                    }
                }
            }
        }        
        return returnList;
    }

    public float XValueCenter
    {
        get { return _graphXValueCenter; }
        set {
            // Moves the window without changing its width, for example window -1.25..1.25 with the
            // centre set from 0 to 1 becomes -0.25..2.25.
            float delta = value - _graphXValueCenter;
            _graphXValueCenter = value;
            _graphMaxXValue += delta;
            _graphMinXValue += delta;
        }
    }

    public float XValueScale
    {
        get { return _graphMaxXValue - _graphMinXValue; }
        set {            
            // The width is made positive and split evenly around the current centre: 2.5 about the
            // default centre 0.5 gives -0.75..1.75.
            float valueHalf = Mathf.Abs(value) / 2;
            _graphMaxXValue = _graphXValueCenter + valueHalf;
            _graphMinXValue = _graphXValueCenter - valueHalf;
        }
    }

    public float XValueMin
    {
        get { return _graphMinXValue; }
    }
    public float XValueMax
    {
        get { return _graphMaxXValue; }
    }

    public List<float> XLabelValues
    {
        get { return _XLabelValues; }
        set
        {
            // The list is stored by reference, and labels are rebuilt at once against the current
            // window.
            _XLabelValues = value;
            BuildXLabels();
        }
    }

}
