/*
 * Renders a security as a shape with a return-percentage text above it and a symbol text below it.
 * It drives both texts through their material properties. Alpha changes flow from SetAlpha and the
 * visual intensity type to the shape and both texts, scaled by per-text multipliers. While an
 * override alpha is set, those paths stop changing the alpha. Card scale and transform position
 * are pushed to the shape and text materials as shader vectors, scale before position. The nested
 * enums define the market cap and security type names that the serialized data parses from text.
 */
using UnityEngine;
using System;
using Beltato.Analytics;

namespace Beltato
{
	/// <summary>
	/// All Security classes requiring graphical rendering inherit from this class.
	/// </summary>
	public abstract class Security : BusinessObject
	{
		/// <summary>
		/// Shown above the shape with the current step's rounded return, e.g. "12%".
		/// </summary>
		public TextMesh returnText;
		public TextMesh symbolText;

		#region Local Variables
		/// <summary>
		/// Holds the last rounded percentage shown so the text is rebuilt only when it changes. It
		/// starts at 0, so a first step that rounds to 0% leaves the text as it was.
		/// </summary>
		private Int32 _lastReturnText;
		
		/// <summary>
		/// While true, SetAlpha leaves the texts alone and a change of visual intensity does not
		/// reset the shape alpha.
		/// </summary>
		private Boolean _isAlphaOverriden;
		#endregion

		public override void AInitialize(BusinessObjectSerializedData p_businessObjectData)
		{
			base.AInitialize(p_businessObjectData);

			// Both text renderers start hidden; the alpha setters enable them once a positive
			// alpha is applied.
			this.returnText.GetComponent<Renderer>().enabled = false;
			this.symbolText.GetComponent<Renderer>().enabled = false;
		}

		public void SetVisualIntensityType(VisualIntensityType p_visualIntensityType)
		{
			// An unchanged intensity type returns early, so the shape alpha is not reset to 1.
			if(this.GetSecurityData().visualIntensityType == p_visualIntensityType)
			{
				return;
			}

			this.GetSecurityData().SetVisualIntensityType(p_visualIntensityType);

			if(!this._isAlphaOverriden)
			{
				this.SetShapeRendererAlpha(1.0f);
			}
		}

		public VisualIntensityType GetVisualIntensityType()
		{
			return this.GetSecurityData().visualIntensityType;
		}

		/// <summary>
		/// Reads the alpha back from the shape material: the _Color alpha if present, else the
		/// _Alpha float, else 1. The arguments are ignored.
		/// </summary>
		public override Single GetShapeRendererAlpha(params object[] p_args)
		{
			Single t_currentAlpha = 1.0f;

			if (this.shapeRenderer.material.HasProperty("_Color"))
			{
				return this.shapeRenderer.material.color.a;
			}
			else if (this.shapeRenderer.material.HasProperty("_Alpha"))
			{
				return this.shapeRenderer.material.GetFloat("_Alpha");
			}

			return t_currentAlpha;
		}

		/// <summary>
		/// SEMI_TRANSPARENT halves the alpha, e.g. 0.8 becomes 0.4; every other type returns it
		/// unchanged.
		/// </summary>
		protected Single GetAlphaForCurrentVisualIntensityType(Single p_alpha)
		{

			switch (this.GetSecurityData().visualIntensityType)
			{
				default:
					return p_alpha;
				case VisualIntensityType.SEMI_TRANSPARENT:
					return p_alpha / 2;
			}
		}

		public Single GetAdjustedCurrentAlphaForCurrentVisualIntensityType()
		{
			return this.GetAdjustedCurrentAlphaForCurrentVisualIntensityType(this.GetShapeRendererAlpha());
		}

		/// <summary>
		/// Inverse of the halving above: SEMI_TRANSPARENT doubles, e.g. 0.4 back to 0.8, to recover
		/// the alpha before intensity was applied.
		/// </summary>
		protected Single GetAdjustedCurrentAlphaForCurrentVisualIntensityType(Single p_alpha)
		{

			switch (this.GetSecurityData().visualIntensityType)
			{
				default:
					return p_alpha;
				case VisualIntensityType.SEMI_TRANSPARENT:
					return p_alpha * 2;
			}
		}

		public void SetOverridenAlpha(Single p_alpha)
		{
			this._isAlphaOverriden = true;

			this.SetShapeRendererAlpha(p_alpha);			
		}  
		/// <summary>
		/// Clears the flag and re-applies the alpha currently stored on the material, reading it
		/// back rather than keeping a saved value.
		/// </summary>
		public void RemoveOverridenAlpha()
		{
			this._isAlphaOverriden = false;

			this.SetShapeRendererAlpha(this.GetShapeRendererAlpha());
		}

