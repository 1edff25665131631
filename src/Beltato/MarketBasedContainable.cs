/*
 * Containable with an extra mesh that shows a market type. The mesh is picked from a serialized
 * market-to-mesh list and tinted with a fixed color. Its material receives alpha, card scale and
 * transform values alongside the base shape renderer. AInitialize sets the market shape's starting
 * alpha to match the main shape's material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    public class MarketBasedContainable : BaseContainable
    {
        [SerializeField]
        private List<MarketMeshPair> _listMeshMarketType;

        [SerializeField]
        protected Color _marketShapeColor;

        [SerializeField]
        protected MeshFilter _marketShape;

        [SerializeField]
        protected Renderer _marketShapeRenderer;

        public override void AInitialize(MarketType p_marketType)
        {
            SetMarket(p_marketType);

            var __oldMarketShapeColor = _marketShapeColor;
            __oldMarketShapeColor.a = _shapeRenderer.material.color.a;
            _marketShapeRenderer.material.color = __oldMarketShapeColor;
        }

        public override MeshRenderer GetShapeRenderer()
        {
            return _shapeRenderer;
        }

        /// <summary>
        /// An alpha of zero or below hides the market shape instead of writing alpha. Otherwise the
        /// value goes to whichever property the shader has, _Color first and then _Alpha; a shader
        /// with neither is only enabled.
        /// </summary>
        public override void SetAlpha(float p_alpha)
        {
            base.SetAlpha(p_alpha);

            if (p_alpha <= 0)
            {
                _marketShapeRenderer.enabled = false;
            }
            else
            {
                _marketShapeRenderer.enabled = true;
                if (_marketShapeRenderer.material.HasProperty("_Color"))
                {
                    _marketShapeRenderer.material.color = new Color(_marketShapeRenderer.material.color.r, _marketShapeRenderer.material.color.g, _marketShapeRenderer.material.color.b, p_alpha);
                }
                else if(_marketShapeRenderer.material.HasProperty("_Alpha"))
                {
                    _marketShapeRenderer.material.SetFloat("_Alpha", p_alpha);
                }
            }
        }

        public override void SetColor(Color p_color)
        {
            _shapeRenderer.material.color = PortfolioColors.GetColorByMode();
        }

        /// <summary>
        /// List.Find returns the first pair whose key matches. With no match it returns a default
        /// pair, whose null Value clears the mesh.
        /// </summary>
        public override void SetMarket(MarketType p_marketType)
        {
            _marketShape.mesh = _listMeshMarketType.Find(m => m.Key == p_marketType).Value;
        }

        /// <summary>
        /// The vector is written only when it differs from the material's current value, with w
        /// fixed at 1 on both sides of the comparison.
        /// </summary>
        public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            Vector4 __cardLocalScale = new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1);

            if (_marketShapeRenderer.material.HasProperty("_CardLocalScale") && __cardLocalScale != _marketShapeRenderer.material.GetVector("_CardLocalScale"))
            {
                _marketShapeRenderer.material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
            }
        }

        public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
        {
            if(_marketShapeRenderer.material.HasProperty("_TransformLocalPosition"))
            {
                _marketShapeRenderer.material.SetVector("_TransformLocalPosition", new Vector4(p_localPosition.x, p_localPosition.y, p_localPosition.z, 1));
            }
            
            // Scale comes from the market shape's own transform rather than from the caller, so it
            // follows any scaling of that child.
            if(_marketShapeRenderer.material.HasProperty("_TransformLocalScale"))
            {
                _marketShapeRenderer.material.SetVector("_TransformLocalScale", new Vector4(_marketShapeRenderer.transform.localScale.x, _marketShapeRenderer.transform.localScale.y, _marketShapeRenderer.transform.localScale.z, 1));
            }
        }

        /// <summary>
        /// Being serializable lets the market-to-mesh list be filled in the Unity Inspector.
        /// </summary>
        [System.Serializable]
        private struct MarketMeshPair
        {
            public MarketType Key;
            public Mesh Value;
        }
    }
}
