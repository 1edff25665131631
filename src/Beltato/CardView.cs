/*
 * Holds one pooled main card and works as the screen-level layer around it: it lays the card out
 * to fill the camera view, draws axis rulers along its edges, turns pinch and drag gestures into
 * card scaling, and opens a business-object selector when several objects sit under one finger.
 * AInitialize runs once and creates the rulers, the ScaleManager and the selector, so these
 * outlive each activation. ActivateView then spawns the card and configures rulers, layout,
 * gestures and event subscriptions against it; DeactivateView closes the selector, clears gestures
 * and returns the card to the pool. Most public methods forward straight to the card. Card events
 * are either re-raised as this view's events or used to redraw the rulers. Gesture input is gated
 * by a lock flag that overrides ordinary enable calls.
 */
using System.Collections.Generic;
using Beltato.Static;
using UnityEngine;
using UnityEngine.UI;


namespace Beltato
{
    /// <summary>
    /// Abstract base for card screens; subclasses change behaviour by overriding the virtual
    /// handlers and InitializeMainCard rather than the wiring in ActivateView.
    /// </summary>
    public abstract class CardView : View
    {
        /// <summary>
        /// Assigned in the Inspector. AInitialize, AUpdate and DeactivateView dereference it with
        /// no null check, so it must be set before the view is initialized.
        /// </summary>
        [SerializeField] protected BusinessObjectSelector _businessObjectSelector = null;

        /// <summary>
        /// Spawned from the pool once in AInitialize and parented to this view, then reused across
        /// every activation rather than despawned with the card.
        /// </summary>
        protected Rulers 					_cardRulers;
        /// <summary>
        /// Created in AInitialize. AUpdate, EnableMainCardGestures and the trackpad pinch handler
        /// read it; the first two use a null-conditional call so nothing happens before it exists.
        /// </summary>
        protected ScaleManager 				_scaleManager;
        /// <summary>
        /// Drag distance accumulated in screen units since the current drag began; reset to 0 when
        /// a drag starts and compared against a threshold in HandleOnScaleManagerDragGesture.
        /// </summary>
        protected float						_fingerDragMovementOnScreen;
        protected bool 						_mainCardGesturesEnabled;
        protected bool 						_mainCardGesturesLastEnabled;
        protected bool 						_mainCardLateralGesturesEnabled;
        protected bool 						_mainCardTrackpadGesturesEnabled;
        /// <summary>
        /// When true, EnableMainCardInputs forces gestures off whatever value it is given; only
        /// SetMainCardGestureLocked writes it.
        /// </summary>
        protected bool						_mainCardGesturesLocked;
        /// <summary>
        /// Snapshot of the scale manager's input state taken just before the selector opens, so
        /// cancel or select can restore exactly that state instead of simply turning gestures on.
        /// </summary>
        protected bool						_lastScaleManagerInputsEnabledState;
        /// <summary>
        /// Forty percent of Screen.width, read once when the instance's field initializers run; for
        /// example a 1080-pixel-wide screen gives 432. It does not follow later screen size
        /// changes.
        /// </summary>
        protected float						_mainCardRightSwipeLenght = Screen.width * 0.4f;
        
        
        /// <summary>
        /// Pending delayed action from pressing a group security; cancelled by a new press or by
        /// any release so at most one is waiting at a time.
        /// </summary>
        private Albeza.TimerNode 				_pressBusinessObjectNodule;
        /// <summary>
        /// Group security whose connectors are currently shown because of a hold; cleared when the
        /// same object is released.
        /// </summary>
        private BusinessObject 				_pressedBusinessObject;
        
        /// <summary>
        /// Spawned in ActivateView and sent back to the pool in DeactivateView, but the field keeps
        /// the reference. Almost every member dereferences it directly, so those calls are valid
        /// only while a card is assigned.
        /// </summary>
        private Card 						_mainCard;
        

        /// <summary>
        /// Overrides of events declared on View; raised only by the stacked-tile relay handlers and
        /// the selector flow below.
        /// </summary>
        public override event View.DelegateStackedTileUpdateSecuritiesCount 	    onStackedTileUpdateSecuritiesCount;
        public override event View.DelegateStackedTileFormChangeIsInteractable   onStackedTileFormChangeIsInteractable;
        public override event View.DelegateChangeCardForm                        onCardChangeFormToStackedTileForm;
        public override event System.Action<bool>                                onStackedTileEnableDropdowns;
        public override event System.Action<bool>                                onRequestEnableSwitchFormButton;
        public override event System.Action                                      onStackedTileFormEnableInputs;
        public override event System.Action                                      onStackedTileFormDisableInputs;



        /// <summary>
        /// Events for listeners of this view. Each is raised from a card event handler, adding the
        /// card or the backend data where the card event carried less.
        /// </summary>
        public event System.Action<Card, BackendBusinessObjectData, System.Collections.Generic.List<string>> 	    onRequestSecuritiesToAdd;
        public event System.Action<Card, BackendBusinessObjectData> 											onRequestCompositeIndexToAddOnMainCard;
        public event System.Action<FormType, FormType> 								    						    onMainCardCompletedChangeForm;
        public event System.Action<Card, FingerDownEvent> 														onHoldFingerOnMainCard;
        public event System.Action<BusinessObject> 																onTapMainCardBusinessObject;
        public event System.Action																				onTapMainCard;
        public event System.Action																				onTwistMainCardLeft;
        public event System.Action																				onTwistMainCardRight;



        /// <summary>
        /// One-time setup. Rulers and ScaleManager are created here rather than on activation, so
        /// repeated ActivateView calls reuse them.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();

            InstantiateRulers();
            _scaleManager = new ScaleManager();
            _businessObjectSelector.AInitialize();
        }

        
        /// <summary>
        /// The order of steps matters: the card must exist before the rulers read its scaling and
        /// axis types; layout sets the card's original size and position before the scale manager
        /// is configured from the card's original position and size; inputs are enabled last, once
        /// every listener is in place.
        /// </summary>
        public override void ActivateView(ViewType p_previousView, params object[] p_args)
        {
            base.ActivateView(p_previousView, p_args);

            CreateMainCard();
            InitializeRulers();
            CalculateCardAndRulersScaleAndPosition();
            InitializeScaleManager();
            ListenBusinessObjectSelectorEvents();
            EnableMainCardInputs();
            // _currentViewType comes from the base View and tells the card which stacked-tile
            // presentation to use for this screen.
            GetMainCard().UpdateStackedTileFormView(_currentViewType);
        }


        /// <summary>
        /// Teardown roughly mirrors activation: an open selector is hidden at once so it does not
        /// stay on screen without a card, gesture listening stops, and only then is the card
        /// returned to the pool.
        /// </summary>
        public override object[] DeactivateView(ViewType p_nextView)
        {
            if (_businessObjectSelector.selectorState == BusinessObjectSelector.SelectorStateType.OPEN)
            {
                _businessObjectSelector.HideImmediate();
            }
            _scaleManager.ClearGestureListener();
            DespawnCard();

            return base.DeactivateView(p_nextView);
        }

