/*
 * Lays out a card of business objects with rulers inside an orthographic screen area. It lets a
 * ScaleManager zoom and drag the card, and opens a selector when the card asks for one. Initialize
 * runs a fixed order: it clears old listeners, then sets up the selector, rulers and card, then
 * computes the layout, then creates the scale manager from the layout result. OnUpdate must be
 * called by the owner every frame to drive gestures and the open selector. Selector lifecycle
 * events are relayed to the public callbacks, and card input is switched off while the selector is
 * open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
    public class SimpleView : MonoBehaviour
	{
		#region PUBLIC_VARIABLES
		#region DELEGATES
		/// <summary>
		/// ClearSimpleView resets this event and the selector event below; the four Action
		/// callbacks that follow are never reset here.
		/// </summary>
		public event Action<SimpleBusinessObject> onTapSimpleBusinessObject;
		public event Action<SimpleBusinessObject.SimpleBusinessObjectType, SimpleBusinessObject, List<SimpleBusinessObject>> onBusinessObjectSelectorSelectBusinessObject;
		public Action onSimpleBusinessSelectorObjectStartOpen;
		public Action onSimpleBusinessSelectorObjectFinishOpen;
		public Action onSimpleBusinessSelectorObjectStartClose;
		public Action onSimpleBusinessObjectFinishClose;
		#endregion
		#region ATTRIBUTES
		#endregion

		#endregion

		#region PRIVATE_VARIABLES
		#region ATTRIBUTES
		[SerializeField]
		private SimpleCard _simpleCard;
		[SerializeField]
		private Rulers _rulers;
		[SerializeField]
		private SimpleBusinessObjectSelector _simpleBusinessObjectSelector;

		[SerializeField]
		private GameObject _inputShield;

		/// <summary>
		/// Null until the first Initialize, so EnableSimpleCardInputEvents, OnUpdate and
		/// ClearSimpleView all guard against null.
		/// </summary>
		private ScaleManager _scaleManager;

		/// <summary>
		/// Drag distance summed since the last DRAG start; once it passes 1% of screen height, the
		/// pressed button is cleared so the drag does not also act as a tap.
		/// </summary>
		private float _fingerDragMovementOnScreen;

		#endregion
		#endregion
		#region PUBLIC_AND_PROTECTED_API
		/// <summary>
		/// Initialize Simple View
		/// </summary>
		/// <param name="p_listSimpleBO">Simple BO List</param>
		/// <param name="p_cardOffsetLeftTop">Card offset from left and top</param>
		/// <param name="p_cardOffsetRightBottom">Card offset from right and bottom</param>
		/// <param name="p_xAxisValueType">Card X axis value type</param>
		/// <param name="p_yAxisValueType">Card Y axis value type</param>
		public void Initialize(List<SimpleBusinessObject> p_listSimpleBO, Vector2 p_cardOffsetLeftTop, Vector2 p_cardOffsetRightBottom, Card.AxisValueType p_xAxisValueType = Card.AxisValueType.RISK, Card.AxisValueType p_yAxisValueType = Card.AxisValueType.RETURN)
		{
			// The order matters. Clearing first removes external subscribers and the old scale
			// manager's gestures. Layout needs the ruler length and the initialized card. The
			// scale manager reads the card position and size that the layout sets.
			ClearSimpleView();
			InitializeSimpleBOSelector();
			InitializeRulers(p_xAxisValueType, p_yAxisValueType);
			InitializeSimpleCard(p_listSimpleBO, p_xAxisValueType, p_yAxisValueType);
			CalculateAndSetCardAndRulersScaleAndPosition(p_cardOffsetLeftTop, p_cardOffsetRightBottom);
			InitializeScaleManager();
			InitializeTrackpadGesture();
			InitializeInputShield();

			// Repeated here because the call inside InitializeSimpleCard runs before this
			// Initialize has created its scale manager.
			EnableSimpleCardInputEvents(true);
		}
		/// <summary>
		/// Initialize Simple View Card
		/// </summary>
		/// <param name="p_listSimpleBOCard">List BO</param>
		/// <param name="p_xAxisValueType">X AXis value type</param>
		/// <param name="p_yAxisValueType">Y AXis value type</param>
		private void InitializeSimpleCard(List<SimpleBusinessObject> p_listSimpleBOCard, Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType)
		{
			// Each Initialize adds another pair of handlers to these card events; nothing here
			// removes earlier ones.
			_simpleCard.AInitialize(p_listSimpleBOCard, true, true, p_xAxisValueType, p_yAxisValueType, Vector2.zero);
			//Listen when the business object selector should be opened
			_simpleCard.onRequestBusinessObjectSelector += (FingerUpEvent p_fingerUpEvent, List<SimpleBusinessObject> p_listSelectedBusinessObject) =>
			{
				//Move the opened business objects instances to the Business Object Selector
				List<Vector3> __bOPositions = new List<Vector3>();
				// The world position of each object is taken before the object is hidden and is
				// passed to the selector alongside it.
				for (int i = 0; i < p_listSelectedBusinessObject.Count; i++)
				{
					__bOPositions.Add(p_listSelectedBusinessObject[i].transform.position);
					p_listSelectedBusinessObject[i].gameObject.SetActive(false);
				}
				// The selector opens around the 3D raycast hit point of the finger-up.
				Vector3 __centralPosition = p_fingerUpEvent.Raycast.Hit3D.point;
				_simpleBusinessObjectSelector.Show(__centralPosition, _simpleCard.GetCardSize(), p_listSelectedBusinessObject, __bOPositions); 
				// Zoom and drag stay off while the selector is open; the cancel handler switches
				// them back on.
				EnableSimpleCardInputEvents(false);
			};

			_simpleCard.onTapBusinessObject += delegate (SimpleBusinessObject p_simpleBO)
			{
				if(onTapSimpleBusinessObject != null)
				{
					onTapSimpleBusinessObject(p_simpleBO);
				}
			};

			EnableSimpleCardInputEvents(true);
		}
		/// <summary>
		/// Initialize Simple View Rulers
		/// </summary>
		/// <param name="p_xAxisValueType">X Axis value type</param>
		/// <param name="p_yAxisValueType">Y Axis value type</param>
		private void InitializeRulers(Card.AxisValueType p_xAxisValueType, Card.AxisValueType p_yAxisValueType)
		{
			_rulers.Initialize(Rulers.RulerType.LEADERBOARDS);
			_rulers.InitializeMaterialsForView(View.ViewType.FRONT_VIEW, ModeType.COMPETE);
			_rulers.SetAlpha(1f);
			// The rulers are set at z = -0.01, just off the z = 0 plane; the bar positions set
			// later all use z 0.
			_rulers.transform.position = new Vector3(0f, 0f, -0.01f);
			_rulers.ChangeRulerType(p_xAxisValueType, p_yAxisValueType);
		}
		/// <summary>
		/// Initialize simple view input shield
		/// </summary>
		private void InitializeInputShield()
		{
			EnableInputShield(false);
		}
		/// <summary>
		/// Calculate the Simple View Card and Rulers Scale and set their positions
		/// </summary>
		/// <param name="p_offsetLeftTop">Card offset from left and top</param>
		/// <param name="p_offsetRightBottom">Card offset from right and bottom</param>
		private void CalculateAndSetCardAndRulersScaleAndPosition(Vector2 p_offsetLeftTop, Vector2 p_offsetRightBottom)
		{
			//Calculate width and height ortho canvas
			float __widthCanvas = (Camera.main.orthographicSize * CameraManager.instance.screenWidth / CameraManager.instance.screenHeight) * 2;
			// Orthographic size is half the view height, so height is twice it and width is height
			// times the screen aspect. Example: size 5 on 1920x1080 gives height 10 and width
			// about 17.78.
			float __heightCanvas = Camera.main.orthographicSize * 2;

			float __rulersOffsetX = _rulers.GetRulersLength(); //Width of the Rulers
			float __rulersOffsetY = _rulers.GetRulersLength();

			// Offsets are fractions of the canvas. Example: with a 20 by 10 canvas, left/top (0.1,
			// 0.1) becomes (2, 1).
			Vector2 __offsetLeftTop = new Vector2(__widthCanvas * p_offsetLeftTop.x, __heightCanvas * p_offsetLeftTop.y);
			Vector2 __offsetRightBottom = new Vector2(__widthCanvas * p_offsetRightBottom.x, __heightCanvas * p_offsetRightBottom.y);

			// Continuing the example with right/bottom (0.1, 0.2), the card is 20 - 4 = 16 wide
			// and 10 - 3 = 7 tall.
			float __widthCard = __widthCanvas - (__offsetLeftTop.x + __offsetRightBottom.x);
			float __heightCard = __heightCanvas - (__offsetLeftTop.y + __offsetRightBottom.y);

			Vector3 __scaleHorizontalBarRulers = new Vector3(__widthCard, __rulersOffsetX, 1);
			Vector3 __scaleVerticalBarRulers = new Vector3(__rulersOffsetY, __heightCard, 1);

			Vector2 __scaleCard = new Vector2(__widthCard, __heightCard);
			// The x part reduces to -W/2 + left offset + cardW/2, and the y part to -H/2 + bottom
			// offset + cardH/2. Example: -10 + 2 + 8 = 0 and -5 + 2 + 3.5 = 0.5.
			Vector3 __cardPosition = new Vector2(-__widthCanvas / 2 + __widthCanvas * ((__offsetLeftTop.x + (__widthCard / 2)) / __widthCanvas), -__heightCanvas / 2 + __heightCanvas * ((__offsetRightBottom.y + (__heightCard / 2)) / __heightCanvas));

			// Size and position must be set before the background bounds are read below, because
			// those bounds come from the card.
			_simpleCard.SetOriginalCardSize(__scaleCard);
			_simpleCard.SetOriginalCardPosition(__cardPosition);

			//Vertical Rulers
			float __rulerVerticalY = _simpleCard.GetBackgroundMinYAndMaxY().x + __rulersOffsetX / 2;
			//Horizontal Rulers
			float __rulerHorizontalX = _simpleCard.GetBackgroundMinXAndMaxX().x + __rulersOffsetY / 2;
			//Calculate the rulers position
			Vector3 __positionHorizontalBarRulers = new Vector3(__cardPosition.x, __rulerVerticalY, 0);
			// The horizontal bar sits at the card's centre x and half a ruler width above the
			// background's bottom edge. The vertical bar sits half a ruler width right of its left
			// edge. Both use the ruler length as their thickness.
			Vector3 __positionVerticalBarRulers = new Vector3(__rulerHorizontalX, __cardPosition.y, 0);

			_rulers.SetHorizontalBarScaleAndPosition(__scaleHorizontalBarRulers, __positionHorizontalBarRulers);
			_rulers.SetVerticalBarScaleAndPosition(__scaleVerticalBarRulers, __positionVerticalBarRulers);

			//Rulers separated special offset (iPhone X and iPad)
			_rulers.SetRulersHorizontalPositionY(_simpleCard.GetBackgroundMinYAndMaxY().x + __rulersOffsetX);
			_rulers.SetVerticalRulersOffsetX(_simpleCard.transform.position.x + __rulersOffsetX);
			_rulers.SetVerticalRulersOffsetY(_simpleCard.transform.position.y);

			// The card is first fitted to show all objects, and only then are the objects and
			// rulers updated, so the rulers read the scaling that the fit produced.
			_simpleCard.ScaleCardToShowAllBusinessObjects(true);
			_simpleCard.UpdateAllBusinessObjectsRepresentation();
			_rulers.UpdateRulers(_simpleCard.GetMinScaling(), _simpleCard.GetMaxScaling(), _simpleCard.GetXAxisValueType(), _simpleCard.GetYAxisValueType(), _simpleCard.GetCardSize());

		}
		/// <summary>
		/// Initialize the simple view scale manager
		/// </summary>
		private void InitializeScaleManager()
		{
			// A new manager is made on each Initialize; the previous one's gestures were cleared
			// by ClearSimpleView.
			_scaleManager = new ScaleManager();
			_scaleManager.ConfigureGestureListener(_simpleCard.GetOriginalCardPosition(), _simpleCard.GetCardSize());
			_scaleManager.EnableInputs(true);
			//Listen when the Card is scaled
			_scaleManager.onUpdateCardScaling += (Vector2 p_minScaling, Vector2 p_maxScaling) =>
			{
				// Every scaling change updates the card limits, the object positions and the ruler
				// labels together, so they stay in step.
				_simpleCard.SetMinMaxScaling(p_minScaling, p_maxScaling);
				_simpleCard.UpdateAllBusinessObjectsRepresentation();
				_rulers.UpdateRulers(p_minScaling, p_maxScaling, _simpleCard.GetXAxisValueType(), _simpleCard.GetYAxisValueType(), _simpleCard.GetCardSize());
			};

			_scaleManager.onStartGestureOnCard += (GestureType p_gestureType) =>
			{
				switch (p_gestureType)
				{
					case GestureType.DRAG:
						{
							// Starting a drag resets the distance counter used by the drag handler
							// below.
							_fingerDragMovementOnScreen = 0f;
						}
						break;
				}
			};

			_scaleManager.onFinishGestureOnCard += (GestureType p_gestureType) =>
			{
			};

			_scaleManager.onDragGesture += (Vector2 p_deltaDrag) =>
			{
				// The x and y deltas are averaged before the absolute value is taken. Example: (6,
				// 2) adds 4, while (5, -5) adds 0. On a 1080-pixel screen the threshold is 10.8.
				_fingerDragMovementOnScreen += Mathf.Abs((p_deltaDrag.x + p_deltaDrag.y) / 2f);
				if (_fingerDragMovementOnScreen > (Screen.height * 0.01f))
				{
					ButtonFingerGesture.currentButton = null;
				}
			};
		}
		/// <summary>
		/// Initialize the simple view trackpad gesture
		/// </summary>
		private void InitializeTrackpadGesture()
		{
		}
		/// <summary>
		/// Initialize Simple View Business Object Selector
		/// </summary>
		private void InitializeSimpleBOSelector()
		{
			_simpleBusinessObjectSelector.AInitialize();
			ListenBusinessObjectSelectorEvents();
		}
		/// <summary>
		/// Listen to events of the simple business object selector
		/// </summary>
		private void ListenBusinessObjectSelectorEvents()
		{
			// Removing before adding keeps one subscription per handler, even when Initialize runs
			// more than once.
			_simpleBusinessObjectSelector.onCancelSelection -= HandleOnBusinessObjectSelectorCancelSelection;
			_simpleBusinessObjectSelector.onCancelSelection += HandleOnBusinessObjectSelectorCancelSelection;

			_simpleBusinessObjectSelector.onSelectBusinessObject -= HandleOnBusinessObjectSelectorSelectBusinessObject;
			_simpleBusinessObjectSelector.onSelectBusinessObject += HandleOnBusinessObjectSelectorSelectBusinessObject;

			_simpleBusinessObjectSelector.onBusinessObjectSelectorStartOpen -= HandleOnBusinessObjectSelectorStartOpen;
			_simpleBusinessObjectSelector.onBusinessObjectSelectorStartOpen += HandleOnBusinessObjectSelectorStartOpen;

			_simpleBusinessObjectSelector.onBusinessObjectSelectorFinishOpen -= HandleOnBusinessObjectSelectorFinishOpen;
			_simpleBusinessObjectSelector.onBusinessObjectSelectorFinishOpen += HandleOnBusinessObjectSelectorFinishOpen;

			_simpleBusinessObjectSelector.onBusinessObjectSelectorStartHide -= HandleOnBusinessObjectSelectorStartHide;
			_simpleBusinessObjectSelector.onBusinessObjectSelectorStartHide += HandleOnBusinessObjectSelectorStartHide;

			_simpleBusinessObjectSelector.onBusinessObjectSelectorFinishHide -= HandleOnBusinessObjectSelectorFinishHide;
			_simpleBusinessObjectSelector.onBusinessObjectSelectorFinishHide += HandleOnBusinessObjectSelectorFinishHide;
		}
		#region SIMPLE_BO_SELECTOR_HANDLERS
		private void HandleOnBusinessObjectSelectorCancelSelection(List<SimpleBusinessObject> p_listBusinessObjectInstances)
		{
			// Cancelling shows the hidden objects again, drops any pressed button and turns card
			// input back on.
			TurnOnBusinessObjectsFromSelector(p_listBusinessObjectInstances);
			ButtonFingerGesture.currentButton = null;
			EnableSimpleCardInputEvents(true);
		}

		public void HandleOnBusinessObjectSelectorStartOpen()
		{
			if(onSimpleBusinessSelectorObjectStartOpen != null)
			{
				onSimpleBusinessSelectorObjectStartOpen();
			}
		}

		public void HandleOnBusinessObjectSelectorFinishOpen()
		{
			if (onSimpleBusinessSelectorObjectFinishOpen != null)
			{
				onSimpleBusinessSelectorObjectFinishOpen();
			}
		}

		public void HandleOnBusinessObjectSelectorStartHide()
		{
			if (onSimpleBusinessSelectorObjectStartClose != null)
			{
				onSimpleBusinessSelectorObjectStartClose();
			}
		}

		public void HandleOnBusinessObjectSelectorFinishHide()
		{
			if (onSimpleBusinessObjectFinishClose != null)
			{
				onSimpleBusinessObjectFinishClose();
			}
		}

		public void HandleOnBusinessObjectSelectorHide()
		{
			// Closes the selector and despawns its object instances.
			_simpleBusinessObjectSelector.CloseAndDespawnBusinessObjectInstances();
		}

		private void HandleOnBusinessObjectSelectorSelectBusinessObject(SimpleBusinessObject.SimpleBusinessObjectType p_selectedBusinessObjectType, int p_selectedSimpleBOinstanceID, List<SimpleBusinessObject> p_listBusinessObjectInstances)
		{
			TurnOnBusinessObjectsFromSelector(p_listBusinessObjectInstances);
			// The card object is found by instance ID and passed to subscribers together with the
			// selector's instance list.
			SimpleBusinessObject __selectedBussinessObject = _simpleCard.GetSimpleBussinessObjectByInstanceID(p_selectedSimpleBOinstanceID);
			ButtonFingerGesture.currentButton = null;
			if (onBusinessObjectSelectorSelectBusinessObject != null)
			{
				onBusinessObjectSelectorSelectBusinessObject(p_selectedBusinessObjectType, __selectedBussinessObject, p_listBusinessObjectInstances);
			}
		}

		private void TurnOnBusinessObjectsFromSelector(List<SimpleBusinessObject> p_listBusinessObjectInstances)
		{
			for (int i = 0; i < p_listBusinessObjectInstances.Count; i++)
			{
				p_listBusinessObjectInstances[i].gameObject.SetActive(true);
				// Scale is reset to one as each object is shown again.
				p_listBusinessObjectInstances[i].transform.localScale = Vector3.one;
			}
		}
		#endregion
		public void OnUpdate()
		{
			// Zoom and drag are checked only while the global gesture flag is set; the
			// null-conditional covers calls made before Initialize.
			if (FingerGestureListener._gesturesEnabled)
			{
				_scaleManager?.CheckForZoomAndDragGesture(_simpleCard.GetMinScaling(), _simpleCard.GetMaxScaling(), _simpleCard.GetXAxisValueType());
			}

			// The picker is updated only while it is open.
			if (_simpleBusinessObjectSelector != null && _simpleBusinessObjectSelector.selectorState == SimpleBusinessObjectSelector.SelectorStateType.OPEN)
			{
				_simpleBusinessObjectSelector.AUpdate();
			}
		}

		/// <summary>
		/// Enables the input events of the Simple Card (Scale and Trackpad)
		/// </summary>
		public void EnableSimpleCardInputEvents(bool p_value)
		{
			// The scale manager may not exist yet when this is reached from InitializeSimpleCard;
			// the trackpad part is still called.
			if(_scaleManager != null)
			{
				_scaleManager.EnableInputs(p_value);
			}
			EnableSimpleCardTrackpadInputEvents(p_value);
		}
		/// <summary>
		/// Enables the input events of the Simple Card (Trackpad)
		/// </summary>
		private void EnableSimpleCardTrackpadInputEvents(bool p_value)
		{
		}

		/// <summary>
		/// Enables/Disables the Input Shield
		/// </summary>
		/// <param name="p_enable">true --> enables / false --> disables</param>
		public void EnableInputShield(bool p_enable = true)
		{
			_inputShield.SetActive(p_enable);
		}

		/// <summary>
		/// Enables/disables Simple BO to be picked with the finger
		/// </summary>
		/// <param name="p_enable">Whether to enable/disable SimpleBOs</param>
		public void SetListSimpleBusinessObjectEnable(bool p_enable)
		{
			// Colliders decide whether objects can be picked by finger; the card does the work.
			_simpleCard.SetBusinessObjectCollidersEnabled(p_enable);
		}
		/// <summary>
		/// Clears Simple View Listener
		/// </summary>
		public void ClearSimpleView()
		{
			// The manager itself is kept; the next Initialize replaces it.
			if(_scaleManager != null)
				_scaleManager.ClearGestureListener();

			onTapSimpleBusinessObject = null;
			onBusinessObjectSelectorSelectBusinessObject = null;
		}

		public SimpleCard GetSimpleCard()
		{
			return _simpleCard;
		}

		public Rulers GetRulers()
		{
			return _rulers;
		}
		#endregion
	}
}
