/*
 * Business object for one holding. Its shape is an outer renderer plus an inner renderer whose
 * color marks long or short direction, and both are sized from the holding's share of portfolio
 * book value at a step. Alpha changes swap both renderers between an opaque and a transparent
 * material and carry the shader vectors across. Every graphics update writes into the inner
 * material the same card-scale and transform vectors that the base writes into the outer one.
 * Per-step data lives in PositionSerializedData, reached through GetPositionData.
 */
using System;
using UnityEngine;

namespace Beltato
{
    public class Position : BusinessObject
    {
        public Renderer shapeInteriorRenderer;

        /// <summary>
        /// The two materials the shape switches between: the opaque one for full alpha and the
        /// alpha one for partial transparency.
        /// </summary>
        [Serializable]
        public class PositionShapeMaterialStruct
        {
            public Material shapeMaterialOpaque;
            public Material shapeMaterialAlpha;
        }

        public PositionShapeMaterialStruct positionShapeMaterial;

        private float _randomZOffset;

        /// <summary>
        /// The name and the interior color read _businessObjectData, so they run after
        /// base.AInitialize. The shape starts on the opaque material.
        /// </summary>
        public override void AInitialize(BusinessObjectSerializedData p_businessObjectData)
        {
            base.AInitialize(p_businessObjectData);
            gameObject.name = "Position_" + GetCUSIP();
            InitializeShapeMaterial(true);
            UpdateShapeInteriorColorForPositionType();
            _randomZOffset = UnityEngine.Random.Range(0.02f, 0.04f);
        }

        public override void SetAlpha(float p_alpha)
        {
            base.SetAlpha(p_alpha);
            SetShapeInteriorColorAlpha(p_alpha);
        }

        /// <summary>
        /// An alpha of exactly 1 selects the opaque material, and values between 0 and 1 select the
        /// alpha material. An alpha of 0 or below leaves the material unchanged before the alpha is
        /// applied.
        /// </summary>
        public override void SetShapeRendererAlpha(float p_alpha)
        {
            if (p_alpha == 1)
            {
                if (shapeRenderer.material.shader.name != positionShapeMaterial.shapeMaterialOpaque.shader.name)
                {
                    InitializeShapeMaterial(true);
                }
            }
            else if (p_alpha > 0)
            {
                if (shapeRenderer.material.shader.name != positionShapeMaterial.shapeMaterialAlpha.shader.name)
                {
                    InitializeShapeMaterial(false);
                }
            }

            base.SetShapeRendererAlpha(p_alpha);
            SetShapeInteriorColorAlpha(p_alpha);
        }

        /// <summary>
        /// Renderer.material returns the renderer's own instance, so the references captured here
        /// stay readable after the swap. If the outer material changed, the three shader vectors
        /// and the interior RGB are copied from the old instances, while the interior keeps the new
        /// material's alpha.
        /// </summary>
        private void InitializeShapeMaterial(bool p_opaqueMaterial)
        {
            Material __oldMaterial = shapeRenderer.material;
            Material __oldInteriorMaterial = shapeInteriorRenderer.material;

            if (p_opaqueMaterial)
            {
                if (shapeRenderer.GetComponent<Renderer>().material.shader.name != positionShapeMaterial.shapeMaterialOpaque.shader.name)
                {
                    shapeRenderer.GetComponent<Renderer>().material = positionShapeMaterial.shapeMaterialOpaque;
                    shapeInteriorRenderer.GetComponent<Renderer>().material = positionShapeMaterial.shapeMaterialOpaque;
                }
            }
            else
            {
                if (shapeRenderer.GetComponent<Renderer>().material.shader.name != positionShapeMaterial.shapeMaterialAlpha.shader.name)
                {
                    shapeRenderer.GetComponent<Renderer>().material = positionShapeMaterial.shapeMaterialAlpha;
                    shapeInteriorRenderer.GetComponent<Renderer>().material = positionShapeMaterial.shapeMaterialAlpha;
                }
            }

            if (shapeRenderer.material != __oldMaterial)
            {
                shapeRenderer.material.SetVector("_CardLocalScale", __oldMaterial.GetVector("_CardLocalScale"));
                shapeRenderer.material.SetVector("_TransformLocalScale", __oldMaterial.GetVector("_TransformLocalScale"));
                shapeRenderer.material.SetVector("_TransformLocalPosition", __oldMaterial.GetVector("_TransformLocalPosition"));
                shapeInteriorRenderer.material.SetVector("_CardLocalScale", __oldInteriorMaterial.GetVector("_CardLocalScale"));
                shapeInteriorRenderer.material.SetVector("_TransformLocalScale", __oldInteriorMaterial.GetVector("_TransformLocalScale"));
                shapeInteriorRenderer.material.SetVector("_TransformLocalPosition", __oldInteriorMaterial.GetVector("_TransformLocalPosition"));
                shapeInteriorRenderer.material.color = new Color(__oldInteriorMaterial.color.r, __oldInteriorMaterial.color.g, __oldInteriorMaterial.color.b, shapeInteriorRenderer.material.color.a);
            }
        }

