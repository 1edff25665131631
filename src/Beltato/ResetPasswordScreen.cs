/*
 * Drives the reset-password step of the login flow: the email arrives locked from the sign-in
 * screen, and the user types a new password and a confirmation. When either field finishes
 * editing, its validator sets the field's state and then CheckCanContinue shows the continue
 * button only if both fields are VALIDATED. Continue, by click or Enter key, sends email and
 * password to the backend. On success, or when Back is pressed, the screen raises
 * onChangeScreenRequest to return to sign-in with the email. The nested state classes only fade
 * the continue group in or out.
 */
using Beltato.Backend.Connector;
using Beltato.Hub;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Albeza;
using Albeza.Utilities;

namespace Beltato
{
	public class ResetPasswordScreen : LoginScreen
	{
		public override event System.Action<LoginWindow.LoginScreenType, LoginWindow.ScreenTransitionType, object[]> onChangeScreenRequest;

		[SerializeField] private BeltatoInputField _emailTextField;
		[SerializeField] private SelectableComponent _emailSelectable;
		[SerializeField] private BeltatoInputField _passwordTextField;
		[SerializeField] private SelectableComponent _passwordSelectable;
		[SerializeField] private BeltatoInputField _confirmPasswordTextField;
		[SerializeField] private SelectableComponent _confirmPasswordSelectable;
		[SerializeField] private CanvasGroupComponent _confirmPasswordCanvasGroup;
		[SerializeField] private CanvasGroupComponent _inputFieldsCanvasGroup;

		public Button continueButton;
		public Button backButton;
		public CanvasGroup _continueCanvasGroup;
		public Transform _inputFieldGroup;

		private LoginScreen.ScreenState<ResetPasswordScreenStateType> _currentScreenState;
		private SelectableSwitcher _selectableSwitcher;


		public override void AInitialize()
		{
			// Keyboard switching between fields follows the array order: email, then password,
			// then confirmation.
			_selectableSwitcher = new SelectableSwitcher(new EventSystemFacade(), gameObject.AddComponent<KeyboardInputDetector>(), new ISelectable[]
			{
				_emailSelectable,
				_passwordSelectable,
				_confirmPasswordSelectable
			});
			base.AInitialize();
			InitializeTextFieldControllers();
		}

		public override void AUpdate()
		{
			ListenInputs();
		}

		public override void Enable(LoginWindow.LoginScreenType p_previousLoginScreen, params object[] p_params)
		{
			// Enable may run more than once, so ListenEvents must be safe to repeat.
			PersistentStaticCanvas.instance.StopLoadingIndicator(false);
			ListenEvents();
			gameObject.SetActive(true);
			HandleParamsInitialization(p_previousLoginScreen, p_params);
		}

		protected override void HandleParamsInitialization(LoginWindow.LoginScreenType p_previousLoginScreen, object[] p_params)
		{
			// Only entry from SIGN_IN_UP is handled, and p_params[0] must then be the email
			// string, or the cast fails. Any other previous screen leaves the fields as they were.
			if (p_previousLoginScreen == LoginWindow.LoginScreenType.SIGN_IN_UP)
			{
				string email = (string)p_params[0];
				_emailTextField.text = email;
				_emailTextField.SetLocked();
				_passwordTextField.SetEnabled();
				_passwordTextField.text = "";
				// The confirmation field stays dimmed and non-interactive until the password
				// passes validation.
				_confirmPasswordCanvasGroup.interactable = false;
				_confirmPasswordCanvasGroup.alpha = 0.5f;
				_confirmPasswordTextField.text = "";
				EnableInputs();
				// Passing true makes the continue button change without animation while the screen
				// opens.
				CheckCanContinue(true);
			}
		}

		public override void EnableInputs()
		{
			_selectableSwitcher.Enable();
			_inputFieldsCanvasGroup.interactable = true;
			backButton.interactable = true;
		}

		public override void Disable()
		{
			_selectableSwitcher.Disable();
			gameObject.SetActive(false);
		}

		public override void DisableInputs()
		{
			_selectableSwitcher.Disable();
			_inputFieldsCanvasGroup.interactable = false;
			backButton.interactable = false;
		}

		public override void HandleButtonClick(string p_buttonName)
		{
			switch (p_buttonName)
			{
				case "ContinueButton":
					AttemptToRegisterNewPassword();
					break;
				case "BackButton":
					// The current email is passed back so that sign-in can show it again.
					object[] _param = new object[] { _emailTextField.text };
					onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.SIGN_IN_UP, LoginWindow.ScreenTransitionType.BACK, _param);
					break;
			}
		}

