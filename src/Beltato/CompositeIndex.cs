/*
 * Drives the on-screen object for one composite index. On initialization it tints the shape and
 * the symbol text according to the backend's current mode and fills the text from the data's code.
 * It also disables the text renderer, so the text stays unseen until an alpha above zero arrives.
 * The rendering overrides write card-scale, position and scale vectors into shader properties on
 * both the shape material and the symbol text's material, so the text tracks the shape. The
 * accessors cast the base class's stored data to CompositeIndexSerializedData, so the object must
 * be given that type.
 */
using System;
using UnityEngine;

/**
	* Controller for Composit Index object
	*/

namespace Beltato
{
	public class CompositeIndex : BusinessObject
	{	
		public TextMesh symbolText;

		/// <summary>
		/// The symbol text is filled from the data's code but left with its renderer disabled. A
		/// later SetAlpha or SetShapeRendererAlpha call with a value above zero is what makes it
		/// visible.
		/// </summary>
		public override void AInitialize (BusinessObjectSerializedData p_businessObjectData)
		{
            base.AInitialize(p_businessObjectData);
            
			InitializeColorsByMode();
			SetSymbolTextString(GetCompositeIndexData().code);
			symbolText.GetComponent<Renderer>().enabled = false;
		}

		private void InitializeColorsByMode()
		{
			Color color = Color.white;
			
			// Any mode other than the three listed keeps white. The tint replaces only RGB, and
			// each material keeps its current alpha, so a fade applied earlier survives the tint.
			switch(BeltatoBackend.instance.CurrentMode)
			{
				case ModeType.COMPETE:
					color = new Color(0.7333333f, 0.8156863f, 0.9176471f);
				break;
				case ModeType.SIMULATE:
					color = new Color(0.04705882f, 0.2588235f, 0.3019608f);
				break;
				case ModeType.LEARN:
					color = new Color(0, 0.4901961f, 0.6431373f);
				break;
			}
			
			shapeRenderer.material.color = new Color (color.r, color.g, color.b, shapeRenderer.material.color.a);
			symbolText.color = new Color (color.r, color.g, color.b, symbolText.color.a);
			Renderer symbolTextRenderer = symbolText.GetComponent<Renderer>();
			symbolTextRenderer.material.color = new Color (color.r, color.g, color.b, symbolTextRenderer.material.color.a);
		}

		/// <summary>
		/// Routed through SetShapeRendererAlpha so the symbol text fades together with the shape.
		/// </summary>
		public override void SetAlpha (float p_alpha)
		{
            SetShapeRendererAlpha(p_alpha);
		}

		public override void SetShapeRendererAlpha (float p_alpha)
		{
			SetSymbolTextAlpha(p_alpha);
			base.SetShapeRendererAlpha (p_alpha);
		}

		public override void UpdateGraphicsRendering (Vector3 p_cardLocalScale)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			UpdateGraphicsRenderingTransformLocalPosition();
		}

