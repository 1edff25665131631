/*
 * Draws a slope marker as a line from -0.5 to 0.5 on local x, rotated about z and colored by
 * correlation. Show and Hide tween the alpha from its current value over 0.4 seconds through
 * SetAlpha, which turns the renderer off at zero. Hide then invokes its callback. AInitialize must
 * run first, because it creates the tween service and line handler that every other member uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza.TweenService;

using Beltato.Optimization.Render;

namespace Beltato
{
	public class SlopeGraphicComplement : EquityGraphicComplement
	{
		private LineRendererHandler _lineRenderer;
		
		private ITweenService _showHideTweenService;
		
		#region Overriden methods

		public override void AInitialize(float p_startingAlpha, params object[] p_graphicComponentArgs)
		{
			_showHideTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			
			// Arguments arrive boxed as double. Index 0 is the slope, scaled by the stats
			// multiplier, and index 1 is the correlation; unboxing them straight to float would
			// throw.
			float sres = (float)(double)p_graphicComponentArgs[0] * StatsCalculator.slopeGraphicMultiplier;
			float corr = (float)(double)p_graphicComponentArgs[1];
			InitializeLineRenderer();

			List<Vector3> positions = new List<Vector3>();
			positions.Add(new Vector3(-0.5f, 0.0f, 0.0f));
			positions.Add(new Vector3(0.5f, 0.0f, 0.0f));
			Color color = GetColorForCorrelation(corr);
			
			_lineRenderer.SetVertexCount(2);
			for (int i = 0; i < positions.Count; i++) 
			{
				_lineRenderer.SetPosition(i, positions[i]);
			}
			_lineRenderer.SetColors(color, color);
			GetComponent<Renderer>().material.color = color;
			_lineRenderer.SetWidth(0.03f, 0.03f);
			
			// Atan gives radians and the factor converts them to degrees. For example, a scaled
			// slope of 1 gives 45 degrees.
			float angle = (Mathf.Atan(sres) * 180) / Mathf.PI;
			transform.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
			
			SetAlpha(p_startingAlpha);
		}

		public override void UpdateGraphicComponent(params object[] p_graphicComponentArgs)
		{
			List<Vector3> positions = new List<Vector3>(2);
			positions.Add(new Vector3(-0.5f, 0.0f, 0.0f));
			positions.Add(new Vector3(0.5f, 0.0f, 0.0f));
			Color color = GetColorForCorrelation((float)p_graphicComponentArgs[1]);
			_lineRenderer.SetColors(color, color);
			GetComponent<Renderer>().material.color = color;
			
			// Index 0 is used as a fraction of a full turn here. For example, 0.25 gives 90
			// degrees.
			transform.localEulerAngles = new Vector3(0.0f, 0.0f, (float)(double)p_graphicComponentArgs[0] * 360);
		}

		public override void Show()
		{
			// Starts from the line's current alpha, so a fade begun midway continues from where it
			// is.
			_showHideTweenService.StartNewTween(
				p_startValue: _lineRenderer.colorStart.a, 
				p_endValue: 1.0f,
				p_duration: 0.4f,
				p_easeType: EaseType.LINEAR, 
				p_callbackUpdate: (float p_value) => SetAlpha(p_value),
				p_callbackFinish: null
			);
		}

		public override void Hide(Action p_callbackHideGraphicComplement)
		{
			_showHideTweenService.StartNewTween(
				p_startValue: _lineRenderer.colorStart.a, 
				p_endValue: 0.0f,
				p_duration: 0.4f,
				p_easeType: EaseType.LINEAR, 
				p_callbackUpdate: (float p_value) => SetAlpha(p_value),
				p_callbackFinish: () =>
				{
					// The callback is optional and runs only when the fade-out finishes.
					if (p_callbackHideGraphicComplement != null)
						p_callbackHideGraphicComplement();
				}
			);
		}

		public override void SetAlpha(float p_alpha)
		{
			// Keeps the start color's RGB and replaces only alpha, on both the line and the
			// material.
			Color newColor = new Color(_lineRenderer.colorStart.r, _lineRenderer.colorStart.g,
				_lineRenderer.colorStart.b, p_alpha);
			_lineRenderer.SetColors(newColor, newColor);
			GetComponent<Renderer>().material.color = newColor;
			
			if (p_alpha > 0)
				GetComponent<Renderer>().enabled = true;
			else
				GetComponent<Renderer>().enabled = false;
		}
		
		#endregion
		
		#region Public mmethods

		public override Card.EquityGraphicComplementType GetEquityGraphicComplementType()
		{
			return Card.EquityGraphicComplementType.SLOPE;
		}

		public LineRenderer GetLineRenderer()
		{
			return _lineRenderer.GetRenderer();
		}
		
		#endregion
		
		#region Private methods

		private void InitializeLineRenderer()
		{
			_lineRenderer = GetComponent<LineRendererHandler>();
			_lineRenderer.AInitialize();
		}

		public Color GetColorForCorrelation(float p_correlation)
		{
			// Below 0.5, red is 0.78 and green rises linearly from 0. Above 0.5, green is 0.78 and
			// red is 0.78/c - 0.78. For example, c = 0.25 gives (0.78, 0.39), and c = 1 gives (0,
			// 0.78). The material's current alpha is kept.
			float g = p_correlation > 0.5 ? 0.78f / p_correlation - 0.78f : 0.78f;
			float r = p_correlation < 0.5 ? p_correlation * 0.78f / 0.5f : 0.78f;
			return new Color(g, r, 0, GetComponent<Renderer>().material.color.a);
		}
		
		#endregion
		
	}
}
