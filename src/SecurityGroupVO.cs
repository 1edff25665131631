/*
 * Treats a group of securities as one security whose price, returns, risk and fundamentals are
 * derived from its members. Members are added and removed through addSecurityToGroup and
 * removeSecurityFromGroup. calculateReturns(TimePeriodVO) averages the members' cumulative returns
 * into the group's own risk-return series, and createPriceDataHistory turns the same averages into
 * a price history that starts at 1. Both read each member's listSecurityRiskReturn by exact date,
 * so members' returns need to be in place first. getCumulativeReturnByDate and getRiskByDate read
 * only what calculateReturns last built, and fundamentals such as book value and earnings are
 * plain averages over members.
 */
using System;
using Beltato;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Backend.VO;

[System.Serializable()]
public class SecurityGroupVO : SecurityVO 
{
	public string groupID;
	public int portfolioID;
	public DateTime createDate;
	public string groupName;
	private List<SecurityVO> _securityList;
	private List<SecurityVO> _bondList;

	/// <summary>
	/// Creates the inherited return lists as well as the group's own, so calculateReturns can clear
	/// and append without null checks.
	/// </summary>
	public SecurityGroupVO():base()
	{
		_bondList = new List<SecurityVO>();
		_securityList = new List<SecurityVO> ();
		this._listPeriodicReturn = new List<float> ();
		this.listSecurityRiskReturn = new List<SecurityRiskReturn> ();
	}

	public List<SecurityVO> securityList
	{
		get{ return this._securityList; }
	}

	public List<SecurityVO> bondList
	{
		get{ return this._bondList; }
	}

	/// <summary>
	/// Sums the market caps of members that have price data on the date but divides by the full
	/// member count. Caps of 100 and 300 give 200; if the second is missing, the result is 100 / 2
	/// = 50. An empty group gives 0 / 0, which is NaN for floats.
	/// </summary>
	public override float getMarketCap(DateTime p_date){
		float marketCap = 0;
		int index = 0;

		foreach(SecurityVO equity in this._securityList){
			index = equity.getStepForDateInPriceData (p_date);
			if (index == -1) {
				Debug.LogError ("MISSING DATA: "+equity.symbol + " - "+p_date);
			}else {
				marketCap += equity.priceDataHistory [index].marketCap;
			}
		}

		return (marketCap)/(float)this._securityList.Count;
	}
	/// <summary>
	/// Builds a price history from the group's start step to the period end. The start step is the
	/// step of createDate when the group was created on or after the period start, and otherwise
	/// the period's start step.
	/// </summary>
	public void createPriceDataHistory(TimePeriodVO p_timePeriod){

		PriceData securityPriceData;
		DateTime currentDate;

		priceDataHistory	= new List<PriceData>();
		List<DateTime> listEnvironmentDates = p_timePeriod.dictListEnvironmentDates[p_timePeriod.currentPeriod.analysisFrequencyType];


		// The history is already reset above, so an empty group ends up with an empty history
		// rather than stale prices.
		if (this.securityList.Count <= 0) {
			Debug.Log ("NO EQUITIES IN GROUP YET");
			return;
		}
		int currentStartStep = createDate.Ticks >= p_timePeriod.currentPeriod.startDate.Ticks ? p_timePeriod.GetStepForEnvironmentDate(createDate) : p_timePeriod.currentPeriod.startStep;
		float previousAverageReturn = 0;
		for(int i = currentStartStep; i <= p_timePeriod.currentPeriod.endStep; i++){
			securityPriceData = new PriceData();
			currentDate = listEnvironmentDates[i];
			securityPriceData.date = currentDate;
			if (i == currentStartStep) {
				securityPriceData.adjustedPrice = 1f;
				securityPriceData.closePrice = 1f;
				previousAverageReturn =  getAverageReturnByDate(currentDate);
			}else {
				// The price moves by the change in average member cumulative return since the
				// start step; an average of 0.05 at the start and 0.12 now gives a price of 1.07.
				securityPriceData.adjustedPrice = 1f + (getAverageReturnByDate(currentDate) - previousAverageReturn);
				securityPriceData.closePrice = securityPriceData.adjustedPrice;
			}
			this.priceDataHistory.Add(securityPriceData);
		}


	}

