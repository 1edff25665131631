using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza;

namespace Beltato {
#pragma warning disable 0649
	/// <summary>
	/// Holds gesture state between calls, so one instance should serve one card's input for as long
	/// as a gesture lasts.
	/// </summary>
	public class ScaleManager {
		#region --- Structs ---

		/// <summary>
		/// Snapshot of a pointer position, its per-frame screen delta and, for two-finger input,
		/// the finger spacing, passed to HandleDragGesture and HandlePinchGesture.
		/// </summary>
		public class InputData {
			#region - Variables -

			private Vector2 _screenPosition;
			private Vector2 _deltaScreenPosition;
			/// <summary>
			/// The two-argument constructor leaves this at zero. Only the finger and trackpad
			/// branch of HandlePinchGesture reads it, and that branch divides by a value derived
			/// from it, so those callers must supply a nonzero spacing.
			/// </summary>
			private float _fingerDistance;

			#endregion

			#region - Properties -

			public Vector2 ScreenPosition {
				get { return _screenPosition; }
			}

			public Vector2 DeltaScreenPosition {
				get { return _deltaScreenPosition; }
			}

			public float FingerDistance {
				get { return _fingerDistance; }
			}
			#endregion

			#region Constructors

			/// <summary>
			/// Kept private so an instance cannot be built without positions.
			/// </summary>
			private InputData() { }

			public InputData(Vector2 p_position, Vector2 p_deltaPosition) {
				_screenPosition = p_position;
				_deltaScreenPosition = p_deltaPosition;
			}

			public InputData(Vector2 p_position, Vector2 p_deltaPosition, float p_fingerDistance) {
				_screenPosition = p_position;
				_deltaScreenPosition = p_deltaPosition;
				_fingerDistance = p_fingerDistance;
			}
			#endregion

			/// <summary>
			/// Builds pinch input from two tracked fingers. The IDs come from the simulator's
			/// active list while simulating, otherwise from Input.touches. There must be at least
			/// two IDs and both must be keys of the dictionary, or the list index or dictionary
			/// lookup throws.
			/// </summary>
			public static explicit operator InputData(Dictionary<int, InputInfo> p_dictInputInfo) {
				List<int> listActiveFingersIDs = new List<int>();

				if (InputSimulatorCore.isSimulating) {
					listActiveFingersIDs = InputSimulatorCore.activeFingersID;
				} else {
					for (int i = 0; i < Input.touches.Length; i++) {
						listActiveFingersIDs.Add(Input.touches[i].fingerId);
					}
				}

				// Example: fingers at (100,200) and (400,600) give a distance of 500 and a screen
				// position of (500+100, 500+200) = (600,700). Deltas of (4,0) and (0,-2) average
				// to (2,-1).
				float fingerDistance = Vector2.Distance(p_dictInputInfo[listActiveFingersIDs[0]].currentScreenPosition,
														p_dictInputInfo[listActiveFingersIDs[1]].currentScreenPosition);
				Vector2 screenPosition = new Vector2(fingerDistance + Mathf.Min(p_dictInputInfo[listActiveFingersIDs[0]].currentScreenPosition.x,
																				p_dictInputInfo[listActiveFingersIDs[1]].currentScreenPosition.x),
													 fingerDistance + Mathf.Min(p_dictInputInfo[listActiveFingersIDs[0]].currentScreenPosition.y,
																				p_dictInputInfo[listActiveFingersIDs[1]].currentScreenPosition.y));
				Vector2 deltaScreenPosition = (p_dictInputInfo[listActiveFingersIDs[0]].deltaScreenPosition +
											   p_dictInputInfo[listActiveFingersIDs[1]].deltaScreenPosition) / 2;

				return new InputData(screenPosition, deltaScreenPosition, fingerDistance);
			}
		}

		/// <summary>
		/// Mutable record for one finger, stored in _dictInputInfo under its finger ID and
		/// rewritten on every frame in which that finger is seen.
		/// </summary>
		public class InputInfo {
			public int id;
			/// <summary>
			/// Set only by the constructor; later frames update the current and delta fields
			/// instead.
			/// </summary>
			public Vector3 startScreenPosition;

			public Vector3 currentScreenPosition;
			public Vector3 deltaScreenPosition;
			public TouchPhase touchPhase;

			public InputInfo(int p_id, Vector3 p_startPos) {
				id = p_id;
				startScreenPosition = p_startPos;
			}

			/// <summary>
			/// Used for one-finger drags. The z of both vectors is dropped and FingerDistance stays
			/// zero, which the drag math does not read.
			/// </summary>
			public static implicit operator InputData(InputInfo p_inputInfo) {
				return new InputData(p_inputInfo.currentScreenPosition, p_inputInfo.deltaScreenPosition);
			}
		}
		#endregion

		#region - Varibles -

		/// <summary>
		/// Read by CheckIfScaleIsOutOfBounds to size how far below zero the minimum x scale may sit
		/// before it is pulled back.
		/// </summary>
		public const float xOffsetMultiplier = 0.1f;				// 10% of card width
		public const float yOffsetMultiplier = 0.25f;               // 25% of card width
		public const float xOffsetCard = 0.5f;                      // In world units
		/// <summary>
		/// Also the full duration passed to the elastic tween, scaled down by how far the bounds
		/// overshoot.
		/// </summary>
		public const float yOffsetCard = 0.75f;                     // In world units
		public const float minimumAxisScale = 0.001f;

		private const float _constPinchSensitivity = -0.0011f;      // Pinch Mobile Sensitivity
		/// <summary>
		/// Mouse scroll pinch only. One scroll step of +1 shifts the range by range × (-1/3) ×
		/// 0.15, which is -5% of the range, so the window narrows by 2.5% at each end.
		/// </summary>
		private const float _constMousePinchSensitivity = 0.15f;    // Pinch Desktop Sensitivity
		private const float _constTrackpadPinchSensitivity = -0.0001f;    // Pinch Trackpad Sensitivity
		private const float _constDragSensitivity = -0.0011f;        // Drag Sensitivity

		/// <summary>
		/// Screen-space rectangle of the gesture area, set by ConfigureGestureListener. Every
		/// displacement fraction in this class is measured against it.
		/// </summary>
		private Vector2 _maxScreenRestriction = Vector2.zero;
		private Vector2 _minScreenRestriction = Vector2.zero;

