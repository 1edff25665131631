/*
 * Builds a scatter-plot box for either one return series or a pair of series. It places the
 * preassigned star objects inside a local square spanning ±0.025, shows a trend line, and tints
 * the box and line by the fit's R². The one-asset path takes slope, intercept, R, R² and sigma
 * from DataManager's best fit and spreads points evenly along x. The two-asset path computes a
 * least-squares fit itself and plots predictor against predicted. Both paths store their
 * statistics in fields that the getters and UpdateBoxColor read afterwards, and AInitialize
 * assigns the box material and hides the line until a plot is generated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Static;

namespace Beltato
{
	public class RegressionBox : MonoBehaviour
	{
		public Material regressionBoxMaterial;
		/// <summary>
		/// Point markers indexed by sample. The array must hold at least as many entries as any
		/// list plotted. After each plot the first Count stars are active and the rest inactive,
		/// and SetAlpha relies on that.
		/// </summary>
		public GameObject[] stars;
		public GameObject model;
		/// <summary>
		/// Trend line. The two-asset path sets its two endpoints, while the one-asset path only
		/// enables and rotates it.
		/// </summary>
		public LineRenderer line;

		/// <summary>
		/// Running sums for the two-asset least-squares fit: Asset1 is the predicted series (y),
		/// Asset2 the predictor (x), and _sumRegressionValues accumulates x·y.
		/// </summary>
		private float _sumCumulativeReturnAsset1;
		private float _sumCumulativeReturnAsset1Sq;
		private float _sumCumulativeReturnAsset2;
		private float _sumCumulativeReturnAsset2Sq;
		private float _sumRegressionValues;
		private float _yMean;
		private float _slope;
		private float _intercept;
		private float _rSquared;
		private float _sumT;
		/// <summary>
		/// _totalSq and _resSq hold the current point's deviation from the mean and from the trend
		/// line; their squares are summed into _sumT and _sumE to form R².
		/// </summary>
		private float _totalSq; 
		private float _sumE;
		private float _resSq;
		/// <summary>
		/// Set only by the one-asset path, from the best fit's R.
		/// </summary>
		private float _r;
		/// <summary>
		/// One-asset path: the best fit's sigma. Two-asset path: the population standard deviation
		/// of the per-index differences, predicted minus predictor.
		/// </summary>
		private float _sigmaDiffCumulativeReturn;
	
		public void AInitialize()
		{
			GetComponent<Renderer>().material = regressionBoxMaterial;
			line.enabled = false;
		}

		public void GenerateScatterPlotOneAsset( List < float > p_listCumulativeReturn, float p_slope  )
		{
			// Clears every accumulator so totals from a previous plot cannot carry into this one.
			_sumCumulativeReturnAsset1 = 0;
			_sumCumulativeReturnAsset1Sq = 0;
			_sumCumulativeReturnAsset2 = 0;
			_sumCumulativeReturnAsset2Sq = 0;
			_sumRegressionValues = 0;
			_yMean = 0;
			_slope = 0;
			_intercept = 0;
			_rSquared = 0;
			_sumT = 0;
			_totalSq = 0;   
			_sumE = 0;
			_resSq = 0;

			float tempPredictedCumulativeReturn = 0;

			List< float > listPredictedEquityReturns = new List<float>();
			List< float > listPredictorEquityReturns = new List<float>();

			for ( int i = 0; i < p_listCumulativeReturn.Count; i++ )
			{
				listPredictorEquityReturns.Add( p_listCumulativeReturn[i] );
				_sumCumulativeReturnAsset1 += p_listCumulativeReturn[i];
			}

			// Here max and min set only the vertical scale, because the x axis is sample order.
			float max = AUtilities.GetMaxInList( listPredictorEquityReturns );
			float min = AUtilities.GetMinInList( listPredictorEquityReturns );
			// The plot spans local −0.025 to +0.025, so |x − y| = 0.05 is its full height.
			Vector2 scatterPlotRange = new Vector2(0.025f, -0.025f);

		
			 StatsCalculator.BestFit bestFit = DataManager.instance.getBestFitforReturn( listPredictorEquityReturns );
			_sigmaDiffCumulativeReturn = bestFit.sigma;
			_slope = bestFit.slope;
			_intercept = bestFit.intercept;
			_rSquared = bestFit.rSquare;
			_r = bestFit.R;
			
					

			for ( int i = 0; i < p_listCumulativeReturn.Count; i++ )
			{
				tempPredictedCumulativeReturn = p_listCumulativeReturn[i];
				listPredictedEquityReturns.Add( tempPredictedCumulativeReturn * _slope + _intercept );
			}

		

			float tempX = 0.0265f;
			// Points are spaced evenly across 0.047 units, stepping right to left from 0.0265.
			// With 4 samples the interval is 0.01175 and stars land at x = 0.01475, 0.003,
			// −0.00875 and −0.0205.
			float xInterval = 0.047f / p_listCumulativeReturn.Count;

			for ( int i = 0; i < p_listCumulativeReturn.Count; i++ )
			{
				tempPredictedCumulativeReturn = p_listCumulativeReturn[i];
				// Maps min to −0.025 and max to +0.025. For example, with min 0.1, max 0.3 and
				// value 0.2, the result is 0.5 × 0.05 − 0.025 = 0.
				float posYValue = ( ( ( tempPredictedCumulativeReturn - min ) / (  Mathf.Abs( max - min  )) ) * Mathf.Abs( scatterPlotRange.x - scatterPlotRange.y ) ) - scatterPlotRange.x;

				tempX -= xInterval;
				stars[i].transform.localPosition = new Vector3( tempX, posYValue, stars[i].transform.localPosition.z );
				stars[i].SetActive( true );
			}

			// Hiding the unused stars keeps the active ones a prefix of the array.
			for ( int i = p_listCumulativeReturn.Count; i < stars.Length; i++ )
			{
				stars[i].SetActive( false );
			}

			line.enabled = true;
			// The tilt comes from the caller's p_slope, not the fitted _slope. A scaled slope of 1
			// gives atan(1) = 45°, applied as the Z angle beside a fixed X/Y tilt of 354/12.
			float ang = Mathf.Atan(p_slope * StatsCalculator.slopeGraphicMultiplier) * Mathf.Rad2Deg;
			
			
			Quaternion rotation = Quaternion.Euler(new Vector3(354,12,ang));
			line.gameObject.transform.rotation = rotation;

			UpdateBoxColor();
		}
		
		
		public void GenerateScatterPlotTwoAssets( List<float> p_listPredictedEquityReturns, List<float> p_listPredictorEquityReturns  )
		{
			// Both lists are read at the same indices up to n, the predicted count, so the
			// predictor list must be at least that long.
			int n = p_listPredictedEquityReturns.Count;
			
			List<float> listTrendEquityReturns = new List<float>();
			
			float tempPredictedCumulativeReturn = 0;
			float tempPredictorCumulativeReturn = 0;

			_sumCumulativeReturnAsset1 = 0;
			_sumCumulativeReturnAsset1Sq = 0;
			_sumCumulativeReturnAsset2 = 0;
			_sumCumulativeReturnAsset2Sq = 0;
			_sumRegressionValues = 0;
			_yMean = 0;
			_slope = 0;
			_intercept = 0;
			_rSquared = 0;
			_sumT = 0;
			_totalSq = 0;   
			_sumE = 0;
			_resSq = 0;

			List<float> listPredictedEquityReturns = new List<float>();
			List<float> listSimulatedEquityReturns = new List<float>();

			for ( int i = 0; i < p_listPredictedEquityReturns.Count; i++ )
			{
				listPredictedEquityReturns.Add( p_listPredictedEquityReturns[i] );
			}

			List<float> listPredictorEquityReturns = new List<float>();

			for ( int i = 0; i < p_listPredictorEquityReturns.Count; i++ )
			{
				listPredictorEquityReturns.Add( p_listPredictorEquityReturns[i] );
			}

			float maxY = AUtilities.GetMaxInList( listPredictedEquityReturns );
			float minY = AUtilities.GetMinInList( listPredictedEquityReturns );
			float maxX = AUtilities.GetMaxInList( listPredictorEquityReturns );
			float minX = AUtilities.GetMinInList( listPredictorEquityReturns );

			// One shared min and max scale both axes, so x and y use the same units and the drawn
			// trend line follows the fitted slope.
			float max = maxY > maxX ? maxY : maxX;
			float min = minY < minX ? minY : minX;

			Vector2 scatterPlotRange = new Vector2(0.025f, -0.025f);
			Vector2 minX_position = Vector2.zero;
			Vector2 maxX_position = Vector2.zero;

			for ( int i = 0; i < n; i++ )
			{
				tempPredictedCumulativeReturn = p_listPredictedEquityReturns[i];
				tempPredictorCumulativeReturn = p_listPredictorEquityReturns[i];

				_sumCumulativeReturnAsset1 += tempPredictedCumulativeReturn;
				_sumCumulativeReturnAsset1Sq += tempPredictedCumulativeReturn * tempPredictedCumulativeReturn;
				_sumCumulativeReturnAsset2 += tempPredictorCumulativeReturn;
				_sumCumulativeReturnAsset2Sq += tempPredictorCumulativeReturn * tempPredictorCumulativeReturn;
				_sumRegressionValues += tempPredictedCumulativeReturn * tempPredictorCumulativeReturn;

				// Per-index spread between the two series, used afterwards for sigma.
				listSimulatedEquityReturns.Add( tempPredictedCumulativeReturn - tempPredictorCumulativeReturn );
			}

			tempPredictedCumulativeReturn = 0;
			tempPredictorCumulativeReturn =0;

			_yMean = _sumCumulativeReturnAsset1 / n;
			// Least squares of predicted on predictor: slope = (nΣxy − ΣxΣy)/(nΣx² − (Σx)²) and
			// intercept = (Σy − slope·Σx)/n. For x = 1,2,3 and y = 2,4,6 this gives slope (84 −
			// 72)/(42 − 36) = 2 and intercept (12 − 12)/3 = 0.
			_slope = ( n * _sumRegressionValues - _sumCumulativeReturnAsset2 * _sumCumulativeReturnAsset1 ) / ( ( n * _sumCumulativeReturnAsset2Sq ) - ( _sumCumulativeReturnAsset2 * _sumCumulativeReturnAsset2) );
			_intercept = ( ( _sumCumulativeReturnAsset1 - ( _slope * _sumCumulativeReturnAsset2 ) ) / n );

			for ( int i = 0; i < n; i++ )
			{
				tempPredictedCumulativeReturn = p_listPredictedEquityReturns[i];
				tempPredictorCumulativeReturn = p_listPredictorEquityReturns[i];
				
				listTrendEquityReturns.Add( tempPredictorCumulativeReturn * _slope + _intercept );

				_totalSq =  tempPredictedCumulativeReturn - _yMean;
				_sumT += _totalSq * _totalSq;
				_resSq = tempPredictedCumulativeReturn - listTrendEquityReturns[i];
				_sumE += _resSq * _resSq;
			}

			tempPredictedCumulativeReturn = 0;
			tempPredictorCumulativeReturn = 0;

			// R² = 1 − SSE/SST, so a perfect fit gives SSE = 0 and R² = 1.
			_rSquared = 1 - ( _sumE / _sumT );

			for ( int i = 0; i < n; i++ )
			{
				tempPredictedCumulativeReturn = p_listPredictedEquityReturns[i];
				float posYValue = ( ( ( tempPredictedCumulativeReturn - min ) / (  Mathf.Abs( max - min  )) ) * Mathf.Abs( scatterPlotRange.x - scatterPlotRange.y ) ) - scatterPlotRange.x;

				tempPredictorCumulativeReturn = p_listPredictorEquityReturns[i];
				float posXValue = ( ( ( tempPredictorCumulativeReturn - min ) / (  Mathf.Abs( max - min  )) ) * Mathf.Abs( scatterPlotRange.x - scatterPlotRange.y ) ) - scatterPlotRange.x;
				
				
				
				// The trend-line endpoints are the fitted values at the smallest and largest
				// predictor; when values tie, the last matching index wins.
				if( minX == tempPredictorCumulativeReturn )
				{
					float  trendPredictedReturnY =  ( ( listTrendEquityReturns[i] - min ) / (  Mathf.Abs( max - min  )) ) * Mathf.Abs( scatterPlotRange.x - scatterPlotRange.y ) - scatterPlotRange.x;
					minX_position = new Vector2( posXValue, trendPredictedReturnY );
				}

				if( maxX == tempPredictorCumulativeReturn )
				{
					float  trendPredictedReturnY2 =  ( ( listTrendEquityReturns[i] - min ) / (  Mathf.Abs( max - min  )) ) * Mathf.Abs( scatterPlotRange.x - scatterPlotRange.y ) - scatterPlotRange.x;
					maxX_position = new Vector2( posXValue, trendPredictedReturnY2 );
				}
				
				
				
				stars[i].transform.localPosition = new Vector3( posXValue, posYValue, stars[i].transform.localPosition.z );
				stars[i].SetActive( true );
			}

			for ( int i = n; i < stars.Length; i++ )
			{
				stars[i].SetActive( false );
			}
			
			
			calculateSigmaDiffCumulativeReturn( listSimulatedEquityReturns );
			
			GenerateTrendLine( minX_position, maxX_position );

			UpdateBoxColor();
		}
		
		
		/// <summary>
		/// Population standard deviation, dividing by Count rather than Count − 1. For differences
		/// 1 and 3 the mean is 2, the squared deviations sum to 2, and sigma = √(2/2) = 1.
		/// </summary>
		private void calculateSigmaDiffCumulativeReturn( List<float> p_diffCumulativeReturn )
		{
			float mean = 0;
			float sum = 0;
			float tempSum = 0;
			
			for ( int i = 0; i < p_diffCumulativeReturn.Count; i++ )
			{
				sum += p_diffCumulativeReturn[i];
			}
			
			mean = sum / p_diffCumulativeReturn.Count;
			
			for ( int i = 0; i < p_diffCumulativeReturn.Count; i++ )
			{
				tempSum = tempSum + ( p_diffCumulativeReturn[i] - mean ) * ( p_diffCumulativeReturn[i] - mean );
			}
			
			_sigmaDiffCumulativeReturn = Mathf.Sqrt( tempSum / p_diffCumulativeReturn.Count );
		}
		
		//Trend line
		private void  GenerateTrendLine( Vector2 p_firstPos, Vector2 p_lastPos )
		{
			line.enabled = true;
		
			line.positionCount = 2;
			line.startWidth = 0.03f;
			line.endWidth = 0.03f;

			// Both ends take the first star's z so the line sits in the stars' depth plane, which
			// needs at least one star.
			line.SetPosition( 0, new Vector3( p_firstPos.x, p_firstPos.y, stars[0].transform.localPosition.z ) );
			line.SetPosition( 1, new Vector3( p_lastPos.x, p_lastPos.y, stars[0].transform.localPosition.z ) );
		}
		
		public void UpdateBoxColor()
		{
			// The colour runs red, then yellow, then green as R² rises. Below 0.5, red stays 0.78
			// and green ramps as R² × 1.56 (R² 0.25 gives 0.39). Above 0.5, green stays 0.78 and
			// red falls as 0.78/R² − 0.78 (R² 0.6 gives 0.52, R² 1 gives 0).
			float r = _rSquared > 0.5f ? 0.78f / _rSquared - 0.78f : 0.78f;
			float g = _rSquared < 0.5f ? _rSquared * 0.78f / 0.5f : 0.78f;

			// The material's current alpha is kept, so recolouring does not undo a fade.
			GetComponent<Renderer>().material.color = new Color( r, g, 0, GetComponent<Renderer>().material.color.a );
			line.material.color = new Color( r, g, 0, GetComponent<Renderer>().material.color.a );
		}
		
		
		
		public void SetAlpha( float p_alpha )
		{
			GetComponent<Renderer>().material.color = new Color( GetComponent<Renderer>().material.color.r, GetComponent<Renderer>().material.color.g, GetComponent<Renderer>().material.color.b, p_alpha );
			model.GetComponent<Renderer>().material.color = new Color( model.GetComponent<Renderer>().material.color.r, model.GetComponent<Renderer>().material.color.g, model.GetComponent<Renderer>().material.color.b, p_alpha);
			// The line takes the model's RGB, read after the model's alpha was set, together with
			// the new alpha.
			line.material.color = new Color(model.GetComponent<Renderer>().material.color.r, model.GetComponent<Renderer>().material.color.g, model.GetComponent<Renderer>().material.color.b, p_alpha);
			
			for ( int i = 0; i < stars.Length; i++ )
			{
				// Stops at the first inactive star, relying on the Generate methods leaving the
				// active stars as a prefix.
				if ( stars[i].gameObject.activeSelf == false )
				{
					break;
				}
				
				stars[i].GetComponent<Renderer>().material.color = new Color( stars[i].GetComponent<Renderer>().material.color.r, stars[i].GetComponent<Renderer>().material.color.g, stars[i].GetComponent<Renderer>().material.color.b, p_alpha );
			}
		}
		
		
		public float GetRSquared()
		{
			return _rSquared;
		}
		
		public float GetSlope()
		{
			return _slope;
		}
		
		public float GetSigma()
		{
			return _sigmaDiffCumulativeReturn;
		}
		
		public float GetR()
		{
			return _r;
		}

		public Color GetColor()
		{
			return GetComponent<Renderer>().material.color;
		}
	}
	
		
}
