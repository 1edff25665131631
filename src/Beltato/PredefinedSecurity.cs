/*
 * Drives a predefined security's shape on a card. It swaps the shape between opaque and alpha
 * materials as the effective alpha crosses 1, carrying shader vectors and color across each swap.
 * It also keeps the box collider sized to the shape and feeds card scale and position into the
 * material. While a size override is active, SetShapeSize does nothing. AInitialize must run
 * first, because it caches the colliders and the color that later swaps reapply.
 */
using System;
using UnityEngine;

using Beltato.Backend.VO;
using Beltato.Optimization.Render;

namespace Beltato
{
	public class PredefinedSecurity : Security
	{
		#region Structs

		[Serializable]
		public class EquityShapeMaterialStruct
		{
			public Material shapeMaterialOpaque;
			public Material shapeMaterialAlpha;
		}
		
		#endregion
		
		#region Fields
		
		/// <summary>
		/// Color reapplied after every material swap; SetEquityColor keeps it current.
		/// </summary>
		protected Color _equityColor;
		
		protected BoxCollider _boxCollider;
		protected SphereCollider _sphereCollider;

		[SerializeField] 
		protected GameObject RatioShapeRendererPrefab;
		
		public MeshRenderer ratioShapeRenderer;
		public Transform _ratioTransform;
		
		/// <summary>
		/// When true, SetShapeSize is ignored so an externally forced size stays in place.
		/// </summary>
		protected bool _isSizeOverriden;
		public EquityShapeMaterialStruct equityShapeMaterial;
		protected float _ratio;
		
		#endregion
		
		#region Overriden methods

		public override void AInitialize(BusinessObjectSerializedData p_businessObjectData)
		{
			base.AInitialize(p_businessObjectData);

			SetSymbolTextString(GetPredefinedSecurityData().displaySymbol);
			_equityColor = GetPredefinedSecurityData().securityColor;
			
			// Runs after _equityColor is set, because material setup ends by applying that color.
			InitializeShapeMaterial(true);

			_boxCollider = GetComponent<BoxCollider>();
			_sphereCollider = GetComponent<SphereCollider>();
		}

		#endregion
		
		#region Public methods

		public void SetSecurityTextColor(Card.CardBackgroundType p_securityTextColorBackground)
		{
			// Magenta remains for any background type other than the two handled below.
			Color colorText = Color.magenta;

			switch (p_securityTextColorBackground)
			{
					case Card.CardBackgroundType.DEFAULT:
						colorText = EquityColors.EquityTextModeAdjustedColor.ColorByMode();
						break;
					
					case Card.CardBackgroundType.SANDBOX:
						colorText = EquityColors.EquitySandboxTextColor;
						break;
			}
			
			returnText.GetComponent<Renderer>().material.color = colorText;
			symbolText.GetComponent<Renderer>().material.color = colorText;
		}
		
		public override void SetAlpha(float p_alpha)
		{
			base.SetAlpha(p_alpha);
			
			SetShapeRendererAlpha(p_alpha);
		}

		public override void SetShapeRendererAlpha(float p_alpha)
		{
			// An effective alpha of 1 or more uses the opaque material, and values between 0 and 1
			// use the alpha material. At 0 or below the material is kept and only the alpha is
			// applied.
			if(GetAlphaForCurrentVisualIntensityType(p_alpha) >= 1.0f)
			{
				if (shapeRenderer.material.shader.name != equityShapeMaterial.shapeMaterialOpaque.shader.name)
				{
					InitializeShapeMaterial(true);
				}
			}
			else if(GetAlphaForCurrentVisualIntensityType(p_alpha) > 0)
			{
				if (shapeRenderer.material.shader.name != equityShapeMaterial.shapeMaterialAlpha.shader.name)
				{
					InitializeShapeMaterial(false);
				}
			}
			
			base.SetShapeRendererAlpha(GetAlphaForCurrentVisualIntensityType(p_alpha));
		}

		protected void InitializeShapeMaterial(bool p_opaqueMaterial)
		{
			// The old material is captured first so its shader vectors can be copied onto the
			// replacement.
			Material previousMaterial = shapeRenderer.GetComponent<Renderer>().material;
			// Set the new material
			if (p_opaqueMaterial)
			{
				if (shapeRenderer.material.shader.name != equityShapeMaterial.shapeMaterialOpaque.shader.name)
				{
					shapeRenderer.GetComponent<Renderer>().material = equityShapeMaterial.shapeMaterialOpaque;
				}
			}
			else
			{
				if (shapeRenderer.material.shader.name != equityShapeMaterial.shapeMaterialAlpha.shader.name)
				{
					shapeRenderer.GetComponent<Renderer>().material = equityShapeMaterial.shapeMaterialAlpha;
				}
			}
			// Reassign Equity Material Properties
			if (shapeRenderer.material != previousMaterial)
			{
				// Only after a swap, so the new material keeps the card scale and transform values
				// instead of its own defaults.
				shapeRenderer.material.SetVector("_CardLocalScale", previousMaterial.GetVector("_CardLocalScale"));
				shapeRenderer.material.SetVector("_TransformLocalPosition", previousMaterial.GetVector("_TransformLocalPosition"));
				shapeRenderer.material.SetVector("_TransformLocalScale", previousMaterial.GetVector("_TransformLocalScale"));
			}
			// Set the color to the current equity color
			SetEquityColor(_equityColor);
		}