		/// <summary>
		/// Gesture owned by the mouse and trackpad paths; the touch paths track drag and pinch
		/// separately in the two states below.
		/// </summary>
		private GestureType _currentGesture = GestureType.NONE;
		/// <summary>
		/// Touch state machine: NONE becomes BEGIN for exactly one call, then UPDATE, then FINISH,
		/// which is reset to NONE in the same call.
		/// </summary>
		private GestureStateType _currentDragState = GestureStateType.NONE;
		private GestureStateType _currentPinchState = GestureStateType.NONE;
		/// <summary>
		/// Chooses the pinch formula in HandlePinchGesture. Mouse input is handled only while this
		/// is MOUSE or NONE.
		/// </summary>
		private InputType _currentInputType = InputType.NONE;
		private List<Vector2> _listStartTouchesPosition;
		/// <summary>
		/// Mouse pseudo-touches: key 10 is the held left button (drag), key 11 is an ongoing scroll
		/// (pinch). Which keys are present decides the mouse gesture.
		/// </summary>
		private Dictionary<int, Vector2> _dictMouseTouches = new Dictionary<int, Vector2>();
		/// <summary>
		/// Last drag position, used to compute drag deltas and to skip Moved frames with no
		/// movement; zeroed when key 10 ends.
		/// </summary>
		private Vector2 _mouseDragLastClick;
		private Vector2 _mousePinchLastClick;

		private bool _gestureListenerConfigured;
		private bool _inputsEnabled;
		/// <summary>
		/// Set when the pointer is outside the screen rectangle. It is recomputed only while no
		/// gesture is active, so a gesture that began inside keeps running when the pointer leaves.
		/// </summary>
		private bool _isInputRestricted;

		/// <summary>
		/// Mouse begin stores max minus min. Finger and trackpad begin store that range times
		/// finger distance over screen size, so HandlePinchGesture can divide by the current
		/// distance ratio.
		/// </summary>
		private Vector2 _initialScalingRange;
		/// <summary>
		/// Scale value that sat under the pointer at gesture start; updates shift the bounds so the
		/// current pointer maps back to this value.
		/// </summary>
		private Vector2 _initialInputScaling;
		/// <summary>
		/// Bounds captured at gesture start. Every update offsets from these rather than from the
		/// previous frame, so results do not accumulate.
		/// </summary>
		private Vector2 _initialMinCardScale;
		private Vector2 _initialMaxCardScale;

		/// <summary>
		/// Tracked touches keyed by finger ID. Its count (1 or 2) selects drag or pinch in the
		/// touch state machines.
		/// </summary>
		private Dictionary<int, InputInfo> _dictInputInfo = new Dictionary<int, InputInfo>();

		/// <summary>
		/// Receives the new minimum and maximum scale on every drag or pinch update and on every
		/// elastic tween step.
		/// </summary>
		public event Action<Vector2, Vector2> onUpdateCardScaling;
		public event Action<GestureType> onFinishGestureOnCard;
		public event Action<GestureType> onStartGestureOnCard;
		public event Action<Vector2> onDragGesture;

		/// <summary>
		/// Created on first use by StartElasticMovmentFromScaleToScale and cancelled whenever a new
		/// drag or pinch begins, so the bounce does not fight the new gesture.
		/// </summary>
		private Albeza.TweenService.ITweenService _elasticScaleTweenService;
		/// <summary>
		/// Previous frame's scroll delta, used to detect the first and last frames of a scroll so
		/// they can be sent as Began and Ended.
		/// </summary>
		private Vector2 _lastMouseScrollDelta = Vector2.zero;
		#endregion

		#region - Public Methods -

		/// <summary>
		/// Converts the opposite corners of the world rectangle to screen points with the main
		/// camera; z is dropped. The dimensions must be nonzero, because later math divides by the
		/// resulting screen width and height.
		/// </summary>
		public void ConfigureGestureListener(Vector2 p_gestureWorldCenterPosition, Vector2 p_gestureWorldDimensions) {
			_maxScreenRestriction = Camera.main.WorldToScreenPoint(new Vector2(p_gestureWorldCenterPosition.x + (p_gestureWorldDimensions.x / 2),
																			   p_gestureWorldCenterPosition.y + (p_gestureWorldDimensions.y / 2)));
			_minScreenRestriction = Camera.main.WorldToScreenPoint(new Vector2(p_gestureWorldCenterPosition.x - (p_gestureWorldDimensions.x / 2),
																			   p_gestureWorldCenterPosition.y - (p_gestureWorldDimensions.y / 2)));
			_gestureListenerConfigured = true;
		}

		/// <summary>
		/// Removes all event subscribers and resets mouse and gesture state.
		/// ConfigureGestureListener and EnableInputs(true) are both needed again before any gesture
		/// is handled.
		/// </summary>
		public void ClearGestureListener() {
			onUpdateCardScaling = null;
			onFinishGestureOnCard = null;
			onStartGestureOnCard = null;
			onDragGesture = null;
			_dictMouseTouches.Clear();
			_currentGesture = GestureType.NONE;
			_currentInputType = InputType.NONE;
			_mouseDragLastClick = Vector2.zero;
			_lastMouseScrollDelta = Vector2.zero;
			_gestureListenerConfigured = false;
			_inputsEnabled = false;
			_isInputRestricted = false;
		}

