/*
 * Represents one data point on the graph as a scene object. It forwards touch and mouse input from
 * its ButtonFingerGesture to its own events, stores risk and return axis values, and writes alpha,
 * color, scale and position into the shape renderer's material. AInitialize must run before input
 * reaches the events, because it fetches the gesture component, initializes it and subscribes to
 * it. AUpdate is a plain method that the owner must call each frame for onMouseOver to fire.
 * ResetBusinessObject puts the material back to a reset card scale and full alpha. Several virtual
 * members have empty bodies here.
 */
using System;
using UnityEngine;
using Albeza;

namespace Beltato
{
    /// <summary>
    /// This is our sphere asset for the Habit Alpha gameplay. The spheres represent
    /// a piece of data to follow around in the graph.
    /// </summary>
    [RequireComponent(typeof(ButtonFingerGesture))]
    public class SimpleBusinessObject : MonoBehaviour
    {
        /// <summary>
        /// Members get implicit integer values from their order, so inserting or reordering members
        /// shifts the value of every member after the change.
        /// </summary>
        public enum SimpleBusinessObjectType
        {
            EQUITY,
            SECURITY_GROUP,
            SUB_PORTFOLIO, // DEPRECATED SUB-PORTFOLIO. BUT WE'LL KEEP IT AROUND SO SAVED CARDS STILL ACTIVATE THE CORRECT OBJECT
            STRATEGY_PORTFOLIO,
            STATS,
            LEADERBOARDS,
            PAST_PERFORMANCE,
            ETF,
            MUTUAL_FUND
        }


        /// <summary>
        /// Raised from AUpdate with the transform of the nearest collider the mouse ray hits, which
        /// need not belong to this object.
        /// </summary>
        public Action<Transform> onMouseOver;

        [SerializeField]
        protected MeshRenderer shapeRenderer;

        [SerializeField]
        protected SimpleBusinessObjectType _simpleBusinessObjectType;

        /// <summary>
        /// This class only reads this field, through GetBusinessObjectUserPerformanceVO, and does
        /// not assign it.
        /// </summary>
        protected UserPerformanceVO _userPerformanceVO;

        protected ButtonFingerGesture _inputListener;
        /// <summary>
        /// Goes true on each finger down and back to false 0.75 seconds after the latest finger
        /// down.
        /// </summary>
        protected bool _isPressed;
        protected float _tickerTextAlpha;
        protected float _percentageTextAlpha;
        /// <summary>
        /// Backs GetAxisValue and SetAxisValue; both values start at 0 until something sets them.
        /// </summary>
        protected float _returnValue;
        protected float _riskValue;

        /// <summary>
        /// Holds the pending timer that clears _isPressed, so that a new finger down can cancel it
        /// and restart the window.
        /// </summary>
        private TimerNode _timerNodule;

        /// <summary>
        /// Called when the user has either clicked on the mouse or touched the room.
        /// </summary>
        public event Action<SimpleBusinessObject, FingerUpEvent> onButtonPress;

        /// <summary>
        /// Called when the user has pressed down on the equity.
        /// </summary>
        public event Action<FingerDownEvent> onFingerDown;

        public event Action onSwipeDown;

        /// <summary>
        /// Called when the user hovers over this equity.
        /// </summary>
        public event Action<FingerHoverEvent> onButtonHover;

        public event Action<FingerUpEvent> onButtonFingerUp;

        /// <summary>
        /// The base version ignores p_args.
        /// </summary>
        public virtual void AInitialize(params object[] p_args)
        {
            DefaultInitialization();
        }

        public virtual void CopySimpleBusinessObject(SimpleBusinessObject p_otherBO)
        {
        }

        /// <summary>
        /// Resets the press state and initializes the gesture listener before hooking this object's
        /// events onto it; handlers added before the listener initializes would not survive that
        /// order.
        /// </summary>
        protected void DefaultInitialization()
        {
            _isPressed = false;
            _tickerTextAlpha = 0f;
            _percentageTextAlpha = 0f;

            _inputListener = GetComponent<ButtonFingerGesture>();

            if (_inputListener != null)
            {
                _inputListener.AInitialize();
            }

            // Fetches the component again and subscribes; if it is missing, nothing is hooked and
            // none of this object's events fire.
            InitializeInputListener();
        }

        /// <summary>
        /// A hit on any collider raises onMouseOver, not only a hit on this object's own colliders.
        /// </summary>
        public virtual void AUpdate()
        {
            // Casts from the main camera through the mouse's screen point, so this relies on
            // Camera.main being set every frame.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            RaycastHit hitInfo;

            // The ray has unlimited length and tests the default raycast layers; with no hit,
            // nothing is raised.
            if (Physics.Raycast(ray.origin, ray.direction, out hitInfo))
            {
                if (onMouseOver != null)
                {
                    onMouseOver(hitInfo.transform);
                }
            }
        }

