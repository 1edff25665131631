/*
 * Cash variant that swaps its shape between an opaque and a transparent material depending on
 * alpha, carrying the shader's transform vectors across each swap. It also drives an info TextMesh
 * whose alpha, visibility, text and shader vectors follow the shape. The text alpha is the product
 * of the shape alpha and the ticker text alpha, and it is refreshed whenever either one is set.
 * The item counts as present in every step and is drawn at a small negative Z offset.
 */
using System;
using UnityEngine;

namespace Beltato
{
    public class Cash : BusinessObject
    {
        /// <summary>
        /// Materials are told apart by shader name, not by reference.
        /// </summary>
        [Serializable]
        public class CashShapeMaterialStruct
        {
            public Material shapeMaterialOpaque;
            public Material shapeMaterialAlpha;
        }

        public TextMesh cashInfoText;

        public CashShapeMaterialStruct cashShapeMaterial;

        /// <summary>
        /// Starts on the opaque material once the base setup is done.
        /// </summary>
        public override void AInitialize(BusinessObjectSerializedData p_businessObjectData)
        {
            base.AInitialize(p_businessObjectData);
            InitializeShapeMaterial(true);
        }

        /// <summary>
        /// The text stays hidden until SetCashInfoTextAlpha receives a positive alpha.
        /// </summary>
        public void InitializeCashInfoTextColorAndRender()
        {
            Color l_infoTextColor = PortfolioColors.PortfolioTextModeAdjustedColor.ColorByMode();
            cashInfoText.GetComponent<Renderer>().material.color = l_infoTextColor;
            cashInfoText.GetComponent<Renderer>().enabled = false;
        }

        public void ShowCashInfoText()
        {
            cashInfoText.gameObject.SetActive(true);
        }

        public void HideCashInfoText()
        {
            cashInfoText.gameObject.SetActive(false);
        }

        public void HideShape()
        {
            shapeRenderer.gameObject.SetActive(false);
        }

        #region GRAPHICS METHODS
        /// <summary>
        /// Exactly 1 picks the opaque material and values between 0 and 1 pick the transparent one;
        /// 0 or below, or above 1, keeps the current material. For example, alpha 0.5 with ticker
        /// alpha 0.8 gives text alpha 0.4.
        /// </summary>
        public override void SetAlpha(float p_alpha)
        {
            if (p_alpha == 1f)
            {
                if (shapeRenderer.material.shader.name != cashShapeMaterial.shapeMaterialOpaque.shader.name)
                {
                    InitializeShapeMaterial(true);
                }
            }
            else if (p_alpha > 0f)
            {
                if (shapeRenderer.material.shader.name != cashShapeMaterial.shapeMaterialAlpha.shader.name)
                {
                    InitializeShapeMaterial(false);
                }
            }
            base.SetAlpha(p_alpha);
            SetCashInfoTextAlpha(p_alpha * _tickerTextAlpha);
        }

        /// <summary>
        /// When the material changes, the three transform vectors are copied from the previous
        /// material so the shape keeps its placement after the swap.
        /// </summary>
        private void InitializeShapeMaterial(bool p_opaqueMaterial)
        {
            Material l_lastMaterial = shapeRenderer.GetComponent<Renderer>().material;

            if (p_opaqueMaterial)
            {
                if (shapeRenderer.GetComponent<Renderer>().material.shader.name != cashShapeMaterial.shapeMaterialOpaque.shader.name)
                {
                    shapeRenderer.GetComponent<Renderer>().material = cashShapeMaterial.shapeMaterialOpaque;
                }
            }
            else
            {
                if (shapeRenderer.GetComponent<Renderer>().material.shader.name != cashShapeMaterial.shapeMaterialAlpha.shader.name)
                {
                    shapeRenderer.GetComponent<Renderer>().material = cashShapeMaterial.shapeMaterialAlpha;
                }
            }



            if (shapeRenderer.material != l_lastMaterial)
            {
                shapeRenderer.material.SetVector("_CardLocalScale", l_lastMaterial.GetVector("_CardLocalScale"));
                shapeRenderer.material.SetVector("_TransformLocalPosition", l_lastMaterial.GetVector("_TransformLocalPosition"));
                shapeRenderer.material.SetVector("_TransformLocalScale", l_lastMaterial.GetVector("_TransformLocalScale"));
            }
        }

