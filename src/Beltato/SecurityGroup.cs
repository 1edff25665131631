/*
 * Renders a group of securities as one shape card with a group-number label, built on the Security
 * base class and backed by a SecurityGroupSerializedData record. AInitialize puts on the opaque
 * shape material, sets the label and names the GameObject from the group number (or name override)
 * and the cusip. Alpha changes swap the shape between opaque and alpha material sets, carrying the
 * shader vectors over to the new material. Shape size comes from the market cap at a time step
 * divided by the base average market cap. The rendering overrides copy the same shader vectors
 * onto the label's material so it follows the card.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
	public class SecurityGroup : Security
	{
		/// <summary>
		/// Holds two per-mode material sets: SetShapeRendererAlpha uses the opaque set when the
		/// effective alpha is at least 1 and the alpha set when it is between 0 and 1.
		/// </summary>
		[Serializable]
		public class SecurityGroupShapeMaterialStruct
		{
			public MaterialMatchedToMode shapeMaterialsByModeOpaque;
			public MaterialMatchedToMode shapeMaterialsByModeAlpha;
		}

		public TextMesh groupNumberText;

		public SecurityGroupShapeMaterialStruct securityGroupShapeMaterial;

		/// <summary>
		/// GetSecurityGroupData casts the stored data to SecurityGroupSerializedData, so the data
		/// passed in must be of that type or the cast throws.
		/// </summary>
		public override void AInitialize(BusinessObjectSerializedData p_businessObjectData)
		{
			base.AInitialize(p_businessObjectData);

			InitializeShapeMaterial(true);
			shapeRenderer.enabled = true;
			InitializeTextColorByMode();
			SetSymbolTextString("");

			// This name is written again by SetGroupNumberText on the next line, which puts the
			// name override in place of the number when one is set.
			gameObject.name = "SecurityGroup_" + GetSecurityGroupData().groupNumber + "_" + GetSecurityGroupData().cusip;

			// Passes back the values just read, so the data keeps them, but the VO's groupName may
			// be overwritten with the same label.
			SetGroupNumberText(GetSecurityGroupData().groupNumber, GetSecurityGroupData().groupNumberNameOverride);
		}

		private void InitializeTextColorByMode()
		{
			returnText.color = EquityColors.EquityTextModeAdjustedColor.ColorByMode();

			returnText.GetComponent<Renderer>().material.color = EquityColors.EquityTextModeAdjustedColor.ColorByMode();

		}

		public override void SetAlpha(float p_alpha)
		{
			base.SetAlpha(p_alpha);

			SetShapeRendererAlpha(p_alpha);
		}

		/// <summary>
		/// The label gets the adjusted alpha, while the material choice and the base call use the
		/// unadjusted effective alpha. At 0 or below the current material is kept. Comparing shader
		/// names means repeated calls at the same alpha don't reassign the material.
		/// </summary>
		public override void SetShapeRendererAlpha(float p_alpha)
		{
			SetGroupNumberTextAlpha(GetAdjustedCurrentAlphaForCurrentVisualIntensityType(p_alpha));

			if (GetAlphaForCurrentVisualIntensityType(p_alpha) >= 1f)
			{
				if (shapeRenderer.material.shader.name != securityGroupShapeMaterial.shapeMaterialsByModeOpaque.MaterialByMode().shader.name)
					InitializeShapeMaterial(true);
			}
			else if (GetAlphaForCurrentVisualIntensityType(p_alpha) > 0f)
			{
				if (shapeRenderer.material.shader.name != securityGroupShapeMaterial.shapeMaterialsByModeAlpha.MaterialByMode().shader.name)
					InitializeShapeMaterial(false);
			}

			base.SetShapeRendererAlpha(GetAlphaForCurrentVisualIntensityType(p_alpha));
		}

		/// <summary>
		/// The old material is held so that, if a swap happens, its card-scale and transform
		/// vectors can be copied to the new one. Without that copy the new material would lose the
		/// values set by the UpdateGraphicsRendering methods.
		/// </summary>
		private void InitializeShapeMaterial(bool p_opaqueMaterial)
		{
			var currentMaterial = shapeRenderer.GetComponent<Renderer>().material;
			if (p_opaqueMaterial)
			{
				var newMaterial = securityGroupShapeMaterial.shapeMaterialsByModeOpaque.MaterialByMode(BeltatoBackend.instance.CurrentMode);
				// The material is only reassigned when the names differ, so a repeated call with
				// the same mode keeps the existing material.
				if (currentMaterial.name != newMaterial.name)
					shapeRenderer.GetComponent<Renderer>().material = newMaterial;
			}
			else
			{
				var newMaterial = securityGroupShapeMaterial.shapeMaterialsByModeAlpha.MaterialByMode(BeltatoBackend.instance.CurrentMode);
				if (currentMaterial.name != newMaterial.name)
					shapeRenderer.GetComponent<Renderer>().material = newMaterial;
			}

			if (shapeRenderer.material != currentMaterial)
			{
				shapeRenderer.material.SetVector("_CardLocalScale", currentMaterial.GetVector("_CardLocalScale"));
				shapeRenderer.material.SetVector("_TransformLocalPosition", currentMaterial.GetVector("_TransformLocalPosition"));
				shapeRenderer.material.SetVector("_TransformLocalScale", currentMaterial.GetVector("_TransformLocalScale"));
			}
		}

		/// <summary>
		/// Keeps the label material's RGB and replaces only its alpha.
		/// </summary>
		public void SetGroupNumberTextAlpha(float p_alpha)
		{
			groupNumberText.GetComponent<Renderer>().material.color = new Color(groupNumberText.GetComponent<Renderer>().material.color.r, groupNumberText.GetComponent<Renderer>().material.color.g, groupNumberText.GetComponent<Renderer>().material.color.b, p_alpha);
		}

		/// <summary>
		/// Writes the number and override into the serialized data first, so later reads such as
		/// GetZOffset see the new values. With a null or empty override the number is shown: number
		/// 3 gives text "3" and name "SecurityGroup_3_&lt;cusip&gt;". The VO's groupName is left
		/// alone when there is no VO or when the label is 0 or "0".
		/// </summary>
		public void SetGroupNumberText(int p_groupNumber, string p_nameOverride = null)
		{
			SecurityGroupSerializedData gData = GetSecurityGroupData();

			gData.groupNumber = p_groupNumber;
			gData.groupNumberNameOverride = p_nameOverride;

			if (string.IsNullOrEmpty(p_nameOverride))
			{
				groupNumberText.text = p_groupNumber.ToString();
				if (p_groupNumber != 0 && GetSecurityGroupVO() != null)
				{
					GetSecurityGroupVO().groupName = p_groupNumber.ToString();
				}
				gameObject.name = "SecurityGroup_" + p_groupNumber.ToString() + "_" + GetSecurityGroupData().cusip;
			}
			else
			{
				groupNumberText.text = p_nameOverride;
				if (p_nameOverride != "0" && GetSecurityGroupVO() != null)
				{
					GetSecurityGroupVO().groupName = p_nameOverride;
				}
				gameObject.name = "SecurityGroup_" + p_nameOverride + "_" + GetSecurityGroupData().cusip;
			}
		}

		/// <summary>
		/// 0.8 matches GetShapeSizeForSpatialTileForm; depth (z) is kept.
		/// </summary>
		public void ResetShapeSize()
		{
			var vLocalScale = new Vector3(0.8f, 0.8f, shapeRenderer.transform.localScale.z);
			SetShapeSize(vLocalScale, true);
		}

		/// <summary>
		/// Splits a fractional step into its two surrounding whole steps: 2.25 gives 2, 3 and
		/// interval 0.25. A whole step such as 2.0 gives 2, 2 and interval 0.
		/// </summary>
		public void ChangeShapeByStep(float p_currentStep)
		{
			int intCurrentStep = Mathf.FloorToInt(p_currentStep);
			int intNextStep = Mathf.CeilToInt(p_currentStep);

			float stepInterval = p_currentStep - intCurrentStep;

			ChangeShapeByStep(intCurrentStep, intNextStep, stepInterval);
		}

		public void ChangeShapeByStep(int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
		{
			var _securityData = GetSecurityGroupData();
			// A zero base would make the ratio a division by zero, so the size is left unchanged.
			if (_securityData.baseAverageMarketCap == 0f)
				return;

			// A negative current step counts as a zero ratio. The next step is used as an index
			// without a check, so it must lie within listMarketCap.
			float floatToCurrentStep = p_roundedCurrentStep >= 0 ? _securityData.listMarketCap[p_roundedCurrentStep] / _securityData.baseAverageMarketCap : 0f;
			float floatToNextStep = _securityData.listMarketCap[p_roundedNextStep] / _securityData.baseAverageMarketCap;

			// Interpolates the two ratios, scales by 0.8 and clamps to [0.55, 1.5]. Example: caps
			// 100 and 200, base 100, interval 0.25 gives ratios 1 and 2, then 1.25 × 0.8 = 1.0.
			float shapeSizeMod = Mathf.Clamp((floatToCurrentStep + (floatToNextStep - floatToCurrentStep) * p_stepInterval) * 0.8f, 0.55f, 1.5f);

			var vLocalScale = new Vector3(shapeSizeMod, shapeSizeMod, shapeRenderer.transform.localScale.z);

			SetShapeSize(vLocalScale, true);
		}


		public override void ResetGraphicsRendering()
		{
			base.ResetGraphicsRendering();
			groupNumberText.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
		}

		public override void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
		{
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			UpdateGraphicsRenderingTransformLocalPosition();
		}

		/// <summary>
		/// Compares against the shape material's current vector and skips both writes when nothing
		/// changed, so the label's scale is only updated together with the shape's.
		/// </summary>
		public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
		{
			Vector4 compareCardLocalScale = new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1);
			if (compareCardLocalScale != shapeRenderer.material.GetVector("_CardLocalScale"))
			{
				base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
				groupNumberText.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
			}
		}

		public override void UpdateGraphicsRenderingTransformLocalPosition()
		{
			base.UpdateGraphicsRenderingTransformLocalPosition();
			// Label position is the group's x/y plus the label's own local offset, with z taken
			// only from the group.
			groupNumberText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(this.transform.localPosition.x + groupNumberText.transform.localPosition.x, this.transform.localPosition.y + groupNumberText.transform.localPosition.y, this.transform.localPosition.z, 1));
			groupNumberText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(groupNumberText.transform.localScale.x, groupNumberText.transform.localScale.y, groupNumberText.transform.localScale.z, 1));
		}

		public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
		{
			// The extra offset is added to the group's own position for the base call, and the
			// same offset is applied to the label below.
			base.UpdateGraphicsRenderingTransformLocalPosition(this.transform.localPosition + p_localPosition);

			groupNumberText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(this.transform.localPosition.x + groupNumberText.transform.localPosition.x + p_localPosition.x, this.transform.localPosition.y + groupNumberText.transform.localPosition.y + p_localPosition.y, this.transform.localPosition.z + p_localPosition.z, 1));
			groupNumberText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(groupNumberText.transform.localScale.x, groupNumberText.transform.localScale.y, groupNumberText.transform.localScale.z, 1));
		}

		/// <summary>
		/// Does not call the base implementation, and p_updateColliders is not read here. The texts
		/// sit 0.15 outside the shape's edges: a y scale of 0.8 puts the symbol text at -0.55 and
		/// the return text at 0.55.
		/// </summary>
		public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders)
		{
			shapeRenderer.transform.localScale = new Vector3(p_shapeSize.x, p_shapeSize.y, shapeRenderer.transform.localScale.z);
			symbolText.transform.localPosition = new Vector3(0f, -shapeRenderer.transform.localScale.y / 2f - 0.15f, symbolText.transform.localPosition.z);
			returnText.transform.localPosition = new Vector3(0f, shapeRenderer.transform.localScale.y / 2f + 0.15f, returnText.transform.localPosition.z);
		}

		/// <summary>
		/// Same ratio, 0.8 scale and clamp as ChangeShapeByStep, with no interpolation. A zero base
		/// falls back to the tile size of 0.8.
		/// </summary>
		public Vector3 GetShapeSizeForSpatialPointForm(int p_currentStep)
		{
			var _securityData = GetSecurityGroupData();
			if (_securityData.baseAverageMarketCap == 0f)
				return GetShapeSizeForSpatialTileForm();

			float shapeSizeMod = Mathf.Clamp((_securityData.listMarketCap[p_currentStep] / _securityData.baseAverageMarketCap) * 0.8f, 0.55f, 1.5f);
			return new Vector3(shapeSizeMod, shapeSizeMod, shapeRenderer.transform.localScale.z);
		}

		public Vector3 GetShapeSizeForSpatialTileForm()
		{
			return new Vector3(0.8f, 0.8f, shapeRenderer.transform.localScale.z);
		}

		public void SetBaseAverageMarketCap(float p_baseAverageMarketCap)
		{
			GetSecurityGroupData().baseAverageMarketCap = p_baseAverageMarketCap;
		}

		/// <summary>
		/// Casts the data held by the base class, so it throws InvalidCastException if that data is
		/// of another type.
		/// </summary>
		public SecurityGroupSerializedData GetSecurityGroupData()
		{
			return (SecurityGroupSerializedData)_businessObjectData;
		}

		public SecurityGroupVO GetSecurityGroupVO()
		{
			return (SecurityGroupVO)GetSecurityGroupData()._securityVO;
		}

		public override SecurityType GetSecurityType()
		{
			return SecurityType.SECURITY_GROUP;
		}

		/// <summary>
		/// Groups sort slightly in front at -0.03, shifted by 0.001 per group number so overlapping
		/// groups don't z-fight. Only the label's first character is used, so "12" gives 1 and
		/// yields -0.031; a non-digit first character falls back to the group number.
		/// </summary>
		public override float GetZOffset()
		{
			float offset = 0;
			string groupNumStr = groupNumberText.text;

			// An empty label uses the stored group number, so group 4 gives -0.034.
			if (groupNumStr == "")
			{
				offset = GetSecurityGroupData().groupNumber * 0.001f;
			}
			else
			{
				if (groupNumStr.Length > 1)
					groupNumStr = groupNumStr.Remove(1);

				int firstDigit;
				offset = int.TryParse(groupNumStr, out firstDigit) ? (firstDigit * 0.001f) : (GetSecurityGroupData().groupNumber * 0.001f);
			}
			return ((-0.03f) - offset);
		}

	}
}
