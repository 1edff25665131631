/*
 * Builds and drives a two-part results chart: an analysis-period graph to the left of a movable
 * pivot and a trading-period graph to its right, each with its own background strip and label,
 * plus line headers and shared vertical rulers. ActivateView gathers per-period dates, returns,
 * colours and headers from the card data, builds both DateTimeGraphManager instances, links
 * headers to lines and to parent cusips for tap isolation, and sizes everything around the pivot.
 * Most interactions end in the same refresh chain: UpdateCardBackgroundScales splits the width at
 * the pivot, UpdateGraphAndSecurities places and rebuilds the graphs and then positions and clips
 * headers and labels, and UpdateGraphRulers re-reads the y range. Transitions to and from the time
 * perspective view run chained tweens over background heights and alphas. Gesture handlers are
 * attached only when the show transition completes and are removed before leaving.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using Beltato;
using Albeza;
using System;
using Albeza.TweenService;
using Beltato.Optimization.Render;
using Beltato.Static;

namespace Beltato
{
/// <summary>
/// A View subclass that uses inherited members such as canvas, _mainCardData, _dictTimePeriods,
/// _backendBusinessObjectData and _dataContainerType. AInitialize must run before ActivateView,
/// because that is where the results prefab is instantiated and its labels, backgrounds, gesture
/// listener and rulers are looked up and cached.
/// </summary>
public class GraphView : View
{

    #region SERIALIZED_VARIABLES
    /// <summary>
    /// _resultsBackgroundPrefab must contain children named ObservationBackground,
    /// TradingBackground, ObservationText, TradingText, GraphViewPivot and GraphViewCollider plus a
    /// Rulers component somewhere below it, because AInitialize finds each one by name.
    /// _resultsGraphPrefab must carry a DateTimeGraphManager and is instantiated once per period on
    /// every activation.
    /// </summary>
    [Header("Prefabs")]
    [SerializeField]
    GameObject _resultsBackgroundPrefab = null;
    [SerializeField]
    GameObject _resultsGraphPrefab = null;
    /// <summary>
    /// Replaces the shader on every graph line material in BuildDateGraph; FormerlySerializedAs
    /// keeps values that were saved under the older field name.
    /// </summary>
    [Header("Rendering")]
    [SerializeField, FormerlySerializedAs("shaderTransparentCutoutPixel")]
    Shader _shaderTransparentCutoutPixel = null;

    #endregion

    #region CONSTANTS
    /// <summary>
    /// Widths trimmed from each strip's length to get its graph's XWorldLength. Half of each (0.325
    /// and 0.425) is added back when the graphs are placed, so each trimmed graph still ends
    /// exactly on the pivot.
    /// </summary>
    const float ANALYSIS_GRAPH_OFFSET_X = 0.65f;
    const float TRADING_GRAPH_OFFSET_X = 0.85f;
    /// <summary>
    /// Total horizontal width shared by both strips. The pivot divides it, so while both strips are
    /// visible their background widths sum to this value, and pan and pinch clamp the pivot against
    /// its half, 8.2.
    /// </summary>
    const float GRAPH_VISIBLE_WIDTH = 16.4f;
    /// <summary>
    /// Start and end values of the show transition: backgrounds shrink from height 10 to 7 while
    /// the results root rises from y 0 to 2.5. The hide transition runs the same values in reverse,
    /// and ResetGraph restores the starting pair.
    /// </summary>
    const float FinalBackgroundsPositionY = 2.5f;
    const float FinalBackgroundsScaleY = 7.0f;
    /// <summary>
    /// Subtracted from a background's height to get a graph's YWorldLength; with a final height of
    /// 7 and unit parent scale that gives 6.14, the same height handed to the rulers. It is also
    /// converted into value units when the y range is clamped during pan and pinch.
    /// </summary>
    const float GraphScaleOffset = 0.86f;
    const float ShowGraphDuration = 0.5f;
    const float HideGraphDuration = 0.5f;
    const float InitialBackgroundsPositionY = 0.0f;
    const float InitialBackgroundsScaleY = 10.0f;
    /// <summary>
    /// Square shape size given to every portfolio header, on both graphs.
    /// </summary>
    const float PortfolioSize = 0.35f;
    /// <summary>
    /// Alpha given to lines of securities without transactions, so they are drawn dimmed; such
    /// securities get no header at all.
    /// </summary>
    const float constDeactivatedLineAlpha = 0.3f;
    /// <summary>
    /// Distance from the top of the trading background down to both labels; the same value is
    /// passed to the canvas when it is shown.
    /// </summary>
    const float _labelDistanceFromCardTop = 0.475f;
    /// <summary>
    /// Converts pinch delta into a change of the zoom multiplier: a delta of 100 adds 0.5, and the
    /// result is clamped to 1 through 2.25.
    /// </summary>
    const float _standalonePinchSensitivity = 0.005f;
    const float MinFingerDistanceDelta = 0.3f;
    #endregion

    #region EVENTS
    /// <summary>
    /// Raised once, at the end of the show transition's second tween, right before gesture handlers
    /// are attached.
    /// </summary>
    public event Action onFinishStartTransition;
    /// <summary>
    /// Raised by HandleConfirmButtonClick and also reported through GetEventListeners.
    /// </summary>
    public event Action onStrategyDragToExit;
    #endregion



    #region ENUM VARIABLES
    /// <summary>
    /// Which gesture currently owns the graph. Drag updates are ignored while SCALING, and each
    /// gesture puts it back to NONE when it ends.
    /// </summary>
    public enum GraphInputState
    {
        NONE = 0,
        SCALING,
        PANNING,
    }
    #endregion

    #region PRIVATE_VARIABLES
    /// <summary>
    /// Set when a mobile pinch starts during a drag, so further drag updates are dropped; cleared
    /// when that drag ends.
    /// </summary>
    bool _cancelDragUpdate = false;
    bool _securityGroupExists = false;
    /// <summary>
    /// Cusip of the header isolated by a tap and whether isolation is on; both are reset on every
    /// ActivateView.
    /// </summary>
    string _tappedLineHeaderCusip = string.Empty;
    bool _isGraphLineHeaderTapped = false;
    /// <summary>
    /// Parent cusips of the tapped header; headers whose cusip is in it stay visible during
    /// isolation. It becomes null when isolation ends and is read only while
    /// _isGraphLineHeaderTapped is true.
    /// </summary>
    List<string> _listTappedLineHeaderParents = new List<string>();
    /// <summary>
    /// Horizontal zoom applied to both strip lengths; at 1 the two strips together fill at least
    /// the visible width.
    /// </summary>
    private float _scaleMultiplier = 1.0f;
    GraphInputState _currentInputState = GraphInputState.NONE;
    private Vector2 _previousDragPosition = new Vector2(0, 0);
    /// <summary>
    /// Date counts behind the horizontal layout. _totalDates is the analysis count plus the trading
    /// count minus one, and each strip's share of the width is its own count over that total.
    /// </summary>
    float _totalDates = 0;
    float _totalAnalysisDates = 0;
    float _totalTradeDates = 0;
    /// <summary>
    /// Snapshots taken when a pan or pinch starts, used by later updates to keep the value under
    /// the finger fixed and to scale relative to the start.
    /// </summary>
    private float _initialFingerDistance;
    private float _initialTouchedScalingY;
    private float _initialScalingY, _initialMinScalingY;
    private float _initialGraphScaleY;
    private float _initialScalingRangeY;
    /// <summary>
    /// Lowest and highest percent return over all lines of all periods, recomputed by
    /// InitializeMinMaxGraphReturns. They bound how far the y range may be panned or zoomed past
    /// the data.
    /// </summary>
    private float _minReturn = float.MaxValue;
    private float _maxReturn = float.MinValue;

    /// <summary>
    /// Separate services so the show, card-scale and fade-out tweens run and are cancelled
    /// independently; ClearTweens stops all three.
    /// </summary>
    private ITweenService _showCanvasTweenService;
    private ITweenService _cardScaleTweenService;
    private ITweenService _hideGraphTweenService;

    /// <summary>
    /// The analysis graph and, when that period exists, the trading graph; both are created on each
    /// activation and destroyed when the view is left.
    /// </summary>
    DateTimeGraphManager _observationGraph = null;
    DateTimeGraphManager _tradingGraph = null;
    Rulers _graphRulers = null;
    TextMesh _observationLabel;
    TextMesh _tradingLabel;
    /// <summary>
    /// Its local x marks the boundary between the analysis strip on its left and the trading strip
    /// on its right. Panning and zooming move only this transform; everything else is placed from
    /// it.
    /// </summary>
    Transform _graphPivot;
    Transform _resultsTransform;
    Transform _tradingBackgroundTransform;
    Transform _observationBackgroundTransform;
    /// <summary>
    /// Line objects handed over by the time perspective view; they are reparented here, cross-faded
    /// against the graph and handed back in DeactivateView.
    /// </summary>
    List<GameObject> _listBackgroundLines;
    List<Renderer> _listBackgroundGraphsRenderers;
    /// <summary>
    /// Headers per period. Their order is unrelated to the graphs' line order, so lines are
    /// assigned to headers by matching unique ids.
    /// </summary>
    Dictionary<TimePeriodType, List<GraphLineHeader>> _dictGraphLineHeaders;

    /// <summary>
    /// Per-period lists kept in step: whenever a line is added, its y values, business object and
    /// colour are appended to the same period together, so index i names one object in all three
    /// lists and the i-th line built from them.
    /// </summary>
    Dictionary<TimePeriodType, TimePeriodVO> _dictGraphTimePeriods;
    Dictionary<TimePeriodType, List<Color>> _dictLineColors;
    Dictionary<TimePeriodType, List<DateTime>> _dictGraphDates;
    Dictionary<TimePeriodType, List<BusinessObjectSerializedData>> _dictGraphBusinessObjectData;
    Dictionary<TimePeriodType, List<List<float>>> _dictLinesYValues;

    FingerGestureListener _graphListener;
    #endregion

    #region OVERRIDE_METHODS

    /// <summary>
    /// Tween services are created before base initialisation, then the results prefab is
    /// instantiated under this view and its named children are cached for the view's whole
    /// lifetime.
    /// </summary>
    public override void AInitialize()
    {
        var lDependencies = RenderFrameRateServiceLocator.instance;
        _showCanvasTweenService = lDependencies.tweenServiceFactory.Create();
        _cardScaleTweenService = lDependencies.tweenServiceFactory.Create();
        _hideGraphTweenService = lDependencies.tweenServiceFactory.Create();

        base.AInitialize();
        canvas.AInitialize();

        _resultsTransform = Instantiate(_resultsBackgroundPrefab).transform;
        _resultsTransform.SetParent(transform, false);
        _resultsTransform.localPosition = Vector3.left * 5.0f;
        // The results root is turned 90 degrees about Y, so its local +x runs along this view's
        // -z; the drag handlers compare z coordinates because of this.
        _resultsTransform.localRotation = Quaternion.Euler(0, 90, 0);

        _observationBackgroundTransform = _resultsTransform.Find("ObservationBackground");
        _tradingBackgroundTransform = _resultsTransform.Find("TradingBackground");

        _observationLabel = _resultsTransform.Find("ObservationText").GetComponent<TextMesh>();
        _tradingLabel = _resultsTransform.Find("TradingText").GetComponent<TextMesh>();

        // Copies each TextMesh colour into its material, because later fades rebuild the material
        // colour from the TextMesh colour with a new alpha and must start from the same hue.
        _observationLabel.GetComponent<Renderer>().material.color = _observationLabel.color;
        _tradingLabel.GetComponent<Renderer>().material.color = _tradingLabel.color;

        _graphPivot = _resultsTransform.Find("GraphViewPivot");
        _graphListener = _resultsTransform.Find("GraphViewCollider").GetComponent<FingerGestureListener>();

        _listBackgroundGraphsRenderers = new List<Renderer>();
        // Collects renderers on the two background objects themselves, not their children; fades
        // change exactly these, plus the first child's TextMesh when a background has children.
        _listBackgroundGraphsRenderers.AddRange(_observationBackgroundTransform.GetComponents<Renderer>());
        _listBackgroundGraphsRenderers.AddRange(_tradingBackgroundTransform.GetComponents<Renderer>());

        _graphRulers = _resultsTransform.gameObject.GetComponentInChildren<Rulers>();
        // Only the vertical rulers are used; the x-axis bar stays hidden.
        _graphRulers.HideXAxisBar(true);

        _currentInputState = GraphInputState.NONE;
    }

    /// <summary>
    /// Snaps the camera to the last frame of the aspect-ratio variant of the graph-in animation
    /// instead of playing it.
    /// </summary>
    public override void SetCameraToStartPosition()
    {
        CameraManager.instance.SetAnimationToEndFrame(CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_graph_in));
    }

    /// <summary>
    /// The canvas is cast with as, so if it is not a GraphViewCanvas the call throws a
    /// NullReferenceException before the base method runs.
    /// </summary>
    public override bool EnableInputs(bool p_value)
    {
        (canvas as GraphViewCanvas).EnableInputs(p_value);

        return base.EnableInputs(p_value);
    }

    /// <summary>
    /// Base activation runs first, then the graph is built and the rulers are set. The fifth
    /// argument, when present, lists the cusips of securities with transactions; without it no
    /// security gets a header, though portfolios still do. Coming from the time perspective view,
    /// the fourth argument must be that view's background line objects, which the fade-in takes
    /// over.
    /// </summary>
    public override void ActivateView(ViewType p_previousView, params object[] p_args)
    {
        base.ActivateView(p_previousView, p_args);

        List<string> lSecuritiesWithTransactions = new List<string>();
        if (p_args != null && p_args.Length > 4)
        {
            lSecuritiesWithTransactions = (List<string>)p_args[4];
        }
        InitializeGraphWithData(_mainCardData, _dictTimePeriods, lSecuritiesWithTransactions);
        InitializeRulers();
        if (p_previousView == ViewType.TIME_PERSPECTIVE_VIEW)
        {
            FadeInTimePerspectiveLinesAndShowGraphAnimation((List<GameObject>)p_args[3]);
        }
    }

    #endregion

    #region SHOW_ANIMATIONS
    /// <summary>
    /// Resets per-activation state, keeps only periods with a positive step span, builds date lists
    /// and graphs, fills lines and headers, then links headers to lines and parents. ANALYSIS must
    /// survive the filter, because its dates and lists are indexed without a check.
    /// </summary>
    void InitializeGraphWithData(CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, List<string> p_listOfSecuritiesWithTransactions)
    {
        // Copying the dictionary means removing empty periods below leaves the caller's map
        // untouched.
        _dictGraphTimePeriods = new Dictionary<TimePeriodType, TimePeriodVO>(p_dictTimePeriods);

        _dictLineColors = new Dictionary<TimePeriodType, List<Color>>();
        _dictLinesYValues = new Dictionary<TimePeriodType, List<List<float>>>();
        _dictGraphBusinessObjectData = new Dictionary<TimePeriodType, List<BusinessObjectSerializedData>>();
        _dictGraphLineHeaders = new Dictionary<TimePeriodType, List<GraphLineHeader>>();
        _currentInputState = GraphInputState.NONE;
        _cancelDragUpdate = false;
        _tappedLineHeaderCusip = string.Empty;
        _isGraphLineHeaderTapped = false;
        List<TimePeriodType> lRemoveKeys = new List<TimePeriodType>();

        _totalDates = 0;
        foreach (KeyValuePair<TimePeriodType, TimePeriodVO> pair in _dictGraphTimePeriods)
        {
            TimePeriodType lTimePeriodType = pair.Key;
            TimePeriodVO lTimePeriod = pair.Value;
            // A period whose end step is not after its start step, for example start 5 and end 5,
            // is dropped and gets no lists.
            if (lTimePeriod.currentPeriod.endStep - lTimePeriod.currentPeriod.startStep <= 0)
            {
                lRemoveKeys.Add(lTimePeriodType);
            }
            else
            {
                _dictLinesYValues.Add(lTimePeriodType, new List<List<float>>());
                _dictGraphBusinessObjectData.Add(lTimePeriodType, new List<BusinessObjectSerializedData>());
                _dictLineColors.Add(lTimePeriodType, new List<Color>());
                _dictGraphLineHeaders.Add(lTimePeriodType, new List<GraphLineHeader>());
            }
        }

        // Keys are removed after the loop because a Dictionary cannot be modified while it is
        // being enumerated.
        for (int i = 0; i < lRemoveKeys.Count; i++)
        {
            _dictGraphTimePeriods.Remove(lRemoveKeys[i]);
        }

        // Dates must exist before graphs are created, since whether the TRADING graph is
        // instantiated depends on its date list being present.
        GeneratePeriodDates(p_mainCardData, _dictGraphTimePeriods);

        InstantiateDateGraph(TimePeriodType.ANALYSIS, "GraphAnalysis");
        _observationGraph.transform.SetParent(_resultsTransform);
        if (_dictGraphDates.ContainsKey(TimePeriodType.TRADING))
        {
            InstantiateDateGraph(TimePeriodType.TRADING, "GraphTrading");
            _tradingGraph.transform.SetParent(_resultsTransform);
        }

        // Security trading headers are parented under this graph: the trading graph when it
        // exists, otherwise the analysis graph.
        DateTimeGraphManager lInstatiatedGraph = _observationGraph;
        if (_dictGraphDates.ContainsKey(TimePeriodType.TRADING))
        {
            lInstatiatedGraph = _tradingGraph;
        }

        Debug.Log("p_listOfSecuritiesWithTransactions.Count: " + p_listOfSecuritiesWithTransactions.Count);
        for (int i = 0; i < p_listOfSecuritiesWithTransactions.Count; i++)
        {
            Debug.Log("p_listOfSecuritiesWithTransactions[" + i + "]: " + p_listOfSecuritiesWithTransactions[i]);
        }
        // Portfolios are added before securities, so in every period the portfolio lines take the
        // first indices of the parallel lists.
        PopulateAndShowPortfolio(p_mainCardData, _dictGraphTimePeriods, lInstatiatedGraph);
        PopulateAndShowSecurities(p_mainCardData, _dictGraphTimePeriods, p_listOfSecuritiesWithTransactions, lInstatiatedGraph);

        // Trading contributes one date fewer than its list holds: 21 analysis and 21 trading dates
        // give a total of 41.
        _totalDates = _dictGraphDates[TimePeriodType.ANALYSIS].Count;
        if (_dictGraphDates.ContainsKey(TimePeriodType.TRADING))
        {
            _totalDates += _dictGraphDates[TimePeriodType.TRADING].Count - 1;
        }

        // Worked layout with 21 and 21 dates: the step is 16.4 / 41 = 0.4, the gap is 0.2 × 21 =
        // 4.2, and the analysis centre is -(-8.2 + 4.2) = 4.0.
        float lDatesStepSize = GRAPH_VISIBLE_WIDTH / _totalDates;
        float lGapSize = (lDatesStepSize / 2.0f) * _dictGraphDates[TimePeriodType.ANALYSIS].Count;
        float lCenterGraphPositionX = -((-(GRAPH_VISIBLE_WIDTH / 2.0f)) + lGapSize);

        _totalAnalysisDates = _dictGraphDates[TimePeriodType.ANALYSIS].Count;

        // Min and max are taken over whatever y values the population steps have placed in
        // _dictLinesYValues by now; with no values they stay at float.MaxValue and float.MinValue.
        InitializeMinMaxGraphReturns();
        InitializeDateGraph(ref _observationGraph, _dictGraphDates[TimePeriodType.ANALYSIS],
                            _dictLinesYValues[TimePeriodType.ANALYSIS], _dictLineColors[TimePeriodType.ANALYSIS], true);

        // The analysis y range is fitted to the overall returns with factor 0.9 before the graph
        // is built.
        _observationGraph.FitGraphHeightToYValues(_minReturn, _maxReturn, 0.9f);
        BuildDateGraph(ref _observationGraph, ANALYSIS_GRAPH_OFFSET_X, lCenterGraphPositionX);

        if (_dictGraphDates.ContainsKey(TimePeriodType.TRADING))
        {
            // Same example for the trading centre: -(8.2 - 21 × 0.5 × 0.4) = -4.0, mirroring the
            // analysis graph about zero.
            lCenterGraphPositionX = -((GRAPH_VISIBLE_WIDTH / 2.0f) - (_dictGraphDates[TimePeriodType.TRADING].Count * 0.5f * lDatesStepSize));
            InitializeDateGraph(ref _tradingGraph, _dictGraphDates[TimePeriodType.TRADING],
                                _dictLinesYValues[TimePeriodType.TRADING], _dictLineColors[TimePeriodType.TRADING], false);
            _totalTradeDates = _dictGraphDates[TimePeriodType.TRADING].Count;
            // Refits the analysis graph and copies its centre and scale to the trading graph, so
            // both map a return value to the same height; the trading graph is built once here and
            // again inside BuildDateGraph.
            _observationGraph.FitGraphHeightToYValues(_minReturn, _maxReturn, 0.9f);
            _tradingGraph.YValueCenter = _observationGraph.YValueCenter;
            _tradingGraph.YValueScale = _observationGraph.YValueScale;
            _tradingGraph.BuildGraph(false);
            BuildDateGraph(ref _tradingGraph, TRADING_GRAPH_OFFSET_X, lCenterGraphPositionX);
        }


        // Maps each member security id to the id of its group. It is filled while trading headers
        // are linked and read when analysis headers of plain securities look up their parent;
        // Dictionary.Add throws if one security id is listed in two groups.
        Dictionary<string, string> lDictSecurityGroupLineHeaders = 
            new Dictionary<string, string>();
        List<BusinessObjectSerializedData> lListTradingBusinessObjectData = _dictGraphBusinessObjectData[TimePeriodType.TRADING];
        bool lSecurityGroupExists = false;
        // Looks for a group only among the trading period's objects, separately from the card-wide
        // _securityGroupExists flag.
        for (int i = 0; i < lListTradingBusinessObjectData.Count; i++)
        {
            if (lListTradingBusinessObjectData[i].businessObjectType == BusinessObject.BusinessObjectType.SECURITY &&
                (lListTradingBusinessObjectData[i] as SecuritySerializedData).securityType == Security.SecurityType.SECURITY_GROUP)
            {
                lSecurityGroupExists = true;
                break;
            }
        }

        // Each trading header is matched by unique id to the object at index i and takes the i-th
        // trading line, which relies on the graph keeping its lines in the order of the y-value
        // lists it was given.
        for (int i = 0; i < lListTradingBusinessObjectData.Count; i++)
        {
            int lTradingIndex = _dictGraphLineHeaders[TimePeriodType.TRADING].FindIndex(x => x.cusip == lListTradingBusinessObjectData[i].GetUniqueID() );
            if(lTradingIndex != -1)
            {
                GraphLineHeader lTradingGraphLineHeader = _dictGraphLineHeaders[TimePeriodType.TRADING][lTradingIndex];
                lTradingGraphLineHeader.line3D = _tradingGraph.listLine3DGraphLines[i];

                if (lTradingGraphLineHeader.line3D  == null)
                {
                    Debug.Log("Line3D is null for cusip: " + lTradingGraphLineHeader.cusip);
                }

                // With a group present, a group header lists all its members as parents so tapping
                // it keeps their analysis headers visible, and other trading headers get no parent
                // here. Without groups each header's parent is its own id.
                if (lSecurityGroupExists)
                {
                    BusinessObjectSerializedData lBusinessObjectData = lTradingGraphLineHeader.GetBusinessObjectData();
                    var lBusinessObjectType = lBusinessObjectData.businessObjectType;
                    if (lBusinessObjectType == BusinessObject.BusinessObjectType.SECURITY)
                    {
                        var lSecuritySerializedData = (lBusinessObjectData as SecuritySerializedData);
                        if (lSecuritySerializedData.securityType == Security.SecurityType.SECURITY_GROUP)
                        {
                            var lSecurityGroupSerializedData = (lSecuritySerializedData as SecurityGroupSerializedData);

                            for (int p = 0; p < lSecurityGroupSerializedData.listSecurityIDs.Count; p++)
                            {
                                lTradingGraphLineHeader.AddParentCusip(lSecurityGroupSerializedData.listSecurityIDs[p]);
                                lDictSecurityGroupLineHeaders.Add(lSecurityGroupSerializedData.listSecurityIDs[p], lSecurityGroupSerializedData.GetUniqueID());
                            }
                            
                        }
                    }
                }
                else
                {
                    BusinessObjectSerializedData lBusinessObjectData = lTradingGraphLineHeader.GetBusinessObjectData();
                    lTradingGraphLineHeader.AddParentCusip(lBusinessObjectData.GetUniqueID());
                }
            }
        }

        // Analysis headers are linked the same way. A plain security's parent becomes its group's
        // id when groups exist, which throws KeyNotFoundException if that security is in no group;
        // portfolios and groups use their own cusip.
        List<BusinessObjectSerializedData> lListObservationBusinessObjects = _dictGraphBusinessObjectData[TimePeriodType.ANALYSIS];
        for (int i = 0; i < lListObservationBusinessObjects.Count; i++)
        {
            int lObservationIndex = _dictGraphLineHeaders[TimePeriodType.ANALYSIS].FindIndex(x => x.cusip == lListObservationBusinessObjects[i].GetUniqueID());
            if (lObservationIndex != -1)
            {
                GraphLineHeader lObservationGraphLineHeader = _dictGraphLineHeaders[TimePeriodType.ANALYSIS][lObservationIndex];
                lObservationGraphLineHeader.line3D = _observationGraph.listLine3DGraphLines[i];

                bool lOnlyAddSecurityIfExists = true;
                if (lObservationGraphLineHeader.GetBusinessObjectData().businessObjectType == BusinessObject.BusinessObjectType.SECURITY &&
                    (lObservationGraphLineHeader.GetBusinessObjectData() as SecuritySerializedData).securityType != Security.SecurityType.SECURITY_GROUP)
                {
                    lOnlyAddSecurityIfExists = false;
                }

                if (lSecurityGroupExists && !lOnlyAddSecurityIfExists)
                {
                    lObservationGraphLineHeader.AddParentCusip(lDictSecurityGroupLineHeaders[lObservationGraphLineHeader.cusip]);
                }
                else
                {   
                    lObservationGraphLineHeader.AddParentCusip(lObservationGraphLineHeader.cusip);
                }
            }
        }
        // Initial pivot x is -8.2 plus the analysis share of the width; with 21 of 41 dates that
        // is -8.2 + 8.4 = 0.2.
        _graphPivot.transform.localPosition = new Vector3(-(GRAPH_VISIBLE_WIDTH / 2.0f) + ((GRAPH_VISIBLE_WIDTH * _totalAnalysisDates) / _totalDates), 0, 0);
        UpdateLabels();

        // Backgrounds are split at the pivot before the graphs are placed, because
        // UpdateGraphAndSecurities reads the backgrounds' scales to size the graphs.
        UpdateCardBackgroundScales();
        UpdateGraphAndSecurities(true);
        AudioManager.instance.PlayShowGraph();
    }

    /// <summary>
    /// Creates one graph from the prefab, names it, parents it to this view, stores it in the field
    /// for its period and turns off its own axis labels.
    /// </summary>
    void InstantiateDateGraph(TimePeriodType p_dateTimeGraphType, string p_name)
    {
        DateTimeGraphManager lDateTimeGraph = Instantiate(_resultsGraphPrefab).GetComponent<DateTimeGraphManager>();
        lDateTimeGraph.gameObject.name = p_name;
        lDateTimeGraph.transform.parent = transform;
        switch (p_dateTimeGraphType)
        {
            case TimePeriodType.ANALYSIS:
                {
                    _observationGraph = lDateTimeGraph;
                    _observationGraph.ShowingXLabels = false;
                    _observationGraph.ShowingYLabels = false;
                    break;
                }
            case TimePeriodType.TRADING:
                {
                    _tradingGraph = lDateTimeGraph;
                    _tradingGraph.ShowingYLabels = false;
                    _tradingGraph.ShowingXLabels = false;
                    break;
                }
        }
    }

    /// <summary>
    /// Resets both bounds and rescans every y value of every period; lines [-3, 5] and [2, 12] give
    /// min -3 and max 12.
    /// </summary>
    void InitializeMinMaxGraphReturns()
    {
        _maxReturn = float.MinValue;
        _minReturn = float.MaxValue;
        foreach (KeyValuePair<TimePeriodType, List<List<float>>> values in _dictLinesYValues)
        {
            for (int i = 0; i < values.Value.Count; i++)
            {
                for (int j = 0; j < values.Value[i].Count; j++)
                {
                    if (values.Value[i][j] > _maxReturn)
                    {
                        _maxReturn = values.Value[i][j];
                    }
                    if (values.Value[i][j] < _minReturn)
                    {
                        _minReturn = values.Value[i][j];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Passes dates, y values and colours to the graph, then chooses which dates get labels:
    /// earliest and latest when p_showStartDateLabel is true, as for analysis, and only the latest
    /// otherwise, as for trading.
    /// </summary>
    void InitializeDateGraph(ref DateTimeGraphManager p_dateTimeGraph, List<DateTime> p_listDateTime,
        List<List<float>> p_listYValues, List<Color> p_listLineColors, bool p_showStartDateLabel)
    {
        p_dateTimeGraph.Initialize(p_listDateTime, p_listYValues, p_listLineColors);
        List<DateTime> listDateTime = new List<DateTime>();

        if (p_showStartDateLabel)
        {
            listDateTime.Add(p_dateTimeGraph.EarliestDate);
        }
        listDateTime.Add(p_dateTimeGraph.LatestDate);

        p_dateTimeGraph.DateTimeLabelValue = listDateTime;

    }

    /// <summary>
    /// For each selected security, decides per period whether its line is drawn and which headers
    /// it gets. Only securities whose cusip is in p_listSecuritiesWithTransactions get headers; the
    /// rest get a dimmed line and no header. Prices are recalculated per period through a callback,
    /// and the line itself is added inside that callback.
    /// </summary>
    void PopulateAndShowSecurities(CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods,
        List<string> p_listSecuritiesWithTransactions,
        DateTimeGraphManager p_graph)
    {
        List<SecuritySerializedData> lListSecurityData = p_mainCardData.GetListBusinessObjectDataForType<SecuritySerializedData>
                                                   (BusinessObject.BusinessObjectType.SECURITY);

        // Set when any security on the card, selected or not, is a group; it decides whether plain
        // securities appear in the trading period at all.
        _securityGroupExists = false;
        for (int k = 0; k < lListSecurityData.Count; k++)
        {
            if (lListSecurityData[k].securityType == Security.SecurityType.SECURITY_GROUP)
            {
                _securityGroupExists = true;
                break;
            }
        }


        // The header pool depends on the user's region; DespawnGraphLineHeaders chooses it the
        // same way, so spawn and despawn use one pool type.
        PoolManager.PoolType lHeadstonePoolType;
        if (BeltatoBackend.instance.UserManager.User.region != "IN")
        {
            lHeadstonePoolType = PoolManager.PoolType.GRAPH_HEADSTONE;
        } else
        {
            lHeadstonePoolType = PoolManager.PoolType.GRAPH_HEADSTONE_INDIA;
        }

        bool lSecurityIsGroup = false;
        bool lSecurityHasTransaction = false;

        for (int i = 0; i < lListSecurityData.Count; i++)
        {
            if (lListSecurityData[i].isSelected)
            {
                SecuritySerializedData lIteratedSecurityData = lListSecurityData[i];
                GraphLineHeader lLineHeader = null;
                lSecurityHasTransaction = false;
                lSecurityIsGroup = lIteratedSecurityData.securityType == Security.SecurityType.SECURITY_GROUP;

                // Only the security's own cusip is compared, so a group counts as traded only when
                // the group's cusip is in the list.
                if (p_listSecuritiesWithTransactions.Contains(lIteratedSecurityData.cusip))
                {
                    lSecurityHasTransaction = true;
                }

                if (lSecurityHasTransaction)
                {
                    // The trading header takes p_graph's lines-parent rotation. For a group it is
                    // the only trading header, while its members get analysis headers in the loop
                    // below.
                    lLineHeader = PoolManager.Instance.Spawn<GraphLineHeader>(lHeadstonePoolType);
                    lLineHeader.AInitialize(lIteratedSecurityData, GraphLineHeader.LineHeaderType.SECURITY);
                    lLineHeader.transform.SetParent(p_graph.GraphLinesParent);
                    lLineHeader.transform.rotation = p_graph.GraphLinesParent.rotation;
                    if (lSecurityIsGroup)
                    {
                        SecurityGroupSerializedData lSecurityGroupSerializedData = lIteratedSecurityData as SecurityGroupSerializedData;
                        lLineHeader.SetGameObjectName("Header_Group_" + (lSecurityGroupSerializedData.groupNumber));
                        // A group's text uses groupNumberNameOverride when it is non-empty,
                        // otherwise the group number, giving for example "Group 3".
                        if (string.IsNullOrEmpty(lSecurityGroupSerializedData.groupNumberNameOverride))
                        {
                            lLineHeader.text = "Group " + (lSecurityGroupSerializedData.groupNumber);
                        }else
                        {
                            lLineHeader.text = "Group " + lSecurityGroupSerializedData.groupNumberNameOverride;
                        }

                        lLineHeader.SetShapeColor(SecurityGroupColors.SecurityGroupColor.ColorByMode());
                        lLineHeader.SetSymbolColor(SecurityGroupColors.SecurityGroupColor.ColorByMode());
                        List<string> lListSecurityIDs = lSecurityGroupSerializedData.listSecurityIDs;
                    
                        // Each member id is looked up among the card's securities and members not
                        // found are skipped; a found entry is cast directly to
                        // PredefinedSecuritySerializedData, which throws InvalidCastException for
                        // any other type.
                        for (int j = 0; j < lListSecurityIDs.Count; j++)
                        {
                            PredefinedSecuritySerializedData lPredefinedSecuritySerializedData = 
                                (PredefinedSecuritySerializedData)lListSecurityData.Find(x => x.cusip == lListSecurityIDs[j]);
                            if (lPredefinedSecuritySerializedData != null)
                            {
                                GraphLineHeader lLineHeaderGroup = PoolManager.Instance.Spawn<GraphLineHeader>(lHeadstonePoolType);
                                lLineHeaderGroup.AInitialize(lPredefinedSecuritySerializedData, GraphLineHeader.LineHeaderType.SECURITY);
                                lLineHeaderGroup.transform.rotation = p_graph.GraphLinesParent.rotation;
                                // Member headers go under the analysis graph and are listed under
                                // ANALYSIS only; lines are attached later by matching ids.
                                lLineHeaderGroup.transform.SetParent(_observationGraph.GraphLinesParent);
                                lLineHeaderGroup.SetGameObjectName("Header_" + lPredefinedSecuritySerializedData.symbol);
                                lLineHeaderGroup.text = lPredefinedSecuritySerializedData.symbol;

                                lLineHeaderGroup.SetShapeColor(SecurityGroupColors.SecurityGroupColor.ColorByMode());
                                lLineHeaderGroup.SetSymbolColor(lPredefinedSecuritySerializedData.securityColor);

                                _dictGraphLineHeaders[TimePeriodType.ANALYSIS].Add(lLineHeaderGroup);
                            }
                        }
                    }
                    else
                    {
                        lLineHeader.SetGameObjectName("Header_" + lIteratedSecurityData.symbol);
                        lLineHeader.text = lIteratedSecurityData.symbol;

                        lLineHeader.SetShapeColor(SecurityGroupColors.SecurityGroupColor.ColorByMode());
                        lLineHeader.SetSymbolColor(lIteratedSecurityData.securityColor);
                        // A traded plain security always gets an analysis header. Its trading
                        // header is kept only when the card has no group; otherwise it goes back
                        // to the pool and lLineHeader becomes null so no later step touches it.
                        GraphLineHeader lLineHeaderObservationSecurity = PoolManager.Instance.Spawn<GraphLineHeader>(lHeadstonePoolType);
                        lLineHeaderObservationSecurity.AInitialize(lIteratedSecurityData, GraphLineHeader.LineHeaderType.SECURITY);
                        lLineHeaderObservationSecurity.transform.SetParent(_observationGraph.GraphLinesParent);
                        lLineHeaderObservationSecurity.transform.rotation = _observationGraph.GraphLinesParent.rotation;
                        lLineHeaderObservationSecurity.SetGameObjectName("Header_" + lIteratedSecurityData.symbol);
                        lLineHeaderObservationSecurity.text = lIteratedSecurityData.symbol;

                        lLineHeaderObservationSecurity.SetShapeColor(SecurityGroupColors.SecurityGroupColor.ColorByMode());
                        lLineHeaderObservationSecurity.SetSymbolColor(lIteratedSecurityData.securityColor);
                        _dictGraphLineHeaders[TimePeriodType.ANALYSIS].Add(lLineHeaderObservationSecurity);
                        if (_securityGroupExists)
                        {
                            PoolManager.Instance.Despawn(lHeadstonePoolType, lLineHeader.gameObject);
                            lLineHeader = null;
                        }
                    }
                }

                bool lShowSecurity = false;
                // One price recalculation is requested per remaining period, each with its own
                // callback; the callback recomputes the security's data for that period before
                // listReturn is read.
                foreach (KeyValuePair<TimePeriodType, TimePeriodVO> pair in p_dictTimePeriods)
                {
                    TimePeriodType lTimePeriodType = pair.Key;
                    TimePeriodVO lTimePeriodVO = pair.Value;

                    var dataRequestTypes = new List<DataRequestType>();
                    dataRequestTypes.Add(DataRequestType.PRICE_DATA);
                    _backendBusinessObjectData.RecalculateIndividualBusinessObjectVO(BusinessObject.BusinessObjectType.SECURITY,
                                                                                     lIteratedSecurityData._securityVO,
                                                                                     lTimePeriodType, p_dictTimePeriods, dataRequestTypes, () =>
                    {
                        var lDataRequestTypes = new List<DataRequestType>();
                        lDataRequestTypes.Add(DataRequestType.PRICE_DATA);
                        lIteratedSecurityData.RecalculateData(lTimePeriodVO, lDataRequestTypes, DataContainerType.VALUE_OBJECT, lIteratedSecurityData._securityVO);

                        // Visibility rules: a plain security shows in ANALYSIS always and in
                        // TRADING only when the card has no group, while a group shows only in
                        // TRADING. The trading header joins the TRADING list in the plain no-group
                        // case and the group-trading case; the Contains check stops it being added
                        // twice when several periods reach here.
                        if (lIteratedSecurityData.securityType != Security.SecurityType.SECURITY_GROUP)
                        {
                            if (lTimePeriodType == TimePeriodType.TRADING && _securityGroupExists)
                            {
                                lShowSecurity = false;
                            } else if (lTimePeriodType == TimePeriodType.ANALYSIS && _securityGroupExists)
                            {
                                lShowSecurity = true;
                            } else
                            {
                                lShowSecurity = true;
                                if (lSecurityHasTransaction && lLineHeader != null && !_dictGraphLineHeaders[TimePeriodType.TRADING].Contains(lLineHeader))
                                {
                                    _dictGraphLineHeaders[TimePeriodType.TRADING].Add(lLineHeader);
                                }
                            }
                        } else if(lIteratedSecurityData.securityType == Security.SecurityType.SECURITY_GROUP)
                        {
                            if(lTimePeriodType == TimePeriodType.TRADING)
                            {
                                lShowSecurity = true;
                                if (lSecurityHasTransaction && lLineHeader != null && !_dictGraphLineHeaders[TimePeriodType.TRADING].Contains(lLineHeader))
                                {
                                    _dictGraphLineHeaders[TimePeriodType.TRADING].Add(lLineHeader);
                                }
                            }else
                            {
                                lShowSecurity = false;
                            }
                        }

                        if (lShowSecurity)
                        {
                            // Only a non-empty return list adds a line. Values are scaled by 100,
                            // so 0.052 becomes 5.2, and the y values, object and colour are
                            // appended together to keep the three lists aligned.
                            if (lIteratedSecurityData.listReturn.Count > 0)
                            {
                                List<float> lListReturnValue = new List<float>(lIteratedSecurityData.listReturn);
                                for (int j = 0; j < lListReturnValue.Count; j++)
                                {
                                    lListReturnValue[j] *= 100.0f;
                                }

                                _dictLinesYValues[lTimePeriodType].Add(lListReturnValue);
                                _dictGraphBusinessObjectData[lTimePeriodType].Add(lIteratedSecurityData);
                                Color lLineColor = lIteratedSecurityData.securityColor;
                                // Group lines use the group colour; alpha is 1 for traded
                                // securities and 0.3 for the rest.
                                if (lSecurityIsGroup)
                                {
                                    lLineColor = SecurityGroupColors.SecurityGroupColor.ColorByMode();
                                }
                                if (!lSecurityHasTransaction)
                                {
                                    lLineColor.a = constDeactivatedLineAlpha;
                                }
                                else
                                {  
                                    lLineColor.a = 1.0f;
                                }
                                _dictLineColors[lTimePeriodType].Add(lLineColor);
                            }

                            // Each traded header is faded from alpha 0 to 1 over 0.5 seconds by
                            // its own new tween service and activated right after the tween
                            // starts.
                            if (lSecurityHasTransaction && lLineHeader != null)
                            {
                                ITweenService lTweenLineActivate = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

                                var lInitialValue = 0.0f;
                                var lFinalValue = 1.0f;
                                var lDuration = 0.5f;
                                var lEaseType = EaseType.CUBIC_OUT;

                                // Only traded securities whose trading header is kept reach this,
                                // so lLineHeader is non-null whenever this runs.
                                void lEaseValueUpdatedCallback(float p_alphaValue)
                                {
                                    lLineHeader.SetShapeAlpha(p_alphaValue);
                                    lLineHeader.SetSymbolAlpha(p_alphaValue);
                                }

                                lTweenLineActivate.StartNewTween(lInitialValue, lFinalValue, lDuration, lEaseType, lEaseValueUpdatedCallback);
                                lLineHeader.SetActive(true);
                            }
                        }
                    });
                }
            }
        }

        // Subscribes taps on every header collected so far in both periods.
        ListenTapOnLineHeaders();
    }

    /// <summary>
    /// The handler is removed before it is added, so calling this again never registers
    /// HandleTapLineHeader twice on one header.
    /// </summary>
    void ListenTapOnLineHeaders()
    {
        foreach (TimePeriodType lTimePeriodType in _dictGraphLineHeaders.Keys)
        {
            for (int j = 0; j < _dictGraphLineHeaders[lTimePeriodType].Count; j++)
            {
                GraphLineHeader lGraphLineHeader = _dictGraphLineHeaders[lTimePeriodType][j].gameObject.GetComponent<GraphLineHeader>();
                if (lGraphLineHeader != null)
                {
                    lGraphLineHeader.onTapGraphLineHeader -= HandleTapLineHeader;
                    lGraphLineHeader.onTapGraphLineHeader += HandleTapLineHeader;
                }
            }
        }
    }

    /// <summary>
    /// Toggles isolation of one header: the first tap hides every header and line not related to
    /// it, and a second tap on a header with the same cusip shows everything again. While isolated,
    /// taps on headers with any other cusip are ignored.
    /// </summary>
    void HandleTapLineHeader(GraphLineHeader p_graphLineHeader)
    {
        GraphLineHeader lGraphLineHeader = p_graphLineHeader;
        if (_isGraphLineHeaderTapped && _tappedLineHeaderCusip != lGraphLineHeader.cusip)
        {
            return;
        }

        _isGraphLineHeaderTapped = !_isGraphLineHeaderTapped;

        if (_isGraphLineHeaderTapped)
        {
            _tappedLineHeaderCusip = lGraphLineHeader.cusip;
            _listTappedLineHeaderParents = lGraphLineHeader.GetListParentCusips();
        }else
        {
            _tappedLineHeaderCusip = string.Empty;
            _listTappedLineHeaderParents = null;
        }

        // False while isolating and true while restoring, so one pass both hides and re-shows.
        bool lActivateIsNegated = !_isGraphLineHeaderTapped;

        List<Line3D> lLine3DList = new List<Line3D>();
        lLine3DList.Add(lGraphLineHeader.line3D);

        foreach (TimePeriodType lTimePeriodType in _dictGraphLineHeaders.Keys)
        {
            for (int i = 0; i < _dictGraphLineHeaders[lTimePeriodType].Count; i++)
            {
                // Headers with the same cusip, such as the matching header in the other period,
                // and headers whose cusip is among the tapped header's parents keep their lines;
                // every other header and its line are toggled. Tapping a group header whose
                // parents are two member ids keeps the group line and both members' analysis
                // lines.
                if (lGraphLineHeader != _dictGraphLineHeaders[lTimePeriodType][i])
                {
                    if (lGraphLineHeader.cusip != _dictGraphLineHeaders[lTimePeriodType][i].cusip)
                    {
                        if (lGraphLineHeader.GetListParentCusips().Contains(_dictGraphLineHeaders[lTimePeriodType][i].cusip))
                        {
                            lLine3DList.Add(_dictGraphLineHeaders[lTimePeriodType][i].line3D);
                        }
                        else
                        {
                            _dictGraphLineHeaders[lTimePeriodType][i].SetActive(lActivateIsNegated);
                            _dictGraphLineHeaders[lTimePeriodType][i].line3D.gameObject.SetActive(lActivateIsNegated);
                        }
                    } else
                    {
                        lLine3DList.Add(_dictGraphLineHeaders[lTimePeriodType][i].line3D);
                    }
                }
            }
        }
        // Lines that no header owns, such as dimmed lines of untraded securities, are toggled here
        // because they are never added to the kept list.
        for (int i = 0; i < _observationGraph.listLine3DGraphLines.Count; i++)
        {
            Line3D lLine = _observationGraph.listLine3DGraphLines[i];
            if (!lLine3DList.Contains(lLine))
            {
                lLine.gameObject.SetActive(lActivateIsNegated);
            }
        }
        for (int i = 0; i < _tradingGraph.listLine3DGraphLines.Count; i++)
        {
            Line3D lLine = _tradingGraph.listLine3DGraphLines[i];
            if (!lLine3DList.Contains(lLine))
            {
                lLine.gameObject.SetActive(lActivateIsNegated);
            }
        }
        // Re-lays out the graphs with the new visibility and refreshes the rulers.
        UpdateGraphAndSecurities(true);
        UpdateGraphRulers();
    }

    /// <summary>
    /// Each portfolio gets a header under each graph, with its own id as parent, sized to
    /// PortfolioSize and named from its type and id, plus one line per period in the portfolio
    /// colour.
    /// </summary>
    void PopulateAndShowPortfolio(CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods, DateTimeGraphManager p_graph)
    {
        List<PortfolioSerializedData> lListPortfolioData = p_mainCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>
                                                   (BusinessObject.BusinessObjectType.PORTFOLIO);
        for (int i = 0; i < lListPortfolioData.Count; i++)
        {
            PoolManager.PoolType lHeadstonePoolType;
            if (BeltatoBackend.instance.UserManager.User.region != "IN")
            {
                lHeadstonePoolType = PoolManager.PoolType.GRAPH_HEADSTONE;
            }
            else
            {
                lHeadstonePoolType = PoolManager.PoolType.GRAPH_HEADSTONE_INDIA;
            }

            PortfolioSerializedData lIteratedPortfolio = lListPortfolioData[i];

            GraphLineHeader lLineHeader = PoolManager.Instance.Spawn<GraphLineHeader>(lHeadstonePoolType);
            lLineHeader.AInitialize(lIteratedPortfolio, GraphLineHeader.LineHeaderType.PORTFOLIO);
            lLineHeader.AddParentCusip(lIteratedPortfolio.GetUniqueID());
            lLineHeader.transform.rotation = _observationGraph.GraphLinesParent.rotation;
            lLineHeader.transform.SetParent(_observationGraph.GraphLinesParent);
            lLineHeader.SetShapeSize(new Vector3(PortfolioSize, PortfolioSize, 1.0f));
            lLineHeader.name = "Header_" + lIteratedPortfolio.portfolioType + "_" + lIteratedPortfolio.GetUniqueID();
            _dictGraphLineHeaders[TimePeriodType.ANALYSIS].Add(lLineHeader);

            lLineHeader = PoolManager.Instance.Spawn<GraphLineHeader>(lHeadstonePoolType);
            lLineHeader.AInitialize(lIteratedPortfolio, GraphLineHeader.LineHeaderType.PORTFOLIO);
            lLineHeader.AddParentCusip(lIteratedPortfolio.GetUniqueID());
            lLineHeader.transform.rotation = _tradingGraph.GraphLinesParent.rotation;
            lLineHeader.transform.SetParent(_tradingGraph.GraphLinesParent);
            lLineHeader.SetShapeSize(new Vector3(PortfolioSize, PortfolioSize, 1.0f));
            lLineHeader.name = "Header_" + lIteratedPortfolio.portfolioType + "_" + lIteratedPortfolio.GetUniqueID();
            _dictGraphLineHeaders[TimePeriodType.TRADING].Add(lLineHeader);

            foreach (KeyValuePair<TimePeriodType, TimePeriodVO> pair in p_dictTimePeriods)
            {
                TimePeriodType lTimePeriodType = pair.Key;
                TimePeriodVO lTimePeriodVO = pair.Value;

                List<float> lListReturnValue = null;

                // Stored returns are used only when the portfolio was last recalculated for a
                // period with the same start date; otherwise the line is flat zero with one point
                // per step, so steps 3 through 7 give five zeros.
                if (lListPortfolioData[i].lastRecalculatedPeriod.currentPeriod.startDate == lTimePeriodVO.currentPeriod.startDate)
                {
                    lListReturnValue = new List<float>(lListPortfolioData[i].listReturn);
                }
                else
                {
                    lListReturnValue = new List<float>();
                    for (int j = lTimePeriodVO.currentPeriod.startStep; j <= lTimePeriodVO.currentPeriod.endStep; j++)
                        lListReturnValue.Add(0.0f);
                }
                for (int j = 0; j < lListReturnValue.Count; j++)
                {
                    lListReturnValue[j] *= 100.0f;
                }
                _dictLinesYValues[lTimePeriodType].Add(lListReturnValue);
                _dictGraphBusinessObjectData[lTimePeriodType].Add(lIteratedPortfolio);
                _dictLineColors[lTimePeriodType].Add(PortfolioColors.GetColorByMode());
            }
        }
    }

    /// <summary>
    /// Builds each period's dates from its start date by repeatedly asking for the next date at the
    /// card's analysis frequency until the last added date is not before endDate, so the final date
    /// can lie past endDate. The loop ends only if getNextEnvironmentDate keeps moving forward.
    /// </summary>
    void GeneratePeriodDates(CardSerializedData p_mainCardData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods)
    {
        _dictGraphDates = new Dictionary<TimePeriodType, List<DateTime>>();
        foreach (KeyValuePair<TimePeriodType, TimePeriodVO> pair in p_dictTimePeriods)
        {
            TimePeriodType lTimePeriodType = pair.Key;
            TimePeriodVO lTimePeriodVO = pair.Value;
            _dictGraphDates.Add(lTimePeriodType, new List<DateTime>());
            _dictGraphDates[lTimePeriodType].Add(lTimePeriodVO.currentPeriod.startDate);
            while (_dictGraphDates[lTimePeriodType][_dictGraphDates[lTimePeriodType].Count - 1] < lTimePeriodVO.currentPeriod.endDate)
            {
                DateTime lDate = lTimePeriodVO.getNextEnvironmentDate(_dictGraphDates[lTimePeriodType][_dictGraphDates[lTimePeriodType].Count - 1],
                                                                      p_mainCardData.analysisFrequency);
                _dictGraphDates[lTimePeriodType].Add(lDate);
            }

        }
    }

    /// <summary>
    /// Assigns the cutout shader to every line material with a fixed card scale and smoothing,
    /// shifts the graph's x by p_startOffset, sets its z to p_positionX and builds it;
    /// UpdateGraphAndSecurities later sets x, y and z of both graphs again.
    /// </summary>
    void BuildDateGraph(ref DateTimeGraphManager p_dateTimeGraph, float p_startOffset, float p_positionX)
    {
        for (int j = 0; j < p_dateTimeGraph.listLine3DGraphLines.Count; j++)
        {
            p_dateTimeGraph.listLine3DGraphLines[j].GetComponent<Renderer>().material.shader = _shaderTransparentCutoutPixel;
            p_dateTimeGraph.listLine3DGraphLines[j].GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(99.0f, 7.0f, 0, 0));
            p_dateTimeGraph.listLine3DGraphLines[j].GetComponent<Renderer>().material.SetFloat("_Smooth", 0.01f);
        }
        p_dateTimeGraph.transform.localPosition = new Vector3(p_startOffset + p_dateTimeGraph.transform.localPosition.x, p_dateTimeGraph.transform.localPosition.y, p_positionX);
        p_dateTimeGraph.BuildGraph(false);
    }

    /// <summary>
    /// Hands the canvas the active portfolio, a clone of the first composite index data, the first
    /// composite index VO and the trading period. Both lists are indexed at 0, so an empty list
    /// throws, and _dictTimePeriods must contain TRADING.
    /// </summary>
    public void InitializeCanvasData(bool p_didInvestments, bool p_hasLeveraged)
    {
        CompositeIndexVO lCompositeIndexVO = (_backendBusinessObjectData.
                                              GetListBusinessObjectVOByType
                                              <CompositeIndexVO>(BusinessObject.
                                              BusinessObjectType.COMPOSITE_INDEX))[0];
        GraphViewCanvas lCanvas = canvas as GraphViewCanvas;
        CompositeIndexSerializedData lActiveCompositeIndexSerializedData = (_mainCardData.
                                                                             GetListBusinessObjectDataForType
                                                                             <CompositeIndexSerializedData>
                                                                             (BusinessObject.BusinessObjectType.COMPOSITE_INDEX))[0];
        lCanvas.SetAndUpdateData(p_didInvestments, p_hasLeveraged,
                               _mainCardData.GetActivePortfolioData(), (CompositeIndexSerializedData)lActiveCompositeIndexSerializedData.Clone(), lCompositeIndexVO,
                               _dictTimePeriods[TimePeriodType.TRADING]);
    }


    #endregion

    #region TRANSITION_TIME_PERSPECTIVE

    /// <summary>
    /// Takes over the time perspective view's lines, starts from the initial background height and
    /// position, then runs two chained tweens on one service: a 0.25 s cross-fade and a 0.5 s
    /// resize. Gesture events are attached only when the second tween completes, so no pan or pinch
    /// reaches the graph mid-transition.
    /// </summary>
    void FadeInTimePerspectiveLinesAndShowGraphAnimation(List<GameObject> p_listBackgroundLines)
    {
        // Cancelling first stops any running transition from writing the same transforms as this
        // one.
        ClearTweens();
        ResetGraph();
        _listBackgroundLines = p_listBackgroundLines;
        for (int i = 0; i < _listBackgroundLines.Count; i++)
        {
            _listBackgroundLines[i].transform.parent = transform;
        }

        Vector2 lCardSize = new Vector2(GRAPH_VISIBLE_WIDTH, InitialBackgroundsScaleY);

        Vector3 lBackgroundLocalPosition = _resultsTransform.localPosition;
        Vector3 lObservationLocalScale = _observationBackgroundTransform.localScale;
        Vector3 lTradingLocalScale = _tradingBackgroundTransform.localScale;

        lCardSize.y = InitialBackgroundsScaleY;
        lObservationLocalScale.y = lCardSize.y;
        lTradingLocalScale.y = lCardSize.y;
        lBackgroundLocalPosition.y = 0;

        _resultsTransform.localPosition = lBackgroundLocalPosition;
        _observationBackgroundTransform.localScale = lObservationLocalScale;
        _tradingBackgroundTransform.localScale = lTradingLocalScale;

        // Places graphs and rulers for the starting size before the first tween frame; ruler alpha
        // starts at 0 and rises in the second tween.
        UpdateGraphAndSecurities(true);

        CalculateRulersPosition();
        UpdateGraphRulers();
        _graphRulers.SetAlpha(0.0f);

        // Each handed-over line is nudged 0.1 toward negative x in this view's space.
        for (int i = 0; i < _listBackgroundLines.Count; i++)
        {
            _listBackgroundLines[i].transform.localPosition = new Vector3(_listBackgroundLines[i].transform.localPosition.x - 0.1f,
                                                               _listBackgroundLines[i].transform.localPosition.y,
                                                               _listBackgroundLines[i].transform.localPosition.z);
        }
        // First tween: labels and backgrounds go from alpha 0 to 1 while the handed-over lines'
        // _Alpha goes from 1 to 0.
        _showCanvasTweenService.StartNewTween(0.0f, 1.0f, 0.25f, EaseType.LINEAR,
                                              (p_value) =>
                                              {
                                                  _observationLabel.GetComponent<Renderer>().material.color = new Color(_observationLabel.color.r,
                                                                                                                        _observationLabel.color.g,
                                                                                                                        _observationLabel.color.b,
                                                                                                                        p_value);
                                                  _tradingLabel.GetComponent<Renderer>().material.color = new Color(_tradingLabel.color.r,
                                                                                                                    _tradingLabel.color.g,
                                                                                                                    _tradingLabel.color.b,
                                                                                                                    p_value);

                                                  foreach (Renderer lRenderer in _listBackgroundGraphsRenderers)
                                                  {
                                                      Color lLocalColor = lRenderer.material.color;
                                                      lLocalColor.a = p_value;
                                                      lRenderer.material.color = lLocalColor;

                                                      // Update number color (for grading background)
                                                      if (lRenderer.transform.childCount > 0)
                                                      {
                                                          lLocalColor = lRenderer.transform.GetChild(0).GetComponent<TextMesh>().color;
                                                          lLocalColor.a = p_value;
                                                          lRenderer.transform.GetChild(0).GetComponent<TextMesh>().color = lLocalColor;
                                                      }
                                                  }

                                                  for (int i = 0; i < _listBackgroundLines.Count; i++)
                                                  {
                                                      _listBackgroundLines[i].GetComponentInChildren<Renderer>().material.SetFloat("_Alpha", 1 - p_value);
                                                  }
                                              }, 
                                              () =>
                                               {
                                                  (canvas as GraphViewCanvas).Show(_labelDistanceFromCardTop, EaseType.CUBIC_IN);

                                                   // Second tween: at p = 0.5 the background height is
                                                   // Lerp(10, 7, 0.5) = 8.5 and the root y is 1.25.
                                                   // Graphs, headers and rulers are recomputed every
                                                   // frame so they follow the shrinking backgrounds.
                                                   _showCanvasTweenService.StartNewTween(0.0f, 1.0f, 0.5f, EaseType.CUBIC_IN,
                                                                   (p_value) =>
                                                                   {
                                                                       lCardSize.y = Mathf.Lerp(InitialBackgroundsScaleY, FinalBackgroundsScaleY, p_value);
                                                                       lObservationLocalScale.y = lCardSize.y;
                                                                       lTradingLocalScale.y = lCardSize.y;
                                                                       lBackgroundLocalPosition.y = Mathf.Lerp(InitialBackgroundsPositionY, FinalBackgroundsPositionY, p_value);

                                                                       _resultsTransform.localPosition = lBackgroundLocalPosition;
                                                                       _observationBackgroundTransform.localScale = lObservationLocalScale;
                                                                       _tradingBackgroundTransform.localScale = lTradingLocalScale;
                                                                       _graphRulers.SetAlpha(p_value);

                                                                       UpdateGraphAndSecurities(true);
                                                                       CalculateRulersPosition();
                                                                       UpdateGraphRulers();
                                                                   }, 
                                                                   () =>
                                                                   {
                                                                       // The old lines are hidden rather than destroyed,
                                                                       // because the way back to the time perspective view
                                                                       // turns them on again.
                                                                       for (int i = 0; i < _listBackgroundLines.Count; i++)
                                                                       {
                                                                           _listBackgroundLines[i].gameObject.SetActive(false);
                                                                       }

                                                                       onFinishStartTransition?.Invoke();
                                                                       ListenEvents();
                                                                   },
                                                                   TweenLoopType.NONE, UpdateTimeType.UPDATE);

                                              }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
    }

    /// <summary>
    /// Reverse transition: gestures are unsubscribed and tweens cancelled, the canvas hides,
    /// backgrounds grow from 7 back to 10 and the root drops from 2.5 to 0 over 0.5 s, then the
    /// graph fades out over another 0.5 s.
    /// </summary>
    public void ChangeToTimePerspectiveView(Action p_callbackFinish)
    {
        ClearEvents();
        ClearTweens();
        Vector2 lCardSize = new Vector2(GRAPH_VISIBLE_WIDTH, FinalBackgroundsScaleY);

        Vector3 lBackgroundLocalPosition = _resultsTransform.localPosition;
        Vector3 lObservationLocalScale = _observationBackgroundTransform.localScale;
        Vector3 lTradingLocalScale = _tradingBackgroundTransform.localScale;

        canvas.Hide(true);

        _cardScaleTweenService.StartNewTween(0.0f, 1.0f, 0.5f, EaseType.CUBIC_OUT,
                                        (p_value) =>
                                        {
                                            lCardSize.y = Mathf.Lerp(FinalBackgroundsScaleY, InitialBackgroundsScaleY, p_value);
                                            lBackgroundLocalPosition.y = Mathf.Lerp(FinalBackgroundsPositionY, InitialBackgroundsPositionY, p_value);
                                            lObservationLocalScale.y = lCardSize.y;
                                            lTradingLocalScale.y = lCardSize.y;
                                            
                                            _resultsTransform.localPosition = lBackgroundLocalPosition;
                                            _observationBackgroundTransform.localScale = lObservationLocalScale;
                                            _tradingBackgroundTransform.localScale = lTradingLocalScale;

                                            UpdateGraphAndSecurities(true);
                                            CalculateRulersPosition();
                                            UpdateGraphRulers();
                                        },
                                         () =>
                                         {
                                             // The hidden lines come back and their _Alpha rises
                                             // from 0 to 1 while every header, label, ruler, graph
                                             // and background fades from 1 to 0.
                                             for (int i = 0; i < _listBackgroundLines.Count; i++)
                                             {
                                                 _listBackgroundLines[i].gameObject.SetActive(true);
                                             }

                                             _hideGraphTweenService.StartNewTween(0.0f, 1.0f, 0.5f, EaseType.LINEAR,
                                                                             (p_value) =>
                                                                             {
                                                                                 foreach (TimePeriodType lTimePeriodType in _dictGraphLineHeaders.Keys)
                                                                                 {
                                                                                     for (int i = 0; i < _dictGraphLineHeaders[lTimePeriodType].Count; i++)
                                                                                     {
                                                                                         GraphLineHeader lGraphLineHeader = _dictGraphLineHeaders[lTimePeriodType][i];
                                                                                         lGraphLineHeader.SetShapeAlpha(1.0f - p_value);
                                                                                         lGraphLineHeader.SetSymbolAlpha(1.0f - p_value);
                                                                                     }
                                                                                 }
                                                                                 _observationLabel.GetComponent<Renderer>().material.color = new Color(_observationLabel.color.r,
                                                                                                                        _observationLabel.color.g,
                                                                                                                        _observationLabel.color.b,
                                                                                                                        1.0f - p_value);
                                                                                 _tradingLabel.GetComponent<Renderer>().material.color = new Color(_tradingLabel.color.r,
                                                                                                                    _tradingLabel.color.g,
                                                                                                                    _tradingLabel.color.b,
                                                                                                                    1.0f - p_value);
                                                                                 _graphRulers.SetAlpha(1.0f - p_value);
                                                                                 _observationGraph.SetAlpha(1.0f - p_value);
                                                                                 if (_tradingGraph != null)
                                                                                 {
                                                                                     _tradingGraph.SetAlpha(1.0f - p_value);
                                                                                 }

                                                                                 foreach (Renderer lRenderer in _listBackgroundGraphsRenderers)
                                                                                 {
                                                                                     Color lLocalColor = lRenderer.material.color;
                                                                                     lLocalColor.a = 1.0f - p_value;
                                                                                     lRenderer.material.color = lLocalColor;

                                                                                     // Update number color (for grading background)
                                                                                     if (lRenderer.transform.childCount > 0)
                                                                                     {
                                                                                         lLocalColor = lRenderer.transform.GetChild(0).GetComponent<TextMesh>().color;
                                                                                         lLocalColor.a = 1.0f - p_value;
                                                                                         lRenderer.transform.GetChild(0).GetComponent<TextMesh>().color = lLocalColor;
                                                                                     }
                                                                                 }

                                                                                 for (int i = 0; i < _listBackgroundLines.Count; i++)
                                                                                 {
                                                                                     _listBackgroundLines[i].GetComponentInChildren<Renderer>().material.SetFloat("_Alpha", p_value);
                                                                                 }
                                                                             },
                                                                              () =>
                                                                              {
                                                                                  // Headers return to the pool and both graphs are
                                                                                  // destroyed. The camera's graph-out animation is
                                                                                  // scheduled 0.9 s later, while p_callbackFinish runs
                                                                                  // immediately, before that animation starts.
                                                                                  DespawnGraphLineHeaders();
                                                                                  if (_observationGraph.gameObject != null)
                                                                                      Destroy(_observationGraph.gameObject);
                                                                                  if (_tradingGraph != null)
                                                                                      Destroy(_tradingGraph.gameObject);

                                                                                  Timer.WaitSeconds(0.9f, () =>
                                                                                  {
                                                                                      CameraManager.instance.PlayAnimation(CameraManager.instance.
                                                                                                                           GetAnimationForAspectRatio(CameraAnimations.camera_graph_out),
                                                                                                                           null);
                                                                                  });
                                                                                  p_callbackFinish?.Invoke();
                                                                              },
                                                                              TweenLoopType.NONE, UpdateTimeType.UPDATE);
                                         }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
    }

    #endregion

    #region INTERACTION

    #region PRIVATE_METHODS

    /// <summary>
    /// Splits the visible width at the pivot: the observation background spans from -8.2 to the
    /// pivot and the trading one from the pivot to 8.2. With pivot 0.2, observation is 8.4 wide
    /// centred at -4.0 and trading 8.0 wide centred at 4.2. A strip whose width would be zero or
    /// negative is hidden together with its graph.
    /// </summary>
    void UpdateCardBackgroundScales()
    {
        if (_graphPivot.transform.localPosition.x <= -(GRAPH_VISIBLE_WIDTH / 2.0f))
        {
            if (_observationBackgroundTransform.gameObject.activeSelf)
            {
                _observationBackgroundTransform.gameObject.SetActive(false);
                _observationGraph.gameObject.SetActive(false);
            }
        }else
        {
            if (!_observationBackgroundTransform.gameObject.activeSelf)
            {
                _observationBackgroundTransform.gameObject.SetActive(true);
                _observationGraph.gameObject.SetActive(true);
            }

            float lSize = Mathf.Abs((_graphPivot.transform.localPosition.x + (GRAPH_VISIBLE_WIDTH / 2.0f)));
            float lPositionX = (_graphPivot.transform.localPosition.x) - (lSize / 2);

            _observationBackgroundTransform.transform.localScale = new Vector3(lSize, FinalBackgroundsScaleY, 1);
            _observationBackgroundTransform.transform.localPosition = new Vector3(lPositionX, 0, 0);

        }
        if (_graphPivot.transform.localPosition.x >= (GRAPH_VISIBLE_WIDTH / 2.0f))
        {
            if (_tradingBackgroundTransform.gameObject.activeSelf)
            {
                _tradingBackgroundTransform.gameObject.SetActive(false);
                _tradingGraph.gameObject.SetActive(false);
            }
        }else
        {
            if (!_tradingBackgroundTransform.gameObject.activeSelf)
            {
                _tradingBackgroundTransform.gameObject.SetActive(true);
                _tradingGraph.gameObject.SetActive(true);
            }
            float lSize = (GRAPH_VISIBLE_WIDTH / 2.0f) - _graphPivot.transform.localPosition.x;
            float lPositionX = (_graphPivot.transform.localPosition.x) + (lSize / 2);

            _tradingBackgroundTransform.transform.localScale = new Vector3(lSize, FinalBackgroundsScaleY, 1);
            _tradingBackgroundTransform.transform.localPosition = new Vector3(lPositionX, 0, 0);
        }

    }

    /// <summary>
    /// Places both labels a fixed distance below the top of the trading background, so y 0 and
    /// height 7 give 3.5 - 0.475 = 3.025, with each label's x following its graph. It also writes
    /// position and scale vectors into the label materials; the trading label's position vector is
    /// minus half the trading background's width.
    /// </summary>
    void UpdateLabels()
    {
        Vector3 lLocalLabelPosition = new Vector3(0, _tradingBackgroundTransform.localPosition.y +
                                                  _tradingBackgroundTransform.lossyScale.y / 2.0f -
                                                  _labelDistanceFromCardTop, 
                                                  -0.2100001f);

        _observationLabel.transform.localPosition = lLocalLabelPosition +
                                                    new Vector3(_observationGraph.transform.localPosition.x, 0, 0);
        _tradingLabel.transform.localPosition = lLocalLabelPosition +
                                                new Vector3(_tradingGraph.transform.localPosition.x, 0, 0);

        _observationLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(0,
                                                                                                               0,
                                                                                                               0, 0));
        _observationLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(_observationLabel.transform.localScale.x,
                                                                                                          _observationLabel.transform.localScale.y,
                                                                                                          _observationLabel.transform.localScale.z, 0));
        _observationLabel.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(float.MaxValue,
                                                                                                     _observationBackgroundTransform.transform.localScale.y,
                                                                                                     0, 0));

        _tradingLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(-_tradingBackgroundTransform.lossyScale.x / 2.0f,
                                                                                                         0, 0, 0));
        _tradingLabel.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(_tradingLabel.transform.localScale.x,
                                                                                                      _tradingLabel.transform.localScale.y,
                                                                                                      _tradingLabel.transform.localScale.z, 0));
        _tradingLabel.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(float.MaxValue,
                                                                                                 _tradingBackgroundTransform.transform.localScale.y,
                                                                                                 0, 0));
    }

    /// <summary>
    /// Sizes and places both graphs from the pivot and zoom, optionally rebuilds them, then
    /// refreshes line materials, header positions, labels and header visibility in that order,
    /// since header positions read the graphs' new lengths and placement.
    /// </summary>
    void UpdateGraphAndSecurities(bool p_rebuildGraphManually)
    {
        // With 21 of 41 dates per strip and zoom 1, each strip is 8.4 long, so XWorldLength
        // becomes 7.75 for analysis and 7.55 for trading.
        float lAnalysisWorldGraphLenghtX = GRAPH_VISIBLE_WIDTH * (_totalAnalysisDates / _totalDates) * _scaleMultiplier;
        float lTradingWorldGraphLenghtX = GRAPH_VISIBLE_WIDTH * (_totalTradeDates / _totalDates) * _scaleMultiplier;

        _observationGraph.XWorldLength = lAnalysisWorldGraphLenghtX - ANALYSIS_GRAPH_OFFSET_X;
        _observationGraph.YWorldLength = _observationBackgroundTransform.lossyScale.y - GraphScaleOffset;

        _tradingGraph.XWorldLength = lTradingWorldGraphLenghtX - TRADING_GRAPH_OFFSET_X;
        _tradingGraph.YWorldLength = _tradingBackgroundTransform.lossyScale.y - GraphScaleOffset;

        Vector3 lPosition = _observationGraph.transform.localPosition;
        // Analysis x is pivot - L/2 + 0.325, so that centre plus half of XWorldLength, (L -
        // 0.65)/2, equals the pivot; with pivot 0.2 and L 8.4 the centre is -3.675. The trading
        // graph mirrors this, its centre minus half its XWorldLength also landing on the pivot.
        lPosition.x = _graphPivot.transform.localPosition.x - lAnalysisWorldGraphLenghtX / 2.0f + 0.325f;
        lPosition.y = -0.43f;
        lPosition.z = -1.0f;
        _observationGraph.transform.localPosition = lPosition;

        lPosition = _tradingGraph.transform.localPosition;
        lPosition.x = _graphPivot.transform.localPosition.x + lTradingWorldGraphLenghtX / 2.0f - 0.425f;
        lPosition.y = -0.43f;
        lPosition.z = -1.0f;
        _tradingGraph.transform.localPosition = lPosition;

        // Rebuilding is skipped when the caller passes false, as both trackpad gesture handlers
        // do.
        if (p_rebuildGraphManually)
        {
            _observationGraph.BuildGraph(false);
            _tradingGraph.BuildGraph(false);
        }

        UpdateGraphRenderers();
        UpdateBusinessObjectsPositions();
        UpdateLabels();
        UpdateBusinessObjectsRenderer();
    }

    /// <summary>
    /// Feeds every line material its current local y and scale and a card size whose height is the
    /// trading background's height minus 0.86. Analysis lines use the analysis graph's x plus its
    /// lines parent's x as origin, trading lines use the pivot x, each with the same small constant
    /// added.
    /// </summary>
    void UpdateGraphRenderers()
    {
        Vector2 lLineShaderScale = new Vector2(14.9f, _tradingBackgroundTransform.localScale.y - GraphScaleOffset);
        float lLocalTransformX = 0;
        lLocalTransformX = _observationGraph.transform.localPosition.x + _observationGraph.GraphLinesParent.localPosition.x+ 0.100000024f;
        for (int i = 0; i < _observationGraph.listLine3DGraphLines.Count; i++)
        {
            _observationGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(lLocalTransformX,
                                                                                                        _observationGraph.listLine3DGraphLines[i].transform.localPosition.y, 0, 0) );
            Vector3 lScale = _observationGraph.listLine3DGraphLines[i].transform.localScale;
            _observationGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(lScale.x,
                                                                                                                                      lScale.y,
                                                                                                                                      lScale.z, 1.0f));
            _observationGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(lLineShaderScale.x,
                                                                                                                         lLineShaderScale.y,
                                                                                                                         float.MaxValue, 0));
        }

        lLocalTransformX = _graphPivot.transform.localPosition.x + 0.100000024f;
        for (int i = 0; i < _tradingGraph.listLine3DGraphLines.Count; i++)
        {
            _tradingGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(lLocalTransformX,
                                                                                                        _tradingGraph.listLine3DGraphLines[i].transform.localPosition.y , 0, 0));
            Vector3 lScale = _tradingGraph.listLine3DGraphLines[i].transform.localScale;
            _tradingGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(lScale.x,
                                                                                                                                      lScale.y,
                                                                                                                                      lScale.z, 1.0f));
            _tradingGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(lLineShaderScale.x,
                                                                                                                         lLineShaderScale.y,
                                                                                                                         float.MaxValue, 0));
        }
    }

    /// <summary>
    /// Returns the root and both backgrounds to the starting state of the show transition, y 0 and
    /// height 10, leaving their other axes untouched.
    /// </summary>
    void ResetGraph()
    {
        Vector3 lBackgroundLocalPosition = _resultsTransform.localPosition;
        Vector3 lObservationLocalScale = _observationBackgroundTransform.localScale;
        Vector3 lTradingLocalScale = _tradingBackgroundTransform.localScale;

        lBackgroundLocalPosition.y = InitialBackgroundsPositionY;
        lObservationLocalScale.y = InitialBackgroundsScaleY;
        lTradingLocalScale.y = InitialBackgroundsScaleY;

        _resultsTransform.localPosition = lBackgroundLocalPosition;
        _observationBackgroundTransform.localScale = lObservationLocalScale;
        _tradingBackgroundTransform.localScale = lTradingLocalScale;
    }

    /// <summary>
    /// Shows headers of one period only, chosen from the pivot: TRADING when pivot x exceeds 7.35,
    /// ANALYSIS otherwise, and headers of the other period are deactivated. Visible headers are
    /// stacked in depth from z -7 in steps of 0.5, so the fourth sits at -5.5.
    /// </summary>
    void UpdateBusinessObjectsRenderer()
    {
        float startingZPoint = -7.0f;
        float lLimitX = 7.35f;

        TimePeriodType __timePeriodType = _graphPivot.localPosition.x > lLimitX ? TimePeriodType.TRADING : TimePeriodType.ANALYSIS;
        foreach (TimePeriodType lTimePeriodType in _dictGraphLineHeaders.Keys)
        {
            for (int i = 0; i < _dictGraphLineHeaders[lTimePeriodType].Count; i++)
            {
                GraphLineHeader lGraphLineHeader = _dictGraphLineHeaders[lTimePeriodType][i];
                if (lTimePeriodType == __timePeriodType)
                {
                    if (!lGraphLineHeader.IsActive())
                    {
                        // During isolation an inactive header is turned on only if it carries the
                        // tapped cusip or one of its parents; any other is skipped and keeps its
                        // previous position and material values.
                        if (_isGraphLineHeaderTapped)
                        {
                            if (lGraphLineHeader.cusip == _tappedLineHeaderCusip || _listTappedLineHeaderParents.Contains(lGraphLineHeader.cusip))
                            {
                                lGraphLineHeader.SetActive(true);
                            }else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            lGraphLineHeader.SetActive(true);
                        }
                    }

                    Vector3 lPos = lGraphLineHeader.transform.localPosition;
                    lPos.z = startingZPoint;
                    lGraphLineHeader.transform.localPosition = lPos;
                    Vector3 lScale = lGraphLineHeader.GetShapeRendererScale();

                    Vector4 lInitialTransform = new Vector4(0, lPos.y, 0, 1.0f);
                    Vector4 lTransformScale = new Vector4(lScale.x, lScale.y, lScale.z, 1.0f);
                    // The clip size for header materials is the sum of both background widths,
                    // 16.4 while both are visible, by the observation background height minus
                    // 0.86.
                    Vector4 lCardScale = new Vector4(_tradingBackgroundTransform.localScale.x+ _observationBackgroundTransform.localScale.x,
                                                    _observationBackgroundTransform.transform.localScale.y- GraphScaleOffset, 0, 0); 

                    // A header's collider is on only while its world position lies inside the
                    // vertical band that IsPointInsideGraph checks.
                    lGraphLineHeader.EnableCollider((IsPointInsideGraph(__timePeriodType, lGraphLineHeader.transform.position)));
                    lGraphLineHeader.UpdateShapeRendererMaterial(lInitialTransform, lTransformScale, lCardScale);
                    lGraphLineHeader.UpdateSymbolTextMeshRendererMaterial(lInitialTransform, lCardScale);
                    startingZPoint += 0.5f;
                }
                else
                {
                    if (lGraphLineHeader.IsActive())
                    {
                        lGraphLineHeader.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when the point's y is above the chosen background's bottom bound and more than 0.95
    /// below its top bound, so bounds -1 to 6 accept y between -1 and 5.05, both exclusive. NONE
    /// always gives false, and only y is tested.
    /// </summary>
    bool IsPointInsideGraph(TimePeriodType __timePeriodType, Vector3 p_point)
    {
        if (__timePeriodType == TimePeriodType.NONE)
            return false;

        Renderer prenderer = __timePeriodType == TimePeriodType.ANALYSIS ? _observationBackgroundTransform.GetComponent<Renderer>() :
        _tradingBackgroundTransform.GetComponent<Renderer>();
        if (p_point.y < prenderer.bounds.max.y - 0.95f)
            if (p_point.y > prenderer.bounds.min.y)
                return true;
        return false;
    }

    /// <summary>
    /// Moves each header of the active period to the height of its line at the fixed column x =
    /// 7.35, counted from the active graph's origin in steps of graph length over date count minus
    /// one. The fractional step index is clamped to the first or last point and interpolated
    /// otherwise.
    /// </summary>
    void UpdateBusinessObjectsPositions()
    {
        float lLimitX = 7.35f;
        float lAnalysisGraphLengthX = _observationGraph.XWorldLength;
        float lTradingGraphLengthX = _tradingGraph.XWorldLength;

        TimePeriodType __timePeriodType = _graphPivot.localPosition.x > lLimitX ? TimePeriodType.TRADING : TimePeriodType.ANALYSIS;
        float lGraphLengthX = 0;
        float lGraphLengthOffsetX = 0;

        // Get current graph position
        if (__timePeriodType == TimePeriodType.ANALYSIS)
        {
            lGraphLengthX = lAnalysisGraphLengthX;
            lGraphLengthOffsetX = _observationGraph.transform.localPosition.x + _observationGraph.GraphLinesParent.localPosition.x;
        }
        else
        {
            lGraphLengthX = lTradingGraphLengthX;
            lGraphLengthOffsetX = _graphPivot.localPosition.x;
        }

        // Get graph step
        float lGraphStep = lGraphLengthX / (_dictGraphDates[__timePeriodType].Count - 1);

        // With XWorldLength 7.75 over 21 dates the step is 0.3875; from an origin at 5.8 the index
        // is (7.35 - 5.8) / 0.3875 = 4, and an index like 4.25 blends points 4 and 5 as y4 + 0.25
        // × (y5 - y4).
        float lMousePosition = (lLimitX - lGraphLengthOffsetX) / lGraphStep;
        bool lIsPortfolio = false;

        for (int i = 0; i < _dictGraphLineHeaders[__timePeriodType].Count; i++)
        {
            GraphLineHeader lGraphLineHeader = _dictGraphLineHeaders[__timePeriodType][i];
            float lSetPositionY;

            lGraphLineHeader.transform.position = new Vector3(lGraphLineHeader.transform.position.x,
                                                               lGraphLineHeader.transform.position.y, 
                                                               -lLimitX);

            // Lerp between the two point ABstraction
            if (Mathf.FloorToInt(lMousePosition) < 0)
            {
                lSetPositionY = lGraphLineHeader.line3D.GetLinePoint(0).y;
            }
            else if (Mathf.CeilToInt(lMousePosition) > _dictGraphDates[__timePeriodType].Count - 1)
            {
                lSetPositionY = lGraphLineHeader.line3D.GetLinePoint(_dictGraphDates[__timePeriodType].Count - 1).y;
            }
            else
            {
                Vector3 lFloorVector = lGraphLineHeader.line3D.GetLinePoint(Mathf.FloorToInt(lMousePosition));
                Vector3 lCeilVector = lGraphLineHeader.line3D.GetLinePoint(Mathf.CeilToInt(lMousePosition));

                float lStepsDecimalPart = lMousePosition - Mathf.FloorToInt(lMousePosition);

                lSetPositionY = lFloorVector.y + lStepsDecimalPart * (lCeilVector.y - lFloorVector.y);
            }

            // Only the interpolated y is taken from the line; x is kept and local z is set to -1.
            lGraphLineHeader.transform.localPosition = new Vector3(lGraphLineHeader.transform.localPosition.x,
                                                               lSetPositionY,
                                                               -1.0f);

            if (lGraphLineHeader.GetBusinessObjectData().businessObjectType != BusinessObject.BusinessObjectType.PORTFOLIO &&
                !lIsPortfolio)
            {
                lIsPortfolio = true;
            }
        }
    }

    /// <summary>
    /// Ruler placement and values are set first, then the ruler materials are prepared for
    /// ViewType.GRAPH_VIEW.
    /// </summary>
    void InitializeRulers()
    {
        CalculateRulersPosition();
        UpdateGraphRulers();
        _graphRulers.InitializeMaterialsForView(ViewType.GRAPH_VIEW);
    }

    /// <summary>
    /// Sizes the vertical bar to the rulers' length by the observation background's world height
    /// minus 0.86, places it at x equal to minus that background's bounds max z, and resets both
    /// ruler offsets. It reads renderer bounds, so it must run after the backgrounds are scaled for
    /// the frame.
    /// </summary>
    void CalculateRulersPosition()
    {
        Renderer lBackgroundRenderer = _observationBackgroundTransform.GetComponent<Renderer>();

        Vector3 lRightScale = new Vector3(_graphRulers.GetRulersLength(),
                                          lBackgroundRenderer.bounds.size.y - GraphScaleOffset, 1);
        Vector3 lRightPosition = new Vector3(-lBackgroundRenderer.bounds.max.z, -0.43f, 0);

        _graphRulers.transform.localPosition = new Vector3(_graphRulers.transform.localPosition.x, -0.43f, _graphRulers.transform.localPosition.z);
        _graphRulers.SetVerticalBarScaleAndPosition(lRightScale, lRightPosition);
        _graphRulers.SetVerticalRulersOffsetX(0.0f);
        _graphRulers.SetVerticalRulersOffsetY(0.0f);
    }

    /// <summary>
    /// The analysis graph's y range drives the rulers; the trading graph shows the same range
    /// because its centre and scale are copied from the analysis graph.
    /// </summary>
    void UpdateGraphRulers()
    {
        _graphRulers.UpdateVerticalRulers(_observationGraph.YValueMin, _observationGraph.YValueMax,
                                          Card.AxisValueType.RETURN, Card.AxisValueType.RETURN, new Vector2(GRAPH_VISIBLE_WIDTH, 6.14f));
    }

    #endregion

    #region SCALE_PAN
    /// <summary>
    /// Called only at the end of the show transition, and ClearEvents removes the same two
    /// handlers; calling it twice without ClearEvents in between adds each handler twice.
    /// </summary>
    void ListenEvents()
    {
        _graphListener.onDrag += HandleGraphPan;
        _graphListener.onPinch += HandlePinchScale;
    }

    /// <summary>
    /// Lets both graphs handle the vertical trackpad drag, then writes each line's local y and
    /// scale into its material with x 0, and repositions and reshows the headers.
    /// </summary>
    void TrackpadMoveVertically(DragInfo p_dragGesture)
    {
        _observationGraph.HandleYTrackpadDragPan(p_dragGesture);
        if (_tradingGraph != null) _tradingGraph.HandleYTrackpadDragPan(p_dragGesture);

        for (int i = 0; i < _observationGraph.listLine3DGraphLines.Count; i++)
        {
            _observationGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(0,
                                                                                                        _observationGraph.listLine3DGraphLines[i].
                                                                                                        transform.localPosition.y,
                                                                                                        0, 0));
            Vector3 lScale = _observationGraph.listLine3DGraphLines[i].transform.localScale;
            _observationGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(lScale.x,
                                                                                                                                      lScale.y,
                                                                                                                                      lScale.z,
                                                                                                                                      1.0f));
        }

        if (_tradingGraph != null)
        {
            for (int i = 0; i < _tradingGraph.listLine3DGraphLines.Count; i++)
            {
                _tradingGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(0,
                                                                                                        _tradingGraph.listLine3DGraphLines[i].
                                                                                                        transform.localPosition.y,
                                                                                                        0, 0));
                Vector3 lScale = _tradingGraph.listLine3DGraphLines[i].transform.localScale;
                _tradingGraph.listLine3DGraphLines[i].GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(lScale.x,
                                                                                                                                      lScale.y,
                                                                                                                                      lScale.z,
                                                                                                                                      1.0f));
            }
        }

        UpdateBusinessObjectsPositions();
        UpdateBusinessObjectsRenderer();
    }

    /// <summary>
    /// A one-finger drag pans both axes: x by moving the pivot, y by shifting the centre so the
    /// value under the finger stays the value touched at the start. It is ignored while a pinch is
    /// scaling, and after a mobile pinch interrupts it, until the drag ends.
    /// </summary>
    void HandleGraphPan(DragGesture p_dragGesture)
    {
        if (_currentInputState == GraphInputState.SCALING)
        {
            return;
        }

        if (p_dragGesture.Phase == ContinuousGesturePhase.Started)
        {
            // Start snapshot: a touch at 0.25 of the analysis graph's height, with a trading range
            // of 20 and a minimum of -5, gives a touched value of 0.25 × 20 - 5 = 0.
            _initialMinScalingY = _tradingGraph._graphMinYValue;
            // Touched position percent of the graph
            float worldHeightPercent = (Camera.main.ScreenToWorldPoint(p_dragGesture.Position).y -
                (_observationGraph.transform.position.y - _observationGraph.YWorldLength / 2.0f)) / _observationGraph.YWorldLength;
            _initialScalingY = _tradingGraph.YValueMax - _tradingGraph.YValueMin;
            _initialTouchedScalingY = worldHeightPercent * _initialScalingY + _initialMinScalingY;

            _previousDragPosition = p_dragGesture.StartPosition;
            _currentInputState = GraphInputState.PANNING;
            AudioManager.instance.PlayTap();
        }
        else if (p_dragGesture.Phase == ContinuousGesturePhase.Ended)
        {
            _currentInputState = GraphInputState.NONE;
            _cancelDragUpdate = false;
        }
        else if (p_dragGesture.Phase == ContinuousGesturePhase.Updated)
        {
            if (_cancelDragUpdate)
            {
                return;
            }
            // Transform to local in order to ignore the blue shape border
            // then get world to objcts distance
            Vector3 lPreviousFinger = transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(_previousDragPosition));
            Vector3 lNewPosition = transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(p_dragGesture.Position));
            // Since the results root's +x runs along this view's -z, previous z minus new z is the
            // finger's travel along the strips, so the pivot follows the finger.
            PanHorizontalGraph(lPreviousFinger.z - lNewPosition.z);
            _previousDragPosition = p_dragGesture.Position;

            float worldHeightPercent = (Camera.main.ScreenToWorldPoint(p_dragGesture.Position).y -
                                        (_observationGraph.transform.position.y - _observationGraph.YWorldLength / 2.0f)) / _observationGraph.YWorldLength;
            float touchedValue = worldHeightPercent * (_observationGraph.YValueMax - _observationGraph.YValueMin) + _observationGraph.YValueMin;

            // If the value now under the finger is 3 and was 0 at the start, the centre drops by
            // 3, bringing the starting value back under the finger.
            float difference = touchedValue - _initialTouchedScalingY;

            _observationGraph.YValueCenter -= difference;
            // Converts the 0.86 world header band into value units; with YWorldLength 6.14 and a
            // range of 20 it is about 2.8. The view may go at most half of it, about 1.4, past the
            // highest or lowest return, and any overshoot is removed by moving the centre by
            // exactly that amount.
            float YGraphHeaderHeight = GraphScaleOffset / _observationGraph.YWorldLength;
            YGraphHeaderHeight *= _observationGraph.YValueMax - _observationGraph.YValueMin;
            if (_observationGraph.YValueMax > _maxReturn + YGraphHeaderHeight / 2.0f)
            {
                float lDifference = Mathf.Abs(_observationGraph.YValueMax - (_maxReturn + YGraphHeaderHeight / 2.0f));
                _observationGraph.YValueCenter -= lDifference;
            }

            if (_observationGraph.YValueMin < _minReturn - YGraphHeaderHeight / 2.0f)
            {
                float lDifference = Mathf.Abs(_minReturn - YGraphHeaderHeight / 2.0f - _observationGraph.YValueMin);
                _observationGraph.YValueCenter += lDifference;
            }
            // The trading graph takes the corrected centre so both graphs stay aligned.
            _tradingGraph.YValueCenter = _observationGraph.YValueCenter;
            UpdateGraphAndSecurities(true);
            UpdateGraphRulers();
        }
    }

    /// <summary>
    /// Moves the pivot, then clamps it so neither strip's far end comes inside the visible edges:
    /// pivot minus analysis length at most -8.2 and pivot plus trading length at least 8.2. At zoom
    /// 1 with 8.4 per strip the pivot stays within -0.2 to 0.2; at zoom 2 with 16.8 per strip the
    /// range is -8.6 to 8.6. The trading clamp runs last, so it wins if both apply.
    /// </summary>
    void PanHorizontalGraph(float p_distance)
    {
        Vector3 lPosition = _graphPivot.transform.localPosition;

        lPosition.x += p_distance;

        float analysisLength = GRAPH_VISIBLE_WIDTH * (_totalAnalysisDates / _totalDates) * _scaleMultiplier;
        float tradeLength = GRAPH_VISIBLE_WIDTH * (_totalTradeDates / _totalDates) * _scaleMultiplier;
        if (lPosition.x - analysisLength > -(GRAPH_VISIBLE_WIDTH / 2.0f))
        {
            lPosition.x = -(GRAPH_VISIBLE_WIDTH / 2.0f) + analysisLength;
        }
        if (lPosition.x + tradeLength < GRAPH_VISIBLE_WIDTH / 2.0f)
        {
            lPosition.x = -tradeLength + GRAPH_VISIBLE_WIDTH / 2.0f;
        }

        _graphPivot.transform.localPosition = lPosition;

        UpdateCardBackgroundScales();
    }

    /// <summary>
    /// Every pinch goes to the delta-based scaling below.
    /// </summary>
    void HandlePinchScale(PinchGesture p_pinchEvent)
    {
        PinchScaleStandalone(p_pinchEvent);
    }

    /// <summary>
    /// Zooms both axes from the pinch delta alone, ignoring finger spacing. Each update changes
    /// _scaleMultiplier, divides the card's y scaling span by it, clamps the y range against the
    /// returns, and moves the pivot back if either strip's far end entered the visible width. Every
    /// phase ends with a full refresh.
    /// </summary>
    void PinchScaleStandalone(PinchGesture p_pinchEvent)
    {
        Vector3 lFinger0PreviousPosition = Camera.main.ScreenToWorldPoint(p_pinchEvent.Fingers[0].Position);
        Vector3 lFinger1PreviousPosition = Camera.main.ScreenToWorldPoint(p_pinchEvent.Fingers[1].Position);

        if (p_pinchEvent.Phase == ContinuousGesturePhase.Started)
        {
            _observationGraph.HandleScaleStart();
            if (_tradingGraph != null)
            {
                _tradingGraph.HandleScaleStart();
            }

            _currentInputState = GraphInputState.SCALING;
            // Touched position percent of the graph
            float worldHeightPercent = (Camera.main.ScreenToWorldPoint(p_pinchEvent.Position).y -
                (_observationGraph.transform.position.y - _observationGraph.YWorldLength / 2.0f)) / _observationGraph.YWorldLength;
            _initialTouchedScalingY = worldHeightPercent * (_observationGraph.YValueMax - _observationGraph.YValueMin) + _observationGraph.YValueMin;

            float lFingerDistanceDelta = Mathf.Abs(lFinger0PreviousPosition.y - lFinger1PreviousPosition.y);

            lFingerDistanceDelta = Mathf.Clamp(lFingerDistanceDelta, Mathf.Abs(MinFingerDistanceDelta), lFingerDistanceDelta);
        }
        else if (p_pinchEvent.Phase == ContinuousGesturePhase.Updated)
        {
            // Multiplier 1.2 with delta 60 becomes 1.2 + 0.3 = 1.5, so a card span of 30 becomes a
            // y range of 20 and each strip grows 1.5 times wider.
            _scaleMultiplier = Mathf.Clamp(_scaleMultiplier + p_pinchEvent.Delta * _standalonePinchSensitivity, 1.0f, 2.25f);
            _observationGraph.HandleYValueScale_SoftUpdate((_mainCardData.maxScaling.y - _mainCardData.minScaling.y) / _scaleMultiplier);

            if (_tradingGraph != null)
            {
                _tradingGraph.HandleYValueScale_SoftUpdate((_mainCardData.maxScaling.y - _mainCardData.minScaling.y) / _scaleMultiplier);
            }

            float YGraphHeaderHeight = GraphScaleOffset / _observationGraph.YWorldLength;
            YGraphHeaderHeight *= _observationGraph.YValueMax - _observationGraph.YValueMin;
            if (_observationGraph.YValueMax > _maxReturn + YGraphHeaderHeight / 2.0f)
            {
                float lDifference = Mathf.Abs(_observationGraph.YValueMax - (_maxReturn + YGraphHeaderHeight / 2.0f));
                _observationGraph.YValueCenter -= lDifference;
            }

            if (_observationGraph.YValueMin < _minReturn - YGraphHeaderHeight / 2.0f)
            {
                float lDifference = Mathf.Abs(_minReturn - YGraphHeaderHeight / 2.0f - _observationGraph.YValueMin);
                _observationGraph.YValueCenter += lDifference;
            }

            _tradingGraph.YValueCenter = _observationGraph.YValueCenter;

            float analysisLength = GRAPH_VISIBLE_WIDTH * (_totalAnalysisDates / _totalDates) * _scaleMultiplier;
            float tradeLength = GRAPH_VISIBLE_WIDTH * (_totalTradeDates / _totalDates) * _scaleMultiplier;

            // zoomed the analysis graph out of screen, bring it back
            var lAnalysisGraphEndPos = _graphPivot.transform.localPosition.x - analysisLength;
            var lRightBorder = -(GRAPH_VISIBLE_WIDTH / 2.0f);
            var lDiff = (lAnalysisGraphEndPos - lRightBorder);
            // Same bounds as PanHorizontalGraph, applied by moving the pivot by the overshoot:
            // with analysis length 12 and pivot 4 the end is at -8, 0.2 inside the edge, so the
            // pivot moves to 3.8.
            if (lDiff > 0)
            {
                _graphPivot.transform.localPosition = new Vector3(_graphPivot.transform.localPosition.x - lDiff,
                                                                  _graphPivot.transform.localPosition.y,
                                                                  _graphPivot.transform.localPosition.z);
            }

            // zoomed the trade graph out of screen, bring it back
            var lTradeGraphStartPos = (_graphPivot.transform.localPosition.x + tradeLength);
            var lLeftBorder = GRAPH_VISIBLE_WIDTH / 2.0f;
            var lDiff2 = lTradeGraphStartPos - lLeftBorder;

            if (lDiff2 < 0)
            {
                _graphPivot.transform.localPosition = new Vector3(_graphPivot.transform.localPosition.x - lDiff2,
                                                                  _graphPivot.transform.localPosition.y,
                                                                  _graphPivot.transform.localPosition.z);
            }
        }
        else if (p_pinchEvent.Phase == ContinuousGesturePhase.Ended)
        {
            // Ending restores NONE so drag pans are accepted again.
            _observationGraph.HandleScaleEnd();
            _currentInputState = GraphInputState.NONE;
            if (_tradingGraph != null)
            {
                _tradingGraph.HandleScaleEnd();
            }
        }

        UpdateBusinessObjectsRenderer();
        UpdateCardBackgroundScales();
        UpdateGraphAndSecurities(true);
        UpdateGraphRulers();
    }

    /// <summary>
    /// Finger-distance pinch: the y scale follows the ratio of the starting to the current finger
    /// spacing, clamped so the span stays between 1/1.8 of and exactly the return range times
    /// 1.1111112, and the zoom multiplier is derived from that scale. The pinch centre also pans x
    /// and y like a drag.
    /// </summary>
    void PinchMobile(PinchGesture p_pinchEvent)
    {
        Vector3 lFinger0PreviousPosition = Camera.main.ScreenToWorldPoint(p_pinchEvent.Fingers[0].Position);
        Vector3 lFinger1PreviousPosition = Camera.main.ScreenToWorldPoint(p_pinchEvent.Fingers[1].Position);

        if (p_pinchEvent.Phase == ContinuousGesturePhase.Started)
        {
            // A pinch that starts mid-drag stops that drag's updates through _cancelDragUpdate
            // until the drag ends.
            if (_currentInputState == GraphInputState.PANNING)
            {
                _cancelDragUpdate = true;
            }
            _currentInputState = GraphInputState.SCALING;
            _initialFingerDistance = Vector3.Distance(lFinger0PreviousPosition, lFinger1PreviousPosition);
            float fingersVisibleLength = _initialFingerDistance / _observationGraph.YWorldLength;
            _initialGraphScaleY = _observationGraph.YValueScale;
            // Start snapshot of the y span covered by the fingers: scale 20 with fingers 2 apart
            // on a 6.14-high graph gives 20 × 2 / 6.14 ≈ 6.51.
            _initialScalingRangeY = _initialGraphScaleY * fingersVisibleLength;
            _initialMinScalingY = _tradingGraph._graphMinYValue;
            // Touched position percent of the graph
            float worldHeightPercent = (Camera.main.ScreenToWorldPoint(p_pinchEvent.Position).y -
                (_observationGraph.transform.position.y - _observationGraph.YWorldLength / 2.0f)) / _observationGraph.YWorldLength;
            _initialScalingY = _tradingGraph.YValueMax - _tradingGraph.YValueMin;
            _initialTouchedScalingY = worldHeightPercent * _initialScalingY + _initialMinScalingY;
            _previousDragPosition = p_pinchEvent.StartPosition;

            _observationGraph.HandleScaleStart();
            if (_tradingGraph != null)
            {
                _tradingGraph.HandleScaleStart();
            }
        }
        else if (p_pinchEvent.Phase == ContinuousGesturePhase.Updated)
        {
            // Fingers distance portion of the graph
            float visibleFingersWorldLength = Vector3.Distance(lFinger0PreviousPosition, lFinger1PreviousPosition) / _observationGraph.YWorldLength;

            // The difference in fingersPortion caused by the Y pan
            float scaleDifference = (_initialScalingRangeY / visibleFingersWorldLength) - _initialGraphScaleY;

            // This works out to _initialScalingRangeY over the current finger portion: spreading
            // from 2 to 4 gives 6.51 / 0.651 = 10, a 2x zoom. With returns spanning 18 the clamp
            // is 11.11 to 20, so 10 becomes 11.11 and _scaleMultiplier is 20 / 11.11 = 1.8; the
            // multiplier stays between 1 and 1.8.
            float graphScaleY = _initialGraphScaleY + scaleDifference;
            // clamp graph scale in limits
            graphScaleY = Mathf.Clamp(graphScaleY, (_maxReturn - _minReturn) * 1.1111112f / 1.8f,
                                       (_maxReturn - _minReturn) * 1.1111112f);

            _observationGraph.YValueScale = graphScaleY;
            _tradingGraph.YValueScale = graphScaleY;

            _scaleMultiplier = (_maxReturn - _minReturn) * 1.1111112f / graphScaleY;

            Vector3 lFingerPreviousPosition = transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(_previousDragPosition));
            Vector3 lNewPosition = transform.InverseTransformPoint(Camera.main.ScreenToWorldPoint(p_pinchEvent.Position));
            PanHorizontalGraph(lFingerPreviousPosition.z - lNewPosition.z);
            _previousDragPosition = p_pinchEvent.Position;


            float touchedValue = (((Camera.main.ScreenToWorldPoint(p_pinchEvent.Position).y -
                 (_observationGraph.transform.position.y - _observationGraph.YWorldLength / 2.0f)) / _observationGraph.YWorldLength) * (_observationGraph.YValueMax -
                 _observationGraph.YValueMin) + _observationGraph.YValueMin) - _initialTouchedScalingY;

            // Keeps the value first touched under the pinch centre, then clamps the centre against
            // the returns exactly as a drag does.
            _observationGraph.YValueCenter -= touchedValue;
            float YGraphHeaderHeight = GraphScaleOffset / _observationGraph.YWorldLength;
            YGraphHeaderHeight *= _observationGraph.YValueMax - _observationGraph.YValueMin;
            if (_observationGraph.YValueMax > _maxReturn + YGraphHeaderHeight / 2.0f)
            {
                float lDifference = Mathf.Abs(_observationGraph.YValueMax - (_maxReturn + YGraphHeaderHeight / 2.0f));
                _observationGraph.YValueCenter -= lDifference;
            }

            if (_observationGraph.YValueMin < _minReturn - YGraphHeaderHeight / 2.0f)
            {
                float lDifference = Mathf.Abs(_minReturn - YGraphHeaderHeight / 2.0f - _observationGraph.YValueMin);
                _observationGraph.YValueCenter += lDifference;
            }
            _tradingGraph.YValueCenter = _observationGraph.YValueCenter;
        }
        else if (p_pinchEvent.Phase == ContinuousGesturePhase.Ended)
        {
            _observationGraph.HandleScaleEnd();
            _currentInputState = GraphInputState.NONE;
            if (_tradingGraph != null)
            {
                _tradingGraph.HandleScaleEnd();
            }
        }
        UpdateCardBackgroundScales();
        UpdateBusinessObjectsPositions();
        UpdateGraphAndSecurities(true);
        UpdateGraphRulers();
    }

    /// <summary>
    /// Trackpad pinch refreshes headers, backgrounds, graph placement and rulers without rebuilding
    /// the graphs; events with no target transform are dropped.
    /// </summary>
    protected override void HandleTrackpadPinchGesture(PinchInfo p_pinchInfo)
    {
        if (p_pinchInfo.target.transform == null)
        {
            return;
        }
       UpdateBusinessObjectsRenderer();
       UpdateCardBackgroundScales();
       UpdateGraphAndSecurities(false);
       UpdateGraphRulers();
    }

    /// <summary>
    /// Only drags whose target shares the gesture collider's name pan the graph, yet every drag
    /// with a target refreshes headers, backgrounds, placement and rulers without a rebuild.
    /// </summary>
    protected override void HandleTrackpadDragGesture(DragInfo p_dragInfo)
    {
        if (p_dragInfo.target.transform == null)
        {
            return;
        }
        if (p_dragInfo.target.transform.name == _graphListener.name)
        {
            HandleTrackpadPan(p_dragInfo);
        }
        UpdateBusinessObjectsRenderer();
        UpdateCardBackgroundScales();
        UpdateGraphAndSecurities(false);
        UpdateGraphRulers();
    }

    /// <summary>
    /// During updates, when the analysis graph reports it is dragging, the full vertical move with
    /// material and header refresh runs; otherwise both graphs only pan. On finish only the
    /// dragging case runs.
    /// </summary>
    void HandleTrackpadPan(DragInfo p_dragGesture)
    {
        if (p_dragGesture.phase == GesturePhaseType.UPDATE)
        {
            if (_observationGraph.currentDragging)
            {
                TrackpadMoveVertically(p_dragGesture);
            }
            else
            {
                _observationGraph.HandleYTrackpadDragPan(p_dragGesture);
                if (_tradingGraph != null)
                {
                    _tradingGraph.HandleYTrackpadDragPan(p_dragGesture);
                }
            }
        }
        else if (p_dragGesture.phase == GesturePhaseType.FINISH)
        {
            if (_observationGraph.currentDragging)
            {
                TrackpadMoveVertically(p_dragGesture);
            }
        }
    }
    #endregion

    #region EVENTS

    /// <summary>
    /// Raises onStrategyDragToExit when it has subscribers.
    /// </summary>
    void HandleConfirmButtonClick()
    {
        onStrategyDragToExit?.Invoke();
    }

    #endregion
    /// <summary>
    /// Collects the exit event and the listeners reported by the gesture listener and by each graph
    /// that still exists; a null entry is added when onStrategyDragToExit has no subscribers.
    /// </summary>
    public override List<Delegate> GetEventListeners()
    {
        List<Delegate> lListeners = new List<Delegate>();
        lListeners.Add(onStrategyDragToExit);
        lListeners.AddRange(_graphListener.GetEventListeners());
        if (_observationGraph != null)
        {
            lListeners.AddRange(_observationGraph.GetEventListeners());
        }

        if (_tradingGraph != null)
        {
            lListeners.AddRange(_tradingGraph.GetEventListeners());
        }

        return lListeners;
    }

    #endregion

    #region INTERFACE_METHODS

    /// <summary>
    /// Only the time perspective view is a valid target; for any other an error is logged and
    /// p_callbackFinish is never invoked.
    /// </summary>
    public override void ChangeToView(ViewType p_nextView, Action p_callbackFinish)
    {
        if (p_nextView == ViewType.TIME_PERSPECTIVE_VIEW)
        {
            ChangeToTimePerspectiveView(p_callbackFinish);
        }
        else
        {
            Debug.LogErrorFormat("CAN'T TRANSITION TO {0} FROM {1}", p_nextView.ToString(), _currentViewType.ToString());
        }
    }

    /// <summary>
    /// Going to the time perspective view returns four values matching what ActivateView reads
    /// there: card data, periods, backend data or null, and the background lines; graph cleanup on
    /// that route happens in ChangeToTimePerspectiveView. Any other target tears everything down
    /// here and returns three values for serialized data or two otherwise.
    /// </summary>
    public override object[] DeactivateView(ViewType p_nextView)
    {
        base.DeactivateView(p_nextView);
        object[] lValuesToReturn;
        if (p_nextView == ViewType.TIME_PERSPECTIVE_VIEW)
        {
            object[] lArgsToReturn = null;
            if (_dataContainerType == DataContainerType.SERIALIZED_DATA)
            {
                lArgsToReturn = new object[4];
                lArgsToReturn[0] = _mainCardData;
                lArgsToReturn[1] = _dictTimePeriods;
                lArgsToReturn[2] = _backendBusinessObjectData;
                lArgsToReturn[3] = _listBackgroundLines;
            }
            else
            {
                lArgsToReturn = new object[4];
                lArgsToReturn[0] = _mainCardData;
                lArgsToReturn[1] = _dictTimePeriods;
                lArgsToReturn[2] = null;
                lArgsToReturn[3] = _listBackgroundLines;
            }

            return lArgsToReturn;
        }

        // Graphs are hidden instantly and the headers returned to the pool before the graph
        // objects are destroyed.
        _observationGraph.HideGraph(0.0f);

        if (_tradingGraph != null)
        {
            _tradingGraph.HideGraph(0.0f);
        }

        DespawnGraphLineHeaders();

        Destroy(_observationGraph.gameObject);
        (canvas as GraphViewCanvas).HideAutomatically();
        if (_tradingGraph != null)
        {
            Destroy(_tradingGraph.gameObject);
        }
        ClearEvents();
        ResetGraph();
        ClearTweens();

        if (_dataContainerType == DataContainerType.SERIALIZED_DATA)
        {
            lValuesToReturn = new object[3];
            lValuesToReturn[0] = _mainCardData;
            lValuesToReturn[1] = _dictTimePeriods;
            lValuesToReturn[2] = _backendBusinessObjectData;
        }
        else
        {
            lValuesToReturn = new object[2];
            lValuesToReturn[0] = _mainCardData;
            lValuesToReturn[1] = _dictTimePeriods;
        }

        return lValuesToReturn;
    }

    /// <summary>
    /// Returns every header of every period to the pool chosen by region, the same pool used when
    /// spawning; the header lists themselves are left as they are.
    /// </summary>
    void DespawnGraphLineHeaders()
    {
        PoolManager.PoolType lHeadstonePoolType;
        if (BeltatoBackend.instance.UserManager.User.region != "IN")
        {
            lHeadstonePoolType = PoolManager.PoolType.GRAPH_HEADSTONE;
        }
        else
        {
            lHeadstonePoolType = PoolManager.PoolType.GRAPH_HEADSTONE_INDIA;
        }

        foreach (TimePeriodType lTimePeriod in _dictGraphLineHeaders.Keys)
        {
            for (int i = 0; i < _dictGraphLineHeaders[lTimePeriod].Count; i++)
            {
                PoolManager.Instance.Despawn(lHeadstonePoolType, _dictGraphLineHeaders[lTimePeriod][i].gameObject);
            }
        }
    }

    /// <summary>
    /// Removes the two gesture handlers added by ListenEvents; removing a handler that was never
    /// added has no effect.
    /// </summary>
    private void ClearEvents()
    {
        _graphListener.onDrag -= HandleGraphPan;
        _graphListener.onPinch -= HandlePinchScale;
    }

    /// <summary>
    /// Cancels all three tween services so no transition callback keeps writing transforms after
    /// the view changes.
    /// </summary>
    private void ClearTweens()
    {
        _showCanvasTweenService.CancelTween();
        _hideGraphTweenService.CancelTween();
        _cardScaleTweenService.CancelTween();
    }

    #endregion
}
}