        /// <summary>
        /// Per-frame tick. Zoom and drag polling happens only while the global gesture flag is on,
        /// and the selector is ticked only while it is open.
        /// </summary>
        public override void AUpdate()
        {
	        base.AUpdate();

	        if (FingerGestureListener._gesturesEnabled)
	        {
		        // The card's current min and max scaling and its X axis type are passed each
		        // frame. With the null-conditional call the arguments are not evaluated when the
		        // scale manager is missing.
		        _scaleManager?.CheckForZoomAndDragGesture(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling(),
			        _mainCard.GetXAxisValueType());
	        }

	        if (_businessObjectSelector.selectorState == BusinessObjectSelector.SelectorStateType.OPEN)
	        {
		        _businessObjectSelector.AUpdate();
	        }
        }

        
        /// <summary>
        /// Sizes the card to fill the orthographic camera view and places the ruler bars along its
        /// bottom and left edges. Example with orthographicSize 5 on a 1920x1080 screen: width 5 *
        /// (1920/1080) * 2 ≈ 17.78, height 10, margin 1, so the card is about 17.78 by 8.
        /// </summary>
        private void CalculateCardAndRulersScaleAndPosition()
        {
            AlbezaDebug.Log(DebugTagType.CARD_VIEW, "CalculateCardAndRulersScaleAndPosition");
            
            //Get Card Size
            float __mainCardWidth = Camera.main.orthographicSize * ((float)CameraManager.instance.screenWidth / (float)CameraManager.instance.screenHeight) * 2f;
            // Full view height, twice the orthographic size.
            float __mainCardHeight = Camera.main.orthographicSize * 2f;
            
            // Ten percent of the height, removed at both top and bottom when computing the card
            // height below.
            float __rulersChartMargin = __mainCardHeight * 0.1f;
            // The ruler length is used as the thickness of both bars.
            float __rulersWidth = _cardRulers.GetRulersLength();
            
            
            // The card spans the full view width; only the height is reduced by the margins.
            float __holderWidth = __mainCardWidth;
            // With height 10 and margin 1 this gives 8.
            float __holderHeight = __mainCardHeight - __rulersChartMargin * 2f;
            
            //Bars Scale
            Vector3 __horizontalBarScale = new Vector3(__holderWidth, __rulersWidth, 1f);
            // The vertical bar has the ruler thickness and spans the card height; the horizontal
            // bar above spans the card width.
            Vector3 __verticalBarScale = new Vector3(__rulersWidth, __holderHeight, 1f);

            //Card Size
            Vector2 __cardSize = new Vector2(__holderWidth, __holderHeight);
            // The card is centred on the world origin, and the vertical bar's Y and the horizontal
            // bar's X are taken from this position.
            Vector3 __cardPosition = Vector3.zero;

            // Size and position are pushed to the card before the bars are placed from the card's
            // background bounds and transform below.
            _mainCard.SetOriginalCardSize(__cardSize);
            _mainCard.SetOriginalCardPosition(__cardPosition);
            
            
            //Bars Position
            //Y Position
            float horizontalPoxitionY = _mainCard.GetBackgroundMinYAndMaxY().x + __rulersWidth / 2f;
            
            //X Position  
            float __verticalPositionX = -__holderWidth / 2f + __rulersWidth / 2f;
            
            //Position
            Vector3 __horizontalBarPosition = new Vector3(__cardPosition.x, horizontalPoxitionY, 0f);
            // The vertical bar's X is the left edge plus half the thickness, so it lies flush
            // inside the card: width 17.78 and thickness 0.5 give about -8.64. The horizontal
            // bar's Y likewise sits half a thickness above the background's minimum Y.
            Vector3 __verticalBarPosition = new Vector3(__verticalPositionX, __cardPosition.y, 0f);
            
            // Both bars are scaled and placed before the ruler offsets are set.
            _cardRulers.SetHorizontalBarScaleAndPosition(__horizontalBarScale, __horizontalBarPosition);
            _cardRulers.SetVerticalBarScaleAndPosition(__verticalBarScale, __verticalBarPosition);
            // The ruler labels sit one full thickness above the background's minimum Y, on the top
            // edge of the horizontal bar: minimum Y -4 with thickness 0.5 puts the bar centre at
            // -3.75 and the rulers at -3.5.
            _cardRulers.SetRulersHorizontalPositionY(_mainCard.GetBackgroundMinYAndMaxY().x + __rulersWidth);
            // Vertical rulers are shifted one thickness right of the card's X so they clear the
            // vertical bar.
            _cardRulers.SetVerticalRulersOffsetX(_mainCard.transform.position.x + __rulersWidth);
            // Vertical rulers use the card's world Y as their vertical offset.
            _cardRulers.SetVerticalRulersOffsetY(_mainCard.transform.position.y);
        }
        
        /// <summary>
        /// Toggles card event handlers, gestures and both kinds of colliders together. The base
        /// result is returned, and ScaleCardToShowAllBusinessObjects keeps it to restore the
        /// earlier state.
        /// </summary>
        public override bool EnableInputs(bool p_value)
        {
            EnableMainCardInputs(p_value);
            EnableCardBusinessObjectColliders(p_value);
            EnableCardConnectorColliders(p_value);
            
            return base.EnableInputs(p_value);
        }

        /// <summary>
        /// Each handler is removed before being added, so repeated enables never subscribe twice;
        /// removing a handler that is not subscribed has no effect in C#.
        /// </summary>
        protected void EnableMainCardInputs(bool p_value = true)
        {
            if (p_value)
            {
                _mainCard.onPressBusinessObject     -= HandlePressOnMainCardBusinessObject;
                _mainCard.onPressBusinessObject     += HandlePressOnMainCardBusinessObject;

                _mainCard.onReleaseBusinessObject   -= HandleReleaseOnMainCardBusinessObject;
                _mainCard.onReleaseBusinessObject   += HandleReleaseOnMainCardBusinessObject;

                _mainCard.onTapBusinessObject       -= HandleTapOnMainCardBusinessObject;
                _mainCard.onTapBusinessObject       += HandleTapOnMainCardBusinessObject;
                
                _mainCard.onFingerDown              -= HandleFingerDownOnMainCard;
                _mainCard.onFingerDown              += HandleFingerDownOnMainCard;
                
                _mainCard.onTap                     -= HandleTapOnMainCard;
                _mainCard.onTap                     += HandleTapOnMainCard;
                
                _mainCard.onTapConnector            -= HandleTapConnectorOnMainCard;
                _mainCard.onTapConnector            += HandleTapConnectorOnMainCard;
                
                _mainCard.onRequestBusinessObjectSelector   -= HandleOnMainCardRequestBusinessObjectSelector;
                _mainCard.onRequestBusinessObjectSelector   += HandleOnMainCardRequestBusinessObjectSelector;
            }
            else
            {
                _mainCard.onPressBusinessObject     -= HandlePressOnMainCardBusinessObject;
                _mainCard.onTapBusinessObject       -= HandleTapOnMainCardBusinessObject;
                _mainCard.onFingerDown              -= HandleFingerDownOnMainCard;
                _mainCard.onTap                     -= HandleTapOnMainCard;
                _mainCard.onTapConnector            -= HandleTapConnectorOnMainCard;
				_mainCard.onRequestBusinessObjectSelector -= HandleOnMainCardRequestBusinessObjectSelector;
			}
            
            // The lock wins: when locked, gestures stay off even if p_value is true; when unlocked
            // they follow p_value.
            EnableMainCardGestures(!_mainCardGesturesLocked ? p_value : false);
        }
        
        /// <summary>
        /// The null-conditional call lets this run before AInitialize without effect.
        /// </summary>
        protected void EnableMainCardGestures(bool p_value = true)
        {
	        AlbezaDebug.Log(DebugTagType.CARD_VIEW, "EnableMainCardGestures: " + p_value);
            _scaleManager?.EnableInputs(p_value);
        }
        
        /// <summary>
        /// Stores the lock for later EnableMainCardInputs calls and applies it at once; unlocking
        /// turns gestures on immediately, whatever the input state was before.
        /// </summary>
        public void SetMainCardGestureLocked(bool p_isMainCardInputEventsLocked)
        {
	        AlbezaDebug.Log(DebugTagType.CARD_VIEW, "SetMainCardGestureEventsLocked: " + p_isMainCardInputEventsLocked);
            _mainCardGesturesLocked = p_isMainCardInputEventsLocked;
            
            if(_mainCardGesturesLocked)
	        {
                EnableMainCardGestures(false);
	        }
            else
            {
                EnableMainCardGestures(true);
            }
        }
        
        /// <summary>
        /// Trackpad pinch goes to the scale manager with the card's current scaling bounds and X
        /// axis type, the same inputs AUpdate uses for touch zoom.
        /// </summary>
        protected virtual void HandleMainCardTrackpadOnPinchGesture(PinchInfo p_pinch)
        {
	        _scaleManager.HandleTrackpadPinchGesture(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling(), p_pinch, _mainCard.GetXAxisValueType());
        }
        
        protected virtual void HandleMainCardTrackpadOnDragGesture(DragInfo p_drag)
        {
	        
        }


        /// <summary>
        /// Spawns the card, initializes it, and only then subscribes, so initialization does not
        /// reach this view's handlers.
        /// </summary>
        private void CreateMainCard()
        {
            _mainCard               = PoolManager.Instance.Spawn(PoolManager.PoolType.CARD).GetComponent<Card>();
            _mainCard.name          = "MainCard";
            
            InitializeMainCard();
            ListenMainCardEvents();
        }
        
        /// <summary>
        /// Virtual so subclasses can pick other background, text and date options; this default
        /// shows tickers with a hidden large date and builds the card from the base's
        /// _mainCardData.
        /// </summary>
        protected virtual void InitializeMainCard()
        {
	        UnityEngine.Debug.Log("_mainCardData.GetActivePortfolioData().portfolioType: " + _mainCardData.GetActivePortfolioData().portfolioType);
	        _mainCard.AInitialize(Card.CardBackgroundType.DEFAULT, Card.BusinessObjectTextsShowType.TICKER, 
                                    Card.DateShowType.HIDDEN, Card.DateSizeType.LARGE, true, true, true, _mainCardData);
        }

