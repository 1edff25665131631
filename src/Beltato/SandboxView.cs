/*
 * Hosts several sandbox state objects made from prefabs, keeps one of them current, and passes
 * updates, gestures and card events to it, mostly before the base CardView handler runs.
 * ActivateView reads the state type from its arguments and hands the main card, backend data and
 * time periods to that state. DeactivateView takes the card back and returns its data to the next
 * view. Each state's hint events are translated into the view's own hint enum and raised again
 * through onHintEvent. AInitialize must run before activation or SetDataContainerType, because the
 * state dictionary is built there.
 */
using System;
using System.Collections.Generic;
using Beltato.Optimization.Render;
using UnityEngine;
using Albeza;
using Albeza.TweenService;
using DateTime = System.DateTime;

namespace Beltato
{
	public class SandboxView : CardView
	{
		/// <summary>
		/// A single flat set of hint values that mirrors the hint enums of the four state classes.
		/// CREATE_PAIRS hints are reported using ANALISE_DATA values, so the CREATE_PAIRS state has
		/// no entries of its own.
		/// </summary>
		public enum SandboxViewHintEventType
		{
			ACTIVATE_VIEW,
			DEACTIVATE_VIEW,

			ANALISE_DATA_ACTIVATE_STATE,
			ANALISE_DATA_START_OPEN_POPUP_CARD,
			ANALISE_DATA_FINISH_OPEN_POPUP_CARD,
			ANALISE_DATA_SWIPE_RIGHT_POPUP_CARD,
			ANALISE_DATA_FINISH_SHOW_SCROLLER,
			ANALISE_DATA_SWIPE_RIGHT_SCROLLER,
			ANALISE_DATA_FINISH_SHOW_GRAPH,
			ANALISE_DATA_DRAG_REGRESSION_BOX,
			ANALISE_DATA_FINISH_ASSET_SELECTION,
			ANALISE_DATA_LEAVE_SANDBOX,
			ANALISE_DATA_LEAVE_SANDBOX_CANCEL,
			ANALISE_DATA_POPUP_CARD_CANCEL,
			ANALISE_DATA_SCROLLER_CANCEL,
			ANALISE_DATA_GRAPH_CANCEL,
			ANALISE_DATA_GATHERING_TIME_SERIES,
			ANALISE_DATA_CONVERTING_TO_CUMULATIVE_RETURNS,
			ANALISE_DATA_APPLYING_GRAPH_DATA,

			CREATE_GROUPS_ACTIVATE_STATE,
			CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_BELOW_4,
			CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_ABOVE_4,
			CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_BELOW_2,
			CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_ABOVE_2,
			CREATE_GROUPS_DRAG_SECONDARY_HORIZONTAL_BELOW_2,
			CREATE_GROUPS_DRAG_SECONDARY_HORIZONTAL_ABOVE_2,
			CREATE_GROUPS_DRAG_PRIMARY_VERTICAL_BELOW_4,
			CREATE_GROUPS_DRAG_PRIMARY_VERTICAL_ABOVE_4,
			CREATE_GROUPS_LEAVE_SANDBOX,

			DRAGDROP_VALUES_ACTIVATE_STATE,
			DRAGDROP_VALUES_START_BOOK,
			DRAGDROP_VALUES_START_EARNINGS,
			DRAGDROP_VALUES_START_ACCRUAL,
			DRAGDROP_VALUES_FINISH_BOOK,
			DRAGDROP_VALUES_FINISH_EARNINGS,
			DRAGDROP_VALUES_FINISH_ACCRUAL,
			DRAGDROP_VALUES_SPLIT_EARNINGS,
			DRAGDROP_VALUES_SPLIT_ACCRUAL1,
			DRAGDROP_VALUES_SPLIT_ACCRUAL2,
			DRAGDROP_VALUES_SPLIT_ACCRUAL3,
			DRAGDROP_VALUES_DROP_BOOK_TO_MARKET,
			DRAGDROP_VALUES_DROP_EARNINGS_TO_MARKET,
			DRAGDROP_VALUES_DROP_BOOK_TO_AXIS,
			DRAGDROP_VALUES_DROP_EARNINGS_TO_AXIS,
			DRAGDROP_VALUES_DROP_ACCRUAL_TO_RATIO,
			DRAGDROP_VALUES_DROP_ACCRUAL_TO_AXIS

		}
		/// <summary>
		/// Always raised behind a null check. ClearHintEvent sets it to null, which drops every
		/// subscriber at once.
		/// </summary>
		public event System.Action<SandboxViewHintEventType> onHintEvent;

		/// <summary>
		/// These two events are raised again from the matching requests of every state, wired in
		/// ListenSandboxStateEvents.
		/// </summary>
		public override event Action<bool> onRequestEnableSwitchFormButton;
		public override event Action<bool> onRequestActivateSwitchFormButton;

		/// <summary>
		/// One instance is created from each prefab in InitializeSandboxStates. Each prefab needs a
		/// SandboxState component, and no two prefabs may report the same sandboxStateType, or
		/// Dictionary.Add throws.
		/// </summary>
		public List<GameObject> listSandboxStatePrefabs;
	

		/// <summary>
		/// Side trigger areas. CalculateLateralTriggersScaleAndPosition sizes and places them on
		/// every state activation, and states show or hide both of them together through
		/// onActivateDeactivateLateralTriggers.
		/// </summary>
		[SerializeField]
		private FingerGestureListener _verticalRightSliderGestureListener, _verticalLeftSliderGestureListener;