        /// <summary>
        /// The listener is enabled only after the subscriptions are made, so the first gesture it
        /// reports already reaches this object's events.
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

        protected void ListenInputListenerEvents()
        {
            // Clearing first keeps a second initialization from firing onButtonPress twice; the
            // hover and finger-up lambdas were already cleared by the listener's AInitialize.
            _inputListener.ClearListenerOnButtonPress();

            // Passes this object as the sender, so a handler shared across many objects can tell
            // which one was pressed.
            _inputListener.onButtonPress += (FingerUpEvent p_fingerUpEvent) =>
            {
                if (onButtonPress != null)
                {
                    onButtonPress(this, p_fingerUpEvent);
                }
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
                    onButtonFingerUp(p_fingerUpEvent);
                }
            };


            // Removing before adding keeps exactly one FingerDownTimedUnPress subscription however
            // often this runs; this works because it is a method group, which can be removed this
            // way, unlike the lambdas above.
            _inputListener.onFingerDown -= FingerDownTimedUnPress;
            _inputListener.onFingerDown += FingerDownTimedUnPress;
        }

        /// <summary>
        /// Raises onFingerDown, marks the object pressed, and restarts a 0.75 second timer that
        /// clears the flag. Example: finger downs at 0 s and 0.5 s cancel the first timer, so
        /// _isPressed stays true until 1.25 s.
        /// </summary>
        protected void FingerDownTimedUnPress(FingerDownEvent p_fingerDownEvent)
        {
            if (onFingerDown != null)
            {
                onFingerDown(p_fingerDownEvent);
            }

            _isPressed = true;

            if (_timerNodule != null)
            {
                _timerNodule.Cancel();
            }

            _timerNodule = Timer.WaitSeconds(.75f, () => { _isPressed = false; });
        }

        /// <summary>
        /// Toggles only the colliders on this GameObject, not those on its children; disabled
        /// colliders also stop the AUpdate raycast from hitting this object.
        /// </summary>
        public virtual void SetColliderEnabled(bool p_enable)
        {
            Collider[] _listColliders = GetComponents<Collider>();

            for (int i = 0; i < _listColliders.Length; i++)
            {
                _listColliders[i].enabled = p_enable;
            }
        }

        /// <summary>
        /// Drops all outside subscribers to the five events; onMouseOver is a public field rather
        /// than an event and is left as it is. The listener subscriptions stay, so input still
        /// arrives but reaches no handler.
        /// </summary>
        public virtual void Clear()
        {
            onButtonPress = null;
            onFingerDown = null;
            onSwipeDown = null;
            onButtonHover = null;
            onButtonFingerUp = null;
        }

        public virtual void SetAlpha(float p_alpha)
        {
            SetShapeRendererAlpha(p_alpha);
        }

        public virtual void SetShapeRendererAlpha(float p_alpha)
        {
            // Reading .material gives this renderer its own material instance, so the change does
            // not reach other objects that share the material asset.
            if (shapeRenderer.material.HasProperty("_Color"))
            {
                shapeRenderer.material.color = new Color(shapeRenderer.material.color.r, shapeRenderer.material.color.g, shapeRenderer.material.color.b, p_alpha);
            }
            else if (shapeRenderer.material.HasProperty("_Alpha"))
            {
                shapeRenderer.material.SetFloat("_Alpha", p_alpha);
            }
            else
            {
                Color _color = shapeRenderer.material.color;
                _color.a = p_alpha;
                shapeRenderer.material.color = _color;
            }

            // Alpha at or below 0 disables the renderer instead of drawing a transparent shape; 0
            // hides it and 0.01 shows it.
            if (p_alpha > 0)
            {
                shapeRenderer.GetComponent<Renderer>().enabled = true;
            }
            else
            {
                shapeRenderer.GetComponent<Renderer>().enabled = false;
            }
        }

        /// <summary>
        /// Checks the properties in the same order as SetShapeRendererAlpha; a material with
        /// neither _Color nor _Alpha reports 1.
        /// </summary>
        public float GetShapeRendererAlpha()
        {
            float _alpha = 1f;

            if (shapeRenderer.material.HasProperty("_Color"))
            {
                return shapeRenderer.material.color.a;
            }
            else if (shapeRenderer.material.HasProperty("_Alpha"))
            {
                return shapeRenderer.material.GetFloat("_Alpha");
            }

            return _alpha;
        }

        /// <summary>
        /// Writes the card scale, then this object's own local position, into the shader.
        /// </summary>
        public virtual void UpdateGraphicsRendering(Vector3 p_cardLocalScale)
        {
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            UpdateGraphicsRenderingTransformLocalPosition();
        }

