/*
 * Wraps a Unity InputField with four visual states: enabled, locked, invalid and validated. Each
 * public setter records the state and then switches the error background, lock icon, validation
 * icon and message text on or off. The locked state routes the field's display through a separate
 * Text component and moves the current text into it. Leaving that state moves the text back to the
 * text component captured at first use. The text property and both events forward directly to the
 * wrapped field, so listeners attach to its own UnityEvents.
 */
using TMPro;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Albeza.Utilities;

namespace Beltato.Hub
{
    [RequireComponent(typeof(InputField))]
	public class BeltatoInputField : MonoBehaviour, IBeltatoInputField, IInputField, IText
	{
        [SerializeField] private InputField _inputField;

        [SerializeField] private Image _imageErrorBackground;
        [SerializeField] private Image _imageLock;
        [SerializeField] private Image _imageValidation;

        [SerializeField] private Text _lockedText;
        [SerializeField] private Text _invalidText;

        [SerializeField] private InputFieldState _initialState;

        private Text _originalTextComponent;

        public InputFieldState state { get; private set; }

        public string text
        {
            get { return _inputField.text; }
            set { _inputField.text = value; }
        }

        public event UnityAction<string> onValueChanged
        {
            add => _inputField.onValueChanged.AddListener(value);
            remove => _inputField.onValueChanged.RemoveListener(value);
        }

        public event UnityAction<string> onEndEdit
        {
            add => _inputField.onEndEdit.AddListener(value);
            remove => _inputField.onEndEdit.RemoveListener(value);
        }

        private void Awake()
        {
            Initialize(true);
        }

        /// <summary>
        /// Does its work only once: the original text component is captured on the first call,
        /// whether that call comes from Awake or from an earlier public setter. The serialized
        /// initial state is applied only when the call comes from Awake. If a setter runs before
        /// Awake, Awake returns at the first check and the initial state is never applied.
        /// </summary>
        private void Initialize(bool p_isAwake = false)
        {
            if (_originalTextComponent != null)
                return;

            // Captured before any state switch, so Unlock can always restore this component after
            // the locked text component has taken over.
            _originalTextComponent = _inputField.textComponent;

            if (p_isAwake == false)
                return;

            switch (_initialState)
            {
                case InputFieldState.ENABLED:
                    SetEnabled();
                    break;
                case InputFieldState.LOCKED:
                    SetLocked();
                    break;
                case InputFieldState.INVALID:
                    SetInvalid();
                    break;
                case InputFieldState.VALIDATED:
                    SetValidated();
                    break;
                default:
                    break;
            }
        }

        public void SetEnabled()
        {
            state = InputFieldState.ENABLED;
            Initialize();
            Enable();
            Unlock();
            ResetValidation();
        }

        public void SetLocked()
        {
            state = InputFieldState.LOCKED;
            Initialize();
            // The lock swaps the text component before setting read-only, so the current text
            // already shows in the locked style.
            SwitchTextComponent(_lockedText);
            _inputField.readOnly = true;
            _imageLock.enabled = true;
            Enable();
            ResetValidation();
        }

        /// <summary>
        /// The message object is active only for a non-empty message; null or empty hides it.
        /// Unlike the other setters, this one skips Enable, which would hide the background and
        /// message again. Unlock keeps an invalid field editable.
        /// </summary>
        public void SetInvalid(string p_invalidText = null)
        {
            state = InputFieldState.INVALID;
            Initialize();
            _imageErrorBackground.enabled = true;
            _invalidText.gameObject.SetActive(!string.IsNullOrEmpty(p_invalidText));
            _invalidText.text = p_invalidText;
            Unlock();
            ResetValidation();
        }

        /// <summary>
        /// Enable runs after the icon is shown, so any error background or message left from an
        /// earlier invalid state is cleared.
        /// </summary>
        public void SetValidated()
        {
            state = InputFieldState.VALIDATED;
            Initialize();
            _imageValidation.enabled = true;
            Enable();
            Unlock();
        }

		private void Enable()
		{
            _invalidText.gameObject.SetActive(false);
            _imageErrorBackground.enabled = false;
        }

        private void Unlock()
        {
            _inputField.readOnly = false;
            _imageLock.enabled = false;
            SwitchTextComponent(_originalTextComponent);
        }

        private void ResetValidation()
        {
            _imageValidation.enabled = false;
        }

        /// <summary>
        /// Copies the displayed text into the new component, points the field at it, then blanks
        /// the old one so only one of the two shows text. The early return matters when the target
        /// is already active: without it, the copy and the blanking would hit the same object and
        /// erase the text. That happens, for example, on every Unlock of a field that was never
        /// locked.
        /// </summary>
        private void SwitchTextComponent(Text p_textComponent)
        {
            if (p_textComponent == _inputField.textComponent)
                return;

            var originalTextComponent = _inputField.textComponent;
            p_textComponent.text = originalTextComponent.text;
            _inputField.textComponent = p_textComponent;
            originalTextComponent.text = string.Empty;
        }
	}
}
