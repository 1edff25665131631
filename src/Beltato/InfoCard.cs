/*
 * A base MonoBehaviour for an on-screen information card that slides in and out, plays a pop sound
 * on open and close, and reports to listeners through public Action fields. AInitialize creates
 * the tween service and wires the close button, so it must run before any animation or Clean,
 * because both use that service. OpenInfoCard stores the attributes and business object that
 * CreateInfoCardLeaveAttributes later returns, while CloseInfoCard only raises
 * onStartCloseInfoCard. The shown base methods never raise onFinishedOpenInfoCard or
 * onFinishedCloseInfoCard. Clean drops every listener, cancels the tween, clears the simple card
 * and deactivates the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato
{
    public class InfoCard : MonoBehaviour
    {
        /// <summary>
        /// These are plain delegate fields, not C# events, so any holder can assign or invoke them;
        /// CleanEvents sets each one to null.
        /// </summary>
        public Action onTapRestrictionTrigger;
        public Action<InfoCardType> onStartCloseInfoCard;
        public Action<InfoCardType> onFinishedOpenInfoCard;
        public Action<InfoCardType, InfoCardLeaveAttributes> onFinishedCloseInfoCard;
        public Action<HintEventType> onHintEvent;
        public Action<float> onRequestSetInfoCardExitTriggerAlpha;

        /// <summary>
        /// Identifies the card; SetAlpha chooses how to fade the close-button background from this
        /// value.
        /// </summary>
        public enum InfoCardType
        {
            NONE,
            EQUITY_INFO,
            GROUP_INFO,
            PORTFOLIO_INFO,
            STRATEGY_SUB_PORTFOLIO_INFO,
            CREATE_STRATEGY_PORTFOLIO_INFO,
            STRATEGY_PORTFOLIO_INFO,
            MASTER_PORTFOLIO_INFO,
            SIMULATE_RESULT_INFO,
            INTRO_MODULE_INFO,
            PREDEFINED_SECURITY_INFO,
            COMPETE_FEATURE_INFO
        }
        
        public enum HintEventType
        {
            OPEN_LONG,
            OPEN_SHORT,
            CLOSE_LONG,
            CLOSE_SHORT,
            PRESS_CONFIRM
        }

        /// <summary>
        /// Duration passed to every show and close tween started by this class.
        /// </summary>
        protected const float ANIMATION_DURATION = 0.7f;

        /// <summary>
        /// Sent with the start-close notification and returned by GetInfoCardType.
        /// </summary>
        [SerializeField] protected InfoCardType _infoCardType;
        [SerializeField] protected SimpleCard _simpleCard;
        [Header("Background Renderers")]
        [SerializeField] protected Renderer _backgroundRenderer;
        [SerializeField] protected Renderer _backgroundShadowRenderer;
        [Header("Close Button")]
        [SerializeField] protected GameObject _closeButtonParent;
        [SerializeField] protected Renderer _closeButtonIconMaterial;
        [SerializeField] protected Renderer _closeButtonBackgroundMaterial;
        [SerializeField] protected ButtonFingerGesture _closeButton;

        /// <summary>
        /// Set by OpenInfoCard and copied into the leave attributes on close; it stays null until
        /// the card is first opened.
        /// </summary>
        protected BusinessObject _analysedBusinessObject;
        protected InfoCardAttributes _infoAttributes;
        /// <summary>
        /// Only cleared here, in CleanSimpleCard, which tolerates null.
        /// </summary>
        protected List<SimpleBusinessObject> _listSimpleBusinessObject;

        /// <summary>
        /// Holds the last value given to EnableInputs and starts true.
        /// </summary>
        private bool _inputsEnabled = true;
        protected ITweenService _showHideTweenService;

        public virtual void AInitialize()
        {
            // Every animation method and CleanTweensAndTimers use this service, so calling them
            // before AInitialize dereferences null.
            _showHideTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        
            // buttons
            if (_closeButton != null)
            {
                _closeButton.AInitialize();

                _closeButton.onButtonPress -= HandleOnButtonPressedCancel; // avoid duplicate events
                _closeButton.onButtonPress += HandleOnButtonPressedCancel;
                _closeButton.EnableInputCollider();
                
                // colors
                _closeButtonBackgroundMaterial.material.color = InfoCardColors.GetBackgroundColorByMode();
                // Both colours follow the backend's current mode and are set only here; SetAlpha
                // later changes only their alpha.
                _closeButtonIconMaterial.material.color = SecurityInfoCardColors.InfoLabelModeAdjustedColor.ColorByMode(BeltatoBackend.instance.CurrentMode);
            }

            // Cards start hidden, and the base OpenInfoCard does not call EnableInfoCard(true).
            EnableInfoCard(false);
        }
        
        /// <summary>
        /// Records the new state and, unless p_closeButton is false, switches the close button's
        /// collider to match. It returns the prior state so a caller can restore it, e.g. prev =
        /// EnableInputs(false) and later EnableInputs(prev).
        /// </summary>
        public virtual bool EnableInputs(bool p_value, bool p_closeButton = true)
        {
            bool __previousInputsEnabled = _inputsEnabled;
            _inputsEnabled = p_value;
            
            if (_closeButton != null && p_closeButton)
            {
                if(p_value)
                    _closeButton.EnableInputCollider();
                else
                    _closeButton.DisableInputCollider();
            }

            return __previousInputsEnabled;
        }

        /// <summary>
        /// Passes true as p_isCancel; the base CloseInfoCard ignores the flag, which only
        /// CreateInfoCardLeaveAttributes reads.
        /// </summary>
        protected void HandleOnButtonPressedCancel(FingerUpEvent p_fingerUpEvent)
        {
            CloseInfoCard(true);
        }
        
        /// <summary>
        /// Re-enables input, including the close button, before the sound plays, and keeps the
        /// business object for the leave attributes.
        /// </summary>
        public virtual void OpenInfoCard(InfoCardAttributes p_infoCardAttributes)
        {
            _infoAttributes = p_infoCardAttributes;
            EnableInputs(true);
            AudioManager.instance.PlayPop();

            _analysedBusinessObject = p_infoCardAttributes.businessObject;
        }
        
        /// <summary>
        /// Only plays the sound and notifies listeners with this card's type; p_isCancel is unused
        /// in this base method.
        /// </summary>
        public virtual void CloseInfoCard(bool p_isCancel = false)
        {
            AudioManager.instance.PlayPop();
            onStartCloseInfoCard?.Invoke(_infoCardType);
        }

        public virtual void EnableInfoCard(bool p_enabled)
        {
            gameObject.SetActive(p_enabled);
        }

        /// <summary>
        /// Pairs the business object from the last OpenInfoCard with the cancel flag;
        /// businessObject is null if the card was never opened.
        /// </summary>
        protected virtual InfoCardLeaveAttributes CreateInfoCardLeaveAttributes(bool p_isCancel)
        {
            return new InfoCardLeaveAttributes
            {
                businessObject = _analysedBusinessObject,
                isCancel = p_isCancel
            };
        }
        
        /// <summary>
        /// Fades the card: at p_alpha 0 the shadow is white and the close button transparent, and
        /// at 1 both show full colour.
        /// </summary>
        public virtual void SetAlpha(float p_alpha)
        {
            if (_backgroundShadowRenderer != null)
            {
                Color __shadowColor = InfoCardColors.GetBackgroundColorByMode(ModeType.LEARN);
                // Blends toward white instead of changing alpha, always from the LEARN background
                // colour; e.g. p_alpha 0.25 gives 25% of that colour plus 75% white.
                _backgroundShadowRenderer.material.color = __shadowColor * p_alpha + Color.white * (1 - p_alpha);
            }

            if (_closeButton != null)
            {
                Color __closeButtonColor = _closeButtonIconMaterial.material.color;
                _closeButtonIconMaterial.material.color = new Color(__closeButtonColor.r, __closeButtonColor.g,
                    __closeButtonColor.b, p_alpha);

                // These three types set a shader float named _Alpha on the close-button
                // background, and all other types change the alpha of its material colour; only
                // the default branch checks the renderer for null.
                switch (_infoCardType)
                {
                    case InfoCardType.EQUITY_INFO:
                    case InfoCardType.GROUP_INFO:
                    case InfoCardType.PREDEFINED_SECURITY_INFO:
                        _closeButtonBackgroundMaterial.material.SetFloat("_Alpha", p_alpha);
                        break;
                    default:
                        if (_closeButtonBackgroundMaterial != null)
                        {
                            Color __closeButtonBackgroundColor = _closeButtonBackgroundMaterial.material.color;
                            _closeButtonBackgroundMaterial.material.color = new Color(__closeButtonBackgroundColor.r, __closeButtonBackgroundColor.g,
                                __closeButtonBackgroundColor.b, p_alpha);
                        }
                        break;
                }
            }
            
        }
        
        /// <summary>
        /// Requires _closeButtonParent to be assigned; it has no null check.
        /// </summary>
        protected void EnableCloseButton(bool p_enabled)
        {
            _closeButtonParent.SetActive(p_enabled);
        }
        
        /// <summary>
        /// Tweens 0 to 1 with cubic ease-out, moving the card in local space from
        /// p_infoCardStartPosition to the origin with z held at -1. For example, a start of (0,-10)
        /// at value 0.5 gives (0,-5). p_callbackOnTween receives every value, and p_callbackFinish
        /// runs at the end.
        /// </summary>
        protected void StartShowInfoCardAnimation(Vector3 p_infoCardStartPosition, Action p_callbackFinish = null, Action<float> p_callbackOnTween = null)
        {
            _showHideTweenService.StartNewTween(0, 1, ANIMATION_DURATION, EaseType.CUBIC_OUT, (p_value) =>
                {
                    Vector3 __newInfoCardPosition = p_infoCardStartPosition * (1 - p_value);
                    transform.localPosition = new Vector3(__newInfoCardPosition.x, __newInfoCardPosition.y, -1);

                    p_callbackOnTween?.Invoke(p_value);
                },
                p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }
        
        /// <summary>
        /// Tweens 1 to 0 from the card's current local position; each position is start plus
        /// distance times (1 - value), so value 0 lands exactly on p_infoCardFinalPosition, with z
        /// forced to -1.
        /// </summary>
        protected void StartCloseInfoCardAnimation(Vector3 p_infoCardFinalPosition, Action p_callbackFinish = null, Action<float> p_callbackOnTween = null)
        {
            Vector3 __startInfoCardPosition = transform.localPosition;
            Vector3 __distanceToFinalInfoCardPosition = p_infoCardFinalPosition - __startInfoCardPosition;
            
            _showHideTweenService.StartNewTween(1, 0, ANIMATION_DURATION, EaseType.CUBIC_OUT, 
                (p_value) =>
                {
                    Vector3 __newInfoCardPosition = __startInfoCardPosition + __distanceToFinalInfoCardPosition * (1 - p_value);
                    transform.localPosition = new Vector3(__newInfoCardPosition.x, __newInfoCardPosition.y, -1);
                        
                    p_callbackOnTween?.Invoke(p_value);
                }, p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// Works like StartShowInfoCardAnimation but also moves each simple business object from
        /// its current world position and shape scale to the matching final entries. The final
        /// lists must be at least as long as p_listSimpleBO, and a null scale list skips scaling.
        /// </summary>
        protected void StartShowInfoCardAnimationWithSimpleBO(Vector3 p_infoCardStartPosition, List<SimpleBusinessObject> p_listSimpleBO, List<Vector3> p_listSimpleBOFinalPosition, List<Vector3> p_listSimpleBOFinalScale, Action p_callbackFinish = null, Action<float> p_callbackOnTween = null)
        {
            List<Vector3> __listSimpleBOStartPosition = new List<Vector3>();
            List<Vector3> __listSimpleBOStartScale = new List<Vector3>();
            // Start values are captured once, before the tween, so every frame interpolates
            // between fixed endpoints.
            for (int i = 0; i < p_listSimpleBO.Count; i++)
            {
                __listSimpleBOStartPosition.Add(p_listSimpleBO[i].transform.position);
                __listSimpleBOStartScale.Add(p_listSimpleBO[i].GetShapeScale());
                // Puts each object on the 3dOverlay layer for the show; the close variant returns
                // it to Default.
                AUtilities.SetLayerRecursively(p_listSimpleBO[i].gameObject, "3dOverlay");
            }

            _showHideTweenService.StartNewTween(0f, 1f, ANIMATION_DURATION, EaseType.CUBIC_OUT, 
                (p_value) =>
                {
                    Vector3 __newInfoCardPosition = p_infoCardStartPosition * (1 - p_value);
                    transform.localPosition = new Vector3(__newInfoCardPosition.x, __newInfoCardPosition.y, -1);
                    
                    for (int i = 0; i < p_listSimpleBO.Count; i++)
                    {
                        Vector3 __newSimpleBOPosition =
                            __listSimpleBOStartPosition[i] * (1 - p_value) + p_listSimpleBOFinalPosition[i] * p_value;
                        // World z is forced to -1 whatever depth the start and final positions
                        // have.
                        __newSimpleBOPosition.z = -1;
                        p_listSimpleBO[i].transform.position = __newSimpleBOPosition;
                        
                        if (p_listSimpleBOFinalScale != null)
                        {
                            Vector3 __newSimpleBOScale =
                                __listSimpleBOStartScale[i] * (1 - p_value) + p_listSimpleBOFinalScale[i] * p_value;
                            // Only x and y are interpolated; the shape's z size is fixed at 1.
                            p_listSimpleBO[i].SetShapeSize(new Vector3(__newSimpleBOScale.x, __newSimpleBOScale.y, 1), false);
                        }
                    }

                    p_callbackOnTween?.Invoke(p_value);

                }, p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }
        
        /// <summary>
        /// Reverses the show variant: the objects return to the Default layer, then the card moves
        /// to p_infoCardFinalPosition and each object moves from its current position and scale to
        /// the given final lists.
        /// </summary>
        protected void StartCloseInfoCardAnimationWithSimpleBO(Vector3 p_infoCardFinalPosition, List<SimpleBusinessObject> p_listSimpleBO, List<Vector3> p_listSimpleBOFinalPosition, List<Vector3> p_listSimpleBOFinalScale, Action p_callbackFinish = null, Action<float> p_callbackOnTween = null)
        {
            Vector3 __startInfoCardPosition = transform.localPosition;
            Vector3 __distanceToFinalInfoCardPosition = p_infoCardFinalPosition - __startInfoCardPosition;
            
            List<Vector3> __listSimpleBOStartPosition = new List<Vector3>();
            List<Vector3> __listSimpleBOStartScale = new List<Vector3>();
            for (int i = 0; i < p_listSimpleBO.Count; i++)
            {
                __listSimpleBOStartPosition.Add(p_listSimpleBO[i].transform.position);
                __listSimpleBOStartScale.Add(p_listSimpleBO[i].GetShapeScale());
                
                AUtilities.SetLayerRecursively(p_listSimpleBO[i].gameObject, "Default");
            }
            
            _showHideTweenService.StartNewTween(1, 0, ANIMATION_DURATION, EaseType.CUBIC_OUT, 
                (p_value) =>
                {
                    Vector3 __newInfoCardPosition = __startInfoCardPosition + __distanceToFinalInfoCardPosition * (1 - p_value);
                    transform.localPosition = new Vector3(__newInfoCardPosition.x, __newInfoCardPosition.y, -1);

                    for (int i = 0; i < p_listSimpleBO.Count; i++)
                    {
                        Vector3 __newSimpleBOPosition =
                            __listSimpleBOStartPosition[i] * p_value + p_listSimpleBOFinalPosition[i] * Mathf.Abs(p_value - 1);
                        __newSimpleBOPosition.z = -1;
                        p_listSimpleBO[i].transform.position = __newSimpleBOPosition;
                        
                        if (p_listSimpleBOFinalScale != null)
                        {
                            Vector3 __newSimpleBOScale =
                                __listSimpleBOStartScale[i] * p_value + p_listSimpleBOFinalScale[i] * Mathf.Abs(p_value - 1);
                            p_listSimpleBO[i].SetShapeSize(new Vector2(__newSimpleBOScale.x, __newSimpleBOScale.y), false);
                        }
                    }
                        
                    p_callbackOnTween?.Invoke(p_value);
                }, p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        public InfoCardType GetInfoCardType()
        {
            return _infoCardType;
        }
        
        /// <summary>
        /// Resets the card for reuse in this order: listeners, running tween, simple card, then
        /// deactivation; AInitialize must have run because the tween service is used.
        /// </summary>
        public virtual void Clean()
        {
            CleanEvents();
            CleanTweensAndTimers();
            CleanSimpleCard();

            EnableInfoCard(false);
        }
        
        protected virtual void CleanEvents()
        {
            onTapRestrictionTrigger = null;
            onStartCloseInfoCard = null;
            onFinishedOpenInfoCard = null;
            onFinishedCloseInfoCard = null;
            onHintEvent = null;
            onRequestSetInfoCardExitTriggerAlpha = null;
        }
        
        protected virtual void CleanTweensAndTimers()
        {
            _showHideTweenService.CancelTween();
        }

        protected virtual void CleanSimpleCard()
        {
            _simpleCard?.Clean();
            // Empties the list in place rather than discarding it.
            _listSimpleBusinessObject?.Clear();
        }
    }
}
