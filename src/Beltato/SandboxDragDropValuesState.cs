/*
 * Runs a sandbox step in which the user opens value cards for one security of the main chart card
 * and drags values between them to build ratios that become chart axes. OpenValueCard shows a main
 * value card for a chosen business object. Dragging that card to the left slot opens a second card
 * in the right slot (OpenSecondValueCard). EnableBM, EnableEP and EnableAccrual then wire
 * draggables and drop locations, so a value dropped onto another forms a ratio, and that ratio
 * dropped onto an axis drop location re-sorts the main card through AxisDroppedInto. Both value
 * cards hang under BoundsTestCollider, which MoveCardsDown and MoveCardsUp slide off and back on
 * screen around axis drops, while shared fields hold the current draggables, label text and tween
 * services.
 */
using Beltato.Optimization.Render;
using System.Collections.Generic;
using UnityEngine;
using briraTix.Explore.Controls.DragDrop;
using System;
using Albeza;
using Albeza.TweenService;
using UnityEngine.UI;

namespace Beltato
{
	/// <summary>
	/// Exposes Enable/Disable pairs for the book-to-market, earnings-to-price and accrual tasks.
	/// Each Enable subscribes handlers on draggables and drop locations, and the matching Disable
	/// removes them, so an Enable called twice without its Disable subscribes the same handlers
	/// twice.
	/// </summary>
	public class SandboxDragDropValuesState : SandboxState
	{
		/// <summary>
		/// Raised at each stage of the tasks (activation, start, split, drops, finish) so a
		/// listener can drive hints; every raise is null-checked first.
		/// </summary>
		public event Action<SandboxDragDropValuesStateHintEventType> onHintEvent;
		/// <summary>
		/// Raised after a tap on the main card has closed the main value card and its close tween
		/// has finished.
		/// </summary>
		public event Action onFinishCloseMainValueCard;
		/// <summary>
		/// Raised at the very start of OpenSecondValueCard, before the card is created or animated;
		/// onFinishOpenSecondValueCard follows once the slide-in tween completes and colliders are
		/// re-enabled.
		/// </summary>
		public event Action onStartOpenSecondValueCard;
		public event Action onFinishOpenSecondValueCard;
		/// <summary>
		/// Raised after a tap has cancelled the open ratio task and the exit animation of both
		/// value cards has finished.
		/// </summary>
		public event Action onCancelCreationBookMarketOrErningsPrice;
		/// <summary>
		/// Selects which axis field AxisDroppedInto updates and which before/after callbacks it
		/// fires.
		/// </summary>
		private enum DataAxis
		{
			X_AXIS,
			Y_AXIS
		}
		/// <summary>
		/// Values sent through onHintEvent; the three SPLIT_ACCRUAL values match levels 1 to 3
		/// reported by the second card's onLevelOpenned.
		/// </summary>
		public enum SandboxDragDropValuesStateHintEventType
		{
			ACTIVATE_STATE,
			START_BOOK,
			START_EARNINGS,
			START_ACCRUAL,
			FINISH_BOOK,
			FINISH_EARNINGS,
			FINISH_ACCRUAL,
			SPLIT_EARNINGS,
			SPLIT_ACCRUAL1,
			SPLIT_ACCRUAL2,
			SPLIT_ACCRUAL3,
			DROP_BOOK_TO_MARKET,
			DROP_EARNINGS_TO_MARKET,
			DROP_BOOK_TO_AXIS,
			DROP_EARNINGS_TO_AXIS,
			DROP_ACCRUAL_TO_RATIO,
			DROP_ACCRUAL_TO_AXIS
		}
		//---------------------- TEMPORARY TRANSFORM VALUES TO BE PASSED AS CONFIG -----------------------------------

		private Vector2 _securityValueCardSize				= new Vector2( 11.2f,  7.9f  );
		/// <summary>
		/// The size and these min and max scaling vectors go unchanged into AInitialize of both
		/// value cards, so the two cards share one layout.
		/// </summary>
		private Vector2 _securityValueCardMinScaling		= new Vector2( -0.5f, -69f   );
		private Vector2 _securityValueCardMaxScaling		= new Vector2( 13.4f,  10.05f );

		/// <summary>
		/// Left slot, where the main value card ends after being dragged left and where the second
		/// card begins its slide; the drag handlers also use its x and y as the drag range.
		/// </summary>
		public static readonly Vector3 infoValueCardPosition				= new Vector3( -3.25f, -2.45f, -1f    );
		/// <summary>
		/// Right slot, where the second value card comes to rest; the cancel animation sends both
		/// cards to five times the slot y, -12.25, below the view.
		/// </summary>
		public static readonly Vector3 realmValueCardPosition				= new Vector3(  3.25f, -2.45f, -0.5f  );

		/// <summary>
		/// Progress of the value card group slide: 1 puts BoundsTestCollider at local y -2.45, and
		/// 0 puts it 6.5 lower at -8.95. Every slide tween starts from this value, so a reversed
		/// slide continues from where the last one stopped.
		/// </summary>
		private float _percentage01MoveValueCards = 1f;
		//-------------------------- MEMBER VARIABLES --------------------------
		public override event Action<bool> onActivateDeactivateLateralTriggers;

		/// <summary>
		/// Public callbacks fired by AxisDroppedInto around the re-sort of the main card;
		/// ClearEvents sets all five to null.
		/// </summary>
		public System.Action onDropIntoXAxis_BeforeSort;
		public System.Action onDropIntoXAxis_AfterSort;
		public System.Action onDropIntoYAxis_BeforeSort;
		public System.Action onDropIntoYAxis_AfterSort;
		public System.Action onFinishAxisTransition;

		/// <summary>
		/// Instantiated for both value cards; each instance must carry a SecurityValueCard
		/// component.
		/// </summary>
		[SerializeField] private GameObject							securityValueCardPrefab;
		/// <summary>
		/// Instantiated twice by SplitValueDisplayStart. Its first child must have a MeshRenderer,
		/// and OpenValueDisplayFinished also expects a Draggable on that child.
		/// </summary>
		[SerializeField] private GameObject							SchemeShapePrefab;
		[SerializeField] private GameObject							CoverArtPrefab;

		/// <summary>
		/// Axis drop targets, laid over the ruler bars by SetDropLocationsStartSize; each ratio
		/// draggable is given one of them as its drop location.
		/// </summary>
		[SerializeField] private DropLocation XAxisDropLocation;
		[SerializeField] private DropLocation YAxisDropLocation;

		/// <summary>
		/// Parent of both value cards and of reparented drag art. Moving it moves the whole card
		/// group, and its disabled collider still supplies the bounds that the ratio draggables
		/// test against.
		/// </summary>
		[SerializeField] private BoxCollider						BoundsTestCollider;

		/// <summary>
		/// Instantiated once per morph; only its first child is animated and destroyed.
		/// </summary>
		[SerializeField] private GameObject							MorphPrefab;

		[SerializeField] private Canvas DragLabelCanvas;
		/// <summary>
		/// Screen-space label that follows the dragged art: its position comes from
		/// WorldToScreenPoint, and CanvasLabelText holds the text built by GenerateDragLabel.
		/// </summary>
		[SerializeField] private Transform CanvasLabelTransform;
		[SerializeField] private Text CanvasLabelText;

		/// <summary>
		/// True while CancelAttemptToFixedDragValueCard rewinds the main card; the trackpad handler
		/// then leaves the rewind tween running instead of cancelling it.
		/// </summary>
		private bool infoValueCardIsRewindingAnimation		= false;

		/// <summary>
		/// Fetched from the owning view on activation. Ratio displays and labels read its ANALYSIS
		/// entry, so that entry must be present.
		/// </summary>
		private Dictionary<TimePeriodType, TimePeriodVO>			_timePeriodsDictionary;
		/// <summary>
		/// After the drag, the main card sits in the info slot and the second card in the realm
		/// slot. Each is created once and then kept, and the later task steps expect both to exist.
		/// </summary>
		private SecurityValueCard									_mainSecurityValueCard;
		private SecurityValueCard									_secondSecurityValueCard;
		/// <summary>
		/// World point where the current drag began, with z forced to -1; the update phase
		/// subtracts its x from the pointer x, so the card moves by the drag delta.
		/// </summary>
		private Vector3												_startDragPosition;

		/// <summary>
		/// Market-cap draggable on the main card, set once book or earnings lands on market.
		/// DisableBM clears it to null, while DisableEP keeps it and only turns its dragging off.
		/// </summary>
		private Draggable											_draggableMarket;
		private DropLocation										_dropLocationMarket;

		/// <summary>
		/// Lower limit, in world units, on the label's vertical offset above the dragged art.
		/// </summary>
		private static readonly float							_dragLabelMinYOffset	= 0.5f;

		private Draggable											_draggableBook;
		/// <summary>
		/// Draggable piece cut from the split earnings shape by OpenValueDisplayFinished.
		/// </summary>
		private Draggable											_thirdDraggable;
		/// <summary>
		/// Accrual and total-assets pieces of the second card, wired when its third level opens.
		/// </summary>
		private Draggable											_accrualDraggable;
		private DropLocation										_dropLocationTotalAssets;
		private Draggable											_draggableTotalAssets;

		/// <summary>
		/// Business object whose data both value cards copy; OpenValueCard sets it and
		/// OpenSecondValueCard reads it again.
		/// </summary>
		private BusinessObject										_currentSelectedBusinessObject;

		/// <summary>
		/// Art currently being dragged. It is reparented under BoundsTestCollider so it moves with
		/// the cards and is destroyed along with them, and it is the start point of the morph.
		/// </summary>
		private Transform											ArtInstanceTransform;
		/// <summary>
		/// GameObjects created for the earnings split; SplitValueDisplayCleanup destroys them all
		/// together.
		/// </summary>
		private List<GameObject>									_objectsToBeCleanedUpWhenSwitchingTasks = new List<GameObject>();
		private List<GameObject>									_generatedShapes;

		/// <summary>
		/// Durations in seconds for the split pieces pulling apart and for the morph of a dropped
		/// value into its ratio box.
		/// </summary>
		private static readonly float							_shapeExtendTimeSeconds = 0.3f;
		private static readonly float							_morphTimeSeconds		= 0.75f;
	
		private SandboxView _owningSandboxView;

		/// <summary>
		/// Axis value types sent to the main card. They are reset to RETURN and RISK on every
		/// activation and replaced by AxisDroppedInto.
		/// </summary>
		private Card.AxisValueType									YaxisValueType			= Card.AxisValueType.RETURN;
		private Card.AxisValueType									XaxisValueType			= Card.AxisValueType.RISK;
	
		/// <summary>
		/// Parts of the drag label: name and value of the dragged item, and name of the hovered
		/// drop target.
		/// </summary>
		private string												_draggingName;
		private string												_draggingValue;
		private string												_dropName;

		/// <summary>
		/// World offset from the dragged art to the label, computed at drag start by
		/// DragLabelStart.
		/// </summary>
		private Vector3 _DraggingOffset;
	
		private Vector3 _valueMainCardStartPosition;

		/// <summary>
		/// Supplied on activation; provides the bar renderers used to size the axis drop locations.
		/// </summary>
		private Rulers _rulers;

		/// <summary>
		/// Separate tween services let each animation be cancelled on its own.
		/// _moveValueCardsTweenService is shared by the slide down, the slide up and the
		/// deactivation slide.
		/// </summary>
		private Albeza.TweenService.ITweenService _moveValueCardsTweenService;
		private Albeza.TweenService.ITweenService _showValueMainCardTweenService;
		private Albeza.TweenService.ITweenService _showSecondValueCardTweenService;
		private Albeza.TweenService.ITweenService _dragValueMainCardTweenService;
		private Albeza.TweenService.ITweenService _cancelAnimationTweenService;
			
