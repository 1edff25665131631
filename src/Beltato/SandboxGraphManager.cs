/* 
	Sandbox Graph Manager
*/
	
using System;
using UnityEngine;
using System.Collections.Generic;
			
using Albeza;
using Albeza.TweenService;
using Beltato.Static;
using Beltato.Optimization.Render;

namespace Beltato
{
public class SandboxGraphManager : MonoBehaviour
{
	
	
	
	/// <summary>
	/// Template cloned by InitializeGraphLines for each vertical card line. These lines fade out as
	/// the graph fades in.
	/// </summary>
	public GameObject graphLinePrefab;
	
	public GameObject dateTimeGraphManagerPrefab;
	
	
	private const float DurationShowGraph = 1.3f;
	private const float DurationHideGraph = 1f;
	
	/// <summary>
	/// Same height as the card scroller's cards (-4.4), so each graph is built at the cards' y
	/// position.
	/// </summary>
	private const float CardsPositionY = -4.4f;
	
	/// <summary>
	/// The graph spans 13 world units, from -6.5 to 6.5. Card lines and date graphs divide this
	/// span.
	/// </summary>
	public const float _graphStartPositionX = -6.5f;
	public const float _graphEndPositionX = 6.5f;
	
	/// <summary>
	/// Set by InitializeGraphLines to the gap between neighbouring card lines.
	/// </summary>
	private float _distanceBetweenGraphCards;
	
	private ITweenService _tweenService;
	
	
	
	
	/// <summary>
	/// Forwards a finger-down on any date graph, together with the current equity list.
	/// </summary>
	public event Action<FingerDownEvent, List<Equity>> onGraphFingerDown;
	public event Action<DragGesture> onGraphDrag;
	
	public event Action onFinishedShowGraph;
	public event Action onFinishedHideGraph;
	
	
	
	
	/// <summary>
	/// Card lines are kept between calls to InitializeGraphLines, which only adds or removes the
	/// difference.
	/// </summary>
	private List<Transform> _listGraphCardLines;
	
	
	/// <summary>
	/// Rebuilt by each GenerateGraph call. Index i here matches line i in every
	/// DateTimeGraphData.listLineYValues.
	/// </summary>
	private List<Equity> _listEquities;


	/// <summary>
	/// One entry per period key passed to GenerateGraph, replaced on every new graph.
	/// </summary>
	private Dictionary<TimePeriodType, DateTimeGraphData> _dictDateTimeGraphData = new Dictionary<TimePeriodType, DateTimeGraphData>();



	/// <summary>
	/// Everything needed to build the date graph for one period. Each instance gets its own min,
	/// max, width and x position.
	/// </summary>
	class DateTimeGraphData
	{

		public DateTimeGraphManager dateTimeGraphManager;

		public List<DateTime> listGraphDates;
		public List<List<float>> listLineYValues;
		public List<Color> listLineColors;
		/// <summary>
		/// These start as sentinels that any real return replaces. If no values exist, they stay at
		/// 9999 and -9999.
		/// </summary>
		public float minYValue = 9999f;
		public float maxYValue = -9999f;
		public float worldLengthDeltaX;
		public float graphPositionX;
		public bool showYLabels;
		public bool showStartDateLabel;

	}
	