        /// <summary>
        /// Same as the overload above, but uses the given position instead of
        /// transform.localPosition.
        /// </summary>
        public virtual void UpdateGraphicsRendering(Vector3 p_cardLocalScale, Vector3 p_position)
        {
            UpdateGraphicsRenderingCardLocalScale(p_cardLocalScale);
            UpdateGraphicsRenderingTransformPosition(p_position);
        }

        /// <summary>
        /// Calls SetVector only when the value differs from the stored vector, with w fixed at 1.
        /// After ResetGraphicsRendering stores 999 in every axis, a normal scale differs from that
        /// and is written.
        /// </summary>
        public virtual void UpdateGraphicsRenderingCardLocalScale(Vector3 p_cardLocalScale)
        {
            if (new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1) != shapeRenderer.material.GetVector("_CardLocalScale"))
            {
                shapeRenderer.material.SetVector("_CardLocalScale", new Vector4(p_cardLocalScale.x, p_cardLocalScale.y, p_cardLocalScale.z, 1));
            }
        }

        public virtual void UpdateGraphicsRenderingTransformLocalPosition()
        {
            UpdateGraphicsRenderingTransformPosition(transform.localPosition);
        }

        /// <summary>
        /// Called whenever we need to update the visual graphical appeareance
        /// of the equity in graph space. Typically used when we remove an equity
        /// so that the positions of rest of the equities and connectors adjust.
        /// </summary>
        /// <param name="p_position"></param>
        public virtual void UpdateGraphicsRenderingTransformPosition(Vector3 p_position)
        {
            // The position comes from the argument, but the scale comes from the shape renderer's
            // own transform; both are padded with w = 1.
            shapeRenderer.material.SetVector("_TransformLocalPosition", new Vector4(p_position.x, p_position.y, p_position.z, 1));
            shapeRenderer.material.SetVector("_TransformLocalScale", new Vector4(shapeRenderer.transform.localScale.x, shapeRenderer.transform.localScale.y, shapeRenderer.transform.localScale.z, 1));
        }

        /// <summary>
        /// Called when a swipe is initialized. We need to reset the card local
        /// scale of the graphical mass within the bo
        /// </summary>
        public virtual void ResetGraphicsRendering()
        {
            // UpdateGraphicsRenderingCardLocalScale then sees a normal scale as changed and writes
            // over this value.
            shapeRenderer.material.SetVector("_CardLocalScale", new Vector4(999, 999, 999, 1));
        }

        public virtual void RecalculateData(object[] p_args)
        {
        }

        /// <summary>
        /// Only RISK and RETURN are mapped; any other axis type returns 0.
        /// </summary>
        public virtual float GetAxisValue(Card.AxisValueType p_axisValueType)
        {
            float _returnAxisValue = 0f;

            if (p_axisValueType == Card.AxisValueType.RISK)
            {
                _returnAxisValue = _riskValue;
            }
            else if (p_axisValueType == Card.AxisValueType.RETURN)
            {
                _returnAxisValue = _returnValue;
            }

            return _returnAxisValue;
        }

        public virtual Vector3 GetShapeScale()
        {
            return shapeRenderer.transform.localScale;
        }

        public Renderer GetShapeRenderer()
        {
            return this.shapeRenderer;
        }

        public virtual float GetZOffset()
        {
            return 0;
        }

        public virtual void SetGameObjectName(string p_name)
        {
            gameObject.name = p_name;
        }

        public virtual void SetShapeSize(Vector3 p_shapeSize, bool p_updateColliders = false)
        {
        }

        /// <summary>
        /// Replaces the whole color including alpha, and unlike SetShapeRendererAlpha it does not
        /// enable or disable the renderer.
        /// </summary>
        public virtual void SetShapeColor(Color32 p_color)
        {
            shapeRenderer.material.color = p_color;
        }

        public virtual void SetBusinessObjectType(SimpleBusinessObjectType p_type)
        {
            _simpleBusinessObjectType = p_type;
        }

        public SimpleBusinessObjectType GetBusinessObjectType()
        {
            return _simpleBusinessObjectType;
        }

        /// <summary>
        /// Other axis types are ignored, matching GetAxisValue.
        /// </summary>
        public virtual void SetAxisValue(Card.AxisValueType p_axisValueType, float p_value)
        {
            if (p_axisValueType == Card.AxisValueType.RISK)
            {
                _riskValue = p_value;
            }
            else if (p_axisValueType == Card.AxisValueType.RETURN)
            {
                _returnValue = p_value;
            }
        }

        /// <summary>
        /// SetAlpha(1) also turns the renderer back on if an earlier alpha of 0 had disabled it.
        /// </summary>
        public virtual void ResetBusinessObject()
        {
            ResetGraphicsRendering();

            SetAlpha(1f);
        }

        public virtual string GetUniqueID()
        {
            return string.Empty;
        }

        public UserPerformanceVO GetBusinessObjectUserPerformanceVO()
        {
            return this._userPerformanceVO;
        }

        public virtual void Despawn()
        {
        }
    }
}
