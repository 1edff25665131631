/*
 * Wraps a RegressionBox with a text label and a backdrop, and fades the whole group in and out.
 * The update methods regenerate the plot first and then format its statistics into the label, so
 * the text reads the fresh values. Show and Hide tween a single alpha starting from the backdrop's
 * current _Alpha, and SetAlpha pushes that value to the text, the backdrop shader and the box
 * together.
 */
using System.Collections.Generic;
using UnityEngine;
using Beltato.Optimization.Render;
using Albeza;
using Albeza.TweenService;
using TMPro;
using Beltato.Static;

namespace Beltato 
{
	public class RegressionInfoDrag : MonoBehaviour
	{
		public RegressionBox regressionBox;
		public TextMesh infoText;
		public Renderer backdropRenderer;
		
		private ITweenService _fadeTweenService;
		
		public void AInitialize()
		{
			// The tween service is created here, so Show and Hide need AInitialize first; the
			// group then starts invisible and inactive.
			_fadeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			
			regressionBox.AInitialize();
			
			SetAlpha( 0 );
			gameObject.SetActive( false );
		}
		
		public void UpdateInfoAndRegressionBoxOneEquity( List<float> p_listCumulativeReturn, float p_slope  )
		{
			regressionBox.GenerateScatterPlotOneAsset( p_listCumulativeReturn, p_slope );

			SetInfoTextForOneEQuity();
		}
		
		public void UpdateInfoAndRegressionBoxTwoEquities( List<float> p_listPredictedEquityReturns, List<float> p_listPredictorEquityReturns )
		{
			regressionBox.GenerateScatterPlotTwoAssets( p_listPredictedEquityReturns, p_listPredictorEquityReturns );

			SetInfoTextForTwoEquities();
		}
		
		private void SetInfoTextForOneEQuity()
		{
			// The one-asset text shows R² from R squared; the two-asset text shows R as the square
			// root of R², given the sign of the regression slope.
			infoText.text = "Slope = " + ( regressionBox.GetSlope() * 100 ).ToString( "N2" ) + "%" + "\n" + "R² = " + ( Mathf.Pow(regressionBox.GetR(), 2) * 100 ).ToString( "N2" ) + "%";
		}
		
		private void SetInfoTextForTwoEquities()
		{
			// For example, a slope of −0.4 with R² 0.25 displays "R = -0.50", and a sigma of
			// 0.0123 displays "Sigma = 1.23%".
			infoText.text = "R = " + ( Mathf.Sign( regressionBox.GetSlope() ) * Mathf.Sqrt( regressionBox.GetRSquared() ) ).ToString( "N2" ) + "\n" + "Sigma = " + ( regressionBox.GetSigma() * 100 ).ToString( "N2" ) + "%";
		}
		
		public void Show()
		{
			gameObject.SetActive( true );
			// Starting from the backdrop's current _Alpha lets a Show that interrupts a Hide
			// continue from the partly faded value.
			_fadeTweenService.StartNewTween( backdropRenderer.material.GetFloat( "_Alpha" ), 1, 0.3f, EaseType.CUBIC_IN, ( p_value ) => { SetAlpha( p_value ); }, null, TweenLoopType.NONE, UpdateTimeType.UPDATE );
		}
		
		public void Hide()
		{
			// The object is deactivated only in the completion callback, once the fade has reached
			// 0.
			_fadeTweenService.StartNewTween( backdropRenderer.material.GetFloat( "_Alpha" ), 0, 0.45f, EaseType.CUBIC_OUT, ( p_value ) => { SetAlpha( p_value ); }, () => { gameObject.SetActive( false ); }, TweenLoopType.NONE, UpdateTimeType.UPDATE );
		}
		
		private void SetAlpha( float p_value )
		{
			infoText.GetComponent<Renderer>().material.color = new Color( infoText.GetComponent<Renderer>().material.color.r, infoText.GetComponent<Renderer>().material.color.g, infoText.GetComponent<Renderer>().material.color.b, p_value );
			// Backdrop opacity is kept in the shader's _Alpha property, which Show and Hide read
			// back as their tween start.
			backdropRenderer.material.SetFloat( "_Alpha", p_value );
			regressionBox.SetAlpha( p_value );
		}

		public Color GetRegressionBoxColor()
		{
			return regressionBox.GetColor();
		}
	}
}