		public virtual void SetEquityColor(Color p_color)
		{
			_equityColor = p_color;
			
			shapeRenderer.material.color = _equityColor;
		}
		
		public void ResetEquityColorToDataColor()
		{
			SetEquityColor(GetPredefinedSecurityData().securityColor);
		}

		public override void SetColliderEnabled(bool p_enable)
		{
			base.SetColliderEnabled(p_enable);
			
			UpdateColliderForShape();
		}
		
		protected void UpdateColliderForShape()
		{
			// Skipped while the collider is disabled; SetColliderEnabled calls this again after
			// any change.
			if (!GetComponent<Collider>().enabled) return;

			// The box matches the shape's x and y scale and keeps its own depth; the sphere radius
			// is fixed.
			_boxCollider.size = new Vector3(shapeRenderer.transform.localScale.x, shapeRenderer.transform.localScale.y,
				_boxCollider.size.z);
			_sphereCollider.radius = 0.4f;
		}

		public void ChangeShapeToPoint()
		{
			Vector3 shapeSize = GetShapeSizeForSpatialPointForm();
			SetShapeSize(shapeSize, true);
			
			UpdateColliderForShape();
		}
		
		public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
		{
			// Skips both the base call and the write when the stored vector already equals the new
			// scale with w = 1.
			if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1) != shapeRenderer.material.GetVector("_CardLocalScale"))
			{
				base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);

				shapeRenderer.material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
			}
		}
			
		public override void UpdateGraphicsRenderingTransformLocalPosition()
		{
			base.UpdateGraphicsRenderingTransformLocalPosition();
			
			shapeRenderer.material.SetVector("_TransformLocalPosition",
				new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, 1));
		}

		public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
		{
			base.UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);

			// The material gets the transform position plus the given offset. For example, (1,2,0)
			// plus (0.5,0,0) gives (1.5,2,0,1).
			shapeRenderer.material.SetVector("_TransformLocalPosition",
				new Vector4(transform.localPosition.x + p_localPosition.x, transform.localPosition.y + p_localPosition.y,
					transform.localPosition.z + p_localPosition.z, 1));
		}
		
		public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders)
		{
			if (!_isSizeOverriden)
			{
				// Depth comes from the current scale. The size is also stored in the security
				// data, which ResetEquitySizeToEquityDataSize restores from.
				p_shapeSize.z = shapeRenderer.transform.localScale.z;
				shapeRenderer.transform.localScale = p_shapeSize;
				GetSecurityData().shapeSize = p_shapeSize;
				
				UpdateTextsPositions();
			}
		}

		public void SetOverridedShapeSize(Vector3 p_shapeSize)
		{
			// The flag blocks later SetShapeSize calls; the stored data size is left unchanged.
			_isSizeOverriden = true;
			shapeRenderer.transform.localScale = new Vector3(p_shapeSize.x, p_shapeSize.y, shapeRenderer.transform.localScale.z);
		}
		
		public void ResetEquitySizeToEquityDataSize()
		{
			_isSizeOverriden = false;
			// Restores the whole stored size, z included.
			shapeRenderer.transform.localScale = GetSecurityData().shapeSize;
		}
		
		public virtual Vector3 GetShapeSizeForSpatialPointForm()
		{
			// Point form is a fixed 0.1 by 0.1 square that keeps the current depth.
			return new Vector3(0.1f, 0.1f, shapeRenderer.transform.localScale.z);
		}

		public virtual Vector3 GetShapeSizeForSpatialTileForm(int p_currentStep)
		{
			return shapeRenderer.transform.localScale;
		}

		public PredefinedSecuritySerializedData GetPredefinedSecurityData()
		{
			return (PredefinedSecuritySerializedData) _businessObjectData;
		}
		
		public SecurityVO GetEquityVO()
		{
			return GetPredefinedSecurityData()._securityVO;
		}

		public override Vector3 GetShapeScale()
		{
			return base.GetShapeScale();
		}
		
		public override SecurityType GetSecurityType()
		{
			return SecurityType.ETF;
		}

		public override float GetZOffset()
		{
			// The x + y scale is clamped to [0.2, 3]. The offset falls linearly from 0.01 to 0, so
			// the result runs from -0.015 to -0.005. For example, a sum of 1.6 gives an offset of
			// 0.005 and a result of -0.01.
			float realEquityXScale = Mathf.Clamp(shapeRenderer.transform.localScale.x + shapeRenderer.transform.localScale.y, 0.2f, 3.0f);
			float offset = (0.01f - ((realEquityXScale - 0.2f) / (3.0f - 0.2f) * 0.01f));
			return -0.005f - offset;
		}
		
		#endregion
	}
}
