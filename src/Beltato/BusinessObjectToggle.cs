/*
 * Runs a Unity UI toggle button that flips a boolean on each click, swaps its image to the sprite
 * set for the backend's current mode and the new state, and raises an event carrying its
 * configured business object types and that state. AInitialize must run before any click or
 * SetToggleState call, because it wires the click listener and builds the mode-to-state-to-sprite
 * lookup that ChangeSprite reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato {
	[RequireComponent(typeof(Button), typeof(Image))]
	public class BusinessObjectToggle : MonoBehaviour {
		#region Events
		public Action<List<BusinessObject.BusinessObjectType>, bool> onClickActivateBusinessObjectToggle;
		#endregion

		#region Serialized Variables
		[SerializeField]
		private List<BusinessObjectToggleState> _listBusinessObjectToggleState;
		[SerializeField]
		private Image _toggleImage;
		[SerializeField]
		private List<BusinessObject.BusinessObjectType> _listBusinessObjectType;
		[SerializeField]
		private Button _button;
		#endregion

		#region Variables
		private bool _toggleInputsEnabled;
		private bool _toggle = true;
		/// <summary>
		/// Two-level lookup built from the serialized list: mode first, then on/off state, giving
		/// the sprite to show.
		/// </summary>
		private Dictionary<ModeType, Dictionary<bool, Sprite>> _dictToggleSprites;
		#endregion

		#region Getters/Setters
		public List<BusinessObject.BusinessObjectType> ListBusinessObjectType {
			get { return _listBusinessObjectType; }
		}
		#endregion

		#region Initialization
		public void AInitialize() {
			ListenEvents();
			InitializeDictToggleSprites();
		}

		private void InitializeDictToggleSprites() {
			_dictToggleSprites = new Dictionary<ModeType, Dictionary<bool, Sprite>>();
			for (int i = 0; i < _listBusinessObjectToggleState.Count; i++) {
				var toggleState = _listBusinessObjectToggleState[i];
				// A repeated mode and state pair in the serialized list makes Dictionary.Add throw
				// here, so each pair may appear once.
				if (_dictToggleSprites.ContainsKey(toggleState.modeType)) {
					_dictToggleSprites[toggleState.modeType].Add(toggleState.state, toggleState.sprite);
				} else {
					var newDictSubState = new Dictionary<bool, Sprite>();
					newDictSubState.Add(toggleState.state, toggleState.sprite);
					_dictToggleSprites.Add(toggleState.modeType, newDictSubState);
				}
			}
		}

		private void ListenEvents() {
			// Clearing runtime listeners first keeps repeated AInitialize calls from adding a
			// second handler, which would flip the toggle twice per click and leave it unchanged.
			_button.onClick.RemoveAllListeners();
			_button.onClick.AddListener(() => HandleOnClick());
		}
		#endregion

		#region Handlers
		private void HandleOnClick() {
			_toggle = !_toggle;
			SetToggleState(_toggle);
		}
		#endregion

		#region Public Methods
		private void ChangeSprite(bool p_isActivated) {
			// Throws KeyNotFoundException when the serialized list has no sprite for the current
			// mode and this state.
			_toggleImage.sprite = _dictToggleSprites[BeltatoBackend.instance.CurrentMode][p_isActivated];
		}

		/// <summary>
		/// Returns the previous flag so a caller can restore it later.
		/// </summary>
		public bool EnableInputs(bool p_inputsEnabled) {
			bool lastInputState = _toggleInputsEnabled;
			_toggleInputsEnabled = p_inputsEnabled;
			_button.interactable = p_inputsEnabled;
			return lastInputState;
		}

		public void Activate(ModeType p_modeType, bool p_isActive) {
			gameObject.SetActive(p_isActive);
		}

		/// <summary>
		/// Passing false for p_callEvent updates the state and sprite without notifying listeners.
		/// </summary>
		public void SetToggleState(bool p_toggle, bool p_callEvent = true) {
			_toggle = p_toggle;
			ChangeSprite(p_toggle);
			if (p_callEvent) {
				onClickActivateBusinessObjectToggle?.Invoke(_listBusinessObjectType, p_toggle);
			}
		}
		#endregion

		#region Classes
		[System.Serializable]
		public class BusinessObjectToggleState {
			public ModeType modeType;
			public bool state;
			public Sprite sprite;
		}
		#endregion
	}
}