		public SandboxState.SandboxStateType currentSandboxState
		{
			get
			{
				return _currentSandboxState;
			}
		}

		/// <summary>
		/// Throws KeyNotFoundException if no prefab produced the current type. It fails before
		/// AInitialize because the dictionary is still null then.
		/// </summary>
		public SandboxState currentSandboxStateInstance
		{
			get
			{
				return _dictSandboxStates [_currentSandboxState];
			}
		}

		private SandboxViewCanvas _sandboxViewCanvas;
		private Dictionary<SandboxState.SandboxStateType, SandboxState> _dictSandboxStates;
		/// <summary>
		/// Key into _dictSandboxStates. It is set by InitializeCurrentSandboxState on activation
		/// and by ChangeSandboxState only after the old state has finished deactivating.
		/// </summary>
		private SandboxState.SandboxStateType _currentSandboxState;

		#region IInitializable Implementation

		/// <summary>
		/// Order matters: the canvas is set up before the states, and the states are created last
		/// so that each one can call back into a fully prepared view in its own AInitialize.
		/// </summary>
		public override void AInitialize ()
		{
			base.AInitialize ();
			InitializeSandboxViewCanvas ();
			InitializeSandboxStates ();
		}

		private void InitializeSandboxViewCanvas() 
		{
			// This is an 'as' cast, so a canvas of any other type leaves the field null and the
			// next line throws NullReferenceException.
			_sandboxViewCanvas = this.canvas as SandboxViewCanvas;
			_sandboxViewCanvas.AInitialize ();
		}

		#endregion
        

		#region View Implementation

		public override void AUpdate ()
		{
			// The current state is updated before the base view in each frame.
			_dictSandboxStates [_currentSandboxState].AUpdate ();
	
			base.AUpdate ();
		}

		public override bool EnableInputs (bool p_value)
		{
			_sandboxViewCanvas.EnableInputs (p_value);

			return base.EnableInputs (p_value);
		}

		public override void ActivateView (View.ViewType p_previousView, params object[] p_args)
		{
			base.ActivateView (p_previousView, p_args);

			// Choosing the state type: with more than three args, args[3] is used if it is a
			// SandboxStateType; otherwise args[2] is used. For example, args of length 3 use
			// args[2], and args of length 4 whose last item is a Card also use args[2]. Fewer than
			// three args throw IndexOutOfRangeException. A null args[3] throws on GetType. A
			// non-enum value throws InvalidCastException, and NONE throws ArgumentException.
			if (p_args.Length > 3) 
			{
				if (p_args [3].GetType () == typeof(SandboxState.SandboxStateType)) 
				{
					SandboxState.SandboxStateType newSandboxState = (SandboxState.SandboxStateType)p_args [3];
					InitializeCurrentSandboxState (newSandboxState);
				} 
				else 
				{
					SandboxState.SandboxStateType newSandboxState = (SandboxState.SandboxStateType)p_args [2];
					InitializeCurrentSandboxState (newSandboxState);
				}
			} 
			else 
			{
				SandboxState.SandboxStateType newSandboxState = (SandboxState.SandboxStateType)p_args [2];
				InitializeCurrentSandboxState (newSandboxState);
			}
			// Inputs are enabled before the state activates. The full p_args array is passed on,
			// and only DRAGDROP_VALUES and CREATE_GROUPS make use of it.
			EnableMainCardInputs (true);
			ActivateSandboxState (_currentSandboxState, p_args);

            // Coming from any view other than FRONT_VIEW, the rulers start hidden and fade in over
            // 0.4 s. From FRONT_VIEW they appear at full opacity at once.
            if (p_previousView != View.ViewType.FRONT_VIEW)
            {
                _cardRulers.SetAlpha(0);
                _cardRulers.FadeIn(0.4f);
            }
            else
            {
                _cardRulers.SetAlpha(1);
            }

    
			ShowCanvas ();
			UpdateCardDate (GetCardDate ());
		}

		/// <summary>
		/// Fades the whole card from alpha 1 to 0 over 0.75 s. While it is invisible, the card
		/// jumps to the end date of the analysis period, the period type is evaluated again and the
		/// objects are redrawn. It then fades back from 0 to 1 over 0.75 s and calls p_callback, so
		/// the whole change takes 1.5 s. The same tween service drives both fades.
		/// </summary>
		private void ChangeCardToAnalysisEnd (System.Action p_callback)
		{
			ITweenService _fadeTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create ();

			_fadeTweenService.StartNewTween (1, 0, 0.75f, EaseType.LINEAR, (p_value) => 
            {
					SetCardAlpha(p_value);
            }, delegate {
	
				UpdateCardDate(_dictTimePeriods[TimePeriodType.ANALYSIS].currentPeriod.endDate);
				InitializeCurrentPeriodType ();
				UpdateCardObjectsRepresentation ();

					_fadeTweenService.StartNewTween (0, 1, 0.75f, EaseType.LINEAR, (p_value) => 
                {
						SetCardAlpha(p_value);
                }, p_callback);
			
			});
		}