        /// <summary>
        /// Clean runs before the object goes back to the pool. Card events subscribed in
        /// ListenMainCardEvents are not removed here.
        /// </summary>
        public void DespawnCard()
        {
            _mainCard.Clean();
            PoolManager.Instance.Despawn(PoolManager.PoolType.CARD, _mainCard.gameObject);
        }

        /// <summary>
        /// The first group is added with += only, so this must run once per spawned card, as
        /// CreateMainCard does; the stacked-tile group uses remove-then-add and is safe to repeat.
        /// </summary>
        private void ListenMainCardEvents()
        {
            _mainCard.onRequestSecuritiesToAdd                  += HandleOnRequestSecuritiesToAdd;
            _mainCard.onRequestCompositeIndexesToAdd            += HandleOnRequestCompositeIndexesToAdd;
            _mainCard.onChangeScale 					   		+= HandleOnMainCardChangeScale;
            _mainCard.onChangeAxisRulerTransition               += HandleOnMainCardChangeAxisRulerTransition;
            _mainCard.onChangeAxisRulerText                     += HandleOnMainCardChangeAxisRulerText;
            _mainCard.onStartedTransitionToCurrentForm          += HandleOnMainCardStartTransitionToCurrentForm;
            _mainCard.onFinishedTransitionToCurrentForm         += HandleOnMainCardFinishedTransitionToCurrentForm;
            _mainCard.onFormTransitionStep                      += HandleOnMainCardFormTransitionStep;

            _mainCard.onStackedTileFormChangeSecuritiesCount    -= HandleStackedTileFormChangeSecuritiesCount;
            _mainCard.onStackedTileFormChangeSecuritiesCount    += HandleStackedTileFormChangeSecuritiesCount;

            _mainCard.onRequestEnableFormInputs                 -= HandleEnableStackedTileInputs;
            _mainCard.onRequestEnableFormInputs                 += HandleEnableStackedTileInputs;

            _mainCard.onRequestStackedTileEnableDropdowns       -= HandleEnableStackedTileDropdown;
            _mainCard.onRequestStackedTileEnableDropdowns       += HandleEnableStackedTileDropdown;

            _mainCard.onRequestStackedTileIsInteractable        -= HandleStackedTileChangeIsInteractable;
            _mainCard.onRequestStackedTileIsInteractable        += HandleStackedTileChangeIsInteractable;
        }

        /// <summary>
        /// Shows or hides every group connector that lists the given object's unique ID. The inner
        /// break stops at the first match, so each connector is toggled at most once; other
        /// connector types are ignored.
        /// </summary>
        protected void ActivateBusinessObjectConnectors(BusinessObject p_businessObject, bool p_activate)
        {
            var listGroupConnector = GetCardListOfAllConnectors();
            for (int i = 0; i < listGroupConnector.Count; i++)
            {
                var connector = listGroupConnector[i];

                if (connector.GetConnectorType() == Connector.ConnectorType.GROUP_CONNECTOR)
                {
                    var listConnectedBOInfo = connector.GetListConnectedBOInfo();
                    for (int j = 0; j < listConnectedBOInfo.Count; j++)
                    {
                        if (listConnectedBOInfo[j].businessObjectUniqueID == p_businessObject.GetUniqueID())
                        {
                            if (p_activate)
                                connector.ShowConnector(false);
                            else
                                connector.HideConnector(false);
                            
                            break;
                        }
                    }
                }
            }
        }

	    /// <summary>
	    /// Adding, removing and most of the following members forward straight to the main card
	    /// with their arguments unchanged.
	    /// </summary>
	    public BusinessObject AddBusinessObjectOnCard(BusinessObject.BusinessObjectType p_businessObjectType, DataContainerType p_dataConteinerType, params object[] p_args)
        {
            return _mainCard.AddBusinessObject(p_businessObjectType, p_dataConteinerType, p_args);
        }
	    
	    public Connector AddConnectorOnCard(Connector.ConnectorType p_connectorType, DataContainerType p_dataConteinerType, params object[] p_args)
	    {
		    return _mainCard.AddConnector(p_connectorType, p_dataConteinerType, p_args);
	    }
	    
	    public void RemoveBusinessObjectOnCard(BusinessObject p_businessObject)
	    {
		    _mainCard.RemoveBusinessObject(p_businessObject);
	    }
	    
	    public void RemoveConnectorOnCard(Connector p_connector)
	    {
		    _mainCard.RemoveConnector(p_connector);
	    }
        
        /// <summary>
        /// Inputs are turned off for the card's scaling, called with true, 1.5 and linear easing,
        /// and restored from what EnableInputs returned before the caller's callback runs.
        /// </summary>
        public virtual void ScaleCardToShowAllBusinessObjects(bool p_playTransition = true, System.Action p_callbackFinish = null)
        {
            bool __lastState = EnableInputs(false);
            _mainCard.ScaleCardToShowAllBusinessObjects(true, 1.5f, EaseType.LINEAR, () =>
            {
                EnableInputs(__lastState);
                p_callbackFinish?.Invoke();
            });
        }
        
        public virtual void StopCardScaling()
        {
            _mainCard.StopCardScaling();
        }
        
        public void ChangeCardForm(FormType p_nextFormType, System.Action p_callbackFinish = null)
        {
            _mainCard.ChangeForm(p_nextFormType, p_callbackFinish);
        }
        
        /// <summary>
        /// Collects the distinct unique IDs of business objects attached to connectors of the given
        /// type. Example: connectors holding {s1, s2} and {s2, s3} give [s1, s2, s3]. The Contains
        /// check keeps the list free of duplicates.
        /// </summary>
        public List<string> GetAllPairedSecuritiesByConnector(Connector.ConnectorType p_connectorType)
        {
	        List<string> __listOfAllPairedSecurities = new List<string>();
	        var __connectors = GetCardListConnectorByType<Connector>(p_connectorType);
	        
	        for(int j = 0; j < __connectors.Count; j++)
	        {
		        var __connector = __connectors[j];
		        
		        // For equity pair connectors only pairs marked activated count; each connector of
		        // that type is cast with as, so it must be an EquityPairConnector.
		        if (p_connectorType == Connector.ConnectorType.EQUITY_PAIR_CONNECTOR &&
		            !(__connector as EquityPairConnector).GetEquityPairConnectorSerializedData().pairActivated)
		        {
			        continue;
		        }
		        
		        foreach (var info in __connector.GetConnectorSerializedData().listConnectedBusinessObjectsInformation)
		        {
			        if (!__listOfAllPairedSecurities.Contains(info.businessObjectUniqueID))
			        {
				        __listOfAllPairedSecurities.Add(info.businessObjectUniqueID);
			        }
		        }
	        }

	        return __listOfAllPairedSecurities;
        }
        
        /// <summary>
        /// Active securities on the card that no connector of the given type links. Example: s1 to
        /// s4 with s4 inactive and paired [s1, s3] gives [s2].
        /// </summary>
        public List<string> GetAllUnpairedSecuritiesByConnector(Connector.ConnectorType p_connectorType)
        {
	        List<string> __listOfAllUnpairedSecurities = new List<string>();
	        List<string> __listOfAllPairedSecurities = GetAllPairedSecuritiesByConnector(p_connectorType);

	        var __securities = GetCardListBusinessObjectByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
	        for(int i = 0; i < __securities.Count; i++)
	        {
		        var __security = __securities[i];

		        if (__security.IsActivated() && !__listOfAllPairedSecurities.Contains(__security.GetUniqueID()))
		        {
			        __listOfAllUnpairedSecurities.Add(__security.GetUniqueID());
		        }
	        }

	        return __listOfAllUnpairedSecurities;
        }
        
        /// <summary>
        /// Chooses the spatial form from the card's contents: SPATIAL_POINT only when a group
        /// security exists and the card date is on or after that group's creation date. Find takes
        /// the first group security.
        /// </summary>
        public FormType GetCardCorrectForm()
        {
	        //Get SecurityGroup
	        SecurityGroup __securityGroup = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY).Find(x => x.GetSecurityType() == Security.SecurityType.SECURITY_GROUP) as SecurityGroup;
	        