		/// <summary>
		/// Per-frame entry point. The min and max passed in are the card's current bounds: they are
		/// captured when a gesture begins and checked for overshoot when it ends.
		/// </summary>
		public void CheckForZoomAndDragGesture(Vector2 p_minScaling, Vector2 p_maxScaling, Card.AxisValueType p_axisType) {
			if (_inputsEnabled == false)
				return;

			if (!_gestureListenerConfigured)
				return;

			#region Check for restricted input (No gesture OR actual gesture)
			// Points exactly on an edge count as inside, since only strict greater-than and
			// less-than comparisons mark input as restricted.
			if (InputSimulatorCore.isSimulating == false) {
				if (_currentGesture == GestureType.NONE && _currentDragState == GestureStateType.NONE && _currentPinchState == GestureStateType.NONE) {
					if (Input.mousePosition.x > _maxScreenRestriction.x || Input.mousePosition.x < _minScreenRestriction.x) {
						_isInputRestricted = true;
					} else {
						if (Input.mousePosition.y > _maxScreenRestriction.y || Input.mousePosition.y < _minScreenRestriction.y) {
							_isInputRestricted = true;
						} else {
							_isInputRestricted = false;
						}
					}
				}
			} else {
				if (_currentGesture == GestureType.NONE && _currentDragState == GestureStateType.NONE && _currentPinchState == GestureStateType.NONE) {
					if (InputSimulatorCore.touchScreenPosition.x > _maxScreenRestriction.x || InputSimulatorCore.touchScreenPosition.x < _minScreenRestriction.x) {
						_isInputRestricted = true;
					} else {
						if (InputSimulatorCore.touchScreenPosition.y > _maxScreenRestriction.y || InputSimulatorCore.touchScreenPosition.y < _minScreenRestriction.y) {
							_isInputRestricted = true;
						} else {
							_isInputRestricted = false;
						}
					}
				}
			}
			#endregion
			#region Desktop simulation
			// Real-device path: only the mouse is read here. Touches while simulating go through
			// HandleSimulatedTouch.
			if (InputSimulatorCore.isSimulating == false) {
				if (_currentInputType == InputType.MOUSE || _currentInputType == InputType.NONE) {
					// Check for mouse
					if (Input.GetMouseButtonDown(0) == true) {
						// Only one branch runs per frame: Began on the press frame, Moved while
						// held, Ended on the release frame.
						HandleMouseTouch(p_minScaling, p_maxScaling, 10, Input.mousePosition, TouchPhase.Began, GestureType.DRAG, p_axisType); // Use fingerID = 10 for mouse touch
					} else if (Input.GetMouseButton(0) == true) {
						HandleMouseTouch(p_minScaling, p_maxScaling, 10, Input.mousePosition, TouchPhase.Moved, GestureType.DRAG, p_axisType);
					} else if (Input.GetMouseButtonUp(0) == true) {
						HandleMouseTouch(p_minScaling, p_maxScaling, 10, Input.mousePosition, TouchPhase.Ended, GestureType.DRAG, p_axisType);
					}

					// Scroll acts as a pinch. The first nonzero frame after a zero frame sends
					// Began then Moved in the same call, and the first zero frame after scrolling
					// sends Ended.
					Vector2 mouseScrollDelta = Input.mouseScrollDelta;
					if (mouseScrollDelta != Vector2.zero) {
						if (_lastMouseScrollDelta == Vector2.zero) {
							// Mouse scroll start
							HandleMouseTouch(p_minScaling, p_maxScaling, 11, Input.mousePosition, TouchPhase.Began, GestureType.PINCH, p_axisType);
						}

						// Mouse scroll update
						HandleMouseTouch(p_minScaling, p_maxScaling, 11, Input.mousePosition, TouchPhase.Moved, GestureType.PINCH, p_axisType);
						_lastMouseScrollDelta = mouseScrollDelta;
					} else {
						if (_lastMouseScrollDelta != Vector2.zero && Input.mouseScrollDelta == Vector2.zero) {
							// Mouse scroll end
							HandleMouseTouch(p_minScaling, p_maxScaling, 11, Input.mousePosition, TouchPhase.Ended, GestureType.PINCH, p_axisType);
							_lastMouseScrollDelta = Vector2.zero;
						}
					}
				}
			} else {
				// Simulated fingers use their own state machine, which sets _currentInputType to
				// FINGER.
				HandleSimulatedTouch(p_minScaling, p_maxScaling, p_axisType);
			}
			#endregion
		}

		#region Get / Set
		public bool GetInputsEnabled() {
			return _inputsEnabled;
		}

		/// <summary>
		/// Disabling clears every state and dictionary without raising onFinishGestureOnCard or
		/// running the bounce check.
		/// </summary>
		public void EnableInputs(bool p_value) {
			_inputsEnabled = p_value;
			if (_inputsEnabled == false) {
				_currentDragState = GestureStateType.NONE;
				_currentPinchState = GestureStateType.NONE;
				_currentInputType = InputType.NONE;
				_currentGesture = GestureType.NONE;
				_dictInputInfo?.Clear();
				_listStartTouchesPosition?.Clear();
				_dictMouseTouches?.Clear();
			}
		}

		#endregion
		#endregion

		/// <summary>
		/// Shared handler for the mouse button (key 10, drag) and scroll (key 11, pinch). Began
		/// captures the initial bounds, Moved forwards to the drag or pinch math, and Ended runs
		/// the bounce check and finish event.
		/// </summary>
		private void HandleMouseTouch(Vector2 p_minScaling, Vector2 p_maxScaling, int p_fingedUniqueID, Vector2 p_touchPosition, TouchPhase p_phase, GestureType p_gestureType, Card.AxisValueType p_axisType) {
			// This guard covers every phase, but because the flag only changes while idle, a
			// gesture that began unrestricted still receives its Moved and Ended calls.
			if (_isInputRestricted == true)
				return;

			switch (p_phase) {
				case TouchPhase.Began:
					_currentGesture = p_gestureType;
					_currentInputType = InputType.MOUSE;
					_listStartTouchesPosition = new List<Vector2>();

					// Size of the screen rectangle, used to turn the pointer position into a
					// 0-to-1 fraction.
					float height = _maxScreenRestriction.y - _minScreenRestriction.y;
					float width = _maxScreenRestriction.x - _minScreenRestriction.x;

					switch (_currentGesture) {
						case GestureType.DRAG:
							// Stops any running elastic bounce so its callbacks do not overwrite
							// the bounds this drag will produce.
							if (_elasticScaleTweenService != null)
								_elasticScaleTweenService.CancelTween();

							if (_dictMouseTouches.ContainsKey(p_fingedUniqueID) == false) {
								_dictMouseTouches.Add(p_fingedUniqueID, Input.mousePosition);
							}
							_mouseDragLastClick = Input.mousePosition;
							_initialMinCardScale = p_minScaling;
							_initialMaxCardScale = p_maxScaling;
							_initialScalingRange.x = p_maxScaling.x - p_minScaling.x;
							_initialScalingRange.y = p_maxScaling.y - p_minScaling.y;
							// Example: rectangle x from 100 to 500 (width 400) and touch at x=200
							// give 0.25; with min 0 and max 8, the value under the pointer is
							// 0.25×8+0 = 2.
							float xDisplacement = (p_touchPosition.x - _minScreenRestriction.x) / width;
							float yDisplacement = (p_touchPosition.y - _minScreenRestriction.y) / height;
							_initialInputScaling.x = (xDisplacement * (p_maxScaling.x - p_minScaling.x)) + p_minScaling.x;
							_initialInputScaling.y = (yDisplacement * (p_maxScaling.y - p_minScaling.y)) + p_minScaling.y;
							if (onStartGestureOnCard != null) {
								onStartGestureOnCard(GestureType.DRAG);
							}
							break;

						case GestureType.PINCH:
							if (_dictMouseTouches.ContainsKey(p_fingedUniqueID) == false) {
								_dictMouseTouches.Add(p_fingedUniqueID, Input.mousePosition);
							}
							_initialMinCardScale = p_minScaling;
							_initialMaxCardScale = p_maxScaling;
							_initialScalingRange.x = p_maxScaling.x - p_minScaling.x;
							_initialScalingRange.y = p_maxScaling.y - p_minScaling.y;
							float xPinchDisplacement = (p_touchPosition.x - _minScreenRestriction.x) / width;
							float yPinchDisplacement = (p_touchPosition.y - _minScreenRestriction.y) / height;
							_initialInputScaling.x = (xPinchDisplacement * (p_maxScaling.x - p_minScaling.x)) + p_minScaling.x;
							_initialInputScaling.y = (yPinchDisplacement * (p_maxScaling.y - p_minScaling.y)) + p_minScaling.y;
							if (onStartGestureOnCard != null) {
								onStartGestureOnCard(GestureType.PINCH);
							}
							break;
					}
					break;

				case TouchPhase.Moved:
					// This is called just because input properties are cached, but input position don't change
					if (_currentGesture == GestureType.DRAG && _mouseDragLastClick == (Vector2)Input.mousePosition) {
						return;
					}

					// With only the drag touch active, the gesture is a drag
					if (_dictMouseTouches.ContainsKey(10) && !_dictMouseTouches.ContainsKey(11))
						_currentGesture = GestureType.DRAG;

					// The same scroll amount is used for both delta components, so the mouse pinch
					// branch scales both axes together.
					float mouseScrollDelataY = Input.mouseScrollDelta.y;

					// After a scroll ends while the button is still held, key 10 remains, so the
					// check above turns the next Moved back into a drag.
					switch (_currentGesture) {
						case GestureType.PINCH:
							HandlePinchGesture(new InputData(Input.mousePosition, new Vector2(mouseScrollDelataY,mouseScrollDelataY)));
							break;
							
						case GestureType.DRAG:
							// Delta against the last processed position, which is then advanced so
							// the next frame measures only new movement.
							Vector2 deltaTouchPosition = p_touchPosition - _mouseDragLastClick;
							HandleDragGesture(new InputData(p_touchPosition, deltaTouchPosition));
							_mouseDragLastClick = p_touchPosition;
							break;
					}
					break;

				case TouchPhase.Ended:
					AudioManager.instance.StopContinuousSound();
					// Uses the bounds the caller passes on this frame, which reflect the gesture's
					// last update.
					CheckIfScaleIsOutOfBounds(p_minScaling, p_maxScaling, p_axisType);

					if (onFinishGestureOnCard != null) {
						onFinishGestureOnCard(_currentGesture);
					}
					// Only the drag key owns _mouseDragLastClick; ending a scroll leaves it
					// unchanged.
					if (_dictMouseTouches.ContainsKey(p_fingedUniqueID)) {
						if (p_fingedUniqueID == 10)
							_mouseDragLastClick = Vector2.zero;
					}
					_dictMouseTouches.Remove(p_fingedUniqueID);
					// The gesture is cleared only when no mouse key is left, so releasing one key
					// while the other is active keeps the gesture alive.
					if (_dictMouseTouches.Count == 0) {
						_listStartTouchesPosition?.Clear();
						_currentGesture = GestureType.NONE;
						_currentInputType = InputType.NONE;
					}
					break;
			}
		}