		/// <summary>
		/// The state is deactivated first. The card data is then read from the current state's main
		/// card and that card is cleaned. The returned array holds card data at index 0 and time
		/// periods at index 1. Backend data is at index 2 only when the container type is
		/// SERIALIZABLE_VO, so the receiver must check Length.
		/// </summary>
		public override object[] DeactivateView (View.ViewType p_nextView)
		{

			DeactivateSandboxState (_currentSandboxState);
            
            _mainCardData = _dictSandboxStates[_currentSandboxState].GetMainCard().GetCardData(true);
            _dictSandboxStates[_currentSandboxState].GetMainCard().Clean();

			base.DeactivateView (p_nextView);
			object[] args = null;
			if(_dataContainerType == DataContainerType.SERIALIZABLE_VO)
			{
				args = new object[3];
				args [0] = _mainCardData;
				args [1] = _dictTimePeriods;
				args [2] = _backendBusinessObjectData;
			}
			else
			{
				args = new object[2];
				args [0] = _mainCardData;
				args [1] = _dictTimePeriods;
			}
	
			return args;
		}

		protected override void InitializeMainCard ()
		{
			GetMainCard().AInitialize (Card.CardBackgroundType.SANDBOX, Card.BusinessObjectTextsShowType.TICKER, Card.DateShowType.HIDDEN, Card.DateSizeType.LARGE, true, true, true, _mainCardData);

			// Business objects that are not securities stay active but become invisible (alpha 0)
			// and cannot be tapped (collider off). Securities are left unchanged.
			List<BusinessObject> listCardBusiness = GetMainCard().GetListOfAllBusinessObjects<BusinessObject>();
			for(int i=0; i<listCardBusiness.Count; i++)
			{
				if(listCardBusiness[i].GetBusinessObjectType()!=BusinessObject.BusinessObjectType.SECURITY)
				{
					listCardBusiness[i].SetColliderEnabled(false);
					listCardBusiness[i].SetAlpha(0f);
					listCardBusiness[i].gameObject.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Picks ANALYSIS when the card date is on or before the analysis end date, because the
		/// tick comparison is inclusive, and TRADING otherwise. For example, with the analysis
		/// ending at date D, a card date of D gives ANALYSIS and D plus one tick gives TRADING. If
		/// the card's current period already starts on the same date as the chosen one, nothing is
		/// recalculated.
		/// </summary>
		public void InitializeCurrentPeriodType ()
		{
			TimePeriodType newPeriodType = TimePeriodType.NONE;

			if (GetCardDate ().Ticks <= _dictTimePeriods [TimePeriodType.ANALYSIS].currentPeriod.endDate.Ticks) 
			{
				newPeriodType = TimePeriodType.ANALYSIS;
			} 
			else 
			{
				newPeriodType = TimePeriodType.TRADING;
			}

			if (GetCardTimePeriodData ().currentPeriod.startDate != _dictTimePeriods [newPeriodType].currentPeriod.startDate)
			{
				//RECALCULATE BUSINESS OBJECTS IF START DATE IS DIFFERENT
				Dictionary<string, DateTime> emptyPortfoliosEarliestTransactionsDates = new Dictionary<string, DateTime>();
				CardSerializedData anyCardData = GetCardData (true);
				List<PortfolioSerializedData> anyCardPortfoliosData = anyCardData.GetListBusinessObjectDataForType<PortfolioSerializedData>(BusinessObject.BusinessObjectType.PORTFOLIO);
				// Maps each portfolio id to its earliest transaction date for the backend. A
				// repeated id would make Dictionary.Add throw ArgumentException.
				for(int i=0; i<anyCardPortfoliosData.Count; i++)
				{
					emptyPortfoliosEarliestTransactionsDates.Add(anyCardPortfoliosData[i].id, anyCardPortfoliosData[i].earliestTransactionDate);
				}
				// The card only switches period inside the completion callback. There, the card's
				// time period is set, each business object type is rebuilt from its value-object
				// list, the equity pair connectors are recalculated and the date display is
				// refreshed.
				_backendBusinessObjectData.RecalculateBusinessObjectVOs( newPeriodType, _dictTimePeriods, anyCardData.listDataRequest, delegate{
 
					SetCardTimePeriod(_dictTimePeriods[newPeriodType]);

					foreach(KeyValuePair<BusinessObject.BusinessObjectType, List<System.Object>> keyValuePair in _backendBusinessObjectData.dictBusinessObjectVO)
					{
						BusinessObject.BusinessObjectType businessType = keyValuePair.Key;
						List<System.Object> list = keyValuePair.Value;

						RecalculateCardBusinessObjectDataForType(businessType, DataContainerType.VALUE_OBJECT, list);
					}

					RecalculateCardConnectorsDataForType(Connector.ConnectorType.EQUITY_PAIR_CONNECTOR, null, DataContainerType.VALUE_OBJECT);
					UpdateCardDate(GetCardDate());
				}, emptyPortfoliosEarliestTransactionsDates);

			}
		}

		#endregion
        
		#region CardView Implementation

		protected override void HandleOnMainCardFinishedTransitionToCurrentForm (FormType p_nextForm, FormType p_previousForm)
		{
			// Inputs are enabled again only when the card settles into STACKED or ORGANIZED. For
			// any other form the input state is left as it was.
			if (p_nextForm == FormType.STACKED || p_nextForm == FormType.ORGANIZED) {
				EnableMainCardInputs (true);
			}

			base.HandleOnMainCardFinishedTransitionToCurrentForm (p_nextForm, p_previousForm);
		}


		protected override void HandleFingerDownOnMainCard (FingerDownEvent p_fingerDownEvent)
		{
			// In STACKED_TILE form a finger down is dropped completely, so neither the state nor
			// the base handler sees it.
			if (GetMainCard ().GetCurrentForm () == FormType.STACKED_TILE)
				return;
			
			// The state handles the event before the base view. This same order is used by the
			// tap, connector and trackpad handlers below.
			_dictSandboxStates [_currentSandboxState].HandleFingerDownOnMainCard (p_fingerDownEvent);
			base.HandleFingerDownOnMainCard (p_fingerDownEvent);
		}

		protected override void HandleTapConnectorOnMainCard (Connector p_connector, FormType p_formType)
		{
			_dictSandboxStates [_currentSandboxState].HandleTapConnectorOnMainCard (p_connector, p_formType);
			base.HandleTapConnectorOnMainCard (p_connector, p_formType);
		}

		protected override void HandleTapOnMainCardBusinessObject (BusinessObject p_businessObject, FormType p_cardFormType)
		{
			_dictSandboxStates [_currentSandboxState].HandleTapOnMainCardBusinessObject (p_businessObject, p_cardFormType);
			base.HandleTapOnMainCardBusinessObject (p_businessObject, p_cardFormType);
		}

		protected override void HandleTapOnMainCard (TapGesture p_tapGesture)
		{
			_dictSandboxStates [_currentSandboxState].HandleTapOnMainCard (p_tapGesture);
			base.HandleTapOnMainCard (p_tapGesture);
		}

		protected override void HandleOnScaleManagerUpdateCardScaling (Vector2 p_minScaling, Vector2 p_maxScaling)
		{
			// The order is reversed here: the base applies the new scaling first, so the state
			// reacts to limits that have already been updated.
			base.HandleOnScaleManagerUpdateCardScaling (p_minScaling, p_maxScaling);
			_dictSandboxStates [_currentSandboxState].HandleCardScaleChanged (p_minScaling, p_maxScaling);
		}

		protected override void HandleOnScaleManagerStartGestureOnCard (GestureType p_gestureType)
		{
			// Starting a circular gesture, or any drag (see below), cancels a pending circular
			// transition to the front view in the current state.
			if (p_gestureType == GestureType.CIRCULAR) 
			{
				CancelAttemptToCircularTransitionToFrontView ();
			}

			base.HandleOnScaleManagerStartGestureOnCard (p_gestureType);
		}

		protected override void HandleOnScaleManagerDragGestureOnCard (Vector2 p_deltaDrag)
		{
			CancelAttemptToCircularTransitionToFrontView ();
			base.HandleOnScaleManagerDragGestureOnCard (p_deltaDrag);
		}

		protected override void HandleTrackpadDragGesture (DragInfo p_drag)
		{
			_dictSandboxStates [_currentSandboxState].HandleTrackpadDragGesture (p_drag);
			base.HandleTrackpadDragGesture (p_drag);
		}

		#endregion

		#region SandboxView Implementation

		/// <summary>
		/// Because the default value is NONE, calling this without an argument always throws.
		/// </summary>
		private void InitializeCurrentSandboxState(SandboxState.SandboxStateType p_sandboxState = SandboxState.SandboxStateType.NONE)
		{
			if (p_sandboxState == SandboxState.SandboxStateType.NONE)
				throw new ArgumentException ("SandboxView cannot be initialized with " + SandboxState.SandboxStateType.NONE);

			_currentSandboxState = p_sandboxState;
		}
			
		/// <summary>
		/// Each prefab is instantiated at the origin and parented under the view. It is initialized
		/// with this view, given the ruler length, deactivated, subscribed to and stored under its
		/// own state type. A prefab without a SandboxState component gives null and throws at
		/// AInitialize.
		/// </summary>
		private void InitializeSandboxStates()
		{
			_dictSandboxStates = new Dictionary <SandboxState.SandboxStateType, SandboxState> ();

			for (int i = 0; i < listSandboxStatePrefabs.Count; i++) 
			{
				GameObject obj = (GameObject)MonoBehaviour.Instantiate (listSandboxStatePrefabs [i], Vector3.zero, Quaternion.identity);
				obj.transform.parent = this.transform;

				SandboxState currentSandboxState = obj.GetComponent<SandboxState> ();
				currentSandboxState.AInitialize (this);

                currentSandboxState.SetRulersLenght(_rulersLenght);

                obj.SetActive (false);

				ListenSandboxStateEvents (currentSandboxState);

				_dictSandboxStates.Add (currentSandboxState.sandboxStateType, currentSandboxState);
			}
		}

		private void ListenSandboxStateEvents(SandboxState p_sandboxState)
		{
			// Each request from a state is forwarded to the view's own method or to CameraManager.
			// Every state gets its own set of forwarding lambdas.
			p_sandboxState.onRequestEnableMainCardInputs += (bool p_value) => 
			{
				EnableMainCardInputs (p_value);
			};
			p_sandboxState.onRequestLockMainCardGestures += (bool p_enabled) => 
			{
				SetMainCardGestureLocked (p_enabled);
			};
			p_sandboxState.onActivateDeactivateLateralTriggers += (bool p_value) => 
			{
				ActivateOrDeactivateLateralTriggers(p_value);
			};
			
			p_sandboxState.onPlayMainCameraAnimationRequest += (CameraAnimations p_animationEnum) => 
			{
				CameraManager.instance.PlayAnimation (p_animationEnum);
			};
			p_sandboxState.onSetMainCameraAnimationProgressRequest += (CameraAnimations p_animationEnum, float p_normalizedTime) => 
			{
				CameraManager.instance.SetAnimationToFrame (p_animationEnum, p_normalizedTime);
			};
			p_sandboxState.onRewindMainCameraAnimationRequest += (CameraAnimations p_animationEnum, float p_normalizedTime, Action p_callbackFinish) => 
			{
				CameraManager.instance.RewindAnimation (p_animationEnum, p_normalizedTime);
			};
			// Both analyse-data types are handled by SandboxAnaliseDataState. The direct casts
			// throw InvalidCastException on a mismatched component, while the 'as' cast for
			// CREATE_PAIRS yields null and fails at the next line instead. Removing each handler
			// before adding it keeps one subscription per handler even if this runs twice.
			if (p_sandboxState.sandboxStateType == SandboxState.SandboxStateType.ANALYSE_DATA_PAIRS || p_sandboxState.sandboxStateType == SandboxState.SandboxStateType.ANALYSE_DATA_SECURITY) 
			{
				SandboxAnaliseDataState temp = (SandboxAnaliseDataState)p_sandboxState;
				temp.onHintEvent -= HandleOnAnaliseDataHintEvent;
				temp.onHintEvent += HandleOnAnaliseDataHintEvent;
			} 
			else if (p_sandboxState.sandboxStateType == SandboxState.SandboxStateType.CREATE_PAIRS)
			{
				SandboxCreatePairsState temp = p_sandboxState as SandboxCreatePairsState;
				temp.onHintEvent -= HandleOnCreatePairsHintEvent;
				temp.onHintEvent += HandleOnCreatePairsHintEvent;
			}
			else if (p_sandboxState.sandboxStateType == SandboxState.SandboxStateType.CREATE_GROUPS)
			{
				SandboxCreateGroupsState temp = (SandboxCreateGroupsState)p_sandboxState;
				temp.onHintEvent -= HandleOnCreateGroupsHintEvent;
				temp.onHintEvent += HandleOnCreateGroupsHintEvent;
			}
			else if (p_sandboxState.sandboxStateType == SandboxState.SandboxStateType.DRAGDROP_VALUES)
			{
				SandboxDragDropValuesState temp = (SandboxDragDropValuesState)p_sandboxState;
				temp.onHintEvent -= HandleOnDragDropValuesHintEvent;
				temp.onHintEvent += HandleOnDragDropValuesHintEvent;
			}

			// The view raises these requests again under its own overridden events, but only when
			// someone has subscribed.
			p_sandboxState.onRequestEnableSwitchFormButton += (bool p_value) => 
			{
				if(onRequestEnableSwitchFormButton!=null)
				{
					onRequestEnableSwitchFormButton.Invoke(p_value);
				}
			};
			p_sandboxState.onRequestActivateSwitchFormButton += (bool p_value) => 
			{
				if(onRequestActivateSwitchFormButton!=null)
				{
					onRequestActivateSwitchFormButton.Invoke(p_value);
				}
			};
		}

		/// <summary>
		/// The switch happens inside the deactivation callback. Until the old state reports that it
		/// has finished, _currentSandboxState still names that old state, and gestures keep going
		/// to it. The caller's callback runs after the new state has been activated, not just after
		/// the old one has been deactivated.
		/// </summary>
		public void ChangeSandboxState (SandboxState.SandboxStateType p_sandboxStateType, System.Action p_finishDeactivateStateCallback = null, params object[] p_args)
		{
			DeactivateSandboxState (_currentSandboxState, delegate {

				_currentSandboxState = p_sandboxStateType;
				ActivateSandboxState (_currentSandboxState, p_args);

				if(p_finishDeactivateStateCallback != null)
				{
					p_finishDeactivateStateCallback.Invoke();
				}
			});
		}

		private void DeactivateSandboxState (SandboxState.SandboxStateType p_sandboxStateType, System.Action p_callbackFinish = null)
		{
			// The state returns the card as args[0]. The view takes it back as its main card and
			// reparents it under itself before continuing.
			_dictSandboxStates [p_sandboxStateType].DeactivateState (delegate (object[] p_args) {

                SetMainCard((Card)p_args[0]);
				SetMainCardParent (this.transform);
		
                if (p_callbackFinish != null)
                {
                    p_callbackFinish.Invoke();
                }
			});
		}

		private void ActivateSandboxState (SandboxState.SandboxStateType p_sandboxStateType, params object[] p_args)
		{

            // Triggers and rulers are rebuilt from the card's current bounds, scaling, axis types
            // and size before the state takes over, so that they match the card handed to it.
            CalculateLateralTriggersScaleAndPosition();
		
            
            _cardRulers.UpdateRulers(GetCardMinScaling(), GetCardMaxScaling(), GetCardHorizontalAxisValueType(), GetCardVerticalAxisValueType(), GetCardSize());

			// Every state is activated in the ANALYSIS period. DRAGDROP_VALUES also receives the
			// rulers and args, and CREATE_GROUPS receives args. NONE or any unlisted type throws
			// ArgumentOutOfRangeException.
			switch (p_sandboxStateType)
			{
			case SandboxState.SandboxStateType.ANALYSE_DATA_PAIRS:
					_dictSandboxStates [p_sandboxStateType].ActivateState (GetMainCard (), _backendBusinessObjectData, TimePeriodType.ANALYSIS, _dictTimePeriods);
					break;
			case SandboxState.SandboxStateType.ANALYSE_DATA_SECURITY:
					_dictSandboxStates [p_sandboxStateType].ActivateState (GetMainCard (), _backendBusinessObjectData, TimePeriodType.ANALYSIS, _dictTimePeriods);
					break;

			case SandboxState.SandboxStateType.DRAGDROP_VALUES:
					_dictSandboxStates [p_sandboxStateType].ActivateState (GetMainCard (), _backendBusinessObjectData, TimePeriodType.ANALYSIS, _dictTimePeriods, _cardRulers, p_args);
					break;

			case SandboxState.SandboxStateType.CREATE_PAIRS:
					_dictSandboxStates [p_sandboxStateType].ActivateState (GetMainCard (), _backendBusinessObjectData, TimePeriodType.ANALYSIS, _dictTimePeriods);
					break;
			case SandboxState.SandboxStateType.CREATE_GROUPS:
					_dictSandboxStates [p_sandboxStateType].ActivateState (GetMainCard (), _backendBusinessObjectData, TimePeriodType.ANALYSIS, _dictTimePeriods, p_args);
					break;

			default:
				throw new ArgumentOutOfRangeException (String.Format("{0} does not exist.", p_sandboxStateType));
			}
		}

		public void AttemptStartCircularTransitionToFrontView (FingerDownEvent p_fingerDownEvent, System.Action p_finishCallback)
		{
			_dictSandboxStates [_currentSandboxState].AttemptToStartCircularTransitionToFrontView (p_fingerDownEvent, p_finishCallback);
		}

		private void CancelAttemptToCircularTransitionToFrontView ()
		{
			_dictSandboxStates [_currentSandboxState].CancelAttemptToCircularTransitionToFrontView ();
		}

		/// <summary>
		/// Cleanup runs before the target is checked: the circular fade is stopped, the card is
		/// released, the rulers fade out over 0.4 s, inputs are turned off and the ratio shapes
		/// fade. Only FRONT_VIEW goes on to play the sound and run the callback. Any other target
		/// just logs an error, and p_callbackFinish is not called.
		/// </summary>
		public override void ChangeToView (View.ViewType p_nextView, Action p_callbackFinish)
		{
			StopChangeCardBackgroundWithCircularFade ();
			_dictSandboxStates [_currentSandboxState].SetMainCardPressed (false);

			if (_currentSandboxState == SandboxState.SandboxStateType.CREATE_GROUPS) 
			{
				if (onHintEvent != null) 
				{
					// Raised here on leaving, in addition to any hint the CREATE_GROUPS state
					// raises itself.
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_LEAVE_SANDBOX);
				}
			}

            _cardRulers.FadeOut(0.4f);
            EnableMainCardInputs (false);
			FadeOutEquityRatios ();
			if(p_nextView == View.ViewType.FRONT_VIEW)
			{
				AudioManager.instance.PlaySandboxChange ();
				ChangeToFrontView (p_callbackFinish);
			}
			else{
				Debug.LogError("CAN'T TRANSITION TO " + p_nextView.ToString() + " FROM " + _currentViewType.ToString());
			}
		}

		/// <summary>
		/// Runs the callback at once and does nothing when it is null.
		/// </summary>
		private void ChangeToFrontView(Action p_callbackFinish)
		{
			if(p_callbackFinish != null)
			{
				p_callbackFinish();
			}
		}

		public override void SetCameraToStartPosition ()
		{
			 // Jumps the camera to the last frame of the time-out animation variant chosen for the
			 // current aspect ratio.
			 CameraManager.instance.SetAnimationToEndFrame (CameraManager.instance.GetAnimationForAspectRatio(CameraAnimations.camera_time_out));
		}

		private void CalculateLateralTriggersScaleAndPosition()
		{
		
            // With orthographicSize as half the visible height, the value called "height" is
            // actually the visible world width, size × aspect × 2. The value called "width"
            // divides by the aspect again, giving 2 × size, which is the visible height. For
            // example, size 5 at 1920×1080 gives 17.78 and 10, so each slider is 2.67 wide (15 %
            // of 17.78) and 10 tall.
            float calculatedCameraHeight = (Camera.main.orthographicSize * ((float)CameraManager.instance.screenWidth / (float)CameraManager.instance.screenHeight)) * 2;
            float calculatedCameraWidth = calculatedCameraHeight / ((float)CameraManager.instance.screenWidth / (float)CameraManager.instance.screenHeight);

            Vector3 leftSliderScale = new Vector3(calculatedCameraHeight * 0.15f, calculatedCameraWidth, _verticalLeftSliderGestureListener.transform.localScale.z);
            Vector3 rightSliderScale = new Vector3(calculatedCameraHeight * 0.15f, calculatedCameraWidth, _verticalRightSliderGestureListener.transform.localScale.z);

            float temporaryCardMinX = GetMainCard().GetBackgroundMinXAndMaxX().x;
            float temporaryCardMaxX = GetMainCard().GetBackgroundMinXAndMaxX().y;

            // The left slider's right edge lands at cardMinX + rulersLength + 0.2. The right
            // slider's left edge lands at cardMaxX − 0.2. Each therefore reaches 0.2 units onto
            // the card, past the rulers on the left. Both are centred at y 0.
            Vector3 leftSliderPosition = new Vector3 (temporaryCardMinX + (_cardRulers.GetRulersLength()) - (leftSliderScale.x / 2f) + 0.2f, 0, 0);
            Vector3 rightSliderPosition = new Vector3 (temporaryCardMaxX + (rightSliderScale.x / 2f) - 0.2f, 0, 0);

			_verticalLeftSliderGestureListener.transform.localScale = leftSliderScale;
			_verticalRightSliderGestureListener.transform.localScale = rightSliderScale;

			// Depth is fixed at −0.11 whatever the card's own z is.
			_verticalLeftSliderGestureListener.transform.position = new Vector3 (leftSliderPosition.x, leftSliderPosition.y, -0.11f);
			_verticalRightSliderGestureListener.transform.position  = new Vector3 (rightSliderPosition.x, rightSliderPosition.y, -0.11f);
		}

		/// <summary>
		/// Collects ratio renderers of stock-type securities, skipping any that are null. It fades
		/// their alpha from 1 to 0 over 1 s while keeping RGB. Reading .material gives each
		/// renderer its own material instance in Unity.
		/// </summary>
		private void FadeOutEquityRatios()
		{
			List<MeshRenderer> ratioMeshRenderers = new List<MeshRenderer>();
			List<Security> listivdividualEquities = GetCardListBusinessObjectByType<Security> (BusinessObject.BusinessObjectType.SECURITY);
			for(int i=0; i<listivdividualEquities.Count; i++)
			{
				if(listivdividualEquities[i].GetSecurityType() == DataSignatures.SECURITY_TYPE_STOCK)
				{
					// The cast to Equity relies on every stock-type security being an Equity; any
					// other type would throw InvalidCastException.
					if(((Equity)listivdividualEquities[i]).ratioShapeRenderer != null)
					{
						ratioMeshRenderers.Add (((Equity)listivdividualEquities[i]).ratioShapeRenderer);
					}
				}
			}

			Color _temp = new Color();

			RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(1, 0, 1f, EaseType.LINEAR, 
				(float p_colorAlpha) => 
				{
					for(int i=0; i<ratioMeshRenderers.Count; i++)
					{
						_temp = ratioMeshRenderers[i].material.color;
						_temp.a = p_colorAlpha;
						ratioMeshRenderers[i].material.color = _temp; 
					}
				},
				() => 
				{
					// At the end each colour is set to a default Color, which is (0,0,0,0):
					// transparent black.
					for(int i=0; i<ratioMeshRenderers.Count; i++)
					{
						_temp = new Color();
						ratioMeshRenderers[i].material.color = _temp;
					}
				});
		}

		#endregion

		#region SmartEntity Overrride

		/// <summary>
		/// Only the current state's listeners are reported; the view adds none of its own.
		/// </summary>
		public override List<Delegate> GetEventListeners ()
		{
			List<Delegate> temp = new List<Delegate> ();
			temp.AddRange (_dictSandboxStates [_currentSandboxState].GetEventListeners ());

			return temp;
		}

		#endregion

		/// <summary>
		/// CREATE_PAIRS hints are reported as ANALISE_DATA values, so subscribers cannot tell the
		/// two states apart. Unlisted values are ignored.
		/// </summary>
		private void HandleOnCreatePairsHintEvent (SandboxCreatePairsState.SandboxCreatePairsStateHintEventType p_hintEvent)
		{
			switch (p_hintEvent) 
			{
			case SandboxCreatePairsState.SandboxCreatePairsStateHintEventType.ACTIVATE_STATE:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_ACTIVATE_STATE);
				}

				break;

			case SandboxCreatePairsState.SandboxCreatePairsStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_LEAVE_SANDBOX);
				}