		private void InitializeTextFieldControllers()
		{
			_emailTextField.SetLocked();
			_passwordTextField.SetEnabled();
			_confirmPasswordTextField.SetEnabled();
		}

		private void ValidateTypedPassword()
		{
			string _typedPassword = _passwordTextField.text;
			// Together with the Length check, a match needs at least 8 characters and at least one
			// ASCII capital A–Z. For example, "Password1" passes and "password1" fails.
			Regex hasUpperChar = new Regex(@".*^(?=.{8,})(?=.*[A-Z]).*$");

			if (hasUpperChar.IsMatch(_typedPassword) && _typedPassword.Length >= 8)
			{
				_passwordTextField.SetValidated();
				// Check if the confirm password has already something typed and if it does then revalidate it.
				if (_confirmPasswordTextField.text != string.Empty)
				{
					ValidateTypedConfirmPassword();
				}
				else
				{
					_confirmPasswordCanvasGroup.interactable = true;
					_confirmPasswordCanvasGroup.alpha = 1.0f;
					_confirmPasswordTextField.SetEnabled();

					// Selection of the confirmation field waits one frame, and happens only if the
					// event system currently has something selected.
					Timer.WaitFrames(1, () => { if (EventSystem.current.currentSelectedGameObject != null) { _confirmPasswordSelectable.Select(); }; });
				}
			}
			else
			{
				if (_typedPassword != string.Empty)
				{
					// The failed rules are joined with commas. For example, "abc" gives "Your
					// password need at least minimum of 8 characters, 1 upper case", and
					// "abcdefgh" gives only the upper case part.
					string _invalidMessage = "Your password need at least ";
					var _messages = new List<string>();

					if (_typedPassword.Length < 8)
						_messages.Add("minimum of 8 characters");

					if (!new Regex("[A-Z]").IsMatch(_typedPassword))
						_messages.Add("1 upper case");

					for (int i = 0; i < _messages.Count; i++)
					{
						if (i == 0)
							_invalidMessage += _messages[i];
						else
							_invalidMessage += ", " + _messages[i];
					}
					_passwordTextField.SetInvalid(_invalidMessage);
				}
				else
				{
					// An empty password also dims the confirmation field and clears it, so the
					// confirmation must be typed again later.
					_passwordTextField.SetInvalid("This field cannot be empty");
					_confirmPasswordCanvasGroup.interactable = false;
					_confirmPasswordCanvasGroup.alpha = 0.5f;
					_confirmPasswordTextField.text = string.Empty;
				}
			}
		}

		private void ValidateTypedConfirmPassword()
		{
			// The confirmation is judged only while the password is VALIDATED. Otherwise it is
			// dimmed and cleared and keeps its previous state.
			if (_passwordTextField.state == InputFieldState.VALIDATED)
			{
				Debug.Log("EnableConfirmPassword");
				_confirmPasswordCanvasGroup.interactable = true;
				_confirmPasswordCanvasGroup.alpha = 1.0f;
				// The comparison is exact and case-sensitive. The non-empty check stops two empty
				// fields from counting as a match.
				if (_passwordTextField.text == _confirmPasswordTextField.text && _passwordTextField.text != string.Empty)
				{
					_confirmPasswordTextField.SetValidated();
				}
				else
				{
					if (_confirmPasswordTextField.text != string.Empty)
						_confirmPasswordTextField.SetInvalid("Password does not match");
					else
						_confirmPasswordTextField.SetInvalid("This field cannot be empty");
				}
			}
			else
			{
				_confirmPasswordCanvasGroup.interactable = false;
				_confirmPasswordCanvasGroup.alpha = 0.5f;
				_confirmPasswordTextField.text = string.Empty;
			}
		}

		private void CheckCanContinue(bool p_isInitialization = false)
		{
			bool _animate = !p_isInitialization;
			InputFieldState validState = InputFieldState.VALIDATED;

			// The email is not checked here because it arrives locked. Both password fields must
			// be VALIDATED before continue is enabled.
			if (_passwordTextField.state == validState && _confirmPasswordTextField.state == validState)
				EnableCanvasGroupFields(continueButton.GetComponent<CanvasGroup>(), _animate);
			else
				DisableCanvasGroupFields(continueButton.GetComponent<CanvasGroup>(), _animate);
		}

