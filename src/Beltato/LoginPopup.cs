/*
 * Drives a HUD login button that opens an embedded login window, passes the window's open, close
 * and success events on to its own listeners, and controls which login widgets are visible.
 * ListenLoginWindowEvents must run before those events are forwarded. After a successful login it
 * stores the skip and keep-playing callbacks and hands them to a shared ask popup.
 * SetLoginPopupState and SetLoginPopupButtonInteraction adjust the button, icon and email text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.Utilities;
using Beltato.Optimization.Render;
using Beltato.Backend.Connector;

namespace Beltato
{
    public class LoginPopup : MonoBehaviour
    {
        /// <summary>
        /// Fired only when SetLoginPopupState enters LOGGED_IN.
        /// </summary>
        public Action onUserLogin;

        [Header("Texts")]
        [SerializeField]
        private Text _userEmailText;
        [SerializeField] private Text _openButtonText;

        [Header("Game Objects")]
        [SerializeField] private GameObject _loginPopupGroup;
        [SerializeField] private GameObject _loginIcon;

        [Header("Buttons")]
        [SerializeField]
        private Button _buttonOpenLoginPopup;

        [Header("Popups")]
        [SerializeField]
        private LoginWindow _loginWindow;

        [SerializeField] private Beltato.Static.Popup.AskPopup _askPopup;

        /// <summary>
        /// Both callbacks are replaced on each ListenLoginWindowEvents call and used only after a
        /// successful login.
        /// </summary>
        private Action _callbackSkip;
        private Action _callbackKeepPlaying;

        public event Action onLoginWindowClosed;
        public event Action onLoginWindowOpened;
        public event Action onLoginSuccess;

        public enum LoginPopupStateType : int
        {
            NOT_LOGGED_IN = 0 ,
            LOGGED_IN = 1,
            HIDDEN = 2,
        }

        /// <summary>
        /// The login group starts hidden; the open button shows it.
        /// </summary>
        public void AInitialize()
        {
            _loginPopupGroup.SetActive(false);
            InitializeButtonsEvents();
        }

        private void OpenLoginWindow()
        {
            _loginPopupGroup.SetActive(true);
            _loginWindow.AInitialize(LoginWindow.LoginFromType.INTRODUCTORY_MODULE);
        }

        private void InitializeButtonsEvents()
        {
            _buttonOpenLoginPopup.onClick.AddListener(() =>
            {
                OpenLoginWindow();
            });
        }

        /// <summary>
        /// Forwards the update to the login window only while the popup group exists and is active.
        /// </summary>
        public void AUpdate()
        {
            if (_loginPopupGroup != null && _loginPopupGroup.activeSelf)
            {
                _loginWindow.AUpdate();
            }
        }

        /// <summary>
        /// Each handler is removed before it is added, so repeated calls leave exactly one
        /// subscription per window event.
        /// </summary>
        public void ListenLoginWindowEvents(Action p_callbackSkip, Action p_callbackKeepPlaying)
        {
            _loginWindow.onLoginWindowClosed -= HandlerLoginClosed;
            _loginWindow.onLoginWindowClosed += HandlerLoginClosed;
            _loginWindow.onLoginWindowOpened -= HandleLoginOpened;
            _loginWindow.onLoginWindowOpened += HandleLoginOpened;

            _callbackSkip = p_callbackSkip;
            _callbackKeepPlaying = p_callbackKeepPlaying;
            _loginWindow.onLoginSuccessfull -= HandleLoginSuccessfull;
            _loginWindow.onLoginSuccessfull += HandleLoginSuccessfull;
        }

        /// <summary>
        /// Notifies listeners first, then stops the loading indicator, then opens the ask popup
        /// with keep-playing in the options and skip as the second argument.
        /// </summary>
        private void HandleLoginSuccessfull()
        {
            HandleLoginSuccess();
            PersistentStaticCanvas.instance.StopLoadingIndicator(false);
            // Ask Popup
            Beltato.Static.Popup.AskPopup.Instance.Show(new
                        Beltato.Static.Popup.AskPopupOpenOptions(Beltato.Static.Popup.AskType.CONTINUE_ON_TUTORIAL, _callbackKeepPlaying), _callbackSkip);
        }

        /// <summary>
        /// Closing hides the group and shows the open button again before notifying listeners.
        /// </summary>
        private void HandlerLoginClosed()
        {
            AudioManager.instance.PlayButton();
            _loginPopupGroup.SetActive(false);
            EnableDisableLoginButton(true);

            onLoginWindowClosed?.Invoke();
        }

        private void HandleLoginSuccess()
        {
            onLoginSuccess?.Invoke();
        }

        private void HandleLoginOpened()
        {
            AudioManager.instance.PlayButton();

            onLoginWindowOpened?.Invoke();
        }

        /// <summary>
        /// Enabled shows the button text and icon at full alpha; disabled dims them to 0.25, and
        /// the email text gets its own dimmed alpha.
        /// </summary>
        public void SetLoginPopupButtonInteraction(bool p_value)
        {
            _buttonOpenLoginPopup.interactable = p_value;

            if (p_value == true)
            {
                _openButtonText.color = new Color(_openButtonText.color.r, _openButtonText.color.g, _openButtonText.color.b, 1);
                _loginIcon.GetComponent<Image>().color = new Color(_loginIcon.GetComponent<Image>().color.r,
                    _loginIcon.GetComponent<Image>().color.g, _loginIcon.GetComponent<Image>().color.b, 1);
                SetEmailTextAlpha(1f);
            }
            else
            {
                _openButtonText.color = new Color(_openButtonText.color.r, _openButtonText.color.g, _openButtonText.color.b, 0.25f);
                _loginIcon.GetComponent<Image>().color = new Color(_loginIcon.GetComponent<Image>().color.r,
                    _loginIcon.GetComponent<Image>().color.g, _loginIcon.GetComponent<Image>().color.b, 0.25f);
                SetEmailTextAlpha(0.3137255f);
            }
        }

        /// <summary>
        /// NOT_LOGGED_IN shows the button and icon. LOGGED_IN hides both, shows the email text
        /// unless p_fromHUB is set and fires onUserLogin. HIDDEN hides all three.
        /// </summary>
        public void SetLoginPopupState(LoginPopupStateType p_stateType, bool p_fromHUB = false)
        {
            switch (p_stateType)
            {
                case LoginPopupStateType.NOT_LOGGED_IN:

                    EnableDisableLoginButton(true);
                    _loginIcon.SetActive(true);
                    EnableDisableUserText(false);

                    break;

                case LoginPopupStateType.LOGGED_IN:
                    EnableDisableLoginButton(false);
                    _loginIcon.SetActive(false);

                    if (!p_fromHUB)
                    { 
                        EnableDisableUserText(true);
                    }
                    else
                    {
                        EnableDisableUserText(false);
                    }

                    onUserLogin?.Invoke();

                    break;

                case LoginPopupStateType.HIDDEN:

                    EnableDisableLoginButton(false);
                    _loginIcon.SetActive(false);
                    EnableDisableUserText(false);

                    break;

            }
        }

        private void EnableDisableLoginButton(bool p_value)
        {
            _buttonOpenLoginPopup.gameObject.SetActive(p_value);
        }

        public void SetUserEmailText(string p_text)
        {
            _userEmailText.text = p_text;
        }

        public void EnableDisableUserText(bool p_value)
        {
            _userEmailText.gameObject.SetActive(p_value);
        }

        public void SetEmailTextAlpha(float p_value)
        {
            _userEmailText.color = new Color(_userEmailText.color.r, _userEmailText.color.g, _userEmailText.color.b, p_value);
        }
    }
}