		/// <summary>
		/// Mirrors the simulator's fingers into _dictInputInfo, advances the drag and pinch state
		/// machines from the finger count, then handles finish, update and begin in that order.
		/// </summary>
		private void HandleSimulatedTouch(Vector2 p_minScaling, Vector2 p_maxScaling, Card.AxisValueType p_axisType) {
			// Handle if there's an INPUT RESTRICTION OR MORE THAN 2 FINGERS TOUCHING THE SURFACE
			if (_isInputRestricted == true || InputSimulatorCore.fingersCount > 2) {
				// Force-ends any active gesture, raising a finish event for each one that was
				// running, and drops all tracked fingers so the next allowed frame starts from
				// NONE.
				if (_currentDragState != GestureStateType.NONE || _currentPinchState != GestureStateType.NONE) {
					CheckIfScaleIsOutOfBounds(p_minScaling, p_maxScaling, p_axisType);
					if (_currentDragState != GestureStateType.NONE) {
						if (onFinishGestureOnCard != null)
							onFinishGestureOnCard(GestureType.DRAG);
					}
					if (_currentPinchState != GestureStateType.NONE) {
						if (onFinishGestureOnCard != null)
							onFinishGestureOnCard(GestureType.PINCH);
					}
					_currentDragState = GestureStateType.NONE;
					_currentPinchState = GestureStateType.NONE;
					_dictInputInfo.Clear();
				}
				return;
			}

			// A finger is added on BEGIN, removed on FINISH or NONE, and otherwise has its
			// position, delta and converted phase refreshed.
			foreach (KeyValuePair<int, SimulatedFinger> activeFinger in InputSimulatorCore.fingers) {
				// Add new ones if they dont exist
				if (activeFinger.Value.phase == SimulatedFingerStateType.BEGIN) {
					if (!_dictInputInfo.ContainsKey(activeFinger.Key)) {
						InputInfo fingerInfo = new InputInfo(activeFinger.Key, activeFinger.Value.position);
						_dictInputInfo.Add(activeFinger.Key, fingerInfo);
						_currentInputType = InputType.FINGER;
					}
				}
				// Delete ended or cancelled fingers
				if (activeFinger.Value.phase == SimulatedFingerStateType.FINISH || activeFinger.Value.phase == SimulatedFingerStateType.NONE) {
					if (_dictInputInfo.ContainsKey(activeFinger.Key)) {
						_dictInputInfo.Remove(activeFinger.Key);
					}
					if (_dictInputInfo.Count == 0) {
						_currentInputType = InputType.NONE;
					}
				}

				// Set the correct values for input phase, position and delta position for each key active
				int activeFingerIndex = activeFinger.Key;
				if (_dictInputInfo.ContainsKey(activeFingerIndex)) {
					_dictInputInfo[activeFingerIndex].currentScreenPosition = activeFinger.Value.position;
					_dictInputInfo[activeFingerIndex].deltaScreenPosition = activeFinger.Value.deltaPosition;
					_dictInputInfo[activeFingerIndex].touchPhase = ConvertSimulatedPhaseToTouchPhase(activeFinger.Value.phase);
				}
			}

			// Handle if there's NOT ACTIVE INPUTS OR MORE THAN 2 FINGERS
			if (_dictInputInfo.Count == 0 || _dictInputInfo.Count > 2) {
				if (_currentDragState != GestureStateType.NONE) {
					_currentDragState = GestureStateType.FINISH;
				}
				if (_currentPinchState != GestureStateType.NONE) {
					_currentPinchState = GestureStateType.FINISH;
				}
			}
			// Handle start and update of DRAG gesture, with ONLY ONE finger touching the surface
			else if (_dictInputInfo.Count == 1) {
				// One finger: an active pinch is finished. The drag spends one call in BEGIN,
				// where its start values are captured, and runs updates from the next call on.
				if (_currentPinchState != GestureStateType.NONE) {
					_currentPinchState = GestureStateType.FINISH;
				}
				if (_currentDragState == GestureStateType.NONE) {
					_currentDragState = GestureStateType.BEGIN;
				} else if (_currentDragState == GestureStateType.BEGIN) {
					_currentDragState = GestureStateType.UPDATE;
				}
			}
			// Handle start and update of PINCH gesture, with ONLY TWO fingers touching the surface
			else if (_dictInputInfo.Count == 2) {
				// Two fingers: an active drag is finished and the pinch follows the same one-call
				// BEGIN then UPDATE sequence.
				if (_currentDragState != GestureStateType.NONE) {
					_currentDragState = GestureStateType.FINISH;
				}
				if (_currentPinchState == GestureStateType.NONE) {
					_currentPinchState = GestureStateType.BEGIN;
				} else if (_currentPinchState == GestureStateType.BEGIN) {
					_currentPinchState = GestureStateType.UPDATE;
				}
			}

			// Save the values of the relevant drag input if exist
			InputInfo dragInput = null;
			// The drag uses the first entry of the dictionary, which is the only entry when the
			// count is one.
			if (_currentDragState == GestureStateType.BEGIN || _currentDragState == GestureStateType.UPDATE) {
				foreach (KeyValuePair<int, InputInfo> kp in _dictInputInfo) {
					dragInput = kp.Value;
					break;
				}
			}

			// Handle finish on DRAG gesture
			if (_currentDragState == GestureStateType.FINISH) {
				// The bounce check is skipped when a pinch is just beginning, as in a
				// one-to-two-finger change, so the new gesture keeps the current bounds.
				_currentDragState = GestureStateType.NONE;
				if (_currentPinchState != GestureStateType.BEGIN)
					CheckIfScaleIsOutOfBounds(p_minScaling, p_maxScaling, p_axisType);
				if (onFinishGestureOnCard != null)
					onFinishGestureOnCard(GestureType.DRAG);
			}
			// Handle finish on PINCH gesture
			if (_currentPinchState == GestureStateType.FINISH) {
				_currentPinchState = GestureStateType.NONE;
				if (_currentDragState != GestureStateType.BEGIN)
					CheckIfScaleIsOutOfBounds(p_minScaling, p_maxScaling, p_axisType);
				if (onFinishGestureOnCard != null)
					onFinishGestureOnCard(GestureType.PINCH);
			}

			// Handle update on DRAG gesture
			if (_currentDragState == GestureStateType.UPDATE) {
				// Updates run before the begin block below, so a gesture emits no scale update on
				// its BEGIN call and works from values captured on the previous call.
				HandleDragGesture(dragInput);
			}
			// Handle update on PINCH gesture
			if (_currentPinchState == GestureStateType.UPDATE) {
				// The conversion needs the simulator's first two active IDs to be tracked in
				// _dictInputInfo.
				HandlePinchGesture((InputData)_dictInputInfo);
			}

			// Captures the drag start from this call's finger position: bounds, plus the scale
			// value under the finger.
			if (_currentDragState == GestureStateType.BEGIN) {
				if (_elasticScaleTweenService != null)
					_elasticScaleTweenService.CancelTween();

				float heightD = _maxScreenRestriction.y - _minScreenRestriction.y;
				float widthD = _maxScreenRestriction.x - _minScreenRestriction.x;
				_initialMinCardScale = p_minScaling;
				_initialMaxCardScale = p_maxScaling;
				float xDisplacementD = (dragInput.currentScreenPosition.x - _minScreenRestriction.x) / widthD;
				float yDisplacementD = (dragInput.currentScreenPosition.y - _minScreenRestriction.y) / heightD;
				_initialInputScaling.x = (xDisplacementD * (p_maxScaling.x - p_minScaling.x)) + p_minScaling.x;
				_initialInputScaling.y = (yDisplacementD * (p_maxScaling.y - p_minScaling.y)) + p_minScaling.y;
				if (onStartGestureOnCard != null) {
					onStartGestureOnCard(GestureType.DRAG);
				}
			}
			if (_currentPinchState == GestureStateType.BEGIN) {
				if (_elasticScaleTweenService != null)
					_elasticScaleTweenService.CancelTween();

				// While simulating, the simulator's active list is used directly; the
				// Input.touches branch applies only outside simulation.
				List<int> activeFingersID = new List<int>();
				if (InputSimulatorCore.isSimulating) {
					activeFingersID = InputSimulatorCore.activeFingersID;
				} else {
					for (int i = 0; i < Input.touches.Length; i++) {
						activeFingersID.Add(Input.touches[i].fingerId);
					}
				}
				float distance = Mathf.Abs(Vector2.Distance(_dictInputInfo[activeFingersID[0]].currentScreenPosition,
															_dictInputInfo[activeFingersID[1]].currentScreenPosition));
				float heightP = _maxScreenRestriction.y - _minScreenRestriction.y;
				float widthP = _maxScreenRestriction.x - _minScreenRestriction.x;
				float xInputScale = distance / widthP;
				float yInputScale = distance / heightP;

				_initialMinCardScale = p_minScaling;
				_initialMaxCardScale = p_maxScaling;
				// Example: range 10, width 800 and start distance 200 store 2.5; at distance 400
				// HandlePinchGesture computes 2.5 / (400/800) = 5, halving the range.
				_initialScalingRange.x = (p_maxScaling.x - p_minScaling.x) * xInputScale;
				_initialScalingRange.y = (p_maxScaling.y - p_minScaling.y) * yInputScale;

				// Same anchor formula as the dictionary conversion to InputData, so begin and
				// update positions agree.
				float xPos = distance + Mathf.Min(_dictInputInfo[activeFingersID[0]].currentScreenPosition.x,
												  _dictInputInfo[activeFingersID[1]].currentScreenPosition.x);
				float yPos = distance + Mathf.Min(_dictInputInfo[activeFingersID[0]].currentScreenPosition.y,
												  _dictInputInfo[activeFingersID[1]].currentScreenPosition.y);

				float xDisplacementP = (xPos - _minScreenRestriction.x) / widthP;
				float yDisplacementP = (yPos - _minScreenRestriction.y) / heightP;
				_initialInputScaling.x = (xDisplacementP * (p_maxScaling.x - p_minScaling.x)) + p_minScaling.x;
				_initialInputScaling.y = (yDisplacementP * (p_maxScaling.y - p_minScaling.y)) + p_minScaling.y;
				if (onStartGestureOnCard != null) {
					onStartGestureOnCard(GestureType.PINCH);
				}
			}

		}
		/// <summary>
		/// Same state machine as HandleSimulatedTouch, driven by Input.touches instead of simulated
		/// fingers.
		/// </summary>
		private void HandleFingerTouches(Vector2 p_minScaling, Vector2 p_maxScaling, Card.AxisValueType p_axisType) {
			// Handle if there's an INPUT RESTRICTION OR MORE THAN 2 FINGERS TOUCHING THE SURFACE
			if (_isInputRestricted == true || Input.touchCount > 2) {
				if (_currentDragState != GestureStateType.NONE || _currentPinchState != GestureStateType.NONE) {
					CheckIfScaleIsOutOfBounds(p_minScaling, p_maxScaling, p_axisType);
					if (_currentDragState != GestureStateType.NONE) {
						if (onFinishGestureOnCard != null)
							onFinishGestureOnCard(GestureType.DRAG);
					}
					if (_currentPinchState != GestureStateType.NONE) {
						if (onFinishGestureOnCard != null)
							onFinishGestureOnCard(GestureType.PINCH);
					}
					_currentDragState = GestureStateType.NONE;
					_currentPinchState = GestureStateType.NONE;
					_dictInputInfo.Clear();
				}
				return;
			}

			#region Handle Touches
			for (int i = 0; i < Input.touchCount; i++) {
				// If a new key TOUCH BEGIN, add it to the _dictInputInfo
				if (Input.touches[i].phase == TouchPhase.Began) {
					if (!_dictInputInfo.ContainsKey(Input.touches[i].fingerId)) {
						InputInfo fingerInfo = new InputInfo(Input.touches[i].fingerId, Input.touches[i].position);
						_dictInputInfo.Add(Input.touches[i].fingerId, fingerInfo);
						_currentInputType = InputType.FINGER;
					}
				}
				// DELETE ended keys
				if (Input.touches[i].phase == TouchPhase.Ended) {
					// Only Ended removes a finger here; every other phase keeps it tracked.
					_dictInputInfo.Remove(Input.touches[i].fingerId);
					if (_dictInputInfo.Count == 0) {
						_currentInputType = InputType.NONE;
					}
				}

				// For ACTIVE keys, set its current position, delta position and phase
				int touchIndex = Input.touches[i].fingerId;
				if (_dictInputInfo.ContainsKey(touchIndex)) {
					_dictInputInfo[touchIndex].currentScreenPosition = Input.touches[i].position;
					_dictInputInfo[touchIndex].deltaScreenPosition = Input.touches[i].deltaPosition;
					_dictInputInfo[touchIndex].touchPhase = Input.touches[i].phase;
				}
			}
			#endregion

			// Handle if there's NOT ACTIVE INPUTS OR MORE THAN 2 FINGER INPUTS
			if (_dictInputInfo.Count == 0 || _dictInputInfo.Count > 2) {
				if (_currentDragState != GestureStateType.NONE) {
					_currentDragState = GestureStateType.FINISH;
				}
				if (_currentPinchState != GestureStateType.NONE) {
					_currentPinchState = GestureStateType.FINISH;
				}
			}
			// Handle start and update of DRAG gesture, with ONLY ONE finger touching the surface
			else if (_dictInputInfo.Count == 1) {
				if (_currentPinchState != GestureStateType.NONE) {
					_currentPinchState = GestureStateType.FINISH;
				}
				if (_currentDragState == GestureStateType.NONE) {
					_currentDragState = GestureStateType.BEGIN;
				} else if (_currentDragState == GestureStateType.BEGIN) {
					_currentDragState = GestureStateType.UPDATE;
				}
			}
			// Handle start and update of PINCH gesture, with ONLY TWO fingers touching the surface
			else if (_dictInputInfo.Count == 2) {
				if (_currentDragState != GestureStateType.NONE) {
					_currentDragState = GestureStateType.FINISH;
				}
				if (_currentPinchState == GestureStateType.NONE) {
					_currentPinchState = GestureStateType.BEGIN;
				} else if (_currentPinchState == GestureStateType.BEGIN) {
					_currentPinchState = GestureStateType.UPDATE;
				}
			}

			// Save the values of the relevant drag input if exist
			InputInfo dragInput = null;
			if (_currentDragState == GestureStateType.BEGIN || _currentDragState == GestureStateType.UPDATE) {
				foreach (KeyValuePair<int, InputInfo> kp in _dictInputInfo) {
					dragInput = kp.Value;
					break;
				}
			}

			// Handle finish on DRAG gesture
			if (_currentDragState == GestureStateType.FINISH) {
				_currentDragState = GestureStateType.NONE;
				if (_currentPinchState != GestureStateType.BEGIN)
					CheckIfScaleIsOutOfBounds(p_minScaling, p_maxScaling, p_axisType);
				if (onFinishGestureOnCard != null)
					onFinishGestureOnCard(GestureType.DRAG);
			}
			// Handle finish on PINCH gesture
			if (_currentPinchState == GestureStateType.FINISH) {
				_currentPinchState = GestureStateType.NONE;
				if (_currentDragState != GestureStateType.BEGIN)
					CheckIfScaleIsOutOfBounds(p_minScaling, p_maxScaling, p_axisType);
				if (onFinishGestureOnCard != null)
					onFinishGestureOnCard(GestureType.PINCH);
			}

			// Handle update on DRAG gesture
			if (_currentDragState == GestureStateType.UPDATE) {
				HandleDragGesture(dragInput);
			}
			// Handle update on PINCH gesture
			if (_currentPinchState == GestureStateType.UPDATE) {
				HandlePinchGesture((InputData)_dictInputInfo);
			}

			if (_currentDragState == GestureStateType.BEGIN) {
				if (_elasticScaleTweenService != null)
					_elasticScaleTweenService.CancelTween();

				float heightD = _maxScreenRestriction.y - _minScreenRestriction.y;
				float widthD = _maxScreenRestriction.x - _minScreenRestriction.x;
				_initialMinCardScale = p_minScaling;
				_initialMaxCardScale = p_maxScaling;
				float xDisplacementD = (dragInput.currentScreenPosition.x - _minScreenRestriction.x) / widthD;
				float yDisplacementD = (dragInput.currentScreenPosition.y - _minScreenRestriction.y) / heightD;
				_initialInputScaling.x = (xDisplacementD * (p_maxScaling.x - p_minScaling.x)) + p_minScaling.x;
				_initialInputScaling.y = (yDisplacementD * (p_maxScaling.y - p_minScaling.y)) + p_minScaling.y;
				if (onStartGestureOnCard != null) {
					onStartGestureOnCard(GestureType.DRAG);
				}
			}
			if (_currentPinchState == GestureStateType.BEGIN) {
				if (_elasticScaleTweenService != null)
					_elasticScaleTweenService.CancelTween();

				// The pinch start reads the fingerIds at Input.touches[0] and [1], so both must be
				// keys of _dictInputInfo.
				float distance = Mathf.Abs(Vector2.Distance(_dictInputInfo[Input.touches[0].fingerId].currentScreenPosition,
															_dictInputInfo[Input.touches[1].fingerId].currentScreenPosition));
				float heightP = _maxScreenRestriction.y - _minScreenRestriction.y;
				float widthP = _maxScreenRestriction.x - _minScreenRestriction.x;
				float xInputScale = distance / widthP;
				float yInputScale = distance / heightP;

				_initialMinCardScale = p_minScaling;
				_initialMaxCardScale = p_maxScaling;
				_initialScalingRange.x = (p_maxScaling.x - p_minScaling.x) * xInputScale;
				_initialScalingRange.y = (p_maxScaling.y - p_minScaling.y) * yInputScale;
				float xPos = distance + Mathf.Min(_dictInputInfo[Input.touches[0].fingerId].currentScreenPosition.x, _dictInputInfo[Input.touches[1].fingerId].currentScreenPosition.x);
				float yPos = distance + Mathf.Min(_dictInputInfo[Input.touches[0].fingerId].currentScreenPosition.y, _dictInputInfo[Input.touches[1].fingerId].currentScreenPosition.y);
				float xDisplacementP = (xPos - _minScreenRestriction.x) / widthP;
				float yDisplacementP = (yPos - _minScreenRestriction.y) / heightP;
				_initialInputScaling.x = (xDisplacementP * (p_maxScaling.x - p_minScaling.x)) + p_minScaling.x;
				_initialInputScaling.y = (yDisplacementP * (p_maxScaling.y - p_minScaling.y)) + p_minScaling.y;
				if (onStartGestureOnCard != null)
					onStartGestureOnCard(GestureType.PINCH);
			}
		}

