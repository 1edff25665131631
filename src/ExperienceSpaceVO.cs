/*
 * Holds the settings of one scenario and level: analysis and trading date ranges and timers,
 * starting cash, region, composite index, and a tile multiplier that defaults to 20000.
 */
using UnityEngine;
using Beltato;
using System;
[System.Serializable()]
public class ExperienceSpaceVO{
	public int scenario,level;
	public DateTime analysisStartDate, analysisEndDate;
	public DateTime tradingStartDate, tradingEndDate;
	public int analysisTimer, tradingTimer;
	public int initialCash;
	public string region;
	public string compositeIndex;
	public float tileMultiplier = 20000f;
	private int _analysisFrequency;
	/// <summary>
	/// Setting this integer also sets analysisFrequencyType: 0 to 4 map to daily, weekly, monthly,
	/// quarterly and yearly, and any other value maps to weekly. Assigning analysisFrequencyType
	/// directly does not change this integer.
	/// </summary>
	public int analysisFrequency{
		get{ 
			return _analysisFrequency; 
		}
		set{
			_analysisFrequency = value;
			setAnalysisFrequencyType ();
		}
	}
	public AnalysisFrequencyType analysisFrequencyType;
	private void setAnalysisFrequencyType(){
		switch (_analysisFrequency) {
		case 0:
			analysisFrequencyType = AnalysisFrequencyType.DAILY;
			break;
		case 1:
			analysisFrequencyType = AnalysisFrequencyType.WEEKLY;
			break;
		case 2:
			analysisFrequencyType = AnalysisFrequencyType.MONTHLY;
			break;
		case 3:
			analysisFrequencyType = AnalysisFrequencyType.QUARTERLY;
			break;
		case 4:
			analysisFrequencyType = AnalysisFrequencyType.YEARLY;
			break;
		default:
			analysisFrequencyType = AnalysisFrequencyType.WEEKLY;
			break;
		}
	}
}
