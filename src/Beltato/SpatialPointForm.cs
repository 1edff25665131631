/*
 * Shows a card's business objects as points placed by two axis values, and animates changes to
 * them. Activate reads the form settings from its data arguments, creates the objects and then
 * either plays a transition from the previous table, spatial tile or stacked tile form, or
 * finishes at once. The representation methods place and show or hide each object for the card's
 * current step. The scaling methods compute a padded minimum and maximum scaling and pass it,
 * directly or tweened, through onRequestCardSetMinMaxScaling. ChangeAxisValueTypes takes the
 * objects whose axis values change out of _dictBusinessObjectInstances while it tweens them, and
 * keeps a pending completion in _axisTransitionCompletion; CompletePendingAxisTransition runs that
 * completion once, which puts the full dictionary back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using Albeza;

namespace Beltato
{
    /// <summary>
    /// Builds on AxisForm state that is not declared here: _cardData, the two-level
    /// _dictBusinessObjectInstances (type, then unique ID), the _dictFilteredBusinessObjects flags
    /// with the same shape, _dictConnectorInstances and the tween services. The filter flags are
    /// read with the indexer, so an object missing from them throws KeyNotFoundException.
    /// </summary>
    public class SpatialPointForm : AxisForm
    {
        /// <summary>
        /// Snapshot of one object for ChangeAxisValueTypes: its local position before the change,
        /// the position predicted under the new axis types and target scaling, and its axis values
        /// under the old types.
        /// </summary>
        private struct businessObjectInitialAndFinalPosition
        {
            public Vector3 initialPosition;
            public Vector3 finalPosition;
            public BusinessObject businessObject;
            /// <summary>
            /// X and y values under the original axis types at the rounded current step. They are
            /// compared with the values under the new types, and objects whose values do not change
            /// are dropped from the animation.
            /// </summary>
            public Vector2 __axisValues;
        }
        
        /// <summary>
        /// Tween progress p_value mapped to [-1, 1] as p_value * 2 - 1. Its absolute value drives
        /// the label alpha callback, and its move from non-positive to positive triggers the ruler
        /// text change. It keeps its last value after a transition, but a new tween's first frame
        /// at p_value 0 sets it to -1 again before the next crossing.
        /// </summary>
        private float _range;
        /// <summary>
        /// Pending action that restores the full object dictionary and calls the caller's finish
        /// callback. It is null when no axis value type transition is pending.
        /// </summary>
        private Action _axisTransitionCompletion;

        // Runs the completion of an axis value type transition whose tween will no longer finish.
        private void CompletePendingAxisTransition()
        {
            // The field is cleared before the call so the completion runs at most once, even when
            // the completion itself starts code that calls this method again.
            Action __completion = _axisTransitionCompletion;
            _axisTransitionCompletion = null;
            __completion?.Invoke();
        }

        /// <summary>
        /// Raised on each frame of a form transition tween with two form types and the progress
        /// from 0 to 1.
        /// </summary>
        public override event Action<FormType, FormType, float> onTransitionStep;

        /// <summary>
        /// Carries the new minimum and maximum scaling. This file only reads _cardData.minScaling
        /// and maxScaling and never assigns them, so the handler has to apply the values.
        /// ChangeAxisValueTypes also expects the handler to apply them before the invoke returns.
        /// </summary>
        public override event Action<Vector2, Vector2> onRequestCardSetMinMaxScaling;

        /// <summary>
        /// p_dataArgs must hold at least five elements in this order: text show type,
        /// hide-outside-card flag, object collider flag, connector collider flag, and an argument
        /// passed unread to CreateFormBusinessObjects. A wrong element type throws
        /// InvalidCastException at the casts below.
        /// </summary>
        public override void Activate(ref CardSerializedData p_cardData, FormType p_previousFormType, object[] p_previousFormArgs, Action p_finishTransitionCallback, params object[] p_dataArgs)
        {
            base.Activate(ref p_cardData, p_previousFormType, p_previousFormArgs, p_finishTransitionCallback, p_dataArgs);

            Card.BusinessObjectTextsShowType __businessObjectTextsShowType = (Card.BusinessObjectTextsShowType)p_dataArgs[0];
            bool __hideObjectsOutOfCard = (bool)p_dataArgs[1];
            bool __businessObjectCollidersEnabled = (bool)p_dataArgs[2];
            bool __connectorCollidersEnabled = (bool)p_dataArgs[3];

            // The text state is applied before the objects are created, so SetTickerTextsAlpha
            // only reaches objects that already exist in the dictionary at this point.
            ChangeBusinessObjectTextsState(__businessObjectTextsShowType);
            _hideObjectsOutOfCard = __hideObjectsOutOfCard;
            _businessObjectCollidersEnabled = __businessObjectCollidersEnabled;
            _connectorCollidersEnabled = __connectorCollidersEnabled;

            CreateFormBusinessObjects(p_cardData, p_dataArgs[4]);

            // Combining delegates appends, so the full representation update runs after the
            // caller's callback in both branches below. This also works when the caller passed
            // null.
            p_finishTransitionCallback += this.UpdateAllBusinessObjectsRepresentation;

            // NONE means there is no earlier form to animate from, so the finish chain runs at
            // once.
            if (p_previousFormType != FormType.NONE)
            {
                PlayTransitionFromForm(p_previousFormType, p_previousFormArgs, p_finishTransitionCallback);
            }
            else
            {
                p_finishTransitionCallback?.Invoke();
            }
        }

        /// <summary>
        /// Passes straight through; the returned arguments come from the base form.
        /// </summary>
        public override object[] Deactivate(FormType p_nextFormType = FormType.NONE)
        {
            return base.Deactivate(p_nextFormType);
        }

        /// <summary>
        /// Only the first element of p_dataArg goes to the base. A non-group security is then made
        /// a point with its symbol hidden, and a position shows its symbol with ticker alpha 1,
        /// whatever the current text show type is. Security groups and other types keep the base
        /// result as it is.
        /// </summary>
        public override BusinessObject AddBusinessObject(BusinessObjectSerializedData p_businessObjectData, params object[] p_dataArg)
        {
            BusinessObject __businessObject = base.AddBusinessObject(p_businessObjectData, p_dataArg[0]);

            if (__businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
            {
                Security __security = (Security)__businessObject;
                if (__security.GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                {
                    ((PredefinedSecurity)__security).ChangeShapeToPoint();
                    ((PredefinedSecurity)__security).HideSymbolText();
                }
            }
            else if (__businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION)
            {
                Position __position = (Position)__businessObject;
                __position.ShowSymbolText();
                __position.SetTickerTextAlpha(1f);
            }

            return __businessObject;
        }

        public override void ChangeBusinessObjectTextsState(Card.BusinessObjectTextsShowType p_businessObjectTextsShowType)
        {
            // Running fades are cancelled first; otherwise their next frame would overwrite the
            // alphas set here.
            _tickerTextsAlphaTweenService.CancelTween();
            _percentageTextsAlphaTweenService.CancelTween();
            
            _businessObjectTextsShowType = p_businessObjectTextsShowType;
            // Each alpha is 1 only for its own show type, so at most one text kind is visible. Any
            // other show type sets both to 0.
            _tickerTextsAlpha = (_businessObjectTextsShowType == Card.BusinessObjectTextsShowType.TICKER) ? 1f : 0f;
            _percentageTextsAlpha = (_businessObjectTextsShowType == Card.BusinessObjectTextsShowType.PERCENTAGE) ? 1f : 0f;
            
            SetTickerTextsAlpha(_tickerTextsAlpha);
            SetPercentageTextsAlpha(_percentageTextsAlpha);
        }

        public override void ChangeBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType p_businessObjectTextsShowType)
        {
            // An unchanged type returns early, so a repeated request does not restart fades that
            // are already running.
            if (p_businessObjectTextsShowType == _businessObjectTextsShowType)
                return;

            _businessObjectTextsShowType = p_businessObjectTextsShowType;

            float __newTickerTextsAlphaValue = (_businessObjectTextsShowType == Card.BusinessObjectTextsShowType.TICKER) ? 1f : 0f;
            // Sqrt of the square is the absolute distance, so the duration is proportional to how
            // far the alpha has to move: a full fade from 0 to 1 takes 0.35 s, and a fade from a
            // half-faded 0.5 down to 0 takes 0.175 s.
            float __tickerTextFadeDuration = Mathf.Sqrt(Mathf.Pow(__newTickerTextsAlphaValue - _tickerTextsAlpha, 2f)) * 0.35f;
            _tickerTextsAlphaTweenService.StartNewTween(_tickerTextsAlpha, __newTickerTextsAlphaValue, __tickerTextFadeDuration, EaseType.LINEAR, delegate (float p_value)
            {
                _tickerTextsAlpha = p_value;
                SetTickerTextsAlpha(_tickerTextsAlpha);
            });

            // Same duration rule as the ticker fade. Both tweens start together and end at their
            // own times.
            float __newPercentageTextsAlphaValue = (_businessObjectTextsShowType == Card.BusinessObjectTextsShowType.PERCENTAGE) ? 1f : 0f;
            float __percentageTextFadeDuration = Mathf.Sqrt(Mathf.Pow(__newPercentageTextsAlphaValue - _percentageTextsAlpha, 2f)) * 0.35f;
            _percentageTextsAlphaTweenService.StartNewTween(_percentageTextsAlpha, __newPercentageTextsAlphaValue, __percentageTextFadeDuration, EaseType.LINEAR, delegate (float p_value)
            {
                _percentageTextsAlpha = p_value;
                SetPercentageTextsAlpha(_percentageTextsAlpha);
            });
        }

        public override void SetTickerTextsAlpha(float p_tickerAlpha)
        {
            // Before the objects are created there is no dictionary, and the call does nothing.
            if (_dictBusinessObjectInstances == null)
                return;

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> obj in _dictBusinessObjectInstances)
            {
                // Security tickers are left unchanged here; this form hides non-group security
                // symbols in AddBusinessObject and in the step update.
                if (obj.Key != BusinessObject.BusinessObjectType.SECURITY)
                {
                    foreach (BusinessObject businessObject in obj.Value.Values)
                    {
                        businessObject.SetTickerTextAlpha(p_tickerAlpha);
                    }
                }
            }
        }

        public override void UpdateAllBusinessObjectsRepresentation()
        {
            if (_dictBusinessObjectInstances == null)
                return;

            // The risk and return range is reset once before every object is updated, not once per
            // object.
            _cardData.ResetMinMaxRiskReturn();

            foreach (Dictionary<string, BusinessObject> dictByID in _dictBusinessObjectInstances.Values)
            {
                foreach (BusinessObject __businessObject in dictByID.Values)
                {
                    // The next step is the ceiling of the fractional step. With currentStepInPage
                    // 3.4 and roundedCurrentStepInPage 3, the next step is 4 and the object is
                    // updated at 0.4 of the way to it; at exactly 3.0 both steps are 3.
                    UpdateBusinessObjectRepresentation(__businessObject, _cardData.roundedCurrentStepInPage, Mathf.CeilToInt(_cardData.currentStepInPage));
                }
            }
        }

        public override void UpdateBusinessObjectRepresentation(object p_businessObject)
        {
            // The cast throws InvalidCastException for anything that is not a BusinessObject.
            UpdateBusinessObjectRepresentation((BusinessObject)p_businessObject, _cardData.roundedCurrentStepInPage, Mathf.CeilToInt(_cardData.currentStepInPage));
        }

        protected override void UpdateBusinessObjectRepresentation(BusinessObject p_businessObject, int p_roundedCurrentStep, int p_roundedNextStep)
        {
            // The fraction is taken from the card's own step, not from the arguments, so it
            // matches the given steps only when the caller passes the card's current steps.
            float t = _cardData.currentStepInPage - p_roundedCurrentStep;

            // An object is placed only when it exists at the step, is activated and its filter
            // flag is true. Otherwise it is deactivated, and SetActive is only called when the
            // object is still active.
            if (p_businessObject.DoesExistInStep(p_roundedCurrentStep) && p_businessObject.IsActivated() && _dictFilteredBusinessObjects[p_businessObject.GetBusinessObjectType()][p_businessObject.GetUniqueID()])
            {
                // The position is computed for the step pair and fraction, so objects move
                // smoothly while the step is between whole numbers.
                p_businessObject.transform.localPosition = GetBusinessObjectPositionInsideCard(p_businessObject, p_roundedCurrentStep, p_roundedNextStep, t);

                switch (p_businessObject.GetBusinessObjectType())
                {
                    case BusinessObject.BusinessObjectType.PORTFOLIO:
                        Portfolio __portfolio = (Portfolio)p_businessObject;

                        // Strategy sub-portfolios update their number for every step change.
                        if (__portfolio.GetPortfolioData().portfolioType == PortfolioType.STRATEGY_SUB)
                        {
                            __portfolio.UpdatePortfolioNumberForStep(p_roundedCurrentStep);
                        }

                        // Only the active portfolio writes its cash into the first cash object. A
                        // step outside its listCurrentCash list shows 0; with five entries, step 5
                        // or -1 shows 0.
                        if (__portfolio.GetUniqueID() == _cardData.activePortfolioID)
                        {
                            List<Cash> __listCash = GetBusinessObjectListByType<Cash>(BusinessObject.BusinessObjectType.CASH);
                            if (__listCash != null && __listCash.Count > 0)
                            {
                                if (p_roundedCurrentStep >= 0 && p_roundedCurrentStep < __portfolio.GetPortfolioData().listCurrentCash.Count)
                                {
                                    __listCash[0].UpdateCashInfoText(__portfolio.GetPortfolioData().listCurrentCash[p_roundedCurrentStep]);
                                }
                                else
                                {
                                    __listCash[0].UpdateCashInfoText(0f);
                                }
                            }
                        }
                        break;
                    // Non-group securities are forced back into point shape on every update.
                    // Groups change shape between the two steps using the same fraction as the
                    // position.
                    case BusinessObject.BusinessObjectType.SECURITY:
                        Security __security = (Security)p_businessObject;
                        if (__security.GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                        {
                            ((PredefinedSecurity)__security).ChangeShapeToPoint();
                            ((PredefinedSecurity)__security).HideSymbolText();
                            ((PredefinedSecurity)__security).HideReturnText();
                        }
                        else
                        {
                            ((SecurityGroup)__security).ChangeShapeByStep(p_roundedCurrentStep, p_roundedNextStep, t);
                        }
                        break;
                    case BusinessObject.BusinessObjectType.POSITION:
                        Position __position = (Position)p_businessObject;

                        // A position's symbol is visible only while the position lies inside the
                        // card.
                        if (IsBusinessObjectInsideCard(__position))
                        {
                            __position.ShowSymbolText();
                        }
                        else
                        {
                            __position.HideSymbolText();
                        }

                        __position.UpdateShapeInteriorColorForPositionType(p_roundedCurrentStep);
                        break;
                    case BusinessObject.BusinessObjectType.CASH:
                        // Cash is filled from the active portfolio. If there is no active
                        // portfolio, or it is inactive or absent at this step, the cash text keeps
                        // its previous value.
                        Portfolio __activePortfolio = (GetActivePortfolioObject() != null) ? (Portfolio)GetActivePortfolioObject() : null;
                        if (__activePortfolio != null && __activePortfolio.IsActivated() && __activePortfolio.DoesExistInStep(p_roundedCurrentStep))
                        {
                            if (p_roundedCurrentStep >= 0 && p_roundedCurrentStep < __activePortfolio.GetPortfolioData().listCurrentCash.Count)
                            {
                                ((Cash)p_businessObject).UpdateCashInfoText(__activePortfolio.GetPortfolioData().listCurrentCash[p_roundedCurrentStep]);
                            }
                            else
                            {
                                ((Cash)p_businessObject).UpdateCashInfoText(0f);
                            }
                        }
                        break;
                }

                // Objects inside the card get their percentage text for the step and are
                // reactivated; objects outside are deactivated even though they passed the checks
                // above.
                if (IsBusinessObjectInsideCard(p_businessObject))
                {
                    p_businessObject.ChangePercentageTextByStep(p_roundedCurrentStep);

                    if (!p_businessObject.gameObject.activeSelf)
                    {
                        p_businessObject.gameObject.SetActive(true);
                    }
                    if (_hideObjectsOutOfCard)
                    {
                        // Clipping bounds are the card's size shrunk by 0.5775 on x and y, with
                        // the position moved by half of that, 0.28875, on each axis. A card 10
                        // wide is clipped to 9.4225.
                        Vector3 __cardBoundsSize = _cardData.cardSize;
                        __cardBoundsSize.x -= 0.5775f;
                        __cardBoundsSize.y -= 0.5775f;
                        Vector3 __cardBoundsPosition = _cardData.cardPosition;
                        __cardBoundsPosition.x -= 0.28875f;
                        __cardBoundsPosition.y -= 0.28875f;
                        p_businessObject.UpdateGraphicsRendering(__cardBoundsPosition, __cardBoundsSize);
                    }
                }
                else
                {
                    p_businessObject.gameObject.SetActive(false);
                }
            }
            else if (p_businessObject.gameObject.activeSelf)
            {
                p_businessObject.gameObject.SetActive(false);
            }
        }

        public override void ChangeAxisMinMaxForStep(float p_step)
        {
            // Axis limits use the ceiling of the step: 2.1 uses step 3, while 2.0 stays at step 2.
            int __roundedUpStep = Mathf.CeilToInt(p_step);

            RecalculateMinMaxAxisValuesFromInstancesForStep(__roundedUpStep);
        }

        public override void ScaleCardToShowAllBusinessObjects(bool p_playTransition, float p_duration, EaseType p_ease, Action p_callbackTransitionFinish = null)
        {
            // Without card data nothing is scaled, but the callback still runs so callers waiting
            // on it are released.
            if (_cardData == null)
            {
                p_callbackTransitionFinish?.Invoke();
                return;
            }

            // Padding is 10 % of the x range and 25 % of the y range. For x values 2 to 12 the
            // offset is 1, and for y values 0 to 4 the offset is also 1.
            float xOffset = (_cardData.maxXAxisValue - _cardData.minXAxisValue) * 0.1f;
            float yOffset = (_cardData.maxYAxisValue - _cardData.minYAxisValue) * 0.25f;

            Vector2 newMinScale;
            Vector2 newMaxScale;
            // An exact zero offset means all x values are equal, so a fixed range of -1 to 10 is
            // used instead.
            if (xOffset == 0)
            {
                newMinScale.x = -1f;
                newMaxScale.x = 10f;
            }
            else
            {
                // The clamp's upper bound equals the value, so it only raises the value to at
                // least -xOffset. For x 2 to 12 the minimum stays 2 - 1 = 1. For x -5 to 5, -6 is
                // raised to -1, so the padding below zero never exceeds one offset.
                float xMinScaling = Mathf.Clamp(_cardData.minXAxisValue - xOffset, -xOffset, _cardData.minXAxisValue - xOffset);
                float xMaxScaling = _cardData.maxXAxisValue + xOffset;
                // A minimum or maximum within 0.001 of zero is replaced, with -0.1 and 1 for x and
                // -1 and 1 for y below, so the edge is never exactly at zero.
                xMinScaling = Math.Abs(xMinScaling) < 0.001f ? -0.1f : xMinScaling;
                xMaxScaling = Math.Abs(xMaxScaling) < 0.001f ? 1f : xMaxScaling;

                newMinScale.x = xMinScaling;
                newMaxScale.x = xMaxScaling;
            }
            
            // Equal y values fall back to the fixed range -10 to 10. For y 0 to 4 the normal path
            // gives -1 to 5.
            if (yOffset == 0)
            {
                newMinScale.y = -10f;
                newMaxScale.y = 10f;
            }
            else
            {
                float yMinScaling = _cardData.minYAxisValue - yOffset;
                float yMaxScaling = _cardData.maxYAxisValue + yOffset;
                yMinScaling = Math.Abs(yMinScaling) < 0.001f ? -1f : yMinScaling;
                yMaxScaling = Math.Abs(yMaxScaling) < 0.001f ? 1f : yMaxScaling;

                newMinScale.y = yMinScaling;
                newMaxScale.y = yMaxScaling;
            }

            // Start and distance are captured now, so the tween always runs from the scaling the
            // card had when the call was made.
            Vector2 __currentMinScaling = _cardData.minScaling;
            Vector2 __currentMaxScaling = _cardData.maxScaling;
            Vector2 __distanceToNewMinScaling = newMinScale - __currentMinScaling;
            Vector2 __distanceToNewMaxScaling = newMaxScale - __currentMaxScaling;

            // If nothing would change, the tween is skipped; the direct path below still raises
            // the event and the callback.
            if (__distanceToNewMinScaling == Vector2.zero && __distanceToNewMaxScaling == Vector2.zero)
            {
                p_playTransition = false;
            }

            if (p_playTransition)
            {
                // A pending axis transition is finished first, so the full dictionary is back
                // before the connectors and objects are refreshed.
                CompletePendingAxisTransition();
                UpdateConnectorsConnections();
                UpdateAllBusinessObjectsRepresentation();
                UpdateAllConnectorsRepresentation();

                // Early steps (current step below 2) get twice the duration, so 0.5 s becomes 1 s.
                if (_cardData.currentStepInPage < 2)
                {
                    p_duration += p_duration;
                }

                _scaleLevelChangeTweenService.StartNewTween(0f, 1f, p_duration, p_ease, delegate (float p_value)
                {
                    // Each frame sets start plus distance times the eased progress, so the last
                    // frame gives exactly the target scaling.
                    onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling + (__distanceToNewMinScaling * p_value), __currentMaxScaling + (__distanceToNewMaxScaling * p_value));
                }, delegate ()
                {
                    p_callbackTransitionFinish?.Invoke();
                });
            }
            else
            {
                onRequestCardSetMinMaxScaling?.Invoke(newMinScale, newMaxScale);
                p_callbackTransitionFinish?.Invoke();
            }
        }

        /// <summary>
        /// Same flow as ScaleCardToShowAllBusinessObjects, but the target scaling comes from the
        /// caller and the ease is always QUAD_IN_OUT.
        /// </summary>
        public override void SetCardScaleAndRecalculateObjectsPositions(Vector2 p_minScale, Vector2 p_maxScale, bool p_playTransition, float p_duration, Action p_callbackTransitionFinish)
        {
            if (_cardData == null)
            {
                p_callbackTransitionFinish?.Invoke();
                return;
            }

            Vector2 __currentMinScaling = _cardData.minScaling;
            Vector2 __currentMaxScaling = _cardData.maxScaling;
            Vector2 __distanceToNewMinScaling = p_minScale - __currentMinScaling;
            Vector2 __distanceToNewMaxScaling = p_maxScale - __currentMaxScaling;

            if (__distanceToNewMinScaling == Vector2.zero && __distanceToNewMaxScaling == Vector2.zero)
            {
                p_playTransition = false;
            }

            if (p_playTransition)
            {
                CompletePendingAxisTransition();
                UpdateConnectorsConnections();
                UpdateAllBusinessObjectsRepresentation();
                UpdateAllConnectorsRepresentation();

                if (_cardData.currentStepInPage < 2)
                {
                    p_duration += p_duration;
                }

                _scaleLevelChangeTweenService.StartNewTween(0f, 1f, p_duration, EaseType.QUAD_IN_OUT, delegate (float p_value)
                {
                    onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling + (__distanceToNewMinScaling * p_value), __currentMaxScaling + (__distanceToNewMaxScaling * p_value));
                }, delegate ()
                {
                    p_callbackTransitionFinish?.Invoke();
                });
            }
            else
            {
                onRequestCardSetMinMaxScaling?.Invoke(p_minScale, p_maxScale);
                p_callbackTransitionFinish?.Invoke();
            }
        }

        public override void StopCardScaling()
        {
            // After the scaling tween is cancelled, the pending completion runs here, so any
            // objects taken out by an axis transition are put back and its finish callback fires.
            _scaleLevelChangeTweenService.CancelTween();
            CompletePendingAxisTransition();
        }

        public override void ChangeAxisValueTypes(Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType, Action<float> p_callbackTransitionAlpha = null, Action p_callbackChangeRulerText = null, Action p_callbackTransitionFinish = null)
        {
            // An earlier unfinished transition is completed first, so the snapshot below sees
            // every object.
            CompletePendingAxisTransition();
            Card.AxisValueType __originalXAxisValueType = _cardData.xAxisValueType;
            Card.AxisValueType __originalYAxisValueType = _cardData.yAxisValueType;

            int __roundedCurrentStep = _cardData.roundedCurrentStepInPage;

            // Keys join the type name and the unique ID, so objects with the same ID under
            // different types get separate entries.
            Dictionary<string, businessObjectInitialAndFinalPosition> __listBusinessObjectInitialAndFinalPosition = new Dictionary<string, businessObjectInitialAndFinalPosition>();

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> objVp in _dictBusinessObjectInstances)
            {
                BusinessObject.BusinessObjectType objType = objVp.Key;

                foreach (KeyValuePair<string, BusinessObject> bioVp in objVp.Value)
                {
                    // Activated objects are always taken. Portfolios that are not activated are
                    // taken only when their filter flag is false. Other inactive objects are
                    // skipped.
                    if (bioVp.Value.IsActivated() || objType == BusinessObject.BusinessObjectType.PORTFOLIO)
                    {
                        if (bioVp.Value.IsActivated() || !_dictFilteredBusinessObjects[bioVp.Value.GetBusinessObjectType()][bioVp.Value.GetUniqueID()])
                        {
                            // Of the securities, only groups and those on their effective period
                            // are animated.
                            if (bioVp.Value.GetBusinessObjectType() != BusinessObject.BusinessObjectType.SECURITY || (bioVp.Value as Security).GetSecurityType() == Security.SecurityType.SECURITY_GROUP || (bioVp.Value as Security).GetSecurityData().isOnEffectivePeriod)
                            {
                                businessObjectInitialAndFinalPosition bif = new businessObjectInitialAndFinalPosition();
                                bif.businessObject = bioVp.Value;
                                bif.initialPosition = bioVp.Value.transform.localPosition;
                                bif.__axisValues = new Vector2(bioVp.Value.GetAxisValueByStep(__originalXAxisValueType, __roundedCurrentStep), bioVp.Value.GetAxisValueByStep(__originalYAxisValueType, __roundedCurrentStep));
                                __listBusinessObjectInitialAndFinalPosition.Add($"{objType}{bioVp.Key}", bif);
                            }
                        }
                    }
                }
            }

            // The base applies the new axis types; the rest of this method assumes the types have
            // already changed.
            base.ChangeAxisValueTypes(p_xAxisValueType, p_yAxisValueType, p_callbackTransitionAlpha, p_callbackChangeRulerText, p_callbackTransitionFinish);
            if (_dictBusinessObjectInstances == null)
            {
                return;
            }

            AudioManager.instance.PlayZoomIn();

            // Axis limits are recomputed for the current step under the new axis types before the
            // target scaling is derived.
            RecalculateMinMaxAxisValuesFromInstancesForStep(_cardData.roundedCurrentStepInPage);
            _axisLabelsAlphaTweenService.CancelTween();

            Vector2 __currentMinScaling = _cardData.minScaling;
            Vector2 __currentMaxScaling = _cardData.maxScaling;

            // The target uses the same padding and fallback rules as
            // ScaleCardToShowAllBusinessObjects.
            float xOffset = (_cardData.maxXAxisValue - _cardData.minXAxisValue) * 0.1f;
            float yOffset = (_cardData.maxYAxisValue - _cardData.minYAxisValue) * 0.25f;

            Vector2 newMinScale;
            Vector2 newMaxScale;
            if (xOffset == 0)
            {
                newMinScale.x = -1f;
                newMaxScale.x = 10f;
            }
            else
            {
                float xMinScaling = Mathf.Clamp(_cardData.minXAxisValue - xOffset, -xOffset, _cardData.minXAxisValue - xOffset);
                float xMaxScaling = _cardData.maxXAxisValue + xOffset;
                xMinScaling = Math.Abs(xMinScaling) < 0.001f ? -0.1f : xMinScaling;
                xMaxScaling = Math.Abs(xMaxScaling) < 0.001f ? 1f : xMaxScaling;

                newMinScale.x = xMinScaling;
                newMaxScale.x = xMaxScaling;
            }

            if (yOffset == 0)
            {
                newMinScale.y = -10f;
                newMaxScale.y = 10f;
            }
            else
            {
                float yMinScaling = _cardData.minYAxisValue - yOffset;
                float yMaxScaling = _cardData.maxYAxisValue + yOffset;
                yMinScaling = Math.Abs(yMinScaling) < 0.001f ? -1f : yMinScaling;
                yMaxScaling = Math.Abs(yMaxScaling) < 0.001f ? 1f : yMaxScaling;

                newMinScale.y = yMinScaling;
                newMaxScale.y = yMaxScaling;
            }

            Vector2 __distanceToNewMinScaling = newMinScale - __currentMinScaling;
            Vector2 __distanceToNewMaxScaling = newMaxScale - __currentMaxScaling;

            // The scaling tween is cancelled so it does not keep writing scaling while the
            // prediction below runs.
            _scaleLevelChangeTweenService.CancelTween();

            // The target scaling is applied for a moment (distance times 1 is the full step) so
            // that GetBusinessObjectPositionInsideCard returns each object's final position. The
            // current scaling is put back further down, before the animation starts.
            onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling + (__distanceToNewMinScaling * 1f), __currentMaxScaling + (__distanceToNewMaxScaling * 1f));

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> objVp in _dictBusinessObjectInstances)
            {
                BusinessObject.BusinessObjectType objType = objVp.Key;

                foreach (KeyValuePair<string, BusinessObject> bioVp in objVp.Value)
                {
                    if (bioVp.Value.IsActivated() || objType == BusinessObject.BusinessObjectType.PORTFOLIO)
                    {
                        if (bioVp.Value.IsActivated() || !_dictFilteredBusinessObjects[bioVp.Value.GetBusinessObjectType()][bioVp.Value.GetUniqueID()])
                        {
                            // The new value is only a default; TryGetValue overwrites it, and only
                            // objects from the snapshot are considered.
                            businessObjectInitialAndFinalPosition __bif = new businessObjectInitialAndFinalPosition();
                            if (__listBusinessObjectInitialAndFinalPosition.TryGetValue($"{objType}{bioVp.Key}", out __bif))
                            {
                                Vector3 predictedFinalPosition = GetBusinessObjectPositionInsideCard(bioVp.Value);
                                Vector2 predictedAxisValues = new Vector2(bioVp.Value.GetAxisValueByStep(p_xAxisValueType, __roundedCurrentStep), bioVp.Value.GetAxisValueByStep(p_yAxisValueType, __roundedCurrentStep));

                                // Unity's Vector2 equality is approximate, so values that differ
                                // only by float noise count as unchanged. Those objects are
                                // removed from the list and stay in the live dictionary, where
                                // regular updates keep placing them.
                                if (__bif.__axisValues != predictedAxisValues)
                                {
                                    __bif.finalPosition = predictedFinalPosition;
                                    __listBusinessObjectInitialAndFinalPosition[$"{objType}{bioVp.Key}"] = __bif;
                                }
                                else
                                {
                                    __listBusinessObjectInitialAndFinalPosition.Remove($"{objType}{bioVp.Key}");
                                }
                            }
                        }
                    }
                }
            }

            // With the predictions done, the card goes back to its current scaling, and the tween
            // grows it from there.
            onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling, __currentMaxScaling);

            // Shallow copy: new inner dictionaries holding the same object references. It keeps
            // the full set to restore later and is used for drawing connectors while the tween
            // runs.
            Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> __originalBusinessObjectInstances = new Dictionary<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>>();

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> objVp in _dictBusinessObjectInstances)
            {
                BusinessObject.BusinessObjectType objType = objVp.Key;

                if (!__originalBusinessObjectInstances.ContainsKey(objType))
                {
                    __originalBusinessObjectInstances.Add(objType, new Dictionary<string, BusinessObject>());
                }

                foreach (KeyValuePair<string, BusinessObject> bioVp in objVp.Value)
                {
                    KeyValuePair<string, BusinessObject> __clonePair = new KeyValuePair<string, BusinessObject>(bioVp.Key, bioVp.Value);
                    __originalBusinessObjectInstances[objType].Add(__clonePair.Key, __clonePair.Value);
                }
            }

            // The loop runs over the copy because removing entries from a dictionary while
            // enumerating it throws InvalidOperationException.
            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> objVp in __originalBusinessObjectInstances)
            {
                BusinessObject.BusinessObjectType objType = objVp.Key;

                foreach (KeyValuePair<string, BusinessObject> bioVp in objVp.Value)
                {
                    if (__listBusinessObjectInitialAndFinalPosition.ContainsKey($"{objType}{bioVp.Key}"))
                    {
                        _dictBusinessObjectInstances[objType].Remove(bioVp.Key);
                    }
                }
            }

            // The completion replaces the live dictionary with the full copy and then calls the
            // caller's finish callback. It runs through CompletePendingAxisTransition.
            _axisTransitionCompletion = delegate ()
            {
                _dictBusinessObjectInstances = __originalBusinessObjectInstances;
                p_callbackTransitionFinish?.Invoke();
            };

            // A fixed 1.75 s QUAD_IN_OUT tween moves the scaling and the moving objects together,
            // so points and axes stay in step.
            _scaleLevelChangeTweenService.StartNewTween(0f, 1f, 1.75f, EaseType.QUAD_IN_OUT, delegate (float p_value)
            {
                onRequestCardSetMinMaxScaling?.Invoke(__currentMinScaling + (__distanceToNewMinScaling * p_value), __currentMaxScaling + (__distanceToNewMaxScaling * p_value));

                // The label alpha tween is cancelled on every frame, so the alpha callback below
                // is the only thing driving the labels.
                _axisLabelsAlphaTweenService.CancelTween();

                foreach (KeyValuePair<string, businessObjectInitialAndFinalPosition> bioVp in __listBusinessObjectInitialAndFinalPosition)
                {
                    // Linear blend of the two snapshot positions: at p_value 0.25 the object sits
                    // 75 % at the initial position and 25 % at the final one.
                    bioVp.Value.businessObject.transform.localPosition = (bioVp.Value.initialPosition * (1f - p_value)) + (bioVp.Value.finalPosition * p_value);
                    
                    bioVp.Value.businessObject.UpdateGraphicsRendering(_cardData.cardSize);

                    // Objects entering the card are reactivated according to their filter flag.
                    // Objects leaving it are not deactivated during the tween.
                    if (IsBusinessObjectInsideCard(bioVp.Value.businessObject) && !bioVp.Value.businessObject.gameObject.activeSelf)
                    {
                        BusinessObject businessObject = bioVp.Value.businessObject;
                        businessObject.gameObject.SetActive(_dictFilteredBusinessObjects[businessObject.GetBusinessObjectType()][businessObject.GetUniqueID()]);
                    }
                }

                // Connectors are drawn against the full copy, so lines to objects currently taken
                // out of the live dictionary still follow them.
                UpdateAllConnectorsRepresentation(_dictConnectorInstances, __originalBusinessObjectInstances, true);

                if (p_callbackTransitionAlpha != null)
                {
                    // At p_value 0 the range is -1 and the alpha is 1; at 0.5 both are 0; at 1 the
                    // alpha is 1 again. The ruler text therefore changes in the frame where the
                    // labels pass through zero alpha.
                    float __end = _range;
                    _range = (p_value*2f-1f);
                    if (__end <= 0f && _range > 0f)
                    {
                        p_callbackChangeRulerText?.Invoke();
                    }
                    p_callbackTransitionAlpha.Invoke(Mathf.Abs(_range));
                }
            }, delegate ()
            {
                // The dictionary is put back when the tween finishes, or when the tween is
                // stopped or replaced before then. Until then, the moved objects stay out of
                // _dictBusinessObjectInstances, so the regular representation updates do not
                // overwrite their interpolated positions.
                CompletePendingAxisTransition();
            });
        }

        private void PlayTransitionFromForm(FormType p_previousFormType, object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            // Only TABLE, SPATIAL_TILE and STACKED_TILE start a transition. For any other form
            // type nothing here runs, including the finish callback.
            switch (p_previousFormType)
            {
                case FormType.TABLE:
                    PlayTransitionFromTableForm(p_previousFormArgs, p_finishTransitionCallback);
                    break;
                case FormType.SPATIAL_TILE:
                    PlayTransitionFromSpatialTileForm(p_finishTransitionCallback);
                    break;
                case FormType.STACKED_TILE:
                    PlayTransitionFromStackedTileForm(p_previousFormArgs, p_finishTransitionCallback);
                    break;
            }
        }

        /// <summary>
        /// Cash and capital objects are left out; only activated objects that exist at the current
        /// step are animated. The three lists share one index per object.
        /// </summary>
        private void PlayTransitionFromSpatialTileForm(Action p_finishTransitionCallback)
        {
            List<BusinessObject> __listBusinessObjectsToChange = new List<BusinessObject>();
            List<Vector3> __listBusinessObjectInitialSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectDifferenceToFinalSize = new List<Vector3>();
            int __roundedCurrentStepInPage = _cardData.roundedCurrentStepInPage;
            Action<float> formTransitionStep;

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> objVp in _dictBusinessObjectInstances)
            {
                BusinessObject.BusinessObjectType objType = objVp.Key;

                if (objType != BusinessObject.BusinessObjectType.CASH && objType != BusinessObject.BusinessObjectType.CAPITAL)
                {
                    foreach (BusinessObject businessObject in objVp.Value.Values)
                    {
                        if (businessObject.IsActivated() && businessObject.DoesExistInStep(__roundedCurrentStepInPage))
                        {
                            __listBusinessObjectsToChange.Add(businessObject);

                            Vector3 __businessObjectInitialSize = Vector3.zero;
                            Vector3 __businessObjectFinalSize = Vector3.zero;

                            switch (objType)
                            {
                                // Securities change from their tile size to their point size.
                                // Groups take the point size for the current step, and other
                                // securities take it without a step.
                                case BusinessObject.BusinessObjectType.SECURITY:
                                    if (((Security)businessObject).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                                    {
                                        __businessObjectInitialSize = ((SecurityGroup)businessObject).GetShapeSizeForSpatialTileForm();
                                        __businessObjectFinalSize = ((SecurityGroup)businessObject).GetShapeSizeForSpatialPointForm(__roundedCurrentStepInPage);
                                    }
                                    else
                                    {
                                        __businessObjectInitialSize = ((PredefinedSecurity)businessObject).GetShapeSizeForSpatialTileForm(__roundedCurrentStepInPage);
                                        __businessObjectFinalSize = ((PredefinedSecurity)businessObject).GetShapeSizeForSpatialPointForm();
                                    }
                                    break;
                                // Portfolios and positions use the same start and end size, so
                                // their difference is zero. They are still in the list for the
                                // text fades and the z placement.
                                case BusinessObject.BusinessObjectType.PORTFOLIO:
                                    __businessObjectInitialSize = ((Portfolio)businessObject).GetShapeSizeForSpatialTileForm();
                                    __businessObjectFinalSize = ((Portfolio)businessObject).GetShapeSizeForSpatialTileForm();
                                    break;
                                case BusinessObject.BusinessObjectType.POSITION:
                                    __businessObjectInitialSize = ((Position)businessObject).GetShapeSizeForSpatialTileForm();
                                    __businessObjectFinalSize = ((Position)businessObject).GetShapeSizeForSpatialTileForm();
                                    break;
                            }

                            __listBusinessObjectInitialSize.Add(__businessObjectInitialSize);
                            __listBusinessObjectDifferenceToFinalSize.Add(__businessObjectFinalSize - __businessObjectInitialSize);
                        }
                    }
                }
            }

            // On each frame, non-group security tickers fade out (1 - p_value) and position
            // tickers fade in (p_value).
            formTransitionStep = new Action<float>(delegate (float p_value)
            {
                for (int i = 0; i < __listBusinessObjectsToChange.Count; i++)
                {
                    __listBusinessObjectsToChange[i].SetShapeSize(__listBusinessObjectInitialSize[i] + __listBusinessObjectDifferenceToFinalSize[i] * p_value);

                    if (__listBusinessObjectsToChange[i].GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
                    {
                        if (((Security)__listBusinessObjectsToChange[i]).GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                        {
                            ((Security)__listBusinessObjectsToChange[i]).SetTickerTextAlpha(1f - p_value);
                        }
                    }
                    else if (__listBusinessObjectsToChange[i].GetBusinessObjectType() == BusinessObject.BusinessObjectType.POSITION)
                    {
                        __listBusinessObjectsToChange[i].SetTickerTextAlpha(p_value);
                    }

                    // Depth from shape size: -0.1 plus the average x/y scale, clamped to 0..3,
                    // times 0.1/3, plus the object's own z offset. An average scale of 1.5 gives
                    // -0.05, and 3 or more gives 0.
                    float zOffsetAddition = -0.1f + (Mathf.Clamp((__listBusinessObjectsToChange[i].GetShapeScale().x + __listBusinessObjectsToChange[i].GetShapeScale().y) / 2f, 0f, 3f) * 0.1f / 3f);
                    zOffsetAddition += __listBusinessObjectsToChange[i].GetZOffset();
                    __listBusinessObjectsToChange[i].transform.localPosition = new Vector3(__listBusinessObjectsToChange[i].transform.localPosition.x, __listBusinessObjectsToChange[i].transform.localPosition.y, zOffsetAddition);
                }
                onTransitionStep?.Invoke(FormType.SPATIAL_POINT, FormType.SPATIAL_TILE, p_value);
            });

            // The start state is applied now, so no frame shows the old tile state before the
            // tween's first update.
            formTransitionStep.Invoke(0f);

            // After 0.5 s all objects and connectors are refreshed before the finish chain runs.
            _formTransitionTweenService.StartNewTween(0f, 1f, 0.5f, EaseType.LINEAR, formTransitionStep, delegate ()
            {
                UpdateAllBusinessObjectsRepresentation();
                UpdateAllConnectorsRepresentation();
                p_finishTransitionCallback?.Invoke();
            });
        }

        private void PlayTransitionFromStackedTileForm(object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            // p_previousFormArgs[0] must be the stacked tile list. The same list instance is
            // cleared at the end.
            List<StackedTileData> __listStackedTiles = (List<StackedTileData>)p_previousFormArgs[0];
            Dictionary<string, BusinessObject> __dictUsedBusinessObjects = new Dictionary<string, BusinessObject>();
            List<BusinessObject> __listUnusedBusinessObject = new List<BusinessObject>();

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> objVp in _dictBusinessObjectInstances)
            {
                BusinessObject.BusinessObjectType objType = objVp.Key;

                foreach (BusinessObject businessObject in objVp.Value.Values)
                {
                    // Non-group securities take over from the tiles and are keyed by unique ID;
                    // Add throws ArgumentException on a repeated ID. Groups and all other objects
                    // just fade in.
                    if (objType == BusinessObject.BusinessObjectType.SECURITY)
                    {
                        if (((Security)businessObject).GetSecurityType() != Security.SecurityType.SECURITY_GROUP)
                        {
                            __dictUsedBusinessObjects.Add(businessObject.GetUniqueID(), businessObject);
                        }
                        else
                        {
                            __listUnusedBusinessObject.Add(businessObject);
                        }
                    }
                    else
                    {
                        __listUnusedBusinessObject.Add(businessObject);
                    }
                }
            }

            // Every connector starts fully transparent.
            if (_dictConnectorInstances != null)
            {
                foreach (var connectorTypeVp in _dictConnectorInstances)
                {
                    foreach (var connectorVp in connectorTypeVp.Value)
                    {
                        // Invisible at start
                        connectorVp.Value.SetLineColor(new Color(connectorVp.Value.GetConnectorColor().r, connectorVp.Value.GetConnectorColor().g, connectorVp.Value.GetConnectorColor().b, 0f));
                    }
                }
            }

            List<Vector3> __listBusinessObjectInitialSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectDifferenceToFinalSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectInitialPosition = new List<Vector3>();
            List<Vector3> __listBusinessObjectDistanceToFinalPosition = new List<Vector3>();
            List<float> __listBusinessObjectInitialAlpha = new List<float>();
            List<float> __listBusinessObjectDistanceToFinalAlpha = new List<float>();

            for (int i = 0; i < __listStackedTiles.Count; i++)
            {
                // Each tile's cusip must be a key of the dictionary built from unique IDs;
                // otherwise the indexer throws KeyNotFoundException.
                BusinessObject __usedBusinessObject = __dictUsedBusinessObjects[((SecuritySerializedData)__listStackedTiles[i].serializedData).cusip];
                Vector2 __businessObjectInitialScreenSize = Vector2.zero;
                Vector2 __businessObjectFinalScreenSize = Vector2.zero;
                Vector2 __businessObjectInitialScreenPosition = Vector2.zero;
                Vector2 __businessObjectFinalScreenPosition = Vector2.zero;
                float __businessObjectInitialAlpha = 0f;
                float __businessObjectFinalAlpha = 0f;

                // An activated object morphs from its tile, and the tile is hidden at once. For an
                // inactive object only the tile fades out, and the object stays invisible.
                if (__usedBusinessObject.IsActivated())
                {
                    RectTransform __tileRect = __listStackedTiles[i].GetComponent<RectTransform>();
                    Rect __rect = __tileRect.rect;
                    // The rect's half width and half height, offset from the screen point of the
                    // world origin, are converted back to world units so the tile size can be
                    // compared with the shape scale.
                    Vector2 screenOrigin = Camera.main.WorldToScreenPoint(Vector3.zero);
                    Vector2 pos = Camera.main.ScreenToWorldPoint(new Vector3(__rect.width / 2f + screenOrigin.x, __rect.height / 2f + screenOrigin.y, 0));
                    __businessObjectInitialScreenSize = new Vector2(pos.x, pos.y);
                    __businessObjectFinalScreenSize = __usedBusinessObject.GetShapeScale();

                    // The tile's centre in world space; the object is later moved in world space
                    // (transform.position), not in local space.
                    Vector3 stackedTileCenter = __tileRect.TransformPoint(__rect.center.x, __rect.center.y, 0);
                    __businessObjectInitialScreenPosition = new Vector2(stackedTileCenter.x, stackedTileCenter.y);
                    __businessObjectFinalScreenPosition = new Vector2(__usedBusinessObject.transform.position.x, __usedBusinessObject.transform.position.y);

                    __businessObjectInitialAlpha = __listStackedTiles[i].GetAlpha();

                    if (__usedBusinessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
                    {
                        // A security ends at its alpha for the current visual intensity type;
                        // other objects end at their renderer alpha.
                        __businessObjectFinalAlpha = ((Security)__usedBusinessObject).GetAdjustedCurrentAlphaForCurrentVisualIntensityType();
                    }
                    else
                    {
                        __businessObjectFinalAlpha = __usedBusinessObject.GetShapeRendererAlpha();
                    }

                    __listStackedTiles[i].SetAlpha(0f);
                }
                else
                {
                    __businessObjectInitialAlpha = __listStackedTiles[i].GetAlpha();
                    __businessObjectFinalAlpha = 0f;
                }

                __listBusinessObjectInitialSize.Add(__businessObjectInitialScreenSize);
                __listBusinessObjectDifferenceToFinalSize.Add(__businessObjectFinalScreenSize - __businessObjectInitialScreenSize);

                __listBusinessObjectInitialPosition.Add(__businessObjectInitialScreenPosition);
                __listBusinessObjectDistanceToFinalPosition.Add(__businessObjectFinalScreenPosition - __businessObjectInitialScreenPosition);

                __listBusinessObjectInitialAlpha.Add(__businessObjectInitialAlpha);
                __listBusinessObjectDistanceToFinalAlpha.Add(__businessObjectFinalAlpha - __businessObjectInitialAlpha);
            }

            // All used objects start invisible; those not activated keep that alpha for the whole
            // tween.
            foreach (KeyValuePair<string, BusinessObject> bioVp in __dictUsedBusinessObjects)
            {
                bioVp.Value.SetAlpha(0f);
            }

            // A 0.75 s linear tween morphs the activated objects and fades out the tiles of
            // inactive ones.
            _formTransitionTweenService.StartNewTween(0f, 1f, 0.75f, EaseType.LINEAR, delegate (float p_value)
            {
                for (int i = 0; i < __listStackedTiles.Count; i++)
                {
                    BusinessObject __businessObject = __dictUsedBusinessObjects[((SecuritySerializedData)__listStackedTiles[i].serializedData).cusip];
                    if (__businessObject.IsActivated())
                    {
                        __businessObject.transform.position = __listBusinessObjectInitialPosition[i] + __listBusinessObjectDistanceToFinalPosition[i] * p_value;
                        __businessObject.SetShapeSize(__listBusinessObjectInitialSize[i] + __listBusinessObjectDifferenceToFinalSize[i] * p_value);
                        __businessObject.SetAlpha(__listBusinessObjectInitialAlpha[i] + __listBusinessObjectDistanceToFinalAlpha[i] * p_value);
                        __businessObject.UpdateGraphicsRendering(_cardData.cardSize);
                    }
                    else
                    {
                        __listStackedTiles[i].SetAlpha(__listBusinessObjectInitialAlpha[i] + __listBusinessObjectDistanceToFinalAlpha[i] * p_value);
                    }
                }

                // Unused objects fade from 0 to 1 straight from the progress value.
                for (int i = 0; i < __listUnusedBusinessObject.Count; i++)
                {
                    __listUnusedBusinessObject[i].SetAlpha(p_value);
                }

                if (_dictConnectorInstances != null)
                {
                    foreach (var connectorTypeVp in _dictConnectorInstances)
                    {
                        // Group connectors are left at the zero alpha set above for the whole
                        // tween; the others fade in and redraw their lines each frame.
                        if (connectorTypeVp.Key != Connector.ConnectorType.GROUP_CONNECTOR)
                        {
                            foreach (var connectorVp in connectorTypeVp.Value)
                            {
                                connectorVp.Value.SetLineColor(new Color(connectorVp.Value.GetConnectorColor().r, connectorVp.Value.GetConnectorColor().g, connectorVp.Value.GetConnectorColor().b, p_value));
                                connectorVp.Value.UpdateLinePoints();
                            }
                        }
                    }
                }
                onTransitionStep?.Invoke(FormType.SPATIAL_TILE, FormType.STACKED_TILE, p_value);
            }, delegate ()
            {
                // Tiles are despawned and the caller's list, which is the same instance, is
                // emptied.
                for (int i = 0; i < __listStackedTiles.Count; i++)
                {
                    DespawnStackedTile(__listStackedTiles[i]);
                }
                __listStackedTiles.Clear();

                p_finishTransitionCallback?.Invoke();
            });
        }

        private void PlayTransitionFromTableForm(object[] p_previousFormArgs, Action p_finishTransitionCallback)
        {
            // p_previousFormArgs must hold three GameObject lists in this order: table lines, tag
            // data and tag titles. All three are cleared at the end.
            List<GameObject> __listTableLines = (List<GameObject>)p_previousFormArgs[0];
            List<GameObject> __listTableTagData = (List<GameObject>)p_previousFormArgs[1];
            List<GameObject> __listTableTagTitle = (List<GameObject>)p_previousFormArgs[2];
            Dictionary<string, BusinessObject> __dictUsedBusinessObjects = new Dictionary<string, BusinessObject>();
            List<BusinessObject> __listUnusedBusinessObject = new List<BusinessObject>();

            foreach (KeyValuePair<BusinessObject.BusinessObjectType, Dictionary<string, BusinessObject>> objVp in _dictBusinessObjectInstances)
            {
                BusinessObject.BusinessObjectType objType = objVp.Key;

                foreach (BusinessObject businessObject in objVp.Value.Values)
                {
                    if (objType == BusinessObject.BusinessObjectType.SECURITY)
                    {
                        // Unlike the stacked tile path, security groups take over from the table
                        // lines here, and every other object fades in.
                        if (((Security)businessObject).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                        {
                            __dictUsedBusinessObjects.Add(businessObject.GetUniqueID(), businessObject);
                        }
                        else
                        {
                            __listUnusedBusinessObject.Add(businessObject);
                        }
                    }
                    else
                    {
                        __listUnusedBusinessObject.Add(businessObject);
                    }
                }
            }

            if (_dictConnectorInstances != null)
            {
                foreach (var connectorTypeVp in _dictConnectorInstances)
                {
                    foreach (var connectorVp in connectorTypeVp.Value)
                    {
                        // Invisible at start
                        connectorVp.Value.SetLineColor(new Color(connectorVp.Value.GetConnectorColor().r, connectorVp.Value.GetConnectorColor().g, connectorVp.Value.GetConnectorColor().b, 0f));
                    }
                }
            }

            List<Vector3> __listBusinessObjectInitialSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectDifferenceToFinalSize = new List<Vector3>();
            List<Vector3> __listBusinessObjectInitialPosition = new List<Vector3>();
            List<Vector3> __listBusinessObjectDistanceToFinalPosition = new List<Vector3>();
            List<float> __listBusinessObjectInitialAlpha = new List<float>();
            List<float> __listBusinessObjectDistanceToFinalAlpha = new List<float>();

            for (int i = 0; i < __listTableLines.Count; i++)
            {
                // Each line's TableObjectManager cusip must be a key of the group dictionary, or
                // the indexer throws KeyNotFoundException. Every line morphs, with no activation
                // check.
                BusinessObject __usedBusinessObject = __dictUsedBusinessObjects[((SecuritySerializedData)__listTableLines[i].GetComponent<TableObjectManager>().serializedData).cusip];
                Vector2 __businessObjectInitialScreenSize = Vector2.zero;
                Vector2 __businessObjectFinalScreenSize = Vector2.zero;
                Vector2 __businessObjectInitialScreenPosition = Vector2.zero;
                Vector2 __businessObjectFinalScreenPosition = Vector2.zero;
                float __businessObjectInitialAlpha = 0f;
                float __businessObjectFinalAlpha = 0f;

                RectTransform __tableRect = __listTableLines[i].GetComponent<TableObjectManager>().securityTableObject;
                Rect __rect = __tableRect.rect;
                Vector2 screenOrigin = Camera.main.WorldToScreenPoint(Vector3.zero);
                Vector2 pos = Camera.main.ScreenToWorldPoint(new Vector3(__rect.width / 2f + screenOrigin.x, __rect.height / 2f + screenOrigin.y, 0));
                __businessObjectInitialScreenSize = new Vector2(pos.x, pos.y);
                __businessObjectFinalScreenSize = __usedBusinessObject.GetShapeScale();

                Vector3 tableLineCenter = __tableRect.TransformPoint(__rect.center.x, __rect.center.y, 0);
                __businessObjectInitialScreenPosition = new Vector2(tableLineCenter.x, tableLineCenter.y);
                __businessObjectFinalScreenPosition = new Vector2(__usedBusinessObject.transform.position.x, __usedBusinessObject.transform.position.y);

                // Morphing objects start fully opaque in the line's place and end at their
                // renderer alpha. The line itself is hidden at once, and the object is made
                // invisible until the first frame.
                __businessObjectInitialAlpha = 1f;
                __businessObjectFinalAlpha = __usedBusinessObject.GetShapeRendererAlpha();

                __listTableLines[i].gameObject.SetActive(false);

                __listBusinessObjectInitialSize.Add(__businessObjectInitialScreenSize);
                __listBusinessObjectDifferenceToFinalSize.Add(__businessObjectFinalScreenSize - __businessObjectInitialScreenSize);

                __listBusinessObjectInitialPosition.Add(__businessObjectInitialScreenPosition);
                __listBusinessObjectDistanceToFinalPosition.Add(__businessObjectFinalScreenPosition - __businessObjectInitialScreenPosition);

                __listBusinessObjectInitialAlpha.Add(__businessObjectInitialAlpha);
                __listBusinessObjectDistanceToFinalAlpha.Add(__businessObjectFinalAlpha - __businessObjectInitialAlpha);

                __usedBusinessObject.SetAlpha(0f);
            }

            Action<float> __formTransitionStepAction = new Action<float>(delegate (float p_value)
            {
                for (int i = 0; i < __listTableLines.Count; i++)
                {
                    BusinessObject __businessObject = __dictUsedBusinessObjects[((SecuritySerializedData)__listTableLines[i].GetComponent<TableObjectManager>().serializedData).cusip];
                    __businessObject.transform.position = __listBusinessObjectInitialPosition[i] + __listBusinessObjectDistanceToFinalPosition[i] * p_value;
                    __businessObject.SetShapeSize(__listBusinessObjectInitialSize[i] + __listBusinessObjectDifferenceToFinalSize[i] * p_value);
                    __businessObject.SetAlpha(__listBusinessObjectInitialAlpha[i] + __listBusinessObjectDistanceToFinalAlpha[i] * p_value);
                    __businessObject.UpdateGraphicsRendering(_cardData.cardSize);
                }

                // Tag data and tag titles fade out as the objects fade in, over the same progress.
                for (int i = 0; i < __listTableTagData.Count; i++)
                {
                    __listTableTagData[i].GetComponent<TableDataManager>().SetAlpha(1f - p_value);
                }

                for (int i = 0; i < __listTableTagTitle.Count; i++)
                {
                    __listTableTagTitle[i].GetComponent<DataGroupManager>().SetAlpha(1f - p_value);
                }

                for (int i = 0; i < __listUnusedBusinessObject.Count; i++)
                {
                    __listUnusedBusinessObject[i].SetAlpha(p_value);
                }

                // Here all connector types fade in, including group connectors.
                if (_dictConnectorInstances != null)
                {
                    foreach (var connectorTypeVp in _dictConnectorInstances)
                    {
                        foreach (var connectorVp in connectorTypeVp.Value)
                        {
                            connectorVp.Value.SetLineColor(new Color(connectorVp.Value.GetConnectorColor().r, connectorVp.Value.GetConnectorColor().g, connectorVp.Value.GetConnectorColor().b, p_value));
                            connectorVp.Value.UpdateLinePoints();
                        }
                    }
                }
                onTransitionStep?.Invoke(FormType.SPATIAL_TILE, FormType.STACKED_TILE, p_value);
            });

            // The start state is applied at once and stays in place through the three-frame wait
            // before the tween starts.
            __formTransitionStepAction.Invoke(0f);

            Timer.WaitFrames(3, delegate ()
            {
                _formTransitionTweenService.StartNewTween(0f, 1f, 0.75f, EaseType.LINEAR, __formTransitionStepAction, delegate ()
                {
                    // After 0.75 s every table line, tag data and tag title is despawned, and the
                    // caller's lists are emptied before the finish chain runs.
                    for (int i = 0; i < __listTableLines.Count; i++)
                    {
                        DespawnTableLine(__listTableLines[i]);
                    }

                    for (int i = 0; i < __listTableTagData.Count; i++)
                    {
                        DespawnTableTagData(__listTableTagData[i]);
                    }

                    for (int i = 0; i < __listTableTagTitle.Count; i++)
                    {
                        DespawnTableTagTitle(__listTableTagTitle[i]);
                    }

                    __listTableLines.Clear();
                    __listTableTagData.Clear();
                    __listTableTagTitle.Clear();

                    p_finishTransitionCallback?.Invoke();
                });
            });
        }
    }
}
