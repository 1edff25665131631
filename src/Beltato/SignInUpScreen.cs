/*
 * Drives the first step of the login window. One email field decides whether the user signs in
 * with a password, goes on to create an account, or is sent to define a password, and Facebook and
 * Apple sign-in sit beside it. ChangeState finishes the current nested ScreenState, builds a fresh
 * one for the requested SignInUpScreenStateType and starts it; each state's Start reconfigures the
 * shared fields and buttons and sets onContinueButtonClick, which both the Continue button and the
 * Enter key invoke. Backend callbacks set _userType and then choose the next state, show a popup,
 * or raise onChangeScreenRequest or onLoginSuccessfull. AInitialize must run before Enable, and
 * Enable caches the canvas groups that every state reads before any state starts.
 */
using System;
using Beltato.Analytics;
using Beltato.Backend.Connector;
using Beltato.Hub;
using Beltato.Optimization.Render;
using Beltato.Static;
using Beltato.Static.Popup;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TimerService;
using Albeza.TweenService;
using Albeza.Utilities;

namespace Beltato
{
    public class SignInUpScreen : LoginScreen
    {
        /// <summary>
        /// Visible states of the screen. ChangeState maps each value to one nested state class, and
        /// _currentStateType keeps the last value so a popup callback or a return from another
        /// screen can re-enter the same state.
        /// </summary>
        protected enum SignInUpScreenStateType
        {
            EMAIL_NOT_TYPED,
            EMAIL_INVALID,
            EMAIL_NOT_CONFIRMED,
            EMAIL_VALID,
            EMAIL_REGISTERED,
            EMAIL_ALREADY_REGISTERED,
            EMAIL_NOT_REGISTERED,
            EMAIL_EXPIRED
        }

        /// <summary>
        /// Outcome of the last backend email check, written by AuthenticateTypedEmail and read by
        /// the finishing callbacks. NULL means no check has run yet and matches none of their
        /// branches. INVALID covers both a malformed email and one already tied to a social
        /// account; neither callback acts on it. INACTIVE_NSE covers both the CHANGE_PASSWORD and
        /// DEFINE_PASSWORD answers.
        /// </summary>
        private enum UserType
        {
            REGISTERED,
            NEW,
            INVALID,
            INACTIVE,
            INACTIVE_NSE,
            EXPIRED,
            NULL
        }

        private class SignInUpEmailNotTyped : ScreenState<SignInUpScreenStateType>
        {
            private SignInUpScreen _signInUpScreen;

            public SignInUpEmailNotTyped(bool p_isInitialization)
            {
            }

            /// <summary>
            /// Empty field: password hidden with a fade, its text cleared, forgot-password hidden
            /// and Continue disabled. The handler is nulled here, so Continue and Enter do nothing
            /// until an email is typed.
            /// </summary>
            public override void Start(LoginScreen p_loginScreen)
            {
                _signInUpScreen = (SignInUpScreen)p_loginScreen;

                _signInUpScreen._emailTextField.SetEnabled();
                _signInUpScreen.HidePasswordField();
                _signInUpScreen.HideCanvasGroupFields(_signInUpScreen._forgotPasswordCanvasGroup);
                _signInUpScreen.DisableCanvasGroupFields(_signInUpScreen.continueButton.GetComponent<CanvasGroup>());
                _signInUpScreen._passwordTextField.text = "";
                _signInUpScreen.continueButtonText.text = "CONTINUE";
                _signInUpScreen.onContinueButtonClick = null;
            }

            public override void Finish()
            {
            }
        }

        /// <summary>
        /// Email passes the local format check but is not yet known to the backend; Continue runs
        /// AttemptToLoginWithEmail, which asks the backend before showing a password.
        /// </summary>
        private class SignInUpEmailValid : ScreenState<SignInUpScreenStateType>
        {
            private SignInUpScreen _signInUpScreen;
            private bool _isInitialization;

            public SignInUpEmailValid(bool p_isInitialization)
            {
                _isInitialization = p_isInitialization;
            }

            public override void Start(LoginScreen p_loginScreen)
            {
                _signInUpScreen = (SignInUpScreen)p_loginScreen;

                // During first setup the fields snap into place instead of fading; later entries
                // animate.
                bool smoothTransition = !_isInitialization;

                _signInUpScreen._emailTextField.SetEnabled();
                // The password field is left as it is here, so if it was already hidden it stays
                // hidden.
                _signInUpScreen.HideCanvasGroupFields(_signInUpScreen._forgotPasswordCanvasGroup, smoothTransition);
                _signInUpScreen.EnableCanvasGroupFields(_signInUpScreen.continueButton.GetComponent<CanvasGroup>());
                _signInUpScreen.continueButtonText.text = "CONTINUE";
                _signInUpScreen.onContinueButtonClick = _signInUpScreen.AttemptToLoginWithEmail;
            }

            /// <summary>
            /// Clearing the handler means a click landing between two states cannot run the old
            /// state's action; the next state's Start assigns its own.
            /// </summary>
            public override void Finish()
            {
                _signInUpScreen.onContinueButtonClick = null;
            }
        }

        private class SignInUpEmailInvalid : ScreenState<SignInUpScreenStateType>
        {
            private SignInUpScreen _signInUpScreen;
            private bool _isInitialization;

            public SignInUpEmailInvalid(bool p_isInitialization)
            {
                _isInitialization = p_isInitialization;
            }

            /// <summary>
            /// Malformed email. The password is hidden and cleared and Continue is disabled, but
            /// the handler is still set. Inputs are re-enabled because the path leading here may
            /// have disabled them during a backend check.
            /// </summary>
            public override void Start(LoginScreen p_loginScreen)
            {
                _signInUpScreen = (SignInUpScreen)p_loginScreen;

                bool smoothTransition = !_isInitialization;

                _signInUpScreen._emailTextField.SetInvalid("Provide a valid Email Address");
                _signInUpScreen.HidePasswordField(smoothTransition);
                _signInUpScreen._passwordTextField.text = "";
                _signInUpScreen.HideCanvasGroupFields(_signInUpScreen._forgotPasswordCanvasGroup, smoothTransition);
                _signInUpScreen.DisableCanvasGroupFields(_signInUpScreen.continueButton.GetComponent<CanvasGroup>());
                _signInUpScreen.continueButtonText.text = "CONTINUE";
                _signInUpScreen.onContinueButtonClick = _signInUpScreen.AttemptToLoginWithEmail;
                _signInUpScreen.EnableInputs();
            }