		//-------------------------- METHODS --------------------------
		public override void AInitialize(params object[] p_args)
		{
			// Created before base initialisation; DeactivateState and the animation methods expect
			// all five services to exist.
			_moveValueCardsTweenService			= RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_showValueMainCardTweenService		= RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_showSecondValueCardTweenService	= RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_dragValueMainCardTweenService		= RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			_cancelAnimationTweenService		= RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			base.AInitialize();
			// p_args[0] must be the owning SandboxView, which later supplies the time periods
			// dictionary.
			_owningSandboxView = (SandboxView)p_args[0];
			// Only the collider is switched off; the object stays active as the parent of the
			// value cards.
			BoundsTestCollider.GetComponent<BoxCollider>().enabled	= false;
		}

		public override void ActivateState(Card p_mainCard, BackendBusinessObjectData p_backendBusinessObjectData, TimePeriodType p_timePeriodType, Dictionary<TimePeriodType, TimePeriodVO> p_dictTimePeriodType, params object[] p_args)
		{
			_mainCard = null;

			// p_args[0] must be the Rulers instance, which SetDropLocationsStartSize needs below;
			// the extra args are not forwarded to the base.
			_rulers = (Rulers)p_args[0];
			base.ActivateState(p_mainCard, p_backendBusinessObjectData, p_timePeriodType, p_dictTimePeriodType);

			_timePeriodsDictionary = _owningSandboxView.GetTimePeriodsDictionary();

			EnableMainCardInputEvents	(true, false);
			// Each activation starts from RETURN on Y and RISK on X, discarding axes chosen in an
			// earlier run.
			YaxisValueType				= Card.AxisValueType.RETURN;
			XaxisValueType				= Card.AxisValueType.RISK;

			SetDropLocationsStartSize();

			// Lateral triggers stay off for the whole time this state is active.
			if (onActivateDeactivateLateralTriggers != null)
			{
				onActivateDeactivateLateralTriggers(false);
			}
		}

		/// <summary>
		/// Lays each axis drop location over a ruler bar by copying the bar's rotation and position
		/// and scaling x and y to the renderer's world bounds. The X location takes the renderer
		/// from GetHorizontalBlackBarRenderer and the Y location the one from
		/// GetVerticalBlackBarRenderer. Because bounds are axis-aligned, a bar spanning 17.8 by 0.4
		/// units gives a localScale of (17.8, 0.4, 1).
		/// </summary>
		private void SetDropLocationsStartSize()
		{
			Renderer verticalBlackBarRenderer = _rulers.GetHorizontalBlackBarRenderer();
			Renderer horizontalBlackBarRenderer = _rulers.GetVerticalBlackBarRenderer();

			XAxisDropLocation.transform.rotation	= verticalBlackBarRenderer.transform.rotation;
			Transform tempParent					= verticalBlackBarRenderer.transform.parent;
			XAxisDropLocation.transform.position	= verticalBlackBarRenderer.transform.position;
			XAxisDropLocation.transform.localScale	= new Vector3(verticalBlackBarRenderer.bounds.size.x, verticalBlackBarRenderer.bounds.size.y, 1f);
	
			YAxisDropLocation.transform.rotation	= horizontalBlackBarRenderer.transform.rotation;
			tempParent								= horizontalBlackBarRenderer.transform.parent;
			YAxisDropLocation.transform.position	= horizontalBlackBarRenderer.transform.position;
			YAxisDropLocation.transform.localScale	= new Vector3(horizontalBlackBarRenderer.bounds.size.x, horizontalBlackBarRenderer.bounds.size.y, 1f);
		}

		///////////////////////////////////////////
		// UI EVENT HANDLERS
		///////////////////////////////////////////
		public override void HandleTapOnMainCard(TapGesture p_tapGesture)
		{
			// The second card takes precedence. With both cards open, a tap cancels the ratio task
			// and sends both cards away; with only the main card open, the tap closes it back into
			// the chart.
			if (_secondSecurityValueCard != null)
			{
				EnableMainCardInputEvents(false, true);
				// The callback restores input and the main card's business object colliders once
				// the cards are gone, then notifies listeners.
				CancelEarningsPriceOrBookMarket(() => 
				{ 
					EnableMainCardInputEvents(true, false);
					_mainCard.SetBusinessObjectCollidersEnabled(true);
					if (onCancelCreationBookMarketOrErningsPrice != null)
					{
						onCancelCreationBookMarketOrErningsPrice();
					}
				});
			}
			else if (_mainSecurityValueCard != null)
			{
				EnableMainCardInputEvents(false, true);
				// The close callback restores input and colliders, shows the analysed security on
				// the main card again and raises onFinishCloseMainValueCard.
				CloseValueCard(() => 
				{ 
					EnableMainCardInputEvents(true, false);
					_mainCard.SetBusinessObjectCollidersEnabled(true);
					ActivateDeactivateAllMainCardSecurities(true);
					if (onFinishCloseMainValueCard != null)
					{
						onFinishCloseMainValueCard();
					}
				});
			}
		}

		/// <summary>
		/// Looks up each serialized entry on the main card by type and unique ID, then reactivates
		/// it at unit scale; every entry must match an object on the main card.
		/// </summary>
		private void FindAndReactivateRespectiveBusinessObjects(List<BusinessObjectSerializedData> p_listBusinessObjectInstances)
		{
			for (int i = 0; i < p_listBusinessObjectInstances.Count; i++)
			{
				BusinessObject tBusinessObject = _mainCard.GetBusinessObjectByUniqueID(p_listBusinessObjectInstances[i].businessObjectType, p_listBusinessObjectInstances[i].GetUniqueID());
				tBusinessObject.gameObject.SetActive(true);
				tBusinessObject.transform.localScale = Vector3.one;
			}
		}

		///////////////////////////////////////////
		// TRACKPAD DRAG
		///////////////////////////////////////////
		public override void HandleTrackpadDragGesture(DragInfo p_drag)
		{
			// Gestures without a target transform are ignored entirely, including by the base
			// handler.
			if (p_drag.target.transform == null)
				return;
	
			// Forwards the drag to each known draggable whose transform is the gesture target. The
			// checks are independent, so every matching draggable receives it, and the base
			// handler runs afterwards for any targeted gesture.
			if (_draggableMarket != null && p_drag.target.transform == _draggableMarket.transform)
			   _draggableMarket.HandleTrackpadDragPhases(p_drag);

			if (_draggableBook != null && p_drag.target.transform == _draggableBook.transform)
			   _draggableBook.HandleTrackpadDragPhases(p_drag);

			if (_thirdDraggable != null && p_drag.target.transform == _thirdDraggable.transform)
			   _thirdDraggable.HandleTrackpadDragPhases(p_drag);

			if (_draggableTotalAssets != null && p_drag.target.transform == _draggableTotalAssets.transform)
			   _draggableTotalAssets.HandleTrackpadDragPhases(p_drag);

			if (_accrualDraggable != null && p_drag.target.transform == _accrualDraggable.transform)
			   _accrualDraggable.HandleTrackpadDragPhases(p_drag);

			base.HandleTrackpadDragGesture(p_drag);
		}

		///////////////////////////////////////////
		// DEACTIVATE STATE
		///////////////////////////////////////////
		public override void DeactivateState(Action<object[]> p_callbackFinish)
		{
			// Clears the axis callbacks and drop-location handlers first, so no drop can reach the
			// state while it is leaving.
			ClearEvents();

			// Stops any open, slide-in or drag-rewind tween so it cannot move a card during the
			// slide out.
			_dragValueMainCardTweenService.CancelTween();
			_showValueMainCardTweenService.CancelTween();
			_showSecondValueCardTweenService.CancelTween();

			// The tween closure writes y into this copied local position, keeping x and z as they
			// were when deactivation began.
			Vector3 tempBoundsTestColliderLocalPos	= BoundsTestCollider.transform.localPosition;
			EnableMainCardInputEvents	(false, false);
			// Slides the card group from its current progress to 0 over 0.3 s using y = (1 - p) *
			// -6.5 - 2.45: p = 1 gives -2.45, p = 0.5 gives -5.7 and p = 0 gives -8.95. On
			// completion the analysed security is shown on the main card again and the value cards
			// are destroyed.
			_moveValueCardsTweenService.StartNewTween(_percentage01MoveValueCards, 0f, 
													0.3f, 
													EaseType.LINEAR, 
													(p_value) => 
													{ 
														_percentage01MoveValueCards			= p_value;
														tempBoundsTestColliderLocalPos.y	= ((1 - p_value) * -6.5f) - 2.45f;
														BoundsTestCollider.transform.localPosition = tempBoundsTestColliderLocalPos;
													}, 
													() => 
													{ 
														ActivateDeactivateAllMainCardSecurities(true);
														DestroyAllBoundsTestColliderChildren();
													}, 
													TweenLoopType.NONE, 
													Albeza.UpdateTimeType.UPDATE);

			// The base deactivation starts right away and does not wait for the slide to finish.
			base.DeactivateState(p_callbackFinish);
		}

		/// <summary>
		/// Shows or hides the main card's copies of the security analysed in the main value card:
		/// its shape, its symbol text and the first child of its graphic complement. The main value
		/// card must exist, and each matching security is cast to Equity.
		/// </summary>
		private void ActivateDeactivateAllMainCardSecurities(bool p_value)
		{
			List<Security> allMainSecuritiesInCard = _mainCard.GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY);
			for (int i = 0; i < allMainSecuritiesInCard.Count; i++)
			{
				// Both sides are cast to object, so this is a reference comparison: only the very
				// same VO instance matches, not an equal copy.
				if ((object)(EquityVO)allMainSecuritiesInCard[i].GetSecurityVO() == (object)_mainSecurityValueCard.GetAnalysedSecurity().GetSecurityVO())
				{
					allMainSecuritiesInCard[i].shapeRenderer.gameObject.SetActive(p_value);
					allMainSecuritiesInCard[i].symbolText.gameObject.SetActive(p_value);
					if (((Equity)allMainSecuritiesInCard[i]).CurrentGraphicComplement != null && ((Equity)allMainSecuritiesInCard[i]).CurrentGraphicComplement.transform.GetChild(0) != null)
					{
						((Equity)allMainSecuritiesInCard[i]).CurrentGraphicComplement.transform.GetChild(0).gameObject.SetActive(p_value);
					}
				}
			}
		}

		/// <summary>
		/// Destroys every child of BoundsTestCollider, which covers both value cards and any
		/// reparented drag art. Object.Destroy takes effect after the current frame, so childCount
		/// and the child indices stay stable while the loop runs.
		/// </summary>
		private void DestroyAllBoundsTestColliderChildren()
		{
			for (int i = 0; i < BoundsTestCollider.transform.childCount; i++)
			{
				GameObject.Destroy(BoundsTestCollider.transform.GetChild(i).gameObject);
			}
		}

		///////////////////////////////////////////
		// VALUE CARDS UI RESPONSE TO USER INPUT
		///////////////////////////////////////////
		private void CancelEarningsPriceOrBookMarket(Action p_callbackFinish = null)
		{
			// Clears every ratio box on the main card before the cards animate away.
			_mainCard.ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.NONE, true, _timePeriodsDictionary[TimePeriodType.ANALYSIS]);
			
