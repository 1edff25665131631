/*
 * Draws a numbered group of securities as one shape with a number label. AInitialize reads the
 * group number from argument 0 and the member CUSIP list from argument 2. It then installs the
 * opaque material for the backend's current mode. Alpha changes update the label and swap between
 * the opaque and alpha materials. The card scale and transform updates keep the label's shader
 * vectors in step with the shape's, with the label placed at its local offset. The group number
 * also sets the depth offset, so it must be a number or two numbers joined by a hyphen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
	public class SimpleSecurityGroup : SimpleSecurity
	{
		//Class structures used on the security group.
		[System.Serializable]
		public class SecurityGroupShapeMaterialStruct
		{
			/// <summary>
			/// Opaque and alpha material sets, each resolved by the backend's current mode when a
			/// material is assigned.
			/// </summary>
			public MaterialMatchedToMode shapeMaterialsByModeOpaque;
			public MaterialMatchedToMode shapeMaterialsByModeAlpha;
		}

		//Various serialized references and data
		[SerializeField]
		private TextMesh _groupNumberText;

		[SerializeField]
		private SecurityGroupShapeMaterialStruct _securityGroupShapeMaterial;


		//Security group mebers
		private string _groupNumber;
		/// <summary>
		/// CUSIPs of the member securities, taken from the third initialization argument; null
		/// until AInitialize runs with arguments.
		/// </summary>
		private List<string> _listEquityCusips;

		//Getters
		private string _cusip = string.Empty;




		public override void AInitialize(params object[] p_args)
		{
			// Passes the same arguments to the base before reading arguments 0 and 2; argument 1
			// is not read here.
			base.AInitialize(p_args);

			if (p_args != null)
			{
				_groupNumber = (string)p_args[0];

				_listEquityCusips = (List<string>)p_args[2];
			}

			// Starts opaque, and the renderer is enabled only after its material is in place.
			InitializeShapeMaterial(true);
			shapeRenderer.enabled = true;

			gameObject.name = "SecurityGroup_" + _groupNumber + "_" + _cusip;
			SetGroupNumberText(_groupNumber);
		}


		/////////////////////////////////////////////////////////////////////////////

		//
		// Shape things
		//


		public void SetGroupNumberTextAlpha(float p_alpha)
		{
			// Only the alpha of the label material colour changes; red, green and blue are kept.
			_groupNumberText.GetComponent<Renderer>().material.color = new Color(_groupNumberText.GetComponent<Renderer>().material.color.r, _groupNumberText.GetComponent<Renderer>().material.color.g, _groupNumberText.GetComponent<Renderer>().material.color.b, p_alpha);

			if (p_alpha > 0.0f)
			{
				_groupNumberText.gameObject.SetActive(true);
			}
			else
			{
				_groupNumberText.gameObject.SetActive(true);
			}
		}

		public void SetGroupNumberText(string p_groupNumber)
		{
			_groupNumberText.text = _groupNumber;
		}

		public string GetGroupNumberText()
		{
			return _groupNumberText.text;
		}

		public List<string> GetListEquityCusips()
		{
			return _listEquityCusips;
		}

		public void ResetShapeSize()
		{
			Vector3 resetSize = new Vector3(.8f, .8f, 1);
			// Uses the same 0.8 by 0.8 size that the spatial form getters return; SetShapeSize
			// here ignores the collider flag.
			SetShapeSize(resetSize, true);
		}

		//Alpha setters
		public override void SetAlpha(float p_alpha)
		{
			base.SetAlpha(p_alpha);
			SetShapeRendererAlpha(p_alpha);
		}

		public override void SetShapeRendererAlpha(float p_alpha)
		{
			// The number label follows the same alpha as the shape.
			SetGroupNumberTextAlpha(p_alpha);

			// At alpha 0 the material is left as it is and only the base call applies the alpha.
			if (p_alpha == 1.0f)
			{
				if (shapeRenderer.material.shader.name != _securityGroupShapeMaterial.shapeMaterialsByModeOpaque.MaterialByMode().shader.name)
				{
					InitializeShapeMaterial(true);
				}
			}
			else if (p_alpha > 0.0f)
			{
				if (shapeRenderer.material.shader.name != _securityGroupShapeMaterial.shapeMaterialsByModeAlpha.MaterialByMode().shader.name)
				{
					InitializeShapeMaterial(false);
				}
			}

			base.SetShapeRendererAlpha(p_alpha);
		}

		private void InitializeShapeMaterial(bool p_opaqueMaterial)
		{
			Material oldMaterial = shapeRenderer.GetComponent<Renderer>().material;

			if (p_opaqueMaterial)
			{
				// The material is assigned on every call, even when the shader already matches.
				shapeRenderer.GetComponent<Renderer>().material = _securityGroupShapeMaterial.shapeMaterialsByModeOpaque.MaterialByMode(BeltatoBackend.instance.CurrentMode);
			}
			else
			{
				shapeRenderer.GetComponent<Renderer>().material = _securityGroupShapeMaterial.shapeMaterialsByModeAlpha.MaterialByMode(BeltatoBackend.instance.CurrentMode);
			}

			// Vectors from the previous material are copied across so the card scale and transform
			// data survive the swap.
			if (oldMaterial != null) // only change material values before unlocking
			{
				shapeRenderer.material.SetVector("_CardLocalScale", oldMaterial.GetVector("_CardLocalScale"));
				shapeRenderer.material.SetVector("_TransformLocalPosition", oldMaterial.GetVector("_TransformLocalPosition"));
				shapeRenderer.material.SetVector("_TransformLocalScale", oldMaterial.GetVector("_TransformLocalScale"));
			}
		}

		public override void ResetGraphicsRendering()
		{
			base.ResetGraphicsRendering();

			// Sets the label's card scale to 999 on each axis so the object can be reused.
			_groupNumberText.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
		}

		public override void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
		{
			// Scale is applied before position; the scale step may be skipped, while the position
			// step always runs.
			UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
			UpdateGraphicsRenderingTransformLocalPosition();
		}

		public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
		{
			// When the shape material already holds this card scale, both the base update and the
			// label update are skipped. Example: a card scale of (1,1,1) after an earlier (1,1,1)
			// changes nothing.
			if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1) != shapeRenderer.material.GetVector("_CardLocalScale"))
			{
				base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);

				_groupNumberText.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
			}
		}

		public override void UpdateGraphicsRenderingTransformLocalPosition()
		{
			base.UpdateGraphicsRenderingTransformLocalPosition();

			// The label's x and y are the group's position plus the label's local offset; z is the
			// group's alone.
			_groupNumberText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + _groupNumberText.transform.localPosition.x, transform.localPosition.y + _groupNumberText.transform.localPosition.y, transform.localPosition.z, 1));
			_groupNumberText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(_groupNumberText.transform.localScale.x, _groupNumberText.transform.localScale.y, _groupNumberText.transform.localScale.z, 1));
		}


		/////////////////////////////////////////////////////////////////////////////

		//
		// Simple shape stuff
		//


		public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders = false)
		{
			shapeRenderer.transform.localScale = p_shapeSize;
		}

		/// <summary>
		/// Returns 0.8 by 0.8 for every step.
		/// </summary>
		public Vector3 GetShapeSizeForSpatialPointForm(int p_currentStep)
		{
			return new Vector3(.8f, .8f, 1);
		}

		public Vector3 GetShapeSizeForSpatialTileForm()
		{
			return new Vector3(.8f, .8f, 1);
		}

		public bool CheckIfHasCusip(string p_cusip)
		{
			// Needs _listEquityCusips from AInitialize; a null list throws.
			if (_listEquityCusips.Contains(p_cusip))
				return true;

			return false;
		}

		//We assume separated groups by - already.
		public override float GetZOffset()
		{
			// A hyphenated number adds its first two parts: "3-4" gives -(3+4)/50 + 0.0125 =
			// -0.1275.
			if (_groupNumber.Contains("-"))
			{
				string[] groupNumberSubstrings = _groupNumber.Split('-');
				return (-((float)(Int32.Parse(groupNumberSubstrings[0]) + Int32.Parse(groupNumberSubstrings[1])) / 50) + .0125f);
			}
			else
			{
				// A plain number such as "5" gives -5/50 + 0.0125 = -0.0875; Int32.Parse throws on
				// text that is not a number.
				return (-((float)Int32.Parse(_groupNumber) / 50) + .0125f);
			}
		}
	}
}