	/// <summary>
	/// Null until GenerateGraph has built a graph for the ANALYSIS period.
	/// </summary>
	public GameObject analysisGraphObject{
		get{
			if (_dictDateTimeGraphData.ContainsKey(TimePeriodType.ANALYSIS)){
				return _dictDateTimeGraphData [TimePeriodType.ANALYSIS].dateTimeGraphManager.graphBackdroObject;
			}
			return null;
		}
	}
	
	
	public void AInitialize ()
	{
	
		_tweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create ();
		_listGraphCardLines = new List<Transform>();
	}
	
	
	/// <summary>
	/// Gap between lines is the span divided by line count minus one, so the first and last lines
	/// sit at the span's ends. For example, 5 lines give 13 / 4 = 3.25.
	/// </summary>
	public void InitializeGraphLines(int p_numberOfGraphLines){
		
		_distanceBetweenGraphCards = (_graphEndPositionX - _graphStartPositionX) / ((float)p_numberOfGraphLines - 1f);
		// Only missing lines are created. They start hidden and transparent.
		int __numberOfLinesToCreate = p_numberOfGraphLines - _listGraphCardLines.Count;
		for (int i = 0; i < __numberOfLinesToCreate; i++) {
			Transform __instantiatedLine = Instantiate (graphLinePrefab).transform;
			__instantiatedLine.transform.parent = transform;
			__instantiatedLine.GetComponent<Renderer> ().material.SetFloat ("_Alpha", 0f);
			__instantiatedLine.gameObject.SetActive (false);
			_listGraphCardLines.Add (__instantiatedLine);
		}


		// The decrement and increment cancel, so i stays at p_numberOfGraphLines. Each RemoveAt
		// shrinks the list until Count equals the requested number.
		for (int i = p_numberOfGraphLines; i < _listGraphCardLines.Count; i--, i++) {
			Destroy (_listGraphCardLines [i].gameObject);
			_listGraphCardLines.RemoveAt(i);
		}
	}
	
	
	
	/// <summary>
	/// Spawns one pooled equity per entry. Its shape and percentage text are set to the last step
	/// of the trading period, or of the analysis period if there is no trading period. Equities
	/// stay invisible and without collider until ShowDateTimeGraphs fades them in.
	/// </summary>
	private void InstantiateEquitiesFromData(List<EquitySerializedData> p_listEquityData, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods){
		
		_listEquities = new List<Equity> ();
		
		Equity __eq;
		for (int i = 0; i < p_listEquityData.Count; i++) {
			__eq = PoolManager.Instance.Spawn (PoolManager.PoolType.EQUITY, null).GetComponent<Equity> ();
			
			if (p_dictTimePeriods.ContainsKey (TimePeriodType.TRADING)) {
				__eq.AInitialize (p_listEquityData [i]);
				__eq.SetPercentageTextAlpha (1f);
				__eq.SetTickerTextAlpha (1f);
				// The step is the period's length in steps. For example, startStep 10 and endStep
				// 30 give step 20.
				__eq.ChangeShapeByStep (p_dictTimePeriods [TimePeriodType.TRADING].currentPeriod.endStep - p_dictTimePeriods [TimePeriodType.TRADING].currentPeriod.startStep, Equity.EquityShapeType.SQUARE);
				__eq.ChangePercentageTextByStep (p_dictTimePeriods [TimePeriodType.TRADING].currentPeriod.endStep - p_dictTimePeriods [TimePeriodType.TRADING].currentPeriod.startStep);
			} else {
				__eq.AInitialize (p_listEquityData [i]);
				__eq.SetPercentageTextAlpha (1f);
				__eq.SetTickerTextAlpha (1f);
				__eq.ChangeShapeByStep (p_dictTimePeriods [TimePeriodType.ANALYSIS].currentPeriod.endStep - p_dictTimePeriods [TimePeriodType.ANALYSIS].currentPeriod.startStep, Equity.EquityShapeType.SQUARE);
				__eq.ChangePercentageTextByStep (p_dictTimePeriods [TimePeriodType.ANALYSIS].currentPeriod.endStep - p_dictTimePeriods [TimePeriodType.ANALYSIS].currentPeriod.startStep);

			}

			__eq.SetColliderEnabled(false);
			__eq.SetAlpha(0f);
			__eq.SetSecurityTextColor (Card.CardBackgroundType.SANDBOX);
			
			_listEquities.Add (__eq);
			
		}
		
	}
	
	
	