	/// <summary>
	/// Returns 1 when the date has no price, matching the history's starting value.
	/// </summary>
	public float getPrice(DateTime p_date){
		int index = getStepForDateInPriceData (p_date);
		if (index >= 0) {
			return this.priceDataHistory [index].adjustedPrice;
		} else {
			return 1f;
		}
	}
	/// <summary>
	/// Divides the market cap by the group price at the same date; when there is no price entry,
	/// the divisor is 1.
	/// </summary>
	public float getNumberOfShares(DateTime p_date){
		float marketCap = getMarketCap (p_date);
		float securityPrice = getPrice (p_date);
		return marketCap / securityPrice;
	}
	/// <summary>
	/// Averages only over members that have an entry for the date. When none do, the result is 0 /
	/// 0, which is NaN.
	/// </summary>
	public float getAverageReturnByDate(DateTime p_date){
		int indexFound = 0;
		float totalReturn = 0;
		int securityCount = 0;
		foreach (SecurityVO securityVO in this._securityList) {
			indexFound = securityVO.listSecurityRiskReturn.FindIndex (x => x.asOfDate == p_date);
			if (indexFound != -1) {
				totalReturn += securityVO.listSecurityRiskReturn [indexFound].cumulativeReturn;
				securityCount++;
			}
		}
		return totalReturn / (float)securityCount;

	}
	/// <summary>
	/// Uses the same averaging as getAverageReturnByDate, but over periodic returns.
	/// </summary>
	public float GetAveragePeriodicReturnByDate(DateTime p_date){
		int indexFound = 0;
		float totalReturn = 0;
		int securityCount = 0;
		foreach (SecurityVO securityVO in this._securityList) {
			indexFound = securityVO.listSecurityRiskReturn.FindIndex (x => x.asOfDate == p_date);
			if (indexFound != -1) {
				totalReturn += securityVO.listSecurityRiskReturn [indexFound].periodicReturn;
				securityCount++;
			}
		}
		return totalReturn / (float)securityCount;

	}
	/// <summary>
	/// Unlike the two averages above, divides by the full member count, so a member with no entry
	/// pulls the average toward 0.
	/// </summary>
	public float getAverageRiskByDate(DateTime p_date){
		int indexFound = 0;
		float totalRisk = 0;
		foreach (SecurityVO securityVO in this._securityList) {
			indexFound = securityVO.listSecurityRiskReturn.FindIndex (x => x.asOfDate == p_date);
			if (indexFound != -1) {
				totalRisk += (float)securityVO.listSecurityRiskReturn [indexFound].risk;
			}
		}
		return totalRisk / (float)this._securityList.Count;

	}
	/// <summary>
	/// Reads the group's own series, so it gives 0 until calculateReturns has produced an entry for
	/// the date.
	/// </summary>
	public float getCumulativeReturnByDate(DateTime p_date){
		float cumulativeReturn = 0f;
		int indexFound = listSecurityRiskReturn.FindIndex (x => x.asOfDate == p_date);
		if (indexFound != -1) {
			cumulativeReturn = listSecurityRiskReturn [indexFound].cumulativeReturn;
		}
		return cumulativeReturn;
	}
	public double getRiskByDate(DateTime p_date){
		double risk = 0;
		int indexFound = listSecurityRiskReturn.FindIndex (x => x.asOfDate == p_date);
		if (indexFound != -1) {
			risk = listSecurityRiskReturn [indexFound].risk;
		}
		return risk;
	}
		

	/// <summary>
	/// List.Add accepts the same security twice, and it then counts twice in every average. Removal
	/// drops only the first match.
	/// </summary>
	public void addSecurityToGroup(SecurityVO p_securityVO){
		_securityList.Add (p_securityVO);
	}
	public void removeSecurityFromGroup(SecurityVO p_securityVO){
		_securityList.Remove (p_securityVO);
	}