		#region Text MethodsgetStockColor
		public override void SetAlpha(Single p_alpha)
		{
			base.SetAlpha(p_alpha);
			
			if(!this._isAlphaOverriden)
			{
				// Each text gets the overall alpha times its own multiplier, e.g. 0.5 times 0.8
				// gives 0.4.
				this.SetSymbolTextAlpha(p_alpha * this._tickerTextAlpha);
				this.SetReturnTextAlpha(p_alpha * this._percentageTextAlpha);
			}
		}
		#endregion

		#region MaterialsMethods
		public override void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
		{
			this.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			this.UpdateGraphicsRenderingTransformLocalPosition();
		}

		public override void UpdateGraphicsRendering(Vector3 p_localPosition, Vector3 p_cardLocalScale)
		{
			this.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			this.UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
		}
		#endregion

		#region CardLocalScale
		/// <summary>
		/// The scale is compared as a Vector4 with w of 1 against the shape material's current
		/// value. When it is unchanged, the base and both text materials are skipped.
		/// </summary>
		public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
		{
			if(new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1.0f) != this.shapeRenderer.material.GetVector("_CardLocalScale"))
			{				
				base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);

				this.returnText.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1.0f));
				this.symbolText.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1.0f));
			}
		}
		#endregion

		#region Transform Position - TextMesh
		public override void UpdateGraphicsRenderingTransformLocalPosition()
		{
			base.UpdateGraphicsRenderingTransformLocalPosition();

			//Text Mesh updates
			this.returnText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(this.transform.localPosition.x + this.returnText.transform.localPosition.x, this.transform.localPosition.y + this.returnText.transform.localPosition.y, this.transform.localPosition.z, 1.0f));
			this.returnText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(this.returnText.transform.localScale.x, this.returnText.transform.localScale.y, this.returnText.transform.localScale.z, 1.0f));
			
			this.symbolText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(this.transform.localPosition.x + this.symbolText.transform.localPosition.x, this.transform.localPosition.y + this.symbolText.transform.localPosition.y, this.transform.localPosition.z, 1.0f));
			this.symbolText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(this.symbolText.transform.localScale.x, this.symbolText.transform.localScale.y, this.symbolText.transform.localScale.z, 1.0f));
		}

		public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
		{
			base.UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);

			//Text Mesh updates
			this.returnText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(this.transform.localPosition.x + this.returnText.transform.localPosition.x + p_localPosition.x, this.transform.localPosition.y + this.returnText.transform.localPosition.y + p_localPosition.y, this.transform.localPosition.z + p_localPosition.z, 1.0f));
			this.returnText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(this.returnText.transform.localScale.x, this.returnText.transform.localScale.y, this.returnText.transform.localScale.z, 1.0f));
			
			this.symbolText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(this.transform.localPosition.x + this.symbolText.transform.localPosition.x + p_localPosition.x, this.transform.localPosition.y + this.symbolText.transform.localPosition.y + p_localPosition.y, this.transform.localPosition.z + p_localPosition.z, 1.0f));
			this.symbolText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(this.symbolText.transform.localScale.x, this.symbolText.transform.localScale.y, this.symbolText.transform.localScale.z, 1.0f));
		}
		#endregion

		#region Asset Return Text
		public virtual void ShowReturnText(Int32 p_step)
		{
			this.ChangeReturnTextByStep(p_step);
			this.returnText.gameObject.SetActive(true);
		}

		public override void HideReturnText()
		{
			this.returnText.gameObject.SetActive(false);
		}

		/// <summary>
		/// Steps outside the return list are ignored. The percentage is the return times 100,
		/// rounded, so 0.1234 shows "12%". The shared StringBuilder is emptied by setting its
		/// length to 0 rather than allocating a new one.
		/// </summary>
		public void ChangeReturnTextByStep(Int32 p_step)
		{
			SecuritySerializedData t_securityData = this.GetSecurityData ();

			if (p_step >= 0 && p_step < t_securityData.listReturn.Count && this._lastReturnText != Mathf.RoundToInt (t_securityData.listReturn [p_step] * 100))
			{
				this._stringText.Length = 0;
				this._stringText.Append(Mathf.RoundToInt (t_securityData.listReturn [p_step] * 100)).Append("%");

				this._lastReturnText = Mathf.RoundToInt (t_securityData.listReturn [p_step] * 100);
				this.returnText.text = this._stringText.ToString();
			}
		}

		public void SetReturnTextAlpha(Single p_alpha)
		{
			// Keeps the material's colour channels and replaces only the alpha; a zero or negative
			// alpha disables the renderer so the text is not drawn at all.
			this.returnText.GetComponent<Renderer>().material.color = new Color(this.returnText.GetComponent<Renderer>().material.color.r, this.returnText.GetComponent<Renderer>().material.color.g, this.returnText.GetComponent<Renderer>().material.color.b, p_alpha);

			if(p_alpha <= 0)
			{
				this.returnText.GetComponent<Renderer>().enabled = false;
			}
			else
			{
				this.returnText.GetComponent<Renderer>().enabled = true;
			}
		}

		public override void ChangePercentageTextByStep(Int32 p_step)
		{
			this.ChangeReturnTextByStep(p_step);
		}

		public override void SetPercentageTextAlpha(Single p_alpha)
		{
			base.SetPercentageTextAlpha(p_alpha);
			// The incoming alpha is scaled by the percentage-text multiplier, as in SetAlpha.
			this.SetReturnTextAlpha(p_alpha * this._percentageTextAlpha);
		}
		#endregion

		#region Asset Symbol Text
		public override void ShowSymbolText()
		{
			this.symbolText.gameObject.SetActive(true);
		}

		public override void HideSymbolText()
		{
			//Newer version
			this.symbolText.gameObject.SetActive(false);
		}

		public void SetSymbolTextString(string p_string)
		{
			this.symbolText.text = p_string;
		}

		public void SetSymbolTextAlpha(Single p_alpha)
		{
			// Same rule as the return text: the colour is kept, the alpha is replaced, and the
			// renderer is off at zero or below.
			this.symbolText.GetComponent<Renderer>().material.color = new Color(this.symbolText.GetComponent<Renderer>().material.color.r, this.symbolText.GetComponent<Renderer>().material.color.g, this.symbolText.GetComponent<Renderer>().material.color.b, p_alpha);

			if(p_alpha <= 0)
			{
				this.symbolText.GetComponent<Renderer>().enabled = false;
			}
			else
			{
				this.symbolText.GetComponent<Renderer>().enabled = true;
			}
		}

		public override void SetTickerTextAlpha(Single p_alpha)
		{
			base.SetTickerTextAlpha(p_alpha);
			this.SetSymbolTextAlpha(p_alpha * this._tickerTextAlpha);
		}
		#endregion

		#region Text Position
		/// <summary>
		/// Places the symbol half the shape's height plus 0.1 below centre and the return text the
		/// same distance above. A shape height of 1 gives y of -0.6 and 0.6. Each text keeps its
		/// own z.
		/// </summary>
		protected virtual void UpdateTextsPositions()
		{
			this.symbolText.transform.localPosition = new Vector3 (0.0f, -(this.shapeRenderer.transform.localScale.y/2) - 0.1f, this.symbolText.transform.localPosition.z);
			this.returnText.transform.localPosition = new Vector3 (0.0f, (this.shapeRenderer.transform.localScale.y/2) + 0.1f, this.returnText.transform.localPosition.z);
		}
		#endregion

		#region Security info util functions
		public Color GetSecurityColor()
		{
			return this.GetSecurityData().securityColor;
		}

		public SecuritySerializedData GetSecurityData()
		{
			// Assumes the business object data is a SecuritySerializedData; any other type makes
			// this cast throw.
			return (SecuritySerializedData)this._businessObjectData;
		}

		public Beltato.Backend.VO.SecurityVO GetSecurityVO()
		{
			return this.GetSecurityData()._securityVO;
		}

		public virtual SecurityType GetSecurityType()
		{
			return this.GetSecurityData().securityType;
		}
		#endregion

		protected override void SendAnalyticsEvent()
		{
			// No event is sent until data has been assigned.
			if(this._businessObjectData != null)
			{
				AnalyticsManager.SecuritySelectedEvent(((SecuritySerializedData)this._businessObjectData).securityType.ToString());
			}
		}

		#region Internal Enums
		/// <summary>
		/// ParseMarketCapType matches these names exactly and falls back to SMALL.
		/// </summary>
		public enum MarketCapType
		{
			SMALL = 0,
			MID = 1,
			LARGE = 2
		}

		/// <summary>
		/// EQUITY is 0, the enum default, which is the value a failed parse of a type name leaves
		/// behind.
		/// </summary>
		public enum SecurityType
		{
			EQUITY = 0,
			BOND = 1,
			COMMODITY = 2,
			ETF = 3,
			SECURITY_GROUP = 4,
			MUTUAL_FUNDS = 5,
			SECURITY = 6,
			PREDEFINED = 7,
			CRYPTOCURRENCY = 8
		}
		#endregion
	}
}