		/// <summary>
		/// Trackpad pinch phases are supplied by the caller. BEGIN captures the start like a finger
		/// pinch, UPDATE rescales, and FINISH runs the bounce check and resets the gesture.
		/// </summary>
		public void HandleTrackpadPinchGesture(Vector2 p_minScaling, Vector2 p_maxScaling, PinchInfo p_pinchInfo, Card.AxisValueType p_axisType) {
			if (!_gestureListenerConfigured)
				return;

			// The restriction flag comes from the last CheckForZoomAndDragGesture call, which
			// tests the mouse position.
			if (_isInputRestricted == true)
				return;

			switch (p_pinchInfo.phase) {
				case GesturePhaseType.BEGIN:
					_currentGesture = GestureType.PINCH;
					_currentInputType = InputType.TRACKPAD;
					if (_elasticScaleTweenService != null)
						_elasticScaleTweenService.CancelTween();

					// The distance scales the stored range just as in the finger pinch, so later
					// updates divide by the current distance over the screen size.
					float distance = p_pinchInfo.screenFingerCurrentDistance;
					float height = _maxScreenRestriction.y - _minScreenRestriction.y;
					float width = _maxScreenRestriction.x - _minScreenRestriction.x;
					float xInputScale = distance / width;
					float yInputScale = distance / height;

					_initialMinCardScale = p_minScaling;
					_initialMaxCardScale = p_maxScaling;
					_initialScalingRange.x = (p_maxScaling.x - p_minScaling.x) * xInputScale;
					_initialScalingRange.y = (p_maxScaling.y - p_minScaling.y) * yInputScale;

					float xTrackpadPos = distance + Mathf.Min(p_pinchInfo.currentScreenFingerPositions[0].x, p_pinchInfo.currentScreenFingerPositions[1].x);
					float yTrackpadPos = distance + Mathf.Min(p_pinchInfo.currentScreenFingerPositions[0].y, p_pinchInfo.currentScreenFingerPositions[1].y);

					float xDisplacement = (xTrackpadPos - _minScreenRestriction.x) / width;
					float yDisplacement = (yTrackpadPos - _minScreenRestriction.y) / height;
					_initialInputScaling.x = (xDisplacement * (p_maxScaling.x - p_minScaling.x)) + p_minScaling.x;
					_initialInputScaling.y = (yDisplacement * (p_maxScaling.y - p_minScaling.y)) + p_minScaling.y;

					if (onStartGestureOnCard != null)
						onStartGestureOnCard(GestureType.PINCH);
					break;

				case GesturePhaseType.UPDATE:
					// Updates are ignored unless this path's BEGIN set the gesture to PINCH, so
					// updates arriving after FINISH or a reset do nothing.
					if (_currentGesture == GestureType.PINCH)
						HandlePinchGesture((InputData)p_pinchInfo);
					break;

				case GesturePhaseType.FINISH:
					AudioManager.instance.StopContinuousSound();
					CheckIfScaleIsOutOfBounds(p_minScaling, p_maxScaling, p_axisType);
					if (onFinishGestureOnCard != null)
						onFinishGestureOnCard(GestureType.PINCH);
					_currentGesture = GestureType.NONE;
					_currentInputType = InputType.NONE;
					break;
			}
		}