        /// <summary>
        /// A negative p_step uses the inception direction; otherwise p_step must be a valid index
        /// into listPositionType. LONG gives a light green and SHORT a light red. Any other value
        /// leaves default(Color), with all channels zero.
        /// </summary>
        public void UpdateShapeInteriorColorForPositionType(int p_step = -1)
        {
            Color __interiorColor = default(Color);
            DirectionType __positionType = p_step >= 0 ? GetPositionData().listPositionType[p_step] : GetPositionData().inceptionPositionType;

            switch (__positionType)
            {
                case DirectionType.LONG:
                    __interiorColor = new Color(105 / 255f, 1, 105 / 255f);
                    break;
                case DirectionType.SHORT:
                    __interiorColor = new Color(1, 86 / 255f, 86 / 255f);
                    break;
                default:
                    break;
            }

            shapeInteriorRenderer.material.color = __interiorColor;
        }

        /// <summary>
        /// RGB is kept and only alpha is replaced. The inner renderer is enabled only for an alpha
        /// above 0.
        /// </summary>
        private void SetShapeInteriorColorAlpha(float p_alpha)
        {
            shapeInteriorRenderer.material.color = new Color(shapeInteriorRenderer.material.color.r, shapeInteriorRenderer.material.color.g, shapeInteriorRenderer.material.color.b, p_alpha);

            if (p_alpha > 0)
                shapeInteriorRenderer.GetComponent<Renderer>().enabled = true;
            else
                shapeInteriorRenderer.GetComponent<Renderer>().enabled = false;
        }

        /// <summary>
        /// The as-cast needs the stored data to be PositionSerializedData, and the update changes
        /// only the latest step.
        /// </summary>
        public void ModifyData(float p_bookValue, TransactionPaginationObject? p_transactionData = null)
        {
            (_businessObjectData as PositionSerializedData).ModifyData(p_bookValue, p_transactionData);
        }

        public override void ChangePercentageTextByStep(int p_step)
        {
        }

        public override void SetPercentageTextAlpha(float p_alpha)
        {
            base.SetPercentageTextAlpha(p_alpha);
        }

        /// <summary>
        /// Splits a fractional step into its neighbouring whole steps and a blend factor. For
        /// example, 2.25 gives floor 2, ceil 3 and interval 0.25, while 3.0 gives 3, 3 and 0.
        /// </summary>
        public void ChangeShapeByStep(float p_currentPortfolioBookValue, float p_nextPortfolioBookValue, float p_currentStep)
        {
            int __floorCurrentStep = Mathf.FloorToInt(p_currentStep);
            int __ceilCurrentStep = Mathf.CeilToInt(p_currentStep);
            float __stepInterval = p_currentStep - __floorCurrentStep;

            ChangeShapeByStep(p_currentPortfolioBookValue, p_nextPortfolioBookValue, __floorCurrentStep, __ceilCurrentStep, __stepInterval);
        }

