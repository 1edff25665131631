/*
 * Base Unity component for an on-screen business item that holds a BusinessObjectSerializedData
 * record and turns finger input from a ButtonFingerGesture on the same GameObject into its own
 * events. It also switches colliders and writes alpha and per-card transform vectors into the
 * shape material. AInitialize has to run first: it stores the data record, resets press and
 * text-alpha state and wires the gesture component. Risk, return, per-step existence and unique ID
 * are all read from that record, which RecalculateData refreshes. Subclasses override the virtual
 * graphics and UI hooks, several of which do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Beltato
{
    public class BusinessObject : MonoBehaviour
    {
        #region Properties, Events, Delegates, Enums
        /// <summary>
        /// Kind of business item; the data record's businessObjectType holds one, and
        /// SendAnalyticsEvent sends its ToString name.
        /// </summary>
        public enum BusinessObjectType
        {
            COMPOSITE_INDEX,
            POSITION,
            CASH,
            PORTFOLIO,
            SECURITY,
            SECURITY_GROUP,
            ETF,
            EQUITY,
            MUTUAL_FUNDS,
            CAPITAL,
            NONE
        }

        /// <summary>
        /// Plain public delegate rather than an event, so any caller can replace it outright;
        /// AUpdate invokes it with the transform the pointer ray hits.
        /// </summary>
        public Action<Transform> onMouseOver;

        /// <summary>
        /// Set by AInitialize; most getters below dereference it without a null check and throw
        /// NullReferenceException if called earlier.
        /// </summary>
        protected BusinessObjectSerializedData _businessObjectData;
        public bool isAnimating
        {
            get { return _isAnimating; }
        }
        protected bool _isAnimating;
        /// <summary>
        /// Starts true. SetColliderEnabled copies it into _lastCollidersEnabled before overwriting
        /// it, so the two hold the current and previous requested state; the recursive and children
        /// variants leave both untouched.
        /// </summary>
        protected bool _collidersEnabled = true;
        protected bool _lastCollidersEnabled;
        public bool lastCollidersEnabled
        {
            get { return _lastCollidersEnabled; }
        }
        public MeshRenderer shapeRenderer;
        #endregion

        protected ButtonFingerGesture _inputListener;
        public event Action<BusinessObject, FingerUpEvent> onButtonTap;
        public event Action<BusinessObject, FingerDownEvent> onButtonFingerDown;
        public event Action<BusinessObject, FingerUpEvent> onButtonFingerUp;
        public event Action onSwipeDown;
        public event Action<FingerHoverEvent> onButtonHover;
        /// <summary>
        /// True for 0.75 seconds after each finger down, as set and cleared by
        /// FingerDownTimedUnPress.
        /// </summary>
        protected bool _isPressed;

        /// <summary>
        /// Only stored here; Cash multiplies the ticker value with the shape alpha to get its info
        /// text alpha.
        /// </summary>
        protected float _tickerTextAlpha;
        protected float _percentageTextAlpha;

        #region OVERRIDE METHODS
        /// <summary>
        /// Initialize data required to run this component. This method MUST be called by the parent component right after adding this to the game object
        /// </summary>
        /// <param name="p_businessObjectData"></param>
        public virtual void AInitialize(BusinessObjectSerializedData p_businessObjectData)
        {
            _businessObjectData = p_businessObjectData;
            _lastCollidersEnabled = _collidersEnabled;
            _isPressed = false;
            _tickerTextAlpha = 0f;
            _percentageTextAlpha = 0f;
            // The gesture component is optional; when absent, no input events are ever raised and
            // the collider methods only touch plain Colliders.
            _inputListener = GetComponent<ButtonFingerGesture>();
            if (_inputListener != null)
            {
                _inputListener.AInitialize();
            }
            InitializeInputListener();
        }

        /// <summary>
        /// Not a Unity message, so it only runs when the owner calls it, normally once per frame.
        /// </summary>
        public virtual void AUpdate()
        {
            // The ray runs from the main camera through the pointer's screen position.
            // It works for any camera projection and needs Camera.main to exist.
            Ray l_ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Vector3 position = l_ray.origin;
            Vector3 forward = l_ray.direction;
            RaycastHit hit;
            // No distance limit or layer mask: the nearest enabled collider anywhere in the scene
            // is reported, and no callback fires when nothing is hit.
            if (Physics.Raycast(position, forward, out hit))
            {
                if (onMouseOver != null)
                {
                    onMouseOver(hit.transform);
                }
            }
        }
        #endregion
        protected StringBuilder _stringText = new StringBuilder(0, 8);
        #region ACTIONS NLISTENERS
        /// <summary>
        /// Fetches the gesture component again, subscribes to it and enables it.
        /// </summary>
        protected void InitializeInputListener()
        {
            _inputListener = GetComponent<ButtonFingerGesture>();
            if (_inputListener != null)
            {
                ListenInputListenerEvents();
                _inputListener.IsEnabled = true;
            }
        }
        private void ListenInputListenerEvents()
        {
            // Press listeners are cleared before re-adding, but the hover and finger-up lambdas
            // are anonymous and cannot be removed, so each extra call adds one more copy of those
            // two.
            _inputListener.ClearListenerOnButtonPress();
            // Analytics is sent on every tap whether or not anyone subscribed to onButtonTap.
            _inputListener.onButtonPress += (FingerUpEvent p_fingerUpEvent) =>
            {
                if (onButtonTap != null)
                {
                    onButtonTap(this, p_fingerUpEvent);
                }
                SendAnalyticsEvent();
            };
            _inputListener.onButtonHover += (FingerHoverEvent p_fingerHoverEvent) =>
            {
                if (onButtonHover != null)
                {
                    onButtonHover(p_fingerHoverEvent);
                }
            };
            _inputListener.onButtonFingerUp += (FingerUpEvent p_fingerUpEvent) =>
            {
                if (onButtonFingerUp != null)
                {
                    onButtonFingerUp(this, p_fingerUpEvent);
                }
            };

            // Removing the method group before adding it keeps exactly one subscription, because
            // delegates for the same method on the same instance compare equal.
            _inputListener.onFingerDown -= FingerDownTimedUnPress;
            _inputListener.onFingerDown += FingerDownTimedUnPress;
        }

        /// <summary>
        /// Cancelling the running timer makes each finger down restart the window. For example,
        /// downs at t=0 and t=0.5 leave _isPressed true until t=1.25 rather than t=0.75.
        /// </summary>
        private void FingerDownTimedUnPress(FingerDownEvent p_fingerDownEvent)
        {
            if (onButtonFingerDown != null)
            {
                onButtonFingerDown(this, p_fingerDownEvent);
            }

            _isPressed = true;
            if (_timerNodule != null)
            {
                _timerNodule.Cancel();
            }
            _timerNodule = Albeza.Timer.WaitSeconds(0.75f, () =>
            {
                _isPressed = false;
            });
        }

        private Albeza.TimerNode _timerNodule;

        /// <summary>
        /// Affects the gesture's input collider and the Colliders on this GameObject only, not on
        /// children.
        /// </summary>
        public virtual void SetColliderEnabled(bool p_enable)
        {
            if (_inputListener != null)
            {
                if (p_enable)
                {
                    _inputListener.EnableInputCollider();
                }
                else
                {
                    _inputListener.DisableInputCollider();
                }
            }
            _lastCollidersEnabled = _collidersEnabled;
            _collidersEnabled = p_enable;
            Collider[] l_ownerCollidersArray = GetComponents<Collider>();
            for (int i = 0; i < l_ownerCollidersArray.Length; i++)
            {
                l_ownerCollidersArray[i].enabled = p_enable;
            }
        }

        /// <summary>
        /// GetComponentsInChildren also returns this GameObject's own colliders, but only those on
        /// active objects by default, so inactive children keep their state. The stored collider
        /// flags are not updated.
        /// </summary>
        public virtual void SetRecursiveColliderEnabled(bool p_enable)
        {
            if (_inputListener != null)
            {
                if (p_enable)
                {
                    _inputListener.EnableInputCollider();
                }
                else
                {
                    _inputListener.DisableInputCollider();
                }
            }
            Collider[] l_ownerCollidersArray = GetComponents<Collider>();
            for (int i = 0; i < l_ownerCollidersArray.Length; i++)
            {
                l_ownerCollidersArray[i].enabled = p_enable;
            }

            Collider[] l_childCollidersArray = GetComponentsInChildren<Collider>();
            for (int i = 0; i < l_childCollidersArray.Length; i++)
            {
                l_childCollidersArray[i].enabled = p_enable;
            }
        }

        /// <summary>
        /// GetComponentsInChildren includes this GameObject too, so its own colliders change as
        /// well; the gesture's input collider and the stored flags do not.
        /// </summary>
        public virtual void SetChildrenColliderEnabled(bool p_enable)
        {
            Collider[] l_childCollidersArray = GetComponentsInChildren<Collider>();
            for (int i = 0; i < l_childCollidersArray.Length; i++)
            {
                l_childCollidersArray[i].enabled = p_enable;
            }
        }
        #endregion

        #region GRAPHICS METHODS
        public virtual void SetAlpha(float p_alpha)
        {
            SetShapeRendererAlpha(p_alpha);
        }

        /// <summary>
        /// An alpha of 0 or below hides the renderer and returns without writing, so the old alpha
        /// stays in the material. Otherwise, a shader with _Color gets the colour alpha, one with
        /// only _Alpha gets the float, and any other shader is just shown. Reading .material gives
        /// this renderer its own material instance.
        /// </summary>
        public virtual void SetShapeRendererAlpha(float p_alpha)
        {
            if (p_alpha <= 0f)
            {
                shapeRenderer.GetComponent<Renderer>().enabled = false;
                return;
            }
            shapeRenderer.GetComponent<Renderer>().enabled = true;
            if (shapeRenderer.material.HasProperty("_Color"))
            {
                shapeRenderer.material.color = new Color(shapeRenderer.material.color.r, shapeRenderer.material.color.g, shapeRenderer.material.color.b, p_alpha);
            }
            else if (shapeRenderer.material.HasProperty("_Alpha"))
            {
                shapeRenderer.material.SetFloat("_Alpha", p_alpha);
            }
        }

        /// <summary>
        /// Reads back with the same property priority as SetShapeRendererAlpha and returns 1 when
        /// the shader has neither property.
        /// </summary>
        public virtual float GetShapeRendererAlpha(params object[] p_args)
        {
            float l_alpha = 1f;
            if (shapeRenderer.material.HasProperty("_Color"))
            {
                return shapeRenderer.material.color.a;
            }
            else if (shapeRenderer.material.HasProperty("_Alpha"))
            {
                return shapeRenderer.material.GetFloat("_Alpha");
            }
            return l_alpha;

        }

        /// <summary>
        /// Stores the value only; the base class draws no text.
        /// </summary>
        public virtual void SetTickerTextAlpha(float p_alpha)
        {
            _tickerTextAlpha = p_alpha;
        }
        public virtual void SetPercentageTextAlpha(float p_alpha)
        {
            _percentageTextAlpha = p_alpha;
        }
        #endregion

        #region UI METHODS
        public virtual void HideSymbolText() { }
        public virtual void ShowSymbolText() { }
        public virtual void HideReturnText() { }

        /// <summary>
        /// Uses the transform's own local position, whereas the two-argument overload writes the
        /// position it is given.
        /// </summary>
        public virtual void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
        {
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            UpdateGraphicsRenderingTransformLocalPosition();
        }

        public virtual void UpdateGraphicsRendering(Vector3 p_localPosition, Vector3 p_cardLocalScale)
        {
            UpdateGraphicsRenderingTransformLocalPosition(p_localPosition);
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
        }

        public virtual void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            // Writes only when the value differs from the material's current vector; w is always
            // 1.
            if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f) != shapeRenderer.material.GetVector("_CardLocalScale"))
            {
                shapeRenderer.material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1f));
            }
        }

        public virtual void UpdateGraphicsRenderingTransformLocalPosition()
        {
            // Position comes from this GameObject, and scale comes from the shape renderer's
            // transform.
            shapeRenderer.material.SetVector("_TransformLocalPosition", new Vector4(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z, 1f));
            shapeRenderer.material.SetVector("_TransformLocalScale", new Vector4(shapeRenderer.transform.localScale.x, shapeRenderer.transform.localScale.y, shapeRenderer.transform.localScale.z, 1f));
        }

        public virtual void UpdateGraphicsRenderingTransformLocalPosition(Vector3 p_localPosition)
        {
            shapeRenderer.material.SetVector("_TransformLocalPosition", new Vector4(p_localPosition.x, p_localPosition.y, p_localPosition.z, 1f));
            shapeRenderer.material.SetVector("_TransformLocalScale", new Vector4(shapeRenderer.transform.localScale.x, shapeRenderer.transform.localScale.y, shapeRenderer.transform.localScale.z, 1f));
        }

        /// <summary>
        /// Because no real card scale is likely to equal this fixed vector, the next
        /// UpdateGraphicsRenderingCardLocalScale call sees a difference and writes its value.
        /// </summary>
        public virtual void ResetGraphicsRendering()
        {
            shapeRenderer.material.SetVector("_CardLocalScale", new Vector4(999f, 999f, 999f, 1f));
        }
        #endregion

        #region DATA METHODS
        /// <summary>
        /// Throws if AInitialize has not supplied a data record.
        /// </summary>
        public void RecalculateData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            _businessObjectData.RecalculateData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
        }
        #endregion

        #region HELPER METHODS
        /// <summary>
        /// Unlike the getters, this method skips quietly when there is no data record.
        /// </summary>
        protected virtual void SendAnalyticsEvent()
        {
            if (_businessObjectData != null)
            {
                Beltato.Analytics.AnalyticsManager.SecuritySelectedEvent(_businessObjectData.businessObjectType.ToString());
            }
        }

        public virtual void ChangePercentageTextByStep(int p_step)
        {
        }

        protected virtual string GetBusinessObjectForEventType()
        {
            return _businessObjectData.businessObjectType.ToString();
        }

        public bool IsActivated()
        {
            return _businessObjectData.isSelected;
        }
        public void SetActivated(bool p_activated)
        {
            _businessObjectData.isSelected = p_activated;
        }

        public void SetIsAnimating(bool p_value)
        {
            _isAnimating = p_value;
        }

        /// <summary>
        /// False before the first recalculation or for a step outside the list. For example, with 5
        /// entries, steps -1 and 5 both return false.
        /// </summary>
        public virtual bool DoesExistInStep(int p_step)
        {
            if (_businessObjectData.lastRecalculatedPeriod == null)
            {
                return false;
            }
            if (p_step < 0 || p_step >= _businessObjectData.listExistInStep.Count)
            {
                return false;
            }
            return _businessObjectData.listExistInStep[p_step];
        }

        /// <summary>
        /// Returns the live list. RecalculateData replaces the record's lists with new ones, so a
        /// reference kept from an earlier call stops tracking the data.
        /// </summary>
        public List<float> GetListRisk()
        {
            return _businessObjectData.listRisk;
        }
        public float GetAxisValueByStep(Card.AxisValueType p_axisValueType, int p_step)
        {
            return _businessObjectData.GetAxisValueByStep(p_axisValueType, p_step);
        }

        public List<float> GetListReturn()
        {
            return _businessObjectData.listReturn;
        }

        public BusinessObjectSerializedData GetBusinessObjectData()
        {
            return _businessObjectData;
        }

        public string GetUniqueID()
        {
            return _businessObjectData.GetUniqueID();
        }

        public virtual Vector3 GetShapeScale()
        {
            return shapeRenderer.transform.localScale;
        }

        public Renderer GetShapeRenderer()
        {
            return shapeRenderer;
        }

        public BusinessObjectType GetBusinessObjectType()
        {
            return _businessObjectData.businessObjectType;
        }

        public virtual float GetZOffset()
        {
            return 0f;
        }

        public virtual void SetGameObjectName(string p_name)
        {
            gameObject.name = p_name;
        }

        public virtual void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders = false)
        {

        }
        #endregion

        /// <summary>
        /// Only the five public events are cleared; onMouseOver and the lambdas attached to the
        /// gesture component stay in place.
        /// </summary>
        public virtual void ClearEvents()
        {
            onButtonTap = null;
            onButtonFingerDown = null;
            onSwipeDown = null;
            onButtonHover = null;
            onButtonFingerUp = null;
        }
    }
}
