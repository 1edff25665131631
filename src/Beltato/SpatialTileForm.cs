/*
 * Lays a card's business objects out as tiles placed by two axis values at the current step, and
 * animates changes of step, scale, axis value type and form. Activate reads the form flags from
 * its arguments, creates the objects, and then either plays a transition from the previous form
 * (spatial point, stacked tile or table) or updates every object and connector and finishes at
 * once. Each per-step update positions an object between the current and next step. It refreshes
 * visuals that depend on the object's type and shows or hides the object against the card bounds.
 * The scaling methods work out a new min/max scaling and apply it only by raising
 * onRequestCardSetMinMaxScaling, either at once or through _scaleLevelChangeTweenService. An axis
 * value type change takes the moving objects out of _dictBusinessObjectInstances while its tween
 * runs, and puts the full set back through _axisTransitionCompletion, which every later scaling or
 * axis change runs first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;

namespace Beltato {
    /// <summary>
    /// Tile form of AxisForm: objects keep their shape sizes here, and visibility depends on
    /// activation, the filter map and whether the object lies inside the card.
    /// </summary>
    public class SpatialTileForm : AxisForm {
        /// <summary>
        /// Tween progress mapped to [-1, 1] by the axis value type transition, used to detect the
        /// moment the progress crosses zero. It persists between transitions and changes only while
        /// an alpha callback is supplied.
        /// </summary>
        private float _range;
        /// <summary>
        /// Non-null only between the start of an axis value type transition and its completion.
        /// When run, it puts the full instance dictionary back in place and invokes that
        /// transition's finish callback.
        /// </summary>
        private Action _axisTransitionCompletion;

        // Runs the completion of an axis value type transition whose tween will no longer finish.
        private void CompletePendingAxisTransition() {
            // The field is cleared before invoking, so the completion runs at most once even if
            // its callback starts a new transition that calls this method again.
            Action __completion = _axisTransitionCompletion;
            _axisTransitionCompletion = null;
            __completion?.Invoke();
        }

        /// <summary>
        /// Raised with (this form, previous form, progress 0..1) on each tick of a form-to-form
        /// transition.
        /// </summary>
        public override event Action<FormType, FormType, float> onTransitionStep;
        /// <summary>
        /// The only way this class changes the card's scaling: it reads _cardData.minScaling and
        /// maxScaling but leaves writing them to whoever handles this event.
        /// </summary>
        public override event Action<Vector2, Vector2> onRequestCardSetMinMaxScaling;

        /// <summary>
        /// p_dataArgs must hold at least five entries: [0] a Card.BusinessObjectTextsShowType, [1]
        /// hide-out-of-card flag, [2] business object colliders flag, [3] connector colliders flag,
        /// [4] passed through to CreateFormBusinessObjects. A wrong type in any of the first four
        /// throws on its cast.
        /// </summary>
        public override void Activate(ref CardSerializedData p_cardData, FormType p_previousFormType, object[] p_previousFormArgs, Action p_callbackTransitionFinish, params object[] p_dataArgs) {
            base.Activate(ref p_cardData, p_previousFormType, p_previousFormArgs, p_callbackTransitionFinish, p_dataArgs);
            
            // Change the businessObjects texts to ticker or percentage.
            ChangeBusinessObjectTextsState((Card.BusinessObjectTextsShowType) p_dataArgs[0]);
            
            // Flag to indicate if the businessObjects and the connectors are outside the card limits to hide them.
            _hideObjectsOutOfCard = (bool) p_dataArgs[1];
            
            // Flags to indicate if the businessObjects and the connectors can receive mouse inputs by their colliders.
            _businessObjectCollidersEnabled = (bool) p_dataArgs[2];
            // All four settings from p_dataArgs are stored before CreateFormBusinessObjects runs.
            _connectorCollidersEnabled = (bool) p_dataArgs[3];
            
            // Create the form objects.
            CreateFormBusinessObjects(p_cardData, p_dataArgs[4]);

            // With a previous form, the transition method owns p_callbackTransitionFinish and
            // invokes it when its tween ends. With FormType.NONE, everything is placed for the
            // current step right away.
            if (p_previousFormType != FormType.NONE) {
                PlayTransitionFromForm(p_previousFormType, p_previousFormArgs, p_callbackTransitionFinish);
            } else {
                // Update the businessObjects and connectors to the used portfolio.
                UpdateAllBusinessObjectsRepresentation();
                UpdateAllConnectorsRepresentation();
                
                // Invoked synchronously here, before Activate returns.
                p_callbackTransitionFinish?.Invoke();
            }
        }

        /// <summary>
        /// Adds nothing to the base; whatever the base returns is passed on as the next form's
        /// previous-form arguments.
        /// </summary>
        public override object[] Deactivate(FormType p_nextFormType = FormType.NONE) {
            return base.Deactivate(p_nextFormType);
        }

        /// <summary>
        /// Only p_dataArg[0] (the step) is forwarded to the base, so p_dataArg needs at least one
        /// element. The type checks below then give the new object its tile shape. Securities are
        /// prepared only when activated and present at the current step, while positions and
        /// portfolios are always reset. Other types are returned as the base built them.
        /// </summary>
        public override BusinessObject AddBusinessObject(BusinessObjectSerializedData p_businessObjectData, params object[] p_dataArg) {
            // SPATIAL_TILE_FORM
            // dataArg[0] - Step.
            BusinessObject __businessObject = base.AddBusinessObject(p_businessObjectData, p_dataArg[0]);
            
            // Hide the texts.
            if (__businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY) {
                // Mathf.FloorToInt of the integral roundedCurrentStepInPage returns the same step,
                // so the check uses the current step as is.
                if (__businessObject.IsActivated()) {
                    if (__businessObject.DoesExistInStep(Mathf.FloorToInt(_cardData.roundedCurrentStepInPage))) {
                        Security __security = (Security) __businessObject;
                        // Groups only get their shape size back. Every other security type is
                        // handled as a PredefinedSecurity and shows its symbol and its return for
                        // this step.
                        if (__security.GetSecurityType() == Security.SecurityType.SECURITY_GROUP) {
                            SecurityGroup __securityGroup = (SecurityGroup) __security;
                            
                            // Set the object to its shape size.
                            __securityGroup.ResetShapeSize();
                        }
                        else {
                            // This cast assumes every non-group security here is a
                            // PredefinedSecurity.
                            PredefinedSecurity __predefinedSecurity = (PredefinedSecurity) __security;
                            
                            // Show the symbol.
                            __predefinedSecurity.ShowSymbolText();
                            
                            // Show the return.
                            __predefinedSecurity.ShowReturnText(Mathf.FloorToInt(_cardData.roundedCurrentStepInPage));
                        }
                    }
                }
            }
            else if (__businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION) {
                // Positions are resized only; their ticker text is left alone.
                Position __position = (Position) __businessObject;
                
                // Set the object to its shape size.
                __position.ResetShapeSize();
            }
            else if (__businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.PORTFOLIO) {
                // Portfolios are reset whether or not they are activated or exist in the current
                // step.
                Portfolio __portfolio = (Portfolio) __businessObject;
                
                // Set the object to its shape size.
                __portfolio.ResetShapeSize();
            }
            
            // Cash and any other type reach this line without tile-specific setup.
            return __businessObject;
        }

        #region TICKER/PERCENTAGE
        /// <summary>
        /// Cancelling both fades first keeps a running fade from overwriting the alphas set below
        /// on its next tick.
        /// </summary>
        public override void ChangeBusinessObjectTextsState(Card.BusinessObjectTextsShowType p_businessObjectTextsShowType) {
            // Force the ending on the texts' tween.
            _tickerTextsAlphaTweenService.CancelTween();
            _percentageTextsAlphaTweenService.CancelTween();
            
            // This stored value is what ChangeBusinessObjectTextsStateWithFade compares against to
            // skip repeated requests.
            _businessObjectTextsShowType = p_businessObjectTextsShowType;

            // Only one of the two alphas can be 1. A show type other than TICKER or PERCENTAGE
            // hides both.
            _tickerTextsAlpha = _businessObjectTextsShowType == Card.BusinessObjectTextsShowType.TICKER ? 1f : 0f;
            _percentageTextsAlpha = _businessObjectTextsShowType == Card.BusinessObjectTextsShowType.PERCENTAGE ? 1f : 0f;
            
            SetTickerTextsAlpha(_tickerTextsAlpha);
            // SetPercentageTextsAlpha is applied after the ticker alpha, using the same instant
            // values and no tween.
            SetPercentageTextsAlpha(_percentageTextsAlpha);
        }
        
        /// <summary>
        /// Fades from the current, possibly mid-fade, alphas to the target ones, with a duration
        /// proportional to how far each alpha has to travel.
        /// </summary>
        public override void ChangeBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType p_businessObjectTextsShowType) {
            // A repeated request for the current type leaves any running fade alone.
            if (p_businessObjectTextsShowType == _businessObjectTextsShowType) return;

            _businessObjectTextsShowType = p_businessObjectTextsShowType;

            float __finalTickerAlpha = _businessObjectTextsShowType == Card.BusinessObjectTextsShowType.TICKER ? 1f : 0f;
            // Sqrt(Pow(d, 2)) is |d|, so a full 0→1 swing takes 0.35 s. From a mid-fade alpha of
            // 0.4 to 1 it takes 0.6 × 0.35 = 0.21 s.
            float __tickerTweenDuration = Mathf.Sqrt(Mathf.Pow(__finalTickerAlpha - _tickerTextsAlpha, 2)) * 0.35f;
            _tickerTextsAlphaTweenService.StartNewTween(
                _tickerTextsAlpha, __finalTickerAlpha,
                __tickerTweenDuration, EaseType.LINEAR,
                (p_value) => {
                    // The field tracks the animated value so a later fade or
                    // ChangeBusinessObjectTextsState starts from where this one stopped.
                    _tickerTextsAlpha = p_value;
                    
                    SetTickerTextsAlpha(_tickerTextsAlpha);
                }
            );
            
            float __finalPercentageAlpha = _businessObjectTextsShowType == Card.BusinessObjectTextsShowType.PERCENTAGE ? 1f : 0f;
            // The percentage fade is timed separately, so the two fades can have different lengths
            // when a previous fade was cut short.
            float __percentageTweenDuration = Mathf.Sqrt(Mathf.Pow(__finalPercentageAlpha - _percentageTextsAlpha, 2)) * 0.35f;
            _percentageTextsAlphaTweenService.StartNewTween(
                _percentageTextsAlpha, __finalPercentageAlpha,
                __percentageTweenDuration, EaseType.LINEAR,
                (p_value) => {
                    // Same bookkeeping as the ticker fade: the field always holds the last applied
                    // percentage alpha.
                    _percentageTextsAlpha = p_value;
                    
                    SetPercentageTextsAlpha(_percentageTextsAlpha);
                }
            );
        }

        /// <summary>
        /// Does nothing before the instance dictionary exists, so it can be called during
        /// Activate's text setup.
        /// </summary>
        public override void SetTickerTextsAlpha(float p_tickerAlpha) {
            if (_dictBusinessObjectInstances == null) return;
            
            // Every business object type except POSITION receives the alpha, including cash and
            // portfolios.
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __pair in _dictBusinessObjectInstances) {
                // Position doesn't have this text.
                if (__pair.Key != BusinessObject.BusinessObjectType.POSITION) {
                    foreach (BusinessObject __businessObject in __pair.Value.Values) {
                        __businessObject.SetTickerTextAlpha(p_tickerAlpha);
                    }
                }
            }
        }
        #endregion
        
        #region BUSINESS_OBJECT_MANIPULATION
        /// <summary>
        /// Re-places every instance at the card's current step. The card's min/max risk-return
        /// values are reset before the loop, so whatever the updates below compute into them starts
        /// from this pass only.
        /// </summary>
        public override void UpdateAllBusinessObjectsRepresentation() {
            if (_dictBusinessObjectInstances == null) return;
            
            _cardData.ResetMinMaxRiskReturn();
            
            foreach (Dictionary<string, BusinessObject> __dictInstance in _dictBusinessObjectInstances.Values) {
                foreach (BusinessObject __businessObject in __dictInstance.Values) {
                    // Next step is the ceiling of the fractional step. For example, with
                    // currentStepInPage 2.3 and roundedCurrentStepInPage 2, the object is placed
                    // between steps 2 and 3. At exactly 2.0 both steps are 2.
                    UpdateBusinessObjectRepresentation(__businessObject, _cardData.roundedCurrentStepInPage, Mathf.CeilToInt(_cardData.currentStepInPage));
                }
            }
        }
        
        /// <summary>
        /// Untyped entry point: the argument must be a BusinessObject or the cast throws.
        /// </summary>
        public override void UpdateBusinessObjectRepresentation(object p_businessObject) {
            UpdateBusinessObjectRepresentation((BusinessObject) p_businessObject, _cardData.roundedCurrentStepInPage, Mathf.CeilToInt(_cardData.currentStepInPage));
        }
        #endregion
        
        /// <summary>
        /// An object is shown only if it exists at the current step, is activated, and its filter
        /// flag is true. Otherwise it is deactivated. Both the type and the unique ID must be keys
        /// of _dictFilteredBusinessObjects, or the lookup throws.
        /// </summary>
        protected override void UpdateBusinessObjectRepresentation(BusinessObject p_businessObject, int p_roundedCurrentStep, int p_roundedNextStep) {
            // Fraction of the way from the current step toward the next. For example,
            // currentStepInPage 4.75 with rounded step 4 gives 0.75, used for both position and
            // shape blending.
            float __alphaBetweenSteps = _cardData.currentStepInPage - p_roundedCurrentStep;
            
            if (p_businessObject.DoesExistInStep(p_roundedCurrentStep) && p_businessObject.IsActivated() && _dictFilteredBusinessObjects[p_businessObject.GetBusinessObjectType()][p_businessObject.GetUniqueID()]) {
                // The position is blended between p_roundedCurrentStep and p_roundedNextStep by
                // __alphaBetweenSteps and applied as a local position on the card.
                Vector3 __newBusinessObjectPosition = GetBusinessObjectPositionInsideCard(p_businessObject, p_roundedCurrentStep, p_roundedNextStep, __alphaBetweenSteps);
                p_businessObject.transform.localPosition = __newBusinessObjectPosition;
                
                BusinessObject.BusinessObjectType __businessObjectType = p_businessObject.GetBusinessObjectType();
                switch (__businessObjectType) {
                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        Portfolio __portfolio = (Portfolio) p_businessObject;

                        // Only STRATEGY_SUB portfolios renumber themselves per step.
                        if (__portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB) {
                            __portfolio.UpdatePortfolioNumberForStep(p_roundedCurrentStep);
                        }
                        
                        // Update all values from the active portfolio.
                        if (__portfolio.GetUniqueID() == _cardData.activePortfolioID) {
                            // Only the first Cash instance is updated. When there is none, the
                            // cash text is skipped but UpdateToStep still runs.
                            List<Cash> __listCash = GetBusinessObjectListByType<Cash>(BusinessObject.BusinessObjectType.CASH);
                            if (__listCash != null && __listCash.Count > 0) {
                                // A step outside listCurrentCash, negative or past the end, shows
                                // 0 instead of indexing out of range.
                                if (p_roundedCurrentStep >= 0 && p_roundedCurrentStep < __portfolio.GetPortfolioData().listCurrentCash.Count) __listCash[0].UpdateCashInfoText(__portfolio.GetPortfolioData().listCurrentCash[p_roundedCurrentStep]);
                                else __listCash[0].UpdateCashInfoText(0);
                            }
                            
                            // This method will also calculate the minimum and maximum y-axis value for the card.
                            __portfolio.UpdateToStep(p_roundedCurrentStep, p_roundedNextStep, __alphaBetweenSteps);
                        }
                        break;
                    // Only EQUITY securities are reshaped per step, and each is cast to Equity.
                    // Other securities keep the shape set when they were added.
                    case BusinessObject.BusinessObjectType.SECURITY:
                        // Update only squared securities. They don't have vertex because they have a custom shape.
                        if (((Security) p_businessObject).GetSecurityType() == Security.SecurityType.EQUITY) {
                            ((Equity) p_businessObject).ChangeSquaredShapeByStep(p_roundedCurrentStep, p_roundedNextStep, __alphaBetweenSteps);
                        }
                        break;
                    // Positions have their symbol hidden and their interior colour reset on every
                    // update.
                    case BusinessObject.BusinessObjectType.POSITION:
                        Position __position = (Position) p_businessObject;
                        __position.HideSymbolText();
                        
                        __position.UpdateShapeInteriorColorForPositionType(p_roundedCurrentStep); // Force the original color.
                        break;
                    case BusinessObject.BusinessObjectType.CASH:
                        // The cast runs before the null check; casting null is allowed, so a
                        // missing active portfolio falls through to the text 0 below.
                        Portfolio __activePortfolioObject = (Portfolio) GetActivePortfolioObject();
                        if (__activePortfolioObject != null && __activePortfolioObject.IsActivated() && __activePortfolioObject.DoesExistInStep(p_roundedCurrentStep)) {
                            // This writes the same value as the active-portfolio branch above, so
                            // the cash text is correct whichever of the two objects is visited
                            // last.
                            if (p_roundedCurrentStep >= 0 && p_roundedCurrentStep < __activePortfolioObject.GetPortfolioData().listCurrentCash.Count) ((Cash) p_businessObject).UpdateCashInfoText(__activePortfolioObject.GetPortfolioData().listCurrentCash[p_roundedCurrentStep]);
                            else ((Cash) p_businessObject).UpdateCashInfoText(0);
                        }
                        else {
                            ((Cash) p_businessObject).UpdateCashInfoText(0);
                        }
                        break;
                }
                // The percentage text, visibility and clipping are refreshed only for objects
                // inside the card. Objects outside are deactivated below.
                if (IsBusinessObjectInsideCard(p_businessObject)) {
                    p_businessObject.ChangePercentageTextByStep(p_roundedCurrentStep);

                    // While isAnimating is set, a form transition owns the object's active state,
                    // so it stays inactive here even though it is inside the card.
                    if (p_businessObject.gameObject.activeSelf == false) {
                        // Only change the state to active if the transition animation for the SpatialTileForm is not playing.
                        if (!p_businessObject.isAnimating) p_businessObject.gameObject.SetActive(true);
                    }
                    
                    // There are some businessObjects that don't have a renderer component that requires to update its rendering.
                    if (_hideObjectsOutOfCard) {
                        // The area used for clipping is the card shrunk by 0.5775 on each axis,
                        // and its position is moved by 0.28875, exactly half that amount. For
                        // example, size (10, 6) becomes (9.4225, 5.4225).
                        Vector2 __dir = _cardData.cardSize;
                        __dir.x -= 0.5775f;
                        __dir.y -= 0.5775f;
                        Vector3 __position = _cardData.cardPosition;
                        __position.x -= 0.28875f;
                        __position.y -= 0.28875f;
                        
                        p_businessObject.UpdateGraphicsRendering(__position, __dir);
                    }
                }
                else {
                    // Outside the card the object is turned off every time, even when it is
                    // already inactive.
                    p_businessObject.gameObject.SetActive(false);
                }
            }
            else {
                // Fails any of the existence, activation or filter checks: deactivate only if
                // currently active.
                if (p_businessObject.gameObject.activeSelf) p_businessObject.gameObject.SetActive(false);
            }
        }

        public override void ClearFormObjects() {
            base.ClearFormObjects();
        }

        /// <summary>
        /// The card's axis min/max are taken from the step the card is moving toward. For example,
        /// 1.2 gives step 2, and an exact 2.0 stays 2.
        /// </summary>
        public override void ChangeAxisMinMaxForStep(float p_step) {
            int __step = Mathf.CeilToInt(p_step);
            
            RecalculateMinMaxAxisValuesFromInstancesForStep(__step);
        }

        /// <summary>
        /// Fits the card scaling around the current axis min/max, with 10% of the range as padding
        /// on x and 25% on y. It animates with the caller's ease, or applies the result at once
        /// when asked not to animate or when nothing would change. The callback is always invoked,
        /// including when there is no card data.
        /// </summary>
        public override void ScaleCardToShowAllBusinessObjects(bool p_playTransition, float p_duration, EaseType p_ease, Action p_callbackTransitionFinish = null) {
            if (_cardData == null) {
                p_callbackTransitionFinish?.Invoke();
                return;
            }
            
            // Example: x values 1..11 give a padding of 1, and y values -4..8 give a padding of 3.
            float __xAxisOffsetFactor = (_cardData.maxXAxisValue - _cardData.minXAxisValue) * 0.1f;
            float __yAxisOffsetFactor = (_cardData.maxYAxisValue - _cardData.minYAxisValue) * 0.25f;

            Vector2 __newCardMinScaling;
            // An exact zero x range (including a single value) falls back to a fixed x span of
            // -1..10.
            if (__xAxisOffsetFactor == 0) {
                __newCardMinScaling.x = -1;
            }
            else {
                // Clamp(v, -f, v) yields max(v, -f), so padding never pushes the lower x bound
                // below -f. For example, x from -5 to 5 (f = 1) gives -1 instead of -6, and x from
                // 0 to 10 gives -1.
                float __minXAxisValue = Mathf.Clamp(_cardData.minXAxisValue - __xAxisOffsetFactor, -__xAxisOffsetFactor, (_cardData.minXAxisValue - __xAxisOffsetFactor));
                // A lower bound that lands on zero is moved to -0.1. For example, x from 1 to 11
                // gives 1 - 1 = 0, which becomes -0.1.
                __minXAxisValue = Math.Abs(__minXAxisValue) < 0.001f ? -0.1f : __minXAxisValue;
                __newCardMinScaling.x = __minXAxisValue;
            }

            if (__yAxisOffsetFactor == 0) {
                // An exact zero y range falls back to a fixed y span of -10..10.
                __newCardMinScaling.y = -10f;
            }
            else {
                // Unlike x, the lower y bound is not clamped. For example, y from -4 to 8 gives -4
                // - 3 = -7.
                float __minYAxisValue = _cardData.minYAxisValue - __yAxisOffsetFactor;
                __minYAxisValue = Math.Abs(__minYAxisValue) < 0.001f ? -1 : __minYAxisValue;
                __newCardMinScaling.y = __minYAxisValue;
            }
            
            Vector2 __newCardMaxScaling;
            if (__xAxisOffsetFactor == 0) {
                __newCardMaxScaling.x = 10;
            }
            else {
                float __maxXAxisValue = _cardData.maxXAxisValue + __xAxisOffsetFactor;
                // An upper bound that lands on zero becomes 1, keeping the span from collapsing at
                // the origin.
                __maxXAxisValue = Math.Abs(__maxXAxisValue) < 0.001f ? 1 : __maxXAxisValue;
                __newCardMaxScaling.x = __maxXAxisValue;
            }

            if (__yAxisOffsetFactor == 0) {
                __newCardMaxScaling.y = 10;
            }
            else {
                float __maxYAxisValue = _cardData.maxYAxisValue + __yAxisOffsetFactor;
                // Example: y from -4 to 8 gives 8 + 3 = 11, so the card spans -7..11 on y.
                __maxYAxisValue = Math.Abs(__maxYAxisValue) < 0.001f ? 1 : __maxYAxisValue;
                __newCardMaxScaling.y = __maxYAxisValue;
            }
            
            // The start values are copied into locals, so the tween interpolates from where the
            // card was when it started, whatever the handler later writes to _cardData.
            Vector2 __currentMinScaling = _cardData.minScaling;
            Vector2 __currentMaxScaling = _cardData.maxScaling;

            Vector2 __distanceToNewMinScaling = __newCardMinScaling - __currentMinScaling;
            Vector2 __distanceToNewMaxScaling = __newCardMaxScaling - __currentMaxScaling;
            // Unity's Vector2 equality is approximate, so a change too small to see also skips the
            // tween and is applied directly.
            if (__distanceToNewMinScaling == Vector2.zero && __distanceToNewMaxScaling == Vector2.zero) p_playTransition = false;
            
            if (p_playTransition) {
                // Any running axis value type transition is finished first, so the full instance
                // set is back before everything is re-placed at the current step.
                CompletePendingAxisTransition();
                UpdateConnectorsConnections();
                UpdateAllBusinessObjectsRepresentation();
                UpdateAllConnectorsRepresentation();
                
                // The duration is doubled while currentStepInPage is below 2. For example, 0.5 s
                // becomes 1 s.
                if (_cardData.currentStepInPage < 2) p_duration += p_duration;
                
                _scaleLevelChangeTweenService.StartNewTween(
                    0, 1,
                    p_duration, p_ease,
                    value => {
                        // Linear interpolation of both corners: at value 0.5 each corner is
                        // halfway between the captured start and the target.
                        onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling + __distanceToNewMinScaling * value, __currentMaxScaling + __distanceToNewMaxScaling * value);
                    }, () => {
                        // When animated, the callback fires only from the tween's completion
                        // handler, not when the tween is started.
                        p_callbackTransitionFinish?.Invoke();
                    }
                );
            }
            else {
                // Without a transition the target is applied once and the callback runs
                // synchronously.
                onRequestCardSetMinMaxScaling?.Invoke(__newCardMinScaling, __newCardMaxScaling);
                p_callbackTransitionFinish?.Invoke();
            }
        }
        
        /// <summary>
        /// Same flow as ScaleCardToShowAllBusinessObjects, but with caller-given bounds used as
        /// they are: no padding, no duration doubling, and always QUAD_IN_OUT.
        /// </summary>
        public override void SetCardScaleAndRecalculateObjectsPositions(Vector2 p_minScale, Vector2 p_maxScale, bool p_playTransition, float p_duration, Action p_callbackTransitionFinish) {
            if (_cardData == null) {
                p_callbackTransitionFinish?.Invoke();
                return;
            }
            
            Vector2 __currentMinScaling = _cardData.minScaling;
            Vector2 __currentMaxScaling = _cardData.maxScaling;

            Vector2 __distanceToNewMinScaling = p_minScale - __currentMinScaling;
            Vector2 __distanceToNewMaxScaling = p_maxScale - __currentMaxScaling;
            // Approximate equality again: requesting the current scaling never starts a tween.
            if (__distanceToNewMinScaling == Vector2.zero && __distanceToNewMaxScaling == Vector2.zero) p_playTransition = false;
            
            if (p_playTransition) {
                // The pending axis transition is completed before objects and connectors are
                // refreshed for the new scaling.
                CompletePendingAxisTransition();
                UpdateConnectorsConnections();
                UpdateAllBusinessObjectsRepresentation();
                UpdateAllConnectorsRepresentation();
                
                _scaleLevelChangeTweenService.StartNewTween(
                    0, 1,
                    p_duration, EaseType.QUAD_IN_OUT,
                    value => {
                        // Corners are interpolated from the scaling captured above, not from
                        // _cardData, so each tick is independent of what earlier ticks wrote.
                        onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling + __distanceToNewMinScaling * value, __currentMaxScaling + __distanceToNewMaxScaling * value);
                    }, () => {
                        p_callbackTransitionFinish?.Invoke();
                    }
                );
            }
            else {
                // Applied immediately. The callback follows in the same call.
                onRequestCardSetMinMaxScaling?.Invoke(p_minScale, p_maxScale);
                p_callbackTransitionFinish?.Invoke();
            }
        }

        /// <summary>
        /// Stops remaining tweens for scaling the card after the stoppage of the dragging.
        /// </summary>
        public override void StopCardScaling() {
            // The scaling tween is cancelled before the pending axis completion runs, so the
            // restored full instance set is not moved further by that tween.
            _scaleLevelChangeTweenService.CancelTween();
            CompletePendingAxisTransition();
        }

        /// <summary>
        /// Animates a switch of axis value types. It records where the qualifying objects sit now,
        /// computes where they must end, and moves only those whose axis values change, while the
        /// card scaling tweens to fit the new value ranges. p_callbackChangeRulerText must be
        /// non-null whenever p_callbackTransitionAlpha is given, because it is called without a
        /// null check.
        /// </summary>
        public override void ChangeAxisValueTypes(Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType, Action<float> p_callbackTransitionAlpha = null, Action p_callbackChangeRulerText = null, Action p_callbackTransitionFinish = null) {
            // A previous transition still in flight restores its instances and fires its finish
            // callback before this one reads anything.
            CompletePendingAxisTransition();
            // Save the positions and values of the businessObjects and save a Data struct with information of the transition.
            Card.AxisValueType __oldXAxisValueType = _cardData.xAxisValueType;
            Card.AxisValueType __oldYAxisValueType = _cardData.yAxisValueType;
            int __roundedCurrentStepInPage = _cardData.roundedCurrentStepInPage;

            // Keyed by the type name followed by the instance key, because instance keys are only
            // unique within one type's dictionary.
            Dictionary<string, AxisTransitionDataStruct> __dictAxisTransitionData = new Dictionary<string, AxisTransitionDataStruct>();

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __pair in _dictBusinessObjectInstances) {
                BusinessObject.BusinessObjectType __businessObjectType = __pair.Key;
                
                foreach (KeyValuePair<string, BusinessObject> __keyPair in __pair.Value) {
                    // This condition and the next together let in every activated object, plus
                    // inactive portfolios whose filter flag is false. Any other inactive object is
                    // neither recorded nor moved.
                    if (__keyPair.Value.IsActivated() || __businessObjectType == BusinessObject.BusinessObjectType.PORTFOLIO) {
                        if (__keyPair.Value.IsActivated() || _dictFilteredBusinessObjects[__keyPair.Value.GetBusinessObjectType()][__keyPair.Value.GetUniqueID()] == false) {
                            // Predefined securities are recorded only while isOnEffectivePeriod is
                            // true. Groups and non-security types skip this check.
                            if (__keyPair.Value.GetBusinessObjectType() != BusinessObject.BusinessObjectType.SECURITY || ((Security) __keyPair.Value).GetSecurityType() == Security.SecurityType.SECURITY_GROUP || ((Security) __keyPair.Value).GetSecurityData().isOnEffectivePeriod) {
                                // If a business object doesn't exist in the current step will not be saved.

                                AxisTransitionDataStruct __axisTransitionData = new AxisTransitionDataStruct {
                                    businessObject = __keyPair.Value,
                                    initialPosition = __keyPair.Value.transform.localPosition,
                                    axisValues = new Vector2(__keyPair.Value.GetAxisValueByStep(__oldXAxisValueType, __roundedCurrentStepInPage), __keyPair.Value.GetAxisValueByStep(__oldYAxisValueType, __roundedCurrentStepInPage))
                                };
                                // Add throws on a repeated composite key. Keys within one inner
                                // dictionary are already unique, so the type prefix keeps them
                                // apart across types.
                                __dictAxisTransitionData.Add(__businessObjectType + __keyPair.Key, __axisTransitionData);
                            }
                        }
                    }
                }
            }
            
            // The base call receives the new types and the caller's callbacks. Everything after it
            // works with the new axis value types.
            base.ChangeAxisValueTypes(p_xAxisValueType, p_yAxisValueType, p_callbackTransitionAlpha, p_callbackChangeRulerText, p_callbackTransitionFinish);
            
            // With no instance dictionary at this point, nothing is animated or scaled.
            if (_dictBusinessObjectInstances == null) return;
            
            // Play transition sound
            AudioManager.instance.PlayZoomIn();
            
            // Here we recalculate the new max and min values for x and y axis for the new axis value types.
            RecalculateMinMaxAxisValuesFromInstancesForStep(_cardData.roundedCurrentStepInPage);
            // The label alpha tween would fight the ruler fade driven by
            // p_callbackTransitionAlpha, so it is stopped here and again on every tick.
            _axisLabelsAlphaTweenService.CancelTween(); // Force stop the custom axis alpha if changing the value types while dragging.
            
            // Save the variables for the new card animation.
            Vector2 __currentMinScaling = _cardData.minScaling;
            Vector2 __currentMaxScaling = _cardData.maxScaling;
            
            // Same 10%/25% padding as ScaleCardToShowAllBusinessObjects, but a zero range is
            // padded by 10 on x and 15 on y instead of using a fixed span.
            float __xAxisOffsetFactor = (_cardData.maxXAxisValue - _cardData.minXAxisValue) * 0.1f;
            float __yAxisOffsetFactor = (_cardData.maxYAxisValue - _cardData.minYAxisValue) * 0.25f;
            
            if (__xAxisOffsetFactor == 0) {
                __xAxisOffsetFactor = 10;
            }
            
            if (__yAxisOffsetFactor == 0) {
                __yAxisOffsetFactor = 15;
            }

            float __newCardMinX;
            // Only an axis whose type actually changed gets new bounds; an unchanged axis keeps
            // its current scaling. For ABSOLUTE x, the same Clamp(v, -f, v) = max(v, -f) rule
            // keeps the lower bound from going below -f.
            if (p_xAxisValueType == Card.AxisValueType.ABSOLUTE) {
                __newCardMinX = p_xAxisValueType != __oldXAxisValueType ? Mathf.Clamp(_cardData.minXAxisValue - __xAxisOffsetFactor, -__xAxisOffsetFactor, (_cardData.minXAxisValue - __xAxisOffsetFactor)) : __currentMinScaling.x;
            }
            else {
                __newCardMinX = p_xAxisValueType != __oldXAxisValueType ? _cardData.minXAxisValue - __xAxisOffsetFactor : __currentMinScaling.x;
            }
            // Example: a new y type with values 2..10 gives a padding of 2, so y becomes 0..12.
            float __newCardMinY = p_yAxisValueType != __oldYAxisValueType ? _cardData.minYAxisValue - __yAxisOffsetFactor : __currentMinScaling.y;
            
            float __newCardMaxX = p_xAxisValueType != __oldXAxisValueType ? _cardData.maxXAxisValue + __xAxisOffsetFactor : __currentMaxScaling.x;
            float __newCardMaxY = p_yAxisValueType != __oldYAxisValueType ? _cardData.maxYAxisValue + __yAxisOffsetFactor : __currentMaxScaling.y;
            
            // Near-zero bounds snap to exactly 0 here, whereas ScaleCardToShowAllBusinessObjects
            // moves them to -0.1, -1 or 1.
            __newCardMinX = Math.Abs(__newCardMinX) < 0.001f ? 0 : __newCardMinX;
            __newCardMaxX = Math.Abs(__newCardMaxX) < 0.001f ? 0 : __newCardMaxX;
            __newCardMinY = Math.Abs(__newCardMinY) < 0.001f ? 0 : __newCardMinY;
            __newCardMaxY = Math.Abs(__newCardMaxY) < 0.001f ? 0 : __newCardMaxY;

            Vector2 __newCardMinScaling = new Vector2(__newCardMinX, __newCardMinY);
            Vector2 __newCardMaxScaling = new Vector2(__newCardMaxX, __newCardMaxY);

            Vector2 __distanceToNewMinScaling = __newCardMinScaling - __currentMinScaling;
            Vector2 __distanceToNewMaxScaling = __newCardMaxScaling - __currentMaxScaling;
            // The card is set to the target scaling for a moment, so
            // GetBusinessObjectPositionInsideCard in the next loop returns end-of-transition
            // positions. This depends on the handler applying the scaling before it returns.
            onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling + __distanceToNewMinScaling * 1, __currentMaxScaling + __distanceToNewMaxScaling * 1);
            
            // Save the new positions for the businessObjects inside the dictionary.
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __pair in _dictBusinessObjectInstances) {
                BusinessObject.BusinessObjectType __businessObjectType = __pair.Key;
                
                foreach (KeyValuePair<string, BusinessObject> __keyPair in __pair.Value) {
                    if (__keyPair.Value.IsActivated() || __businessObjectType == BusinessObject.BusinessObjectType.PORTFOLIO) {
                        if (__keyPair.Value.IsActivated() || _dictFilteredBusinessObjects[__keyPair.Value.GetBusinessObjectType()][__keyPair.Value.GetUniqueID()] == false) {
                            // Only objects recorded in the first pass can move. The filter
                            // conditions are repeated so that the same set of objects is visited.
                            if (__dictAxisTransitionData.TryGetValue(__businessObjectType + __keyPair.Key, out AxisTransitionDataStruct __axisTransitionData)) {
                                Vector3 __newPosition = GetBusinessObjectPositionInsideCard(__keyPair.Value);

                                Vector2 __newAxisValues = new Vector2(__keyPair.Value.GetAxisValueByStep(p_xAxisValueType, __roundedCurrentStepInPage), __keyPair.Value.GetAxisValueByStep(p_yAxisValueType, __roundedCurrentStepInPage));
                                // Compares the recorded values under the old types with the values
                                // under the new types. Equal values mean the object would not
                                // visibly move.
                                if (__axisTransitionData.axisValues != __newAxisValues) {
                                    // If the value is the same, the about-to-use new position will give an unactionable stop; that's why we modify it only if the new axis value is different.
                                    __axisTransitionData.finalPosition = __newPosition;
                                    __dictAxisTransitionData[__businessObjectType + __keyPair.Key] = __axisTransitionData;
                                }
                                else {
                                    // If the card moved during the last axis transition, we have to avoid the new transition when it changes again the axis if the axis values are the same as before the first change animation.
                                    __dictAxisTransitionData.Remove(__businessObjectType + __keyPair.Key);
                                }
                            }
                        }
                    }
                }
            }
            
            // Set the old values to the card until the transition changes them.
            onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling, __currentMaxScaling);
            
            // Save the instances from _dictBusinessObjectInstances var to a temporal var.
            Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __originalBusinessObjectInstances = new Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>>();

            // A new dictionary of dictionaries holding the same object references. It keeps the
            // full set, which the completion puts back as the live dictionary.
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __pair in _dictBusinessObjectInstances) {
                BusinessObject.BusinessObjectType __businessObjectType = __pair.Key;

                if (__originalBusinessObjectInstances.ContainsKey(__businessObjectType) == false) __originalBusinessObjectInstances.Add(__businessObjectType, new Dictionary<string, BusinessObject>());
                
                foreach (KeyValuePair<string, BusinessObject> __keyPair in __pair.Value) {
                    KeyValuePair<string, BusinessObject> __pairKeyPair = new KeyValuePair<string, BusinessObject>(__keyPair.Key, __keyPair.Value);
                    __originalBusinessObjectInstances[__businessObjectType].Add(__pairKeyPair.Key, __pairKeyPair.Value);
                }
            }


            // Remove the pairs of business objects to move from the original var dictionary because the connector's representation and the business object will be positioned outside the dictionary.
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __pair in __originalBusinessObjectInstances) {
                BusinessObject.BusinessObjectType __businessObjectType = __pair.Key;
                
                foreach (KeyValuePair<string, BusinessObject> __keyPair in __pair.Value) {
                    if (__dictAxisTransitionData.ContainsKey(__businessObjectType + __keyPair.Key)) {
                        _dictBusinessObjectInstances[__businessObjectType].Remove(__keyPair.Key);
                    }
                }
            }

            // Stored before the tween starts, so StopCardScaling, a later scaling call or a new
            // axis change can complete it early. The copy replaces the live dictionary instead of
            // the removed entries being added back.
            _axisTransitionCompletion = () => {
                _dictBusinessObjectInstances = __originalBusinessObjectInstances;
                
                p_callbackTransitionFinish?.Invoke();
            };
            
            // Change the axes, move the businessObjects and the connectors.
            _scaleLevelChangeTweenService.StartNewTween(
                0, 1,
                1.75f, EaseType.QUAD_IN_OUT,
                p_value => {
                    // Each tick moves the card scaling along the same start-to-target path that
                    // was used to compute the final positions.
                    onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling + __distanceToNewMinScaling * p_value, __currentMaxScaling + __distanceToNewMaxScaling * p_value);
                    _axisLabelsAlphaTweenService.CancelTween(); // Force stop the custom axis alpha if changing the value types while dragging.

                    foreach (KeyValuePair<string, AxisTransitionDataStruct> __keyPair in __dictAxisTransitionData) {
                        Vector2 __dir =  _cardData.cardSize;
                        // Linear blend of local positions, the same space used by
                        // UpdateBusinessObjectRepresentation. At p_value 0.25 the object is a
                        // quarter of the way to its final position.
                        __keyPair.Value.businessObject.transform.localPosition = __keyPair.Value.initialPosition * (1 - p_value) + __keyPair.Value.finalPosition * p_value;
                        __keyPair.Value.businessObject.UpdateGraphicsRendering(__dir);
                        
                        // Objects moving into the card are turned on only if their filter flag is
                        // true. Objects moving out are not turned off here.
                        if (IsBusinessObjectInsideCard(__keyPair.Value.businessObject)) {
                            if (!__keyPair.Value.businessObject.gameObject.activeSelf) {
                                BusinessObject __businessObject = __keyPair.Value.businessObject;
                                __businessObject.gameObject.SetActive(_dictFilteredBusinessObjects[__businessObject.GetBusinessObjectType()][__businessObject.GetUniqueID()]);
                            }
                        }
                    }
                    
                    // Connectors are drawn against the full copy, so links to objects that are
                    // moving and to objects that are not both stay attached.
                    UpdateAllConnectorsRepresentation(_dictConnectorInstances, __originalBusinessObjectInstances, true);

                    // Calling the alpha callback.
                    if (p_callbackTransitionAlpha != null) {
                        float __test1 = _range;
                        // Maps progress 0..1 to -1..1. The alpha passed on is |_range|, so rulers
                        // fade out and back in: p 0.25 gives 0.5, p 0.5 gives 0, p 0.75 gives 0.5.
                        _range = p_value * 2 - 1;

                        float __test2 = _range;
                        
                        // Fires when the previous tick was at or below zero and this one is above,
                        // which swaps the ruler text while it is invisible. __test1 holds the
                        // value left by the previous tick, or by the previous transition on the
                        // first tick.
                        if (__test1 <= 0 && __test2 > 0) {
                            p_callbackChangeRulerText();
                        }
                        
                        p_callbackTransitionAlpha(Mathf.Abs(_range));
                    }
                }, () => {
                    // The full instance set becomes live again when the tween finishes, or
                    // when the tween is stopped or replaced before then.
                    CompletePendingAxisTransition();
                }
            );
        }
        
        /// <summary>
        /// Only SPATIAL_POINT, STACKED_TILE and TABLE start a transition. For any other previous
        /// form type nothing is animated and p_finishTransitionCallback is not invoked here.
        /// </summary>
        private void PlayTransitionFromForm(FormType p_previousFormType, object[] p_previousFormArgs, Action p_finishTransitionCallback) {
            switch (p_previousFormType) {
                case FormType.SPATIAL_POINT:
                    PlayTransitionFromSpatialPointForm(p_finishTransitionCallback);
                    break;
                case FormType.STACKED_TILE:
                    PlayTransitionFromStackedTileForm(p_previousFormArgs, p_finishTransitionCallback);
                    break;
                case FormType.TABLE:
                    PlayTransitionFromTableForm(p_previousFormArgs, p_finishTransitionCallback);
                    break;
            }
        }
        
        /// <summary>
        /// Grows the shapes of activated objects that exist at the current step from their point
        /// sizes to tile sizes over 0.5 s. The three lists are parallel and share one index per
        /// object.
        /// </summary>
        private void PlayTransitionFromSpatialPointForm(Action p_finishTransitionCallback) {
            List<BusinessObject> __listBusinessObjectsToChange = new List<BusinessObject>();
            List<Vector3> __listBusinessObjectInitialSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectDifferenceToFinalSize = new List<Vector3>();
            
            // Save variables.
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __pair in _dictBusinessObjectInstances) {
                BusinessObject.BusinessObjectType __businessObjectType = __pair.Key;
                
                // Game rules.
                if (__businessObjectType == BusinessObject.BusinessObjectType.CASH || __businessObjectType == BusinessObject.BusinessObjectType.PORTFOLIO) {
                    continue;
                }
                
                int __roundedCurrentStepInPage = _cardData.roundedCurrentStepInPage;
                
                foreach (BusinessObject __businessObject in __pair.Value.Values) {
                    if (__businessObject.IsActivated() && __businessObject.DoesExistInStep(__roundedCurrentStepInPage)) {
                        __listBusinessObjectsToChange.Add(__businessObject);

                        Vector3 __shapeSize = Vector3.zero;
                        Vector3 __finalShapeSize = Vector3.zero;

                        switch (__businessObjectType) {
                            case BusinessObject.BusinessObjectType.SECURITY:
                                Security __security = (Security) __businessObject;
                                if (__security.GetSecurityType() == Security.SecurityType.SECURITY_GROUP) {
                                    SecurityGroup __securityGroup = (SecurityGroup) __security;
                                    
                                    // Groups start from their point size at this step and end at
                                    // their tile size, which takes no step. Predefined securities
                                    // take the step for the tile size instead.
                                    __shapeSize = __securityGroup.GetShapeSizeForSpatialPointForm(__roundedCurrentStepInPage);
                                    __finalShapeSize = __securityGroup.GetShapeSizeForSpatialTileForm();
                                }
                                else {
                                    PredefinedSecurity __predefinedSecurity = (PredefinedSecurity) __security;
                                    
                                    __shapeSize = __predefinedSecurity.GetShapeSizeForSpatialPointForm();
                                    __finalShapeSize = __predefinedSecurity.GetShapeSizeForSpatialTileForm(__roundedCurrentStepInPage);
                                }
                                break;
                            case BusinessObject.BusinessObjectType.PORTFOLIO:
                                Portfolio __portfolio = (Portfolio) __businessObject;

                                __shapeSize = __portfolio.GetShapeSizeForSpatialTileForm();
                                __finalShapeSize = __portfolio.GetShapeSizeForSpatialTileForm();
                                break;
                            case BusinessObject.BusinessObjectType.POSITION:
                                Position __position = (Position) __businessObject;
                                
                                // Positions start and end at the same tile size, so their
                                // difference is zero and only their ticker alpha and depth change.
                                __shapeSize = __position.GetShapeSizeForSpatialTileForm();
                                __finalShapeSize = __position.GetShapeSizeForSpatialTileForm();
                                break;
                        }
                        __listBusinessObjectInitialSize.Add(__shapeSize);
                        // The difference is stored rather than the final size, so each tick
                        // computes initial + difference × progress.
                        __listBusinessObjectDifferenceToFinalSize.Add(__finalShapeSize - __shapeSize);
                    }
                }
            }

            // Define the transition
            Action<float> __changeSpatialTileFormToSpatialPointForm = p_value => {
                for (int i = 0; i < __listBusinessObjectsToChange.Count; i++) {
                    // The second argument to SetShapeSize is false here and in the other form
                    // transitions.
                    __listBusinessObjectsToChange[i].SetShapeSize(__listBusinessObjectInitialSize[i] + __listBusinessObjectDifferenceToFinalSize[i] * p_value, false);
                    
                    if (__listBusinessObjectsToChange[i].GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY) {
                        // Predefined securities fade their ticker in with progress, and positions
                        // fade theirs out (1 - progress).
                        if (((Security) __listBusinessObjectsToChange[i]).GetSecurityType() != Security.SecurityType.SECURITY_GROUP) {
                            ((Security) __listBusinessObjectsToChange[i]).SetTickerTextAlpha(p_value);
                        }
                    }
                    else if (__listBusinessObjectsToChange[i].GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION) {
                        __listBusinessObjectsToChange[i].SetTickerTextAlpha(1 - p_value);
                    }
                    
                    // Depth follows mean shape scale clamped to 0..3: -0.1 at mean 0, 0 at mean 3
                    // or more. For example, mean 1.5 gives -0.1 + 1.5 × 0.1 / 3 = -0.05, and
                    // GetZOffset is added on top.
                    float zMultiplier = -0.1f + Mathf.Clamp((__listBusinessObjectsToChange[i].GetShapeScale().x + __listBusinessObjectsToChange[i].GetShapeScale().y) / 2, 0, 3) * 0.1f / 3f;
                    float targetZPosition = zMultiplier + __listBusinessObjectsToChange[i].GetZOffset();
                    __listBusinessObjectsToChange[i].transform.localPosition = new Vector3(__listBusinessObjectsToChange[i].transform.localPosition.x, __listBusinessObjectsToChange[i].transform.localPosition.y, targetZPosition);
                    
                    onTransitionStep?.Invoke(FormType.SPATIAL_TILE, FormType.SPATIAL_POINT, p_value);
                }
            };
            
            // Call it one time for the connectors to update and use the variables relocated.
            __changeSpatialTileFormToSpatialPointForm(0);
            
            // Linear over 0.5 s. The finish callback runs from the completion handler.
            _formTransitionTweenService.StartNewTween(
                0, 1,
                0.5f, EaseType.LINEAR,
                __changeSpatialTileFormToSpatialPointForm, () => {
                    p_finishTransitionCallback?.Invoke();
                }
            );
        }

        /// <summary>
        /// Moves each stacked tile's security from the tile's rectangle to its place on the card
        /// while the rest fades in. p_previousFormArgs[0] must be a List&lt;StackedTileData&gt;,
        /// and every tile's cusip must equal the unique ID of a non-group security in this form.
        /// </summary>
        private void PlayTransitionFromStackedTileForm(object[] p_previousFormArgs, Action p_finishTransitionCallback) {
            List<StackedTileData> __listStackedTiles = ((List<StackedTileData>) p_previousFormArgs[0]);
            Dictionary<string, BusinessObject> __dictUsedBusinessObjects = new Dictionary<string, BusinessObject>();
            List<BusinessObject> __listUnusedBusinessObject = new List<BusinessObject>();

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __pair in _dictBusinessObjectInstances) {
                BusinessObject.BusinessObjectType __businessObjectType = __pair.Key;
                foreach (BusinessObject __businessObject in __pair.Value.Values) {
                    if (__businessObjectType == BusinessObject.BusinessObjectType.SECURITY) {
                        if (((Security) __businessObject).GetSecurityType() != Security.SecurityType.SECURITY_GROUP) {
                            // Add throws if two non-group securities share a unique ID.
                            __dictUsedBusinessObjects.Add(__businessObject.GetUniqueID(), __businessObject);
                        }
                        else {
                            // Groups and every non-security type are faded in from alpha 0 to 1
                            // instead of being moved.
                            __listUnusedBusinessObject.Add(__businessObject);
                        }
                    }
                    else {
                        __listUnusedBusinessObject.Add(__businessObject);
                    }
                }
            }

            if (_dictConnectorInstances != null) {
                foreach (KeyValuePair<Connector.ConnectorType, Dictionary<string, Connector>> __pair in _dictConnectorInstances) {
                    foreach (Connector __connector in __pair.Value.Values) {
                        // Every connector starts transparent. GROUP_CONNECTOR lines are skipped in
                        // the tween below and stay transparent through this transition.
                        __connector.SetLineColor(new Color(__connector.GetConnectorColor().r, __connector.GetConnectorColor().g, __connector.GetConnectorColor().b, 0));
                    }
                }
            }
            
            List<Vector3> __listBusinessObjectInitialSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectDifferenceToFinalSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectInitialPosition = new List<Vector3>();
            List<Vector3> __listBusinessObjectDistanceToFinalPosition = new List<Vector3>();
            List<float> __listBusinessObjectInitialAlpha = new List<float>();
            List<float> __listBusinessObjectDistanceToFinalAlpha = new List<float>();
            
            for (int i = 0; i < __listStackedTiles.Count; i++) { 
                // Indexer lookup: a tile whose cusip has no matching security throws
                // KeyNotFoundException.
                BusinessObject __businessObject = __dictUsedBusinessObjects[((SecuritySerializedData) __listStackedTiles[i].serializedData).cusip];
                
                Vector2 __initialBusinessObjectSize = Vector2.zero;
                Vector2 __finalBusinessObjectSize = Vector2.zero;
                Vector3 __initialBusinessObjectPosition = Vector3.zero;
                Vector3 __finalBusinessObjectPosition = Vector3.zero;
                float __initialBusinessObjectAlpha = 0;
                float __finalBusinessObjectAlpha = 0;
                
                // Activated securities take over from their tile. The tile of an inactive one just
                // fades out and its object is not touched.
                if (__businessObject.IsActivated()) {
                    RectTransform __stackedTileRectTransform = __listStackedTiles[i].GetComponent<RectTransform>();
                    Rect __stackedTileRect = __stackedTileRectTransform.rect;
                    
                    // Half the tile's width and height, treated as a screen-pixel offset from
                    // where the world origin appears on screen, is turned back into world units as
                    // the starting shape size. For example, a 200×100 rect gives an offset of
                    // (100, 50) pixels.
                    Vector2 __circulatedPointScreenPosition = Camera.main.WorldToScreenPoint(Vector3.zero);
                    Vector2 __circulatedPointWorldPosition = Camera.main.ScreenToWorldPoint(new Vector3(__stackedTileRect.width / 2 + __circulatedPointScreenPosition.x, __stackedTileRect.height / 2 + __circulatedPointScreenPosition.y));
                    __initialBusinessObjectSize = new Vector2(__circulatedPointWorldPosition.x, __circulatedPointWorldPosition.y);
                    __finalBusinessObjectSize = __businessObject.GetShapeScale();
                    
                    // Start and end use world positions with the object's own z, so only x and y
                    // are animated.
                    Vector3 __stackedTilePointPosition = __stackedTileRectTransform.TransformPoint(__stackedTileRect.center.x, __stackedTileRect.center.y, __businessObject.transform.position.z);
                    __initialBusinessObjectPosition = new Vector3(__stackedTilePointPosition.x, __stackedTilePointPosition.y, __businessObject.transform.position.z);
                    __finalBusinessObjectPosition = new Vector3(__businessObject.transform.position.x, __businessObject.transform.position.y, __businessObject.transform.position.z);

                    __initialBusinessObjectAlpha = __listStackedTiles[i].GetAlpha();
                    // Securities end at the alpha adjusted for the current visual intensity type;
                    // other types would use their renderer alpha.
                    __finalBusinessObjectAlpha = __businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY ? ((Security) __businessObject).GetAdjustedCurrentAlphaForCurrentVisualIntensityType() : __businessObject.GetShapeRendererAlpha();

                    // The tile is hidden at once because the security now draws in its place.
                    __listStackedTiles[i].SetAlpha(0);
                }
                else {
                    __initialBusinessObjectAlpha = __listStackedTiles[i].GetAlpha();
                    // Zero target alpha fades the tile of an inactive security out across the
                    // tween.
                    __finalBusinessObjectAlpha = 0; // We will hide it at the end of the tween.
                }
                
                __listBusinessObjectInitialSize.Add(__initialBusinessObjectSize);
                __listBusinessObjectDifferenceToFinalSize.Add(__finalBusinessObjectSize - __initialBusinessObjectSize);
                __listBusinessObjectInitialPosition.Add(__initialBusinessObjectPosition);
                __listBusinessObjectDistanceToFinalPosition.Add(__finalBusinessObjectPosition - __initialBusinessObjectPosition);
                __listBusinessObjectInitialAlpha.Add(__initialBusinessObjectAlpha);
                __listBusinessObjectDistanceToFinalAlpha.Add(__finalBusinessObjectAlpha - __initialBusinessObjectAlpha);
            }
            
            // Hide the businessObjects used for the transition until the tween shows them.

            foreach (KeyValuePair<string, BusinessObject> __pair in __dictUsedBusinessObjects) {
                // Every used security, moved or not, starts invisible. Inactive ones stay that way
                // because the tween only sets alpha on activated ones.
                __pair.Value.SetAlpha(0);
            }
            
            _formTransitionTweenService.StartNewTween(
                0, 1,
                0.75f, EaseType.LINEAR,
                value => {
                    for (int i = 0; i < __listStackedTiles.Count; i++) {
                        BusinessObject __businessObject = __dictUsedBusinessObjects[((SecuritySerializedData) __listStackedTiles[i].serializedData).cusip];
                        
                        if (__businessObject.IsActivated()) {
                            // World-space blend from the tile centre to the card position.
                            __businessObject.transform.position = __listBusinessObjectInitialPosition[i] + __listBusinessObjectDistanceToFinalPosition[i] * value; // Update position.
                            __businessObject.SetShapeSize(__listBusinessObjectInitialSize[i] + __listBusinessObjectDifferenceToFinalSize[i] * value, false);
                            __businessObject.SetAlpha(__listBusinessObjectInitialAlpha[i] + __listBusinessObjectDistanceToFinalAlpha[i] * value);
                            
                            Vector2 __dir = _cardData.cardSize;
                            __businessObject.UpdateGraphicsRendering(__dir);
                        }
                        else {
                            // The tile of an inactive security fades from its own alpha toward 0.
                            __listStackedTiles[i].SetAlpha(__listBusinessObjectInitialAlpha[i] + __listBusinessObjectDistanceToFinalAlpha[i] * value);
                        }
                    }

                    for (int i = 0; i < __listUnusedBusinessObject.Count; i++) {
                        // Unused objects fade straight from 0 to 1 with progress.
                        __listUnusedBusinessObject[i].SetAlpha(value);
                    }
                    
                    if (_dictConnectorInstances != null) {
                        foreach (KeyValuePair<Connector.ConnectorType, Dictionary<string, Connector>> __pair in _dictConnectorInstances) {
                            // Group connectors are left at the alpha 0 set before the tween.
                            if (__pair.Key == Connector.ConnectorType.GROUP_CONNECTOR) continue;
                            
                            foreach (Connector __connector in __pair.Value.Values) {
                                __connector.SetLineColor(new Color(__connector.GetConnectorColor().r, __connector.GetConnectorColor().g, __connector.GetConnectorColor().b, value));
                                __connector.UpdateLinePoints();
                            }
                        }
                    }
                    
                    onTransitionStep?.Invoke(FormType.SPATIAL_TILE, FormType.STACKED_TILE, value);
                }, () => {
                    for (int i = 0; i < __listStackedTiles.Count; i++) {
                        DespawnStackedTile(__listStackedTiles[i]);
                    }
                    
                    // This is the list passed in p_previousFormArgs[0], so the previous form's
                    // list is emptied as well.
                    __listStackedTiles.Clear();
                    
                    p_finishTransitionCallback?.Invoke();
                }
            );
        }
        
        // Play the transition from the table form to this SpatialTileForm.
        private void PlayTransitionFromTableForm(object[] p_previousFormArgs, Action p_finishTransitionCallback) {
            // Each table line needs a TableObjectManager whose serializedData is a
            // SecuritySerializedData with a cusip matching a non-group security here.
            List<GameObject> __listTableLines = ((List<GameObject>) p_previousFormArgs[0]);
            List<GameObject> __listTableTagData = ((List<GameObject>) p_previousFormArgs[1]);
            List<GameObject> __listTableTagTitle = ((List<GameObject>) p_previousFormArgs[2]);

            Dictionary<string, BusinessObject> __dictUsedBusinessObjects = new Dictionary<string, BusinessObject>();
            List<BusinessObject> __listUnusedBusinessObject = new List<BusinessObject>();
            
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __pair in _dictBusinessObjectInstances) {
                BusinessObject.BusinessObjectType __businessObjectType = __pair.Key;
                
                foreach (BusinessObject __businessObject in __pair.Value.Values) {
                    if (__businessObjectType == BusinessObject.BusinessObjectType.SECURITY) {
                        if (((Security) __businessObject).GetSecurityType() != Security.SecurityType.SECURITY_GROUP) {
                            __dictUsedBusinessObjects.Add(__businessObject.GetUniqueID(), __businessObject);
                        }
                        else {
                            __listUnusedBusinessObject.Add(__businessObject);
                        }
                    }
                    else {
                        __listUnusedBusinessObject.Add(__businessObject);
                    }
                }
            }
            
            // Prepare to hide the connectors after the transition ends.
            if (_dictConnectorInstances != null) {
                // Connectors start transparent. The update function below fades all of them in,
                // group connectors included.
                foreach (KeyValuePair<Connector.ConnectorType, Dictionary<string, Connector>> __pair in _dictConnectorInstances) {
                    foreach (Connector __connector in __pair.Value.Values) {
                        __connector.SetLineColor(new Color(__connector.GetConnectorColor().r, __connector.GetConnectorColor().g, __connector.GetConnectorColor().b, 0));
                    }
                }
            }
            
            List<Vector3> __listBusinessObjectInitialSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectDifferenceToFinalSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectInitialPosition = new List<Vector3>();
            List<Vector3> __listBusinessObjectDistanceToFinalPosition = new List<Vector3>();
            List<float> __listBusinessObjectInitialAlpha = new List<float>();
            List<float> __listBusinessObjectDistanceToFinalAlpha = new List<float>();
            
            // Save variables.
            for (int i = 0; i < __listTableLines.Count; i++) {
                // Unlike the stacked tile transition there is no activation check: every table
                // line's security is moved and faded in.
                BusinessObject __businessObject = __dictUsedBusinessObjects[((SecuritySerializedData) __listTableLines[i].GetComponent<TableObjectManager>().serializedData).cusip];

                Vector2 __initialBusinessObjectSize = Vector2.zero;
                Vector2 __finalBusinessObjectSize = Vector2.zero;
                // Positions are Vector2, so assigning them to transform.position below sets the
                // object's world z to 0 for the whole tween.
                Vector2 __initialBusinessObjectPosition = Vector2.zero;
                Vector2 __finalBusinessObjectPosition = Vector2.zero;
                float __initialBusinessObjectAlpha = 0;
                float __finalBusinessObjectAlpha = 0;
                
                RectTransform __tableLineRectTransform = __listTableLines[i].GetComponent<TableObjectManager>().securityTableObject;
                Rect __tableLineRect = __tableLineRectTransform.rect;
                
                Vector2 __circulatedPointScreenPosition = Camera.main.WorldToScreenPoint(Vector3.zero);
                // Same screen-to-world conversion as the stacked tile transition, using half of
                // securityTableObject's rect as the start size.
                Vector2 __circulatedPointWorldPosition = Camera.main.ScreenToWorldPoint(new Vector3(__tableLineRect.width / 2 + __circulatedPointScreenPosition.x, __tableLineRect.height / 2 + __circulatedPointScreenPosition.y));
                __initialBusinessObjectSize = new Vector2(__circulatedPointWorldPosition.x, __circulatedPointWorldPosition.y);
                __finalBusinessObjectSize = __businessObject.GetShapeScale();
                
                Vector3 __tableLinePointPosition = __tableLineRectTransform.TransformPoint(__tableLineRect.center.x, __tableLineRect.center.y, 0);
                __initialBusinessObjectPosition = new Vector2(__tableLinePointPosition.x, __tableLinePointPosition.y);
                __finalBusinessObjectPosition = new Vector2(__businessObject.transform.position.x, __businessObject.transform.position.y);

                // Lines start fully opaque and end at the security's renderer alpha.
                __initialBusinessObjectAlpha = 1;
                __finalBusinessObjectAlpha = __businessObject.GetShapeRendererAlpha();

                // The table line is turned off at once because its security takes over from here.
                __listTableLines[i].gameObject.SetActive(false);
                
                __listBusinessObjectInitialSize.Add(__initialBusinessObjectSize);
                __listBusinessObjectDifferenceToFinalSize.Add(__finalBusinessObjectSize - __initialBusinessObjectSize);
                __listBusinessObjectInitialPosition.Add(__initialBusinessObjectPosition);
                __listBusinessObjectDistanceToFinalPosition.Add(__finalBusinessObjectPosition - __initialBusinessObjectPosition);
                __listBusinessObjectInitialAlpha.Add(__initialBusinessObjectAlpha);
                __listBusinessObjectDistanceToFinalAlpha.Add(__finalBusinessObjectAlpha - __initialBusinessObjectAlpha);

                // Hide the businessObject used for the transition until the tween shows it.
                __businessObject.SetAlpha(0);
            }
            
            // Definition of the transition function.
            Action<float> __transitionUpdateFunction = value => {
                // Each tick looks every security up again by the line's cusip and blends position,
                // size and alpha by the same progress value.
                for (int i = 0; i < __listTableLines.Count; i++) {
                    BusinessObject __businessObject = __dictUsedBusinessObjects[((SecuritySerializedData) __listTableLines[i].GetComponent<TableObjectManager>().serializedData).cusip];

                    __businessObject.transform.position = __listBusinessObjectInitialPosition[i] + __listBusinessObjectDistanceToFinalPosition[i] * value; // Update position.
                    __businessObject.SetShapeSize(__listBusinessObjectInitialSize[i] + __listBusinessObjectDifferenceToFinalSize[i] * value, false);
                    __businessObject.SetAlpha(__listBusinessObjectInitialAlpha[i] + __listBusinessObjectDistanceToFinalAlpha[i] * value);
                    
                    Vector2 __dir = _cardData.cardSize;
                    __businessObject.UpdateGraphicsRendering(__dir);
                }
                
                for (int i = 0; i < __listTableTagData.Count; i++) {
                    // Tag data and tag titles fade out together as 1 - progress.
                    __listTableTagData[i].GetComponent<TableDataManager>().SetAlpha(1 - value);
                }
                for (int i = 0; i < __listTableTagTitle.Count; i++) {
                    __listTableTagTitle[i].GetComponent<DataGroupManager>().SetAlpha(1 - value);
                }
                
                for (int i = 0; i < __listUnusedBusinessObject.Count; i++) {
                    // Unused objects fade straight from 0 to 1 with progress.
                    __listUnusedBusinessObject[i].SetAlpha(value);
                }

                if (_dictConnectorInstances != null) {
                    foreach (KeyValuePair<Connector.ConnectorType, Dictionary<string, Connector>> __pair in _dictConnectorInstances) {
                        foreach (Connector __connector in __pair.Value.Values) {
                            // Every connector type fades in here, unlike the stacked tile
                            // transition, which leaves group connectors out.
                            __connector.SetLineColor(new Color(__connector.GetConnectorColor().r, __connector.GetConnectorColor().g, __connector.GetConnectorColor().b, value));
                            __connector.UpdateLinePoints();
                        }
                    }
                }
                    
                onTransitionStep?.Invoke(FormType.SPATIAL_TILE, FormType.STACKED_TILE, value);
            };
            
            // Call it one time for the connectors to update and use the variables relocated.
            __transitionUpdateFunction(0);
            
            // Linear over 0.75 s, the same length as the stacked tile transition.
            _formTransitionTweenService.StartNewTween(
                0, 1,
                0.75f, EaseType.LINEAR,
                __transitionUpdateFunction, () => {
                    for (int i = 0; i < __listTableLines.Count; i++) {
                        DespawnTableLine(__listTableLines[i]);
                    }
                    
                    for (int i = 0; i < __listTableTagData.Count; i++) {
                        DespawnTableTagData(__listTableTagData[i]);
                    }
                    for (int i = 0; i < __listTableTagTitle.Count; i++) {
                        DespawnTableTagTitle(__listTableTagTitle[i]);
                    }
                    
                    // These lists came in through p_previousFormArgs, so clearing them empties the
                    // previous form's lists too.
                    __listTableLines.Clear();
                    __listTableTagData.Clear();
                    __listTableTagTitle.Clear();
                    
                    p_finishTransitionCallback?.Invoke();
                }
            );
        }
        
        /// <summary>
        /// One record per object that moves during an axis value type change. axisValues holds the
        /// values under the old types, so they can be compared with the new ones. finalPosition is
        /// only filled for objects whose values changed; the others are dropped from the
        /// transition.
        /// </summary>
        private struct AxisTransitionDataStruct {
            /// <summary>
            /// Local position read at snapshot time, the blend's start point.
            /// </summary>
            public Vector3 initialPosition;
            /// <summary>
            /// Local position computed under the target scaling. It is left at its default only for
            /// entries that are removed.
            /// </summary>
            public Vector3 finalPosition;
            public BusinessObject businessObject;
            public Vector2 axisValues;
        }
    }
}