	/// <summary>
	/// Has no effect; the group series is built by the TimePeriodVO overload.
	/// </summary>
	public override void calculateReturns(DateTime p_startDate, DateTime p_endDate, AnalysisFrequencyType p_analysisFrequency){
		
	}
	/// <summary>
	/// Handles only weekly periods; any other frequency logs a message and leaves the previous
	/// series untouched. Steps are relative to the period start, so entry i matches environment
	/// date startStep + i.
	/// </summary>
	public void calculateReturns(TimePeriodVO p_timePeriodVO){
		int relativeStartStep = 0;
		int relativeEndStep;
		double risk = 0;
		List<DateTime> listEnvironmentDates = p_timePeriodVO.dictListEnvironmentDates [p_timePeriodVO.currentPeriod.analysisFrequencyType];

		relativeStartStep = 0;
		relativeEndStep   = p_timePeriodVO.currentPeriod.endStep - p_timePeriodVO.currentPeriod.startStep;

		if (p_timePeriodVO.currentPeriod.analysisFrequencyType == AnalysisFrequencyType.WEEKLY) {
			this._listPeriodicReturn.Clear ();
			listSecurityRiskReturn.Clear ();
			DateTime currentDate;
			for (int i = relativeStartStep; i <= relativeEndStep; i++) {
				SecurityRiskReturn securityRiskReturn = new SecurityRiskReturn ();
				currentDate = listEnvironmentDates [p_timePeriodVO.currentPeriod.startStep + i];
				securityRiskReturn.asOfDate = currentDate;
				if (i > relativeStartStep) {
					securityRiskReturn.cumulativeReturn = this.getAverageReturnByDate (currentDate);
					// The periodic return is the ratio of growth factors: a cumulative return of
					// 0.10 after 0.05 gives 1.10 / 1.05 - 1, about 0.0476. The index i - 1 refers
					// to the entry added on the previous pass.
					securityRiskReturn.periodicReturn = (1f + securityRiskReturn.cumulativeReturn) / (1f + this.listSecurityRiskReturn [i - relativeStartStep - 1].cumulativeReturn) - 1f;
					this._listPeriodicReturn.Add (securityRiskReturn.periodicReturn);
					// Risk is a running ComputeSTDEVP over all periodic returns so far, including
					// the leading 0 for the first step.
					risk = StatsCalculator.ComputeSTDEVP (this._listPeriodicReturn);
					securityRiskReturn.risk = risk;
				} else {
					securityRiskReturn.cumulativeReturn = 0;
					securityRiskReturn.periodicReturn = 0;
					this._listPeriodicReturn.Add (securityRiskReturn.periodicReturn);
					securityRiskReturn.risk = 0;
				}
				listSecurityRiskReturn.Add (securityRiskReturn);
			}
		} else {
			Debug.Log("SecuritGroupVO:;calculateReturns incorrect analysis frequencyType");
		}
	}
	/// <summary>
	/// For each member with a balance sheet, divides its total equity by the group's getMarketCap,
	/// which is recomputed every pass and is not the member's own cap. The results are then
	/// averaged over all members. Members without a sheet, and passes where the cap is not
	/// positive, add 0 but still count. Every member must be a PredefinedSecurityVO or the cast
	/// throws.
	/// </summary>
	public float getBookToMarket(DateTime p_date){
		float bookValue = 0;
		float marketCap = 1f;
		float bookToMarket = 0;
		if (_securityList.Count > 0) {
			for (int i = 0; i < _securityList.Count; i++) {
				BalanceSheetVO balanceSheet = ((PredefinedSecurityVO)_securityList [i]).getBalanceSheet (p_date);
				if (balanceSheet != null) {
					bookValue = balanceSheet.totalEquity;
						marketCap = getMarketCap (p_date);
						if (marketCap > 0) {
							bookToMarket += bookValue / marketCap;
						}
				}
			}
			return bookToMarket / (float)_securityList.Count;
		}
		return 0;
	}
	/// <summary>
	/// Averages total equity over all members; a member with no balance sheet for the date counts
	/// as 0.
	/// </summary>
	public float getBookValue(DateTime p_date){

		if (_securityList.Count > 0) {
			float totalValue = 0;
			for (int i = 0; i < _securityList.Count; i++) {
				BalanceSheetVO balanceSheet = ((PredefinedSecurityVO)_securityList [i]).getBalanceSheet (p_date);
				if (balanceSheet != null) {
					totalValue += balanceSheet.totalEquity;
				}
			}
			return totalValue / (float)_securityList.Count;
		}
		return 0;
	}
	/// <summary>
	/// Follows the same pattern as getBookValue, averaging total assets.
	/// </summary>
	public float getTotalAssets(DateTime p_date){
		if (_securityList.Count > 0) {
			float totalValue = 0;
			for (int i = 0; i < _securityList.Count; i++) {
				BalanceSheetVO balanceSheet = ((PredefinedSecurityVO)_securityList [i]).getBalanceSheet (p_date);
				if (balanceSheet != null) {
					totalValue += balanceSheet.totalAssets;
				}
			}
			return totalValue / (float)_securityList.Count;
		}
		return 0;
	}
	/// <summary>
	/// Takes a plain average of each member's getTotaleEarnings over the member count; an empty
	/// group gives 0.
	/// </summary>
	public float getTotalEarnings(DateTime p_date){
		if (_securityList.Count > 0) {
			float totalValue = 0;
			for (int i = 0; i < _securityList.Count; i++) {
				PredefinedSecurityVO securityVO = ((PredefinedSecurityVO)_securityList [i]);
				totalValue += securityVO.getTotaleEarnings (p_date);
			}
			return totalValue / (float)_securityList.Count;
		}
		return 0;
	}
	/// <summary>
	/// Averages each member's getEPRatio the same way, over the full member count.
	/// </summary>
	public float getEarningsToPrice(DateTime p_date){
		float earningToProceRatio = 0;
		if (_securityList.Count > 0) {
			for (int i = 0; i < _securityList.Count; i++) {
				PredefinedSecurityVO securityVO = ((PredefinedSecurityVO)_securityList [i]);

				earningToProceRatio += securityVO.getEPRatio(p_date);
			}
			return earningToProceRatio / (float)_securityList.Count;
		}
		return 0;
	}

}