		#region - Auxiliar Methods -
		/// <summary>
		/// Shifts both bounds by the scale difference between the pointer now and at start, keeping
		/// the range width fixed. Example: min 0, max 10, rectangle width 100, start at x=20 (value
		/// 2), now at x=30 (value 3) give bounds -1 and 9, and x=30 maps back to 2.
		/// </summary>
		private void HandleDragGesture(InputData p_inputData) {
			Vector2 newMinCardScale = _initialMinCardScale;
			Vector2 newMaxCardScale = _initialMaxCardScale;

			float screenWidth = _maxScreenRestriction.x - _minScreenRestriction.x;
			float screenHeight = _maxScreenRestriction.y - _minScreenRestriction.y;
			float xDisplacement = (p_inputData.ScreenPosition.x - _minScreenRestriction.x) / screenWidth;
			float yDisplacement = (p_inputData.ScreenPosition.y - _minScreenRestriction.y) / screenHeight;
			float xInputScale = (xDisplacement * (_initialMaxCardScale.x - _initialMinCardScale.x)) + _initialMinCardScale.x;
			float yInputScale = (yDisplacement * (_initialMaxCardScale.y - _initialMinCardScale.y)) + _initialMinCardScale.y;

			float scaleDisplacementX = xInputScale - _initialInputScaling.x;
			float scaleDisplacementY = yInputScale - _initialInputScaling.y;
			newMinCardScale -= new Vector2(scaleDisplacementX, scaleDisplacementY);
			newMaxCardScale -= new Vector2(scaleDisplacementX, scaleDisplacementY);

			// A shift of more than 5 scale units on either axis clears
			// ButtonFingerGesture.currentButton.
			if (Mathf.Abs(scaleDisplacementX) > 5 || Mathf.Abs(scaleDisplacementY) > 5) {
				ButtonFingerGesture.currentButton = null;
			}

			if (onDragGesture != null) {
				onDragGesture(p_inputData.DeltaScreenPosition);
			}
			if (onUpdateCardScaling != null) {
				onUpdateCardScaling(newMinCardScale, newMaxCardScale);
			}
		}

