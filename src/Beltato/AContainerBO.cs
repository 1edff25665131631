/*
 * Base class for business objects whose visible shape comes from a child containable.
 * Initialization clears the container transform, lets a subclass build and choose a containable,
 * and then adopts that containable's renderer as the shape renderer before the base setup runs.
 * After that, alpha, color, card scale and position updates go both to the base object and to the
 * current containable, so _currentContainable must be set before any of these calls.
 */
using UnityEngine;

namespace Beltato
{
    public abstract class AContainerBO : PredefinedSecurity
    {
        [SerializeField]
        protected BaseContainable[] _containables;

        [SerializeField]
        protected Transform _container;

        protected BaseContainable _currentContainable;

        protected float _randomZOffset;

        /// <summary>
        /// Order matters here. InitializeContainer must set _currentContainable, or the next line
        /// throws. shapeRenderer is assigned before base.AInitialize runs.
        /// </summary>
        public override void AInitialize(BusinessObjectSerializedData p_businessObjectData)
        {
            ClearContainer();

            InitializeContainer(p_businessObjectData);

            shapeRenderer = _currentContainable.GetShapeRenderer();

            base.AInitialize(p_businessObjectData);

            UpdateTextsPositions();

            _randomZOffset = Random.Range(0f, 0.01f);
        }

        public override void SetShapeRendererAlpha(float p_alpha)
        {
            base.SetShapeRendererAlpha(p_alpha);

            _currentContainable.SetAlpha(GetAlphaForCurrentVisualIntensityType(p_alpha));
        }

        public override Vector3 GetShapeSizeForSpatialPointForm()
        {
            return new Vector3(0.25f, 0.25f, shapeRenderer.transform.localScale.z);
        }

        public override void SetEquityColor(Color p_color)
        {
            _currentContainable.SetColor(p_color);
        }

        protected abstract void InitializeContainer(BusinessObjectSerializedData p_businessObjectData);

        /// <summary>
        /// Unity defers Destroy to the end of the frame, so childCount and the child indices stay
        /// stable while the loop runs.
        /// </summary>
        protected void ClearContainer()
        {
            int __childrenCount = _container.childCount;
            if (__childrenCount > 0)
            {
                for (int i = 0, __length = __childrenCount; i < __length; i++)
                {
                    Destroy(_container.GetChild(i).gameObject);
                }
            }
        }

        public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            _currentContainable.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
        }

        public override void UpdateGraphicsRenderingTransformLocalPosition()
        {
            base.UpdateGraphicsRenderingTransformLocalPosition();
            _currentContainable.UpdateGraphicsRenderingTransformLocalPosition(transform.localPosition);
        }

        public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
        {
            base.UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
            _currentContainable.UpdateGraphicsRenderingTransformLocalPosition(transform.localPosition + p_localPosition);
        }

        /// <summary>
        /// The random part is drawn from [0, 0.01], so each instance lands between -0.015 and
        /// -0.005 and two containers rarely share one depth.
        /// </summary>
        public override float GetZOffset()
        {
            return -0.005f - _randomZOffset;
        }
    }
}