	/// <summary>
	/// Equities must be spawned first, because the return values and line colours are read from
	/// _listEquities. Each period then gets its own graph, sized and placed by its share of the
	/// total step count. The graphs are shown three frames later.
	/// </summary>
	public void GenerateGraph(List<EquitySerializedData> p_listEquities, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriods){
		
		// Import equities and assign them a ValueObject
		
		InstantiateEquitiesFromData (p_listEquities, p_dictTimePeriods);
		
		
		// Destroy previous graphs (if they exist)
		if (_dictDateTimeGraphData != null) {
			foreach (KeyValuePair<TimePeriodType, DateTimeGraphData> kvp in _dictDateTimeGraphData) {
				Destroy (kvp.Value.dateTimeGraphManager.gameObject);
			}	
		}

		_dictDateTimeGraphData = new Dictionary<TimePeriodType, DateTimeGraphData> ();


		// Calculate number of analysis dates, trading dates and total number of dates
		float _numberOfAnalysisDates = p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endStep - p_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startStep;
		// The ANALYSIS period must be present, since its steps are read unconditionally. Without a
		// trading period, the total is the analysis count alone and the analysis graph fills the
		// whole span.
		float _numberOfTradingDates = 0f;
		if (p_dictTimePeriods.ContainsKey (TimePeriodType.TRADING)) {
			_numberOfTradingDates = p_dictTimePeriods [TimePeriodType.TRADING].currentPeriod.endStep - p_dictTimePeriods [TimePeriodType.TRADING].currentPeriod.startStep;
		}
		float _totalNumberOfDates = _numberOfAnalysisDates + _numberOfTradingDates;

		// Calculate how much space between dates in world coordinates
		float _distanceBetweenDates = (_graphEndPositionX - _graphStartPositionX) / _totalNumberOfDates;




		// For example, 20 analysis steps and 6 trading steps give a total of 26, so each step is
		// 13 / 26 = 0.5 units wide. The analysis graph is then centred at -6.5 + 20 * 0.5 * 0.5 =
		// -1.5 and is 10 units wide. The trading graph is centred at 6.5 - 6 * 0.5 * 0.5 = 5 and
		// is 3 units wide.
		foreach (KeyValuePair<TimePeriodType, TimePeriodVO> kvp in p_dictTimePeriods) {

			TimePeriodType timePeriodType = kvp.Key;
			TimePeriodVO timePeriod = kvp.Value;

			_dictDateTimeGraphData.Add (timePeriodType, new DateTimeGraphData ());
			_dictDateTimeGraphData [timePeriodType].dateTimeGraphManager = InstantiateDateTimeGraph ();
			// Return lists are calculated per period, so min and max are computed per graph, and
			// the two graphs can use different y scales.
			_dictDateTimeGraphData [timePeriodType].listGraphDates = GeneratePeriodDates (timePeriod);
			_dictDateTimeGraphData [timePeriodType].listLineYValues = GenerateEquitiesReturnValuesList (_listEquities, timePeriodType, p_dictTimePeriods[timePeriodType]);
			UpdateMinMaxReturnForGraph (_dictDateTimeGraphData [timePeriodType]);
			_dictDateTimeGraphData [timePeriodType].listLineColors = GenerateLineColors (_listEquities);

			switch (timePeriodType) {
			case TimePeriodType.ANALYSIS:
				_dictDateTimeGraphData [timePeriodType].showStartDateLabel = true;
				_dictDateTimeGraphData [timePeriodType].showYLabels = true;
				_dictDateTimeGraphData [timePeriodType].worldLengthDeltaX = _numberOfAnalysisDates / _totalNumberOfDates;
				_dictDateTimeGraphData [timePeriodType].graphPositionX = _graphStartPositionX + ((float)_numberOfAnalysisDates) * 0.5f * _distanceBetweenDates;
				break;
			case TimePeriodType.TRADING:
				_dictDateTimeGraphData [timePeriodType].showStartDateLabel = false;
				_dictDateTimeGraphData [timePeriodType].showYLabels = false;
				_dictDateTimeGraphData [timePeriodType].worldLengthDeltaX = _numberOfTradingDates / _totalNumberOfDates;
				_dictDateTimeGraphData [timePeriodType].graphPositionX = _graphEndPositionX - ((float)_numberOfTradingDates) * 0.5f * _distanceBetweenDates;
				break;
			}
	
			// Each graph is built at zero alpha, ready for ShowDateTimeGraphs to fade it in.
			InitializeDateTimeGraph (_dictDateTimeGraphData [timePeriodType]);

		}
		



		AudioManager.instance.PlayShowGraph ();


		Timer.WaitFrames (3, () => {
			ShowDateTimeGraphs ();
		});
			
	}
	
	
	
	
	