	        //If there is SecurityGroup
	        if (__securityGroup != null)
	        {
		        //If Card date is bigger or equals to SecurityGroup CreationDate
		        if (_mainCard.GetCardDate().Ticks >= __securityGroup.GetSecurityGroupData().creationDate.Ticks)
		        {
			        return FormType.SPATIAL_POINT;
		        }
	        }
	        
	        // Reached when the card has no group security or its date is before the group's
	        // creation.
	        return FormType.SPATIAL_TILE;
        }

        /// <summary>
        /// Shows a loading indicator that is stopped in the card's completion callback, before the
        /// caller's own callback runs.
        /// </summary>
        public virtual void ChangeCardAxisValueTypes(Card.AxisValueType p_axisValueTypeX, Card.AxisValueType p_axisValueTypeY, System.Action p_callbackFinish = null)
        {
	        PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.HANDHELD, false);
            
            _mainCard.ChangeAxisValueTypes(p_axisValueTypeX, p_axisValueTypeY, () =>
            {
		        PersistentStaticCanvas.instance.StopLoadingIndicator();
                p_callbackFinish?.Invoke();
	        });
        }
        
        /// <summary>
        /// The label text is read back from the card after setting, not taken from p_dateTime, and
        /// formatted as three-letter month, two-digit day and four-digit year. The as cast means
        /// canvases of another type are left unchanged.
        /// </summary>
        public virtual void UpdateCardDate(System.DateTime p_dateTime)
        {
	        AlbezaDebug.Log(DebugTagType.CARD_VIEW, "UpdateCardDate: " + p_dateTime);
	        
	        _mainCard.SetCardDate(p_dateTime);
	        (this.canvas as SandboxViewCanvas)?.UpdateDateTimeText(_mainCard.GetCardDate().ToString("MMM dd, yyyy"));
        }
        
        public void RemoveCardBusinessObject(BusinessObject p_businessObject)
        {
            _mainCard.RemoveBusinessObject(p_businessObject);
        }

        public void RemoveCardConnector(Connector p_connector)
        {
            _mainCard.RemoveConnector(p_connector);
        }
        
        public void ChangeCardBackgroundWithCircularFade(Card.CardBackgroundType p_cardBackgroundType, Vector3 p_centerPosition, System.Action p_callbackFinish = null)
        {
            _mainCard.ChangeBackgroundWithCircularFade(p_cardBackgroundType, p_centerPosition, p_callbackFinish);
        }

        /// <summary>
        /// The date setters go through UpdateCardDate so the label updates too, then refresh every
        /// object's representation for the new date; _dictTimePeriods comes from the base View.
        /// </summary>
        public void SetCardToAnalysisStartDate()
        {
            UpdateCardDate(_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.startDate);
            _mainCard.UpdateCardObjectsRepresentation();
        }
        
        public void SetCardToAnalysisEndDate()
        {
	        UpdateCardDate(_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate);
            _mainCard.UpdateCardObjectsRepresentation();
        }
        
        /// <summary>
        /// Reads the analysis period's end without moving the card to it.
        /// </summary>
        public System.DateTime GetCardAnalysisEndDate()
        {
	        return _dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate;
        }

        public void SetCardToTradingEndDate()
        {
	        UpdateCardDate(_dictTimePeriods[TimePeriodType.TRADING].currentPeriod.endDate);
	        _mainCard.UpdateCardObjectsRepresentation();
        }

        public void SetCardToDate(System.DateTime p_date)
        {
	        UpdateCardDate(p_date);
	        _mainCard.UpdateCardObjectsRepresentation();
        }
        
        public void SetCardMinMaxScaling(Vector2 p_minScaling, Vector2 p_maxScaling)
        {
            _mainCard.SetMinMaxScaling(p_minScaling, p_maxScaling);
        }
        
        public void UpdateCardBusinessObjectRepresentation(BusinessObject p_businessObject)
        {
            _mainCard.UpdateBusinessObjectRepresentation(p_businessObject);
        }
        
        public void UpdateCardObjectsRepresentation()
        {
            _mainCard.UpdateCardObjectsRepresentation();
        }
        
        public void UpdateCardBusinessObjectVisualIntensity()
        {
            _mainCard.UpdateBusinessObjectVisualIntensity();
        }
        
        public void UpdateCardConnectorsConnections()
        {
			_mainCard.UpdateConnectorsConnections();
        }
        
        public void UpdateCardConnectorsRepresentation()
        {
	        _mainCard.UpdateConnectorsRepresentation();
        }
        
        public void UpdateCardConnectorRepresentation(Connector p_connector)
        {
	        _mainCard.UpdateConnectorRepresentation(p_connector);
        }
        
        public void SetCardActivatedBusinessObject(BusinessObject.BusinessObjectType p_businessObjectType, bool p_toggle)
        {
            GetMainCard().SetActivatedBusinessObject(p_businessObjectType, p_toggle);
        }
        
        public void SetCardBusinessObjectAlphaForType(BusinessObject.BusinessObjectType p_businessObjectType, float p_value)
        {
            _mainCard.SetBusinessObjectsAlphaForType(p_businessObjectType, p_value);
        }
        
        public void SetCardCurrentStepInPeriod(float p_newStep)
        {
            _mainCard.SetCardCurrentStepInPeriod(p_newStep);
        }
        
        public void SetCardCurrentStepInPage(float p_newStep)
        {
	        _mainCard.SetCardCurrentStepInPage(p_newStep);
        }
        
        public void EnableCardBusinessObjectColliders(bool p_enabled)
        {
	        AlbezaDebug.Log(DebugTagType.CARD_VIEW, "SetCardBusinessObjectCollidersEnabled: " + p_enabled);
			_mainCard.SetBusinessObjectCollidersEnabled(p_enabled);
        }
        
        public void EnableCardConnectorColliders(bool p_enabled)
        {
	        AlbezaDebug.Log(DebugTagType.CARD_VIEW, "SetCardConnectorCollidersEnabled: " + p_enabled);
            _mainCard.SetConnectorCollidersEnabled(p_enabled);
        }
        
        public void ChangeScale(Vector2 p_minScale, Vector2 p_maxScale)
        {
            _mainCard.SetMinMaxScaling(p_minScale, p_maxScale);
        }
        
        public void ChangeCardEquitiesGraphicComplementState(Card.EquityGraphicComplementType p_complementType, bool p_playShowAnimation, params object[] p_args)
        {
            _mainCard.ChangeEquityGraphicComplementState(p_complementType, p_playShowAnimation, p_args);
        }
        
        public void ChangeCardMinMaxAxisValueForStep(float p_step)
        {
            _mainCard.ChangeCardMinMaxAxisValueForStep(p_step);
        }

        public void ChangeCardBusinessObjectTextsStateWithFade(Card.BusinessObjectTextsShowType p_businessObjectTextsShowType)
        {
            _mainCard.ChangeBusinessObjectTextsStateWithFade(p_businessObjectTextsShowType);
        }

        public void SetCardTimePeriod(TimePeriodVO p_timePeriodVO)
        {
            _mainCard.SetTimePeriod(p_timePeriodVO);
        }

        public void RecalculateCardBusinessObjectData(BusinessObject p_businessObject, DataContainerType p_dataConteinerType, params object[] p_args)
        {
            _mainCard.RecalculateBusinessObjectData(p_businessObject, p_dataConteinerType, p_args);
        }
        
        public void RecalculateCardBusinessObjectDataForType(BusinessObject.BusinessObjectType p_businessObjectType, DataContainerType p_dataContainerType, List<object> p_listBusinessObjectsVO)
        {
	        _mainCard.RecalculateBusinessObjectDataForType(p_businessObjectType, p_dataContainerType, p_listBusinessObjectsVO);
        }
        
        public void RecalculateCardConnectorsDataForType(Connector.ConnectorType p_connectorType, List<object> p_listDataConteiner, DataContainerType p_dataConteinerType)
        {
	        _mainCard.RecalculateConnectorsDataForType(p_connectorType, p_listDataConteiner, p_dataConteinerType);
        }
        
        public float GetCardCurrentStepInPeriod()
        {
            return _mainCard.GetCardCurrentStepInPeriod();
        }
        
        public float GetCardCurrentStepInPage()
        {
            return _mainCard.GetCardCurrentStepInPage();
        }

        /// <summary>
        /// Replaces the reference only; nothing is despawned, subscribed or laid out here.
        /// </summary>
        public void SetMainCard(Card p_card)
        {
            _mainCard = p_card;
        }

        public void SetMainCardParent(Transform p_parentTransform)
        {
            _mainCard.transform.SetParent(p_parentTransform);
        }
        
        public void SetCardDateShowType(Card.DateShowType p_dateShowType)
        {
            _mainCard.SetDateShowType(p_dateShowType);
        }
        
        public void SetCardAlpha(float p_alpha)
        {
            _mainCard.SetAlpha(p_alpha);
        }
        
        public void SetCardScaleAndRecalculateObjectsPositions(Vector2 p_minScaling, Vector2 p_maxScaling, bool p_playTransition, float p_duration, System.Action p_callbackFinish = null)
        {
            AlbezaDebug.Log(DebugTagType.CARD_VIEW, "SetCardScaleAndRecalculateObjectsPositions");
            
            _mainCard.SetCardScaleAndRecalculateObjectsPositions(p_minScaling, p_maxScaling, p_playTransition, p_duration, p_callbackFinish);
        }

        public void StopChangeCardBackgroundWithCircularFade()
        {
            _mainCard.StopChangeBackgroundWithCircularFade();
        }
        
        public void DisableCardStrippedBackground()
        {
            _mainCard.DisableStripedBackground();
        }
        
        public void ClearCardEvents()
        {
            _mainCard.ClearEvents();
        }
        
        /// <summary>
        /// Refreshes the base's _mainCardData from the card first, so the base returns current card
        /// data.
        /// </summary>
        public override CardSerializedData GetMainCardData(bool p_updateData = false)
        {
	        _mainCardData = _mainCard.GetCardData(p_updateData);
	        return base.GetMainCardData(p_updateData);
        }

        public Card GetMainCard()
        {
            return _mainCard;
        }
        
        public Vector3 GetCardLocalPosition()
        {
            return _mainCard.transform.localPosition;
        }
        
        /// <summary>
        /// Updates the card data by default, unlike GetMainCardData, which defaults to false.
        /// </summary>
        public CardSerializedData GetCardData(bool p_updateCardData = true)
        {
            return (_mainCard.GetCardData(p_updateCardData));
        }

        public int GetCardRoundedCurrentStepInPage()
        {
            return _mainCard.GetCardRoundedCurrentStepInPage();
        }

        public int GetCardRoundedCurrentStepInPeriod()
        {
            return _mainCard.GetCardRoundedCurrentStepInPeriod();
        }
        
        public bool GetCardBusinessObjectTypeActivated(BusinessObject.BusinessObjectType p_businessObjectType)
        {
            return _mainCard.GetBusinessObjectTypeActivated(p_businessObjectType);
        }
        
        public FormType GetCardCurrentForm()
        {
            return _mainCard.GetCurrentForm();
        }
        
        public Portfolio GetCardActivePortfolio()
        {
            return _mainCard.GetActivePortfolioObject() as Portfolio;
        }
        
        public Portfolio GetCardActivePortfolio(FormType p_formType)
        {
	        return _mainCard.GetActivePortfolioObject(p_formType) as Portfolio;
        }

        public AnalysisFrequencyType GetCardAnalysisFrequency()
        {
	        return _mainCard.GetAnalysisFrequency();
        }

        public Vector3 GetCardBackgroundLocalScale()
        {
            return _mainCard.GetBackgroundLocalScale();
        }

        public Vector3 GetCardPositionForAxisCoordinates(float p_horizontalAxis, float p_verticalAxis)
        {
	        return _mainCard.GetPositionForAxisCoordinates(p_horizontalAxis, p_verticalAxis);
        }

        public void GetCardMinMaxAxisValueForAllSteps(out Vector2 o_cardMinAxisValues, out Vector2 o_cardMaxAxisValues)
        {
            _mainCard.GetMinMaxAxisValueForAllSteps(out o_cardMinAxisValues, out o_cardMaxAxisValues);
        }
        
        public Card.AxisValueType GetCardHorizontalAxisValueType()
        {
            return _mainCard.GetXAxisValueType();
        }
        
        public Card.AxisValueType GetCardVerticalAxisValueType()
        {
            return _mainCard.GetYAxisValueType();
        }
        
        public Vector3 GetCardBusinessObjectPositionInsideCard(BusinessObject p_businessObject)
        {
            return _mainCard.GetBusinessObjectPositionInsideCard(p_businessObject);
        }
        
        public Vector2 GetCardMinScaling()
        {
            return _mainCard.GetMinScaling();
        }
        
        public Vector2 GetCardMaxScaling()
        {
            return _mainCard.GetMaxScaling();
        }

        public Vector2 GetCardMaxAxisValues()
        {
            return _mainCard.GetCardMaxAxisValues();
        }

        public Vector2 GetCardMinAxisValues()
        {
            return _mainCard.GetCardMinAxisValues();
        }
        
        public Vector2 GetCardAxisRange()
        {
            return _mainCard.GetCardAxisRange();
        }
        
        public Vector2 GetCardSize()
        {
            return _mainCard.GetCardSize();
        }

        public TimePeriodVO GetCardTimePeriodData()
        {
            return _mainCard.GetTimePeriodData();
        }
        
        public System.DateTime GetCardDate()
        {
            return _mainCard.GetCardDate();
        }
        
        /// <summary>
        /// The as cast yields null when the object is missing or not a T.
        /// </summary>
        public T GetCardBusinessObjectByUniqueID<T>(BusinessObject.BusinessObjectType p_businessObjectType, string p_uniqueID) where T : BusinessObject
        {
            return _mainCard.GetBusinessObjectByUniqueID(p_businessObjectType, p_uniqueID) as T;
        }

        /// <summary>
        /// The cast through object lets T be unconstrained; unlike the lookup above, a non-null
        /// connector that is not a T throws InvalidCastException instead of returning null.
        /// </summary>
        public T GetCardConnectorByUniqueID<T>(Connector.ConnectorType p_connectorType, string p_uniqueID)
        {
            return (T)(object)_mainCard.GetConnectorByUniqueID(p_connectorType, p_uniqueID);
        }

        public List<DataRequestType> GetCardListDataRequestType()
        {
            return _mainCard.GetListDataRequest();
        }
        
        public List<T> GetCardListBusinessObjectByType<T>(BusinessObject.BusinessObjectType p_businessObjectType)
        {
            return _mainCard.GetBusinessObjectListByType<T>(p_businessObjectType);
        }
        
        public List<T> GetCardListBusinessObjectDataByType<T>(BusinessObject.BusinessObjectType p_businessObjectType)
        {
            // Forces a card data update on every call before reading the list.
            return _mainCard.GetCardData(true).GetListBusinessObjectDataForType<T>(p_businessObjectType);
        }
        
        public List<BusinessObject> GetCardListOfAllBusinessObjects()
        {
            return _mainCard.GetListOfAllBusinessObjects<BusinessObject>();
        }
        
        public List<Connector> GetCardListOfAllConnectors()
        {
            return _mainCard.GetListOfAllConnectors<Connector>();
        }
        
        public List<T> GetCardListConnectorByType<T>(Connector.ConnectorType p_connectorType)
        {
	        return _mainCard.GetConnectorListByType<T>(p_connectorType);
        }

        public List<DataRequestType> GetCardListDataRequest()
        {
            return _mainCard.GetListDataRequest();
        }

        public List<BusinessObject> GetAllCardBusinessObject()
        {
	        return _mainCard.GetListOfAllBusinessObjects<BusinessObject>();
        }
        
        /// <summary>
        /// The first composite index on the card is treated as the benchmark; null when there is
        /// none.
        /// </summary>
        protected CompositeIndex GetBenchmarkCompositeIndex()
        {
	        List<CompositeIndex> __listCompositeIndexes = _mainCard.GetBusinessObjectListByType<CompositeIndex>(BusinessObject.BusinessObjectType.COMPOSITE_INDEX);
            return __listCompositeIndexes.Count > 0 ? __listCompositeIndexes[0] : null;
        }
        
        
        /// <summary>
        /// Re-raises the card's request with the card and the base's backend data added.
        /// </summary>
        protected virtual void HandleOnRequestSecuritiesToAdd(List<string> p_listCompositeIndexCodes)
		{
			onRequestSecuritiesToAdd?.Invoke(_mainCard, _backendBusinessObjectData, p_listCompositeIndexCodes);
		}
		
		protected virtual void HandleOnRequestCompositeIndexesToAdd()
		{
			onRequestCompositeIndexToAddOnMainCard?.Invoke(_mainCard, _backendBusinessObjectData);
		}
        
        /// <summary>
        /// Any card scale change redraws the rulers for the new range and the card's current axis
        /// types and size.
        /// </summary>
        protected virtual void HandleOnMainCardChangeScale(Vector2 p_minScaling, Vector2 p_maxScaling)
        {
            _cardRulers.UpdateRulers(p_minScaling, p_maxScaling, _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType(), _mainCard.GetCardSize());
        }
        
        /// <summary>
        /// The card's transition value is used directly as the ruler alpha.
        /// </summary>
        protected virtual void HandleOnMainCardChangeAxisRulerTransition(float p_value)
        {
            _cardRulers.SetAlpha(p_value);
        }
        
        protected virtual void HandleOnMainCardChangeAxisRulerText(Card.AxisValueType p_horizontalAxis, Card.AxisValueType p_verticalAxis)
        {
            _cardRulers.ChangeRulerType(p_horizontalAxis, p_verticalAxis);
        }
        
        /// <summary>
        /// Inputs and gestures go off while the form transition plays; the finished handler turns
        /// them back on.
        /// </summary>
        protected virtual void HandleOnMainCardStartTransitionToCurrentForm(FormType p_previousForm, FormType p_nextForm)
        {
            EnableMainCardInputs(false);
        }
            
        /// <summary>
        /// Note the parameter order: next form first. For a stacked-tile target the sectors and
        /// object types are relayed before inputs return and the completion event fires.
        /// </summary>
        protected virtual void HandleOnMainCardFinishedTransitionToCurrentForm(FormType p_nextForm, FormType p_previousForm)
        {
            if (p_nextForm == FormType.STACKED_TILE)
            {
                // The cast assumes the card's current form data is a StackedTileForm whenever the
                // next form is STACKED_TILE.
                var stackedTileForm = (StackedTileForm)_mainCard.GetCurrentFormData();
                onCardChangeFormToStackedTileForm?.Invoke(stackedTileForm.listSectors, stackedTileForm.GetListObjectTypes());
            }
            
            EnableMainCardInputs(true);
            onMainCardCompletedChangeForm?.Invoke(p_nextForm, p_previousForm);
        }
        
        /// <summary>
        /// Fades the rulers out when moving from a spatial form to stacked tile or table, and in
        /// when returning. Example: step 0.25 gives alpha 0.75 when leaving and 0.25 when
        /// returning. Transitions within the same family leave the alpha alone.
        /// </summary>
        protected virtual void HandleOnMainCardFormTransitionStep(FormType p_nextForm, FormType p_previousForm, float p_step)
        {
            if (p_nextForm == FormType.STACKED_TILE || p_nextForm == FormType.TABLE)
            {
                if (p_previousForm == FormType.SPATIAL_TILE || p_previousForm == FormType.SPATIAL_POINT)
                {
                    float __targetValue = 1f - p_step;
                    _cardRulers.SetAlpha(__targetValue);
                }
            }
            else if (p_nextForm == FormType.SPATIAL_TILE || p_nextForm == FormType.SPATIAL_POINT)
            {
                if (p_previousForm == FormType.STACKED_TILE || p_previousForm == FormType.TABLE)
                {
                    var __targetValue = p_step;
                    _cardRulers.SetAlpha(__targetValue);
                }
            }
        }
        
        /// <summary>
        /// Opens the selector after a finger-up over several objects, hiding each collected object
        /// and saving its data and position. When the card holds a group security, plain securities
        /// are skipped and stay visible; only group securities and non-security objects are
        /// collected.
        /// </summary>
        protected virtual void HandleOnMainCardRequestBusinessObjectSelector(FingerUpEvent p_fingerEvent, List<BusinessObject> p_listSelectedBusinessObject)
        {
	        List<BusinessObjectSerializedData> __listBusinessObjectData = new List<BusinessObjectSerializedData>();
	        List<Vector3> __listOriginalPositions = new List<Vector3>();
	        bool __isSecurityGroup = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY).Find(x => x.GetSecurityType() == Security.SecurityType.SECURITY_GROUP) != null;

	        for (int i = 0; i < p_listSelectedBusinessObject.Count; i++)
	        {
		        // The action is invoked within the same iteration, so capturing i here gives the
		        // current index.
		        var __callback = new System.Action(() =>
		        {
			        int __index = i;
			        __listBusinessObjectData.Add(p_listSelectedBusinessObject[__index].GetBusinessObjectData());
			        __listOriginalPositions.Add(p_listSelectedBusinessObject[__index].transform.position);
					p_listSelectedBusinessObject[__index].SetIsAnimating(true);
			        p_listSelectedBusinessObject[__index].gameObject.SetActive(false);
		        });

				if (!__isSecurityGroup)
				{
					__callback();
				}
				else
				{
					if (p_listSelectedBusinessObject[i].GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
					{
						if ((p_listSelectedBusinessObject[i] as Security).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
						{
							__callback();
						}
					}
					else
					{
						__callback();
					}
				}
	        }

	        // The selector is anchored at the 3D hit point of the finger's raycast.
	        var __raycastData = p_fingerEvent.Raycast;
	        Vector3 __selectedPosition = __raycastData.Hit3D.point;
	        // Page data uses the step within the page, any other container uses the step within
	        // the period.
	        float __currentStepInPage = _dataContainerType == DataContainerType.PAGE_DATA ? _mainCard.GetCardCurrentStepInPage() : _mainCard.GetCardCurrentStepInPeriod();

            // The gesture state is saved before gestures are turned off, so cancel or select can
            // restore it.
            _lastScaleManagerInputsEnabledState = _scaleManager.GetInputsEnabled();
            EnableMainCardGestures(false);
	        onRequestEnableSwitchFormButton?.Invoke(false);
	        _businessObjectSelector.Show(__selectedPosition, GetCardSize(), __listBusinessObjectData, __listOriginalPositions, __currentStepInPage);
        }

        /// <summary>
        /// Only group securities react. Showing their connectors waits 0.15 seconds; an earlier
        /// release cancels the timer so quick taps never show them, and a previous pending timer is
        /// cancelled first.
        /// </summary>
        protected virtual void HandlePressOnMainCardBusinessObject(BusinessObject p_businessObject, FormType p_cardFormType)
        {
	        if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY && (p_businessObject as Security).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
	        {
		        _pressBusinessObjectNodule?.Cancel();
		        _pressBusinessObjectNodule = Albeza.Timer.WaitSeconds(0.15f, () =>
		        {
			        _pressedBusinessObject = p_businessObject;
			        ActivateBusinessObjectConnectors(_pressedBusinessObject, true);
		        });
	        }
        }
        
        /// <summary>
        /// A release always cancels a pending hold timer, but hides connectors only when the
        /// released object is the one shown, matched by unique ID.
        /// </summary>
        protected virtual void HandleReleaseOnMainCardBusinessObject(BusinessObject p_businessObject, FormType p_cardFormType)
        {
            _pressBusinessObjectNodule?.Cancel();
            
            if(_pressedBusinessObject != null && _pressedBusinessObject.GetUniqueID() == p_businessObject.GetUniqueID())
            {
                ActivateBusinessObjectConnectors(_pressedBusinessObject, false);
                _pressedBusinessObject = null;
            }
        }
        
        /// <summary>
        /// In SPATIAL_POINT form plain securities raise nothing; only group securities and
        /// non-security objects do. In every other form any tapped object is relayed.
        /// </summary>
        protected virtual void HandleTapOnMainCardBusinessObject(BusinessObject p_businessObject, FormType p_cardFormType)
        {
            if (p_cardFormType == FormType.SPATIAL_POINT)
            {
                if (p_businessObject.GetBusinessObjectType() == BusinessObject.BusinessObjectType.SECURITY)
                {
                    if (((Security)p_businessObject).GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                    {
                        onTapMainCardBusinessObject?.Invoke(p_businessObject);
                    }
                }
                else
                {
                    onTapMainCardBusinessObject?.Invoke(p_businessObject);
                }
            }
            else
            {
                onTapMainCardBusinessObject?.Invoke(p_businessObject);
            }
        }
        
        
        /// <summary>
        /// A finger down on the card is relayed as the hold event, with the card added.
        /// </summary>
        protected virtual void HandleFingerDownOnMainCard(FingerDownEvent p_fingerDownEvent)
        {
			onHoldFingerOnMainCard?.Invoke(_mainCard, p_fingerDownEvent);
        }

        protected virtual void HandleTapOnMainCard(TapGesture p_tapEvent)
        {
			onTapMainCard?.Invoke();
		}
        
        /// <summary>
        /// Empty by default; subclasses override it to react to connector taps.
        /// </summary>
        protected virtual void HandleTapConnectorOnMainCard(Connector p_connector, FormType p_formType)
		{
		}

        /// <summary>
        /// Only UPDATE phases count. Rotation above 25 raises the left event and below -25 the
        /// right event, on every update while past the threshold; exactly 25 raises neither.
        /// </summary>
        protected virtual void HandleTrackpadTwistOnMainCard(TwistInfo p_twist)
        {
	        if (p_twist.phase == GesturePhaseType.UPDATE)
            {
                if (p_twist.rotationSinceStart > 25f)
	            {
		            onTwistMainCardLeft?.Invoke();
	            }
                else if (p_twist.rotationSinceStart < -25f)
	            {
		            onTwistMainCardRight?.Invoke();
	            }
            }
        }

        /// <summary>
        /// Relays the card's counts unchanged through the overridden View event.
        /// </summary>
        protected virtual void HandleStackedTileFormChangeSecuritiesCount(int p_securitiesCount, int p_avaliableSecuritiesCount)
        {
        	onStackedTileUpdateSecuritiesCount?.Invoke(p_securitiesCount, p_avaliableSecuritiesCount);
        }

        protected virtual void HandleEnableStackedTileDropdown(bool p_isEnabled)
        {
            onStackedTileEnableDropdowns?.Invoke(p_isEnabled);
        }
        
        /// <summary>
        /// The boolean is mapped onto two parameterless events.
        /// </summary>
        protected virtual void HandleEnableStackedTileInputs(bool p_isEnabled)
        {
	        if (p_isEnabled)
	        {
		        onStackedTileFormEnableInputs?.Invoke();
	        }
	        else
	        {
		        onStackedTileFormDisableInputs?.Invoke();
	        }
        }
        
        protected virtual void HandleStackedTileChangeIsInteractable(bool p_isInteractable)
		{
			onStackedTileFormChangeIsInteractable?.Invoke(p_isInteractable);
		}
        
        
        /// <summary>
        /// Makes the rulers visible, draws them for the card's current scaling, and sets materials
        /// for this view type. The fade-in is skipped for stacked tile and table forms.
        /// </summary>
        protected void InitializeRulers()
        {
	        ActivateRulers();
	        _cardRulers.UpdateRulers(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling(), _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType(), _mainCard.GetCardSize());
	        _cardRulers.InitializeMaterialsForView(_currentViewType);
	        
	        if (_mainCard.GetCurrentForm() != FormType.STACKED_TILE && _mainCard.GetCurrentForm() != FormType.TABLE)
	        {
		        _cardRulers.FadeIn(0.4f);
	        }
	        
            _cardRulers.ChangeRulerType(_mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType());
        }
        
        /// <summary>
        /// Called once from AInitialize. The rulers start inactive and are parented to this view so
        /// they move with it.
        /// </summary>
        protected void InstantiateRulers()
        {
            _cardRulers = PoolManager.Instance.Spawn<Rulers>(PoolManager.PoolType.RULERS);
            _cardRulers.Initialize(Rulers.RulerType.DEFAULT);
            ActivateRulers(false);
            
            _cardRulers.gameObject.transform.parent         = this.transform;

        }

        /// <summary>
        /// The null check allows calls before the rulers exist. Enabling shows both bars, passing
        /// p_value as the immediate flag; disabling hides both immediately.
        /// </summary>
        protected void ActivateRulers(bool p_value = true)
        {
	        if (_cardRulers == null)
	        {
		        return;
	        }
	        
            _cardRulers.gameObject.SetActive(p_value);
            
            if (p_value)
            {
                ShowCardRulerVerticalBar(p_value);
                ShowCardRulerHorizontalBar(p_value);
            }
            else
            {
                HideCardRulersAxisBars();
            }
        }

        /// <summary>
        /// HideRulers and ShowRulers only fade; active state and bar visibility stay as they were.
        /// </summary>
        public void HideRulers(float p_duration = 0.4f)
        {
	        _cardRulers.FadeOut(p_duration);
        }
        
        public void ShowRulers(float p_duration = 0.4f)
        {
	        _cardRulers.FadeIn(p_duration);
        }

        /// <summary>
        /// Redraws from the card's current scaling, axis types and size without waiting for a scale
        /// change.
        /// </summary>
        public void ForceRulersUpdate()
        {
	        _cardRulers.UpdateRulers(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling(), _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType(), _mainCard.GetCardSize());
        }
        
        /// <summary>
        /// Places the benchmark markers between integer steps by linear interpolation. Example:
        /// step 3.25 reads steps 3 and 4 with factor 0.25; risk 10 and 14 gives 11. At a whole step
        /// floor and ceiling match, so the exact value is used. With no composite index nothing
        /// changes.
        /// </summary>
        protected void UpdateRulersBenchmarkRiskAndReturnMarkers()
        {
            CompositeIndex __compositeIndex = GetBenchmarkCompositeIndex();
            
            if (__compositeIndex != null)
            {
	            float __currentStepInPeriod                 = _dataContainerType == DataContainerType.PAGE_DATA ? _mainCard.GetCardCurrentStepInPage() : _mainCard.GetCardCurrentStepInPeriod();
            
	            //Progress from current step to next step (0 to 1)
	            float __stepLerpFactor                      = __currentStepInPeriod - Mathf.FloorToInt(__currentStepInPeriod);
            
	            //Risk values
	            float __currentStepRiskValue                = __compositeIndex.GetAxisValueByStep(Card.AxisValueType.RISK, Mathf.FloorToInt(__currentStepInPeriod));
	            float __currentStepReturnValue              = __compositeIndex.GetAxisValueByStep(Card.AxisValueType.RETURN, Mathf.FloorToInt(__currentStepInPeriod));
	            float __nextStepRiskValue                   = __compositeIndex.GetAxisValueByStep(Card.AxisValueType.RISK, Mathf.CeilToInt(__currentStepInPeriod));
	            float __nextStepReturnValue                 = __compositeIndex.GetAxisValueByStep(Card.AxisValueType.RETURN, Mathf.CeilToInt(__currentStepInPeriod));
            
	            _cardRulers.SetBenchmarkRiskValue(__currentStepRiskValue + (__nextStepRiskValue - __currentStepRiskValue) * __stepLerpFactor);
	            _cardRulers.SetBenchmarkReturnValue(__currentStepReturnValue + (__nextStepReturnValue - __currentStepReturnValue) * __stepLerpFactor);
            
	            _cardRulers.UpdateRulers(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling(), _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType(), _mainCard.GetCardSize());
            }
        }

        /// <summary>
        /// The redraw after enabling or disabling shows the change without waiting for the next
        /// scale event.
        /// </summary>
        public void EnableRulersBenchmarkMarkers()
        {
            _cardRulers.EnableBenchmarkMarkers();
            _cardRulers.UpdateRulers(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling(), _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType(), _mainCard.GetCardSize());
        }
        
        public void DisableRulersBenchmarkMarkers()
        {
            _cardRulers.DisableBenchmarkMarkers();
            _cardRulers.UpdateRulers(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling(), _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType(), _mainCard.GetCardSize());
        }
        
        public void ShowCardRulerHorizontalBar(bool p_imediate)
        {
            _cardRulers.ShowXAxisBar(p_imediate);
        }

        public void ShowCardRulerVerticalBar(bool p_imediate = false)
        {
            _cardRulers.ShowYAxisBar(p_imediate);
        }

        public void SetCardVerticalRulersOffsetX(float p_offset)
        {
            _cardRulers.SetVerticalRulersOffsetX(p_offset);
        }

        /// <summary>
        /// Toggles the vertical rulers' X text offset and redraws only the vertical rulers from the
        /// card's Y scaling range.
        /// </summary>
        public void SetCardRulersVerticalOffset(bool p_enabled)
        {
            _cardRulers.SetVerticalRulersOffsetXText(p_enabled);
            _cardRulers.UpdateVerticalRulers(_mainCard.GetMinScaling().y, _mainCard.GetMaxScaling().y, _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType(), _mainCard.GetCardSize());
        }

        /// <summary>
        /// Sets the vertical rulers' Y offset, then redraws all rulers.
        /// </summary>
        public void SetCardRulersHorizontalOffset(float p_offset)
        {
            _cardRulers.SetVerticalRulersOffsetY(p_offset);
            _cardRulers.UpdateRulers(_mainCard.GetMinScaling(), _mainCard.GetMaxScaling(), _mainCard.GetXAxisValueType(), _mainCard.GetYAxisValueType(), _mainCard.GetCardSize());
        }
        
        /// <summary>
        /// Resets to the ruler length, the value layout gives when the card sits at X 0.
        /// </summary>
        public void ResetCardVerticalRulersOffsetX()
        {
            _cardRulers.SetVerticalRulersOffsetX(_cardRulers.GetRulersLength());
        }
        
        /// <summary>
        /// After the bar changes, the vertical ruler lines are updated with false.
        /// </summary>
        public void SetCardRulerVerticalBar(bool p_enabled, float p_duration = 0.5f)
        {
            _cardRulers.SetRulerVerticalBar(p_enabled, p_duration);
            _cardRulers.UpdateVerticalRulersLines(false);
        }
        
        public void SetCardRulerHorizontalBar(bool p_enabled, float p_duration = 0.5f)
        {
            _cardRulers.SetRulerHorizontalBar(p_enabled, p_duration);
        }
        
        public void SetCardRulerVerticalLines(bool p_enabled, float p_duration = 0.5f)
        {
            _cardRulers.SetVerticalRulerLines(p_enabled, p_duration);
        }
        
        public void SetCardRulerHorizontalLines(bool p_enabled, float p_duration = 0.5f)
        {
            _cardRulers.SetHorizontalRulerLines(p_enabled, p_duration);
        }

        public void SetCardRulerVerticalLinesText(bool p_enabled, float p_duration = 0.5f)
        {
            _cardRulers.SetVerticalRulerLinesText(p_enabled, p_duration);
        }
        
        public void SetCardRulerHorizontalLinesText(bool p_enabled, float p_duration = 0.5f)
        {
            _cardRulers.SetHorizontalRulerLinesText(p_enabled, p_duration);
        }
        
        /// <summary>
        /// Both bars are hidden immediately, without a fade.
        /// </summary>
        public void HideCardRulersAxisBars()
        {
            _cardRulers.HideXAxisBar(true);
            _cardRulers.HideYAxisBar(true);
        }
		
		/// <summary>
		/// Remove-then-add, since this runs on every activation while the selector persists.
		/// </summary>
		private void ListenBusinessObjectSelectorEvents()
		{
			_businessObjectSelector.onCancelSelection -= HandleOnBusinessObjectSelectorCancelSelection;
			_businessObjectSelector.onCancelSelection += HandleOnBusinessObjectSelectorCancelSelection;
			
			_businessObjectSelector.onSelectBusinessObject -= HandleOnBusinessObjectSelectorSelectBusinessObject;
			_businessObjectSelector.onSelectBusinessObject += HandleOnBusinessObjectSelectorSelectBusinessObject;
		}
        
        /// <summary>
        /// Cancel restores the saved gesture state, shows the objects hidden when the selector
        /// opened, re-enables the switch-form button and clears the current button.
        /// </summary>
        protected virtual void HandleOnBusinessObjectSelectorCancelSelection(List<BusinessObjectSerializedData> p_listBusinessObjectInstances)
        {
            EnableMainCardGestures(_lastScaleManagerInputsEnabledState);
            FindAndReactivateRespectiveBusinessObjects(p_listBusinessObjectInstances);
            onRequestEnableSwitchFormButton?.Invoke(true);
            ButtonFingerGesture.currentButton = null;
        }

        /// <summary>
        /// Does the same restore as cancel, then treats the chosen object as tapped, so the same
        /// form filtering applies: in SPATIAL_POINT a plain security raises nothing.
        /// </summary>
        protected virtual void HandleOnBusinessObjectSelectorSelectBusinessObject(BusinessObject.BusinessObjectType p_selectedBusinessObjectType, string p_selectedBusinessObjectUniqueID, List<BusinessObjectSerializedData> p_listBusinessObjectInstances)
        {
            EnableMainCardGestures(_lastScaleManagerInputsEnabledState);
            FindAndReactivateRespectiveBusinessObjects(p_listBusinessObjectInstances);
            
            var __selectBusinessObject = _mainCard.GetBusinessObjectByUniqueID(p_selectedBusinessObjectType, p_selectedBusinessObjectUniqueID);
            
            ButtonFingerGesture.currentButton = null;
            onRequestEnableSwitchFormButton?.Invoke(true);
            HandleTapOnMainCardBusinessObject(__selectBusinessObject, _mainCard.GetCurrentForm());
		}

        /// <summary>
        /// Looks the object up as a security and treats it as tapped; unlike the handlers above it
        /// neither restores gestures nor shows hidden objects.
        /// </summary>
        private void HandleOnBusinessObjectSelectorOverrideGroupSelectionOverSecurity(string p_selectedBusinessObjectUniqueID)
        {
	        var __selectBusinessObject = _mainCard.GetBusinessObjectByUniqueID(BusinessObject.BusinessObjectType.SECURITY,
		        p_selectedBusinessObjectUniqueID);
            
            ButtonFingerGesture.currentButton = null;
            onRequestEnableSwitchFormButton?.Invoke(true);
            HandleTapOnMainCardBusinessObject(__selectBusinessObject, _mainCard.GetCurrentForm());
        }
        
        /// <summary>
        /// Undoes the hiding done when the selector opened: active again, no longer animating,
        /// local scale back to one. Objects no longer on the card are skipped.
        /// </summary>
        private void FindAndReactivateRespectiveBusinessObjects(List<BusinessObjectSerializedData> p_listBusinessObjectInstances)
        {
            for (int i = 0; i < p_listBusinessObjectInstances.Count; i++)
            {
                var __businessObject = _mainCard.GetBusinessObjectByUniqueID(p_listBusinessObjectInstances[i].businessObjectType, p_listBusinessObjectInstances[i].GetUniqueID());
                
                if (__businessObject != null)
                {
                    __businessObject.gameObject.SetActive(true);
                    __businessObject.SetIsAnimating(false);
                    __businessObject.transform.localScale = Vector3.one;
                }
            }
        }

        /// <summary>
        /// The listener is cleared before it is configured with the card's original position and
        /// size.
        /// </summary>
        private void InitializeScaleManager()
        {
            _scaleManager.ClearGestureListener();
            _scaleManager.ConfigureGestureListener(_mainCard.GetCardData(true).originalCardPosition, _mainCard.GetCardSize());
            _scaleManager.onUpdateCardScaling           += HandleOnScaleManagerUpdateCardScaling;
            _scaleManager.onStartGestureOnCard          += HandleOnScaleManagerStartGestureOnCard;
            _scaleManager.onDragGesture                 += HandleOnScaleManagerDragGesture;
        }
        
        /// <summary>
        /// The scale manager's result becomes the card's min and max scaling.
        /// </summary>
        protected virtual void HandleOnScaleManagerUpdateCardScaling(Vector2 p_minScaling, Vector2 p_maxScaling)
        {
            ChangeScale(p_minScaling, p_maxScaling);
        }

        /// <summary>
        /// A pinch start asks buttons to return to their original size; a drag start resets the
        /// accumulated drag distance.
        /// </summary>
        protected virtual void HandleOnScaleManagerStartGestureOnCard(GestureType p_gestureType)
        {
            switch (p_gestureType)
            {
                case GestureType.PINCH :
                    ButtonFingerGesture.onRequestChangeButtonToOriginalSize?.Invoke();
                    break;
	            case GestureType.DRAG :
					_fingerDragMovementOnScreen = 0f;
		            break;
            }
        }
        
        /// <summary>
        /// Adds the absolute mean of the delta's X and Y and forwards once the total exceeds 1% of
        /// Screen.height. Example on a 1080-pixel screen: deltas of (6, 4) add 5 each, and the
        /// third one reaches 15 &gt; 10.8. Opposite components cancel: (5, -5) adds 0. After the
        /// threshold every later delta is forwarded until the next drag starts.
        /// </summary>
        protected void HandleOnScaleManagerDragGesture(Vector2 p_deltaDrag)
        {
	        _fingerDragMovementOnScreen += Mathf.Abs(((p_deltaDrag.x + p_deltaDrag.y) / 2f));
	        if(_fingerDragMovementOnScreen > Screen.height * 0.01f)
	        {
		        HandleOnScaleManagerDragGestureOnCard(p_deltaDrag);
	        }
        }

        /// <summary>
        /// Virtual; the default only resets button sizes, and only when that static event has
        /// subscribers.
        /// </summary>
        protected virtual void HandleOnScaleManagerDragGestureOnCard(Vector2 p_deltaDrag)
        {
            if (ButtonFingerGesture.onRequestChangeButtonToOriginalSize != null)
            {
                ButtonFingerGesture.onRequestChangeButtonToOriginalSize.Invoke();
            }
        }
    }
}
