/*
 * Drives one strategy selection button through four visual states. ChangeGameButtonState sets the
 * inherited color block and interactable flag, the EventTrigger's enabled flag, the anchored
 * position and whether the object is active. The hover, exit, down and up handlers change colors
 * or the pressed flag only while the state is ACTIVATED_DISABLED. AInitialize must run before any
 * state change, because it caches the RectTransform, the EventTrigger and the start position.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Beltato {
	public class GameButtons : GUIButton {
		#region Variables
		public StrategyType gameButtonType;
		public ButtonState buttonState;
		/// <summary>
		/// Anchored position cached at AInitialize; ACTIVATED_DISABLED and DEACTIVATED move the
		/// button back here.
		/// </summary>
		private Vector2 _originalPosition;
		private EventTrigger _touchEvents;
		/// <summary>
		/// Fixed anchored position set in AInitialize and used only for the ACTIVATED_ENABLED
		/// state.
		/// </summary>
		private Vector2 _selectedPosition;
		private RectTransform _currentRectTransform;
		/// <summary>
		/// Set by OnButtonDown and cleared by OnButtonUp, both only in ACTIVATED_DISABLED; while
		/// true, OnButtonHover leaves the colors alone.
		/// </summary>
		private bool _pressedDown;
		#endregion
		#region Getters/Setters
		public Vector2 originalPosition {
			get { return _originalPosition; }
		}
		#endregion

		public void AInitialize() {
			_originalPosition = gameObject.GetComponent<RectTransform>().anchoredPosition;
			_selectedPosition = new Vector2(-650, -68);
			_currentRectTransform = GetComponent<RectTransform>();
			// ChangeGameButtonState dereferences this in every state, so the GameObject needs an
			// EventTrigger component.
			_touchEvents = GetComponent<EventTrigger>();
		}

		/// <summary>
		/// ACTIVATED_DISABLED is the only state that leaves the button interactable;
		/// ACTIVATED_ENABLED turns input off and moves the button to the selected position.
		/// </summary>
		public void ChangeGameButtonState(ButtonState p_state) {
			buttonState = p_state;
			switch (p_state) {
				case ButtonState.ACTIVATED_DISABLED:
					// ColorBlock is a value type, so each change is made on a copy and then
					// assigned back to take effect.
					var defaultValuesStateZero = colors;
					defaultValuesStateZero.normalColor = Color.black;
					colors = defaultValuesStateZero;

					var valuesStateZero = colors;
					valuesStateZero.normalColor = new Color(0, 0, 0, 1);
					valuesStateZero.pressedColor = new Color(1f, 1f, 1f, 1);
					valuesStateZero.highlightedColor = new Color(1f, 1f, 1f, 0.5f);
					valuesStateZero.disabledColor = new Color(0, 0, 0, 0.2f);
					colors = valuesStateZero;

					gameObject.SetActive(true);
					interactable = true;
					_touchEvents.enabled = true;
					// Resetting the position returns a button that was previously at the selected
					// position.
					_currentRectTransform.anchoredPosition = _originalPosition;
					break;
				case ButtonState.ACTIVATED_ENABLED:
					var defaultValuesStateOne = colors;
					defaultValuesStateOne.normalColor = Color.black;
					colors = defaultValuesStateOne;

					var valuesStateOne = colors;
					valuesStateOne.normalColor = new Color(1, 1, 1, 1);
					valuesStateOne.pressedColor = new Color(1f, 1f, 1f, 1);
					valuesStateOne.highlightedColor = new Color(1f, 1f, 1f, 1);
					valuesStateOne.disabledColor = new Color(1, 1, 1, 1);
					colors = valuesStateOne;

					gameObject.SetActive(true);
					interactable = false;
					_touchEvents.enabled = false;
					_currentRectTransform.anchoredPosition = _selectedPosition;
					break;
				case ButtonState.DEACTIVATED:
					var defaultValuesStateTwo = colors;
					defaultValuesStateTwo.normalColor = Color.black;
					colors = defaultValuesStateTwo;

					var valuesStateTwo = colors;
					valuesStateTwo.normalColor = new Color(0, 0, 0, 1);
					valuesStateTwo.pressedColor = new Color(1f, 1f, 1f, 0.7f);
					valuesStateTwo.highlightedColor = new Color(1f, 1f, 1f, 0.8f);
					valuesStateTwo.disabledColor = new Color(0, 0, 0, 0.2f);
					colors = valuesStateTwo;

					gameObject.SetActive(true);
					interactable = false;
					_touchEvents.enabled = false;
					_currentRectTransform.anchoredPosition = _originalPosition;
					break;
				// Makes every color transparent, turns input off and deactivates the object; the
				// position is left as it was.
				case ButtonState.OFF:
					var defaultValuesStateThree = colors;
					defaultValuesStateThree.normalColor = Color.black;
					colors = defaultValuesStateThree;

					var valuesStateThree = colors;
					valuesStateThree.normalColor = new Color(0, 0, 0, 0);
					valuesStateThree.pressedColor = new Color(0, 0, 0, 0);
					valuesStateThree.highlightedColor = new Color(0, 0, 0, 0);
					valuesStateThree.disabledColor = new Color(0, 0, 0, 0);
					colors = valuesStateThree;

					_touchEvents.enabled = false;
					interactable = false;
					gameObject.SetActive(false);
					break;
				// Any other value only records the new state without changing the visuals.
				default:
					break;
			}
		}

		/// <summary>
		/// Sets the pressed and highlighted colors to opaque black, replacing the white tints that
		/// ChangeGameButtonState and OnButtonHover apply.
		/// </summary>
		public void OnButtonExit() {
			if (buttonState == ButtonState.ACTIVATED_DISABLED) {
				var defaultValuesStateZero = colors;
				defaultValuesStateZero.normalColor = Color.black;
				colors = defaultValuesStateZero;

				var valuesStateZero = colors;
				valuesStateZero.normalColor = new Color(0, 0, 0, 1);
				valuesStateZero.pressedColor = new Color(0, 0, 0, 1);
				valuesStateZero.highlightedColor = new Color(0, 0, 0, 1);
				valuesStateZero.disabledColor = new Color(0, 0, 0, 0.2f);
				colors = valuesStateZero;
			}
		}

		/// <summary>
		/// Reapplies the white pressed and highlight tints, except while a press that started on
		/// this button is still held.
		/// </summary>
		public void OnButtonHover() {
			if (_pressedDown == false && buttonState == ButtonState.ACTIVATED_DISABLED) {
				var defaultValuesStateZero = colors;
				defaultValuesStateZero.normalColor = Color.black;
				colors = defaultValuesStateZero;

				var valuesStateZero = colors;
				valuesStateZero.normalColor = new Color(0, 0, 0, 1);
				valuesStateZero.pressedColor = new Color(1f, 1f, 1f, 1);
				valuesStateZero.highlightedColor = new Color(1f, 1f, 1f, 0.5f);
				valuesStateZero.disabledColor = new Color(0, 0, 0, 0.2f);
				colors = valuesStateZero;
			}
		}

		public void OnButtonDown() {
			if (buttonState == ButtonState.ACTIVATED_DISABLED) {
				_pressedDown = true;
			}
		}

		public void OnButtonUp() {
			if (buttonState == ButtonState.ACTIVATED_DISABLED) {
				_pressedDown = false;
			}
		}
	}
}