	private void ShowDateTimeGraphs () {

		// Equities sit at the end of the rightmost graph: trading if present, otherwise analysis.
		if (_dictDateTimeGraphData.ContainsKey (TimePeriodType.TRADING)) {
			UpdateEquitiesPositions (_listEquities, _dictDateTimeGraphData [TimePeriodType.TRADING]);
		} else {
			UpdateEquitiesPositions (_listEquities, _dictDateTimeGraphData [TimePeriodType.ANALYSIS]);
		}
		UpdateEquitiesVisibilty (_listEquities);
		
		foreach (KeyValuePair<TimePeriodType, DateTimeGraphData> kvp in _dictDateTimeGraphData){
			kvp.Value.dateTimeGraphManager.ShowGraph (DurationShowGraph);
		}
		
		// Fades equities in and card lines out at the same time over 1.3 seconds. The lines are
		// deactivated only when the fade has finished, before onFinishedShowGraph is raised.
		_tweenService.StartNewTween (0, 1f, DurationShowGraph, EaseType.LINEAR, 
			(float p_value) => {
				for (int i = 0; i < _listEquities.Count; i++) {
					_listEquities [i].SetAlpha(p_value);
				}
				for (int i = 0; i < _listGraphCardLines.Count; i++) {
					_listGraphCardLines [i].GetComponent<Renderer> ().material.SetFloat ("_Alpha", 1f - p_value);
				}
			}, 
			() => {
				for (int i = 0; i < _listGraphCardLines.Count; i++) {
					_listGraphCardLines [i].gameObject.SetActive (false);
				}
				if (onFinishedShowGraph != null)
					onFinishedShowGraph ();
			}
		,TweenLoopType.NONE, UpdateTimeType.UPDATE);

		AudioManager.instance.PlayShowGraph ();

	}
	
	
	/// <summary>
	/// Starts each graph's hide animation, then after the same 1 second deactivates the graphs and
	/// raises onFinishedHideGraph.
	/// </summary>
	public void HideDateTimeGraphs(){
		if (_dictDateTimeGraphData == null) { // Graph was never created
			return;
		}

		foreach (KeyValuePair<TimePeriodType, DateTimeGraphData> kvp in _dictDateTimeGraphData){
			kvp.Value.dateTimeGraphManager.HideGraph (DurationHideGraph);
		}
		
		Timer.WaitSeconds (DurationHideGraph, () => {

			foreach (var kvp in _dictDateTimeGraphData) {
				kvp.Value.dateTimeGraphManager.gameObject.SetActive (false);
			}
			
			
			if (onFinishedHideGraph != null)
				onFinishedHideGraph ();
			
			
		});
	}



	/// <summary>
	/// Both ends are inclusive, so startStep 0 and endStep 20 give 21 dates, read from the
	/// environment date list for the period's analysis frequency.
	/// </summary>
	private List<DateTime> GeneratePeriodDates(TimePeriodVO p_timePeriodVO){
		List <DateTime> p_listGraphDates = new List<DateTime> ();
		List<DateTime> listEnvironmentDates = p_timePeriodVO.dictListEnvironmentDates[p_timePeriodVO.currentPeriod.analysisFrequencyType];
		for (int i = p_timePeriodVO.currentPeriod.startStep; i <= p_timePeriodVO.currentPeriod.endStep; i++) {
			p_listGraphDates.Add (listEnvironmentDates [i]);
		}
		return p_listGraphDates;
	}



	/// <summary>
	/// Builds one list of y values per equity, in equity order. Each list holds that equity's
	/// returns for the period, multiplied by 100, so a return of 0.035 becomes 3.5.
	/// </summary>
	private List<List<float>> GenerateEquitiesReturnValuesList(List<Equity> p_listEquities, TimePeriodType p_timePeriodType, TimePeriodVO p_timePeriodVO){

		List<List<float>> p_listLineYValues = new List<List<float>>();
		
		for (int i = 0; i < p_listEquities.Count; i++) {
			
			p_listLineYValues.Add (new List<float>());
			
			
			// Returns are calculated on the equity's value object for this period's dates before
			// RecalculateData reads them.
			p_listEquities[i].GetEquityVO().calculateReturns (p_timePeriodVO.currentPeriod.startDate, p_timePeriodVO.currentPeriod.endDate, p_timePeriodVO.currentPeriod.analysisFrequencyType);

			List<DataRequestType> p_dataRequestNeeded = new List<DataRequestType>();

			p_listEquities[i].RecalculateData (p_timePeriodVO, p_dataRequestNeeded, DataContainerType.VALUE_OBJECT, p_listEquities[i].GetEquityVO()); 
			List<float> __listReturn = new List<float>(p_listEquities[i].GetListReturn ());
			for (int j = 0; j < __listReturn.Count; j++) {
				p_listLineYValues[i].Add (__listReturn [j]*100);
			}
		}

		return p_listLineYValues;
	
	}