            public override void Finish()
            {
                _signInUpScreen.onContinueButtonClick = null;
            }
        }

        private class SignInUpEmailNotConfirmed : ScreenState<SignInUpScreenStateType>
        {
            private SignInUpScreen _signInUpScreen;

            public SignInUpEmailNotConfirmed()
            {
            }

            /// <summary>
            /// Account exists but its email is not confirmed yet. Continue stays enabled so the
            /// user can run the backend check again after confirming.
            /// </summary>
            public override void Start(LoginScreen p_loginScreen)
            {
                _signInUpScreen = (SignInUpScreen)p_loginScreen;

                _signInUpScreen._emailTextField.SetValidated();
                _signInUpScreen.HidePasswordField();
                _signInUpScreen._passwordTextField.text = "";
                _signInUpScreen.HideCanvasGroupFields(_signInUpScreen._forgotPasswordCanvasGroup);
                _signInUpScreen.EnableCanvasGroupFields(_signInUpScreen.continueButton.GetComponent<CanvasGroup>());
                _signInUpScreen.continueButtonText.text = "CONTINUE";
                _signInUpScreen.onContinueButtonClick = _signInUpScreen.AttemptToLoginWithEmail;
            }

            public override void Finish()
            {
                _signInUpScreen.onContinueButtonClick = null;
            }
        }

        private class SignInUpEmailRegistered : ScreenState<SignInUpScreenStateType>
        {
            private SignInUpScreen _signInUpScreen;
            private bool _isPasswordWrong;

            /// <summary>
            /// p_passwordFailed comes from ChangeState's first parameter: true after a rejected
            /// password, false when arriving from an email check.
            /// </summary>
            public SignInUpEmailRegistered(bool p_passwordFailed)
            {
                _isPasswordWrong = p_passwordFailed;
            }

            /// <summary>
            /// Known email account: the password field is faded in, the forgot-password button is
            /// shown, and Continue now runs AttemptToLogin with the typed password.
            /// </summary>
            public override void Start(LoginScreen p_loginScreen)
            {
                _signInUpScreen = (SignInUpScreen)p_loginScreen;

                _signInUpScreen._emailTextField.SetValidated();
                _signInUpScreen.ShowPasswordField();
                // This must come before the wrong-password mark. ValidatePasswordChanged turns an
                // INVALID field back to enabled when it has text, so calling it afterwards would
                // wipe the "Wrong Password" message at once.
                _signInUpScreen.ValidatePasswordChanged();

                if (_isPasswordWrong)
                    _signInUpScreen._passwordTextField.SetInvalid("Wrong Password");
                else
                    _signInUpScreen._passwordTextField.SetEnabled();

                _signInUpScreen.ShowCanvasGroupFields(_signInUpScreen._forgotPasswordCanvasGroup);
                _signInUpScreen.continueButtonText.text = "CONTINUE";
                _signInUpScreen.onContinueButtonClick = _signInUpScreen.AttemptToLogin;
                _signInUpScreen.EnableInputs();
                // Focus moves to the password so the user can type straight away after the email
                // is accepted.
                _signInUpScreen._passwordSelectable.Select();
                
                // Asks the render frame-rate controller for 3 active frames after the field and
                // focus changes above.
                RenderFrameRateServiceLocator.instance.renderFrameRateController.ActivateForFrames(3);
            }

            public override void Finish()
            {
                _signInUpScreen.onContinueButtonClick = null;
            }
        }

        private class SignInUpEmailAlreadyRegistred : ScreenState<SignInUpScreenStateType>
        {
            private SignInUpScreen _signInUpScreen;

            public SignInUpEmailAlreadyRegistred()
            {
            }

            /// <summary>
            /// Email already tied to a Facebook or Apple account. Continue is disabled with no
            /// handler, so the only way out is to edit the email. The end-edit check sees a
            /// different address and picks a new state.
            /// </summary>
            public override void Start(LoginScreen p_loginScreen)
            {
                _signInUpScreen = (SignInUpScreen)p_loginScreen;
                _signInUpScreen._emailTextField.SetInvalid("Email already registered");
                _signInUpScreen.HidePasswordField();
                _signInUpScreen._passwordTextField.text = "";
                _signInUpScreen.continueButtonText.text = "CONTINUE";
                _signInUpScreen.HideCanvasGroupFields(_signInUpScreen._forgotPasswordCanvasGroup);
                _signInUpScreen.DisableCanvasGroupFields(_signInUpScreen.continueButton.GetComponent<CanvasGroup>());
                _signInUpScreen.onContinueButtonClick = null;
                _signInUpScreen.EnableInputs();
            }

            public override void Finish()
            {
            }
        }

        private class SignInUpEmailNotRegistred : ScreenState<SignInUpScreenStateType>
        {
            private SignInUpScreen _signInUpScreen;

            public SignInUpEmailNotRegistred()
            {
            }