				break;

			case SandboxCreatePairsState.SandboxCreatePairsStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX_CANCEL:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_LEAVE_SANDBOX_CANCEL);
				}

				break;
			}
		}


		/// <summary>
		/// Each handled hint maps to the view value with the matching name. Any value not listed is
		/// dropped silently.
		/// </summary>
		private void HandleOnAnaliseDataHintEvent (SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType p_hintEvent)
		{
			switch (p_hintEvent) 
			{
			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.ACTIVATE_STATE:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_ACTIVATE_STATE);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_LEAVE_SANDBOX);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX_CANCEL:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_LEAVE_SANDBOX_CANCEL);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.DRAG_REGRESSION_BOX:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_DRAG_REGRESSION_BOX);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.FINISH_ASSET_SELECTION:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_FINISH_ASSET_SELECTION);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.FINISH_OPEN_POPUP_CARD:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_FINISH_OPEN_POPUP_CARD);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.FINISH_SHOW_GRAPH:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_FINISH_SHOW_GRAPH);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.FINISH_SHOW_SCROLLER:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_FINISH_SHOW_SCROLLER);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.START_OPEN_POPUP_CARD:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_START_OPEN_POPUP_CARD);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.SWIPE_RIGHT_POPUP_CARD:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_SWIPE_RIGHT_POPUP_CARD);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.SWIPE_RIGHT_SCROLLER:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_SWIPE_RIGHT_SCROLLER);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.POPUP_CARD_CANCEL:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_POPUP_CARD_CANCEL);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.SCROLLER_CANCEL:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_SCROLLER_CANCEL);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.GRAPH_CANCEL:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_GRAPH_CANCEL);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.GATHERING_TIME_SERIES:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_GATHERING_TIME_SERIES);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.CONVERTING_TO_CUMULATIVE_RETURNS:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_CONVERTING_TO_CUMULATIVE_RETURNS);
				}

				break;

			case SandboxAnaliseDataState.SandboxAnaliseDataStateHintEventType.APPLYING_GRAPH_DATA:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.ANALISE_DATA_APPLYING_GRAPH_DATA);
				}

				break;

			}

		}
		/// <summary>
		/// One-to-one mapping onto the CREATE_GROUPS_* values. Values that are not listed are
		/// ignored.
		/// </summary>
		private void HandleOnCreateGroupsHintEvent (SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType p_hintEvent)
		{
			switch (p_hintEvent) 
			{
			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.ACTIVATE_STATE:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_ACTIVATE_STATE);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.ATTEMPT_TO_LEAVE_SANDBOX:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_LEAVE_SANDBOX);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.DRAG_PRIMARY_HORIZONTAL_BELOW_4:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_BELOW_4);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.DRAG_PRIMARY_HORIZONTAL_ABOVE_4:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_HORIZONTAL_ABOVE_4);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.DRAG_SECONDARY_VERTICAL_BELOW_2:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_BELOW_2);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.DRAG_SECONDARY_VERTICAL_ABOVE_2:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_VERTICAL_ABOVE_2);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.DRAG_SECONDARY_HORIZONTAL_BELOW_2:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_HORIZONTAL_BELOW_2);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.DRAG_SECONDARY_HORIZONTAL_ABOVE_2:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_DRAG_SECONDARY_HORIZONTAL_ABOVE_2);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.DRAG_PRIMARY_VERTICAL_BELOW_4:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_VERTICAL_BELOW_4);
				}

				break;

			case SandboxCreateGroupsState.SandboxCreateGroupsStateHintEventType.DRAG_PRIMARY_VERTICAL_ABOVE_4:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.CREATE_GROUPS_DRAG_PRIMARY_VERTICAL_ABOVE_4);
				}

				break;
			}
		}
		/// <summary>
		/// One-to-one mapping onto the DRAGDROP_VALUES_* values. Values that are not listed are
		/// ignored.
		/// </summary>
		private void HandleOnDragDropValuesHintEvent (SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType p_hintEvent)
		{
			switch (p_hintEvent) 
			{
			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.ACTIVATE_STATE:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_ACTIVATE_STATE);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.DROP_ACCRUAL_TO_AXIS:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_DROP_ACCRUAL_TO_AXIS);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.DROP_ACCRUAL_TO_RATIO:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_DROP_ACCRUAL_TO_RATIO);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.DROP_BOOK_TO_AXIS:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_DROP_BOOK_TO_AXIS);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.DROP_BOOK_TO_MARKET:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_DROP_BOOK_TO_MARKET);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.DROP_EARNINGS_TO_AXIS:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_DROP_EARNINGS_TO_AXIS);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.DROP_EARNINGS_TO_MARKET:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_DROP_EARNINGS_TO_MARKET);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.FINISH_ACCRUAL:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_FINISH_ACCRUAL);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.FINISH_BOOK:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_FINISH_BOOK);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.FINISH_EARNINGS:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_FINISH_EARNINGS);
				}

				break;

			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.SPLIT_EARNINGS:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_EARNINGS);
				}

				break;
			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.SPLIT_ACCRUAL1:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_ACCRUAL1);
				}

				break;
			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.SPLIT_ACCRUAL2:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_ACCRUAL2);
				}

				break;
			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.SPLIT_ACCRUAL3:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_SPLIT_ACCRUAL3);
				}

				break;
			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.START_ACCRUAL:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_START_ACCRUAL);
				}

				break;
			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.START_BOOK:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_START_BOOK);
				}

				break;
			case SandboxDragDropValuesState.SandboxDragDropValuesStateHintEventType.START_EARNINGS:

				if (onHintEvent != null) 
				{
					onHintEvent.Invoke (SandboxViewHintEventType.DRAGDROP_VALUES_START_EARNINGS);
				}

				break;
			}
		}

		public override void ClearHintEvent ()
		{
			// Only the view's subscribers are removed. The states stay subscribed, so their hints
			// still arrive but go nowhere.
			onHintEvent = null;
		}

		private void ActivateOrDeactivateLateralTriggers(bool p_value)
		{
			_verticalLeftSliderGestureListener.gameObject.SetActive (p_value);
			_verticalRightSliderGestureListener.gameObject.SetActive (p_value);
		}

		public override void SetDataContainerType (DataContainerType p_dataContainerType)
		{
			base.SetDataContainerType (p_dataContainerType);

			// Passed to every state, active or not, so a state has the right container type when
			// it is activated later.
			foreach (SandboxState stateInstance in _dictSandboxStates.Values) 
			{
				stateInstance.SetDataContainerType (p_dataContainerType);
			}
		}
	}
}
