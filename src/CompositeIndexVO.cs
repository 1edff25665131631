/*
 * Tracks a composite index: a dated price series (listIndexWeeklyPrice), a risk-return series
 * (listIndexRiskReturn) built from it, and a list of member CUSIPs.
 * CalculateRiskReturnFromPriceDataList turns the prices into cumulative and periodic returns with
 * a running risk. getRisk and getCumulativeReturn rewrite fields of that same series in place. The
 * TimePeriodVO-based methods look up prices or risk-return entries by exact date for the period's
 * environment dates, and skip or return 0 for dates with no data. getCumulativeReturn, getRisk and
 * getMinMaxIndexRiskReturn throw on an empty series.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable()]
public class CompositeIndexVO{
	public DateTime asOfDate;
	public string code;
	public float price = 0f;
	public float volume = 0f;
	public float percentageChange = 0f;
	public float changeFromYesterday = 0f;
	private List<IndexRiskReturn> _listIndexRiskReturn;
	private List<IndexWeeklyPrice> _listIndexWeeklyPrice;
	private List<string> _listSecurityCUSIP;

	/// <summary>
	/// Starts all three lists empty, so the properties return usable lists until a setter replaces
	/// them.
	/// </summary>
	public CompositeIndexVO(){

		_listSecurityCUSIP 		= new List<string>();
		_listIndexRiskReturn	= new List<IndexRiskReturn>();
		_listIndexWeeklyPrice   = new List<IndexWeeklyPrice>();

	}
	/// <summary>
	/// One point of the risk-return series. riskByTotalReturn is written by both
	/// CalculateRiskReturnFromPriceDataList and getRisk, so it holds whichever of them ran last.
	/// </summary>
	public class IndexRiskReturn{
		public DateTime asOfDate;
		public float price,cumulativeTotalReturn,periodicReturn;
		public double riskByTotalReturn;
		public float gain;
	}
	public class IndexWeeklyPrice{
		public DateTime asOfDate;
		public float price;
	}

	public List<IndexRiskReturn> listIndexRiskReturn{
		get{
			return _listIndexRiskReturn;
		}set{
			_listIndexRiskReturn = value;
		}
	}

	public List<IndexWeeklyPrice> listIndexWeeklyPrice{
		get{
			return _listIndexWeeklyPrice;
		}set{
			_listIndexWeeklyPrice = value;
		}
	}

	public List<string> listSecurityCUSIP{
		get{
			return _listSecurityCUSIP;
		}set{
			_listSecurityCUSIP = value;
		}
	}
	/// <summary>
	/// Replaces only the price list. The risk-return list and CUSIPs are kept, so the risk-return
	/// series still reflects the old prices until CalculateRiskReturnFromPriceDataList runs again.
	/// </summary>
	public void reinitialize(){
		_listIndexWeeklyPrice   = new List<IndexWeeklyPrice>();
	}
	/// <summary>
	/// Rewrites cumulativeTotalReturn of every entry relative to the first entry's price and
	/// returns the last value. For example, prices 100 then 110 give 0 and 0.1, so the method
	/// returns 0.1. An empty list throws on the first index.
	/// </summary>
	public float getCumulativeReturn(){
		listIndexRiskReturn[0].cumulativeTotalReturn = 0f;
		for(int i = 1; i < listIndexRiskReturn.Count; i++)
		{
			listIndexRiskReturn[i].cumulativeTotalReturn = (listIndexRiskReturn[i].price - listIndexRiskReturn[0].price) / listIndexRiskReturn[0].price;
		}
		return listIndexRiskReturn[listIndexRiskReturn.Count -1 ].cumulativeTotalReturn;
	}
	/// <summary>
	/// Rebuilds the risk-return list from scratch with one entry per price, in the price list's
	/// order; periodic returns compare neighbours in that order.
	/// </summary>
	public void CalculateRiskReturnFromPriceDataList() {
		int i = 0; 
		double risk = 0;
		_listIndexRiskReturn = new List<IndexRiskReturn>();

		for(i = 0; i < _listIndexWeeklyPrice.Count; i++){
			IndexRiskReturn irr = new IndexRiskReturn();

			if (i == 0) {
				irr.cumulativeTotalReturn = 0f;
				irr.gain = 0f;
				irr.periodicReturn = 0f;
			}else {	
				
				// Example: prices 100, 110, 99 give gains 0, 10, -1, cumulative returns 0, 0.1,
				// -0.01 and periodic returns 0, 0.1, -0.1.
				irr.gain = _listIndexWeeklyPrice[i].price - _listIndexWeeklyPrice[0].price;
				irr.cumulativeTotalReturn 	= irr.gain / _listIndexWeeklyPrice[0].price;
				irr.periodicReturn = (float)((_listIndexWeeklyPrice[i].price / _listIndexWeeklyPrice[i-1].price) - 1f) * 1;
			}

			irr.asOfDate = _listIndexWeeklyPrice[i].asOfDate;
			irr.price = _listIndexWeeklyPrice[i].price;
			_listIndexRiskReturn.Add(irr);
		}
		risk = 0;
		if (_listIndexRiskReturn.Count > 0) {
			_listIndexRiskReturn[0].riskByTotalReturn = 0d;
		}
		List<float> listRiskByPeriodicReturn = new List<float>(); 
		// Risk at each step is ComputeSTDEVP over the periodic returns from the first entry up to
		// that step, including the leading 0. It is therefore a running value rather than one
		// figure for the whole series.
		for(i = 0; i < _listIndexRiskReturn.Count; i++)
		{	
			listRiskByPeriodicReturn.Add(_listIndexRiskReturn[i].periodicReturn);
			risk = StatsCalculator.ComputeSTDEVP(listRiskByPeriodicReturn);
			_listIndexRiskReturn[i].riskByTotalReturn = risk;
		}
	}
	/// <summary>
	/// Runs the same running calculation as above but over cumulativeTotalReturn, overwriting
	/// riskByTotalReturn, and returns the last entry's value. The cumulative values come from
	/// CalculateRiskReturnFromPriceDataList or getCumulativeReturn, so one of them runs first.
	/// </summary>
	public double getRisk(){
		double risk = 0;
		List<float> listRiskByCumulativeReturn = new List<float>();
		listIndexRiskReturn[0].riskByTotalReturn = 0d;
		listRiskByCumulativeReturn.Add(listIndexRiskReturn[0].cumulativeTotalReturn);
		for(int i = 1; i < listIndexRiskReturn.Count; i++)
		{	
			listRiskByCumulativeReturn.Add(listIndexRiskReturn[i].cumulativeTotalReturn);
			risk = StatsCalculator.ComputeSTDEVP(listRiskByCumulativeReturn);
			listIndexRiskReturn[i].riskByTotalReturn = risk;
		}
		return listIndexRiskReturn[listIndexRiskReturn.Count-1].riskByTotalReturn;
	}
	public class MinMaxIndexRiskReturn{
		public float minCumulativeTotalReturn,maxCumulativeTotalReturn;
		public double maxRisk,minRisk;
	}
	/// <summary>
	/// Max and Min on an empty list throw InvalidOperationException, so the risk-return list needs
	/// at least one entry.
	/// </summary>
	public MinMaxIndexRiskReturn getMinMaxIndexRiskReturn(){
		
		return new MinMaxIndexRiskReturn(){
			maxRisk = _listIndexRiskReturn.Max(x=>x.riskByTotalReturn),
			minRisk = _listIndexRiskReturn.Min(x=>x.riskByTotalReturn),
			maxCumulativeTotalReturn = _listIndexRiskReturn.Max(x=>x.cumulativeTotalReturn),
			minCumulativeTotalReturn = _listIndexRiskReturn.Min(x=>x.cumulativeTotalReturn),
		};

	}
	/// <summary>
	/// Matches dates exactly, including time of day, and returns -1 when no entry has that date.
	/// </summary>
	public int getStepForDateInPriceData(DateTime p_date){
		return listIndexRiskReturn.FindIndex(x=> x.asOfDate == p_date);
	}
	/// <summary>
	/// Returns the simple return between the price at p_currentDate and the price at the previous
	/// environment date; for example, 200 then 210 gives 0.05. It returns 0 for the first step, for
	/// a step out of range, or when either date has no price.
	/// </summary>
	public float getIndividualWeeklyPeriodicReturn(TimePeriodVO p_timePeriod, DateTime p_currentDate){
		int currentStep = p_timePeriod.GetStepForEnvironmentDate(p_currentDate); 
		List<DateTime> listEnvironmentDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];
		if ((currentStep <= 0) || (currentStep >= listEnvironmentDates.Count)) {
			return 0;
		}

		DateTime previousDate = listEnvironmentDates[currentStep-1];

		IndexWeeklyPrice currentIndexPrice = _listIndexWeeklyPrice.Find(x=>x.asOfDate == p_currentDate);
		IndexWeeklyPrice previousIndexPrice = _listIndexWeeklyPrice.Find(x=>x.asOfDate == previousDate);
		float periodicReturn = 0;
		if (currentIndexPrice != null && previousIndexPrice != null) {
			periodicReturn = (currentIndexPrice.price-previousIndexPrice.price)/previousIndexPrice.price;
		}
		return periodicReturn;
	}
	/// <summary>
	/// Averages step-to-step returns from the period's start step through the step of p_asOfDate.
	/// The start step adds to count but not to the sum, so two later returns of 0.02 and 0.04
	/// average to 0.06 / 3 = 0.02. Steps with a missing price are logged and left out of both sum
	/// and count.
	/// </summary>
	public float getAveragePeriodicReturn(TimePeriodVO p_timePeriod, DateTime p_asOfDate){
		
		if(_listIndexWeeklyPrice.Count <= 0)return 0;
		List<DateTime> listEnvironmentDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];
		int analysisStartStep = p_timePeriod.currentPeriod.startStep;
		int currentStep = p_timePeriod.GetStepForEnvironmentDate(p_asOfDate);

		float averageReturn = 0;
		float cumulativeReturn = 0;
		int count = 0;
		// If the date's step comes before the start step, the loop does not run, count stays 0 and
		// 0 is returned.
		for(int i = analysisStartStep; i <= currentStep; i++){
			DateTime currentDate;
			DateTime previousDate;
			if (i > p_timePeriod.currentPeriod.startStep) {
				previousDate = listEnvironmentDates[i-1];
				currentDate = listEnvironmentDates[i];
				IndexWeeklyPrice currentIndexPrice = _listIndexWeeklyPrice.Find(x=>x.asOfDate == currentDate);
				IndexWeeklyPrice previousIndexPrice = _listIndexWeeklyPrice.Find(x=>x.asOfDate == previousDate);
				if (currentIndexPrice != null && previousIndexPrice != null) {
					float periodicReturn = (currentIndexPrice.price-previousIndexPrice.price)/previousIndexPrice.price;
					cumulativeReturn += periodicReturn;
					count ++;
				}else {
					Debug.Log ("COULDN'T FIND INDEX WEEKLY PRICE FOR "+currentDate);
				}
			} else {
				count ++;
			}
		}
		if (count > 0) {
			averageReturn = cumulativeReturn/(float)count;
		}
		return averageReturn;
	}
	/// <summary>
	/// Gives the first-to-last simple return over the whole price list; fewer than two prices gives
	/// 0.
	/// </summary>
	public float getCumulativePeriodicReturn(){
		float cumulativeReturn = 0;
		if (listIndexWeeklyPrice.Count > 1) {
			cumulativeReturn = (listIndexWeeklyPrice[listIndexWeeklyPrice.Count - 1].price - listIndexWeeklyPrice[0].price) / listIndexWeeklyPrice[0].price;
		}
		return cumulativeReturn;
	}
	/// <summary>
	/// Divides the average periodic return up to the step's date by the riskByTotalReturn of the
	/// matching entry; for example, 0.02 / 0.04 = 0.5. That risk is whichever of the periodic or
	/// cumulative running values was written last. Returns 0 when the entry is missing or its risk
	/// is zero.
	/// </summary>
	public float getSharpeRatio(TimePeriodVO p_timePeriod, int p_currentEnvironmentStep){
		IndexRiskReturn irr = _listIndexRiskReturn.Find(x=>x.asOfDate == p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType][p_currentEnvironmentStep]);
		if (irr == null) {
			return 0;
		}
		float risk = (float)irr.riskByTotalReturn;
		if (risk == 0) {
			return 0;
		}
		return this.getAveragePeriodicReturn (p_timePeriod, p_timePeriod.dictListEnvironmentDates [p_timePeriod.currentPeriod.analysisFrequencyType] [p_currentEnvironmentStep]) / risk;
	}
	/// <summary>
	/// Takes ComputeSTDEVP of the stored periodic returns for each environment date from the
	/// period's start step through p_currentEnvironmentStep. Dates without an entry are logged and
	/// skipped, and if no entries are found the result is 0.
	/// </summary>
	public float getSigma(TimePeriodVO p_timePeriod, int p_currentEnvironmentStep){
		List<float> listPeriodicReturn = new List<float>();
		for (int i = p_timePeriod.currentPeriod.startStep; i <= p_currentEnvironmentStep; i++) {
			DateTime currentDate = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType][i];
			IndexRiskReturn irr = _listIndexRiskReturn.Find(x=>x.asOfDate == currentDate);
			if (irr != null) {
				listPeriodicReturn.Add(irr.periodicReturn);
			}else {
				Debug.Log ("NO INDEX RISK RETURN FOR "+currentDate);
			}
		}

		float sigma = 0;
		if (listPeriodicReturn.Count > 0) {
			sigma = (float)(StatsCalculator.ComputeSTDEVP (listPeriodicReturn));
		}
		return sigma;
	}
}