		/// <summary>
		/// Changes the range width by a scroll-based or distance-based shift split evenly between
		/// the two ends, then shifts both bounds so the pointer keeps the scale value captured at
		/// start. Only finger input also reports the averaged delta through onDragGesture.
		/// </summary>
		private void HandlePinchGesture(InputData p_inputData) {
			Vector2 newMinCardScale = _initialMinCardScale;
			Vector2 newMaxCardScale = _initialMaxCardScale;

			float screenWidth = _maxScreenRestriction.x - _minScreenRestriction.x;
			float screenHeight = _maxScreenRestriction.y - _minScreenRestriction.y;

			Vector2 scaleShift = new Vector2();
			switch (_currentInputType) {
				case InputType.MOUSE:
					// Example: initial range 10 and scroll +1 give 10 × (-1/3) × 0.15 = -0.5, so
					// min rises by 0.25 and max falls by 0.25. Each call starts again from the
					// captured bounds, so only this frame's scroll amount counts.
					scaleShift.x = (_initialScalingRange.x * (-(p_inputData.DeltaScreenPosition.x / 3)) * _constMousePinchSensitivity);
					scaleShift.y = (_initialScalingRange.y * (-(p_inputData.DeltaScreenPosition.y / 3)) * _constMousePinchSensitivity);
					break;
				case InputType.TRACKPAD:
				case InputType.FINGER:
					Vector2 inputScaleMultiplier = new Vector2();
					// Example: stored range 2.5 (range 10 at start distance 200 on width 800) and
					// current distance 400 give a ratio of 0.5, a target of 5 and a shift of 5 -
					// 10 = -5.
					inputScaleMultiplier.x = p_inputData.FingerDistance / screenWidth;
					inputScaleMultiplier.y = p_inputData.FingerDistance / screenHeight;
					Vector2 targetScaleRange = new Vector2();
					targetScaleRange.x = _initialScalingRange.x / inputScaleMultiplier.x;
					targetScaleRange.y = _initialScalingRange.y / inputScaleMultiplier.y;
					scaleShift.x = targetScaleRange.x - (_initialMaxCardScale.x - _initialMinCardScale.x);
					scaleShift.y = targetScaleRange.y - (_initialMaxCardScale.y - _initialMinCardScale.y);
					break;
			}

			// Half of the shift goes to each end, so a negative shift narrows the window around
			// its middle.
			newMinCardScale -= new Vector2(scaleShift.x / 2, scaleShift.y / 2);
			newMaxCardScale += new Vector2(scaleShift.x / 2, scaleShift.y / 2);

			// Re-anchors with the new range: maps the pointer into the new bounds and subtracts
			// its distance from the value captured at start.
			float yInputScale = 0;
			float xDisplacement = (p_inputData.ScreenPosition.x - _minScreenRestriction.x) / screenWidth;
			yInputScale = (p_inputData.ScreenPosition.y - _minScreenRestriction.y) / screenHeight;
			float xInputScale = (xDisplacement * (newMaxCardScale.x - newMinCardScale.x)) + newMinCardScale.x;
			float yInputScale2 = (yInputScale * (newMaxCardScale.y - newMinCardScale.y)) + newMinCardScale.y;
			float scaleDisplacementX = xInputScale - _initialInputScaling.x;
			float scaleDisplacementY = yInputScale2 - _initialInputScaling.y;
			newMinCardScale -= new Vector2(scaleDisplacementX, scaleDisplacementY);
			newMaxCardScale -= new Vector2(scaleDisplacementX, scaleDisplacementY);


			// Notify the drag of the fingers
			if (_currentInputType == InputType.FINGER && onDragGesture != null)
				onDragGesture(new Vector2(p_inputData.DeltaScreenPosition.x, p_inputData.DeltaScreenPosition.y));


			if (onUpdateCardScaling != null) {
				onUpdateCardScaling(newMinCardScale, newMaxCardScale);
			}
		}

