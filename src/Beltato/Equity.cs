/*
 * Sizes an equity's shape from its shares-outstanding and close-price series, and manages at most
 * one overlay drawn on it. The shape methods take a fractional step and split it into floor and
 * ceiling indices plus a fraction. They interpolate both series between those indices and either
 * return the size or apply it through SetShapeSize, then refresh the shader position and collider.
 * The overlay is a slope line or a ratio box taken from the pool; its type and instance sit in two
 * fields that the state, rendering and resizing methods all read. SetShapeSize rebuilds an active
 * ratio box, and the rendering methods copy card scale, position and scale vectors into both the
 * shape's material and the overlay's material.
 */
using UnityEngine;
using Beltato.Static;

namespace Beltato
{
    public class Equity : PredefinedSecurity
    {
        /// <summary>
        /// The overlay type currently requested, where NONE means no overlay. The rendering methods
        /// switch on this field rather than on the instance, so the two fields must stay in step.
        /// </summary>
        private Card.EquityGraphicComplementType _currentGraphicComplementState;
        /// <summary>
        /// The overlay being shown, or null. It is cleared as soon as a hide starts, while the
        /// faded-out object is despawned later by its own callback.
        /// </summary>
        private EquityGraphicComplement _currentGraphicComplementInstance;

        /// <summary>
        /// SQUARE gives both sides from the geometric mean of scaled shares and price. RECTANGLE
        /// uses shares for the width and price for the height.
        /// </summary>
        public enum EquityShapeType
        {
            SQUARE,
            RECTANGLE
        }

        /// <summary>
        /// The last layout chosen. ChangeShapeByStep, both Change…ByStep methods and
        /// GetSquaredShapeByStep set it, and ChangeShapeInterpolated flips it.
        /// </summary>
        private EquityShapeType _shapeType;

        /// <summary>
        /// This is null when no overlay is shown, and also while one is only fading out.
        /// </summary>
        public EquityGraphicComplement CurrentGraphicComplement => _currentGraphicComplementInstance;

        /// <summary>
        /// Starts tracking with no overlay. It does not despawn an instance left from an earlier
        /// use.
        /// </summary>
        public override void AInitialize(BusinessObjectSerializedData p_businessObjectData)
        {
            base.AInitialize(p_businessObjectData);
            
            _currentGraphicComplementState = Card.EquityGraphicComplementType.NONE;
            _currentGraphicComplementInstance = null;
        }

        /// <summary>
        /// UpdateColliderForShape runs after the base call, just as it runs after every resize in
        /// this class.
        /// </summary>
        public override void SetColliderEnabled(bool p_enable)
        {
            base.SetColliderEnabled(p_enable);
            
            UpdateColliderForShape();
        }

        /// <summary>
        /// Example: step 2.3 reads indices 2 and 3 with fraction 0.3. A whole step such as 2.0
        /// gives 2 and 2, so the next value equals the current one. Step -0.5 gives -1 and 0 with
        /// fraction 0.5; index -1 reads as zero, so the shape grows from nothing toward step 0.
        /// </summary>
        public void ChangeShapeByStep(float p_currentStep, EquityShapeType p_type)
        {
            int roundedCurrentStep = Mathf.FloorToInt(p_currentStep);
            int roundedNextStep = Mathf.CeilToInt(p_currentStep);
            float stepInterval = p_currentStep - roundedCurrentStep;
            
            _shapeType = p_type;

            switch (_shapeType)
            {
                case EquityShapeType.SQUARE:
                {
                    ChangeSquaredShapeByStep(roundedCurrentStep, roundedNextStep, stepInterval);
                    break;
                }
                case EquityShapeType.RECTANGLE:
                {
                    ChangeRectangularShapeByStep(roundedCurrentStep, roundedNextStep, stepInterval);
                    break;
                }
            }
        }

