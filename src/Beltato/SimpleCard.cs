/*
 * Plots a list of business objects on a card, passing each object's two selected axis values, a
 * min/max scaling window and the card's half-extents to AUtilities.GetRelativeNewPosition to get
 * card-local x and y. AInitialize clears subscribers, hooks input and object events, sizes the
 * card, finds the data extents, pads them into a scaling window and then places every object.
 * SetMinMaxScaling is where the window is set; it also retiles the background texture along x and
 * raises onChangeScale. Gestures from the FingerGestureListener on the same GameObject are relayed
 * through the card's own events, and a twist pauses finger-down, pinch and drag relays until it
 * ends.
 */
using Beltato.Optimization.Render;
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
    public class SimpleCard : MonoBehaviour
    {
        /// <summary>
        /// ClearEvents sets every event here to null at the start of each AInitialize and in Clean,
        /// so subscribers must attach after initializing.
        /// </summary>
        public event Action<TapGesture> onTap;
        public event Action<FingerDownEvent> onFingerDown;
        public event Action<PinchGesture> onPinch;
        public event Action<DragGesture> onDrag;
        public event Action onTwistToLeft;
        public event Action onTwistToRight;
        public event Action<FingerUpEvent, List<SimpleBusinessObject>> onRequestBusinessObjectSelector;
        public event Action<float> onChangeAxisRulerTransition;
        public event Action<Card.AxisValueType, Card.AxisValueType> onChangeAxisRulerText;
        public event Action<SimpleBusinessObject> onTapBusinessObject;
        public event Action<object> onFingerDownBusinessObject;
        public event Action<object> onSwipeDownBusinessObject;
        public event Action<List<string>> onRequestSecuritiesToAdd;
        public event Action onFinishedScaleToShowBusinessObjects;
        public event Action onFinishedBackgroundChangeAnimation;
        public event Action<Vector2, Vector2> onChangeScale;
        public event Action onRequestActivateButtonHUB;
        public event Action onRequestDeactivateButtonHUB;

        /// <summary>
        /// Its transform scale holds the card size, and its material receives the x texture tiling
        /// and offset and the "_Alpha" value.
        /// </summary>
        [SerializeField]
        private MeshRenderer _backgroundRenderer;

        #region ENTERPRISE METRICS OPTIMIZATION
        /// <summary>
        /// Select which axis value of each object is read for the horizontal and vertical position.
        /// </summary>
        private Card.AxisValueType _xAxisValueType;
        private Card.AxisValueType _yAxisValueType;
        /// <summary>
        /// Axis-value window whose bounds are passed with the card's half-extents to the position
        /// mapping; set only through SetMinMaxScaling.
        /// </summary>
        private Vector2 _minScaling;
        private Vector2 _maxScaling;
        private Vector2 _scaleRange;
        private Vector2 _cardSize;
        private Vector2 _originalCardSize;
        private Vector3 _originalCardPosition;
        /// <summary>
        /// Data extents; ResetMinMaxAxisValues sets them to 9999/-9999 so the first value replaces
        /// both. They only widen until the next reset, including during
        /// GetBusinessObjectPositionInsideCard.
        /// </summary>
        private float _maxXAxisValue = 0;
        private float _minXAxisValue = 0;
        private float _maxYAxisValue = 0;
        private float _minYAxisValue = 0;
        private List<SimpleBusinessObject> _listSimpleBusinessObjects;
        private FingerGestureListener _inputListener;
        private bool _hideObjectsOutOfCard;
        private bool _businessObjectCollidersEnabled;
        /// <summary>
        /// Armed when a twist starts and cleared by the first direction event, so each twist raises
        /// at most one of onTwistToLeft and onTwistToRight.
        /// </summary>
        private bool _canListenToTwistInput;
        private ISimpleSecurityFactory _simpleSecurityFactory;
        private ITweenService _scalingTweenService;

        /// <summary>
        /// Created lazily on first read and reused after that.
        /// </summary>
        public ISimpleSecurityFactory simpleSecurityFactory
        {
            get
            {
                if (this._simpleSecurityFactory != null) return this._simpleSecurityFactory;
                this._simpleSecurityFactory = new SimpleSecurityFactory();
                return this._simpleSecurityFactory;
            }
        }
        #endregion

        /// <summary>
        /// Overload with no scaling vectors; the window is then derived from the data by the steps
        /// of the full overload.
        /// </summary>
        public void AInitialize(List<SimpleBusinessObject> p_listSimpleBusinessObject, bool p_hideObjectsOutsideCard, bool p_businessObjectCollidersEnabled, Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType, Vector2 p_originalCardSize, bool p_clampCardScale = true, bool p_limitMinScalingX = true)
        {
            AInitialize(p_listSimpleBusinessObject, p_hideObjectsOutsideCard, p_businessObjectCollidersEnabled, p_xAxisValueType, p_yAxisValueType, p_originalCardSize, Vector2.zero, Vector2.zero, p_clampCardScale, p_limitMinScalingX);
        }

        public void AInitialize(List<SimpleBusinessObject> p_listSimpleBusinessObject, bool p_hideObjectsOutsideCard, bool p_businessObjectCollidersEnabled, Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType, Vector2 p_originalCardSize, Vector2 p_minCardScaling, Vector2 p_maxCardScaling, bool p_clampCardScale = true, bool p_limitMinScalingX = true)
        {
            // Initialize services
            this._scalingTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            // Runs first, so any handler attached to this card before AInitialize is dropped.
            ClearEvents();
            ResetMinMaxAxisValues();
            _hideObjectsOutOfCard = p_hideObjectsOutsideCard;
            _businessObjectCollidersEnabled = p_businessObjectCollidersEnabled;
            _xAxisValueType = p_xAxisValueType;
            _yAxisValueType = p_yAxisValueType;

            InitializeInputListener();
            InitializeSimpleObjectsList(p_listSimpleBusinessObject);

            // The card size must be set before objects are placed, because positions are derived
            // from the half card size; the extents must be rebuilt from the list before the window
            // is padded around them.
            SetOriginalCardSize(p_originalCardSize);
            RecalculateMinMaxAxisValuesToFit();
            // The clamped variant pads x by a smaller amount and skips the zero-limit and
            // near-zero substitutions of the other variant.
            if (p_clampCardScale)
                ScaleCardToShowAllBusinessObjectsClamped();
            else
                ScaleCardToShowAllBusinessObjects(p_limitMinScalingX);
            SetAlpha(1f);
            // Placement comes last, once the size and the scaling window are both in place.
            UpdateAllBusinessObjectsRepresentation();
        }

        private void InitializeSimpleObjectsList(List<SimpleBusinessObject> p_simpleBusinessObjectList)
        {
            // The caller's list is kept by reference, so RemoveBusinessObject and
            // RemoveAllBusinessObject also change that list.
            _listSimpleBusinessObjects = p_simpleBusinessObjectList;

            for (int i = 0; i < _listSimpleBusinessObjects.Count; i++)
            {
                InitializeSimpleBusinessObject(_listSimpleBusinessObjects[i]);
            }
        }

        private void InitializeSimpleBusinessObject(SimpleBusinessObject p_simpleBusinessObject)
        {
            ListenToBusinessObjectEvents(p_simpleBusinessObject);
            // Parenting to the card makes localPosition card space; the z set here is replaced by
            // the computed depth on the next representation update.
            p_simpleBusinessObject.transform.SetParent(transform);
            Vector3 finalPosition = p_simpleBusinessObject.transform.localPosition;
            finalPosition.z = -0.001f;
            p_simpleBusinessObject.transform.localPosition = finalPosition;
            p_simpleBusinessObject.gameObject.layer = this.gameObject.layer;
            // Only direct children get the card's layer; deeper descendants keep theirs.
            for (int k = 0; k < p_simpleBusinessObject.transform.childCount; k++)
            {
                p_simpleBusinessObject.transform.GetChild(k).gameObject.layer = this.gameObject.gameObject.layer;
            }
            p_simpleBusinessObject.SetColliderEnabled(_businessObjectCollidersEnabled);
            p_simpleBusinessObject.SetAlpha(1f);
        }

        private void ListenToBusinessObjectEvents(SimpleBusinessObject p_businessObject)
        {
            // The ray starts 20 units back along -z from the press point and runs along +z, so it
            // meets every collider stacked at that x,y. With one hit or fewer the press is a plain
            // tap. Otherwise the objects hit are gathered, the pressed one is added if missing,
            // and two or more raise the selector. Example: hits on the card collider and the
            // pressed object give a list of one, so onTapBusinessObject fires.
            p_businessObject.onButtonPress += ((SimpleBusinessObject p_object, FingerUpEvent p_fingerUpEvent) =>
            {
                // Retrieve business objects below hit point
                ScreenRaycastData __rayCastData = p_fingerUpEvent.Raycast;
                Ray __ray = new Ray(__rayCastData.Hit3D.point + new Vector3(0, 0, -20), Vector3.forward);

                RaycastHit[] __raycastHits = Physics.RaycastAll(__ray, Mathf.Infinity);

                if (__raycastHits.Length > 1)
                {
                    List<SimpleBusinessObject> __simpleBusinessObjects = new List<SimpleBusinessObject>();
                    for (int j = 0; j < __raycastHits.Length; j++)
                    {
                        SimpleBusinessObject __simpleBusinessObject = __raycastHits[j].collider.gameObject.GetComponent<SimpleBusinessObject>();
                        if (__simpleBusinessObject != null)
                        {
                            __simpleBusinessObjects.Add(__simpleBusinessObject);
                        }
                    }

                    if (__simpleBusinessObjects.Find(x => x == p_businessObject) == null)
                        __simpleBusinessObjects.Add(p_businessObject);

                    if (__simpleBusinessObjects.Count > 1)
                    {
                        if (onRequestBusinessObjectSelector != null)
                            onRequestBusinessObjectSelector(p_fingerUpEvent, __simpleBusinessObjects);
                    }
                    else
                    {
                        if (onTapBusinessObject != null)
                            onTapBusinessObject(p_businessObject);
                    }
                }
                else
                {
                    if (onTapBusinessObject != null)
                        onTapBusinessObject(p_businessObject);
                }
            });
        }

        public void RemoveAllBusinessObject()
        {
            if (_listSimpleBusinessObjects != null)
            {
                _listSimpleBusinessObjects.Clear();
            }
        }

        public void RemoveBusinessObject(SimpleBusinessObject p_businessObject)
        {
            if (_listSimpleBusinessObjects != null)
            {
                _listSimpleBusinessObjects.Remove(p_businessObject);
            }
        }

        public void UpdateAllBusinessObjectsRepresentation()
        {
            // With a null list, i < null is false for a nullable int, so the loop does not run.
            for (int i = 0; i < _listSimpleBusinessObjects?.Count; i++)
            {
                UpdateBusinessObjectRepresentation(_listSimpleBusinessObjects[i]);
            }
        }

        public void UpdateBusinessObjectRepresentation(SimpleBusinessObject p_businessObject)
        {
            // Computing the position also widens the tracked extents with this object's values.
            p_businessObject.transform.localPosition = GetBusinessObjectPositionInsideCard(p_businessObject);
            if (IsBusinessObjectInsideCard(p_businessObject))
            {
                if (!p_businessObject.gameObject.activeSelf)
                    p_businessObject.gameObject.SetActive(true);

                if (_hideObjectsOutOfCard)
                {
                    // With hiding on, the object gets the card size and its own local x,y, both
                    // reduced by fixed amounts, through UpdateGraphicsRendering.
                    p_businessObject.UpdateGraphicsRendering(new Vector3(_cardSize.x - 0.49f, _cardSize.y - 0.49f), new Vector3(p_businessObject.transform.localPosition.x - 0.245f, p_businessObject.transform.localPosition.y - 0.245f, p_businessObject.transform.localPosition.z));
                }
            }
            else
            {
                // Deactivated objects are switched back on by a later update once they fall inside
                // the card again.
                p_businessObject.gameObject.SetActive(false);
            }
        }

        public void SetBusinessObjectCollidersEnabled(bool p_enabled)
        {
            _businessObjectCollidersEnabled = p_enabled;
            // The flag is stored for objects initialized later; with a null list the loop throws
            // NullReferenceException.
            for (int i = 0; i < _listSimpleBusinessObjects.Count; i++)
            {
                _listSimpleBusinessObjects[i].SetColliderEnabled(p_enabled);
            }
        }

        public Vector3 GetBusinessObjectPositionInsideCard(SimpleBusinessObject p_businessObject)
        {
            float __xAxisValue = p_businessObject.GetAxisValue(_xAxisValueType);
            float __yAxisValue = p_businessObject.GetAxisValue(_yAxisValueType);
            // picked the min and max nodes on the card view.
            UpdateMinMaxAxisValues(__xAxisValue, __yAxisValue);
            // Calculete the position of the node on the inner card's space.
            float __xPosition =
                 AUtilities.GetRelativeNewPosition(
                    __xAxisValue,
                    _minScaling.x, _maxScaling.x,
                    -(_cardSize.x / 2), (_cardSize.x / 2));
            // Same mapping for y, from the y window onto -half to +half the card height.
            float __yPosition =
                AUtilities.GetRelativeNewPosition(
                    __yAxisValue,
                    _minScaling.y, _maxScaling.y,
                    -(_cardSize.y / 2), (_cardSize.y / 2));
            // Depth runs from -0.1 at shape scale 0 to 0 at scale 3 and beyond, because the
            // average scale is clamped to 0..3. Example: an average scale of 1.5 gives -0.1 + 0.05
            // = -0.05, so larger shapes sit further back, before the object's own offset is
            // added.
            float __zPosition =
                -0.1f + Mathf.Clamp(((p_businessObject.GetShapeScale().x + p_businessObject.GetShapeScale().y) / 2), 0, 3) * 0.1f / 3;
            // The object's own offset is added after the scale-based depth, so it can push the
            // result outside -0.1..0.
            __zPosition += p_businessObject.GetZOffset();
            return new Vector3(__xPosition, __yPosition, __zPosition);
        }

        /// <summary>
        /// Pads the extents and applies the window at once. Example: x extents 0..120 give an
        /// offset of 120 / 1.2 * 0.1 = 10, so x runs -10..130; y extents 2..6 give 1, so y runs
        /// 1..7. A zero range uses 10 for x and 15 for y. With an empty list the sentinel extents
        /// give a range of -19998, so each window comes out with its min above its max.
        /// </summary>
        public void ScaleCardToShowAllBusinessObjectsClamped()
        {
            float p_xOffset = (_maxXAxisValue - _minXAxisValue) / 1.2f * 0.1f;
            float p_yOffset = (_maxYAxisValue - _minYAxisValue) * 0.25f;
            if (p_xOffset == 0)
            {
                p_xOffset = 10;
            }
            if (p_yOffset == 0)
            {
                p_yOffset = 15;
            }
            float __xMin = _minXAxisValue - p_xOffset;
            float __xMax = _maxXAxisValue + p_xOffset;
            float __yMin = _minYAxisValue - p_yOffset;
            float __yMax = _maxYAxisValue + p_yOffset;
            Vector2 p_minScaling = new Vector2(__xMin, __yMin);
            Vector2 p_maxScaling = new Vector2(__xMax, __yMax);
            SetMinMaxScaling(p_minScaling, p_maxScaling);
        }

        /// <summary>
        /// Pads x by 10% and y by 25% of the range. With p_limitMinScalingX, Mathf.Clamp(v, 0, v)
        /// gives v when v is 0 or more and 0 when v is negative, so the x minimum never drops below
        /// 0. Example: x extents 5..105 give offset 10, a raw minimum of -5, clamped to 0 and then
        /// replaced by -0.1 below; the maximum is 115.
        /// </summary>
        private void CalculateScaleCardToShowAllBusinessObjects(bool p_limitMinScalingX, out Vector2 p_minScale, out Vector2 p_maxScale)
        {
            float p_xOffset = (_maxXAxisValue - _minXAxisValue) * 0.1f;
            float p_yOffset = (_maxYAxisValue - _minYAxisValue) * 0.25f;

            if (p_xOffset == 0)
            {
                p_xOffset = 10;
            }
            if (p_yOffset == 0)
            {
                p_yOffset = 15;
            }
            float __xMin = p_limitMinScalingX ? Mathf.Clamp(_minXAxisValue - p_xOffset, 0, _minXAxisValue - p_xOffset) : _minXAxisValue - p_xOffset;
            float __xMax;
            __xMax = _maxXAxisValue + p_xOffset;
            float __yMin;
            __yMin = _minYAxisValue - p_yOffset;

            float __yMax;
            __yMax = _maxYAxisValue + p_yOffset;

            // Bounds within 0.001 of zero are replaced by -0.1 (x min, only when limited), 1 (x
            // and y max) and -1 (y min), so no bound ends up at zero.
            __xMin = p_limitMinScalingX && Math.Abs(__xMin) < 0.001f ? -0.1f : __xMin;
            __xMax = Math.Abs(__xMax) < 0.001 ? 1 : __xMax;
            __yMin = Math.Abs(__yMin) < 0.001 ? -1 : __yMin;
            __yMax = Math.Abs(__yMax) < 0.001 ? 1 : __yMax;

            p_minScale = new Vector2(__xMin, __yMin);
            p_maxScale = new Vector2(__xMax, __yMax);
        }

        public void ScaleCardToShowAllBusinessObjects(bool p_limitMinScalingX = true)
        {
            // Applies the padded window at once, without animating.
            Vector2 __minScaleController = Vector2.zero;
            Vector2 __maxScaleController = Vector2.zero;
            CalculateScaleCardToShowAllBusinessObjects(p_limitMinScalingX, out __minScaleController, out __maxScaleController);
            SetMinMaxScaling(__minScaleController, __maxScaleController);
        }

        /// <summary>
        /// The target window is computed once from the extents at the call. Each tween step blends
        /// the current and target windows with weight p_value, applied through SetMinMaxScaling
        /// with every object repositioned. The finish handler sets the exact target and then
        /// invokes p_callbackFinish, which may be null.
        /// </summary>
        public void ScaleCardToShowAllBusinessObjects(bool p_limitMinScalinX, float p_duration, Action p_callbackFinish)
        {
            Vector2 __initialMinScale = GetMinScaling();
            Vector2 __initialMaxScale = GetMaxScaling();
            Vector2 __finalMinScale = Vector2.zero;
            Vector2 __finalMaxScale = Vector2.zero;
            CalculateScaleCardToShowAllBusinessObjects(p_limitMinScalinX, out __finalMinScale, out __finalMaxScale);

            _scalingTweenService.StartNewTween(0, 1, p_duration, EaseType.LINEAR, (p_value) =>
            {
                Vector2 __minScaleController = (__initialMinScale * (1 - p_value)) + (p_value * __finalMinScale);
                Vector2 __maxScaleController = (__initialMaxScale * (1 - p_value)) + (p_value * __finalMaxScale);
                SetMinMaxScaling(__minScaleController, __maxScaleController);
                UpdateAllBusinessObjectsRepresentation();
            }, () =>
            {
                SetMinMaxScaling(__finalMinScale, __finalMaxScale);
                UpdateAllBusinessObjectsRepresentation();

                p_callbackFinish?.Invoke();

            }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        public void EnableDisableCardRenderer(bool p_isEnabled)
        {
            _backgroundRenderer.enabled = p_isEnabled;
        }

        #region GESTURES
        private void InitializeInputListener()
        {
            // Needs a FingerGestureListener on this GameObject; without one the subscriptions
            // below throw NullReferenceException.
            _inputListener = GetComponent<FingerGestureListener>();
            ListenInputListenerEvents();
        }

        private void ListenInputListenerEvents()
        {
            // Removing before adding keeps one subscription per handler even when AInitialize runs
            // repeatedly; removing a handler that is not attached does nothing.
            _inputListener.onTap -= HandleTap;
            _inputListener.onTap += HandleTap;

            _inputListener.onFingerDown -= HandleFingerDown;
            _inputListener.onFingerDown += HandleFingerDown;

            _inputListener.onPinch -= HandlePinch;
            _inputListener.onPinch += HandlePinch;

            _inputListener.onDrag -= HandleDrag;
            _inputListener.onDrag += HandleDrag;

            _inputListener.onTwist -= HandleTwist;
            _inputListener.onTwist += HandleTwist;
        }

        private void DisableInputListenerEvents()
        {
            _inputListener.onTap -= HandleTap;

            _inputListener.onFingerDown -= HandleFingerDown;

            _inputListener.onPinch -= HandlePinch;

            _inputListener.onDrag -= HandleDrag;

            _inputListener.onTwist -= HandleTwist;
        }

        /// <summary>
        /// Adds without removing first, so each call while already subscribed makes every gesture
        /// relay one more time.
        /// </summary>
        private void EnableInputListenerEvents()
        {
            _inputListener.onTap += HandleTap;

            _inputListener.onFingerDown += HandleFingerDown;

            _inputListener.onPinch += HandlePinch;

            _inputListener.onDrag += HandleDrag;

            _inputListener.onTwist += HandleTwist;
        }

        /// <summary>
        /// Each relay logs under the finger-gesture tag and forwards the gesture only when the
        /// matching card event has subscribers.
        /// </summary>
        private void HandleTap(TapGesture p_tapEvent)
        {
            AlbezaDebug.Log(DebugTagType.FINGER_GESTURE, "HandleTap");
            if (onTap != null)
                onTap(p_tapEvent);
        }

        private void HandleFingerDown(FingerDownEvent p_fingerDownEvent)
        {
            AlbezaDebug.Log(DebugTagType.FINGER_GESTURE, "HandleFingerDown");
            if (onFingerDown != null)
                onFingerDown(p_fingerDownEvent);
        }

        private void HandlePinch(PinchGesture p_pinchEvent)
        {
            AlbezaDebug.Log(DebugTagType.FINGER_GESTURE, "HandlePinch");
            if (onPinch != null)
                onPinch(p_pinchEvent);
        }

        private void HandleDrag(DragGesture p_dragGesture)
        {
            AlbezaDebug.Log(DebugTagType.FINGER_GESTURE, "HandleDrag");
            if (onDrag != null)
                onDrag(p_dragGesture);
        }

        private void HandleTwist(TwistGesture p_twistGesture)
        {
            AlbezaDebug.Log(DebugTagType.FINGER_GESTURE, "HandleTwist");
            // Tap stays subscribed during a twist; only finger-down, pinch and drag are paused.
            if (p_twistGesture.Phase == ContinuousGesturePhase.Started)
            {
                _inputListener.onFingerDown -= HandleFingerDown;
                _inputListener.onPinch -= HandlePinch;
                _inputListener.onDrag -= HandleDrag;
                _canListenToTwistInput = true;
            }
            else if (p_twistGesture.Phase == ContinuousGesturePhase.Updated && _canListenToTwistInput)
            {
                // Positive total rotation raises left and negative raises right; zero raises
                // neither and keeps the flag armed for later updates.
                if (p_twistGesture.TotalRotation > 0)
                {
                    _canListenToTwistInput = false;
                    if (onTwistToLeft != null)
                        onTwistToLeft();
                }
                else if (p_twistGesture.TotalRotation < 0)
                {
                    _canListenToTwistInput = false;
                    if (onTwistToRight != null)
                        onTwistToRight();
                }
            }
            // Handlers are re-added whenever a twist ends, whether or not a direction fired.
            if (p_twistGesture.Phase == ContinuousGesturePhase.Ended)
            {
                // These are added without removing first, so an Ended phase with no matching
                // Started would subscribe them a second time.
                _inputListener.onFingerDown += HandleFingerDown;
                _inputListener.onPinch += HandlePinch;
                _inputListener.onDrag += HandleDrag;
            }
        }
        #endregion

        #region ALPHA
        /// <summary>
        /// Virtual so a derived card can extend how alpha is applied.
        /// </summary>
        public virtual void SetAlpha(float p_alpha)
        {
            SetAllBusinessObjectsAlpha(p_alpha);
            SetBackgroundRendererAlpha(p_alpha);
        }

        public void SetAllBusinessObjectsAlpha(float p_alpha)
        {
            if (_listSimpleBusinessObjects == null)
            {
                return;
            }

            for (int i = 0; i < _listSimpleBusinessObjects.Count; i++)
            {
                _listSimpleBusinessObjects[i].SetAlpha(p_alpha);
            }
        }

        private void SetBackgroundRendererAlpha(float p_alpha)
        {
            // Reading Renderer.material gives this renderer its own material instance, so alpha
            // changes affect only this card. The offset and scale are written back unchanged.
            var p_offset = _backgroundRenderer.material.mainTextureOffset;
            var p_tiling = _backgroundRenderer.material.mainTextureScale;

            _backgroundRenderer.material.mainTextureOffset = p_offset;
            _backgroundRenderer.material.mainTextureScale = p_tiling;

            // Has a visible effect only if the background shader exposes an "_Alpha" property.
            _backgroundRenderer.material.SetFloat("_Alpha", p_alpha);
        }
        #endregion

        private void RecalculateMinMaxAxisValuesToFit()
        {
            // Resets and rebuilds the extents from the list alone, dropping anything widened
            // earlier by positioning. The loop throws NullReferenceException if the list is null.
            ResetMinMaxAxisValues();
            for (int i = 0; i < _listSimpleBusinessObjects.Count; i++)
            {
                float __xAxisValue = _listSimpleBusinessObjects[i].GetAxisValue(_xAxisValueType);
                float __yAxisValue = _listSimpleBusinessObjects[i].GetAxisValue(_yAxisValueType);
                UpdateMinMaxAxisValues(__xAxisValue, __yAxisValue);
            }
        }

        /// <summary>
        /// Each value only widens the bounds. After a reset the first x of 50 sets both the min (50
        /// &lt; 9999) and the max (50 &gt; -9999).
        /// </summary>
        public void UpdateMinMaxAxisValues(float p_xValue, float p_yValue)
        {
            if (p_xValue < _minXAxisValue)
                _minXAxisValue = p_xValue;
            if (p_xValue > _maxXAxisValue)
                _maxXAxisValue = p_xValue;

            if (p_yValue < _minYAxisValue)
                _minYAxisValue = p_yValue;
            if (p_yValue > _maxYAxisValue)
                _maxYAxisValue = p_yValue;
        }

        private void ResetMinMaxAxisValues()
        {
            _minXAxisValue = 9999;
            _maxXAxisValue = -9999;
            _minYAxisValue = 9999;
            _maxYAxisValue = -9999;
        }

        /// <summary>
        /// Stores the window and its range, retiles the background using half the x range as tiling
        /// and the x minimum as offset, then notifies onChangeScale. The y window does not affect
        /// the texture.
        /// </summary>
        public void SetMinMaxScaling(Vector2 p_minScaling, Vector2 p_maxScaling)
        {
            _minScaling = p_minScaling;
            _maxScaling = p_maxScaling;

            _scaleRange = p_maxScaling - p_minScaling;

            FitTextureToCardScale(_scaleRange.x / 2, _minScaling.x);

            if (onChangeScale != null)
                onChangeScale(p_minScaling, p_maxScaling);
        }

        /// <summary>
        /// Only the x tiling and offset are changed. Example: an x range of 40 gives a tiling of 20
        /// and a factor of 4, so the x tiling is 5; an x minimum of 10 gives an x offset of (10 /
        /// 2) / 4 = 1.25.
        /// </summary>
        private void FitTextureToCardScale(float p_tiling, float p_offset)
        {
            var p_tilingController = _backgroundRenderer.material.mainTextureScale;
            var p_offsetController = _backgroundRenderer.material.mainTextureOffset;

            float p_tilingFactorCalc = CalculateTilingFactor(p_tiling);

            p_tilingController.x = p_tiling / p_tilingFactorCalc;
            p_offsetController.x = (p_offset / 2) / p_tilingFactorCalc;

            _backgroundRenderer.material.mainTextureScale = p_tilingController;
            _backgroundRenderer.material.mainTextureOffset = p_offsetController;
        }

        /// <summary>
        /// Multiplies the factor by 4 until tiling / factor is below 8. Any tiling of 8 or more
        /// therefore ends between 2 and 8; smaller, zero or negative tiling keeps a factor of 1.
        /// </summary>
        private float CalculateTilingFactor(float p_tiling, float p_factor = 1f)
        {
            if (p_tiling / p_factor >= 8)
            {
                p_factor *= 4;
                return CalculateTilingFactor(p_tiling, p_factor);
            }
            else
                return p_factor;
        }

        public void SetCardSize(Vector2 p_cardSize)
        {
            _cardSize = p_cardSize;
            // Needs a BoxCollider on this GameObject; any other collider makes the as cast null
            // and throws. Objects are not repositioned here, so call
            // UpdateAllBusinessObjectsRepresentation after resizing.
            _backgroundRenderer.transform.localScale = new Vector3(_cardSize.x, _cardSize.y, _backgroundRenderer.transform.localScale.z);
            (GetComponent<Collider>() as BoxCollider).size = new Vector3(_cardSize.x, _cardSize.y, (GetComponent<Collider>() as BoxCollider).size.z);
        }

        public void SetOriginalCardSize(Vector2 p_cardSize)
        {
            // The original size is kept apart from the current size; SetCardSize alone leaves it
            // unchanged.
            _originalCardSize = p_cardSize;
            SetCardSize(_originalCardSize);
        }

        public void SetCardPosition(Vector3 p_position)
        {
            transform.localPosition = p_position;
        }

        public void SetOriginalCardPosition(Vector3 p_position)
        {
            // Same pattern as the size: the original position is kept, and SetCardPosition alone
            // leaves it unchanged.
            _originalCardPosition = p_position;
            SetCardPosition(p_position);
        }

        /// <summary>
        /// Uses the same window-to-card mapping as object placement, but returns a depth of 0 and
        /// leaves the tracked extents unchanged.
        /// </summary>
        public Vector3 GetPositionForAxisCoordinates(float p_xAxisValue, float p_yAxisValue)
        {
            // Calculete the position of the node on the inner card's space.
            float __xPosition =
                 AUtilities.GetRelativeNewPosition(
                    p_xAxisValue,
                    _minScaling.x, _maxScaling.x,
                    -(_cardSize.x / 2), (_cardSize.x / 2));
            float __yPosition =
                AUtilities.GetRelativeNewPosition(
                    p_yAxisValue,
                    _minScaling.y, _maxScaling.y,
                    -(_cardSize.y / 2), (_cardSize.y / 2));
            return new Vector3(__xPosition, __yPosition, 0f);
        }

        public Vector2 GetCardSize()
        {
            return _cardSize;
        }

        public Vector2 GetOriginalCardSize()
        {
            return _originalCardSize;
        }

        public Vector2 GetMinScaling()
        {
            return _minScaling;
        }

        public Vector2 GetMaxScaling()
        {
            return _maxScaling;
        }

        /// <summary>
        /// Before any data these return the sentinels, so GetCardAxisRange gives (-19998, -19998).
        /// </summary>
        public Vector2 GetCardMinAxisValues()
        {
            return new Vector2(_minXAxisValue, _minYAxisValue);
        }

        public Vector2 GetCardMaxAxisValues()
        {
            return new Vector2(_maxXAxisValue, _maxYAxisValue);
        }

        public Vector2 GetCardAxisRange()
        {
            return GetCardMaxAxisValues() - GetCardMinAxisValues();
        }

        public Vector3 GetOriginalCardPosition()
        {
            return _originalCardPosition;
        }

        public float GetMinXAxisValue()
        {
            return _minXAxisValue;
        }

        public float GetMaxXAxisValue()
        {
            return _maxXAxisValue;
        }

        public float GetMinYAxisValue()
        {
            return _minYAxisValue;
        }

        public float GetMaxYAxisValue()
        {
            return _maxYAxisValue;
        }

        public Card.AxisValueType GetXAxisValueType()
        {
            return _xAxisValueType;
        }

        public Card.AxisValueType GetYAxisValueType()
        {
            return _yAxisValueType;
        }

        public Vector3 GetBackgroundLocalScale()
        {
            return _backgroundRenderer.transform.localScale;
        }

        public Vector2 GetBackgroundMinXAndMaxX()
        {
            // Renderer bounds are a world-space axis-aligned box, so the result is in world units.
            float __minXBackground = _backgroundRenderer.bounds.min.x;
            float __maxXBackground = _backgroundRenderer.bounds.max.x;
            return new Vector2(__minXBackground, __maxXBackground);
        }

        public Vector2 GetBackgroundMinYAndMaxY()
        {
            float __minYBackground = _backgroundRenderer.bounds.min.y;
            float __maxYBackground = _backgroundRenderer.bounds.max.y;
            return new Vector2(__minYBackground, __maxYBackground);
        }

        public SimpleBusinessObject GetSimpleBussinessObjectByInstanceID(int p_instanceID)
        {
            // Returns null when no object has that instance ID, and throws NullReferenceException
            // when the list is null.
            return _listSimpleBusinessObjects.Find(x => x.GetInstanceID() == p_instanceID);
        }

        private bool IsPointInsideCard(Vector3 p_worldHitPoint)
        {
            // The point is tested in the background's local space against an open -0.5..0.5 square
            // on x and y, so points exactly on an edge count as outside. That square matches the
            // card only if the background mesh spans one unit before scaling.
            Vector3 __localHitPoint = _backgroundRenderer.transform.InverseTransformPoint(p_worldHitPoint);
            if (__localHitPoint.x < 0.5f && __localHitPoint.x > -0.5f && __localHitPoint.y > -0.5f && __localHitPoint.y < 0.5f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An object counts as outside only when it lies wholly beyond one card edge, judged by its
        /// shape scale. Example: a card 4 high has edges at ±2, and an object at y 2.4 with height
        /// 1 reaches down to 1.9, so it stays inside. With hiding off, every object counts as
        /// inside.
        /// </summary>
        private bool IsBusinessObjectInsideCard(SimpleBusinessObject p_businessObject)
        {
            if (!_hideObjectsOutOfCard)
                return true;

            // top do objeto menor que o limite superior do card.
            if (p_businessObject.transform.localPosition.y - p_businessObject.GetShapeScale().y * 0.5f > _cardSize.y / 2)
                return false;
            // bottom do objeto maior que o limite inferior do card.
            if (p_businessObject.transform.localPosition.y + p_businessObject.GetShapeScale().y * 0.5f < -_cardSize.y / 2)
                return false;
            // left menor que o limite esquerdo do card.
            if (p_businessObject.transform.localPosition.x + p_businessObject.GetShapeScale().x * 0.5f < -_cardSize.x / 2)
                return false;
            // right maior que o limite direito do card.
            if (p_businessObject.transform.localPosition.x - p_businessObject.GetShapeScale().x * 0.5f > _cardSize.x / 2)
                return false;
            return true;
        }

        public void Clean()
        {
            // Empties the shared list and drops the card's subscribers. The gesture subscriptions
            // and the objects' press handlers stay attached, and the objects themselves are not
            // destroyed.
            RemoveAllBusinessObject();
            ClearEvents();
        }

        private void ClearEvents()
        {
            // Setting an event to null is allowed only inside the declaring class; outside it only
            // += and -= apply.
            onTap = null;
            onFingerDown = null;
            onPinch = null;
            onDrag = null;
            onTwistToLeft = null;
            onTwistToRight = null;
            onRequestBusinessObjectSelector = null;
            onChangeAxisRulerTransition = null;
            onChangeAxisRulerText = null;
            onTapBusinessObject = null;
            onFingerDownBusinessObject = null;
            onSwipeDownBusinessObject = null;
            onRequestSecuritiesToAdd = null;
            onFinishedScaleToShowBusinessObjects = null;
            onFinishedBackgroundChangeAnimation = null;
            onChangeScale = null;
            onRequestActivateButtonHUB = null;
            onRequestDeactivateButtonHUB = null;
        }
    }
}