	private List<Color> GenerateLineColors(List<Equity> p_listEquities){

		List<Color> p_listLineColors = new List<Color>();

		for (int i = 0; i < p_listEquities.Count; i++) {
			p_listLineColors.Add (p_listEquities[i].GetSecurityColor());
		}
		
		return p_listLineColors;

	}

	
	
	


	/// <summary>
	/// Widens the sentinel min and max to the lowest and highest value across all lines of one
	/// graph.
	/// </summary>
	private void UpdateMinMaxReturnForGraph (DateTimeGraphData p_dateTimeGraphData){
		
		for (int i = 0; i < p_dateTimeGraphData.listLineYValues.Count; i++) {
			for (int j = 0; j < p_dateTimeGraphData.listLineYValues[i].Count; j++) {
				if (p_dateTimeGraphData.listLineYValues [i] [j] > p_dateTimeGraphData.maxYValue) {
					p_dateTimeGraphData.maxYValue = p_dateTimeGraphData.listLineYValues [i] [j];
				}
				if (p_dateTimeGraphData.listLineYValues [i] [j] < p_dateTimeGraphData.minYValue) {
					p_dateTimeGraphData.minYValue = p_dateTimeGraphData.listLineYValues [i] [j];
				}
			}
		}

	}
	
	
	
	private void InitializeDateTimeGraph(DateTimeGraphData p_dateTimeGraphData){

		p_dateTimeGraphData.dateTimeGraphManager.Initialize (
			p_dateTimeGraphData.listGraphDates,
			p_dateTimeGraphData.listLineYValues,
			p_dateTimeGraphData.listLineColors
		);

	
		// This is the value range, not an absolute maximum. For example, min -5 and max 15 give a
		// scale of 20, centred at 5, mapped onto 6 world units.
		float _maxAbsoluteValue = p_dateTimeGraphData.maxYValue - p_dateTimeGraphData.minYValue;
		
		p_dateTimeGraphData.dateTimeGraphManager.YValueScale = _maxAbsoluteValue;
		p_dateTimeGraphData.dateTimeGraphManager.YValueCenter = _maxAbsoluteValue / 2f + p_dateTimeGraphData.minYValue;
		p_dateTimeGraphData.dateTimeGraphManager.XWorldLength = (_graphEndPositionX - _graphStartPositionX) * p_dateTimeGraphData.worldLengthDeltaX;
		p_dateTimeGraphData.dateTimeGraphManager.YWorldLength = 6f;
		
		// The graph that shows y labels gets only the zero line.
		if (p_dateTimeGraphData.showYLabels) {
			List<float> _listYValues = new List<float> ();
			_listYValues.Add (0);
			p_dateTimeGraphData.dateTimeGraphManager.YLabelValues = _listYValues;
		}
	
		List<DateTime> _listDateTimeValues = new List<DateTime> ();
		// Both graphs label their latest date, but only a graph with showStartDateLabel also
		// labels its earliest date.
		if (p_dateTimeGraphData.showStartDateLabel) {
			_listDateTimeValues.Add(p_dateTimeGraphData.dateTimeGraphManager.EarliestDate);
		}
		_listDateTimeValues.Add(p_dateTimeGraphData.dateTimeGraphManager.LatestDate);
		p_dateTimeGraphData.dateTimeGraphManager.DateTimeLabelValue = _listDateTimeValues;
		
		p_dateTimeGraphData.dateTimeGraphManager.BuildGraph (true);
		
		for (int i = 0; i < p_dateTimeGraphData.dateTimeGraphManager.listLine3DGraphLines.Count; i++) {
			// Graph lines get the same _CardLocalScale vector that UpdateEquitiesVisibilty gives
			// the equities.
			p_dateTimeGraphData.dateTimeGraphManager.listLine3DGraphLines [i].GetComponent<Renderer> ().material.SetVector ("_CardLocalScale", new Vector4(99f, 99f, 99f, 0f));
		}

		p_dateTimeGraphData.dateTimeGraphManager.transform.localPosition = new Vector3 (p_dateTimeGraphData.graphPositionX, p_dateTimeGraphData.dateTimeGraphManager.transform.localPosition.y, p_dateTimeGraphData.dateTimeGraphManager.transform.localPosition.z);
		
		p_dateTimeGraphData.dateTimeGraphManager.SetAlpha (0f);
		
		ListenDateTimeGraphEvents (p_dateTimeGraphData.dateTimeGraphManager);
	}
	
	
	

