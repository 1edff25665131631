/*
 * Sets up and draws a security shown as one shape with a symbol label. Data arrives either from
 * serialized data or from a pagination object, and both go through BasicInitialize.
 * BasicInitialize stores the identity fields, sizes the shape and picks the alpha material. An
 * alpha change swaps the shape between an opaque and an alpha material, deciding by comparing
 * shader names. Each swap carries the card scale and transform shader vectors over and reapplies
 * the stored equity colour, so that colour must be set before any material switch.
 */
using UnityEngine;

namespace Beltato
{
	public class SimplePredefinedSecurity : SimpleSecurity
	{
		//Class structures used on the security.
		[System.Serializable]
		public class EquityShapeMaterialStruct
		{
			/// <summary>
			/// Assigned at full alpha; its shader name tells whether the shape already uses it.
			/// </summary>
			public Material shapeMaterialOpaque;
			/// <summary>
			/// Assigned for alpha between zero and one, and at initialization.
			/// </summary>
			public Material shapeMaterialAlpha;
		}

		//Various serialized reference and data.
		public TextMesh symbolText;

		[SerializeField]
		protected EquityShapeMaterialStruct _equityShapeMaterial;

		//Private values
		protected Color _equityColor;
		/// <summary>
		/// True when the security belongs to a group; it is then drawn as a small point instead of
		/// at full size.
		/// </summary>
		protected bool _hasGroups;

		//Getters
		protected string _cusip;
		protected string _symbol;
		protected string _displaySymbol;

		protected MarketType _marketType;
		protected float _cardConversionScale;

		//Initializations
		public virtual void AInitializePredefined(PredefinedSecuritySerializedData p_data, float p_size, bool p_hasGroups, Color p_equityColor)
		{
			BasicInitialize(p_data.symbol, p_data.displaySymbol, p_data.cusip, p_size, p_hasGroups, p_equityColor, p_data.marketType);
		}

		public virtual void AInitializePredefined(PredefinedSecurityPaginationObject p_pageData, float p_size, bool p_hasGroups, Color p_equityColor)
		{
			BasicInitialize(p_pageData.symbol, p_pageData.displayedSymbol, p_pageData.cusip, p_size, p_hasGroups, p_equityColor, p_pageData.marketType);
		}

		protected virtual void BasicInitialize(string p_symbol, string p_displaySymbol, string p_cusip, float p_size, bool p_hasGroups, Color p_equityColor, MarketType p_marketType)
		{
			// Runs the base initialization with no arguments before any field here is set.
			base.AInitialize();

			_hasGroups = false;
			_symbol = p_symbol;
			_displaySymbol = p_displaySymbol;
			_equityColor = p_equityColor;
			_hasGroups = p_hasGroups;

			float size = p_size;

			// Marks the object as an equity; CopySimpleBusinessObject overwrites this afterwards
			// with the source object's type.
			_simpleBusinessObjectType = SimpleBusinessObjectType.EQUITY;

			_cusip = p_cusip;
			_marketType = p_marketType;

			// Hide position labels
			SetSymbolTextString(p_displaySymbol);
			// The label text is set but stays hidden until ShowSymbolText is called.
			HideSymbolText();
			SetSymbolTextColor(_equityColor);

			// If its part of a group, make it small
			if (_hasGroups)
			{
				// Group members become a fixed 0.1 by 0.1 point; p_size is not used on this path.
				SetShapeAsPoint();
			}
			else
			{
				// Square shape with side p_size; SetShapeSize replaces the z of 1 with 0.005.
				SetShapeSize(new Vector3(size, size, 1), false);
			}

			// Starts in the alpha material, which also applies _equityColor to the shape.
			InitializeShapeMaterial(false);
		}

		public override void CopySimpleBusinessObject(SimpleBusinessObject p_otherBO)
		{
			// The cast throws if the other object is not a SimplePredefinedSecurity.
			SimplePredefinedSecurity otherPredefinedBO = (SimplePredefinedSecurity)p_otherBO;

			// Rebuilds this object from the other one's state. The other's x scale becomes the
			// size, so a 0.1 point is copied as a 0.1 square when the other has no groups. The
			// other's current shape colour becomes the equity colour.
			BasicInitialize(otherPredefinedBO.GetSymbol(),
				otherPredefinedBO.GetDisplaySymbol(),
				otherPredefinedBO.GetCusip(),
				otherPredefinedBO.GetShapeRenderer().transform.localScale.x,
				otherPredefinedBO._hasGroups,
				otherPredefinedBO.GetShapeRenderer().material.color,
				otherPredefinedBO._marketType);

			_simpleBusinessObjectType = otherPredefinedBO._simpleBusinessObjectType;
		}


		/////////////////////////////////////////////////////////////////////////////

		//
		//
		//      Simple pass-through functions for SimpleSecurity
		//
		//


		public override void SetAlpha(float p_alpha)
		{
			base.SetAlpha(p_alpha);
			// Also switches the shape material to match the new alpha.
			SetShapeRendererAlpha(p_alpha);
		}


