/*
 * Base MonoBehaviour for a 3D line graph: it maps per-line Y values into a local box of width
 * _graphTotalLocalX and height _graphTotalLocalY. It creates or destroys Line3D and label objects
 * so their counts match the data, and leaves point placement and X labels to subclasses through
 * GenerateLinePositions and BuildXLabels. Initialize must run before ShowGraph, HideGraph or
 * HideAndDeactivateLabels, since it creates the tween services and forwards the backdrop's gesture
 * events. Pan and pinch gestures take a "soft" path: lines are shifted or rescaled in place while
 * the gesture runs, and BuildGraph rebuilds everything when it ends. _currentlyDragging and
 * _currentlyScaling keep the two gesture paths from starting together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractGraph : MonoBehaviour {
    #region Fields
    public List<Line3D> listLine3DGraphLines
    {
        get { return _listLine3DGraphLines; }
    }

    /// <summary>
    /// Line i draws _YValues[i]; BuildGraph adds or destroys Line3D objects until both lists have
    /// the same count.
    /// </summary>
    protected List<Line3D> _listLine3DGraphLines = new List<Line3D>();
    /// <summary>
    /// Passed to each Line3D created in BuildGraph; changing it later does not affect lines that
    /// already exist.
    /// </summary>
    protected float _lineWidth = 0.035f;

    //General prefabs
    [SerializeField]
    protected GameObject _line3DPrefab;
    [SerializeField]
    protected GameObject _labelPrefab;
    [SerializeField]
    protected FingerGestureListener _graphBackdrop;
    [SerializeField]
    protected Transform _graphBackdropTransform;
    [SerializeField]
    protected Transform _graphLinesParent;
    [SerializeField]
    protected List<Transform> _listEdgeTransforms = new List<Transform>();
    [SerializeField]
    protected LineVolume _lineArea;
    /// <summary>
    /// Base value and line index of the shaded area, stored by BuildLineArea so BuildGraph and the
    /// soft-scale handlers can rebuild it; -1 means no area line has been chosen yet.
    /// </summary>
    protected float _areaLineYValueBase;
    protected int _areaLineIndex = -1;

    /// <summary>
    /// Two separate tween services, so fading the labels out does not cancel a running show or hide
    /// tween.
    /// </summary>
    protected Albeza.TweenService.ITweenService _alphaTweenService;
    protected Albeza.TweenService.ITweenService _hideTweenService;

    // Shows Volume of Line
    [SerializeField] 
    Material LineMaterialWithAlpha;
    [SerializeField] 
    Material LineMaterialNoAlpha;

    /// <summary>
    /// Added to the area line's color in BuildLineArea, raising each of r, g and b by 25/256 (about
    /// 0.098); a three-argument Color has alpha 1, so the sum's alpha is the line alpha plus 1.
    /// </summary>
    private static readonly Color ColorModifier = new Color(25f / 256, 25f / 256, 25f / 256);
    #endregion


    #region Graph Data Fields
    /// <summary>
    /// Outer list is one entry per line, inner list one value per point; BuildGraph reads its Count
    /// without a null check, so it must be assigned before the first build.
    /// </summary>
    protected List<List<float>> _YValues;
    /// <summary>
    /// Indexed by line number; lines without an entry are drawn white by GetColorFromIndex.
    /// </summary>
    protected List<Color> _colors;

    /// <summary>
    /// Value range mapped to the bottom (_graphMinLocalY) and top (_graphMinLocalY +
    /// _graphTotalLocalY) of the local box; with the defaults, -1 maps to -5 and 1 maps to 5.
    /// </summary>
    public float _graphMinYValue = -1;
    public float _graphMaxYValue = 1;

    protected float _graphYValueCenter;

    /// <summary>
    /// Local box defaults: 10 units tall spanning -5..5, and 10 units wide starting at
    /// _graphMinLocalX (0 here).
    /// </summary>
    protected float _graphTotalLocalY = 10;
    protected float _graphMinLocalY = -5;
    protected float _graphTotalLocalX = 10;
    protected float _graphMaxLocalX = 10;
    protected float _graphMinLocalX;

    /// <summary>
    /// Values where a Y label may appear; BuildYLabels only shows those inside
    /// _graphMinYValue.._graphMaxYValue.
    /// </summary>
    protected List<float> _YLabelValues = new List<float>();
    protected List<Transform> _YLabelTransformList = new List<Transform>();
    protected bool _showingYLabels = true;
    protected List<Transform> _XLabelTransformList = new List<Transform>();
    protected bool _showingXLabels = true;

    /// <summary>
    /// Soft-pan state: the value shift accumulated since the last rebuild, and that shift turned
    /// into a local-space offset applied to the line transforms.
    /// </summary>
    protected float _temporaryYValueOffset;
    protected Vector3 _linesTemporaryCenterOffset;
    protected Vector3 _linesTemporaryOriginStart;

    /// <summary>
    /// Screen-pixel height of the graph, measured when a drag starts and used to turn pixel deltas
    /// into a fraction of the value range.
    /// </summary>
    protected float _graphYScreenHeight;

    protected float _highestYValue;
    protected float _lowestYValue;
    /// <summary>
    /// Lines whitened while a scale gesture runs; HandleScaleEnd uses them to restore the colors
    /// saved in the fields below.
    /// </summary>
    protected int _indexOfHighestYValueLine;
    protected int _indexOfLowestYValueLine;
    protected int _indexOfLargestXValueLine;
    protected int _indexOfSmallestXValueLine;

    protected Color _originalColorfHighestValueLine;
    protected Color _originalColorfLowestValueLine;
    protected Color _originalColorfAreaLine;

    protected bool _currentlyScaling;
    protected bool _currentlyDragging;

    /// <summary>
    /// Last minimum and maximum passed to the fit; the parameterless overload also uses them as
    /// scan accumulators.
    /// </summary>
    private float __max;
    private float __min;

    #endregion Data


    /// <summary>
    /// Edge markers are scaled to the data height plus 0.2 local units, so they stick out past the
    /// top and bottom of the lines.
    /// </summary>
    protected static readonly float EdgeMarkersTallerThanData = .2f;
    protected static readonly float YLabelOffsetFromLine = -.06f;
    protected static readonly float XLabelOffsetFromLine = -.35f;
    /// <summary>
    /// The backdrop is scaled 0.75% larger than the data box. Treating the backdrop's local height
    /// as one unit, the data then covers 1/1.0075 ≈ 0.99256 of it, which is ±0.49628 around the
    /// center. GetYValueOfScreenPosition relies on these numbers.
    /// </summary>
    protected static readonly float BackgroundOverSize = .0075f;
    protected static readonly float BackgroundOverMultiplier = 1 + BackgroundOverSize;
    protected static readonly float BackgroundOverPercentage = 1 / BackgroundOverMultiplier;
    protected static readonly float BackgroundOverHalf = BackgroundOverPercentage / 2;
    protected static readonly float BackgroundOverHalfNegative = BackgroundOverHalf * -1;
    #region Event Handling
    public event Action onGraphShown;
    public event Action onGraphHidden;
    public event Action<TapGesture> onTap;
    public event Action<PinchGesture> onPinch;
    public virtual event Action<DragGesture, AbstractGraph> onDrag;
    public event Action<FingerDownEvent> onFingerDown;
    public event Action<FingerUpEvent> onFingerUp;

    #endregion EventHandling
    /// <summary>
    /// Backdrop gestures are re-raised through this graph's own events. The null check runs when a
    /// gesture fires, so subscribers added after this call still receive them. Calling this twice
    /// would add a second set of forwarders.
    /// </summary>
    public void Initialize()
    {
        _alphaTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        _hideTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

        _graphBackdrop.AInitialize();
        _graphBackdrop.onFingerDown += (p_fingerDownEvent) => { if (onFingerDown != null) onFingerDown(p_fingerDownEvent); };
        _graphBackdrop.onFingerUp += (p_fingerUpEvent) => { if (onFingerUp != null) onFingerUp(p_fingerUpEvent); };
        _graphBackdrop.onTap += (p_tapGesture) => { if (onTap != null) onTap(p_tapGesture); };
        // Drag is the only forwarded event that also passes this graph, so a single handler can
        // serve several graphs.
        _graphBackdrop.onDrag += (p_dragGesture) => { if (onDrag != null) onDrag(p_dragGesture, this); };
        _graphBackdrop.onPinch += (p_pinchGesture) => { if (onPinch != null) onPinch(p_pinchGesture); };
    }

    public void ShowGraph(float p_durationShow)
    {
        // The input collider is only enabled once the fade-in completes, so the graph does not
        // take touches while it is still appearing.
        _alphaTweenService.StartNewTween(0, 1, p_durationShow, EaseType.CUBIC_IN, (p_value) => { SetAlpha(p_value); }, 
            () => { _graphBackdrop.EnableInputCollider(); if (onGraphShown != null) onGraphShown(); });
    }

    public void HideGraph(float p_durationHide)
    {
        // Input is disabled before the fade starts, and any running alpha tween is cancelled so a
        // show tween cannot finish and re-enable input.
        _graphBackdrop.DisableInputCollider();
        _alphaTweenService.CancelTween();

        // A zero duration sets the alpha directly and raises onGraphHidden right away, without
        // going through the tween.
        if (p_durationHide == 0)
        {
            SetAlpha(0);
            if (onGraphHidden != null) onGraphHidden();
        }
        else
        {
            // onGraphHidden is passed as the delegate it holds right now, so handlers subscribed
            // while the fade runs are not called when it finishes.
            _alphaTweenService.StartNewTween(1, 0, p_durationHide, EaseType.CUBIC_OUT, (p_value) => { SetAlpha(p_value); }, onGraphHidden);
        }
    }

    public void HideAndDeactivateLabels(float p_hideDuration)
    {
        Color __newColor;
        // Fades only the X and Y label materials from alpha 1 to 0 while keeping their RGB, then
        // deactivates every label once the tween completes. It runs on its own tween service,
        // independent of the whole-graph alpha.
        _hideTweenService.StartNewTween(1, 0, p_hideDuration, EaseType.CUBIC_OUT, 
            (p_value) =>
            {
                TextMesh __textMesh;
                for (int i = 0; i < _YLabelTransformList.Count; i++)
                {
                    __textMesh = _YLabelTransformList[i].GetComponent<TextMesh>();
                    __newColor = new Color(__textMesh.GetComponent<Renderer>().material.color.r,
                                            __textMesh.GetComponent<Renderer>().material.color.g,
                                            __textMesh.GetComponent<Renderer>().material.color.b,
                                            p_value);
                    __textMesh.GetComponent<Renderer>().material.color = __newColor;
                }

                for (int i = 0; i < _XLabelTransformList.Count; i++)
                {
                    __textMesh = _XLabelTransformList[i].GetComponent<TextMesh>();

                    __newColor = new Color(__textMesh.GetComponent<Renderer>().material.color.r,
                                            __textMesh.GetComponent<Renderer>().material.color.g,
                                            __textMesh.GetComponent<Renderer>().material.color.b,
                                            p_value);
                    __textMesh.GetComponent<Renderer>().material.color = __newColor;
                }
            },
            () =>
            {
                for (int i = 0; i < _YLabelTransformList.Count; i++)
                {
                    _YLabelTransformList[i].gameObject.SetActive(false);
                }
                for (int i = 0; i < _XLabelTransformList.Count; i++)
                {
                    _XLabelTransformList[i].gameObject.SetActive(false);
                }
            }
        );
    }

    /// <summary>
    /// Sets the alpha of every line, label, edge marker and the area while keeping each RGB. Lines
    /// are recolored through LineColor_UpdateAndRebuild, so each call rebuilds the line meshes; the
    /// show and hide tweens call this every tween step.
    /// </summary>
    public void SetAlpha(float p_alpha)
    {
        Color __color;

        for (int i = 0; i < _listLine3DGraphLines.Count; i++)
        {
            __color = _listLine3DGraphLines[i].GetLineColor();
            __color.a = p_alpha;
            _listLine3DGraphLines[i].LineColor_UpdateAndRebuild(__color);
        }

        TextMesh __textMesh;
        for (int i = 0; i < _YLabelTransformList.Count; i++)
        {
            __textMesh = _YLabelTransformList[i].GetComponent<TextMesh>();

            __color = new Color(__textMesh.GetComponent<Renderer>().material.color.r, 
                                __textMesh.GetComponent<Renderer>().material.color.g, 
                                __textMesh.GetComponent<Renderer>().material.color.b,
                                p_alpha);
            __textMesh.GetComponent<Renderer>().material.color = __color;
        }

        for (int i = 0; i < _XLabelTransformList.Count; i++)
        {
            __textMesh = _XLabelTransformList[i].GetComponent<TextMesh>();

            __color = new Color(__textMesh.GetComponent<Renderer>().material.color.r,
                                __textMesh.GetComponent<Renderer>().material.color.g,
                                __textMesh.GetComponent<Renderer>().material.color.b,
                                p_alpha);
            __textMesh.GetComponent<Renderer>().material.color = __color;
        }

        for (int i = 0; i < _listEdgeTransforms.Count; i++)
        {
            Material __material = _listEdgeTransforms[i].GetComponent<Renderer>().material;

            __color = new Color(__material.color.r, __material.color.g, __material.color.b, p_alpha);
            __material.color = __color;
        }

        // The area color is read before its material is swapped and written afterwards, so its RGB
        // carries over to the new material.
        Material __areaMat = _lineArea.GetComponent<Renderer>().material;
        __color = new Color(__areaMat.color.r, __areaMat.color.g, __areaMat.color.b, p_alpha);
        // Alpha below 1 switches to the alpha-capable material when it is not already assigned;
        // every other case assigns the material without alpha.
        if(p_alpha < 1 && _lineArea.GetComponent<Renderer>().material != LineMaterialWithAlpha)
        {
            _lineArea.GetComponent<Renderer>().material = LineMaterialWithAlpha;
        }
        else
        {
            _lineArea.GetComponent<Renderer>().material = LineMaterialNoAlpha;
        }
        __areaMat = _lineArea.GetComponent<Renderer>().material;
        __areaMat.color = __color;
    }

    /// <summary>
    /// Rebuilds with no vertical offset for the lines parent.
    /// </summary>
    public void BuildGraph(bool p_buildLabels)
    {
        BuildGraph(p_buildLabels, 0);
    }
    #region Build Graph
    /// <summary>
    /// Tells the graph to build the lines and the labels with the current variable values
    /// </summary>
    /// <param name="p_buildLabels">If set to <c>true</c> the y labels will be built.</param>
    public void BuildGraph(bool p_buildLabels, float p_yOffset)
    {
        // Points run from local x 0 to _graphMaxLocalX inside the parent, so moving the parent
        // left by half the width centers them; with width 10 they span -5..5.
        _graphLinesParent.localPosition = new Vector3(_graphTotalLocalX / -2, p_yOffset);
        if (_listEdgeTransforms.Count > 0)
        {
            // The first edge marker is only stretched in height. The second is also moved to the
            // right end and given the first marker's x scale.
            _listEdgeTransforms[0].localScale = new Vector3(_listEdgeTransforms[0].localScale.x, _graphTotalLocalY + EdgeMarkersTallerThanData);


            if (_listEdgeTransforms.Count > 1)
            {
                _listEdgeTransforms[1].localPosition = new Vector3(_graphMaxLocalX, _listEdgeTransforms[1].localPosition.y);
                _listEdgeTransforms[1].localScale = new Vector3(_listEdgeTransforms[0].localScale.x, _graphTotalLocalY + EdgeMarkersTallerThanData);
            }
        }
        _graphBackdropTransform.localScale = new Vector3(_graphTotalLocalX * BackgroundOverMultiplier, _graphTotalLocalY * BackgroundOverMultiplier);

        if (p_buildLabels)
        {
            BuildYLabels();
            BuildXLabels();
        }

        // Extra lines are removed from the front of the list. The remaining lines shift down an
        // index but keep the names and colors they were created with.
        while (_YValues.Count < _listLine3DGraphLines.Count)
        {
            GameObject.Destroy(_listLine3DGraphLines[0].LineGameObject);
            _listLine3DGraphLines.RemoveAt(0);
        }

        while (_YValues.Count > _listLine3DGraphLines.Count)
        {
            // A new line takes its point count from the matching _YValues entry and its color from
            // GetColorFromIndex. Its name gets its index appended.
            GameObject __line3DGraph = GameObject.Instantiate(_line3DPrefab);
            __line3DGraph.transform.rotation = _graphLinesParent.rotation;
            __line3DGraph.transform.parent = _graphLinesParent;
            __line3DGraph.transform.localPosition = Vector3.zero;
            __line3DGraph.name += _listLine3DGraphLines.Count;
            __line3DGraph.GetComponent<Line3D>().AInitialize(_YValues[_listLine3DGraphLines.Count].Count, GetColorFromIndex(_listLine3DGraphLines.Count), Vector3.back, _lineWidth,
                false);

            _listLine3DGraphLines.Add(__line3DGraph.GetComponent<Line3D>());
        }

        // A soft pan leaves lines moved by a temporary offset. The new min and max already include
        // that shift, so the offset is cleared before the positions are regenerated.
        if (_temporaryYValueOffset != 0)
        {
            for (int i = 0; i < _listLine3DGraphLines.Count; i++)
            {
                _listLine3DGraphLines[i].LineTransform.localPosition = Vector3.zero;
            }

            _temporaryYValueOffset = 0;
            _linesTemporaryCenterOffset.y = 0;
        }

        for (int i = 0; i < _listLine3DGraphLines.Count; i++)
        {
            // Hidden lines are skipped, except the area line while the area is shown, because the
            // area volume is built from that line's points.
            if (_listLine3DGraphLines[i].LineGameObject.activeSelf
                || (i == _areaLineIndex && ShowingLineArea))
            {
                GenerateLinePositions(_YValues[i], _listLine3DGraphLines[i]);
            }
        }

        if (ShowingLineArea)
        {
            BuildLineArea(_areaLineIndex, _areaLineYValueBase);
        }


    }

    /// <summary>
    /// Retrieves the current color/material shader if exists else retrieves white.
    /// </summary>
    /// <returns>The color from index.</returns>
    /// <param name="p_index">Index.</param>
    protected Color GetColorFromIndex(int p_index)
    {
        // Indices outside _colors, including negative ones, fall back to white.
        if(p_index >= 0 && p_index < _colors.Count)
        {
            return _colors[p_index];
        }
        else
        {
            return Color.white;
        }
    }

    /// <summary>
    /// Subclasses place a line's points from its values and the current range and box. It is called
    /// for active lines on each BuildGraph, for every line during a soft scale, and by DrawLine.
    /// </summary>
    protected abstract void GenerateLinePositions(List<float> p_lineYValues, Line3D p_line3D);
    protected abstract void BuildXLabels();

    /// <summary>
    /// Builds the y labels.
    /// </summary>
    protected void BuildYLabels()
    {
        //Builds the y axis labels
        int __labelCount = 0;
        // The first pass counts only in-range values, so the label objects can be resized to that
        // count before any are positioned.
        for (int i = 0; i < _YLabelValues.Count; i++)
        {
            if (_YLabelValues[i] >= _graphMinYValue && _YLabelValues[i] <= _graphMaxYValue)
            {
                __labelCount++;
            }
        }
        while (_YLabelTransformList.Count > __labelCount)
        {
            Destroy(_YLabelTransformList[0].gameObject);
            _YLabelTransformList.RemoveAt(0);
        }
        // New labels follow the current ShowingYLabels setting; the positioning loop below sets
        // their activity again in any case.
        while (_YLabelTransformList.Count < __labelCount)
        {
            GameObject __newLabel = GameObject.Instantiate(_labelPrefab);
            __newLabel.transform.rotation = _graphLinesParent.rotation;
            __newLabel.transform.parent = _graphLinesParent;
            _YLabelTransformList.Add(__newLabel.transform);

            if (!_showingYLabels)
            {
                __newLabel.SetActive(false);
            }
        }

        float __difference = _graphMaxYValue - _graphMinYValue;
        int __index = 0;
        for (int i = 0; i < _YLabelValues.Count; i++)
        {
            if (_YLabelValues[i] >= _graphMinYValue && _YLabelValues[i] <= _graphMaxYValue)
            {
                _YLabelTransformList[__index].gameObject.SetActive(_showingYLabels);
                _YLabelTransformList[__index].GetComponent<TextMesh>().text = _YLabelValues[i] + "";
                _YLabelTransformList[__index].GetComponent<TextMesh>().anchor = TextAnchor.MiddleRight;

                // Reading index 0 needs at least one edge marker in the list; the null check only
                // covers a destroyed or unassigned entry.
                float __xOffset = _listEdgeTransforms[0] != null ? _listEdgeTransforms[0].localPosition.x + YLabelOffsetFromLine : YLabelOffsetFromLine;
                // Same value-to-local mapping as the lines: with min -1, max 1, height 10 and
                // bottom -5, the value 0.5 lands at 1.5/2*10-5 = 2.5.
                _YLabelTransformList[__index].localPosition = new Vector3(__xOffset, (_YLabelValues[i] - _graphMinYValue) / __difference * _graphTotalLocalY + _graphMinLocalY);

                __index++;
            }
        }
    }
    #endregion

    #region Fit Graph
    /// <summary>
    /// Fits the graph height to the y value significantly largest and smallest values
    /// </summary>
    /// <param name="p_percentageOfYHeight">Percentage of the provided graph height to fit YValues. 1 would be 100%</param>
    public void FitGraphHeightToYValues(float p_percentageOfYHeight = 1)
    {
        // Scans every value of every line for the overall extremes. With no values, the infinities
        // are passed on unchanged.
        __max = float.NegativeInfinity;
        __min = float.PositiveInfinity;
        for (int i = 0; i < _YValues.Count; i++)
        {
            List<float> __listlineValues = _YValues[i];
            for (int j = 0; j < __listlineValues.Count; j++)
            {
                if (__listlineValues[j] > __max)
                {
                    __max = __listlineValues[j];
                }
                if (__listlineValues[j] < __min)
                {
                    __min = __listlineValues[j];
                }
            }
        }

        FitGraphHeightToYValues(__min, __max, p_percentageOfYHeight);
    }

    /// <summary>
    /// Fits the y axis position from the graph height to fit the provided p_incomingGraphHeight from the specified minimum and maximum y values.
    /// </summary>
    /// <param name="p_yMin">The line Y value that should be at the bottom bounds. </param>
    /// <param name="p_yMax">The line Y value that should be at the top bounds.</param>
    /// <param name="p_percentageOfYHeight">Percent of the Y height from the specified minimum and maximum.</param>
    public void FitGraphHeightToYValues(float p_yMin, float p_yMax, float p_percentageOfYHeight = 1)
    {
        __max = p_yMax;
        __min = p_yMin;

        // The center is the midpoint. Each half-range is stretched by 1/percentage, so the data
        // fills that fraction of the height. Example: min 0, max 10, percentage 0.8 gives center
        // 5, range -1.25..11.25.
        _graphYValueCenter = ((p_yMax - p_yMin) / 2) + p_yMin;
        _graphMinYValue = _graphYValueCenter - ((_graphYValueCenter - p_yMin) * (1 / p_percentageOfYHeight));
        _graphMaxYValue = _graphYValueCenter + ((p_yMax - _graphYValueCenter) * (1 / p_percentageOfYHeight));

        // Rebuilds labels and lines at once with a zero offset; the center it set is the one
        // YValueCenter and YValueScale work from afterwards.
        BuildGraph(true);
    }

    /// <summary>
    /// Abstract method for formatting the code on the level at which graphs would be determined to fit to all values
    /// graph minimum x and y values and the graph width and height.
    /// </summary>

    public abstract void FitGraphWidthToXValues();

    /// <summary>
    /// Both fit graph width to x values and fit graph height to y values.
    /// </summary>
    public void FitGraphToAllValues()
    {
        // The height fit already rebuilds the graph before the width fit runs.
        FitGraphHeightToYValues();
        FitGraphWidthToXValues();
    }
    #endregion

    #region Additional Features
    public bool RayCastGraph(Vector3 p_screenPosition, out RaycastHit p_hitInfo)
    {
        // Only the backdrop collider is tested, along a ray from Camera.main, up to 200 world
        // units away.
        return _graphBackdropTransform.GetComponent<Collider>().Raycast(Camera.main.ScreenPointToRay(p_screenPosition), out p_hitInfo, 200);
    }

    public bool GetYValueOfScreenPosition(Vector3 p_screenPosition, out float p_YValue, out RaycastHit p_hitInfo)
    {
        if (RayCastGraph(p_screenPosition, out p_hitInfo))
        {
            // A temporary child of the backdrop turns the world hit point into backdrop-local
            // coordinates; setting parent keeps its world position. It is destroyed right after.
            Transform __hitLocalTransform = new GameObject().transform;
            __hitLocalTransform.position = p_hitInfo.point;
            __hitLocalTransform.parent = _graphBackdropTransform;

            // The local y is clamped to the data band ±0.49628 and turned into a 0..1 fraction,
            // which is then scaled into the value range. Example: local y 0 gives
            // (0+0.49628)/0.99256 = 0.5, the center value; a hit in the oversize margin gives min
            // or max.
            p_YValue = ((YValueScale) * ((Mathf.Clamp(__hitLocalTransform.localPosition.y, BackgroundOverHalfNegative, BackgroundOverHalf) + BackgroundOverHalf) / BackgroundOverPercentage)) + YValueMin;
            Destroy(__hitLocalTransform.gameObject);
            return true;
        }
        else
        {
            // On a miss the out values are 0 and a default hit, and the method returns false.
            p_YValue = 0;
            return false;
        }
    }

    public bool BuildLineArea(int p_lineIndex, float p_baseYValue = 0)
    {
        // An invalid index leaves the stored area index and base untouched and returns false.
        if (p_lineIndex >= 0 && p_lineIndex < _listLine3DGraphLines.Count)
        {
            // Resets any soft-pan offset on the area before it is rebuilt from the line's current
            // points.
            _lineArea.transform.localPosition = Vector3.zero;
            _lineArea.UpdateLinePosition(_lineArea.transform.localPosition);
            _areaLineIndex = p_lineIndex;
            _areaLineYValueBase = p_baseYValue;
            float yValueScale = (_graphMaxYValue - _graphMinYValue);
            // The base value is mapped like the points: base 0 with range -1..1, height 10 and
            // bottom -5 lands at local 0.
            float p_baseLocalY = ((p_baseYValue - _graphMinYValue) / yValueScale * _graphTotalLocalY + _graphMinLocalY);
            // Works on a copied list of the line's points, and gives the volume the full graph
            // height.
            List<Vector3> lineAreaBasePoints = new List<Vector3>(_listLine3DGraphLines[p_lineIndex].GetCopyListLinePoints());

            _lineArea.CreateVolume(lineAreaBasePoints, p_baseLocalY, YWorldLength);

            _lineArea.GetComponent<Renderer>().material.color = _listLine3DGraphLines[p_lineIndex].GetLineColor()+ColorModifier;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Takes two line indices; the body is empty.
    /// </summary>
    public void ShowMultipleLineVolume(int p_lineIndexA, int p_lineIndexB) {

    }

    #endregion

    #region Soft Dragging / soft_drag
    /// <summary>
    /// Ignored while a scale gesture runs. Each update moves the value center by the drag's share
    /// of the screen height. Example: 400 px height, 40 px drag up and range 2 lower the center by
    /// 0.2, so the content follows the finger.
    /// </summary>
    public void HandleYDragPan(DragGesture p_dragGesture)
    {
        if (!_currentlyScaling)
        {
            if (p_dragGesture.Phase == ContinuousGesturePhase.Updated)
            {
                float __pointMovementPercent = p_dragGesture.DeltaMove.y / _graphYScreenHeight;
                // Negated so that a finger moving up lowers the value center, which pushes the
                // drawn content upward.
                YValueCenter_SoftUpdate += __pointMovementPercent * YValueScale * -1;
            }
            else if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
            {
                _currentlyDragging = true;

                //Establish bounds of the y world unit screen point values so that delta movements can be calculated using the camera's screen point
                //value output
                Vector3 __graphTopCenter = transform.position;
                __graphTopCenter.y += YWorldLength / 2;
                Vector3 __graphBottomCenter = transform.position;
                __graphBottomCenter.y -= YWorldLength / 2;
                // The pixel distance between the projected top and bottom centers of the graph;
                // later Updated events divide their delta by it.
                _graphYScreenHeight = (Camera.main.WorldToScreenPoint(__graphTopCenter) - Camera.main.WorldToScreenPoint(__graphBottomCenter)).y;

                //Need to set up the "soft" meaning soft_drag increments as if it was an abrupt BuildGraph and yValueCenter value change on Line3Ds
                _linesTemporaryOriginStart.y = ((_YValues[0][0] - _graphMinYValue) / YValueScale) * _graphTotalLocalY + _graphMinLocalY;
            }
            // Checked apart from the Started and Updated branches; the full rebuild runs before
            // the dragging flag is cleared.
            if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
            {
                BuildGraph(true);
                _currentlyDragging = false;
            }
        }
    }


    /// <summary>
    /// Trackpad version of the drag pan. Panning only starts after the finger has moved more than
    /// 20 px vertically from where it started; the update that crosses that threshold only measures
    /// and does not move anything.
    /// </summary>
    public void HandleYTrackpadDragPan(DragInfo p_dragGesture)
    {
        if(!_currentlyScaling)
        {
            if(p_dragGesture.phase == GesturePhaseType.UPDATE)
            {
                if (!_currentlyDragging)
                {
                    if (p_dragGesture.currentScreenPosition.y - p_dragGesture.startScreenPosition.y > 20 ||
                            p_dragGesture.currentScreenPosition.y - p_dragGesture.startScreenPosition.y < -20)
                    {
                        _currentlyDragging = true;

                        //Establish bounds of the y world unit screen point values so that delta movements can be calculated using the camera's screen point
                        //value output
                        Vector3 __graphTopCenter = transform.position;
                        __graphTopCenter.y += YWorldLength / 2;
                        Vector3 __graphBottomCenter = transform.position;
                        __graphBottomCenter.y -= YWorldLength / 2;
                        _graphYScreenHeight = (Camera.main.WorldToScreenPoint(__graphTopCenter) - Camera.main.WorldToScreenPoint(__graphBottomCenter)).y;

                        //Need to set up the "soft" meaning soft_drag increments as if it was an abrupt BuildGraph and yValueCenter value change on Line3Ds
                        _linesTemporaryOriginStart.y = ((_YValues[0][0] - _graphMinYValue) / YValueScale) * _graphTotalLocalY + _graphMinLocalY;
                    }
                }
                else
                {
                    // Later updates apply the per-event delta in the same way as HandleYDragPan.
                    float __pointMovementPercent = p_dragGesture.deltaScreenPosition.y / _graphYScreenHeight;
                    YValueCenter_SoftUpdate += __pointMovementPercent * YValueScale * -1;
                }
            }
            else if(p_dragGesture.phase == GesturePhaseType.FINISH)
            {
                // FINISH rebuilds and clears the flag even when the 20 px threshold was never
                // reached.
                BuildGraph(true);
                _currentlyDragging = false;
            }
        }
    }
    #endregion

    #region Soft Scaling / soft_scale
    /// <summary>
    /// Handles the y value scale "soft" start meaning that while scale changes are occuring on the graph it will not rebuild everything abruptly
    /// until the events' end.
    /// </summary>
    public void HandleScaleStart()
    {
        // Scaling cannot start during a drag. Later soft updates then do nothing, because
        // _currentlyScaling stays false.
        if(!_currentlyDragging)
        {
            _currentlyScaling = true;

            float __highestLineYValue = float.NegativeInfinity;
            float __lowestLineYValue = float.PositiveInfinity;
            int __prevHighIndex = 0;
            int __prevLowIndex = 0;
            Bounds __bounds;
            for (int i = 0; i < _listLine3DGraphLines.Count; i++)
            {
                // Compares the top (center + extents) and bottom (center - extents) of each line's
                // mesh bounds to find the highest and lowest lines.
                __bounds = _listLine3DGraphLines[i].MeshBounds;
                if (__bounds.center.y + __bounds.extents.y > __highestLineYValue)
                {
                    __highestLineYValue = __bounds.center.y + __bounds.extents.y;
                    __prevHighIndex = _indexOfHighestYValueLine;
                    _indexOfHighestYValueLine = i;
                }
                if (__bounds.center.y - __bounds.extents.y < __lowestLineYValue)
                {
                    __lowestLineYValue = __bounds.center.y - __bounds.extents.y;
                    __prevLowIndex = _indexOfLowestYValueLine;
                    _indexOfLowestYValueLine = i;
                }
            }

            // When one line holds both extremes, one of the two indices falls back to the value it
            // held before its last change in the loop above.
            if (_indexOfHighestYValueLine == _indexOfLowestYValueLine)
            {
                if (Mathf.Abs(_indexOfHighestYValueLine) > Mathf.Abs(_indexOfLowestYValueLine))
                {
                    _indexOfLowestYValueLine = __prevLowIndex;
                }
                else
                {
                    _indexOfHighestYValueLine = __prevHighIndex;
                }
            }
            // Original colors are saved before whitening so HandleScaleEnd can restore them; the
            // area line's color is only saved while the area is shown.
            _originalColorfHighestValueLine = _listLine3DGraphLines[_indexOfHighestYValueLine].GetLineColor();
            _originalColorfLowestValueLine = _listLine3DGraphLines[_indexOfLowestYValueLine].GetLineColor();
            if (ShowingLineArea)
            {
                _originalColorfAreaLine = _listLine3DGraphLines[_areaLineIndex].GetLineColor();
            }

            for (int i = 0; i < _listLine3DGraphLines.Count; i++)
            {
                if (i == _indexOfHighestYValueLine || i == _indexOfLowestYValueLine)
                {
                    _listLine3DGraphLines[i].LineColor_UpdateAndRebuild(Color.white);
                }
                else if (i == _areaLineIndex && ShowingLineArea)
                {
                    _listLine3DGraphLines[i].LineColor_UpdateAndRebuild(Color.white);
                }
            }

            // Clears any pan offset left from an earlier soft drag and regenerates active lines at
            // their true positions before the scale changes anything.
            if (_temporaryYValueOffset != 0)
            {
                for (int i = 0; i < _listLine3DGraphLines.Count; i++)
                {
                    _listLine3DGraphLines[i].LineTransform.localPosition = Vector3.zero;
                    if (_listLine3DGraphLines[i].LineGameObject.activeSelf)
                    {
                        GenerateLinePositions(_YValues[i], _listLine3DGraphLines[i]);
                    }
                }

                _temporaryYValueOffset = 0;
                _linesTemporaryCenterOffset.y = 0;
            }
        }
    }

    /// <summary>
    /// Sets the range symmetrically around the current center, then regenerates every line (hidden
    /// ones too), the labels and the area. The zero check runs after the new scale has been stored.
    /// </summary>
    public void HandleYValueScale_SoftUpdate(float p_newYValueScale)
    {
        if (_currentlyScaling)
        {
            YValueScale = p_newYValueScale;

            if (YValueScale == 0)
                throw new Exception("YValueScale == 0");

            for (int i = 0; i < _listLine3DGraphLines.Count; i++)
            {
                GenerateLinePositions(_YValues[i], _listLine3DGraphLines[i]);
            }
            BuildYLabels();
            if (ShowingLineArea)
            {
                BuildLineArea(_areaLineIndex, _areaLineYValueBase);
            }
        }
    }
    /// <summary>
    /// Only stores the new width while scaling. Labels and the area are rebuilt on every call, and
    /// the lines themselves are not regenerated here.
    /// </summary>
    public void HandleXValueScale_SoftUpdate(float p_newXValueScale)
    {
        //Not scaling Yvalues, but scaling the Xvalues
        if (_currentlyScaling)
        {
            XWorldLength = p_newXValueScale;

            if (XWorldLength == 0)
                throw new Exception("XValueScale == 0");
        }
        BuildYLabels();
        if (ShowingLineArea)
        {
            BuildLineArea(_areaLineIndex, _areaLineYValueBase);
        }
    }

    
    /// <summary>
    /// Restores the saved colors. The area color is restored last, so if the area line was also an
    /// extreme line it still ends with its saved color. A full rebuild then applies the final range
    /// before the scaling flag is cleared.
    /// </summary>
    public void HandleScaleEnd()
    {
        if (_currentlyScaling)
        {
            _listLine3DGraphLines[_indexOfHighestYValueLine].LineColor_UpdateAndRebuild(_originalColorfHighestValueLine);
            _listLine3DGraphLines[_indexOfLowestYValueLine].LineColor_UpdateAndRebuild(_originalColorfLowestValueLine);

            if (!ShowingLineArea)
            {
                for (int i = 0; i < _listLine3DGraphLines.Count; i++)
                {
                }
            }
            else
            {
                _listLine3DGraphLines[_areaLineIndex].LineColor_UpdateAndRebuild(_originalColorfAreaLine);
                for (int i = 0; i < _listLine3DGraphLines.Count; i++)
                {
                }
            }

            BuildGraph(true);
            _currentlyScaling = false;
        }
    }
    #endregion

    #region Graph Attributes

    /// <summary>
    /// Backed only by the area object's active state; BuildGraph and the scale handlers rebuild the
    /// area only while it is active.
    /// </summary>
    public bool ShowingLineArea
    {
        get
        {
            return _lineArea.gameObject.activeSelf;
        }
        set
        {
            _lineArea.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Sets the y value center of the graph which are used to draw the points and determine min and max.
    /// </summary>
    /// <value>The y value center.</value>
    public float YValueCenter
    {
        set
        {
            // Moves min and max by the same amount, so the range is kept. Example: center 0 with
            // -1..1 set to 3 gives 2..4. Nothing is rebuilt.
            float __difference = value - _graphYValueCenter;
            _graphYValueCenter = value;
            _graphMaxYValue += __difference;
            _graphMinYValue += __difference;
        }
        get
        {
            return _graphYValueCenter;
        }
    }
    /// <summary>
    /// Changes the offset valuse of the center of the graph changing graph minimum and maximum without rebuild graph to soft change the y value center.
    /// </summary>
    /// <value>The y value center soft update.</value>
    public float YValueCenter_SoftUpdate
    {
        set
        {
            // NaN comes through, for example, when a drag delta is divided by a zero screen
            // height; such updates are dropped without changing anything.
            float __difference = value - _graphYValueCenter;
            if(!float.IsNaN(__difference))
            {
                _graphYValueCenter = value;
                _graphMaxYValue += __difference;
                _graphMinYValue += __difference;

                // The offset's y is the accumulated value shift converted to local y, so lines and
                // the area move with the labels during a soft pan.
                _temporaryYValueOffset += __difference;
                // Example: range 2, height 10 and an accumulated shift of 0.5 move the lines to
                // local y -2.5.
                _linesTemporaryCenterOffset.y = -_temporaryYValueOffset / YValueScale * _graphTotalLocalY;

                for (int i = 0; i < _listLine3DGraphLines.Count; i++)
                {
                    _listLine3DGraphLines[i].LineTransform.localPosition = _linesTemporaryCenterOffset;
                }

                _lineArea.transform.localPosition = _linesTemporaryCenterOffset;
                _lineArea.UpdateLinePosition(_lineArea.transform.localPosition);

                // Labels are rebuilt at their real positions for the new range, while the lines
                // only move by the offset until the next BuildGraph.
                BuildYLabels();
            }
        }
        get
        {
            return _graphYValueCenter;
        }
    }
    /// <summary>
    /// Sets the range from minimum to maximum y value on the graph.
    /// </summary>
    /// <value>The y value scale.</value>
    public float YValueScale
    {
        set
        {
            // Keeps _graphYValueCenter and sets min and max around it; negative input acts like
            // its absolute value. Example: center 5, scale 4 gives 3..7.
            float __halfValue = Mathf.Abs(value) / 2;
            _graphMaxYValue = _graphYValueCenter + __halfValue;
            _graphMinYValue = _graphYValueCenter - __halfValue;
        }
        get
        {
            return _graphMaxYValue - _graphMinYValue;
        }
    }
    /// <summary>
    /// Gets the y value minimum line visually represented at the bottom of the graph.
    /// </summary>
    /// <value>The y value minimum.</value>
    public float YValueMin
    {
        get
        {
            return _graphMinYValue;
        }
    }
    /// <summary>
    /// Gets the y value maximum line visually represented at the top of the graph.
    /// </summary>
    /// <value>The y value max.</value>
    public float YValueMax
    {
        get
        {
            return _graphMaxYValue;
        }
    }

    /// <summary>
    /// The height of the graph from minimum Y point to the maximum Y point in world measurements
    /// </summary>
    public float YWorldLength
    {
        set
        {
            _graphTotalLocalY = value;
            // Keeps the box vertically centered on local 0; height 10 gives a bottom of -5.
            _graphMinLocalY = _graphTotalLocalY / -2;
        }
        get
        {
            return _graphTotalLocalY;
        }
    }

    /// <summary>
    /// The width of the graph from minimum X point to the maximum X point in world measurements. 
    /// The XValue the x location of a drawn point. The XValue is not evenly displayed on the graph
    /// unless XValue points spacing is the same. 
    /// </summary>
    public float XWorldLength
    {
        set
        {
            _graphTotalLocalX = value;
            // The right end equals the width because points start at _graphMinLocalX; BuildGraph
            // centers the span by moving the lines parent.
            _graphMaxLocalX = _graphTotalLocalX;
        }
        get
        {
            return _graphTotalLocalX;
        }
    }
    /// <summary>
    /// Get the distance the points are displayed away from each other given both the evenly distributed on graph
    /// distribution as well as the world measurement points count.
    /// </summary>
    /// <value>The world distance between points on x.</value>
    public float WorldDistanceBetweenPointsOnX
    {
        get
        {
            if (_YValues != null && _YValues.Count > 0)
            {
                // Based on the first line's point count: width 10 with 11 points gives 1. A single
                // point makes the divisor zero, giving infinity for a positive width.
                return (_graphMaxLocalX - _graphMinLocalX) / (_YValues[0].Count - 1);
            }
            else
            {
                return 0;
            }
        }
    }
    /// <summary>
    /// List of the values to show on the y axis to display
    /// </summary>
    public List<float> YLabelValues
    {
        get
        {
            return _YLabelValues;
        }
        set
        {
            // Stores the list reference and rebuilds the labels at once; later changes to that
            // list show on the next label rebuild.
            _YLabelValues = value;
            BuildYLabels();
        }
    }
    /// <summary>
    /// Show the y labels.
    /// </summary>
    public bool ShowingYLabels
    {
        get
        {
            return _showingYLabels;
        }
        set
        {
            // Only toggles labels that already exist; labels created later get the same setting in
            // BuildYLabels.
            _showingYLabels = value;
            for (int i = 0; i < _YLabelTransformList.Count; i++)
            {
                _YLabelTransformList[i].gameObject.SetActive(_showingYLabels);
            }
        }
    }

    /// <summary>
    /// Show the x labels.
    /// </summary>
    public bool ShowingXLabels
    {
        get
        {
            return _showingXLabels;
        }
        set
        {
            _showingXLabels = value;
            for (int i = 0; i < _XLabelTransformList.Count; i++)
            {
                _XLabelTransformList[i].gameObject.SetActive(_showingXLabels);
            }
        }
    }

    public Transform GraphLinesParent
    {
        get
        {
            return _graphLinesParent;
        }
    }

    public GameObject NewLabelInstance()
    {
        GameObject __newLabel = GameObject.Instantiate(_labelPrefab);
        __newLabel.transform.rotation = _graphLinesParent.rotation;
        __newLabel.transform.parent = _graphLinesParent;
        // Placed just left of the first edge marker and below the bottom; with default sizes, y is
        // -5 - 0.35 = -5.35. The caller owns the returned object.
        __newLabel.transform.localPosition = new Vector3(_listEdgeTransforms[0].localPosition.x + YLabelOffsetFromLine,
                                                       _graphMinLocalY + XLabelOffsetFromLine);

        return __newLabel;
    }

    public GameObject NewGraphLineInstance()
    {
        // Clones the first edge marker with its rotation and world position and parents it under
        // the lines parent; the caller positions it.
        GameObject __newLine = GameObject.Instantiate(_listEdgeTransforms[0].gameObject);
        __newLine.transform.rotation = _listEdgeTransforms[0].rotation;
        __newLine.transform.parent = _graphLinesParent;
        __newLine.transform.position = _listEdgeTransforms[0].transform.position;

        return __newLine;
    }

    public void DrawLine(int p_lineIndex, bool p_drawTorF)
    {
        if (_listLine3DGraphLines != null && p_lineIndex >= 0 && p_lineIndex < _listLine3DGraphLines.Count)
        {
            // Hidden lines are skipped by BuildGraph, so a line being shown again is regenerated
            // here to match the current range.
            _listLine3DGraphLines[p_lineIndex].LineGameObject.SetActive(p_drawTorF);
            if (p_drawTorF)
            {
                GenerateLinePositions(_YValues[p_lineIndex], _listLine3DGraphLines[p_lineIndex]);
            }
        }
    }
    #endregion

    #region Getters
    public Bounds GraphBounds
    {
        // World-space axis-aligned bounds of the backdrop collider, which includes the 0.75%
        // margin.
        get { return _graphBackdropTransform.GetComponent<Collider>().bounds; }
    }

    public bool currentlyScaling
    {
        get { return _currentlyScaling; }
    }
    public bool currentDragging
    {
        get { return _currentlyDragging; }
    }

    public bool CurrentlySoftScaling
    {
        get
        {
            return _currentlyScaling;
        }
    }
    public bool CurrentlySoftDragging
    {
        get
        {
            return _currentlyDragging;
        }
    }
    /// <summary>
    /// Each non-null event among those listed is added as one multicast delegate, not split into
    /// its separate subscribers.
    /// </summary>
    public List<Delegate> GetEventListeners()
    {
        var ret = new List<Delegate>();

        if (onGraphShown != null)ret.Add(onGraphShown);
        if (onGraphHidden != null)ret.Add(onGraphHidden);

        if (onTap != null)ret.Add(onTap);
        if (onDrag != null)ret.Add(onDrag);
        if (onFingerDown != null)ret.Add(onFingerDown);
        if (onFingerUp != null)ret.Add(onFingerUp);

        return ret;
    }
    #endregion Getters
}