        /// <summary>
        /// Applies the rectangular layout. Both indices must be valid positions in
        /// listSharesOutstanding and listClosePrice, except that a negative current index reads as
        /// zero. Unlike ChangeSquaredShapeByStep, this method does not replace an out-of-range next
        /// index.
        /// </summary>
        public void ChangeRectangularShapeByStep(int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
        {
            //Rectangular
            _shapeType = EquityShapeType.RECTANGLE;
            
            float valuePriceConversionFactor = 2.0e-2f;
            float valueSharesConversionFactor = 5.0e-4f;
            
            var equityData = GetEquityData();

            float currentShare = p_roundedCurrentStep >= 0 ? equityData.listSharesOutstanding[p_roundedCurrentStep] / (1000.0f * 1000.0f) : 0;
            float nextShare = equityData.listSharesOutstanding[p_roundedNextStep] / (1000.0f * 1000.0f);
            // Shares are divided by one million, interpolated, scaled by 5e-4 and then by the
            // data's sharesConversionFactor. Example with every factor at 1: 200,000,000 shares
            // become 200 and then 0.1, and a close of 50 becomes 1 on the price axis.
            float interpolatedShare = (currentShare + ((nextShare - currentShare) * p_stepInterval)) * valueSharesConversionFactor;
                
            float currentPrice = p_roundedCurrentStep >= 0 ? equityData.listClosePrice[p_roundedCurrentStep] : 0;
            
            float nextPrice = equityData.listClosePrice[p_roundedNextStep];
            float interpolatedPrice = (currentPrice + ((nextPrice - currentPrice) * p_stepInterval)) * valuePriceConversionFactor;
            
            interpolatedShare *= GetEquityData().sharesConversionFactor;
            interpolatedPrice *= GetEquityData().priceConversionFactor;
            
            // Each side is halved, so the example above gives a 0.05 by 0.5 shape. The z value
            // keeps the current depth scale.
            Vector3 shapeSize = new Vector3(interpolatedShare / 2.0f, interpolatedPrice / 2.0f, shapeRenderer.transform.localScale.z);
            
            // SetShapeSize also rebuilds any ratio box, which is why the shader position and
            // collider are refreshed only after it.
            SetShapeSize(shapeSize, true);
            
            UpdateGraphicsRenderingTransformLocalPosition();
            
            UpdateColliderForShape();
        }
        
        /// <summary>
        /// Computes the same size as ChangeRectangularShapeByStep, under the same index rules,
        /// without applying it or changing the recorded layout.
        /// </summary>
        public Vector3 GetRectangularShapeByStep(int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
        {
            //Rectangular
            float valuePriceConversionFactor = 2.0e-2f;
            float valueSharesConversionFactor = 5.0e-4f;
            
            var equityData = GetEquityData();

            float currentShare = p_roundedCurrentStep >= 0 ? equityData.listSharesOutstanding[p_roundedCurrentStep] / (1000.0f * 1000.0f) : 0;
            float nextShare = equityData.listSharesOutstanding[p_roundedNextStep] / (1000.0f * 1000.0f);
            float interpolatedShare = (currentShare + ((nextShare - currentShare) * p_stepInterval)) * valueSharesConversionFactor;
                
            float currentPrice = p_roundedCurrentStep >= 0 ? equityData.listClosePrice[p_roundedCurrentStep] : 0;
            
            float nextPrice = equityData.listClosePrice[p_roundedNextStep];
            float interpolatedPrice = (currentPrice + ((nextPrice - currentPrice) * p_stepInterval)) * valuePriceConversionFactor;
            
            interpolatedShare *= GetEquityData().sharesConversionFactor;
            interpolatedPrice *= GetEquityData().priceConversionFactor;
            
            Vector3 shapeSize = new Vector3(interpolatedShare / 2.0f, interpolatedPrice / 2.0f, shapeRenderer.transform.localScale.z);
            
            return shapeSize;
        }
        
        /// <summary>
        /// Computes the square size without applying it, but it still records SQUARE as the current
        /// layout. Unlike ChangeSquaredShapeByStep, it does not clamp the next index.
        /// </summary>
        public Vector3 GetSquaredShapeByStep(int p_roundedCurrentStep, int p_nextRoundedCurrentStep, float p_stepInterval)
        {
            _shapeType = EquityShapeType.SQUARE;
            
            float priceConversionFactor = 2.0e-2f;
            float sharesConversionFactor = 5.0e-4f;

            var equityData = GetEquityData();

            float currentShare = p_roundedCurrentStep >= 0 ? equityData.listSharesOutstanding[p_roundedCurrentStep] / (1000.0f * 1000.0f) : 0;
            float nextShare = equityData.listSharesOutstanding[p_nextRoundedCurrentStep] / (1000.0f * 1000.0f);
            
            float currentPrice = p_roundedCurrentStep >= 0 ? equityData.listClosePrice[p_roundedCurrentStep] : 0;
            float nextPrice = equityData.listClosePrice[p_nextRoundedCurrentStep];
            
            float interpolatedShare = (currentShare + ((nextShare - currentShare) * p_stepInterval)) * sharesConversionFactor;
            float interpolatedPrice = (currentPrice + ((nextPrice - currentPrice) * p_stepInterval)) * priceConversionFactor;

            // The side is the geometric mean of the scaled shares and price, times
            // squareConversionFactor, and is divided by 1.5 below. Example: values of 0.1 and 1
            // give sqrt(0.1) ≈ 0.316, so the side is about 0.211 with the factor at 1.
            float squaredSize = Mathf.Sqrt(interpolatedShare * interpolatedPrice) * GetEquityData().squareConversionFactor;
            
            Vector3 shapeSize = new Vector3(squaredSize / 1.5f, squaredSize / 1.5f, shapeRenderer.transform.localScale.z);
            
            return shapeSize;
        }
        
        /// <summary>
        /// Applies the square layout in the same order as the rectangular one: resize, then shader
        /// position, then collider.
        /// </summary>
        public void ChangeSquaredShapeByStep(int p_roundedCurrentStep, int p_roundedNextStep, float p_stepInterval)
        {
            _shapeType = EquityShapeType.SQUARE;
            
            float priceConversionFactor = 2.0e-2f;
            float sharesConversionFactor = 5.0e-4f;

            var equityData = GetEquityData();

            float currentShare = p_roundedCurrentStep >= 0 ? equityData.listSharesOutstanding[p_roundedCurrentStep] / (1000.0f * 1000.0f) : 0;
            // Past the end of a list the next value falls back to the current one. The last step
            // therefore holds its size instead of indexing out of range.
            float nextShare =
                p_roundedNextStep < equityData.listSharesOutstanding.Count ? equityData.listSharesOutstanding[p_roundedNextStep] / (1000.0f * 1000.0f) : currentShare;
            
            float currentPrice = p_roundedCurrentStep >= 0 ? equityData.listClosePrice[p_roundedCurrentStep] : 0;
            float nextPrice = p_roundedNextStep < equityData.listClosePrice.Count ? equityData.listClosePrice[p_roundedNextStep] : currentPrice;
            
            float interpolatedShare = (currentShare + ((nextShare - currentShare) * p_stepInterval)) * sharesConversionFactor;
            float interpolatedPrice = (currentPrice + ((nextPrice - currentPrice) * p_stepInterval)) * priceConversionFactor;

            float squaredSize = Mathf.Sqrt(interpolatedShare * interpolatedPrice) * GetEquityData().squareConversionFactor;
            
            Vector3 shapeSize = new Vector3(squaredSize / 1.5f, squaredSize / 1.5f, shapeRenderer.transform.localScale.z);
            
            SetShapeSize(shapeSize, true);
            
            UpdateGraphicsRenderingTransformLocalPosition();
            
            UpdateColliderForShape();
        }

        /// <summary>
        /// Moves the shape part of the way from p_currentScale toward the rectangular target for
        /// the given steps, then applies the result like the other Change methods do. Whatever the
        /// local variable names say, the shares term is scaled by 5e-4 and the price term by 2e-2,
        /// as in the rectangular layout.
        /// </summary>
        public void ChangeShapeInterpolated(
            int p_roundedCurrentStep, 
            int p_roundedNextStep, 
            float p_stepInterval,
            Vector2 p_currentScale,
            float p_factor)
        {
            // The recorded layout flips on every call, whatever the value of p_factor.
            if (_shapeType == EquityShapeType.SQUARE) _shapeType = EquityShapeType.RECTANGLE;
            else _shapeType = EquityShapeType.SQUARE;
            //Rectangular
            float valuePriceConversionFactor = 5.0e-4f;
            float valueSharesConversionFactor = 2.0e-2f;
            
            var equityData = GetEquityData();

            float currentShare = p_roundedCurrentStep >= 0 ? equityData.listSharesOutstanding[p_roundedCurrentStep] / (1000.0f * 1000.0f) : 0;
            float nextShare = equityData.listSharesOutstanding[p_roundedNextStep] / (1000.0f * 1000.0f);
            float interpolatedShare = (currentShare + ((nextShare - currentShare) * p_stepInterval)) * valuePriceConversionFactor;
                
            float currentPrice = p_roundedCurrentStep >= 0 ? equityData.listClosePrice[p_roundedCurrentStep] : 0;
            
            float nextPrice = equityData.listClosePrice[p_roundedNextStep];
            float interpolatedPrice = (currentPrice + ((nextPrice - currentPrice) * p_stepInterval)) * valueSharesConversionFactor;
            
            interpolatedShare *= GetEquityData().sharesConversionFactor;
            interpolatedPrice *= GetEquityData().priceConversionFactor;

            // A linear blend: p_factor 0 keeps the current scale and 1 reaches the target.
            // Example: a current x of 0.2, a target of 0.05 and a factor of 0.5 give 0.125.
            var x = (interpolatedShare / 2.0f - p_currentScale.x) * p_factor + p_currentScale.x;
            var y = (interpolatedPrice / 2.0f - p_currentScale.y) * p_factor + p_currentScale.y;
            
            Vector3 shapeSize = new Vector3(x, y, shapeRenderer.transform.localScale.z);
            
            SetShapeSize(shapeSize, true);
            
            UpdateGraphicsRenderingTransformLocalPosition();
            
            UpdateColliderForShape();
        }
        
        /// <summary>
        /// Switches the overlay only when the requested type differs from the recorded one. Asking
        /// again for the same type changes nothing, not even its values. A new type fades out and
        /// despawns the old overlay, then spawns the new one.
        /// </summary>
        public void ChangeGraphicComplementState(Card.EquityGraphicComplementType p_graphicComplementType, bool p_playShowAnimation, params object[] p_graphicComplementArgs)
        {
            Card.EquityGraphicComplementType _lastGraphicComplementState = _currentGraphicComplementState;
            if (p_graphicComplementType != _lastGraphicComplementState)
            {
                // The old instance is detached at once and finishes its own fade and despawn, so a
                // new overlay can appear while the old one is still fading.
                HideGraphicComplement(_currentGraphicComplementInstance);
                _currentGraphicComplementInstance = null;

                switch (p_graphicComplementType)
                {
                    case Card.EquityGraphicComplementType.SLOPE:
                        ShowSlopeGraphicComplement(p_playShowAnimation);
                        break;
                    case Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL:
                    case Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET:
                    case Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE:
                        // A ratio box needs at least one argument, although
                        // ShowRatioBoxGraphicComplement reads only the type placed ahead of the
                        // arguments in its params array. With no arguments, the state is recorded
                        // as NONE and nothing is spawned. Types not listed here, NONE included,
                        // only hide the old overlay.
                        if (p_graphicComplementArgs.Length > 1)
                            ShowRatioBoxGraphicComplement(p_playShowAnimation, p_graphicComplementType, p_graphicComplementArgs[0], p_graphicComplementArgs[1]);
                        else if (p_graphicComplementArgs.Length > 0) ShowRatioBoxGraphicComplement(p_playShowAnimation, p_graphicComplementType, p_graphicComplementArgs[0]);
                        else p_graphicComplementType = Card.EquityGraphicComplementType.NONE;
                        break;
                }
            }
            // The state is recorded even when nothing was spawned, for example after a switch to
            // NONE.
            _currentGraphicComplementState = p_graphicComplementType;
        }
        
        /// <summary>
        /// Pools the overlay right away with no fade. The instance field is cleared.
        /// </summary>
        public void DespawnCurrentGraphicComplement()
        {
            // The guard checks the state, so the call does nothing when no overlay is tracked.
            if (_currentGraphicComplementState != Card.EquityGraphicComplementType.NONE)
            {
                DespawnGraphicComplement(_currentGraphicComplementInstance);
                _currentGraphicComplementInstance = null;
                _currentGraphicComplementState = Card.EquityGraphicComplementType.NONE;
            }
        }

        /// <summary>
        /// The pool is chosen from the type the instance itself reports. An instance reporting a
        /// type not listed here stays in the scene.
        /// </summary>
        private void DespawnGraphicComplement(EquityGraphicComplement p_graphicComplement)
        {
            switch (p_graphicComplement.GetEquityGraphicComplementType())
            {
                case Card.EquityGraphicComplementType.SLOPE:
                    PoolManager.Instance.Despawn(PoolManager.PoolType.SLOPE_GRAPHIC_COMPLEMENT, p_graphicComplement.gameObject);
                    break;
                case Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL:
                case Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET:
                case Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE:
                    PoolManager.Instance.Despawn(PoolManager.PoolType.RATIO_BOX_GRAPHIC_COMPLEMENT, p_graphicComplement.gameObject);
                    break;
            }
        }

        private void HideGraphicComplement(EquityGraphicComplement p_graphicComplement)
        {
            // The lambda captures the parameter rather than the field, so the despawn reaches this
            // instance even after _currentGraphicComplementInstance has been reset. A null
            // argument means there is nothing to hide.
            p_graphicComplement?.Hide(() => DespawnGraphicComplement(p_graphicComplement));
        }

        /// <summary>
        /// Both overloads push the scale before the position.
        /// </summary>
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
        
        public override void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            // Built with w = 1, the same form used when the value is stored, so the comparison
            // below skips only genuine repeats.
            var vector4 = new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1);
            // When the card scale is unchanged, both the base update and the SetVector are
            // skipped.
            if (vector4 !=  shapeRenderer.material.GetVector("_CardLocalScale"))
            {
                base.UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
                shapeRenderer.material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
            }

            // The overlay's material receives the same card scale, checked against the value
            // stored on that material.
            if (_currentGraphicComplementState != Card.EquityGraphicComplementType.NONE)
            {
                Renderer __graphicComplementRenderer = null;
                switch (_currentGraphicComplementState)
                {
                    case Card.EquityGraphicComplementType.SLOPE:
                        __graphicComplementRenderer = (_currentGraphicComplementInstance as SlopeGraphicComplement).GetLineRenderer();
                        break;
                    case Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL:
                    case Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET:
                    case Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE:
                        __graphicComplementRenderer = (_currentGraphicComplementInstance as AreaRatioGraphicComplement).ratioShapeRenderer;
                        break;
                }

                if (__graphicComplementRenderer != null)
                    if(__graphicComplementRenderer.material.GetVector("_CardLocalScale") != vector4)
                        __graphicComplementRenderer.material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
            }
        }