            /// <summary>
            /// Backend reports a new email. Inputs are re-enabled first because
            /// AuthenticateTypedEmail disabled them and the NEW path adds no other EnableInputs
            /// call. Continue turns into account creation.
            /// </summary>
            public override void Start(LoginScreen p_loginScreen)
            {
                _signInUpScreen = (SignInUpScreen)p_loginScreen;
                _signInUpScreen.EnableInputs();

                _signInUpScreen._emailTextField.SetValidated();
                _signInUpScreen.HidePasswordField();
                _signInUpScreen._passwordTextField.text = "";
                _signInUpScreen.HideCanvasGroupFields(_signInUpScreen._forgotPasswordCanvasGroup);
                _signInUpScreen.EnableCanvasGroupFields(_signInUpScreen.continueButton.GetComponent<CanvasGroup>());
                _signInUpScreen.continueButtonText.text = "CREATE ACCOUNT";
                _signInUpScreen.onContinueButtonClick = null;
                // The email is read and lower-cased when the button is clicked, not when the state
                // starts. It is sent after the login type, as {EMAIL, email}, to the MAIL_SIGN_UP
                // screen.
                _signInUpScreen.onContinueButtonClick = () =>
                {
                    object[] paramsToSend = {
                        LoginWindow.LogInType.EMAIL,
                        _signInUpScreen._emailTextField.text.ToLower()
                    };
                    _signInUpScreen.onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.MAIL_SIGN_UP, LoginWindow.ScreenTransitionType.FORWARD, paramsToSend);
                };
            }

            public override void Finish()
            {
                _signInUpScreen.onContinueButtonClick = null;
            }
        }

        /// <summary>
        /// Expired subscription. This state behaves like the new-email state: Continue offers
        /// account creation and forwards {EMAIL, lower-cased email} to MAIL_SIGN_UP. Unlike that
        /// state, its Start does not re-enable inputs itself; the callers that reach it re-enable
        /// them before switching.
        /// </summary>
        private class SignInUpEmailExpired : ScreenState<SignInUpScreenStateType>
        {
            private SignInUpScreen _signInUpScreen;

            public override void Start(LoginScreen p_loginScreen)
            {
                _signInUpScreen = (SignInUpScreen)p_loginScreen;
                _signInUpScreen._emailTextField.SetValidated();
                _signInUpScreen.HidePasswordField();
                _signInUpScreen._passwordTextField.text = "";
                _signInUpScreen.HideCanvasGroupFields(_signInUpScreen._forgotPasswordCanvasGroup);
                _signInUpScreen.EnableCanvasGroupFields(_signInUpScreen.continueButton.GetComponent<CanvasGroup>());
                _signInUpScreen.continueButtonText.text = "CREATE ACCOUNT";
                _signInUpScreen.onContinueButtonClick = null;
                _signInUpScreen.onContinueButtonClick = () =>
                {
                    object[] paramsToSend = {
                        LoginWindow.LogInType.EMAIL,
                        _signInUpScreen._emailTextField.text.ToLower()
                    };
                    _signInUpScreen.onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.MAIL_SIGN_UP, LoginWindow.ScreenTransitionType.FORWARD, paramsToSend);
                };
            }