		protected virtual void SetShapeAsPoint()
		{
			Vector3 finalSize = new Vector3(.1f, .1f, 0.005f);

			shapeRenderer.transform.localScale = finalSize;
		}

		protected virtual void SetSymbolTextColor(Color p_color)
		{
			symbolText.GetComponent<Renderer>().material.color = p_color;
		}

		public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders = false)
		{
			Vector3 finalSize = new Vector3(p_shapeSize.x, p_shapeSize.y, 0.005f);

			shapeRenderer.transform.localScale = finalSize;

			// Places the label under the shape. For a shape height of 0.8 its y is -0.4 - 0.1 =
			// -0.5; x resets to 0 and z is kept.
			symbolText.transform.localPosition = new Vector3(0, (-shapeRenderer.transform.localScale.y / 2) - 0.1f, symbolText.transform.localPosition.z);
			// The label material receives the label's own local scale as its card scale.
			symbolText.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(symbolText.transform.localScale.x, symbolText.transform.localScale.y, symbolText.transform.localScale.z, 1));
		}

		public override void SetShapeRendererAlpha(float p_alpha)
		{
			// At alpha 0 neither branch runs, so the current material stays and only the base call
			// applies the alpha.
			if (p_alpha == 1.0f)
			{
				if (shapeRenderer.material.shader.name != _equityShapeMaterial.shapeMaterialOpaque.shader.name)
				{
					InitializeShapeMaterial(true);
				}
			}
			else if (p_alpha > 0.0f)
			{
				if (shapeRenderer.material.shader.name != _equityShapeMaterial.shapeMaterialAlpha.shader.name)
				{
					InitializeShapeMaterial(false);
				}
			}

			base.SetShapeRendererAlpha(p_alpha);
		}


		/////////////////////////////////////////////////////////////////////////////

		//
		//
		//      Specific methods for Predefined Security
		//
		//

		//Initializes the shape materials to be used in the current mode. p_opaqueMaterial indicates if the predefined is in its default (opaque) mode or if it is not. The replaced material's properties are copied so features that depend on them are not lost in the process.
		protected void InitializeShapeMaterial(bool p_opaqueMaterial)
		{
			// Kept so its shader vectors can be copied if the material is replaced.
			Material oldMaterial = shapeRenderer.GetComponent<Renderer>().material;

			if (p_opaqueMaterial)
			{
				if (oldMaterial.shader.name != _equityShapeMaterial.shapeMaterialOpaque.shader.name)
				{
					shapeRenderer.GetComponent<Renderer>().material = _equityShapeMaterial.shapeMaterialOpaque;
				}
			}
			else if (oldMaterial.shader.name != _equityShapeMaterial.shapeMaterialAlpha.shader.name)
			{
				shapeRenderer.GetComponent<Renderer>().material = _equityShapeMaterial.shapeMaterialAlpha;
			}

			// When a new material was assigned, the card scale and transform vectors are carried
			// over so the shape keeps its placement in the shader.
			if (shapeRenderer.material != oldMaterial) // only change material values before unlocking and if the material has changed
			{
				shapeRenderer.material.SetVector("_CardLocalScale", oldMaterial.GetVector("_CardLocalScale"));
				shapeRenderer.material.SetVector("_TransformLocalPosition", oldMaterial.GetVector("_TransformLocalPosition"));
				shapeRenderer.material.SetVector("_TransformLocalScale", oldMaterial.GetVector("_TransformLocalScale"));
			}

			// A replaced material brings its own colour, so the equity colour is reapplied on
			// every call.
			SetShapeColor(_equityColor);
		}


		public void SetSymbolTextString(string p_symbol)
		{
			symbolText.text = p_symbol;
		}

		public void ShowSymbolText()
		{
			symbolText.gameObject.SetActive(true);
		}

		public void HideSymbolText()
		{
			symbolText.gameObject.SetActive(false);
		}

		public void SetSymbolTextAlpha(float p_alpha)
		{
			var renderer = symbolText.GetComponent<Renderer>().material;
			// A material with a _Color property takes the alpha there; otherwise the alpha goes on
			// the TextMesh colour.
			if (renderer.HasProperty("_Color"))
			{
				var old = renderer.color;
				old.a = p_alpha;
				renderer.color = old;
			}
			else
			{
				var old = symbolText.color;
				old.a = p_alpha;
				symbolText.color = old;
			}
		}

		public void SetRelativeCardScale()
		{
		}

		public string GetSymbol()
		{
			return _symbol;
		}

		public string GetDisplaySymbol()
		{
			return _displaySymbol;
		}

		public Color GetEquityColor()
		{
			return _equityColor;
		}

		public string GetCusip()
		{
			return _cusip;
		}

		public bool GetIfHasGroups()
		{
			return _hasGroups;
		}

		public virtual void ChangeToPointSize(float p_pointSize)
		{
			// SetShapeSize replaces the z of 0 with 0.005.
			SetShapeSize(new Vector3(p_pointSize, p_pointSize, 0), false);
		}
	}
}
