/*
 * Draws a ratio box over an equity shape: a rectangle whose area is the absolute ratio times the
 * shape's area, with the shape's aspect, coloured by the ratio's sign. The owner must pass in the
 * shape's transform through AssignShapeRendererTransform before AInitialize or
 * UpdateGraphicComponent, because BuildRatio reads it. Show and Hide fade the material alpha over
 * 0.4 seconds through the tween service made in AInitialize. SetAlpha only acts while the
 * renderer's GameObject is active.
 */
using System;
using UnityEngine;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato
{
    public class AreaRatioGraphicComplement : EquityGraphicComplement
    {
        private Transform shapeRendererTransform;
        private ITweenService _showHideTweenService;
        
        private Card.EquityGraphicComplementType whichTypeOfAreaRatio;

        public MeshRenderer ratioShapeRenderer;

        [SerializeField]
        private Transform _ratioTransform;
        
        private float _ratio;

        public void AssignShapeRendererTransform(Transform p_shapeRendererTransform)
        {
            shapeRendererTransform = p_shapeRendererTransform;
        }

        /// <summary>
        /// Expects args[0] to be the overlay type and args[1] a boxed float; the unboxing cast
        /// throws if args[1] is boxed as another numeric type. SetAlpha runs after BuildRatio so
        /// the colour BuildRatio assigns does not replace the starting alpha.
        /// </summary>
        public override void AInitialize(float p_startingAlpha, params object[] p_graphicComponentArgs)
        {
            _showHideTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            
            whichTypeOfAreaRatio = (Card.EquityGraphicComplementType)p_graphicComponentArgs[0];
            
            BuildRatio((float)p_graphicComponentArgs[1]);
            
            SetAlpha(p_startingAlpha);
        }

        public override void UpdateGraphicComponent(params object[] p_graphicComponentArgs)
        {
            whichTypeOfAreaRatio = (Card.EquityGraphicComplementType)p_graphicComponentArgs[0];
            
            BuildRatio((float)p_graphicComponentArgs[1]);
        }

        public override void Show()
        {
            // The object is activated first because SetAlpha ignores an inactive GameObject, and
            // the tween would otherwise change nothing.
            ratioShapeRenderer.gameObject.SetActive(true);
            
            _showHideTweenService.StartNewTween(ratioShapeRenderer.material.color.a, 1, 0.4f, EaseType.LINEAR, (p_value) =>
            {
                SetAlpha(p_value);
            });
            
        }

        public override void Hide(Action p_callbackHideGraphicComplement)
        {
            _showHideTweenService.StartNewTween(ratioShapeRenderer.material.color.a, 0,  0.4f, EaseType.LINEAR, (p_value) =>
            {
                SetAlpha(p_value);
            }, () =>
            {
                // The callback runs before deactivation, and Equity uses it to return this object
                // to its pool.
                p_callbackHideGraphicComplement?.Invoke();
                
                ratioShapeRenderer.gameObject.SetActive(false);
            });
        }

        public override void SetAlpha(float p_alpha)
        {
            if (ratioShapeRenderer.gameObject.activeSelf)
            {
                Color newAlpha = new Color(ratioShapeRenderer.material.color.r,
                    ratioShapeRenderer.material.color.g,
                    ratioShapeRenderer.material.color.b,
                    p_alpha);
                ratioShapeRenderer.material.color = newAlpha;

                if (p_alpha > 0)
                    ratioShapeRenderer.enabled = true;
                else
                    ratioShapeRenderer.enabled = false;
            }
            
        }

        public override Card.EquityGraphicComplementType GetEquityGraphicComplementType()
        {
            return whichTypeOfAreaRatio;
        }
        
        private void BuildRatio(float p_ratio)
        {
            float ratio = p_ratio;
            float ratioAbs = Mathf.Abs(ratio);
            
            float shapeTotalArea = shapeRendererTransform.localScale.x * shapeRendererTransform.localScale.y;
            float shapeScaleProportion = shapeRendererTransform.localScale.y / shapeRendererTransform.localScale.x;
            
            // rwidth reduces to sqrt(|ratio|) times the shape width, and rheight to sqrt(|ratio|)
            // times its height. Example: a 2 by 1 shape with ratio 0.25 gives area 2, proportion
            // 0.5, width sqrt(0.25*2/0.5)=1 and height 0.5, which is a quarter of the shape's
            // area.
            float rwidth = Mathf.Sqrt((ratioAbs * shapeTotalArea) / shapeScaleProportion);
            float rheight = rwidth * shapeScaleProportion;

            // A zero-width shape makes the proportion infinite and the height NaN, so the previous
            // box scale is kept.
            if (!float.IsNaN(rwidth) && !float.IsNaN(rheight))
            {
                _ratioTransform.localScale = new Vector3(rwidth, rheight);
            }
            
            // A ratio of zero takes the negative colour. This sets the whole colour, alpha
            // included.
            ratioShapeRenderer.material.color = ratio > 0 ? SecurityValueCard.PositiveColor : SecurityValueCard.NegativeColor;

            var newPosition = _ratioTransform.localPosition;

            // A box larger than the shape (|ratio| above 1) goes to the other depth from a smaller
            // one.
            if (ratioAbs > 1)
            {
                newPosition.z = 0.001f;
            }
            else
            {
                newPosition.z = -0.001f;
            }
            
            _ratioTransform.localPosition = newPosition;
        }
    }
}