        /// <summary>
        /// Uses the shape's current alpha, so the text matches what SetAlpha would give for the
        /// same pair of values.
        /// </summary>
        public override void SetTickerTextAlpha(float p_alpha)
        {
            base.SetTickerTextAlpha(p_alpha);
            SetCashInfoTextAlpha(p_alpha * GetShapeRendererAlpha());
        }

        #endregion

        /// <summary>
        /// The colour alpha is written even when the renderer gets hidden; the renderer is shown
        /// only for alpha above 0.
        /// </summary>
        public void SetCashInfoTextAlpha(float p_alpha)
        {
            cashInfoText.GetComponent<Renderer>().material.color = new Color(cashInfoText.GetComponent<Renderer>().material.color.r, cashInfoText.GetComponent<Renderer>().material.color.g, cashInfoText.GetComponent<Renderer>().material.color.b, p_alpha);
            if (p_alpha > 0)
            {
                cashInfoText.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                cashInfoText.GetComponent<Renderer>().enabled = false;
            }
        }

        /// <summary>
        /// Zero is special-cased because this custom format prints nothing for 0. For example,
        /// 1234567 becomes "1,234,567" with the current culture's group separator, fractions are
        /// rounded, and the user's currency symbol goes in front.
        /// </summary>
        public void UpdateCashInfoText(float p_cash)
        {
            string l_cashString = "0";
            if (p_cash != 0)
            {
                l_cashString = p_cash.ToString("###,###,###,###");
            }
            cashInfoText.text = BeltatoBackend.instance.UserManager.GetCurrencySymbol() + l_cashString;
        }

        public void UpdateCashInfoText(string p_cashText)
        {
            cashInfoText.text = p_cashText;
        }

        #region UI METHODS
        public override void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
        {
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            UpdateGraphicsRenderingTransformLocalPosition();
        }

        /// <summary>
        /// The change test looks at the shape material, so the text material is updated only when
        /// the shape's value changes.
        /// </summary>
        public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f) != shapeRenderer.material.GetVector("_CardLocalScale"))
            {
                base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
                cashInfoText.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f));
            }
        }

        public override void UpdateGraphicsRenderingTransformLocalPosition()
        {
            base.UpdateGraphicsRenderingTransformLocalPosition();
            // The text position is this object's position plus the text's own x and y offset; z
            // comes from the object alone.
            cashInfoText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + cashInfoText.transform.localPosition.x, transform.localPosition.y + cashInfoText.transform.localPosition.y, transform.localPosition.z, 1f));
            cashInfoText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(cashInfoText.transform.localScale.x, cashInfoText.transform.localScale.y, cashInfoText.transform.localScale.z, 1f));
        }

        public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
        {
            // Unlike the base class, the argument is treated as an offset added to the current
            // local position, for both the shape and the text.
            base.UpdateGraphicsRenderingTransformLocalPosition(transform.localPosition + p_localPosition);
            cashInfoText.GetComponent<Renderer>().material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + cashInfoText.transform.localPosition.x + p_localPosition.x, transform.localPosition.y + cashInfoText.transform.localPosition.y + p_localPosition.y, transform.localPosition.z + p_localPosition.z, 1f));
            cashInfoText.GetComponent<Renderer>().material.SetVector("_TransformLocalScale", new Vector4(cashInfoText.transform.localScale.x, cashInfoText.transform.localScale.y, cashInfoText.transform.localScale.z, 1f));
        }
        #endregion

        /// <summary>
        /// Places the text at fixed fractions of the shape renderer's current scale and keeps its
        /// z; the shape itself is not resized. For example, scale (2, 1) gives (0.68, -0.18).
        /// </summary>
        public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders)
        {
            cashInfoText.transform.localPosition = new Vector3(0.34f * shapeRenderer.transform.localScale.x, -0.18f * shapeRenderer.transform.localScale.y, cashInfoText.transform.localPosition.z);
        }

        /// <summary>
        /// Present in every step, whatever the data lists hold.
        /// </summary>
        public override bool DoesExistInStep(int p_step)
        {
            return true;
        }

        public override float GetZOffset()
        {
            return -0.001f;
        }
    }
}