			// After the exit tween, the state drops its axis callbacks, restores input, shows the
			// analysed security again and destroys the cards, then runs the caller's callback.
			StartCancelEarningsPriceOrBookMarketAnimation(() => 
			{ 
				ClearEvents();
				EnableMainCardInputEvents(true, true);
				ActivateDeactivateAllMainCardSecurities(true);
				DestroyAllBoundsTestColliderChildren();
				if (p_callbackFinish != null)
				{
					p_callbackFinish();
				}
			});
		}

		/// <summary>
		/// Fits the main card and rulers to the camera view. With orthographic size 5 on a 16:9
		/// screen, the view is 17.78 by 10 units and the margin is 1. The vertical bar then gets
		/// length 8, and the card becomes 17.78 wide and 8 minus the GetRulersLength value tall,
		/// centred half that value above the origin. Ruler bars are placed from the card's
		/// background edges, which are read after the card size and position are set.
		/// </summary>
		private void CalculateCardAndRulersScaleAndPosition()
		{
			AlbezaDebug.Log(DebugTagType.FRONTVIEW, "CalculateCardAndRulersScaleAndPosition");
			// Twice the orthographic size times the screen aspect gives the visible world width.
			float cameraSingleWith		= Camera.main.orthographicSize * ((float)CameraManager.instance.screenWidth / (float)CameraManager.instance.screenHeight)*2;
			float cameraSingleHeight	= Camera.main.orthographicSize * 2;
			float percentApartFromCard	= cameraSingleHeight * 0.1f;
			float rulerLength			= _rulers.GetRulersLength();
			float cardSizeWidthFloat    = cameraSingleHeight - (percentApartFromCard * 2);
			float cardSizeXScene        = cameraSingleWith;
			float cardSizeHeightFloat   = cameraSingleHeight - (percentApartFromCard * 2)- rulerLength;										//cardHeightFloat = cameraSingleHeight - (distancia da borda * 2) - tamanho do ruler
			Vector3 rulersHorizontalSize= new Vector3(cameraSingleWith, rulerLength, 1);						//cameraSingleWith pois o card deve ser do tamanho da tela.
			Vector3 rulersVerticalSize	= new Vector3(rulerLength, cardSizeWidthFloat, 1);
			Vector2 cardSize			= new Vector2(cardSizeXScene, cardSizeHeightFloat);
			Vector3 cardPosition		= new Vector3(0f, rulerLength / 2, 0);													//meio do card, levando em consideração que a o pivot dele é no centro
			_mainCard.SetOriginalCardSize(cardSize);                                           
			_mainCard.SetOriginalCardPosition(cardPosition);                                    
			float rulerPositionYHorizontal = _mainCard.GetBackgroundMinYAndMaxY().x - (rulerLength / 2); //retirada de meio do tamanho do ruler para compensar metade do ruler fora do background
			float rulerPositionYVertical   = _mainCard.GetBackgroundMinXAndMaxX().x - (rulerLength / 2);
			Vector3 rulerHorizontalPosition= new Vector3(0f, rulerPositionYHorizontal, 0f);
			Vector3 rulerVerticalPosition	= new Vector3(rulerPositionYVertical, 0f, 0f);
			_rulers.SetHorizontalBarScaleAndPosition(rulersHorizontalSize, rulerHorizontalPosition);
			_rulers.SetVerticalBarScaleAndPosition	(rulersVerticalSize, rulerVerticalPosition);

			// The rulers follow the card's background bottom edge and the card transform's x and
			// y.
			_rulers.SetRulersHorizontalPositionY(_mainCard.GetBackgroundMinYAndMaxY().x);
			_rulers.SetVerticalRulersOffsetX(_mainCard.transform.position.x);
			_rulers.SetVerticalRulersOffsetY(_mainCard.transform.position.y);
		}

		///////////////////////////////////////////
		// VALUE CARDS UI RESPONSE TO USER INPUT
		///////////////////////////////////////////
		public void OpenValueCard(BusinessObject p_selectedBusinessObject, Action p_callbackFinish = null)
		{
			_currentSelectedBusinessObject = p_selectedBusinessObject;

			// Swaps the entry hint for the swipe hint on the info card.
			HintManager.instance.HideTargetHint("SANDBOX_ENTER_ANALISE_DATA", HintManager.HintTransitionType.NONE);
			HintManager.instance.ShowNewRectangleHintAtScreenPosition("SWIPE_INFOCARD", false, 660.0f, Vector3.zero, new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true) { useOldLogicPosition = true});

			// Puts the card group in the up position, y -2.45, wherever an earlier slide left it.
			BoundsTestCollider.transform.localPosition	= new Vector3(0f, -2.45f, -1f);
			List<Equity> securities;
			BusinessObjectSerializedData boData;
			// The main value card is instantiated once, starting at the selected object's x and y,
			// and is reused on later opens; a reused card starts its animation from wherever it
			// was left.
			if (_mainSecurityValueCard == null)
			{
				GameObject tempCardGO		= GameObject.Instantiate(securityValueCardPrefab);
				tempCardGO.transform.position = new Vector3(_currentSelectedBusinessObject.transform.position.x, _currentSelectedBusinessObject.transform.position.y, -1);
				tempCardGO.transform.parent = BoundsTestCollider.transform;
				_mainSecurityValueCard		= tempCardGO.GetComponent<SecurityValueCard>();
				_mainSecurityValueCard.SetTimePeriodsDictionary(_timePeriodsDictionary);
				_mainSecurityValueCard.AInitialize(Card.CardBackgroundType.INFO, Card.BusinessObjectTextsShowType.HIDDEN, Card.DateShowType.HIDDEN, Card.DateSizeType.NONE, false, false, false, _securityValueCardSize, _securityValueCardMinScaling, _securityValueCardMaxScaling, _mainCard.GetTimePeriodData(), _mainCard.GetCardCurrentStepInPeriod());
			}

			// Kept transparent and inactive while its contents are rebuilt, so the rebuild is
			// never visible.
			_mainSecurityValueCard.SetAlpha(0f);
			_mainSecurityValueCard.gameObject.SetActive(false);
			securities	= _mainSecurityValueCard.GetBusinessObjectListByType<Equity>(BusinessObject.BusinessObjectType.SECURITY);
			// Every security already on the card is switched to the rectangle shape for the card's
			// current step.
			for (int i = 0; i < securities.Count; i++)
			{
				securities[i].ChangeShapeByStep(_mainSecurityValueCard.GetCardCurrentStepInPeriod(), Equity.EquityShapeType.RECTANGLE);
			}
			boData = _currentSelectedBusinessObject.GetBusinessObjectData();
			// Adds a copy of the selected object's data as the analysed security and scales its
			// display object to 0.
			var _mainAnalysedSecurity = _mainSecurityValueCard.AddBusinessObject(boData.businessObjectType, DataContainerType.VALUE_OBJECT, boData) as Security;
			_mainSecurityValueCard.SetAnalysedSecurity(_mainAnalysedSecurity);
			_mainSecurityValueCard.ScaleAnalysedSecurityObject(0.0f);

			EnableMainCardInputEvents(true, true);
			// The main card's business object colliders are off while the value card is open; the
			// close and cancel paths turn them back on.
			_mainCard.SetBusinessObjectCollidersEnabled(false);

			// After the 1 s open tween, the analysed security's colliders are disabled and the
			// card starts listening for drags; dragging it to the left slot then opens the second
			// card.
			StartOpenValueCardAnimation(() => 
			{
				_mainSecurityValueCard.gameObject.SetActive(true);
				SetRecursiveColliderEnabled(_mainAnalysedSecurity, false);

				_mainSecurityValueCard.onDrag += HandleFixedDragMainValueCard;
				if (p_callbackFinish != null)
				{
					p_callbackFinish();
				}
			});
		}

		/// <summary>
		/// Starts the close tween and swaps the swipe hint back to the entry hint without waiting
		/// for the tween to end.
		/// </summary>
		public void CloseValueCard(Action p_callbackFinish)
		{
			StartCloseValueCardAnimation(p_callbackFinish);

			HintManager.instance.HideTargetHint("SWIPE_INFOCARD", HintManager.HintTransitionType.NONE);
			HintManager.instance.ShowNewRectangleHintAtScreenPosition("SANDBOX_ENTER_ANALISE_DATA", false, 450.0f, Vector3.zero, new HintOptions(HintManager.PivotType.CENTER, HintManager.ColorType.YELLOW, HintManager.TextAlignmentType.CENTER, true) { useOldLogicPosition = true});
		}

		/// <summary>
		/// Shows the second value card and slides it from the left slot to the right slot; by this
		/// point the main card is expected to sit in the left slot.
		/// </summary>
		public void OpenSecondValueCard()
		{
			HintManager.instance.HideTargetHint("SWIPE_INFOCARD", HintManager.HintTransitionType.NONE);
			HintManager.instance.HideTargetHint("DRAG_BOOK_TO_MARKET", HintManager.HintTransitionType.NONE);

			if (onStartOpenSecondValueCard != null)
			{
				onStartOpenSecondValueCard();
			}

			BoundsTestCollider.transform.localPosition	= new Vector3(0f, -2.45f, -1f);
			// Created once. The axis drop locations are initialised here, and the card copies the
			// selected object's data as its analysed security. It starts inactive at the left slot
			// with z -0.5, while the main card stays at z -1.
			if (_secondSecurityValueCard == null)
			{
				YAxisDropLocation.AInitialize();
				XAxisDropLocation.AInitialize();

				GameObject tempCardGO			= GameObject.Instantiate(securityValueCardPrefab);
				tempCardGO.transform.position	= new Vector3(infoValueCardPosition.x, infoValueCardPosition.y, -0.5f);
				tempCardGO.transform.parent		= BoundsTestCollider.transform;
				_secondSecurityValueCard		= tempCardGO.GetComponent<SecurityValueCard>();
				_secondSecurityValueCard.SetTimePeriodsDictionary(_timePeriodsDictionary);
				_secondSecurityValueCard.AInitialize(Card.CardBackgroundType.REALM, Card.BusinessObjectTextsShowType.HIDDEN, Card.DateShowType.HIDDEN, Card.DateSizeType.NONE, false, false, false, _securityValueCardSize, _securityValueCardMinScaling, _securityValueCardMaxScaling, _mainCard.GetTimePeriodData(), _mainCard.GetCardCurrentStepInPeriod());
				_secondSecurityValueCard.gameObject.SetActive(false);

				BusinessObjectSerializedData boData	= _currentSelectedBusinessObject.GetBusinessObjectData();
				BusinessObject secondAnalysedSecurity	= _secondSecurityValueCard.AddBusinessObject(boData.businessObjectType, DataContainerType.VALUE_OBJECT, boData);
				_secondSecurityValueCard.SetAnalysedSecurity((Security)secondAnalysedSecurity);
				_secondSecurityValueCard.ScaleAnalysedSecurityObject(0.0f);
			}

			_secondSecurityValueCard.gameObject.SetActive(true);

			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.ACTIVATE_STATE); }

			EnableMainCardInputEvents(true, true);
			// Marks the card group as up, so a later slide down starts from the top.
			_percentage01MoveValueCards = 1f;

			// When the slide-in ends, the main value card's analysed security gets its child
			// colliders back but not its own collider, and the main card's object colliders are
			// turned on again.
			StartOpenSecondValueCardAnimation(() => 
			{
				SetRecursiveColliderEnabled(_mainSecurityValueCard.GetAnalysedSecurity(), true);
				_mainSecurityValueCard.GetAnalysedSecurity().SetColliderEnabled(false);
				_mainCard.SetBusinessObjectCollidersEnabled(true);
				if (onFinishOpenSecondValueCard != null)
				{
					onFinishOpenSecondValueCard();
				}
			});
		}

		//Used for while we wait a response for when the mouse drag will be removed
		private void HandleFixedTrackpadDragMainValueCard(DragInfo p_dragInfo)
		{
			// Any rewind in progress stops as soon as a new drag event arrives.
			_dragValueMainCardTweenService.CancelTween();

			switch (p_dragInfo.phase)
			{
				case GesturePhaseType.BEGIN:
					// World position of the first touch, pinned to z -1.
					_startDragPosition = Camera.main.ScreenToWorldPoint(new Vector3(p_dragInfo.currentScreenPosition.x, p_dragInfo.currentScreenPosition.y, 0));
					_startDragPosition = new Vector3(_startDragPosition.x, _startDragPosition.y, -1);
					break;

				case GesturePhaseType.UPDATE:
					Vector3 fixedBackgroundPosition	= new Vector3(0f, 0f, -1f);
					Vector3 infoValueCardPosition	= new Vector3(SandboxDragDropValuesState.infoValueCardPosition.x, SandboxDragDropValuesState.infoValueCardPosition.y, -1);
	
					// Subtracting the origin leaves the start point itself, so the card's x
					// becomes the pointer's travel since the start; since the card starts at x 0,
					// it tracks the pointer.
					Vector3 fixedDragPos			= _startDragPosition - fixedBackgroundPosition;
					float newPositionX				= Camera.main.ScreenToWorldPoint(new Vector3(p_dragInfo.currentScreenPosition.x, p_dragInfo.currentScreenPosition.y, 0)).x - fixedDragPos.x;
					// Clamped to [-3.25, 0]. percentage = 1 - (-3.25 - x) / -3.25 simplifies to -x
					// / 3.25, and y = -2.45 * percentage, so the card moves on a straight line
					// from (0, 0) to the left slot. For example, x = -1.625 gives percentage 0.5
					// and y -1.225.
					newPositionX					= Mathf.Clamp(newPositionX, SandboxDragDropValuesState.infoValueCardPosition.x, 0);
					float width						= infoValueCardPosition.x;
					float height					= infoValueCardPosition.y;
					float xPosToAdjust				= infoValueCardPosition.x - newPositionX;
					float percentage				= 1f - (xPosToAdjust / width);
					float heightToAdjustPerPercent	= height * percentage;

					_mainSecurityValueCard.transform.position	= new Vector3(newPositionX, heightToAdjustPerPercent, -1);

					// percentage reaches exactly 1 only when the clamp pins x to -3.25. The card
					// then snaps to the slot, stops listening for drags and opens the second card.
					if (percentage == 1)
					{
						_mainSecurityValueCard.onDrag -= HandleFixedDragMainValueCard;
						_mainSecurityValueCard.transform.position	= infoValueCardPosition;
						OpenSecondValueCard();
					}
					break;

				// Releasing before the slot is reached rewinds the card to the centre.
				case GesturePhaseType.FINISH:
					CancelAttemptToFixedDragValueCard();
					break;
			}
		}

		/// <summary>
		/// Handles the drag events the main value card raises once OpenValueCard has subscribed
		/// this method; it uses the same path, clamp and snap as the trackpad variant above.
		/// </summary>
		private void HandleFixedDragMainValueCard(DragGesture p_dragGesture)
		{
			_dragValueMainCardTweenService.CancelTween();

			switch (p_dragGesture.Phase)
			{
				case ContinuousGesturePhase.Started:
					_startDragPosition = Camera.main.ScreenToWorldPoint(new Vector3(p_dragGesture.Position.x, p_dragGesture.Position.y, 0));
					_startDragPosition = new Vector3(_startDragPosition.x, _startDragPosition.y, -1);
					break;

				case ContinuousGesturePhase.Updated:
					Vector3 fixedBackgroundPosition	= new Vector3(0f, 0f, -1f);
					Vector3 infoValueCardPosition	= new Vector3(SandboxDragDropValuesState.infoValueCardPosition.x, SandboxDragDropValuesState.infoValueCardPosition.y, -1);
	
					Vector3 fixedDragPos			= _startDragPosition - fixedBackgroundPosition;
					float newPositionX				= Camera.main.ScreenToWorldPoint(new Vector3(p_dragGesture.Position.x, p_dragGesture.Position.y, 0)).x - fixedDragPos.x;
					newPositionX					= Mathf.Clamp(newPositionX, SandboxDragDropValuesState.infoValueCardPosition.x, 0);
					float width						= infoValueCardPosition.x;
					float height					= infoValueCardPosition.y;
					float xPosToAdjust				= infoValueCardPosition.x - newPositionX;
					float percentage				= 1f - (xPosToAdjust / width);
					float heightToAdjustPerPercent	= height * percentage;

					_mainSecurityValueCard.transform.position	= new Vector3(newPositionX, heightToAdjustPerPercent, -1);

					if (percentage == 1)
					{
						_mainSecurityValueCard.onDrag -= HandleFixedDragMainValueCard;
						_mainSecurityValueCard.transform.position	= infoValueCardPosition;
						OpenSecondValueCard();
					}
					break;

				case ContinuousGesturePhase.Ended:
					CancelAttemptToFixedDragValueCard();
					break;
			}
		}

		/// <summary>
		/// This trackpad variant leaves a running rewind alone: while
		/// infoValueCardIsRewindingAnimation is true, the tween is not cancelled. On reaching the
		/// slot it opens the second card without snapping the main card's position.
		/// </summary>
		private void HandleFixedDragMainValueCardTrackpad(DragInfo p_dragInfo)
		{
			if (!infoValueCardIsRewindingAnimation)
			{
				_dragValueMainCardTweenService.CancelTween();
			}

			switch (p_dragInfo.phase)
			{
				case GesturePhaseType.BEGIN:
					_startDragPosition = Camera.main.ScreenToWorldPoint(new Vector3(p_dragInfo.currentScreenPosition.x, p_dragInfo.currentScreenPosition.y, 0));
					_startDragPosition = new Vector3(_startDragPosition.x, _startDragPosition.y, -1);
					break;

				case GesturePhaseType.UPDATE:
					Vector3 fixedBackgroundPosition				= new Vector3(0f, 0f, -1f);
					Vector3 infoValueCardPosition = new Vector3(SandboxDragDropValuesState.infoValueCardPosition.x, SandboxDragDropValuesState.infoValueCardPosition.y, -1);
					Vector3 fixedDragPos						= _startDragPosition - fixedBackgroundPosition;
					float newPositionX							= Camera.main.ScreenToWorldPoint(new Vector3(p_dragInfo.currentScreenPosition.x, p_dragInfo.currentScreenPosition.y, 0)).x - fixedDragPos.x;
					newPositionX								= Mathf.Clamp(newPositionX, SandboxDragDropValuesState.infoValueCardPosition.x, 0);
					float width		= infoValueCardPosition.x;
					float height	= infoValueCardPosition.y;
					float xPosToAdjust								= infoValueCardPosition.x - newPositionX;
					float percentage								= 1f - ((xPosToAdjust) / width);
					float heightToAdjustPerPercent					= height * percentage;
					_mainSecurityValueCard.transform.position		= new Vector3(newPositionX, heightToAdjustPerPercent, -1);

					if (percentage == 1)
					{
						_mainSecurityValueCard.onDrag -= HandleFixedDragMainValueCard;
						OpenSecondValueCard();
					}
					break;

				case GesturePhaseType.FINISH:
					CancelAttemptToFixedDragValueCard();
					break;
			}
		}

		/// <summary>
		/// Tweens the main card back to (0, 0, -1) at 3 units per second with a QUAD_OUT ease. For
		/// example, a release at (-1.625, -1.225) is about 2.03 from the centre, so the rewind
		/// lasts about 0.68 s; the update skips the move if the card no longer exists.
		/// </summary>
		private void CancelAttemptToFixedDragValueCard()
		{
			infoValueCardIsRewindingAnimation = true;
			Vector3 startPos	= _mainSecurityValueCard.transform.position;
			Vector3 endPos		= new Vector3(0f, 0f, -1);
			float dist			= Vector3.Distance(startPos, endPos);
			float duration		= dist / 3f;

			_dragValueMainCardTweenService.StartNewTween(startPos, endPos, duration, EaseType.QUAD_OUT, 
														(p_value) => 
														{
															if (_mainSecurityValueCard != null)
															{
																_mainSecurityValueCard.transform.position = p_value;
															}
														}, 
														() => 
														{ 
															infoValueCardIsRewindingAnimation = false;
														});
		}

		/// <summary>
		/// Does nothing, not even calling p_callbackFinish, when there is no main value card.
		/// </summary>
		private void StartOpenValueCardAnimation(Action p_callbackFinish)
		{
			if (_mainSecurityValueCard == null)
			{
				return;
			}
			_mainSecurityValueCard.gameObject.SetActive(true);

			Vector3 startMainValueCardPosition = _mainSecurityValueCard.transform.position;
			// Over 1 s, p goes from 0 to 1: the position lerps from the start point to (0, 0, -1),
			// alpha rises to 1 and scale to 0.75, so at p = 0.5 the card is at scale 0.375.
			_showValueMainCardTweenService.StartNewTween(0f, 1f, 1f, 
															EaseType.CUBIC_OUT, 
															(p_value) =>
															{
																Vector3 tempPosition			= (new Vector3(0f, 0f, -1) * p_value) + (startMainValueCardPosition * (1 - p_value));
																_mainSecurityValueCard.transform.position = new Vector3(tempPosition.x, tempPosition.y, -1);
																_mainSecurityValueCard.SetAlpha(p_value);

																float scale = 0.75f * p_value;
																_mainSecurityValueCard.transform.localScale = new Vector3(scale, scale, scale);
															}, 
															() => {if (p_callbackFinish != null) { p_callbackFinish(); } }, 
															TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);
		}

		/// <summary>
		/// Hides every hint the three tasks can show, stops the open tweens, then tweens both value
		/// cards from where they are to five times their slot y, -12.25, over 0.5 s. Both cards
		/// must exist, because their start positions are read before the tween begins.
		/// </summary>
		private void StartCancelEarningsPriceOrBookMarketAnimation(Action p_callbackFinish)
		{
			Debug.Log("StartCancelEarningsPriceOrBookMarketAnimation");

			HintManager.instance.HideTargetHint("DRAG_BOOK_TO_MARKET", HintManager.HintTransitionType.NONE);
			HintManager.instance.HideTargetHint("SPLIT_EARNINGS", HintManager.HintTransitionType.NONE);
			HintManager.instance.HideTargetHint("DRAG_EARNINGS_TO_MARKET", HintManager.HintTransitionType.NONE);
			HintManager.instance.HideTargetHint("DROP_EARNINGS_TO_AXIS", HintManager.HintTransitionType.NONE);
			HintManager.instance.HideTargetHint("SPLIT_TA_TL", HintManager.HintTransitionType.NONE);
			HintManager.instance.HideTargetHint("SPLIT_ACCRUAL_CASH", HintManager.HintTransitionType.NONE);
			HintManager.instance.HideTargetHint("DRAG_ACCRUAL_TO_RATIO", HintManager.HintTransitionType.NONE);
			HintManager.instance.HideTargetHint("DROP_ACCRUAL_TO_AXIS", HintManager.HintTransitionType.NONE);

			_showValueMainCardTweenService.CancelTween();
			_showSecondValueCardTweenService.CancelTween();
			EnableMainCardInputEvents(false, false);
			Vector3 mainValueCardStartPosition		= _mainSecurityValueCard.transform.position;
			Vector3 secondValueCardStartPosition	= _secondSecurityValueCard.transform.position;
			Vector3 endInfoPosition					= new Vector3(infoValueCardPosition.x , infoValueCardPosition.y * 5f, -0.5f);
			Vector3 endRealmPosition				= new Vector3(realmValueCardPosition.x, realmValueCardPosition.y * 5f, -1);
			// p runs from 1 to 0, so position = start * p + end * (1 - p) reaches the end point at
			// p = 0.
			_cancelAnimationTweenService.StartNewTween(1f, 0f, 0.5f, 
													EaseType.QUAD_OUT, 
													(p_value) =>
													{
														if (_mainSecurityValueCard != null)
														{
															Vector3 tempMainValueCardPosition		= (mainValueCardStartPosition * p_value) + (endInfoPosition * (1 - p_value));
															_mainSecurityValueCard.transform.position = tempMainValueCardPosition;
														}
														if (_secondSecurityValueCard != null)
														{
															Vector3 tempSecondValueCardPosition		= (secondValueCardStartPosition * p_value) + (endRealmPosition * (1 - p_value));
															_secondSecurityValueCard.transform.position = tempSecondValueCardPosition;
														}
													}, 
													() => { if (p_callbackFinish != null) { p_callbackFinish(); } },
													TweenLoopType.NONE,  
													Albeza.UpdateTimeType.UPDATE
													);
		}

		/// <summary>
		/// Reverses the open animation: over 0.5 s the card moves back to the analysed security's
		/// position inside the main card while alpha and scale fall to 0. On completion the
		/// security is shown on the main card again and every child of BoundsTestCollider is
		/// destroyed.
		/// </summary>
		private void StartCloseValueCardAnimation(Action p_callbackFinish)
		{
			Vector3 originalPosition	= _mainCard.GetBusinessObjectPositionInsideCard(_mainSecurityValueCard.GetAnalysedSecurity());
			Vector3 startMainValueCardPosition = _mainSecurityValueCard.transform.position;

			_showValueMainCardTweenService.StartNewTween(1f, 0f, 0.5f, 
														EaseType.QUAD_OUT, 
														(p_value) =>
														{
															Vector3 tempPosition		= (startMainValueCardPosition * p_value) + (originalPosition * (1 - p_value));
															_mainSecurityValueCard.transform.position = new Vector3(tempPosition.x, tempPosition.y, -1);
															_mainSecurityValueCard.SetAlpha(p_value);
															float scale = 0.75f * p_value;
															_mainSecurityValueCard.transform.localScale = new Vector3(scale, scale, scale);
														}, 
														() => 
														{
															ActivateDeactivateAllMainCardSecurities(true);
															DestroyAllBoundsTestColliderChildren();
															if (p_callbackFinish != null) { p_callbackFinish(); } 
														},
														TweenLoopType.NONE,  Albeza.UpdateTimeType.UPDATE);
		}

		/// <summary>
		/// Slides the second card over 1 s with a QUAD_IN ease from the left slot to the right
		/// slot, keeping z at -0.5. Both slots share y -2.45, so only x changes, from -3.25 to
		/// 3.25.
		/// </summary>
		private void StartOpenSecondValueCardAnimation(Action p_callbackFinish)
		{
			_secondSecurityValueCard.gameObject.SetActive(true);

			Vector3 startSecondValueCardPosition = new Vector3(infoValueCardPosition.x , infoValueCardPosition.y, -0.5f);
			_showSecondValueCardTweenService.StartNewTween(0f, 1f, 1f, 
															EaseType.QUAD_IN, 
															(p_value) =>
															{
															Vector3 tempPosition			= (realmValueCardPosition * p_value) + (startSecondValueCardPosition * (1 - p_value));
															_secondSecurityValueCard.transform.position = new Vector3(tempPosition.x, tempPosition.y, -0.5f);
															}, 
															() => {if (p_callbackFinish != null) { p_callbackFinish(); } }, 
															TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);
		}

		/// <summary>
		/// Starts the book-to-market task: the book value on the second card becomes draggable onto
		/// the market cap of the main card. A drop there triggers BookDroppedOnMarket and
		/// CalculateBM, and the market ratio dropped into the Y axis location then triggers
		/// DropBM_YAxis.
		/// </summary>
		public void EnableBM()
		{
			AlbezaDebug.Log(DebugTagType.SANDBOX, "EnableBM");

			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.START_BOOK); }

			// Main value card market
			_dropLocationMarket = _mainSecurityValueCard.GetDropLocation(SecurityValueCard.ShapeValues.MarketCap);
			_dropLocationMarket.AInitialize();
			_dropLocationMarket.AttachOrigin = Draggable.AttachPoint.RightBottom;

			_draggableBook = _secondSecurityValueCard.GetDraggable(SecurityValueCard.ShapeValues.Book);
			_draggableBook.AInitialize();
			_draggableBook.AddDropLocation(_dropLocationMarket);
			// Label wiring: ShowLabel_B sets the text and position, DragLabelStart computes the
			// offset, DraggingLabel follows the art, and HideLabel hides it on drop or cancel.
			_draggableBook.onDragStart	+= AssignArtInstanceTransform;
			_draggableBook.onDragStart	+= ShowLabel_B;
			_draggableBook.onDragResumed+= ShowLabel_B;
			_draggableBook.onDroppedOn	+= HideLabel;
			_draggableBook.onDroppedOn	+= BookDroppedOnMarket;
			_draggableBook.onDragCancelled += HideLabel;
			_draggableBook.onDragging	+= DraggingLabel;
			_draggableBook.onDragStart	+= DragLabelStart;

			_dropLocationMarket.onDragEnter += HoverStart_M;
			_dropLocationMarket.onDragExit += HoverStop_M;

			_dropLocationMarket.onDroppedInto += CalculateBM;
			// The Y axis drop handler is added here, but only the market draggable that
			// BookDroppedOnMarket sets up later has this location as a target.
			YAxisDropLocation.onDroppedInto += DropBM_YAxis;
		}

		/// <summary>
		/// The book-to-market ratio becomes the Y axis value type.
		/// </summary>
		private void DropBM_YAxis()
		{
			AxisDroppedInto(DataAxis.Y_AXIS, Card.AxisValueType.BOOK_TO_MARKET);

			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.DROP_BOOK_TO_AXIS); }
		}

		/// <summary>
		/// Ends the book task: raises FINISH_BOOK, removes the handlers that EnableBM and
		/// BookDroppedOnMarket added, turns dragging off, empties the market bounds test and clears
		/// _draggableMarket. Each part is null-checked, so this can run before the book task has
		/// finished.
		/// </summary>
		public void DisableBM()
		{
			if (onHintEvent != null)	{ onHintEvent(SandboxDragDropValuesStateHintEventType.FINISH_BOOK); }
			
			if (_draggableBook != null)
			{
				_draggableBook.onDragStart	-= ShowLabel_B;
				_draggableBook.onDragStart	-= AssignArtInstanceTransform;
				_draggableBook.onDragResumed-= ShowLabel_B;
				_draggableBook.onDroppedOn	-= HideLabel;
				_draggableBook.onDroppedOn	-= BookDroppedOnMarket;
				_draggableBook.onDragCancelled -= HideLabel;
				_draggableBook.onDragging	-= DraggingLabel;
				_draggableBook.onDragStart	-= DragLabelStart;
				_draggableBook.DraggingEnabled		= false;
			}
			if (_draggableMarket != null)
			{
				_draggableMarket.onDragStart	-= ShowLabel_BM;
				_draggableMarket.onDroppedOn	-= HideLabel;
				_draggableMarket.onDragCancelled -= HideLabel;
				_draggableMarket.onDragCancelled -= MoveCardsUp;
				_draggableMarket.onDragging		-= DraggingLabel;
				_draggableMarket.onDragStart	-= DragLabelStart;
				_draggableMarket.RemoveDropLocation(YAxisDropLocation);
				// A zero-size bounds at the origin replaces the card group bounds.
				_draggableMarket.BoundsTest		= new Bounds(Vector3.zero, Vector3.zero);
				_draggableMarket.onExitBounds	-= MoveCardsDown;
				_draggableMarket.DraggingEnabled	= false;
				_draggableMarket				= null;
			}

			if (_dropLocationMarket != null)
			{
				_dropLocationMarket.onDragEnter -= HoverStart_M;
				_dropLocationMarket.onDragExit	-= HoverStop_M;
				_dropLocationMarket.onDroppedInto -= CalculateBM;
			}

			YAxisDropLocation.onDroppedInto -= DropBM_YAxis;
		}

		/// <summary>
		/// Starts the earnings-to-price task. The second card's analysed shape becomes a button;
		/// pressing it splits the shape (SplitValueDisplayStart), the earnings piece becomes
		/// draggable onto market, and the resulting ratio can then be dropped into the X axis
		/// location.
		/// </summary>
		public void EnableEP()
		{
			AlbezaDebug.Log(DebugTagType.SANDBOX, "EnableEP");

			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.START_EARNINGS); }

			// A BoxCollider is added only when the shape has no collider of any kind.
			if (_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.GetComponent<Collider>() == null)
			{
				_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.AddComponent<BoxCollider>();
			}

			// A new gesture component is added on every call. The next lines need both a
			// BoxCollider and a SphereCollider on the shape object.
			ButtonFingerGesture fingerUp	= _secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.AddComponent<ButtonFingerGesture>();
			fingerUp.AInitialize();
			fingerUp.AddTransformToReactions(_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.transform);
			fingerUp.transform.GetComponent<BoxCollider>().enabled													= true;
			fingerUp.transform.GetComponent<SphereCollider>().enabled												= true;
			// Removing before adding keeps exactly one SplitValueDisplayStart subscription on this
			// component.
			fingerUp.onButtonPress -= SplitValueDisplayStart;
			fingerUp.onButtonPress += SplitValueDisplayStart;
		}

		/// <summary>
		/// The earnings-to-price ratio becomes the X axis value type.
		/// </summary>
		private void DropEP_XAxis()
		{
			AxisDroppedInto(DataAxis.X_AXIS, Card.AxisValueType.EARNINGS_TO_PRICE);

			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.DROP_EARNINGS_TO_AXIS); }
		}

		/// <summary>
		/// Runs once the split piece exists: it wires the piece's label handlers and drop, the
		/// market hover name "Price", and both drop handlers (CalculateEP on market, DropEP_XAxis
		/// on the X axis location).
		/// </summary>
		private void AssignEPListeners()
		{
			_dropLocationMarket = _mainSecurityValueCard.GetDropLocation(SecurityValueCard.ShapeValues.MarketCap);
			_dropLocationMarket.AInitialize();

			_thirdDraggable.onDragStart		+= ShowLabel_E;
			_thirdDraggable.onDragStart		+= AssignArtInstanceTransform;
			_thirdDraggable.onDragResumed	+= ShowLabel_E;
			_thirdDraggable.onDroppedOn		+= HideLabel;
			_thirdDraggable.onDroppedOn		+= EarningsDroppedOnMarket;
			_thirdDraggable.onDragCancelled += HideLabel;
			_thirdDraggable.onDragging		+= DraggingLabel;
			_thirdDraggable.onDragStart		+= DragLabelStart;

			_dropLocationMarket.onDragEnter += HoverStart_P;
			_dropLocationMarket.onDragExit += HoverStop_P;

			_dropLocationMarket.onDroppedInto += CalculateEP;
			XAxisDropLocation.onDroppedInto		+= DropEP_XAxis;
		}

		/// <summary>
		/// Ends the earnings task by undoing EnableEP, AssignEPListeners and
		/// EarningsDroppedOnMarket. It keeps _draggableMarket set but turns its dragging off at the
		/// end, after SplitValueDisplayCleanup has destroyed the split pieces and restored the
		/// shape.
		/// </summary>
		public void DisableEP()
		{
			if (onHintEvent != null)	{ onHintEvent(SandboxDragDropValuesStateHintEventType.FINISH_EARNINGS); }

			if (_thirdDraggable != null)
			{
				_thirdDraggable.onDragStart		-= ShowLabel_E;
				_thirdDraggable.onDragStart		-= AssignArtInstanceTransform;
				_thirdDraggable.onDragResumed	-= ShowLabel_E;
				_thirdDraggable.onDroppedOn		-= HideLabel;
				_thirdDraggable.onDroppedOn		-= EarningsDroppedOnMarket;
				_thirdDraggable.onDragCancelled -= HideLabel;
				_thirdDraggable.onDragging		-= DraggingLabel;
				_thirdDraggable.onDragStart		-= DragLabelStart;
			}
			if (_draggableMarket != null)
			{
				_draggableMarket.onDragStart	-= ShowLabel_EP;
				_draggableMarket.onDroppedOn	-= HideLabel;
				_draggableMarket.onDragCancelled -= HideLabel;
				_draggableMarket.onDragCancelled -= MoveCardsUp;
				_draggableMarket.onDragging		-= DraggingLabel;
				_draggableMarket.onDragStart	-= DragLabelStart;
				_draggableMarket.RemoveDropLocation(XAxisDropLocation);
				// A default Bounds has zero size at the origin, the same as in DisableBM.
				_draggableMarket.BoundsTest		= new Bounds();
				_draggableMarket.onExitBounds	-= MoveCardsDown;
			}
			if (_dropLocationMarket != null)
			{
				_dropLocationMarket.onDragEnter -= HoverStart_P;
				_dropLocationMarket.onDragExit	-= HoverStop_P;
				_dropLocationMarket.onDroppedInto -= CalculateEP;
			}
			if (XAxisDropLocation != null)
			{
				XAxisDropLocation.onDroppedInto -= DropEP_XAxis;
			}
			if (_secondSecurityValueCard != null && _secondSecurityValueCard.GetComponent<MeshRenderer>() != null)
			{
				_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>().onButtonPress -= SplitValueDisplayStart;
			}
			
			// Destroys the split pieces and makes the original shape visible and clickable again.
			SplitValueDisplayCleanup();
			if (_draggableMarket != null)
			{
				_draggableMarket.DraggingEnabled				= false;
			}
		}

		/// <summary>
		/// Starts the accrual task. The shape gets a collider and a button gesture, reusing a
		/// gesture left over from EnableEP, and the second card may open up to three levels; each
		/// opened level drives OpennedLevelAccrual.
		/// </summary>
		public void EnableAccrual()
		{
			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.START_ACCRUAL); }

			if (_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.GetComponent<Collider>() == null)
			{
				_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.AddComponent<BoxCollider>();
			}

			ButtonFingerGesture fingerUp	= _secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>();
			if (fingerUp == null)
			{
				fingerUp					= _secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.AddComponent<ButtonFingerGesture>();
			}
			fingerUp.AInitialize();
			fingerUp.AddTransformToReactions(_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.transform);

			_secondSecurityValueCard.LevelOpenAllowed		= 3;
			_secondSecurityValueCard.onLevelOpenned			+= OpennedLevelAccrual;
		}

		/// <summary>
		/// Ends the accrual task by removing the total-assets handlers and its input collider,
		/// along with the Y axis accrual drop handler.
		/// </summary>
		public void DisableAccrual()
		{
			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.FINISH_ACCRUAL); }

			if (_draggableTotalAssets != null)
			{
				_draggableTotalAssets.BoundsTest	= new Bounds();
				_draggableTotalAssets.onExitBounds	-= MoveCardsDown;
				_draggableTotalAssets.onDragCancelled -= MoveCardsUp;
				_draggableTotalAssets.onDragStart	-= ShowLabel_AccrualTotalAssets;
				_draggableTotalAssets.onDragResumed	-= ShowLabel_AccrualTotalAssets;
				_draggableTotalAssets.onDroppedOn	-= HideLabel;
				_draggableTotalAssets.onDragCancelled -= HideLabel;
				_draggableTotalAssets.onDragging	-= DraggingLabel;
				_draggableTotalAssets.onDragStart	-= DragLabelStart;
				_draggableTotalAssets.DisableInputCollider();
			}
			YAxisDropLocation.onDroppedInto -= DropAccrual_YAxis;
		}
		///////////////////////////////////////////
		// HINT FEEDBACK CALLBACKS
		///////////////////////////////////////////
		private void AssignArtInstanceTransform()
		{
			// Takes the art instance the Draggable class is currently dragging and parents it to
			// BoundsTestCollider, so it follows the card slide and is destroyed with the cards.
			ArtInstanceTransform	= Draggable.UserDraggingObject._draggingArtTransform;
			ArtInstanceTransform.parent = BoundsTestCollider.transform;
		}

		/// <summary>
		/// Shows the book-to-market ratio box on the main value card's analysed equity and morphs
		/// the dropped art into the box's first child. It reads ArtInstanceTransform, so
		/// AssignArtInstanceTransform must have run at drag start.
		/// </summary>
		private void CalculateBM()
		{
			_mainSecurityValueCard.ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET, true, _timePeriodsDictionary[TimePeriodType.ANALYSIS]);
			MorphDraggedIntoDroppped(ArtInstanceTransform, ((Equity)_mainSecurityValueCard.GetAnalysedSecurity()).CurrentGraphicComplement.transform.GetChild(0), (Equity)_mainSecurityValueCard.GetAnalysedSecurity());
		}

		/// <summary>
		/// Earnings-to-price counterpart of CalculateBM.
		/// </summary>
		private void CalculateEP()
		{
			_mainSecurityValueCard.ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE, true, _timePeriodsDictionary[TimePeriodType.ANALYSIS]);
			MorphDraggedIntoDroppped(ArtInstanceTransform, ((Equity)_mainSecurityValueCard.GetAnalysedSecurity()).CurrentGraphicComplement.transform.GetChild(0), (Equity)_mainSecurityValueCard.GetAnalysedSecurity());
		}

		/// <summary>
		/// Label for the book value in billions after the user's currency symbol: 2,500,000,000
		/// becomes "2.50B", using the current culture's separators. It also places the label at the
		/// dragged art plus _DraggingOffset.
		/// </summary>
		private void ShowLabel_B()
		{
			SetDraggingName(_secondSecurityValueCard.GetName(SecurityValueCard.ShapeValues.Book), BeltatoBackend.instance.UserManager.GetCurrencySymbol() + (_secondSecurityValueCard.GetValue(SecurityValueCard.ShapeValues.Book, _timePeriodsDictionary)/ 1000000000.0f).ToString("###,##0.00") + "B");
			Vector3 positionLabel						= Draggable.UserDraggingObject._draggingArtTransform.position + _DraggingOffset;
			CanvasLabelTransform.position				= Camera.main.WorldToScreenPoint(positionLabel);
			CanvasLabelTransform.gameObject.SetActive	(true);
		}

		private void ShowLabel_BM()
		{
			// Book divided by market cap, both from the value cards: 2.5e9 over 10e9 shows "0.25".
			SetDraggingName(_secondSecurityValueCard.GetName(SecurityValueCard.ShapeValues.Book) + " / Market", (_secondSecurityValueCard.GetValue(SecurityValueCard.ShapeValues.Book, _timePeriodsDictionary) / _mainSecurityValueCard.GetValue(SecurityValueCard.ShapeValues.MarketCap, _timePeriodsDictionary)).ToString("###,##0.00"));

			CanvasLabelTransform.gameObject.SetActive(true);
		}

		/// <summary>
		/// Earnings come from the main value card's security VO at the end date of the current
		/// analysis period and are then shown in billions, like the book label.
		/// </summary>
		private void ShowLabel_E()
		{
			SetDraggingName("Earnings", BeltatoBackend.instance.UserManager.GetCurrencySymbol() + ((((EquityVO)_mainSecurityValueCard.GetAnalysedSecurity().GetSecurityVO()).getTotaleEarnings(_timePeriodsDictionary[TimePeriodType.ANALYSIS].currentPeriod.endDate) / 1000000000.0f)).ToString("###,##0.00") + "B");
			CanvasLabelTransform.gameObject.SetActive		(true);
		}

		/// <summary>
		/// This ratio comes straight from the security's stored earningsToPrice rather than from a
		/// division.
		/// </summary>
		private void ShowLabel_EP()
		{
			SetDraggingName("Earnings / Price", _mainSecurityValueCard.GetAnalysedSecurity().GetSecurityData().earningsToPrice.ToString("###,##0.00"));
			CanvasLabelTransform.gameObject.SetActive		(true);
		}

		/// <summary>
		/// A zero accrual shows only the currency symbol and "0"; any other value, negative ones
		/// included, is shown in billions.
		/// </summary>
		private void ShowLabel_Accrual()
		{
			float value = _secondSecurityValueCard.GetValue(SecurityValueCard.ShapeValues.Accrual, _timePeriodsDictionary);
			string formattedValue = value != 0 ? BeltatoBackend.instance.UserManager.GetCurrencySymbol() + ((value / 1000000000.0f).ToString("###,##0.00") + "B") : BeltatoBackend.instance.UserManager.GetCurrencySymbol() + "0";
			SetDraggingName(_secondSecurityValueCard.GetName(SecurityValueCard.ShapeValues.Accrual), formattedValue);
			CanvasLabelTransform.gameObject.SetActive(true);
		}

		private void ShowLabel_AccrualTotalAssets()
		{
			// Accrual divided by total assets, both read from the second card.
			SetDraggingName(_secondSecurityValueCard.GetName(SecurityValueCard.ShapeValues.Accrual) + " / " + _secondSecurityValueCard.GetName(SecurityValueCard.ShapeValues.TotalAssets), (_secondSecurityValueCard.GetValue(SecurityValueCard.ShapeValues.Accrual, _timePeriodsDictionary) / _secondSecurityValueCard.GetValue(SecurityValueCard.ShapeValues.TotalAssets, _timePeriodsDictionary)).ToString("###,##0.00"));
			CanvasLabelTransform.gameObject.SetActive		(true);
		}

		private void HideLabel()
		{
			CanvasLabelTransform.gameObject.SetActive(false);
		}

		/// <summary>
		/// World bounds of the box collider computed from its center and size, which stay valid
		/// while the collider is disabled.
		/// </summary>
		private Bounds GetBoundsTestColliderBounds()
		{
			Transform t = BoundsTestCollider.transform;
			// Example: size (2, 1, 1) with lossyScale (3, 3, 1) gives a world size of (6, 3, 1)
			// around the transformed centre.
			return new Bounds(t.TransformPoint(BoundsTestCollider.center), Vector3.Scale(BoundsTestCollider.size, t.lossyScale));
		}

		private void DragLabelStart()
		{
			// The offset is half the dragged mesh's world height, with a minimum of 0.5 and z of
			// -10: extents.y 0.3 gives 0.5, and 0.8 gives 0.8. The dragged art must have a
			// MeshRenderer.
			float tempHalfYMeshHeight	= Draggable.UserDraggingObject._draggingArtTransform.GetComponent<MeshRenderer>().bounds.extents.y * 1.0f;
			if (tempHalfYMeshHeight < _dragLabelMinYOffset)	{ tempHalfYMeshHeight = _dragLabelMinYOffset; }
			_DraggingOffset = new Vector3(0, tempHalfYMeshHeight, -10);
		}

		private void DraggingLabel()
		{ 
			// On every drag update, the label stays above the art because the offset world point
			// is converted to screen space.
			Vector3 _tempPos		= Draggable.UserDraggingObject._draggingArtTransform.position + _DraggingOffset; 
			CanvasLabelTransform.position = Camera.main.WorldToScreenPoint(_tempPos); 
		}

		/// <summary>
		/// Hover names for the label: the market location shows "Market" during the book task and
		/// "Price" during the earnings task, while total assets uses the card's own name.
		/// </summary>
		private void HoverStart_M()	{ SetDropName("Market");	}
		private void HoverStop_M()	{ RemoveDropName("Market");	}
		private void HoverStart_P()	{ SetDropName("Price");	}
		private void HoverStop_P()	{ RemoveDropName("Price");	}
		private void HoverStart_TA(){ SetDropName(_secondSecurityValueCard.GetName(SecurityValueCard.ShapeValues.TotalAssets));}
		private void HoverStop_TA()	{ RemoveDropName(_secondSecurityValueCard.GetName(SecurityValueCard.ShapeValues.TotalAssets));}

		/// <summary>
		/// Once book lands on market, the market cap becomes the draggable. Its drop target is the
		/// Y axis location and its bounds test is the card group's bounds; leaving those bounds
		/// slides the cards down, and cancelling slides them back up. Book dragging is turned off.
		/// </summary>
		private void BookDroppedOnMarket()
		{
			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.DROP_BOOK_TO_MARKET); }

			_draggableMarket = _mainSecurityValueCard.GetDraggable(SecurityValueCard.ShapeValues.MarketCap);
			_draggableMarket.AInitialize();
			// Dragging stays off until all handlers are attached and is switched on further down.
			_draggableMarket.DraggingEnabled		= false;
			_draggableMarket.onDragStart	+= ShowLabel_BM;
			_draggableMarket.onDroppedOn	+= HideLabel;
			_draggableMarket.onDragCancelled += HideLabel;
			_draggableMarket.onDragCancelled += MoveCardsUp;
			_draggableMarket.onDragging		+= DraggingLabel;
			_draggableMarket.onDragStart	+= DragLabelStart;
			_draggableMarket.AddDropLocation(YAxisDropLocation);
			_draggableMarket.BoundsTest		= GetBoundsTestColliderBounds();
			_draggableMarket.onExitBounds	+= MoveCardsDown;

			_draggableBook.DraggingEnabled	= false;
			_draggableMarket.DraggingEnabled	= true;

			// The names are cleared, so the next label starts empty.
			ClearDragDropNames();
		}

		/// <summary>
		/// Earnings counterpart of BookDroppedOnMarket, with the ShowLabel_EP label and the X axis
		/// location as the target.
		/// </summary>
		private void EarningsDroppedOnMarket()
		{
			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.DROP_EARNINGS_TO_MARKET); }

			_thirdDraggable.DraggingEnabled = false;
			_draggableMarket = _mainSecurityValueCard.GetDraggable(SecurityValueCard.ShapeValues.MarketCap);
			_draggableMarket.AInitialize();
			_draggableMarket.onDragStart	+= ShowLabel_EP;
			_draggableMarket.onDroppedOn	+= HideLabel;
			_draggableMarket.onDragCancelled += HideLabel;
			_draggableMarket.onDragCancelled += MoveCardsUp;
			_draggableMarket.onDragging		+= DraggingLabel;
			_draggableMarket.onDragStart	+= DragLabelStart;
			_draggableMarket.AddDropLocation(XAxisDropLocation);
			_draggableMarket.BoundsTest		= GetBoundsTestColliderBounds();
			_draggableMarket.onExitBounds	+= MoveCardsDown;
			_draggableMarket.DraggingEnabled = true;

			ClearDragDropNames();
		}

		/// <summary>
		/// Applies a dropped ratio to one axis in this order: slide the cards down, clear the main
		/// value card's ratio box, fire the before-sort callback, store the axis type, show that
		/// ratio on every main card equity, then ask the main card to change axis types. The
		/// after-sort callback fires as soon as ChangeAxisValueTypes returns, which can be before
		/// its completion slides the cards up and raises onFinishAxisTransition.
		/// </summary>
		private void AxisDroppedInto(DataAxis p_whichAxis, Card.AxisValueType p_whichValueType)
		{
			MoveCardsDown();

			_mainSecurityValueCard.ChangeEquityGraphicComplementState(Card.EquityGraphicComplementType.NONE, false);

			if (p_whichAxis == DataAxis.Y_AXIS)
			{
				if (onDropIntoYAxis_BeforeSort != null)
				{
					onDropIntoYAxis_BeforeSort();
				}
				YaxisValueType	= p_whichValueType;
				AllEquitiesDisplayRatio(YaxisValueType);
			}
			else if (p_whichAxis == DataAxis.X_AXIS)
			{
				if (onDropIntoXAxis_BeforeSort != null)
				{
					onDropIntoXAxis_BeforeSort();
				}
				XaxisValueType	= p_whichValueType;
				AllEquitiesDisplayRatio(XaxisValueType);
			}

			// Both axis types are passed, so the axis that was not dropped on keeps its current
			// type.
			_mainCard.ChangeAxisValueTypes(XaxisValueType, YaxisValueType, () => 
			{ 
				MoveCardsUp();
				if (onFinishAxisTransition != null)
				{
					onFinishAxisTransition();
				}
			});

			if (p_whichAxis == DataAxis.Y_AXIS && onDropIntoYAxis_AfterSort != null)
			{
				onDropIntoYAxis_AfterSort();
			}
			if (p_whichAxis == DataAxis.X_AXIS && onDropIntoXAxis_AfterSort != null)
			{
				onDropIntoXAxis_AfterSort();
			}
		}

		///////////////////////////////////////////
		// BUSINESS OBJECT CREATION
		///////////////////////////////////////////
		private void SplitValueDisplayStart(FingerUpEvent p_fingerUpEvent)
		{
			// Pressing the analysed shape splits it in two. The shape's own renderer and colliders
			// are turned off, and two SchemeShapePrefab instances coloured with the positive
			// colour take its place as children. The gesture is disabled, so a second press cannot
			// split again.
			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.SPLIT_EARNINGS); }

			AudioManager.instance.PlayLegoAppear();

			_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.gameObject.GetComponent<ButtonFingerGesture>().IsEnabled = false;

			_generatedShapes												= new List<GameObject>();
			Transform shapeParent										= _secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.transform;

			for (int i = 0; i < 2; i++)
			{
				// Both pieces are recorded for cleanup.
				GameObject tempShapeGO										= GameObject.Instantiate(SchemeShapePrefab);
				_generatedShapes.Add(tempShapeGO);
				tempShapeGO.transform.parent								= shapeParent;
				tempShapeGO.transform.GetChild(0).GetComponent<MeshRenderer>().material.color = SecurityValueCard.PositiveColor;
				_objectsToBeCleanedUpWhenSwitchingTasks.Add(tempShapeGO);
			}
			// Piece 0 has height 0.25 at y -0.375 and piece 1 has height 0.75 at y 0.125, so the
			// heights add up to 1 and the centres are 0.5 apart.
			_generatedShapes[0].transform.localPosition				= new Vector3(0.5f, -0.375f);
			_generatedShapes[0].transform.localScale					= new Vector3(1f, 0.25f, 0.001f);
			_generatedShapes[1].transform.localPosition				= new Vector3(0.5f, 0.125f);
			_generatedShapes[1].transform.localScale					= new Vector3(1f, 0.75f, 0.001f);
			_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.GetComponent<MeshRenderer>().enabled = false;
			foreach (Collider col in _secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.GetComponents<Collider>())
			{
				col.enabled = false;
			}

			EnableMainCardInputEvents(false, false);
			// Over 0.3 s each centre moves 0.05 outward, to -0.425 and 0.175. The completion sets
			// those values exactly, then OpenValueDisplayFinished makes piece 0 draggable.
			RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween(0.0f, 1.0f, _shapeExtendTimeSeconds, EaseType.LINEAR, (p_percentage01) =>
				{
					Vector3 movingPosition = _generatedShapes[0].transform.localPosition;
					movingPosition.y = -0.375f + (p_percentage01 * -0.05f);
					_generatedShapes[0].transform.localPosition = movingPosition;

					movingPosition = _generatedShapes[1].transform.localPosition;
					movingPosition.y = 0.125f + (p_percentage01 * 0.05f);
					_generatedShapes[1].transform.localPosition = movingPosition;
				}, () =>
				{
					Vector3 movingPosition = _generatedShapes[0].transform.localPosition;
					movingPosition.y = -0.375f -0.05f;
					_generatedShapes[0].transform.localPosition = movingPosition;

					movingPosition = _generatedShapes[1].transform.localPosition;
					movingPosition.y = 0.125f + 0.05f;
					_generatedShapes[1].transform.localPosition = movingPosition;

					EnableMainCardInputEvents(false, false);
					OpenValueDisplayFinished();
				});
		}

		private void OpenValueDisplayFinished()
		{
			// Moves piece 0's first child up to the shape level, gives it piece 0's scale, and
			// uses its Draggable as _thirdDraggable with the main card's market cap as drop
			// location. The child goes on the cleanup list because it no longer sits under piece
			// 0.
			_dropLocationMarket = _mainSecurityValueCard.GetDropLocation(SecurityValueCard.ShapeValues.MarketCap);
			_dropLocationMarket.AInitialize();
			_dropLocationMarket.AttachOrigin = Draggable.AttachPoint.RightBottom;

			GameObject diffShape							= _generatedShapes[0].transform.GetChild(0).gameObject;
			diffShape.transform.parent						= _generatedShapes[0].transform.parent;
			diffShape.transform.localScale					= _generatedShapes[0].transform.localScale;
			_objectsToBeCleanedUpWhenSwitchingTasks.Add(diffShape);
			_thirdDraggable									= diffShape.GetComponent<Draggable>();

			foreach (Collider col in diffShape.GetComponents<Collider>())
			{
				col.enabled = true;
			}

			_thirdDraggable.AInitialize	();
			_thirdDraggable.AddDropLocation(_dropLocationMarket);

			AssignEPListeners();
		}

		private void SplitValueDisplayCleanup()
		{
			// Destroys everything from the split and makes the original shape visible again with
			// its colliders; with nothing split, the loop does nothing and only the shape is
			// restored.
			for (int i = _objectsToBeCleanedUpWhenSwitchingTasks.Count - 1; i > -1; i--)
			{
				GameObject.Destroy(_objectsToBeCleanedUpWhenSwitchingTasks[i]);
			}
			_objectsToBeCleanedUpWhenSwitchingTasks.Clear();
			if (_generatedShapes != null)
			{
				_generatedShapes.Clear();
			}
			if (_secondSecurityValueCard != null)
			{
				_secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.GetComponent<MeshRenderer>().enabled = true;
				foreach (Collider col in _secondSecurityValueCard.GetAnalysedSecurity().shapeRenderer.GetComponents<Collider>())
				{
					col.enabled = true;
				}
			}
		}

		private void OpennedLevelAccrual(int p_whichLevelWasOpenned)
		{
			// Raises the split hint for levels 1 to 3; any other level number raises nothing.
			if (p_whichLevelWasOpenned == 1)
			{
				if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.SPLIT_ACCRUAL1); }
			}
			else if (p_whichLevelWasOpenned == 2)
			{
				if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.SPLIT_ACCRUAL2); }
			}
			else if (p_whichLevelWasOpenned == 3)
			{
				if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.SPLIT_ACCRUAL3); }
			}

			// At level 3 the handler unsubscribes itself and sets up the accrual draggable, whose
			// only drop location is the total assets location on the same card.
			if (p_whichLevelWasOpenned == 3)
			{
				_secondSecurityValueCard.onLevelOpenned		-= OpennedLevelAccrual;

				_accrualDraggable							= _secondSecurityValueCard.GetDraggable(SecurityValueCard.ShapeValues.Accrual);
				_accrualDraggable.AttachOrigin				= Draggable.AttachPoint.RightBottom;
				_accrualDraggable.onDragStart				+= AssignArtInstanceTransform;
				_accrualDraggable.onDragStart				+= DragLabelStart;
				_accrualDraggable.onDragStart				+= ShowLabel_Accrual;
				_accrualDraggable.onDragResumed				+= ShowLabel_Accrual;
				_accrualDraggable.onDroppedOn				+= HideLabel;
				_accrualDraggable.onDroppedOn				+= DroppedOnAccrual;
				_accrualDraggable.onDragCancelled			+= HideLabel;
				_accrualDraggable.onDragging				+= DraggingLabel;
				foreach (Collider col in _accrualDraggable.gameObject.GetComponents<Collider>())
				{
					col.enabled = true;
				}

				_draggableTotalAssets						= _secondSecurityValueCard.GetDraggable(SecurityValueCard.ShapeValues.TotalAssets);
				_dropLocationTotalAssets					= _secondSecurityValueCard.GetDropLocation(SecurityValueCard.ShapeValues.TotalAssets);
				// A dropped accrual stays attached to total assets, with both aligned at the right
				// bottom.
				_dropLocationTotalAssets.AttachDroppedInObj	= true;
				_dropLocationTotalAssets.AttachOrigin		= Draggable.AttachPoint.RightBottom;
				_dropLocationTotalAssets.AInitialize		();
				_dropLocationTotalAssets.onDragEnter		+= HoverStart_TA;
				_dropLocationTotalAssets.onDragExit			+= HoverStop_TA;
   
				_accrualDraggable.AInitialize(new List<DropLocation>() { _dropLocationTotalAssets });
			}
		}

		private void DroppedOnAccrual()
		{
			// Once accrual rests on total assets, the accrual draggable is frozen and unwired, and
			// total assets becomes draggable to the Y axis location with the card group bounds
			// test and the accrual-over-total-assets label.
			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.DROP_ACCRUAL_TO_RATIO); }

			_accrualDraggable.onDroppedOn			-= DroppedOnAccrual;
			_accrualDraggable.DraggingEnabled		= false;
			_accrualDraggable.onDragStart			-= AssignArtInstanceTransform;
			_accrualDraggable.onDragStart			-= DragLabelStart;
			_accrualDraggable.onDragStart			-= ShowLabel_Accrual;
			_accrualDraggable.onDragResumed			-= ShowLabel_Accrual;
			_accrualDraggable.onDroppedOn			-= HideLabel;
			_accrualDraggable.onDragCancelled			-= HideLabel;
			_accrualDraggable.onDragging			-= DraggingLabel;

			foreach (Collider col in _draggableTotalAssets.gameObject.GetComponents<Collider>())
			{
				col.enabled = true;
			}
			// From here on, total assets can drop only onto the Y axis location.
			_draggableTotalAssets.AInitialize(new List<DropLocation>() { YAxisDropLocation });
			_dropLocationTotalAssets.onDragEnter		-= HoverStart_TA;
			_dropLocationTotalAssets.onDragExit			-= HoverStop_TA;
			_draggableTotalAssets.BoundsTest			= GetBoundsTestColliderBounds();
			_draggableTotalAssets.onExitBounds			+= MoveCardsDown;
			_draggableTotalAssets.onDragCancelled		+= MoveCardsUp;
			_draggableTotalAssets.onDragStart			+= ShowLabel_AccrualTotalAssets;
			_draggableTotalAssets.onDragResumed			+= ShowLabel_AccrualTotalAssets;
			_draggableTotalAssets.onDroppedOn			+= HideLabel;
			_draggableTotalAssets.onDragCancelled			+= HideLabel;
			_draggableTotalAssets.onDragging			+= DraggingLabel;
			_draggableTotalAssets.onDragStart			+= DragLabelStart;
			YAxisDropLocation.onDroppedInto				+= DropAccrual_YAxis;

			ClearDragDropNames();
		}

		private void DropAccrual_YAxis()
		{
			// The accrual ratio becomes the Y axis value type.
			AxisDroppedInto(DataAxis.Y_AXIS, Card.AxisValueType.ACCRUAL);

			if (onHintEvent != null) { onHintEvent(SandboxDragDropValuesStateHintEventType.DROP_ACCRUAL_TO_AXIS); }
		}

		private void MorphDraggedIntoDroppped(Transform p_start, Transform p_end, Equity p_equityToDisplayRatio)
		{
			// Spawns the morph prefab, uses its first child, and over 0.75 s lerps that child's
			// colour, position and scale from the dropped art to the target before destroying it.
			// Both transforms need a MeshRenderer; at p = 0.5 the child sits midway with the
			// average colour.
			GameObject _morphGO						= GameObject.Instantiate(MorphPrefab);
			Transform _morphTransform				= _morphGO.transform.GetChild(0);
			_morphGO								= _morphTransform.gameObject;
			_morphGO.SetActive						(true);

			Color _startColor						= p_start.GetComponent<MeshRenderer>().material.color;
			Color _endColor							= p_end.GetComponent<MeshRenderer>().material.color;

			Vector3 _startPosition					= p_start.position;
			Vector3 _endPosition					= p_end.position;

			Vector3 _startScale						= p_start.lossyScale;
			Vector3 _endScale						= p_end.lossyScale;

			EnableMainCardInputEvents(false, false);
			// Start and end values are captured before the tween starts, so later moves of either
			// transform do not change the path.
			RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create().StartNewTween( 0.0f, 1.0f, _morphTimeSeconds, EaseType.LINEAR, ( p_percentage01 ) =>
			{
				_morphGO.GetComponent<MeshRenderer>().material.color	= Color.Lerp( _startColor, _endColor, p_percentage01 );
				_morphTransform.position								= Vector3.Lerp( _startPosition, _endPosition, p_percentage01 );
				_morphTransform.localScale								= Vector3.Lerp( _startScale, _endScale, p_percentage01 );
			},
			() => 
			{ 
				EnableMainCardInputEvents	(false, false);
				GameObject.Destroy( _morphGO );
			});
		}

		///////////////////////////////////////////
		// Drag and drop value card score name and value
		///////////////////////////////////////////
		private void SetDraggingName(string p_name, string p_value)
		{
			// Every setter rebuilds the label text right away.
			_draggingName	= p_name;
			_draggingValue	= p_value;
			GenerateDragLabel();
		}

		private void SetDropName(string p_dropName)
		{
			_dropName	= p_dropName;
			GenerateDragLabel();
		}

		private void RemoveDropName(string p_dropName)
		{
			// Clears the name only if the target being left is the one currently named, so leaving
			// an older target cannot wipe a newer hover.
			if (_dropName == p_dropName)
			{
				_dropName	= string.Empty;
				GenerateDragLabel();
			}
		}

		private void ClearDragDropNames()
		{
			_draggingName	= string.Empty;
			_draggingValue	= string.Empty;
			_dropName		= string.Empty;
			GenerateDragLabel();
		}

		private void GenerateDragLabel()
		{
			// With no hover target, name and value appear on two lines, e.g. "Earnings" over the
			// amount. While hovering, the value is replaced by the target, giving "Earnings /
			// Price".
			if (string.IsNullOrEmpty(_dropName))
			{
				CanvasLabelText.text	= string.Format("{0}\n{1}",_draggingName, _draggingValue);
			}
			else
			{
				CanvasLabelText.text	= string.Format("{0} / {1}",_draggingName, _dropName);
			}
		}
		///////////////////////////////////////////
		// VALUE CARDS LATERAL GROUP POSITIONING
		///////////////////////////////////////////

		private void MoveCardsDown()
		{
			// Slides the card group down to y -8.95 from the current progress in 0.3 s; starting
			// from progress 0.4, the tween covers only that remaining part in the same time. On
			// completion, the market draggable's bounds are recomputed at the new position.
			Vector3 _TempPosition					= BoundsTestCollider.transform.localPosition;
			EnableMainCardInputEvents				(false, false);
			_moveValueCardsTweenService.StartNewTween(_percentage01MoveValueCards, 0f, 
														0.3f, 
														EaseType.LINEAR, 
														(p_percentage01) => 
														{ 
															_percentage01MoveValueCards	= p_percentage01;
															_TempPosition.y				= (1 - p_percentage01) * -6.5f - 2.45f;
															BoundsTestCollider.transform.localPosition = _TempPosition;
														}, 
														() => 
														{ 
															EnableMainCardInputEvents	(false, false);
															_TempPosition.y				= -2.45f - 6.5f;
															BoundsTestCollider.transform.localPosition = _TempPosition;
															if (_draggableMarket != null)	{ _draggableMarket.BoundsTest = GetBoundsTestColliderBounds(); }
														}, 
														TweenLoopType.NONE, 
													Albeza.UpdateTimeType.UPDATE);
		}

		/// <summary>
		/// Reverse slide to progress 1 and y -2.45, also refreshing the market draggable's bounds
		/// when it finishes.
		/// </summary>
		private void MoveCardsUp()
		{
			Vector3 _TempPosition					= BoundsTestCollider.transform.localPosition;
			EnableMainCardInputEvents				(false, false);
			_moveValueCardsTweenService.StartNewTween(_percentage01MoveValueCards, 1f, 
														0.3f, 
														EaseType.LINEAR, 
														(p_percentage01) => 
														{ 
															_percentage01MoveValueCards	= p_percentage01;
															_TempPosition.y				= (1 - p_percentage01) * -6.5f - 2.45f;
															BoundsTestCollider.transform.localPosition = _TempPosition;
														}, 
														() => 
														{ 
															EnableMainCardInputEvents	(false, false);
															_TempPosition.y				= -2.45f;
															BoundsTestCollider.transform.localPosition = _TempPosition;
															if (_draggableMarket != null)	{ _draggableMarket.BoundsTest = GetBoundsTestColliderBounds(); }
														}, 
														TweenLoopType.NONE, 
													Albeza.UpdateTimeType.UPDATE);
		}

		/// <summary>
		/// Sets enabled on the colliders of the object and all its descendants;
		/// GetComponentsInChildren also returns the object's own colliders, so those are set twice.
		/// </summary>
		private void SetRecursiveColliderEnabled(BusinessObject p_businesObject, bool p_enable)
		{
			foreach (Collider col in p_businesObject.GetComponents<Collider>())
			{
				col.enabled = p_enable;
			}
			foreach (Collider col in p_businesObject.GetComponentsInChildren<Collider>())
			{
				col.enabled = p_enable;
			}
		}

		/// <summary>
		/// Maps an axis type to its ratio box on every main card equity; types without a ratio,
		/// such as RISK or RETURN, map to NONE and clear the boxes.
		/// </summary>
		private void AllEquitiesDisplayRatio(Card.AxisValueType p_whichAxisValue)
		{
			Card.EquityGraphicComplementType tType = Card.EquityGraphicComplementType.NONE;
			switch (p_whichAxisValue)
			{
				case Card.AxisValueType.ACCRUAL:
					tType = Card.EquityGraphicComplementType.RATIO_BOX_ACCRUAL;
					break;
				
				case Card.AxisValueType.EARNINGS_TO_PRICE:
					tType = Card.EquityGraphicComplementType.RATIO_BOX_EARNINGS_TO_PRICE;
					break;
				
				case Card.AxisValueType.BOOK_TO_MARKET:
					tType = Card.EquityGraphicComplementType.RATIO_BOX_BOOK_TO_MARKET;
					break;
			}
			_mainCard.ChangeEquityGraphicComplementState(tType, true, _timePeriodsDictionary[TimePeriodType.ANALYSIS]);
		}

		public override void ClearEvents()
		{
			base.ClearEvents();
			onDropIntoXAxis_BeforeSort 	= null;
			onDropIntoXAxis_AfterSort	= null;
			onDropIntoYAxis_BeforeSort	= null;
			onDropIntoYAxis_AfterSort	= null;
			onFinishAxisTransition		= null;

			// Assigning null removes every handler on both axis locations, including any added
			// outside this class.
			YAxisDropLocation.onDroppedInto = null;
			XAxisDropLocation.onDroppedInto = null;
		}

		/// <summary>
		/// Logs each handler still subscribed to the five axis callbacks, with one error per
		/// handler, to catch listeners left behind after ClearEvents.
		/// </summary>
		public override void DebugEventListeners()
		{
			List<Delegate> eventsToCheck =new List<Delegate>();
			eventsToCheck.Add(onDropIntoXAxis_BeforeSort);
			eventsToCheck.Add(onDropIntoXAxis_AfterSort);
			eventsToCheck.Add(onDropIntoYAxis_BeforeSort);
			eventsToCheck.Add(onDropIntoYAxis_AfterSort);
			eventsToCheck.Add(onFinishAxisTransition);
			for (int i = 0; i < eventsToCheck.Count; i++)
			{
				if (eventsToCheck[i] != null)
				{
					for (int j = 0; j < eventsToCheck[i].GetInvocationList().Length; j++)
					{
						Debug.Log(eventsToCheck[i].GetInvocationList()[j].Method.ReflectedType.FullName + "  " + eventsToCheck[i].GetInvocationList()[j].Method.ToString());
						Debug.LogError("FIND EVENT ABOVE AND CLEAR BEFORE PROCEDDING CODE");
					}
				}
			}
		}
	}
}