        /// <summary>
        /// Each step's ratio is the absolute book value over that step's portfolio book value. The
        /// two ratios are blended linearly by p_stepInterval and then square-rooted, so the shape's
        /// area, not its side, tracks the share. Example: ratios 0.16 and 0.36 at interval 0.5
        /// blend to 0.26, whose root is about 0.51, then clamped to [0.2, 1]. A negative current
        /// step counts as ratio 0, and p_roundedNextStep must be a valid index.
        /// </summary>
        public void ChangeShapeByStep(float p_currentPortfolioBookValue, float p_nextPortfolioBookValue, int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
        {
            PositionSerializedData __positionData = GetPositionData();
            if (__positionData.listBookValue != null)
            {
                float __bookValueRatioCurrentStep = p_roundedCurrentStep >= 0 ? Mathf.Abs(__positionData.listBookValue[p_roundedCurrentStep]) / p_currentPortfolioBookValue : 0;
                float __bookValueRatioNextStep = Mathf.Abs(__positionData.listBookValue[p_roundedNextStep]) / p_nextPortfolioBookValue;
                float __bookValueRatio = Mathf.Sqrt(__bookValueRatioCurrentStep + (__bookValueRatioNextStep - __bookValueRatioCurrentStep) * p_stepInterval);
                __bookValueRatio = Mathf.Clamp(__bookValueRatio, 0.2f, 1f);
                Vector3 __shapeSize = new Vector3(__bookValueRatio, __bookValueRatio, shapeRenderer.transform.localScale.z);
                SetShapeSize(__shapeSize, true);
            }
        }

        public void ResetShapeSize()
        {
            Vector3 __shapeSize = new Vector3(0.45f, 0.45f, shapeRenderer.transform.localScale.z);
            SetShapeSize(__shapeSize, true);
        }

        public override void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
        {
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            UpdateGraphicsRenderingTransformLocalPosition();
        }

        public override void UpdateGraphicsRendering(Vector3 p_localPosition, Vector3 p_cardLocalScale)
        {
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
        }

        /// <summary>
        /// Only the outer material's stored scale is compared, so the inner material is rewritten
        /// only when the outer one changes.
        /// </summary>
        public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1) != shapeRenderer.material.GetVector("_CardLocalScale"))
            {
                base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
                shapeInteriorRenderer.GetComponent<Renderer>().material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
            }
        }

        /// <summary>
        /// The inner position adds the object's and the inner renderer's local x and y but takes z
        /// from the object alone. The scale vector is the inner renderer's own.
        /// </summary>
        public override void UpdateGraphicsRenderingTransformLocalPosition()
        {
            base.UpdateGraphicsRenderingTransformLocalPosition();
            shapeInteriorRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + shapeInteriorRenderer.transform.localPosition.x, transform.localPosition.y + shapeInteriorRenderer.transform.localPosition.y, transform.localPosition.z, 1));
            shapeInteriorRenderer.material.SetVector("_TransformLocalScale", new Vector4(shapeInteriorRenderer.transform.localScale.x, shapeInteriorRenderer.transform.localScale.y, shapeInteriorRenderer.transform.localScale.z, 1));
        }

        /// <summary>
        /// The base receives the object's position plus the offset, and the inner vector adds the
        /// offset on every axis.
        /// </summary>
        public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
        {
            base.UpdateGraphicsRenderingTransformLocalPosition(transform.localPosition + p_localPosition);
            shapeInteriorRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + shapeInteriorRenderer.transform.localPosition.x + p_localPosition.x, transform.localPosition.y + shapeInteriorRenderer.transform.localPosition.y + p_localPosition.y, transform.localPosition.z + p_localPosition.z, 1));
            shapeInteriorRenderer.material.SetVector("_TransformLocalScale", new Vector4(shapeInteriorRenderer.transform.localScale.x, shapeInteriorRenderer.transform.localScale.y, shapeInteriorRenderer.transform.localScale.z, 1));
        }

        /// <summary>
        /// The inner shape is 0.05 smaller than the outer one in x and y and keeps its own z, so a
        /// 0.45 outer shape gives a 0.40 inner one.
        /// </summary>
        public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders)
        {
            shapeRenderer.transform.localScale = p_shapeSize;
            shapeInteriorRenderer.transform.localScale = new Vector3(shapeRenderer.transform.localScale.x - 0.05f, shapeRenderer.transform.localScale.y - 0.05f, shapeInteriorRenderer.transform.localScale.z);
        }

        /// <summary>
        /// Uses the clamped raw ratio without a square root: a 0.09 share becomes 0.2, and a 0.5
        /// share stays 0.5. With no book values it falls back to the fixed tile size.
        /// </summary>
        public Vector3 GetShapeSizeForSpatialPointForm(int p_currentStep, float p_currentPortfolioBookValue)
        {
            PositionSerializedData __positionData = GetPositionData();
            if (__positionData.listBookValue == null)
            {
                return GetShapeSizeForSpatialTileForm();
            }

            float __bookValueRatioCurrentStep = Mathf.Abs(__positionData.listBookValue[p_currentStep]) / p_currentPortfolioBookValue;
            __bookValueRatioCurrentStep = Mathf.Clamp(__bookValueRatioCurrentStep, 0.2f, 1);
            return new Vector3(__bookValueRatioCurrentStep, __bookValueRatioCurrentStep, shapeRenderer.transform.localScale.z);
        }

        public Vector3 GetShapeSizeForSpatialTileForm()
        {
            return new Vector3(0.45f, 0.45f, shapeRenderer.transform.localScale.z);
        }

        public string GetCUSIP()
        {
            return GetPositionData().cusip;
        }

        public Color GetShapeInteriorColor()
        {
            return shapeInteriorRenderer.material.color;
        }

        public PositionSerializedData GetPositionData()
        {
            return _businessObjectData as PositionSerializedData;
        }

        /// <summary>
        /// The random part is drawn from [0.02, 0.04] at initialization, so the offset lies between
        /// -0.081 and -0.061.
        /// </summary>
        public override float GetZOffset()
        {
            return -0.041f - _randomZOffset;
        }

        public void CloseLatestDate()
        {
            GetPositionData().CloseLatestDate();
        }
    }
}
