/*
 * Runs the second step of sign-up, collecting a password for an e-mail account, or names and an
 * e-mail for a Facebook or Apple account. Enable subscribes to end-of-edit events, then fills and
 * locks the fields from the arguments of the SIGN_IN_UP screen. Each edit validates its own field
 * and then calls CheckCanContinue, which picks a nested state that fades the continue button in or
 * dims it. Continue, by button or Enter, checks the e-mail with the server, registers, and then
 * logs in. An e-mail login asks the user to confirm the address and returns to SIGN_IN_UP, while
 * Facebook and Apple load the game scene.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Beltato.Backend.Connector;
using Beltato.Static.Popup;
using Beltato.Hub;
using Albeza.Utilities;
using Albeza;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace Beltato
{
    public class MailSignUpScreen : LoginScreen
    {
        /// <summary>
        /// Each value maps to one nested ScreenState class in ChangeState, and each such class only
        /// changes the continue button's canvas group.
        /// </summary>
        protected enum MailSignUpScreenStateType
        {            
            NOTHING_TYPED,
            VALID_DATA,
            INVALID_DATA
        }

        /// <summary>
        /// For EMAIL the continue button is set to half opacity and made non-interactable at once;
        /// for other login types it fades to full and becomes interactable.
        /// </summary>
        private class MailSignUpNothingTyped : ScreenState<MailSignUpScreenStateType>
        {
            private MailSignUpScreen _loginScreen;

            public override void Start(LoginScreen p_loginScreen)
            {
                _loginScreen = (MailSignUpScreen)p_loginScreen;

                AlbezaDebug.Log(DebugTagType.LOGIN, _loginScreen.GetLogInType());

                if (_loginScreen.GetLogInType() == LoginWindow.LogInType.EMAIL)
                {
                    _loginScreen.DisableCanvasGroupFields(_loginScreen._continueCanvasGroup, false);
                }
                else
                {
                    _loginScreen.EnableCanvasGroupFields(_loginScreen._continueCanvasGroup);
                }
            }

            public override void Finish() { }
        }

        /// <summary>
        /// Fades the continue button to full opacity through the base helper and makes it
        /// clickable.
        /// </summary>
        private class MailSignUpValidData : ScreenState<MailSignUpScreenStateType>
        {
            private MailSignUpScreen _loginScreen;

            public override void Start(LoginScreen p_loginScreen)
            {
                _loginScreen = (MailSignUpScreen)p_loginScreen;

                _loginScreen.EnableCanvasGroupFields(_loginScreen._continueCanvasGroup);
            }
            
            public override void Finish() { }
        }

        /// <summary>
        /// Dims the continue button to 0.5 through the shared dimming tween and makes it
        /// non-clickable.
        /// </summary>
        private class MailSignUpInvalidData : ScreenState<MailSignUpScreenStateType>
        {         
            private MailSignUpScreen _loginScreen;

            public override void Start(LoginScreen p_loginScreen)
            {
                _loginScreen = (MailSignUpScreen)p_loginScreen;
                
                _loginScreen.DisableCanvasGroupFields(_loginScreen._continueCanvasGroup);
            }

            public override void Finish() { }
        }

        [SerializeField]
        private BeltatoInputField _emailTextField;
        [SerializeField]
        private SelectableComponent _emailSelectable;
        [SerializeField]
        private BeltatoInputField _passwordTextField;
        [SerializeField]
        private SelectableComponent _passwordSelectable;
        /// <summary>
        /// The password and confirm groups are shown, dimmed or hidden by setting alpha and
        /// interactable directly, not through the base fade helpers.
        /// </summary>
        [SerializeField]
        private CanvasGroupComponent _passwordCanvasGroup;
		[SerializeField]
        private BeltatoInputField _confirmPasswordTextField;
        [SerializeField]
        private SelectableComponent _confirmPasswordSelectable;
        [SerializeField]
        private CanvasGroupComponent _confirmPasswordCanvasGroup;
		[SerializeField]
        private BeltatoInputField _firstNameTextField;
        [SerializeField]
        private SelectableComponent _firstNameSelectable;
        [SerializeField]
        private BeltatoInputField _lastNameTextField;
        [SerializeField]
        private SelectableComponent _lastNameSelectable;

        /// <summary>
        /// Toggled as a whole by EnableInputs and DisableInputs, while a request is in flight or a
        /// popup is open.
        /// </summary>
        [SerializeField]
        private CanvasGroupComponent _inputFieldsCanvasGroup;

        public Button continueButton;
        public Button backButton;

        /// <summary>
        /// Assigned from continueButton on every Enable; the state classes read it through their
        /// screen reference.
        /// </summary>
        public CanvasGroup _continueCanvasGroup;

        public Transform _inputFieldGroup;

        /// <summary>
        /// ChangeState keeps these two in step: the chosen type, and the instance whose Finish runs
        /// before the next state starts.
        /// </summary>
        MailSignUpScreenStateType _currentStateType;
        ScreenState<MailSignUpScreenStateType> _currentScreenState;

        /// <summary>
        /// Set from the first Enable argument when arriving from SIGN_IN_UP. It selects the rules
        /// in CheckCanContinue, the register and login calls, and the back-button arguments.
        /// </summary>
        LoginWindow.LogInType _logInType;

        /// <summary>
        /// Last e-mail text that ValidateTypedEmail evaluated; Disable resets it so the next
        /// showing validates again.
        /// </summary>
        string _lastEmailAddress = string.Empty;

        /// <summary>
        /// Account id from the fifth Enable argument; only the Facebook and Apple register and
        /// login calls use it.
        /// </summary>
        string _userID;

        /// <summary>
        /// _allValidated records that the last CheckCanContinue found every required field valid,
        /// and _pressedEnterBefore blocks a second Enter submission until CheckCanContinue clears
        /// it.
        /// </summary>
        bool _allValidated = false;
        bool _pressedEnterBefore = false;

        SelectableSwitcher _selectableSwitcher;

        public override event System.Action<LoginWindow.LoginScreenType, LoginWindow.ScreenTransitionType, object[]> onChangeScreenRequest;
        
        /// <summary>
        /// Enter is polled only when the owner calls AUpdate.
        /// </summary>
        public override void AUpdate()
        {
            ListenInputs();
        }

        /// <summary>
        /// The switcher gets the five selectables in form order: e-mail, password, confirm, first
        /// name, last name. Each call adds another KeyboardInputDetector component to this
        /// GameObject. The base call then creates the dimming tween.
        /// </summary>
        public override void AInitialize()
        {
            _selectableSwitcher = new SelectableSwitcher(
                new EventSystemFacade(),
                gameObject.AddComponent<KeyboardInputDetector>(), 
                _emailSelectable, 
                _passwordSelectable, 
                _confirmPasswordSelectable, 
                _firstNameSelectable, 
                _lastNameSelectable);

            base.AInitialize();
        }

        /// <summary>
        /// Only arrivals from SIGN_IN_UP are handled; from any other screen the fields, login type
        /// and continue state stay as they were.
        /// </summary>
        protected override void HandleParamsInitialization(LoginWindow.LoginScreenType p_previousLoginScreen, object[] p_params)
        {
            if (p_previousLoginScreen == LoginWindow.LoginScreenType.SIGN_IN_UP)
            {
                // Layout for EMAIL: [0] login type, [1] e-mail. Layout for other types: [0] type,
                // [1] e-mail, [2] first name, [3] last name, [4] account id.
                _logInType = (LoginWindow.LogInType)p_params[0];

                if (_logInType == LoginWindow.LogInType.EMAIL)
                {

                    string l_emailAddress = (string)p_params[1];

                    _emailTextField.text = l_emailAddress;

                    _passwordTextField.text = "";
                    _confirmPasswordTextField.text = "";
                    _firstNameTextField.text = "";
                    _lastNameTextField.text = "";

                    // The e-mail came from the previous screen and is locked. The confirm group
                    // starts at 0.5 alpha until ValidateTypedPassword accepts a password.
                    _emailTextField.SetLocked();

                    _passwordTextField.SetEnabled();
                    _passwordCanvasGroup.alpha = 1;
                    _passwordCanvasGroup.interactable = true;

                    _confirmPasswordTextField.SetEnabled();
                    _confirmPasswordCanvasGroup.alpha = 0.5f;
                    _confirmPasswordCanvasGroup.interactable = true;

                    _firstNameTextField.SetEnabled();
                    _lastNameTextField.SetEnabled();
                }
                else
                {
                    // Facebook and Apple need no password, so both password groups are hidden at
                    // alpha 0 and made non-interactable.
                    string l_emailAddress = (string)p_params[1];
                    string l_firstName = (string)p_params[2];
                    string l_lastName = (string)p_params[3];
                    _userID = (string)p_params[4];

                    _emailTextField.text = l_emailAddress;
                    _firstNameTextField.text = l_firstName;
                    _lastNameTextField.text = l_lastName;

                    _emailTextField.SetEnabled();

                    _passwordCanvasGroup.alpha = 0;
                    _passwordCanvasGroup.interactable = false;

                    _confirmPasswordCanvasGroup.alpha = 0;
                    _confirmPasswordCanvasGroup.interactable = false;

                    _firstNameTextField.SetEnabled();
                    _lastNameTextField.SetEnabled();

                    // The prefilled e-mail is locked only if it passes validation; otherwise the
                    // user can correct it. CheckCanContinue accepts LOCKED as well as VALIDATED
                    // for this path.
                    ValidateTypedEmail();

                    if (_emailTextField.state == InputFieldState.VALIDATED)
                    {
                        _emailTextField.SetLocked();
                    }

                    ValidateTypedFirstName();
                    ValidateTypedLastName();
                }

                // Runs after every field state is set, so the continue button reflects the
                // prefilled data at once.
                EnableInputs();
                CheckCanContinue();
            }
        }

        /// <summary>
        /// The continue button is not touched here; its state follows CheckCanContinue and the
        /// nested states.
        /// </summary>
        public override void EnableInputs()
        {
            _selectableSwitcher.Enable();
            _inputFieldsCanvasGroup.interactable = true;
            backButton.interactable = true;
        }

        public override void DisableInputs()
        {
            _selectableSwitcher.Disable();
            _inputFieldsCanvasGroup.interactable = false;
            backButton.interactable = false;
        }

        /// <summary>
        /// Order matters: the continue group must be cached before HandleParamsInitialization calls
        /// CheckCanContinue, and the handlers must be subscribed before the fields change.
        /// </summary>
        public override void Enable(LoginWindow.LoginScreenType p_previousLoginScreen, params object[] p_params)
        {
            PersistentStaticCanvas.instance.StopLoadingIndicator();
            
            ListenEvents();
            
            InitializeCanvasGroupVariables();

            gameObject.SetActive(true);

            HandleParamsInitialization(p_previousLoginScreen, p_params);
        }

        /// <summary>
        /// Handlers and field texts are kept; only the switcher, the cached e-mail and the active
        /// flag change.
        /// </summary>
        public override void Disable()
        {
            _selectableSwitcher.Disable();
            
            _lastEmailAddress = string.Empty;

            gameObject.SetActive(false);
        }

        private void InitializeCanvasGroupVariables()
        {
            _continueCanvasGroup = continueButton.GetComponent<CanvasGroup>();
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated Enable calls leave exactly one
        /// subscription per field.
        /// </summary>
        private void ListenEvents()
        {
            AlbezaDebug.Log(DebugTagType.LOGIN, "MailSignUpScreen Listen Events");
            
            _passwordTextField.onEndEdit -= HandleOnPasswordValueChange;
            _passwordTextField.onEndEdit += HandleOnPasswordValueChange;

            _confirmPasswordTextField.onEndEdit -= HandleOnConfirmPasswordValueChange;
            _confirmPasswordTextField.onEndEdit += HandleOnConfirmPasswordValueChange;

            _emailTextField.onEndEdit -= HandleOnEmailValueChange;
            _emailTextField.onEndEdit += HandleOnEmailValueChange;

            _firstNameTextField.onEndEdit -= HandleOnFirstNameValueChange;
            _firstNameTextField.onEndEdit += HandleOnFirstNameValueChange;

            _lastNameTextField.onEndEdit -= HandleOnLastNameValueChange;
            _lastNameTextField.onEndEdit += HandleOnLastNameValueChange;
        }

        /// <summary>
        /// Validation runs on end of edit, not per keystroke, and every handler then recomputes
        /// whether the form can continue.
        /// </summary>
        void HandleOnLastNameValueChange(string v)
        {
            ValidateTypedLastName();
            CheckCanContinue();
        }

        void HandleOnFirstNameValueChange(string v)
        {
            ValidateTypedFirstName();
            CheckCanContinue();
        }

        void HandleOnEmailValueChange(string v)
        {
            ValidateTypedEmail();
            CheckCanContinue();
        }

        void HandleOnConfirmPasswordValueChange(string v)
        {
            ValidateTypedConfirmPassword();
            CheckCanContinue();
        }

        /// <summary>
        /// Like the other handlers this calls CheckCanContinue after validating.
        /// ValidateTypedConfirmPassword may run from here.
        /// </summary>
        void HandleOnPasswordValueChange(string p_text)
        {
            ValidateTypedPassword();
            CheckCanContinue();
        }

        /// <summary>
        /// Enter submits only while every field is valid and no Enter submission has happened since
        /// the last CheckCanContinue, so holding or repeating Enter cannot start a second request.
        /// </summary>
        void ListenInputs()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                if (_allValidated && !_pressedEnterBefore)
                {
                    if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
                    {
                        HandleButtonClick("ContinueButton");
                        _pressedEnterBefore = true;
                    }
                }
            }
        }

        /// <summary>
        /// Continue disables the inputs and starts the loader before the async e-mail check; the
        /// request callbacks restore the inputs on failure.
        /// </summary>
        public override void HandleButtonClick(string p_buttonName)
        {
            switch (p_buttonName)
            {
                case "ContinueButton":
                    DisableInputs();

                    PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO, true);
                    AuthenticateTypedEmail();

                    break;

                case "BackButton":

                    object[] eventArgs;
                    // A Facebook return sends an empty e-mail so SIGN_IN_UP is not prefilled;
                    // e-mail and Apple send back the current text.
                    if (_logInType != LoginWindow.LogInType.FACEBOOK)
                    {
                        eventArgs = new object[] {
                            _emailTextField.text,
                            _logInType
                        };
                    }
                    else
                    {
                        eventArgs = new object[] {
                            string.Empty,
                            _logInType
                        };
                    }

                    onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.SIGN_IN_UP,
                        LoginWindow.ScreenTransitionType.BACK,
                        eventArgs);
                    break;
            }
        }

        private void AuthenticateTypedEmail()
        {
            // The server checks the e-mail before registration. Any response other than the ones
            // listed stops the loader and restores the inputs.
            var l_emailToVerify = _emailTextField.text;

            // VALID_EMAIL goes straight on to registration with the loader still running. The
            // already-registered answers mark the field invalid and dim the continue button, and
            // closing the popup re-enables the inputs.
            BeltatoBackend.instance.UserManager.CheckEmail(l_emailToVerify, (CheckEmailResponse p_response) =>
            {
                switch (p_response)
                {
                    case CheckEmailResponse.VALID_EMAIL:
                        _emailTextField.SetValidated();

                        ChangeState(MailSignUpScreenStateType.VALID_DATA);

                        AttemptToRegistrate(_emailTextField.text,  _firstNameTextField.text, _lastNameTextField.text,  _passwordTextField.text);
                        break;

                    case CheckEmailResponse.EMAIL_REGISTERED:
                    case CheckEmailResponse.INACTIVE_USER:
                    case CheckEmailResponse.FACEBOOK_REGISTERED:
                        PersistentStaticCanvas.instance.StopLoadingIndicator();
                        ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.EMAIL_ALREADY_REGISTERED), EnableInputs);
                        _emailTextField.SetInvalid("Email already registered");

                        ChangeState(MailSignUpScreenStateType.INVALID_DATA);
                        break;

                    default:
                        PersistentStaticCanvas.instance.StopLoadingIndicator();
                        _emailTextField.SetEnabled();
                        EnableInputs();
                        break;
                }
            });
        }

        /// <summary>
        /// The field state changes only when the text differs from the last one checked; for
        /// example, an empty text while the cache is empty leaves the state unchanged.
        /// </summary>
        private void ValidateTypedEmail()
        {
            var l_typedEmail = _emailTextField.text;
            bool l_emailIsValid = BeltatoBackend.instance.UserManager.IsValidEmail(l_typedEmail);

            if (l_typedEmail != _lastEmailAddress)
            {
                if (l_emailIsValid)
                {
                    _emailTextField.SetValidated();
                }
                else if (l_typedEmail.Length < 1)
                {
                    // Empty input returns the field to plain enabled instead of showing an error.
                    _emailTextField.SetEnabled();
                }
                else
                {
                    _emailTextField.SetInvalid("Provide a valid Email Address");
                }

                _lastEmailAddress = l_typedEmail;
            }
        }

        /// <summary>
        /// Accepting a password reveals or re-checks the confirm field, and clearing it locks and
        /// empties the confirm field.
        /// </summary>
        private void ValidateTypedPassword()
        {
            var l_typedPassword = _passwordTextField.text;
            // Matches text of at least 8 characters that contains an ASCII upper-case letter; for
            // example, "Abcdefgh" passes and "abcdefgh" fails.
            var l_upCaseRegex = new Regex(@".*^(?=.{8,})(?=.*[A-Z]).*$");

            if (l_upCaseRegex.IsMatch(l_typedPassword) && l_typedPassword.Length >= 8)
            {
                _passwordTextField.SetValidated();

                // A confirm value typed earlier is compared again, since the password may have
                // changed.
                if (_confirmPasswordTextField.text != string.Empty)
                {
                    ValidateTypedConfirmPassword();
                }
                else
                {
                    _confirmPasswordCanvasGroup.alpha = 1;
                    _confirmPasswordCanvasGroup.interactable = true;

                    _confirmPasswordTextField.SetEnabled();
                    
                    // Waits one frame, then moves focus to the confirm field only if something is
                    // still selected.
                    Timer.WaitFrames(1, () =>
                    {
                        if (EventSystem.current.currentSelectedGameObject != null)
                        {
                            _confirmPasswordSelectable.Select();
                        }
                    });
                }
            }
            else
            {
                if (l_typedPassword != string.Empty)
                {
                    // Lists each unmet requirement, comma-separated: "abc" gives "Your password
                    // need at least minimum of 8 characters, 1 upper case", and "abcdefgh" gives
                    // only "... 1 upper case".
                    string l_invalidText = "Your password need at least ";
                    List<string> l_requirements = new List<string>();

                    if (l_typedPassword.Length < 8)
                    {
                        l_requirements.Add("minimum of 8 characters");
                    }

                    var l_hasUpCase = new Regex(@"[A-Z]");
                    if (!l_hasUpCase.IsMatch(l_typedPassword))
                    {
                        l_requirements.Add("1 upper case");
                    }

                    for (int i = 0; i < l_requirements.Count; i++)
                    {
                        if (i == 0)
                        {
                            l_invalidText = l_invalidText + l_requirements[i];
                        }
                        else
                        {
                            l_invalidText = l_invalidText + ", " + l_requirements[i];
                        }
                    }

                    _passwordTextField.SetInvalid(l_invalidText);
                }
                else
                {
                    // An empty password also resets the confirm field, so a stale confirmation
                    // cannot stay validated.
                    _passwordTextField.SetInvalid("This field cannot be empty");

                    _confirmPasswordCanvasGroup.alpha = 0.5f;
                    _confirmPasswordCanvasGroup.interactable = false;
                    _confirmPasswordTextField.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Runs only against an accepted password. Otherwise the confirm group is dimmed, locked
        /// and emptied.
        /// </summary>
        private void ValidateTypedConfirmPassword()
        {
            if (_passwordTextField.state == InputFieldState.VALIDATED)
            {
                _confirmPasswordCanvasGroup.alpha = 1;
                _confirmPasswordCanvasGroup.interactable = true;

                if (_passwordTextField.text == _confirmPasswordTextField.text && _passwordTextField.text != string.Empty)
                {
                    _confirmPasswordTextField.SetValidated();
                }
                else
                {
                    if (_confirmPasswordTextField.text == string.Empty)
                    {
                        _confirmPasswordTextField.SetInvalid("This field cannot be empty");
                    }
                    else
                    {
                        _confirmPasswordTextField.SetInvalid("Password does not match");
                    }
                }
            }
            else
            {
                _confirmPasswordCanvasGroup.alpha = 0.5f;
                _confirmPasswordCanvasGroup.interactable = false;
                _confirmPasswordTextField.text = string.Empty;
            }
        }

        private void ValidateTypedFirstName()
        {
            var l_typedFirstName = _firstNameTextField.text;
            // Only ASCII letters pass, so "Anne-Marie" or "José" gets "Only letters allowed". The
            // empty string matches the pattern, so the length check tells empty apart from
            // invalid.
            var l_regexLetter = new Regex(@"^[a-zA-Z]*$");

            if (l_regexLetter.IsMatch(l_typedFirstName) && l_typedFirstName.Length > 0)
            {
                _firstNameTextField.SetValidated();
            }
            else
            {
                if (l_typedFirstName.Length > 0)
                {
                    _firstNameTextField.SetInvalid("Only letters allowed");
                }
                else
                {
                    _firstNameTextField.SetInvalid("This field cannot be empty");
                }
            }
        }

        private void ValidateTypedLastName()
        {
            var l_typedLastName = _lastNameTextField.text;
            // Same rules and messages as the first name.
            var l_regexLetter = new Regex(@"^[a-zA-Z]*$");

            if (l_regexLetter.IsMatch(l_typedLastName) && l_typedLastName.Length > 0)
            {
                _lastNameTextField.SetValidated();
            }
            else
            {
                if (l_typedLastName.Length > 0)
                {
                    _lastNameTextField.SetInvalid("Only letters allowed");
                }
                else
                {
                    _lastNameTextField.SetInvalid("This field cannot be empty");
                }
            }
        }

        /// <summary>
        /// Recomputes the continue state from the field states alone.
        /// </summary>
        private void CheckCanContinue()
        {
            // The e-mail is not checked here because it arrives locked for EMAIL sign-up; the
            // server check on continue sets it to validated.
            if (_logInType == LoginWindow.LogInType.EMAIL)
            {
                if (_lastNameTextField.state == InputFieldState.VALIDATED
                && _firstNameTextField.state == InputFieldState.VALIDATED
                && _passwordTextField.state == InputFieldState.VALIDATED
                && _confirmPasswordTextField.state == InputFieldState.VALIDATED)
                {
                    // The valid state is entered only on the change from invalid, so repeated
                    // valid checks do not restart the fade-in.
                    if (!_allValidated)
                    {
                        _allValidated = true;
                        _pressedEnterBefore = false;
                        ChangeState(MailSignUpScreenStateType.VALID_DATA);
                    }
                }
                else
                {
                    // The invalid state is entered again on every failing check, and each entry
                    // restarts the dim on the shared tween.
                    _allValidated = false;
                    _pressedEnterBefore = false;
                    ChangeState(MailSignUpScreenStateType.INVALID_DATA);
                }
            }
            else
            {
               if ((_emailTextField.state == InputFieldState.VALIDATED || _emailTextField.state == InputFieldState.LOCKED)
               && _lastNameTextField.state == InputFieldState.VALIDATED
               && _firstNameTextField.state == InputFieldState.VALIDATED)
               {
                   if (!_allValidated)
                   {
                       _allValidated = true;
                       _pressedEnterBefore = false;
                       ChangeState(MailSignUpScreenStateType.VALID_DATA);
                   }
               }
               else
               {
                   _allValidated = false;
                   _pressedEnterBefore = false;
                   ChangeState(MailSignUpScreenStateType.INVALID_DATA);
               }
            }
        }

        /// <summary>
        /// Only the EMAIL path sends a password; Facebook and Apple register with the account id
        /// instead.
        /// </summary>
        private void AttemptToRegistrate(string p_email, string p_firstName, string p_lastName, string p_password)
        {
            DisableInputs();

            // On any response other than REGISTRY_CREATED, the loader stops, the inputs come back
            // and no popup is shown.
            System.Action<RegisterResponse> l_registerCallback = (RegisterResponse response) =>
            {
                switch (response)
                {
                    case RegisterResponse.REGISTRY_CREATED:
                        LogIn(p_email, p_firstName, p_lastName, p_password);
                        break;
                    default:
                        PersistentStaticCanvas.instance.StopLoadingIndicator();
                        EnableInputs();
                        break;
                }
            };

            switch (_logInType)
            {
                case LoginWindow.LogInType.EMAIL:
                    BeltatoBackend.instance.UserManager.RegisterWithEmail(p_email, p_firstName, p_lastName, p_password, l_registerCallback);
                    break;

                case LoginWindow.LogInType.FACEBOOK:
                    BeltatoBackend.instance.UserManager.RegisterWithFacebook(_userID, p_email, p_firstName, p_lastName, l_registerCallback);
                    break;

                case LoginWindow.LogInType.APPLE:
                    BeltatoBackend.instance.UserManager.RegisterWithApple(_userID, p_email, p_firstName, p_lastName, l_registerCallback);
                    break;
            }
        }

        /// <summary>
        /// The success branches leave the loader running, because a popup or a scene load follows.
        /// </summary>
        private void LogIn(string p_email, string p_firstName, string p_lastName, string p_password)
        {
            System.Action<OnLogInFinishEventArgs> l_logInCallback = (OnLogInFinishEventArgs p_eventArgs) =>
            {
                if (p_eventArgs.LoginResponse == LoginResponse.SUCCESS)
                {
                    // E-mail accounts are not taken into the game here. The popup asks the user to
                    // confirm the address, then returns to SIGN_IN_UP with the e-mail and login
                    // type.
                    if (_logInType == LoginWindow.LogInType.EMAIL)
                    {
                        ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.ASK_CONFIRM_EMAIL), () =>
                        {
                            onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.SIGN_IN_UP,
                                    LoginWindow.ScreenTransitionType.BACK,
                                    new object[] { p_email, _logInType});

                        });
                    }
                    else
                    {
                        // Loads the "game" scene in single mode, with a black transition passed as
                        // the start argument.
                        Albeza.SceneManager.LoadScene("game", Albeza.LoadSceneMode.SINGLE, true, true, "DontClear", ReceiveArgsMethodType.START, new object[] { TransitionType.BLACK });
                    }
                }
                else
                {
                    // EMAIL_EMPTY and EXPIRED show a popup whose close re-enables the inputs;
                    // LOGIN_FAIL and any other answer re-enable them at once with no popup.
                    PersistentStaticCanvas.instance.StopLoadingIndicator();
                    switch (p_eventArgs.LoginResponse)
                    {
                        case LoginResponse.EMAIL_EMPTY:
                            ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.INTERNAL_SERVER_ERROR), EnableInputs);
                            break;

                        case LoginResponse.EXPIRED:
                            ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.SUBSCRIPTION_EXPIRED), EnableInputs);
                            break;

                        case LoginResponse.LOGIN_FAIL:
                        default:
                            EnableInputs();
                            break;
                    }
                }
            };

            switch (_logInType)
            {
                case LoginWindow.LogInType.EMAIL:
                    BeltatoBackend.instance.UserManager.LogInWithEmail(p_email, p_password, l_logInCallback);
                    break;

                case LoginWindow.LogInType.FACEBOOK:
                    BeltatoBackend.instance.UserManager.LogInWithFacebook(_userID, l_logInCallback);
                    break;

                case LoginWindow.LogInType.APPLE:
                    BeltatoBackend.instance.UserManager.LogInWithApple(_userID, l_logInCallback);
                    break;
            }
        }

        private LoginWindow.LogInType GetLogInType()
        {
            return _logInType;
        }

        /// <summary>
        /// Finish runs on the old state before the new one starts. A value with no case keeps the
        /// old instance and starts it again.
        /// </summary>
        private void ChangeState(MailSignUpScreenStateType p_screenStateType)
        {
            if (_currentScreenState != null)
            {
                _currentScreenState.Finish();
            }

            _currentStateType = p_screenStateType;

            switch (_currentStateType)
            {
                case MailSignUpScreenStateType.NOTHING_TYPED:
                    _currentScreenState = new MailSignUpNothingTyped();
                    break;

                case MailSignUpScreenStateType.VALID_DATA:
                    _currentScreenState = new MailSignUpValidData();
                    break;

                case MailSignUpScreenStateType.INVALID_DATA:
                    _currentScreenState = new MailSignUpInvalidData();
                    break;
            }

            if (_currentScreenState != null)
            {
                _currentScreenState.Start(this);
            }
        }

        /// <summary>
        /// This override event has its own backing field, separate from the base one, so it is
        /// cleared here before the base clears its events and cancels the dimming tween.
        /// </summary>
        public override void ClearEvents()
        {
            onChangeScreenRequest = null;

            base.ClearEvents();
        }
    }
}
