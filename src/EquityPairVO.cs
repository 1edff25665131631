/*
 * Pairs a predictor equity with a predicted equity and holds a regression model for them, keyed by
 * their CUSIPs. initializeSigma walks both equities' risk-return series over an analysis window,
 * stores the spread of their cumulative returns, and saves that spread's sigma. getSigmaVariance
 * then scales a return difference by the saved sigma. It returns 0 until initializeSigma has
 * stored a positive sigma.
 */
using UnityEngine;
using Beltato;
using System;
using System.Collections.Generic;
using Beltato.Backend.VO;

[System.Serializable()]
public class EquityPairVO
{
	/// <summary>
	/// Regression parameters for the pair. The constructor fills only the two CUSIPs, and bestFit
	/// starts as linear.
	/// </summary>
	public class regressionModel{
		public string predictedCUSIP;
		public string predictorCUSIP;

		public int modelNumber;
		public DateTime regressionStart;
		public DateTime regressionEnd;
		public float yIntercept, slope;
		public float xCoefficient,zCoefficient;
		public StatsCalculator.BestFit bestFit = StatsCalculator.BestFit.linear;
		public float correlationCoefficient;
	}
    public class symbolPair{
        public string symbol1, symbol2;
    }
	private List<float>  _listDiffCumulativeReturn;
	public List<float>  listDiffCumulativeReturn{
		get{
			return _listDiffCumulativeReturn;
		}
		set{
			_listDiffCumulativeReturn = value;
		}
	}
    private EquityVO _predictorVO, _predictedVO;
    public EquityVO predictorVO { get { return _predictorVO; } }
    public EquityVO predictedVO { get { return _predictedVO; } }


    public MarketType marketType = MarketType.EQUITY;
	private regressionModel _model; 
	public regressionModel model{
		get{
			return _model;
		}set{
			_model = value;
		}
	}





	/// <summary>
	/// Set by initializeSigma. A value of zero means there is no usable sigma and makes
	/// getSigmaVariance return 0.
	/// </summary>
	private double _savedSigma;
	/// <summary>
	/// Reads cusip from both stored equities, so a null argument throws here. Later calls to
	/// SetEquitiesInPair do not update the model's CUSIPs.
	/// </summary>
	public EquityPairVO(EquityVO p_predictorVO, EquityVO p_predictedVO) {

		SetEquitiesInPair (p_predictorVO, p_predictedVO);
		_model = new regressionModel ();
		_model.predictorCUSIP = _predictorVO.cusip;
		_model.predictedCUSIP = _predictedVO.cusip;
	}

    /// <summary>
    /// Each parameter is stored in its matching field, the predictor argument in predictorVO and
    /// the predicted argument in predictedVO. The constructor's CUSIPs follow these stored fields.
    /// </summary>
    public void SetEquitiesInPair(EquityVO p_predictorEquityVO, EquityVO p_predictedEquityVO) {
        _predictorVO = p_predictorEquityVO;
        _predictedVO = p_predictedEquityVO;
    }

	/// <summary>
	/// Both window bounds are looked up by exact date in the predicted equity's series only, and
	/// the same index is used for the predictor. When a series is shorter than the window, its last
	/// entry is reused. If a date is not found, the method logs and leaves an empty spread with
	/// sigma 0.
	/// </summary>
	public void initializeSigma(DateTime p_analysisStartDate,DateTime p_analysisEndDate){


		int startAnalyzeIndex = getStepforDate(p_analysisStartDate);
		int endAnalyzeIndex   = getStepforDate(p_analysisEndDate);
		_listDiffCumulativeReturn = new List<float>();
		_savedSigma = 0;

		if(startAnalyzeIndex < 0 || endAnalyzeIndex < 0){
			Debug.Log("SEVERE ERROR: indexes not found in EquityPair Security Risk Return");
			return;
		}
		for(int i = startAnalyzeIndex; i <= endAnalyzeIndex; i++){
			int currentPredictedStep = i < _predictedVO.listSecurityRiskReturn.Count ? i : _predictedVO.listSecurityRiskReturn.Count - 1;
			int currentPredictorStep = i < _predictorVO.listSecurityRiskReturn.Count ? i : _predictorVO.listSecurityRiskReturn.Count - 1;

			// Each element is the predicted cumulative return minus the predictor cumulative
			// return at that step.
			_listDiffCumulativeReturn.Add(_predictedVO.listSecurityRiskReturn[currentPredictedStep].cumulativeReturn - _predictorVO.listSecurityRiskReturn[currentPredictorStep].cumulativeReturn);
		}
		_savedSigma = StatsCalculator.calculateSigma(_listDiffCumulativeReturn);
	}
	/// <summary>
	/// Example: predictor 0.05, predicted 0.02 and sigma 0.01 give (0.05 - 0.02) / 0.01 = 3.
	/// </summary>
	public float getSigmaVariance(float p_predictorReturn, float p_predictedReturn){
		float variance = 0;
		if(_savedSigma > 0){
			variance = (float)((p_predictorReturn-p_predictedReturn)/_savedSigma);
		}
		return variance;

	}

	private int getStepforDate(DateTime p_date){
		return _predictedVO.listSecurityRiskReturn.FindIndex(x=> x.asOfDate == p_date);
		
	}
}