		public override void UpdateGraphicsRendering (Vector3 p_localPosition, Vector3 p_cardLocalScale)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
		}
		
		public override void UpdateGraphicsRenderingCardLocalScale (Vector3 p_cardLocalScale)
		{
			// The shape material and the base update are touched only when the new scale, with w
			// fixed at 1, differs from what the shape material already holds. The text material is
			// written on every call, so a text-only reset is still overwritten.
			if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1) != shapeRenderer.material.GetVector("_CardLocalScale"))
			{
				base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
				shapeRenderer.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
			}
			symbolText.GetComponent<Renderer>().material.SetVector ("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
		}
		
		public override void UpdateGraphicsRenderingTransformLocalPosition ()
		{
			base.UpdateGraphicsRenderingTransformLocalPosition();
			// The text position adds this object's local x and y to the text's own local offset,
			// but z comes from this object alone. For example, object (1,2,0.5) and text offset
			// (0.1,-0.2,0) give (1.1,1.8,0.5,1).
			symbolText.GetComponent<Renderer>().material.SetVector ("_TransformLocalPosition", new Vector4(this.transform.localPosition.x + symbolText.transform.localPosition.x, this.transform.localPosition.y + symbolText.transform.localPosition.y, this.transform.localPosition.z, 1));
			symbolText.GetComponent<Renderer>().material.SetVector ("_TransformLocalScale", new Vector4(symbolText.transform.localScale.x, symbolText.transform.localScale.y, symbolText.transform.localScale.z, 1));
		}
		
		public override void UpdateGraphicsRenderingTransformLocalPosition (Vector3 p_localPosition)
		{
			// The offset is added to the current local position for the base call and for the text
			// vector, and unlike the overload without arguments, z here also includes the offset's
			// z.
			base.UpdateGraphicsRenderingTransformLocalPosition(this.transform.localPosition + p_localPosition);
			symbolText.GetComponent<Renderer>().material.SetVector ("_TransformLocalPosition", new Vector4(this.transform.localPosition.x + symbolText.transform.localPosition.x + p_localPosition.x, this.transform.localPosition.y + symbolText.transform.localPosition.y + p_localPosition.y, this.transform.localPosition.z + p_localPosition.z, 1));
			symbolText.GetComponent<Renderer>().material.SetVector ("_TransformLocalScale", new Vector4(symbolText.transform.localScale.x, symbolText.transform.localScale.y, symbolText.transform.localScale.z, 1));
		}
		
		public override void ResetGraphicsRendering ()
		{
			base.ResetGraphicsRendering();
			// Only the symbol text's _CardLocalScale is set to 999 here. The next
			// UpdateGraphicsRenderingCardLocalScale call always rewrites it.
			symbolText.GetComponent<Renderer>().material.SetVector ("_CardLocalScale", new Vector4(999.0f, 999.0f, 999.0f, 1.0f));
		}
		
		/// <summary>
		/// This toggles the text's GameObject and is separate from the renderer flag that
		/// SetSymbolTextAlpha sets. The text shows only when both allow it.
		/// </summary>
		public override void ShowSymbolText ()
		{
			symbolText.gameObject.SetActive(true);
		}

		public override void HideSymbolText ()
		{
			symbolText.gameObject.SetActive(false);
		}
		
		public void SetSymbolTextString (String p_string)
		{
			symbolText.text = p_string;
		}

		public void SetSymbolTextAlpha (float p_alpha)
		{
			symbolText.GetComponent<Renderer>().material.color = new Color (symbolText.GetComponent<Renderer>().material.color.r, symbolText.GetComponent<Renderer>().material.color.g, symbolText.GetComponent<Renderer>().material.color.b, p_alpha);
			// An alpha of zero or below disables the renderer outright instead of drawing fully
			// transparent text.
			if(p_alpha > 0)
			{
				symbolText.GetComponent<Renderer>().enabled = true;
			}
			else
			{
				symbolText.GetComponent<Renderer>().enabled = false;
			}
		}
		
		public CompositeIndexSerializedData GetCompositeIndexData ()
		{
			return (CompositeIndexSerializedData)_businessObjectData;
		}
		
		public CompositeIndexVO GetCompositeIndexVO ()
		{
			return GetCompositeIndexData().compositeIndexVO;
		}

		/// <summary>
		/// x and y are fixed at 0.36, and only z follows the shape's current local scale.
		/// </summary>
		public Vector3 GetShapeSizeForSpatialTileForm ()
		{
			return new Vector3(0.36f, 0.36f, shapeRenderer.transform.localScale.z);
		}

		public void SetIsAvailable (bool p_isAvailable)
		{
			GetCompositeIndexData().isAvailable = p_isAvailable;
		}

		public bool GetIsAvailable ()
		{
			return GetCompositeIndexData().isAvailable;
		}

		/// <summary>
		/// The result starts from -0.002. The code NSDQ subtracts a further 0.001, giving -0.003,
		/// while DOW, NIFTY and any unlisted code stay at -0.002.
		/// </summary>
		public override float GetZOffset ()
		{
			float offset = 0;

			switch (GetCompositeIndexData().code)
			{
				case "DOW":
					offset = 0;
					break;
				case "NIFTY":
					offset = 0;
					break;
				case "NSDQ":
					offset = 0.001f;
					break;
			}

			return -0.002f - offset;
		}
		
	}
}