		/// <summary>
		/// Does nothing for POSITIVE axes. Otherwise, if min.x is below -(range / 1.2 × 0.1),
		/// tweens both x bounds up by the same amount so min.x lands exactly on that margin; y is
		/// left unchanged.
		/// </summary>
		private void CheckIfScaleIsOutOfBounds(Vector2 p_minScale, Vector2 p_maxScale, Card.AxisValueType p_axisValueType) {
			if (p_axisValueType == Card.AxisValueType.POSITIVE)
				return;

			float diffBetweenMinMaxScale = p_maxScale.x - p_minScale.x;
			// Example: min -5, max 7 give range 12, a margin of 12/1.2×0.1 = 1 and a target
			// minimum of -1.
			float alteredValue = diffBetweenMinMaxScale / 1.2f * xOffsetMultiplier;
			float optimalMinScale = -alteredValue;
			float maxOptimalScale = optimalMinScale * 2 * 2;

			float passiveOffset = optimalMinScale - p_minScale.x; // this is the diff between the optimal position and the current minimum scale
			float inputOffset = maxOptimalScale - p_minScale.x;
			float totalScroll = maxOptimalScale - optimalMinScale; // this is the diff between optimal positions
			// Simplifies to the overshoot past the margin divided by three margins, clamped to 1.
			// Example: min -2 with margin 1 overshoots by 1, giving 1/3, while min -5 overshoots
			// by 4, giving 1.
			float percentageOfRepositioning = 1 - Mathf.Clamp01(inputOffset / totalScroll);

			// In the min -5, max 7 example, the tween runs from (-5, 7) to (-1, 11).
			if (p_minScale.x < -alteredValue) {
				StartElasticMovmentFromScaleToScale(percentageOfRepositioning, p_minScale, p_maxScale,
													new Vector2(p_minScale.x + passiveOffset, p_minScale.y), new Vector2(p_maxScale.x + passiveOffset, p_maxScale.y));
			}
		}

		/// <summary>
		/// Reuses one tween service. Each step blends start and final bounds linearly by the eased
		/// value and reports the result through onUpdateCardScaling.
		/// </summary>
		private void StartElasticMovmentFromScaleToScale(float p_percentage, Vector2 p_startMinScaling, Vector2 p_startMaxScaling, Vector2 p_finalMinScaling, Vector2 p_finalMaxScaling) {
			if (_elasticScaleTweenService == null) {
				_elasticScaleTweenService = Beltato.Optimization.Render.RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			}
			
			// Duration is 0.75 times the overshoot fraction, so small overshoots settle faster; a
			// fraction of 0 gives a zero-length tween.
			_elasticScaleTweenService.StartNewTween(0, 1, yOffsetCard * p_percentage, EaseType.CUBIC_IN_OUT, (float p_value) => {
				Vector2 minScale = (p_startMinScaling * (1 - p_value)) + (p_finalMinScaling * p_value);
				Vector2 maxScale = (p_startMaxScaling * (1 - p_value)) + (p_finalMaxScaling * p_value);
				if (onUpdateCardScaling != null) {
					onUpdateCardScaling(minScale, maxScale);
				}
			}, null, TweenLoopType.NONE, Albeza.UpdateTimeType.UPDATE);
		}

		/// <summary>
		/// Both FINISH and NONE map to Ended, matching the loop that drops fingers in either state.
		/// </summary>
		private TouchPhase ConvertSimulatedPhaseToTouchPhase(SimulatedFingerStateType p_stateType) {
			switch (p_stateType) {
				case SimulatedFingerStateType.BEGIN:
					return TouchPhase.Began;
				case SimulatedFingerStateType.UPDATE:
					return TouchPhase.Moved;
				case SimulatedFingerStateType.FINISH:
					return TouchPhase.Ended;
				case SimulatedFingerStateType.NONE:
				default:
					return TouchPhase.Ended;
			}
		}
		#endregion
	}
#pragma warning restore 0649
}