        /// <summary>
        /// The shape's material receives this object's local position. The overlay receives a
        /// position chosen by its type, plus the local scale of its root transform.
        /// </summary>
        public override void UpdateGraphicsRenderingTransformLocalPosition()
        {
            base.UpdateGraphicsRenderingTransformLocalPosition();
            shapeRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, 1));

            if (_currentGraphicComplementState != Card.EquityGraphicComplementType.NONE)
            {
                Renderer __graphicComplementRenderer = null;
                switch (_currentGraphicComplementState)
                {
                    case Card.EquityGraphicComplementType.SLOPE:
                        __graphicComplementRenderer = (_currentGraphicComplementInstance as SlopeGraphicComplement).GetLineRenderer();
                        // The slope line is given the origin as its position vector.
                        __graphicComplementRenderer.material.SetVector("_TransformLocalPosition",
                            new Vector4(0, 0, 0, 1));
                        break;
                    case Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL:
                    case Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET:
                    case Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE:
                        __graphicComplementRenderer = (_currentGraphicComplementInstance as AreaRatioGraphicComplement).ratioShapeRenderer;
                        
                        // The ratio box receives its renderer's world position, so a move of the
                        // shape or of the box's corner offset reaches the shader.
                        __graphicComplementRenderer.material.SetVector("_TransformLocalPosition",
                            new Vector4(__graphicComplementRenderer.transform.position.x,
                                __graphicComplementRenderer.transform.position.y,
                                __graphicComplementRenderer.transform.position.z,
                                1));
                        break;
                }
                
                // The scale comes from the overlay's root transform, not from its renderer's
                // transform.
                if (__graphicComplementRenderer != null) __graphicComplementRenderer.material.SetVector("_TransformLocalScale", new Vector4(_currentGraphicComplementInstance.transform.localScale.x, _currentGraphicComplementInstance.transform.localScale.y, _currentGraphicComplementInstance.transform.localScale.z, 1));
            }
        }

        /// <summary>
        /// Works like the parameterless version but adds p_localPosition to each position sent to a
        /// shader. The slope line receives only the offset.
        /// </summary>
        public override void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
        {
            base.UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
            shapeRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x + p_localPosition.x, transform.localPosition.y + p_localPosition.y, transform.localPosition.z + p_localPosition.z, 1));

            if (_currentGraphicComplementState != Card.EquityGraphicComplementType.NONE)
            {
                Renderer __graphicComplementRenderer = null;
                switch (_currentGraphicComplementState)
                {
                    case Card.EquityGraphicComplementType.SLOPE:
                        __graphicComplementRenderer = (_currentGraphicComplementInstance as SlopeGraphicComplement).GetLineRenderer();
                        __graphicComplementRenderer.material.SetVector("_TransformLocalPosition",
                            new Vector4(p_localPosition.x,
                                p_localPosition.y,
                                p_localPosition.z,
                                1));
                        break;
                    case Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL:
                    case Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET:
                    case Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE:
                        __graphicComplementRenderer = (_currentGraphicComplementInstance as AreaRatioGraphicComplement).ratioShapeRenderer;
                        
                        __graphicComplementRenderer.material.SetVector("_TransformLocalPosition",
                            new Vector4(__graphicComplementRenderer.transform.position.x + p_localPosition.x,
                                __graphicComplementRenderer.transform.position.y + p_localPosition.y,
                                __graphicComplementRenderer.transform.position.z + p_localPosition.z,
                                1));
                        break;
                }
                
                if (__graphicComplementRenderer != null) __graphicComplementRenderer.material.SetVector("_TransformLocalScale", new Vector4(_currentGraphicComplementInstance.transform.localScale.x, _currentGraphicComplementInstance.transform.localScale.y, _currentGraphicComplementInstance.transform.localScale.z, 1));
            }
        }

        /// <summary>
        /// Spawns a slope line from the pool, parents it to this equity 0.01 toward negative z, and
        /// passes slope and correlation as its arguments.
        /// </summary>
        private void ShowSlopeGraphicComplement(bool p_playShowAnimation)
        {
            var __graphicComplement = PoolManager.Instance.Spawn(PoolManager.PoolType.SLOPE_GRAPHIC_COMPLEMENT)
                .GetComponent<SlopeGraphicComplement>();
            __graphicComplement.transform.parent = transform;
            __graphicComplement.transform.localPosition = Vector3.back  * .01f;
            var equityData = GetEquityData();
            // An animated show starts at alpha 0 and fades in. Otherwise the line starts at the
            // shape's current alpha and Show is not called.
            __graphicComplement.AInitialize(p_playShowAnimation ? 0 : GetShapeRendererAlpha(), 
                new object[]
                {
                    equityData.slope,
                    equityData.correlation
                });
            
            if(p_playShowAnimation)
                __graphicComplement.Show();
            
            _currentGraphicComplementInstance = __graphicComplement;
        }

        /// <summary>
        /// Spawns and sets up a ratio box. p_graphicComplementArgs[0] must be its type, which
        /// selects accrualRatio, bookToMarket or earningsToPrice as the ratio; later elements are
        /// not read.
        /// </summary>
        private void ShowRatioBoxGraphicComplement(bool p_playShowAnimation, params object[] p_graphicComplementArgs)
        {
            var __graphicComplement = PoolManager.Instance.Spawn(PoolManager.PoolType.RATIO_BOX_GRAPHIC_COMPLEMENT)
                .GetComponent<AreaRatioGraphicComplement>();
            
            __graphicComplement.transform.parent = transform;
            // The box is placed half the shape renderer's x scale to the right, half its y scale
            // down and 0.01 toward negative z. SetShapeSize repeats this placement after each
            // resize.
            __graphicComplement.transform.localPosition = new Vector3(shapeRenderer.transform.localScale.x / 2, shapeRenderer.transform.localScale.y / -2, -.01f);
            // This must come before AInitialize, because its BuildRatio sizes the box from this
            // transform.
            __graphicComplement.AssignShapeRendererTransform(shapeRenderer.transform);
            
            float __ratioValue = 0;
            var equityData = GetEquityData();
            switch ((Card.EquityGraphicComplementType)p_graphicComplementArgs[0])
            {
                case Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL:
                    __ratioValue = (float)equityData.accrualRatio;
                    break;
                case Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET:
                    __ratioValue = equityData.bookToMarket;
                    break;
                case Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE:
                    __ratioValue = equityData.earningsToPrice;
                    break;
            }
            
            __graphicComplement.AInitialize(p_playShowAnimation ? 0 : GetShapeRendererAlpha(), 
                new object[]
                {
                    p_graphicComplementArgs[0],
                    __ratioValue
                });
            
            // While the shape itself is inactive the fade-in is skipped, and the box stays at its
            // starting alpha of 0.
            if(p_playShowAnimation && shapeRenderer.gameObject.activeSelf)
                __graphicComplement.Show();

            _currentGraphicComplementInstance = __graphicComplement;

            // The new box's material is seeded with the shape's card scale and with its own local
            // position and scale, so these values are set before any rendering update reaches it.
            var __cardLocalScale = shapeRenderer.material.GetVector("_CardLocalScale");
            var __ratioShapeRenderer = __graphicComplement.ratioShapeRenderer;
            __ratioShapeRenderer.material.SetVector("_CardLocalScale",
                new Vector4(__cardLocalScale.x, __cardLocalScale.y, __cardLocalScale.z, 1));
            __ratioShapeRenderer.material.SetVector("_TransformLocalPosition", new Vector4(__ratioShapeRenderer.transform.localPosition.x,
                __ratioShapeRenderer.transform.localPosition.y, __ratioShapeRenderer.transform.localPosition.z, 1));
            __ratioShapeRenderer.material.SetVector("_TransformLocalScale", new Vector4(__ratioShapeRenderer.transform.localScale.x, __ratioShapeRenderer.transform.localScale.y, __ratioShapeRenderer.transform.localScale.z, 1));
        }

        /// <summary>
        /// After the base resize, an active ratio box is re-anchored to the shape and rebuilt,
        /// because its size is a fraction of the shape's area. Example: with ratio 0.25, a shape
        /// growing from 1 by 1 to 2 by 1 turns a 0.5 by 0.5 box into a 1 by 0.5 box.
        /// </summary>
        public override void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders)
        {
            base.SetShapeSize(p_shapeSize, p_updateColliders);
            if (_currentGraphicComplementInstance != null)
            {
                if (_currentGraphicComplementInstance.GetEquityGraphicComplementType() == Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL ||
                    _currentGraphicComplementInstance.GetEquityGraphicComplementType() == Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET ||
                    _currentGraphicComplementInstance.GetEquityGraphicComplementType() == Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE)
                {
                    float __ratioValue = 0;
                    if (_currentGraphicComplementInstance.GetEquityGraphicComplementType() == Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL)
                    {
                        __ratioValue = (float) GetEquityData().accrualRatio;
                    }
                    else if (_currentGraphicComplementInstance.GetEquityGraphicComplementType() == Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET)
                    {
                        __ratioValue = GetEquityData().bookToMarket;
                    }
                    else if (_currentGraphicComplementInstance.GetEquityGraphicComplementType() == Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE)
                    {
                        __ratioValue = GetEquityData().earningsToPrice;
                    }

                    _currentGraphicComplementInstance.transform.localPosition = new Vector3(shapeRenderer.transform.localScale.x / 2, shapeRenderer.transform.localScale.y / -2, -.01f);
                    (_currentGraphicComplementInstance as AreaRatioGraphicComplement).AssignShapeRendererTransform(shapeRenderer.transform);
                    (_currentGraphicComplementInstance as AreaRatioGraphicComplement).UpdateGraphicComponent(_currentGraphicComplementState, __ratioValue);
                }
            }
        }
        
        /// <summary>
        /// Colours the shape by the sign of bookValue: zero or above takes the long colour, and
        /// below zero takes the short one.
        /// </summary>
        public void ChangeColorByBookValueByStep(float p_currentStep)
        {
            Renderer __shapeRenderer = shapeRenderer.GetComponent<Renderer>();
            
            Color __targetColor = GetEquityData().bookValue >= 0 ? GridColors.LongPositionColor : GridColors.ShortPositionColor;

            __shapeRenderer.material.color = __targetColor;
        }

        /// <summary>
        /// Throws InvalidCastException if the held data is not an EquitySerializedData.
        /// </summary>
        public EquitySerializedData GetEquityData()
        {
            return (EquitySerializedData)_businessObjectData;
        }
        
        /// <summary>
        /// Reads the value object held on the data; the cast throws if that object is not an
        /// EquityVO.
        /// </summary>
        public EquityVO GetEquityVO()
        {
            return (EquityVO)GetEquityData()._securityVO;
        }

        public override Security.SecurityType GetSecurityType()
        {
            return Security.SecurityType.EQUITY;
        }

        public EquityShapeType GetEquityShapeType()
        {
            return _shapeType;
        }
    }
}