		private void AttemptToRegisterNewPassword()
		{
			// The callback receives the backend's ChangePasswordResponse. Only USER_UPDATED leaves
			// the screen, and every other response re-enables the inputs so the user can try
			// again.
			BeltatoBackend.instance.UserManager.ChangePassword(_emailTextField.text, _passwordTextField.text, (p_response) =>
			{
				switch (p_response)
				{
					case ChangePasswordResponse.USER_UPDATED:
						object[] _param = new object[] { _emailTextField.text };
						onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.SIGN_IN_UP, LoginWindow.ScreenTransitionType.BACK, _param);
						break;
					default:
						EnableInputs();
						break;
				}
			});
		}

		private void ListenEvents()
		{
			// Each handler is removed before it is added so that repeated Enable calls keep one
			// subscription per field. Validation runs on onEndEdit, not on every keystroke.
			_passwordTextField.onEndEdit -= HandleOnPasswordValueChange;
			_passwordTextField.onEndEdit += HandleOnPasswordValueChange;

			_confirmPasswordTextField.onEndEdit -= HandleOnConfirmPasswordValueChange;
			_confirmPasswordTextField.onEndEdit += HandleOnConfirmPasswordValueChange;
		}

		#region Event Handling

		/// <summary>
		/// Validating the password can also validate or reset the confirmation field, so
		/// CheckCanContinue must run after it.
		/// </summary>
		private void HandleOnPasswordValueChange(string arg0)
		{
			ValidateTypedPassword();
			CheckCanContinue();
		}

		private void HandleOnConfirmPasswordValueChange(string arg0)
		{
			ValidateTypedConfirmPassword();
			CheckCanContinue();
		}

		private void ListenInputs()
		{
			// Enter on either the main keyboard or the keypad acts as Continue, but only while the
			// continue button is interactable. This keeps the validation gate of the click path.
			if (Input.GetKeyDown(KeyCode.Return) || (Input.GetKeyDown(KeyCode.KeypadEnter)))
			{
				if (continueButton.IsInteractable())
				{
					AttemptToRegisterNewPassword();
				}
			}
		}

        #endregion

        #region State Methods

        /// <summary>
        /// Finishes the current state before replacing it. An enum value without a case leaves the
        /// old, already finished state in place, and Start is called on it again.
        /// </summary>
        private void ChangeState(ResetPasswordScreenStateType p_screenStateType)
		{
			if (_currentScreenState != null)
			{
				_currentScreenState.Finish();
			}

			switch (p_screenStateType)
			{
				case ResetPasswordScreenStateType.NOTHING_TYPED:
					_currentScreenState = new ResetPasswordNothingTyped();
					break;

				case ResetPasswordScreenStateType.VALID_DATA:
					_currentScreenState = new ResetPasswordValidData();
					break;

				case ResetPasswordScreenStateType.INVALID_DATA:
					_currentScreenState = new ResetPasswordInvalidData();
					break;
			}

			if (_currentScreenState != null)
			{
				_currentScreenState.Start(this);
			}
		}

		protected enum ResetPasswordScreenStateType
		{
			NOTHING_TYPED,
			VALID_DATA,
			INVALID_DATA
		}

		/// <summary>
		/// Hides the continue group at once, with no animation, when nothing has been typed.
		/// </summary>
		private class ResetPasswordNothingTyped : ScreenState<ResetPasswordScreenStateType>
		{
			private ResetPasswordScreen _loginScreen;

			public override void Start(LoginScreen p_loginScreen)
			{
				_loginScreen = (ResetPasswordScreen)p_loginScreen;

				_loginScreen.DisableCanvasGroupFields(_loginScreen._continueCanvasGroup, false);
			}

			/// <summary>
			/// Start keeps no resources, so there is nothing to undo here.
			/// </summary>
			public override void Finish()
			{
				
			}
		}

		/// <summary>
		/// Fades the continue group in, with animation, when the data is valid.
		/// </summary>
		private class ResetPasswordValidData : ScreenState <ResetPasswordScreenStateType>
		{
			private ResetPasswordScreen _loginScreen;

			public override void Start(LoginScreen p_loginScreen)
			{
				_loginScreen = (ResetPasswordScreen)p_loginScreen;

				_loginScreen.EnableCanvasGroupFields(_loginScreen._continueCanvasGroup, true);
			}

			public override void Finish()
			{
				
			}
		}

		/// <summary>
		/// Fades the continue group out, with animation, when the data is invalid.
		/// </summary>
		private class ResetPasswordInvalidData : ScreenState<ResetPasswordScreenStateType>
		{
			private ResetPasswordScreen _loginScreen;

			public override void Start(LoginScreen p_loginScreen)
			{
				_loginScreen = (ResetPasswordScreen)p_loginScreen;

				_loginScreen.DisableCanvasGroupFields(_loginScreen._continueCanvasGroup, true);
			}

			public override void Finish()
			{
				
			}
		}

        #endregion

        public override void ClearEvents()
		{
			// This override declares its own event, so it must be cleared here in addition to what
			// base.ClearEvents clears.
			onChangeScreenRequest = null;
			base.ClearEvents();
		}
	}
}
