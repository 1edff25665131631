/*
 * Runs a sandbox view for one main card. ActivateState reparents the card under this object,
 * stores its data and hides each non-security business object, saving each one's activation flag
 * by unique ID; DeactivateState restores them and hands the card back through a callback. A press
 * on the card starts a 0.25 s timer. When it fires, the hidden objects are restored at alpha 0,
 * the card's background fades in a circle from the touch point, and a tween raises their alpha
 * from 0 to 1. Releasing the mouse first cancels the timer, or rewinds a fade already under way.
 * The events let the owning code switch card inputs, gestures and lateral triggers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Beltato.Optimization.Render;
using Albeza;

namespace Beltato
{
    /// <summary>
    /// Abstract base: the Handle* methods are empty or near-empty virtuals that each concrete
    /// sandbox state overrides.
    /// </summary>
    public abstract class SandboxState : MonoBehaviour
    {
        #region Enums
        public enum SandboxStateType
        {
            CREATE_GROUPS,
            ANALYSE_DATA_PAIRS,
            ANALYSE_DATA_SECURITY,
            DRAGDROP_VALUES,
            CREATE_PAIRS,
            NONE
        }
        #endregion

        #region Public variables
        public SandboxStateType sandboxStateType;

        /// <summary>
        /// Of these events the base class raises only onRequestEnableMainCardInputs,
        /// onRequestLockMainCardGestures and onActivateDeactivateLateralTriggers; the camera and
        /// switch-form events are not raised here.
        /// </summary>
        public virtual event Action<CameraAnimations> onPlayMainCameraAnimationRequest;
        public virtual event Action<CameraAnimations, float> onSetMainCameraAnimationProgressRequest;
        public virtual event Action<CameraAnimations, float, Action> onRewindMainCameraAnimationRequest;
        public virtual event Action<bool> onRequestEnableMainCardInputs;
        public virtual event Action<bool> onRequestLockMainCardGestures;
        public virtual event Action<bool> onRequestEnableSwitchFormButton;
        public virtual event Action<bool> onRequestActivateSwitchFormButton;
        public virtual event Action<bool> onActivateDeactivateLateralTriggers;
        #endregion

        #region Private variables
        /// <summary>
        /// Holds the last alpha the transition tween wrote, so a cancel rewinds from where the
        /// forward tween stopped; for example, a cancel at 0.4 tweens 0.4 to 0 over 0.6 s, then
        /// resets this to 1.
        /// </summary>
        float _changeToSandboxViewTweenProgress = 1.0f; // This must start in 1.0f for start tween to work
        #endregion

        #region Protected variables
        /// <summary>
        /// Hold time before a press becomes a transition, and the duration of the 0-to-1 alpha
        /// tween that follows.
        /// </summary>
        protected const float _constTimePressToGoToFrontView = 0.25f;
        protected const float _constTimeCircularFadeToFrontView = 0.25f;
        protected Card _mainCard;
        protected BackendBusinessObjectData _backendBusinessObjectData;
        protected Dictionary<TimePeriodType, TimePeriodVO> _dictTimePeriods;
        protected TimePeriodType _currentTimePeriod;
        protected DataContainerType _dataContainerType;
        protected float _rulersLenght;

        /// <summary>
        /// Activation flags keyed by unique ID, rebuilt on every ActivateState; Add throws on a
        /// duplicate ID, and restoring throws for an object whose ID was not recorded.
        /// </summary>
        Dictionary<string, bool> _dictBOStartState;
        /// <summary>
        /// Only one pending press timer exists, because a new press cancels the old one first.
        /// </summary>
        TimerNode _pressTimerCountNodule;

        Vector3 _pressInitialPosition;
        bool _isMainCardPressed = false;
        /// <summary>
        /// True from the start of the fade until it completes or is cancelled; a cancel rewinds
        /// only while this is set.
        /// </summary>
        bool _isCircularFadeToFrontViewStarted = false;
        Albeza.TweenService.ITweenService _changeToFrontViewTweenService;
        #endregion

        #region Unity lifecycle
        /// <summary>
        /// Must run before any transition, since both tween calls use the service created here.
        /// </summary>
        public virtual void AInitialize(params object[] p_args)
        {
            _changeToFrontViewTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
        }

        /// <summary>
        /// Polls left-button release each call while the card is pressed; the flag is cleared when
        /// the fade completes, which stops the polling.
        /// </summary>
        public virtual void AUpdate()
        {
            if (_isMainCardPressed)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    CancelAttemptToCircularTransitionToFrontView();
                }
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// _mainCard is assigned before the hide step because that step reads the card's business
        /// objects.
        /// </summary>
        public virtual void ActivateState(Card p_mainCard,
                                          BackendBusinessObjectData p_backendBusinessObjectData,
                                          TimePeriodType p_timePeriodType,
                                          Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriodVO,
                                          params object[] p_args)
        {
            gameObject.SetActive(true);
            _mainCard = p_mainCard;
            _mainCard.transform.parent = transform;
            _backendBusinessObjectData = p_backendBusinessObjectData;
            _currentTimePeriod = p_timePeriodType;
            _dictTimePeriods = p_dictTimePeriodVO;

            DeactivateBusinessObjectsNotUsedInSandboxView();
        }

        /// <summary>
        /// Objects are restored before the GameObject is deactivated; the callback receives a
        /// one-element array holding the card.
        /// </summary>
        public virtual void DeactivateState(Action<object[]> p_callbackFinish)
        {
            ActivateBusinessObjectsNotUsedInSandboxView();

            _isMainCardPressed = false;

            object[] args = new object[] { _mainCard };

            gameObject.SetActive(false);

            if (p_callbackFinish != null)
            {
                p_callbackFinish(args);
            }
        }

        /// <summary>
        /// Only marks the card pressed, so a later release is caught by AUpdate.
        /// </summary>
        public virtual void HandleFingerDownOnMainCard(FingerDownEvent p_fingerDownEvent)
        {
            _isMainCardPressed = true;
        }

        public virtual void HandleTapConnectorOnMainCard(Connector p_connector, FormType p_formType)
        {
        }

        public virtual void HandleTapOnMainCardBusinessObject(object p_businessObject, FormType p_cardFormType)
        {
        }

        public virtual void HandleTapOnMainCard(TapGesture p_tapGesture)
        {
        }

        public virtual void HandleTrackpadDragGesture(DragInfo p_drag)
        {
        }
        #endregion

        #region Protected methods
        /// <summary>
        /// When p_lockGestures is false, gestures are locked exactly when inputs are disabled; when
        /// true, gestures stay locked. For example, (true, true) enables inputs but keeps gestures
        /// locked.
        /// </summary>
        protected virtual void EnableMainCardInputEvents(bool p_enabled = true, bool p_lockGestures = false)
        {
            if (onRequestEnableMainCardInputs != null)
            {
                onRequestEnableMainCardInputs(p_enabled);
            }

            if (p_lockGestures == false)
            {
                if (onRequestLockMainCardGestures != null)
                {
                    onRequestLockMainCardGestures(!p_enabled);
                }
            }
            else
            {
                if (onRequestLockMainCardGestures != null)
                {
                    onRequestLockMainCardGestures(true);
                }
            }
        }

        public virtual void SetMainCardPressed(bool p_isPressed)
        {
            _isMainCardPressed = p_isPressed;
        }

        protected virtual void ActivateLateralTriggers(bool p_isActive)
        {
            if (onActivateDeactivateLateralTriggers != null)
            {
                onActivateDeactivateLateralTriggers(p_isActive);
            }
        }

        /// <summary>
        /// Records the 3D hit point and restarts the timer. If the button is released within 0.25
        /// s, the cancel stops the timer and returns early, because the fade has not started.
        /// </summary>
        public virtual void AttemptToStartCircularTransitionToFrontView(FingerDownEvent p_fingerDownEvent, Action p_finishCallback)
        {
            _isMainCardPressed = true;
            _pressInitialPosition = p_fingerDownEvent.Raycast.Hit3D.point;


            if (_pressTimerCountNodule != null)
            {
                _pressTimerCountNodule.Cancel();
            }

            _pressTimerCountNodule = Timer.WaitSeconds(_constTimePressToGoToFrontView, delegate
            {
                // Hidden objects come back at alpha 0 before the fade, so the tween that follows
                // can raise them to full opacity.
                ActivateBusinessObjectsNotUsedInSandboxView();

                StartCircularTransitionToFrontView(p_fingerDownEvent, p_finishCallback);
            });
        }

        /// <summary>
        /// Starts two parallel animations: the background circular fade, whose completion clears
        /// both flags and calls the finish callback, and a linear 0-to-1 alpha tween over 0.25 s.
        /// </summary>
        protected virtual void StartCircularTransitionToFrontView(FingerDownEvent p_fingerDownEvent, Action p_callbackFinish)
        {
            _isCircularFadeToFrontViewStarted = true;

            // Card Background
            _mainCard.ChangeBackgroundWithCircularFade(Card.CardBackgroundType.DEFAULT, p_fingerDownEvent.Raycast.Hit3D.point, delegate 
            {
                _isMainCardPressed = false;
                _isCircularFadeToFrontViewStarted = false;
                FinishedBackgroundChangeAnimation();

                if (p_callbackFinish != null)
                {
                    p_callbackFinish();
                }
            });

            _changeToFrontViewTweenService.StartNewTween(0.0f,
                1.0f,
                _constTimeCircularFadeToFrontView,
                EaseType.LINEAR,
                HandleCircularTransitionToFrontView);
        }

        /// <summary>
        /// After the background animation ends, the card's own event subscriptions are cleared.
        /// </summary>
        protected virtual void FinishedBackgroundChangeAnimation()
        {
            _mainCard.ClearEvents();
        }

        /// <summary>
        /// The timer is cancelled whether or not it already fired. Past that point, the background
        /// goes back to SANDBOX and the alpha rewinds to 0 over 0.6 s.
        /// </summary>
        public virtual void CancelAttemptToCircularTransitionToFrontView()
        {
            _isMainCardPressed = false;

            if (_pressTimerCountNodule != null)
            {
                _pressTimerCountNodule.Cancel();
            }

            if (_isCircularFadeToFrontViewStarted == false)
            {
                return;
            }

            _isCircularFadeToFrontViewStarted = false;

            // Card Background
            _mainCard.ChangeBackgroundWithCircularFade(Card.CardBackgroundType.SANDBOX);


            float start = _changeToSandboxViewTweenProgress;
            float end = 0.0f;

            _changeToFrontViewTweenService.StartNewTween(start,
                                                         end,
                                                         0.6f,
                                                         EaseType.LINEAR,
                                                         HandleCircularTransitionToFrontView,
                                                         delegate
                                                         {
                                                             _changeToSandboxViewTweenProgress = 1.0f;
                                                         });
        }

        /// <summary>
        /// Only portfolio, cash, position and composite-index objects fade; security objects keep
        /// their alpha. Stores p_value so a cancel knows where to rewind from.
        /// </summary>
        protected virtual void HandleCircularTransitionToFrontView(float p_value)
        {
            _mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.PORTFOLIO, p_value);
            _mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.CASH, p_value);
            _mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.POSITION, p_value);
            _mainCard.SetBusinessObjectsAlphaForType(BusinessObject.BusinessObjectType.COMPOSITE_INDEX, p_value);

            _changeToSandboxViewTweenProgress = p_value;
        }

        /// <summary>
        /// Security objects are skipped so they stay visible in the sandbox. Every other object is
        /// deactivated, made transparent and has its GameObject turned off after its flag is saved.
        /// </summary>
        void DeactivateBusinessObjectsNotUsedInSandboxView()
        {
            List<BusinessObject> listOfAllBusinessObjects = _mainCard.GetListOfAllBusinessObjects<BusinessObject>();

            _dictBOStartState = new Dictionary<string, bool>();

            foreach (var businessObject in listOfAllBusinessObjects)
            {
                if (businessObject.GetBusinessObjectType() != BusinessObject.BusinessObjectType.SECURITY)
                {
                    _dictBOStartState.Add(businessObject.GetUniqueID(), businessObject.IsActivated());

                    businessObject.SetActivated(false);
                    businessObject.SetAlpha(0.0f);
                    businessObject.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Restores each saved activation flag but always at alpha 0, so objects stay invisible
        /// until HandleCircularTransitionToFrontView raises their alpha. This needs a prior
        /// ActivateState to have filled the dictionary.
        /// </summary>
        void ActivateBusinessObjectsNotUsedInSandboxView()
        {
            List<BusinessObject> listOfAllBusinessObjects = _mainCard.GetListOfAllBusinessObjects<BusinessObject>();

            foreach (var businessObject in listOfAllBusinessObjects)
            {
                if (businessObject.GetBusinessObjectType() != BusinessObject.BusinessObjectType.SECURITY)
                {
                    // Business Object changes are saved for MainCard based on BusinessObjectRepresentations.
                    businessObject.UpdateGraphicsRenderingTransformLocalPosition();

                    businessObject.SetActivated(_dictBOStartState[businessObject.GetUniqueID()]);
                    businessObject.SetAlpha(0.0f);
                    businessObject.gameObject.SetActive(_dictBOStartState[businessObject.GetUniqueID()]);

                    // Pushes the restored state into the card's stored representation of this
                    // object.
                    _mainCard.UpdateBusinessObjectRepresentation(businessObject);
                }
            }
        }

        public Card GetMainCard()
        {
            return _mainCard;
        }

        public Vector3 GetPressInitialPosition()
        {
            return _pressInitialPosition;
        }

        /// <summary>
        /// The base returns a fresh empty list on each call.
        /// </summary>
        public virtual List<Delegate> GetEventListeners()
        {
            return new List<Delegate>();
        }

        public virtual void ClearEvents()
        {
        }

        // Debug Tools
        public virtual void DebugEventListeners()
        {
            Debug.Log("Empty virtual DebugEventListeners");
        }

        /// <summary>
        /// Works on copies of the card's lists, so removing objects does not change the collection
        /// being looped over.
        /// </summary>
        protected void ClearSecurityGroupsOfMainCard()
        {
            List<Security> listSecurities = new List<Security>(_mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY));

            for (int i = 0; i < listSecurities.Count; i++)
            {
                Security tmpSecurity = listSecurities[i];

                // Groups are found by SecurityType rather than by runtime type, then cast for
                // removal.
                if (tmpSecurity.GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                {
                    _mainCard.RemoveBusinessObject(tmpSecurity as SecurityGroup);
                }
            }

            // Remove Connectors
            List<GroupConnector> listGroupConnectors = new List<GroupConnector>(_mainCard.GetConnectorListByType<GroupConnector>(Connector.ConnectorType.GROUP_CONNECTOR));

            for (int i = 0; i < listGroupConnectors.Count; i++)
            {
                _mainCard.RemoveConnector(listGroupConnectors[i]);
            }
        }

        public virtual void HandleCardScaleChanged(Vector2 p_minScale, Vector2 p_maxScale)
        {
        }

        /// <summary>
        /// Stored only for subclasses; the base class never reads _dataContainerType or
        /// _rulersLenght.
        /// </summary>
        public void SetDataContainerType(DataContainerType p_dataContainerType)
        {
            _dataContainerType = p_dataContainerType;
        }

        public void SetRulersLenght(float p_rulersLenght)
        {
            _rulersLenght = p_rulersLenght;
        }
        #endregion
    }
}