            public override void Finish()
            {
                _signInUpScreen.onContinueButtonClick = null;
            }
        }

        /// <summary>
        /// Raised to ask the login window for another screen: the target screen, the slide
        /// direction, and a screen-specific parameter array.
        /// </summary>
        public override event Action<LoginWindow.LoginScreenType, LoginWindow.ScreenTransitionType, object[]> onChangeScreenRequest;
        public override event Action onLoginSuccessfull;

        [SerializeField] private CanvasGroup _loginButtonsCanvasGroup;
        [SerializeField] private CanvasGroup _appleLoginButtonCanvas;
        public Button forgotPasswordButton;
        public Button continueButton;
        public Text continueButtonText;
        private CanvasGroup _forgotPasswordCanvasGroup;
        private CanvasGroup _continueCanvasGroup;

        /// <summary>
        /// Email input shared by all states. Its text is always lower-cased before it goes to the
        /// backend or to another screen.
        /// </summary>
        [SerializeField] private BeltatoInputField _emailTextField;
        [SerializeField] private SelectableComponent _emailSelectable;
        [SerializeField] private BeltatoInputField _passwordTextField;
        [SerializeField] private SelectableComponent _passwordSelectable;
        /// <summary>
        /// Wrapper whose alpha is tweened by ShowPasswordField and HidePasswordField; its
        /// interactable flag changes at once, before any fade ends.
        /// </summary>
        [SerializeField] private CanvasGroupComponent _passwordCanvasGroup;
        [SerializeField] private CanvasGroupComponent _inputFieldsCanvasGroup;

        /// <summary>
        /// Type of the running state, kept so it can be re-entered with
        /// ChangeState(_currentStateType, ...).
        /// </summary>
        private SignInUpScreenStateType _currentStateType;
        private ScreenState<SignInUpScreenStateType> _currentScreenState;
        /// <summary>
        /// Set only by the state objects and invoked by HandleButtonClick("ContinueButton") and by
        /// Enter in ListenInputs; null means Continue does nothing.
        /// </summary>
        internal Action onContinueButtonClick;
        private UserType _userType = UserType.NULL;
        private bool _isValidating;
        private string _id = string.Empty;
        private string _email = string.Empty;
        private string _firstName = string.Empty;
        private string _lastName = string.Empty;
        private TimerService _timerService;
        /// <summary>
        /// Last lower-cased email that went through the format check. An end-edit with the same
        /// text then keeps the current state, so a screen already showing the password is not reset
        /// to EMAIL_VALID.
        /// </summary>
        private string _lastEmailAddress = string.Empty;
        private ITweenService _passwordTransitionTweenService;
        private SelectableSwitcher _selectableSwitcher;

        /// <summary>
        /// The timer, tween service and selectable switcher are created before anything else,
        /// because Enable, EnableInputs, Disable and the password fades all use them without null
        /// checks.
        /// </summary>
        public override void AInitialize()
        {
            
            _timerService = new TimerService();
            _passwordTransitionTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            // Switches keyboard focus between the email and password selectables; the keyboard
            // detector is added as a component on this object.
            _selectableSwitcher = new SelectableSwitcher(new EventSystemFacade(),
                gameObject.AddComponent<KeyboardInputDetector>(), _emailSelectable, _passwordSelectable);
            base.AInitialize();
            InitializeInputFields();
            InitializeButtons();
        }

        /// <summary>
        /// Per-showing setup. The canvas groups must be cached before HandleParamsInitialization,
        /// because every state's Start reads _forgotPasswordCanvasGroup and that call may start a
        /// state.
        /// </summary>
        public override void Enable(LoginWindow.LoginScreenType p_previousLoginScreen, params object[] p_params)
        {
            AlbezaDebug.Log(DebugTagType.LOGIN,$"Enable: {p_previousLoginScreen}");
            PersistentStaticCanvas.instance.StopLoadingIndicator(false);
            _isValidating = false;
            // ListenEvents removes each handler before adding it, so repeated Enable calls leave
            // exactly one subscription per field.
            ListenEvents();
            ClearFacebookData();
            EnableInputs();
            InitializeCanvasGroupVariables();
            gameObject.SetActive(true);
            
            HandleParamsInitialization(p_previousLoginScreen, p_params);
        }

        /// <summary>
        /// Chooses the first state from the screen the window came from. From NONE it restores the
        /// last logged-in profile; from MAIL_SIGN_UP and DEFINE_PASSWORD it takes the email from
        /// p_params[0]; SIGN_IN_UP changes nothing.
        /// </summary>
        protected override void HandleParamsInitialization(LoginWindow.LoginScreenType p_previousLoginScreen, object[] p_params)
        {
            string tempEmailAddress = string.Empty;

            switch (p_previousLoginScreen)
            {
                case LoginWindow.LoginScreenType.NONE:
                    UserProfileVO lastLoggedInUserProfileVo = BeltatoBackend.instance.UserManager.GetLastLoggedInUserProfileVO();
                    if (lastLoggedInUserProfileVo != null)
                    {
                        Debug.Log($"SUS: HandleParmsInitialization user not nill {lastLoggedInUserProfileVo} email {lastLoggedInUserProfileVo.email} type {lastLoggedInUserProfileVo.type}");
                        tempEmailAddress = lastLoggedInUserProfileVo.email;


                        // For an email profile the stored address is put back and only checked
                        // locally. isInitialization true makes the valid and invalid states snap
                        // into place instead of fading.
                        if (lastLoggedInUserProfileVo.type == "email")
                        {
                            SetEmaiFieldControllerText(tempEmailAddress);
                            CheckEmailTypedIsValidAndChangeToCorrespondingState(true);
                        }

                        else if (lastLoggedInUserProfileVo.type == "facebook")
                        {
                            // For social profiles, the value read from the profile's email is
                            // stored in _id. The screen then starts that provider's sign-in at
                            // once, with no email state set first.
                            _id = tempEmailAddress;
                            _userType = UserType.REGISTERED;
                            AttemptToLoginWithFacebook();
                        }

                        else if (lastLoggedInUserProfileVo.type == "apple")
                        {
                            _id = tempEmailAddress;
                            _userType = UserType.REGISTERED;
                            AttemptToLoginWithApple();
                        }
                    }
                    else
                    {
                        ChangeState(SignInUpScreenStateType.EMAIL_NOT_TYPED, true);
                    }

                    break;
                case LoginWindow.LoginScreenType.MAIL_SIGN_UP:
                    Debug.Log($" Sign Up Screen: MAIL_SIGN_UP: {p_params[0]}");
                    tempEmailAddress = (string)p_params[0];
                    SetEmaiFieldControllerText(tempEmailAddress);
                    // p_params[1] must be a LoginWindow.LogInType. After a social sign-up the
                    // cached email is cleared, which forces the format check to run even when the
                    // text matches the cached value; after an email sign-up the backend is asked
                    // again.
                    LoginWindow.LogInType logInType = (LoginWindow.LogInType)p_params[1];

                    if (logInType == LoginWindow.LogInType.FACEBOOK || logInType == LoginWindow.LogInType.APPLE)
                    {
                        _lastEmailAddress = string.Empty;
                        CheckEmailTypedIsValidAndChangeToCorrespondingState(true);
                    }
                    else
                    {
                        AuthenticateTypedEmailAndChangeToCorrespondingState();
                    }

                    break;
                case LoginWindow.LoginScreenType.DEFINE_PASSWORD:
                    Debug.Log($" Sign Up Screen: DEFINE PWD  {p_params[0]}");
                    tempEmailAddress = (string)p_params[0];
                    SetEmaiFieldControllerText(tempEmailAddress);
                    // Re-enters whatever state was showing before, with {false} as the parameter.
                    // That satisfies EMAIL_REGISTERED, which needs a bool, and means no
                    // wrong-password mark.
                    object[] paramsToSend = { false };
                    ChangeState(_currentStateType, false, paramsToSend);
                    break;
                case LoginWindow.LoginScreenType.SIGN_IN_UP:
                    break;
            }
        }

        /// <summary>
        /// Runs each frame and only watches for the Enter keys.
        /// </summary>
        public override void AUpdate()
        {
            ListenInputs();
        }

        /// <summary>
        /// The switcher is disabled before the object is hidden, so focus switching does not keep
        /// running while the screen is off.
        /// </summary>
        public override void Disable()
        {
            _selectableSwitcher.Disable();
            gameObject.SetActive(false);
        }

        /// <summary>
        /// This does not enable the Continue button. That is left to the state being shown, since
        /// whether Continue may be pressed depends on the state.
        /// </summary>
        public override void EnableInputs()
        {
            _selectableSwitcher.Enable();
            _inputFieldsCanvasGroup.interactable = true;
            _loginButtonsCanvasGroup.interactable = true;
        }

        /// <summary>
        /// Also disables Continue. After a backend call only a state's Start or a
        /// ValidatePasswordChanged call makes it usable again.
        /// </summary>
        public override void DisableInputs()
        {
            _selectableSwitcher.Disable();
            _inputFieldsCanvasGroup.interactable = false;
            _loginButtonsCanvasGroup.interactable = false;
            DisableCanvasGroupFields(continueButton.GetComponent<CanvasGroup>());
        }

        /// <summary>
        /// Button names are matched as exact strings; any other name is ignored. Continue has no
        /// fixed action of its own and runs whatever the current state assigned.
        /// </summary>
        public override void HandleButtonClick(string p_buttonName)
        {
            switch (p_buttonName)
            {
                case "ContinueButton":
                    onContinueButtonClick?.Invoke();
                    break;
                case "FacebookButton":
                    AttemptToLoginWithFacebook();
                    break;
                case "AppleSignInButton":
                    AttemptToLoginWithApple();
                    break;
                case "ForgottenButton":
                    ForgotPasswordProcedures();
                    break;
                case "EasyLoginNAButton":
                    EasyLoginNA();
                    break;
                case "EasyLoginINButton":
                    EasyLoginIN();
                    break;
            }
        }

        private void InitializeCanvasGroupVariables()
        {
            _forgotPasswordCanvasGroup = forgotPasswordButton.GetComponent<CanvasGroup>();
            _continueCanvasGroup = continueButton.GetComponent<CanvasGroup>();
        }

        private void ClearFacebookData()
        {
        }

        /// <summary>
        /// Startup layout: the forgot-password button's object is turned off, and the Apple button
        /// is made fully transparent and non-interactive.
        /// </summary>
        private void InitializeButtons()
        {
            forgotPasswordButton.gameObject.SetActive(false);
            continueButton.gameObject.SetActive(true);
            _appleLoginButtonCanvas.alpha = 0;
            _appleLoginButtonCanvas.interactable = false;
        }

        private void InitializeInputFields()
        {
            _emailTextField.SetEnabled();
            _passwordTextField.SetEnabled();
            // false snaps alpha to 0 without a tween, so the password never visibly fades out on
            // first show.
            HidePasswordField(false);
        }

        private void SetPasswordAlpha(float p_value)
        {
            _passwordCanvasGroup.alpha = p_value;
        }

        /// <summary>
        /// The tween starts from the current alpha, not 0, so reversing a half-finished fade
        /// continues from where it is. For example, alpha 0.4 goes to 1 over 0.35 linearly, with
        /// each step written through SetPasswordAlpha.
        /// </summary>
        private void ShowPasswordField(bool p_smoothTransition = true)
        {
            _passwordCanvasGroup.interactable = true;

            if (p_smoothTransition)
                _passwordTransitionTweenService.StartNewTween(_passwordCanvasGroup.alpha, 1, 0.35f, EaseType.LINEAR, SetPasswordAlpha, null);
            else
                SetPasswordAlpha(1);
        }

        private void HidePasswordField(bool p_smoothTransition = true)
        {
            _passwordCanvasGroup.interactable = false;

            if (p_smoothTransition)
                _passwordTransitionTweenService.StartNewTween(_passwordCanvasGroup.alpha, 0, 0.35f, EaseType.LINEAR, SetPasswordAlpha, null);
            else
                SetPasswordAlpha(0);
        }

        private void SetEmaiFieldControllerText(string p_emailAddress)
        {
            _emailTextField.text = p_emailAddress;
        }

        /// <summary>
        /// Fills both fields with fixed values and logs in directly, skipping the email check and
        /// the states; AttemptToLogin lower-cases the email and strips spaces from the password as
        /// usual.
        /// </summary>
        private void EasyLoginNA()
        {
            _emailTextField.text = "tester@studio-one.example";
            _passwordTextField.text = "PASSWORD_PLACEHOLDER";
            AttemptToLogin();
        }

        private void EasyLoginIN()
        {
            _emailTextField.text = "tester@studio-two.example";
            _passwordTextField.text = "PASSWORD_PLACEHOLDER";
            AttemptToLogin();
        }

        private void ForgotPasswordProcedures()
        {
            // Inputs stay disabled until the backend answers.
            DisableInputs();

            // The request uses the typed email lower-cased. Only UNKNOWN (the mail was sent) opens
            // the popup, and after it the screen returns to EMAIL_VALID. Any other answer just
            // re-enables inputs and keeps the current state.
            BeltatoBackend.instance.UserManager.ForgetPassword(_emailTextField.text.ToLower(), p_forgetPasswordResponse =>
            {
                if (p_forgetPasswordResponse == ForgetPasswordResponse.UNKNOWN)
                {
                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.FORGET_PASSWORD), () =>
                    {
                        ChangeState(SignInUpScreenStateType.EMAIL_VALID,false);
                    });
                }
                else
                {
                    EnableInputs();
                }
            });
        }

        private void CheckEmailTypedIsValidAndChangeToCorrespondingState(bool p_isInitialization = false)
        {
            string emailTyped = _emailTextField.text.ToLower();
            
            if (_lastEmailAddress != emailTyped)
            {
                if (IsEmailValid(emailTyped))
                    ChangeState(SignInUpScreenStateType.EMAIL_VALID, p_isInitialization);
                else
                {
                    if (emailTyped.Length < 1)
                        ChangeState(SignInUpScreenStateType.EMAIL_NOT_TYPED, p_isInitialization);
                    else
                        ChangeState(SignInUpScreenStateType.EMAIL_INVALID, p_isInitialization);
                }

                // The cache is updated after ChangeState, whatever the result, so an invalid
                // address is not checked twice in a row either.
                _lastEmailAddress = emailTyped;
            }
            else
            {
                if (emailTyped.Length < 1)
                    ChangeState(SignInUpScreenStateType.EMAIL_NOT_TYPED, p_isInitialization);
            }
        }

        private void AuthenticateTypedEmailAndChangeToCorrespondingState()
        {
            // The checks are separate ifs rather than else-ifs, but _userType holds one value, so
            // at most one branch runs. INVALID leaves the state to AuthenticateTypedEmail. This may
            // run while the window still slides back, so INACTIVE_NSE does not change screen
            // here: the valid-email state's continue checks again and goes to DEFINE_PASSWORD.
            // The inputs are then re-enabled only by the paths that call EnableInputs.
            Action onFinish = () =>
            {
                PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                if (_userType == UserType.NEW)
                {
                    ChangeState(SignInUpScreenStateType.EMAIL_NOT_REGISTERED, false);
                }
                if (_userType == UserType.REGISTERED)
                {
                    object[] paramsToSend = { false };
                    ChangeState(SignInUpScreenStateType.EMAIL_REGISTERED, false, paramsToSend);
                }
                if (_userType == UserType.INACTIVE)
                {
                    ChangeState(SignInUpScreenStateType.EMAIL_NOT_CONFIRMED, false);
                }
                if (_userType == UserType.INACTIVE_NSE)
                {
                    ChangeState(SignInUpScreenStateType.EMAIL_VALID, false);
                }
                if (_userType == UserType.EXPIRED)
                {
                    ChangeState(SignInUpScreenStateType.EMAIL_EXPIRED, false);
                }
            };

            // The loading indicator started here is stopped by onFinish, which
            // AuthenticateTypedEmail invokes after it handles the response.
            DisableInputs();
            PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO);
            AuthenticateTypedEmail(onFinish);
        }

        /// <summary>
        /// Asks the backend about the lower-cased email and translates the answer into _userType.
        /// The two rejecting answers, social-registered and invalid, switch state themselves. The
        /// callback runs after the switch for every response, so callers only need branches for the
        /// UserType values they care about.
        /// </summary>
        private void AuthenticateTypedEmail(Action p_callbackFinish)
        {
            DisableInputs();
            string email = _emailTextField.text.ToLower();
            BeltatoBackend.instance.UserManager.CheckEmail(email, p_checkEmailResponse =>
            {
                switch (p_checkEmailResponse)
                {
                    case CheckEmailResponse.EMAIL_REGISTERED:
                        _userType = UserType.REGISTERED;
                        break;
                    case CheckEmailResponse.INACTIVE_USER:
                        _userType = UserType.INACTIVE;
                        break;
                    case CheckEmailResponse.VALID_EMAIL:
                        _userType = UserType.NEW;
                        break;
                    case CheckEmailResponse.SUBSCRIPTION_EXPIRED:
                        _userType = UserType.EXPIRED;
                        break;
                    case CheckEmailResponse.CHANGE_PASSWORD:
                    case CheckEmailResponse.DEFINE_PASSWORD:
                        _userType = UserType.INACTIVE_NSE;
                        break;
                    case CheckEmailResponse.APPLE_REGISTERED:
                    case CheckEmailResponse.FACEBOOK_REGISTERED:
                        _userType = UserType.INVALID;
                        // The state changes before the popup shows, so the email is already marked
                        // invalid behind it; inputs come back only when the popup is closed.
                        ChangeState(SignInUpScreenStateType.EMAIL_ALREADY_REGISTERED, false);
                        ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.EMAIL_ALREADY_REGISTERED), () =>
                        {
                            EnableInputs();
                        });
                        break;
                    case CheckEmailResponse.INVALID_EMAIL:
                        _userType = UserType.INVALID;
                        EnableInputs();
                        ChangeState(SignInUpScreenStateType.EMAIL_INVALID, false);
                        break;
                    default:
                        EnableInputs();
                        break;
                }

                p_callbackFinish?.Invoke();
            });
        }

        /// <summary>
        /// Public because the registered-email state also calls it. A non-empty password enables
        /// Continue and turns an INVALID field back to enabled, so the "Wrong Password" mark goes
        /// once the user has typed something; an empty password disables Continue.
        /// </summary>
        public void ValidatePasswordChanged()
        {
            if (_passwordTextField.text.Length > 0)
            {
                EnableCanvasGroupFields(continueButton.GetComponent<CanvasGroup>());
                
                if(_passwordTextField.state == InputFieldState.INVALID)
                {
                    _passwordTextField.SetEnabled();
                }
            }
            else
            {
                DisableCanvasGroupFields(continueButton.GetComponent<CanvasGroup>());
            }
        }

        /// <summary>
        /// Facebook sign-in in three backend steps: fetch the account, check its id with CheckId,
        /// then log in if the id is registered. Inputs stay disabled throughout and, on success,
        /// afterwards too, since the window moves on.
        /// </summary>
        private void AttemptToLoginWithFacebook()
        {
            _isValidating = true;
            DisableInputs();

            BeltatoBackend.instance.UserManager.GetFacebookAccount((p_source, p_getFacebookAccountArgs) =>
            {
                // If facebook account fetched...
                if (p_getFacebookAccountArgs.IsSuccess)
                {
                    BeltatoBackend.instance.UserManager.CheckId(p_getFacebookAccountArgs.FacebookAccount.FacebookId, p_checkUserIdResponse =>
                    {
                        // Both a registered id and any answer other than USERID_UNKNOWN build the
                        // sign-up parameters: {FACEBOOK, email, first name, last name, Facebook
                        // id}.
                        if (p_checkUserIdResponse != CheckUserIDResponse.USERID_UNKNOWN)
                        {
                            object[] paramsToSend =
                            {
                                LoginWindow.LogInType.FACEBOOK,
                                p_getFacebookAccountArgs.FacebookAccount.Email,
                                p_getFacebookAccountArgs.FacebookAccount.FirstName,
                                p_getFacebookAccountArgs.FacebookAccount.LastName,
                                p_getFacebookAccountArgs.FacebookAccount.FacebookId
                            };

                            if (p_checkUserIdResponse == CheckUserIDResponse.USERID_REGISTRED)
                            {
                                BeltatoBackend.instance.UserManager.LogInWithFacebook(p_getFacebookAccountArgs.FacebookAccount.FacebookId, p_logInArgs =>
                                {
                                    LoginResponse loginResponse = p_logInArgs.LoginResponse;

                                    if (loginResponse == LoginResponse.SUCCESS)
                                    {
                                        PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                                        AnalyticsManager.LoginEvent(p_logInArgs.UserObject.Email, p_logInArgs.UserObject.UserGroup, p_logInArgs.UserObject.UserTeam);
                                        // Returns before the failure path, so success leaves
                                        // inputs disabled and shows no popup.
                                        onLoginSuccessfull?.Invoke();
                                        return;
                                    }

                                    _isValidating = false;

                                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.FACEBOOK_LOGIN_ERROR), () =>
                                    {
                                        EnableInputs();
                                    });
                                });
                            }
                            else
                            {
                                _isValidating = false;
                                // A known but unregistered id sends the account data forward to
                                // MAIL_SIGN_UP, which returns here with the email and login type
                                // in its own order.
                                onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.MAIL_SIGN_UP, LoginWindow.ScreenTransitionType.FORWARD,paramsToSend);
                            }
                        }
                        else
                        {
                            ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.FACEBOOK_LOGIN_ERROR),
                                () =>
                                {
                                    // After the popup, the current state is re-run to restore its
                                    // layout. The extra false only matters if that state is
                                    // EMAIL_REGISTERED, where it means no wrong-password mark.
                                    ChangeState(_currentStateType, false, false);
                                    _isValidating = false;
                                    EnableInputs();
                                });
                        }
                    });
                }
                else
                {
                    _isValidating = false;

                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.FACEBOOK_LOGIN_ERROR), () =>
                    {
                        EnableInputs();
                    });
                }
            });
        }

        /// <summary>
        /// Same three-step flow as the Facebook sign-in, using the Apple id, LogInWithApple and
        /// APPLE_LOGIN_ERROR popups. A known but unregistered id forwards {APPLE, email, first
        /// name, last name, Apple id} to MAIL_SIGN_UP.
        /// </summary>
        private void AttemptToLoginWithApple()
        {
            _isValidating = true;
            DisableInputs();

            BeltatoBackend.instance.UserManager.GetAppleAccount((p_source, p_getAppleAccountArgs) =>
            {
                // If apple account fetched...
                if (p_getAppleAccountArgs.IsSuccess)
                {
                    BeltatoBackend.instance.UserManager.CheckId(p_getAppleAccountArgs.AppleAccount.AppleId, p_checkUserIdResponse =>
                    {
                        if (p_checkUserIdResponse != CheckUserIDResponse.USERID_UNKNOWN)
                        {
                            object[] paramsToSend =
                            {
                                LoginWindow.LogInType.APPLE,
                                p_getAppleAccountArgs.AppleAccount.Email,
                                p_getAppleAccountArgs.AppleAccount.FirstName,
                                p_getAppleAccountArgs.AppleAccount.LastName,
                                p_getAppleAccountArgs.AppleAccount.AppleId
                            };

                            if (p_checkUserIdResponse == CheckUserIDResponse.USERID_REGISTRED)
                            {
                                BeltatoBackend.instance.UserManager.LogInWithApple(p_getAppleAccountArgs.AppleAccount.AppleId, p_logInArgs =>
                                {
                                    LoginResponse loginResponse = p_logInArgs.LoginResponse;

                                    if (loginResponse == LoginResponse.SUCCESS)
                                    {
                                        PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                                        AnalyticsManager.LoginEvent(p_logInArgs.UserObject.Email, p_logInArgs.UserObject.UserGroup, p_logInArgs.UserObject.UserTeam);
                                        onLoginSuccessfull?.Invoke();
                                        return;
                                    }

                                    _isValidating = false;

                                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.APPLE_LOGIN_ERROR), () =>
                                    {
                                        EnableInputs();
                                    });
                                });
                                
                            }
                            else
                            {
                                _isValidating = false;
                                onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.MAIL_SIGN_UP, LoginWindow.ScreenTransitionType.FORWARD,paramsToSend);
                            }
                        }
                        else
                        {
                            ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.APPLE_LOGIN_ERROR),
                                () =>
                                {
                                    // Restores the current state's layout after the unknown-id
                                    // popup, as in the Facebook flow.
                                    ChangeState(_currentStateType, false, false);
                                    _isValidating = false;
                                    EnableInputs();
                                });
                        }
                    });
                }
                else
                {
                    _isValidating = false;

                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.APPLE_LOGIN_ERROR), () =>
                    {
                        EnableInputs();
                    });
                }
            });
        }

        /// <summary>
        /// Continue action of the email-only states. It runs the backend check, then routes on
        /// _userType: NEW to account creation, REGISTERED to the password field, INACTIVE_NSE to
        /// the DEFINE_PASSWORD screen with the lower-cased email, and INACTIVE or EXPIRED to a
        /// popup followed by the matching state.
        /// </summary>
        private void AttemptToLoginWithEmail()
        {
            Action onFinish = () =>
            {
                _isValidating = false;
                PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                if (_userType == UserType.NEW)
                {
                    ChangeState(SignInUpScreenStateType.EMAIL_NOT_REGISTERED, false);
                }
                if (_userType == UserType.REGISTERED)
                {
                    object[] paramsToSend = { false };
                    ChangeState(SignInUpScreenStateType.EMAIL_REGISTERED, false, paramsToSend);
                    // Needed because AuthenticateTypedEmail disabled the inputs; the
                    // not-registered state re-enables them itself, and the popup branches do it
                    // when the popup closes.
                    EnableInputs();
                }
                if (_userType == UserType.INACTIVE_NSE)
                {
                    object[] paramsToSend = { _emailTextField.text.ToLower() };
                    onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.DEFINE_PASSWORD, LoginWindow.ScreenTransitionType.FORWARD, paramsToSend);
                }
                if (_userType == UserType.INACTIVE)
                {
                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.REQUEST_CONFIRM_EMAIL), () =>
                    {
                        EnableInputs();
                        ChangeState(SignInUpScreenStateType.EMAIL_NOT_CONFIRMED, false);
                    });
                }
                if (_userType == UserType.EXPIRED)
                {
                    ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.SUBSCRIPTION_EXPIRED), () =>
                    {
                        EnableInputs();
                        ChangeState(SignInUpScreenStateType.EMAIL_EXPIRED, false);
                    });
                }
            };

            _isValidating = true;
            AuthenticateTypedEmail(onFinish);
        }

        /// <summary>
        /// Password login with the typed email lower-cased and every space removed from the
        /// password, so "my pass" is sent as "mypass". The indicator is stopped as soon as the
        /// answer arrives, whatever it is.
        /// </summary>
        private void AttemptToLogin()
        {
            DisableInputs();
            _isValidating = true;
            PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO);
            BeltatoBackend.instance.UserManager.LogInWithEmail(_emailTextField.text.ToLower(),_passwordTextField.text.Replace(" ", ""), p_eventArgs =>
            {
                PersistentStaticCanvas.instance.StopLoadingIndicator(false);
                _isValidating = false;

                if (p_eventArgs.LoginResponse == LoginResponse.SUCCESS)
                {
                    AnalyticsManager.LoginEvent(p_eventArgs.UserObject.Email, p_eventArgs.UserObject.UserGroup, p_eventArgs.UserObject.UserTeam);
                    // A successful login whose account is flagged ChangePassword goes to
                    // DEFINE_PASSWORD with the email instead of finishing; the typed password is
                    // cleared after that request.
                    if (!p_eventArgs.UserObject.ChangePassword)
                        onLoginSuccessfull?.Invoke();
                    else
                    {
                        object[] paramsToSend = { _emailTextField.text.ToLower() };
                        onChangeScreenRequest?.Invoke(LoginWindow.LoginScreenType.DEFINE_PASSWORD, LoginWindow.ScreenTransitionType.FORWARD, paramsToSend);
                        _passwordTextField.text = "";
                    }
                }
                else
                {
                    // {true} makes EMAIL_REGISTERED show "Wrong Password". Both an empty-email
                    // answer and a failed login land there; error, NONE and unknown answers only
                    // re-enable inputs and keep the current state.
                    object[] paramsToSend = { true };

                    switch (p_eventArgs.LoginResponse)
                    {
                        case LoginResponse.EXPIRED:
                            ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.SUBSCRIPTION_EXPIRED), () =>
                            {
                                EnableInputs();
                                ChangeState(SignInUpScreenStateType.EMAIL_EXPIRED, false);
                            });
                            break;
                        case LoginResponse.EMAIL_EMPTY:
                            EnableInputs();
                            ChangeState(SignInUpScreenStateType.EMAIL_REGISTERED, false, paramsToSend);
                            break;
                        case LoginResponse.LOGIN_FAIL:
                            EnableInputs();
                            paramsToSend = new object[] { true };
                            ChangeState(SignInUpScreenStateType.EMAIL_REGISTERED, false, paramsToSend);
                            break;
                        case LoginResponse.LOGIN_ERROR:
                            EnableInputs();
                            break;
                        case LoginResponse.NONE:
                            EnableInputs();
                            break;
                        default:
                            EnableInputs();
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Email end-edit runs the local format check; password end-edit updates Continue and the
        /// invalid mark.
        /// </summary>
        private void ListenEvents()
        {
            _emailTextField.onEndEdit -= HandleOnEmailFieldEndEdit;
            _emailTextField.onEndEdit += HandleOnEmailFieldEndEdit;
            _passwordTextField.onEndEdit -= HandleOnPasswordFieldEndEdit;
            _passwordTextField.onEndEdit += HandleOnPasswordFieldEndEdit;
        }

        private void HandleOnEmailFieldEndEdit(string p_text)
        {
            CheckEmailTypedIsValidAndChangeToCorrespondingState();
        }

        private void HandleOnPasswordFieldEndEdit(string p_text)
        {
            ValidatePasswordChanged();
        }

        /// <summary>
        /// Enter does not act at once. It starts a timer of 1, and when it fires Continue's action
        /// runs only if the button is still interactable and active. A state change or backend call
        /// in between can disable it, and then the key press is dropped.
        /// </summary>
        private void ListenInputs()
        {
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                _timerService.StartNewTimer(1, () =>
                {
                    if (continueButton.IsInteractable() && continueButton.gameObject.activeInHierarchy)
                        onContinueButtonClick?.Invoke();
                });
            }
        }

        /// <summary>
        /// Finish runs on the old state first, which clears its handler, and a fresh state object
        /// is then built, so no per-state field survives a switch. EMAIL_REGISTERED reads
        /// p_params[0] as a bool; every caller that can reach that case passes one.
        /// </summary>
        private void ChangeState(SignInUpScreenStateType p_nextScreenStateType, bool p_isInitialization, params object[] p_params)
        {
            AlbezaDebug.Log(DebugTagType.LOGIN,$"NextScreen: {p_nextScreenStateType}");
            if (_currentScreenState != null)
                _currentScreenState.Finish();

            _currentStateType = p_nextScreenStateType;

            switch (p_nextScreenStateType)
            {
                case SignInUpScreenStateType.EMAIL_NOT_TYPED:
                    _currentScreenState = new SignInUpEmailNotTyped(p_isInitialization);
                    break;
                case SignInUpScreenStateType.EMAIL_VALID:
                    _currentScreenState = new SignInUpEmailValid(p_isInitialization);
                    break;
                case SignInUpScreenStateType.EMAIL_INVALID:
                    _currentScreenState = new SignInUpEmailInvalid(p_isInitialization);
                    break;
                case SignInUpScreenStateType.EMAIL_NOT_CONFIRMED:
                    _currentScreenState = new SignInUpEmailNotConfirmed();
                    break;
                case SignInUpScreenStateType.EMAIL_REGISTERED:
                    bool passwordFailed = (bool)p_params[0];
                    _currentScreenState = new SignInUpEmailRegistered(passwordFailed);
                    break;
                case SignInUpScreenStateType.EMAIL_ALREADY_REGISTERED:
                    _currentScreenState = new SignInUpEmailAlreadyRegistred();
                    break;
                case SignInUpScreenStateType.EMAIL_NOT_REGISTERED:
                    _currentScreenState = new SignInUpEmailNotRegistred();
                    break;
                case SignInUpScreenStateType.EMAIL_EXPIRED:
                    _currentScreenState = new SignInUpEmailExpired();
                    break;
            }

            if (_currentScreenState != null)
                _currentScreenState.Start(this);
        }

        /// <summary>
        /// Drops every subscriber to this screen's two events before the base class clears its own,
        /// so a later showing cannot raise old handlers.
        /// </summary>
        public override void ClearEvents()
        {
            onChangeScreenRequest = null;
            onLoginSuccessfull = null;
            base.ClearEvents();
        }
    }
}