	/// <summary>
	/// The handlers are lambdas, so they cannot be removed; they go away with the graph objects
	/// that GenerateGraph destroys. _listEquities is read when a finger goes down, so it is always
	/// the current list.
	/// </summary>
	private void ListenDateTimeGraphEvents(DateTimeGraphManager p_dateTimeGraphManager){
		
		p_dateTimeGraphManager.onFingerDown += (FingerDownEvent p_fingerDownEvent) => {
			if (onGraphFingerDown != null)
				onGraphFingerDown (p_fingerDownEvent, _listEquities);
		};
		
		
		// The graph argument is dropped; listeners get only the gesture.
		p_dateTimeGraphManager.onDrag += (DragGesture p_dragEvent, AbstractGraph p_graphPointer) => {
			if(onGraphDrag != null)
				onGraphDrag(p_dragEvent);
		};
		
		
	}
	
	
	
	private void UpdateEquitiesVisibilty(List<Equity> p_listEquities){
		for (int i = 0; i < p_listEquities.Count; i++) {
			p_listEquities [i].gameObject.SetActive (true);
			p_listEquities [i].UpdateGraphicsRenderingCardLocalScale (new Vector3 (99f, 99f, 99f));
		}
	}
	
	
	/// <summary>
	/// Puts each equity at the end point of its line on the graph's last date, under the graph's
	/// line parent. Position i must belong to equity i, which holds because the line values were
	/// built in equity order.
	/// </summary>
	private void UpdateEquitiesPositions(List<Equity> p_listEquities, DateTimeGraphData p_dateTimeGraphData){
		List<Vector3> __listEquitiesLocalPositions = p_dateTimeGraphData.dateTimeGraphManager.GetLineLocalPositionsAtDateTime (p_dateTimeGraphData.listGraphDates [p_dateTimeGraphData.listGraphDates.Count - 1]);
		for (int i = 0; i < p_listEquities.Count; i++) {
			p_listEquities [i].transform.parent = p_dateTimeGraphData.dateTimeGraphManager.GraphLinesParent;
			p_listEquities [i].transform.localPosition = __listEquitiesLocalPositions [i];
		}
	}
	
	
	
	
	private DateTimeGraphManager InstantiateDateTimeGraph(){
		DateTimeGraphManager dateTimeGraphManager = ((GameObject)Instantiate (dateTimeGraphManagerPrefab)).GetComponent<DateTimeGraphManager> ();
		dateTimeGraphManager.transform.parent = transform;
		// Vector3.back.z is -1, so the graph sits 4.5 units toward the viewer at card height.
		dateTimeGraphManager.transform.localPosition = new Vector3 (0f, CardsPositionY, Vector3.back.z * 4.5f);
		dateTimeGraphManager.transform.localEulerAngles = Vector3.zero;
		return dateTimeGraphManager;
	}





	public List<Equity> GetListEquities(){
	
		return _listEquities;
	}
	
	public float GetGraphStartPositionX(){
		
		return _graphStartPositionX;
	}
	
	
	public List<Transform> GetListGraphLines(){
		
		return _listGraphCardLines;
	}
	
	public float GetDistanceBetweenGraphCards(){
		
		return _distanceBetweenGraphCards;
	}
	
}
}
