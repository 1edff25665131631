/*
 * Shows one reused error or notice dialog whose header, message and visible buttons come either
 * from an ErrorType or from a free-form string. Each Show overload does nothing while the popup is
 * open. Otherwise it rewires the confirm and link buttons, fills in the text and hands off to
 * Popup<T>.Show for the fade-in. Confirm calls Hide with the caller's finish callback, so that
 * callback runs only after the close fade ends, while the link button runs only its own callback.
 * Because the instance is shared, every Show resets listeners and control visibility before it
 * applies new content.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Static.Popup
{
    public class ErrorPopup : Popup<ErrorPopupOpenOptions>, IErrorPopup
    {
        /// <summary>
        /// Resources path of the prefab that Instance loads; the prefab must carry an ErrorPopup
        /// component for Instance to return one.
        /// </summary>
        const string ERROR_POPUP_RESOURCE_PATH = "Beltato/Static/ErrorPopup";

        /// <summary>
        /// Backing field for Instance; Unity's overloaded null check in the getter also treats a
        /// destroyed instance as missing, so a new copy is created after destruction.
        /// </summary>
        static ErrorPopup _instance;
        /// <summary>
        /// On first access this instantiates the prefab under PopupManager's transform and keeps
        /// the ErrorPopup component; later accesses return the same object.
        /// </summary>
        public static ErrorPopup Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = (UnityEngine.Object.Instantiate(Resources.Load(ERROR_POPUP_RESOURCE_PATH),
                            PopupManager.instance.transform) as GameObject)
                        .GetComponent<ErrorPopup>();
                    // Deactivating matches the starting _isHidden value of true, so the first Show
                    // passes its IsHidden check and Popup.Show reactivates the object.
                    _instance.Activate(false);
                }

                return _instance;
            }
        }

        /// <summary>
        /// Header and text local positions for the layout with the icon shown; the initializers are
        /// only defaults, since values saved on the prefab replace them.
        /// </summary>
        [SerializeField] private UnityEngine.Vector3 _popupHeaderPositionWithImage = new UnityEngine.Vector3(0, 51, 0);
        /// <summary>
        /// By default the header sits 84 units higher without the icon than with it (y 135 against
        /// 51).
        /// </summary>
        [SerializeField] private UnityEngine.Vector3 _popupHeaderPositionWithoutImage = new UnityEngine.Vector3(0, 135, 0);
    
        /// <summary>
        /// Text positions follow the same pattern: by default y -53 with the icon and 22 without, a
        /// shift of 75 units.
        /// </summary>
        [SerializeField] private UnityEngine.Vector3 _popupTextPositionWithImage = new UnityEngine.Vector3(0, -53, 0);
        [SerializeField] private UnityEngine.Vector3 _popupTextPositionWithoutImage = new UnityEngine.Vector3(0, 22, 0);
    
        /// <summary>
        /// The confirm button starts the close fade and, once that ends, runs the caller's finish
        /// callback.
        /// </summary>
        [UnityEngine.Header("Error Popup")]
        [SerializeField] private Button _confirmButton;
        /// <summary>
        /// The hyperlink button only runs the options' onClickHyperlink callback and does not close
        /// the popup.
        /// </summary>
        [SerializeField] private Button _hyperLinkButton;
        /// <summary>
        /// Shown only for CONNECTION_TIMED_OUT; its sprite comes from the prefab or from SetImage.
        /// </summary>
        [SerializeField] private Image _icon;
        [SerializeField] private Text _popupText;
        [SerializeField] private Text _popupHeader;

        /// <summary>
        /// Binds both buttons for the current Show call; it must run before the popup becomes
        /// interactive so clicks reach this call's callbacks.
        /// </summary>
        private void ListenButtonEvents(Action p_callbackFinish, Action p_callbackHyperlink)
        {
            // Clearing first matters because the instance is reused: without it, each earlier Show
            // would leave a listener behind and one click would call Hide and old callbacks
            // several times.
            _confirmButton.onClick.RemoveAllListeners();
            // Hide passes the callback on to Popup.AnimationFinished, which invokes it after the
            // close fade, so callers see it only once the popup is fully hidden.
            _confirmButton.onClick.AddListener(() => Hide(p_callbackFinish));
            
            _hyperLinkButton.onClick.RemoveAllListeners();
            _hyperLinkButton.onClick.AddListener(() =>
            {
                // With a null callback the click does nothing.
                p_callbackHyperlink?.Invoke();
            });
        }

        /// <summary>
        /// Typed overload: binds the buttons, sets text and control visibility from the error type,
        /// then starts the open fade.
        /// </summary>
        public override void Show(ErrorPopupOpenOptions p_openOptions, Action p_callbackFinish = null)
        {
            // _isHidden turns false only when the open fade finishes and true only when the close
            // fade finishes, so a call made between those points returns here and its callback is
            // never invoked.
            if(!IsHidden) 
                return;

            // Buttons and text are both set before base.Show activates the object; input stays
            // disabled until the open fade completes.
            ListenButtonEvents(p_callbackFinish, p_openOptions?.onClickHyperlink);
            UpdateForErrorType(p_openOptions);
           
            // base.Show does not use the finish callback; it reaches the caller only through the
            // confirm listener's Hide call.
            base.Show(p_openOptions, p_callbackFinish);
        }

        /// <summary>
        /// Shows a free-form message with an empty header and no icon or link button. The confirm
        /// button is always shown so the message can be dismissed.
        /// </summary>
        public void Show(string p_message, Action p_callbackFinish = null)
        {
            // Same open-state check as the typed overload.
            if (!IsHidden)
                return;

            // Visibility is set by hand because UpdateForErrorType is not called here; without
            // these lines an icon or link button turned on by an earlier CONNECTION_TIMED_OUT or
            // version popup would stay visible.
            _icon.gameObject.SetActive(false);
            _hyperLinkButton.gameObject.SetActive(false);

            _confirmButton.gameObject.SetActive(true);
            ListenButtonEvents(p_callbackFinish, null);

            _popupHeader.text = "";
            _popupText.text = p_message;

            // Popup<T>.Show does not read its options argument, so this CONNECTION_TIMED_OUT value
            // only fills the parameter and does not change the text set above.
            base.Show(new ErrorPopupOpenOptions(ErrorType.CONNECTION_TIMED_OUT), p_callbackFinish);

        }

        /// <summary>
        /// Replaces the icon sprite without changing whether the icon is visible; visibility is
        /// decided per error type in UpdateForErrorType.
        /// </summary>
        private void SetImage(Sprite p_sprite)
        {
            _icon.sprite = p_sprite;
        }

        /// <summary>
        /// Maps an error type to header and message text and to which of the icon, link button and
        /// confirm button are visible.
        /// </summary>
        private void UpdateForErrorType(ErrorPopupOpenOptions p_openOptions)
        {
            // Resets to the default layout first so visibility set by the previous type does not
            // carry over; the cases below change only what differs from it.
            _icon.gameObject.SetActive(false);
            _hyperLinkButton.gameObject.SetActive(false);
            _confirmButton.gameObject.SetActive(true);
            
            // A type with no case here keeps the previous header and text.
            switch (p_openOptions.errorType)
            {
                // LECTURE, COMPETITION and LOGIN share the CONNECTION REQUIRED header and differ
                // only in the message; like most cases they keep the default layout with the
                // confirm button as the only control.
                case ErrorType.LECTURE:
                    _popupHeader.text = "CONNECTION REQUIRED";
                    _popupText.text = "An internet connection is required to view this lecture.\nPlease reconnect and try again.";
                    break;
                case ErrorType.COMPETITION:
                    _popupHeader.text = "CONNECTION REQUIRED";
                    _popupText.text = "An internet connection is required to access this feature.\nPlease reconnect and try again.";
                    break;
                case ErrorType.LOGIN:
                    _popupHeader.text = "CONNECTION REQUIRED";
                    _popupText.text = "An internet connection is required to login.\nPlease reconnect and try again.";
                    break;
                case ErrorType.LOGIN_TRIPLE_FAIL:
                    _popupHeader.text = "DEFINE PASSWORD";
                    _popupText.text = "You have exceeded the maximum number of attempts.\nPlease reset your password and try again.";
                    break;
                case ErrorType.CONNECTION_TIMED_OUT:
                    // The only type that turns the icon on; the confirm button stays visible too.
                    _icon.gameObject.SetActive(true);
                    _popupHeader.text = "Connection Timed Out";
                    _popupText.text = "The server is taking too long to respond.\n" +
                                      "- The site could be temporarily unavailable or too busy. Try again in a few moments.\n" +
                                      "- If you are unable to load any pages, check your computer's network.\n" +
                                      "- If your computer or network is protected by a firewall or proxy, make there that Beltato is permitted to access the Web.";
                    break;
                case ErrorType.SERVER_NOT_FOUND:
                    _popupHeader.text = "SERVER ERROR";
                    _popupText.text = "There was a problem reaching the Beltato servers.\nPlease try again later.";
                    break;
                    case ErrorType.FACEBOOK_DESKTOP_CODE:
                    _popupHeader.text = "LOGIN WITH FACEBOOK";
                    _popupText.text = "Next vist the bellow link and type the\nfollowing code:";
                    break;
                case ErrorType.FACEBOOK_LOGIN_ERROR:
                    _popupHeader.text = "FACEBOOK LOGIN FAILED";
                    _popupText.text = "You're not able to log in with facebook right now, please try again later.";
                    break;
                case ErrorType.APPLE_LOGIN_ERROR:
                    _popupHeader.text = "APPLE LOGIN FAILED";
                    _popupText.text = "You're not able to log in with Apple right now, please try again later.";
                    break;
                case ErrorType.ASK_CONFIRM_EMAIL:
                    _popupHeader.text = "E-MAIL CONFIRMATION";
                    _popupText.text = "We sent you an email to finish\nyour registration.\nPlease check your inbox.";
                    break;
                case ErrorType.REQUEST_CONFIRM_EMAIL:
                    _popupHeader.text = "E-MAIL NOT CONFIRMED";
                    _popupText.text = "We detected that your e-mail hasn't\nbeen confirmed yet. Please confirm\nyour e-mail to proceed.";
                    break;
                case ErrorType.FORGET_PASSWORD:
                    _popupHeader.text = "FORGOT PASSWORD";
                    _popupText.text = "We sent instructions to your email address.\nPlease check your inbox.";
                    break;
                case ErrorType.EMAIL_ALREADY_REGISTERED:
                    _popupHeader.text = "E-MAIL REGISTERED";
                    _popupText.text = "This email already exists\nin our database.\nPlease use a different email.";
                    break;
                case ErrorType.SUBSCRIPTION_EXPIRED:
                    _popupHeader.text = "ACCOUNT EXPIRED";
                    _popupText.text = "Your subscription to the\nBeltato lessons has expired.\nIf you'd like to keep learning with Beltato, please create a new login.";
                    break;
                case ErrorType.PURCHASE_NOT_VALIDATED:
                    _popupHeader.text = "PURCHASE NOT VALIDATED";
                    _popupText.text = "We're not able to validate\nyour purchase right now.\nPlease, restart Beltato.";
                    break;
                case ErrorType.REGISTRATION_CODE_NOT_VALIDATED:
                    _popupHeader.text = "CODE NOT VALIDATED";
                    _popupText.text = "We're not able to validate\nyour code right now. Please, try again.";
                    break;
                case ErrorType.IN_APP_PURCHASE_NOT_INITIALIZED:
                    _popupHeader.text = "STORE IS STILL LOADING";
                    _popupText.text = "The store is being loaded. Please try again in a few seconds";
                    break;
                case ErrorType.PURCHASES_NOT_ADDED_TO_SERVER:
                    _popupHeader.text = "PURCHASES NOT ADDED";
                    _popupText.text = "Due to a problem, we're not able to add your purchase now, please log out and back in to validate them.";
                    break;
                case ErrorType.PURCHASES_NOT_RESTORED_TO_SERVER:
                    _popupHeader.text = "PURCHASES NOT RESTORED";
                    _popupText.text = "Due to a problem, we're not able to restore your purchase now, please log out and back in to validate them.";
                    break;
                case ErrorType.FAILED_TO_DOWNLOAD_FEATURES_FROM_API:
                    _popupHeader.text = "FEATURES DOWNLOAD ERROR";
                    _popupText.text = "Due to a problem in our server, you're not able to download your features now. Please log out and backin to try again.";
                    break;
                case ErrorType.PURCHASE_SUCCESSFUL:
                    _popupHeader.text = "PURCHASE SUCCESSFUL";
                    _popupText.text = "Congratulations!\nYour purchase has \nbeen successfully finished!";
                    break;
                case ErrorType.REGISTRATION_SUCCESSFUL:
                    _popupHeader.text = "REG. CODE VALIDATED";
                    _popupText.text = "Contratulations!\nYour registration code has been successfully validated!";
                    break;
                case ErrorType.NO_CHANGES_ALLOWED:
                    _popupHeader.text = "NO CHANGES ALLOWED";
                    // Empty message: only the header carries this notice.
                    _popupText.text = "";
                    break;
                case ErrorType.NO_PORTFOLIO_FOUND:
                    _popupHeader.text = "ERROR S404";
                    _popupText.text = "No portfolio master found.";
                    break;
                case ErrorType.CONNECTION_REFUSED:
                    _popupHeader.text = "Connection Refused";
                    _popupText.text = "No connection could be made because the server actively refused it";
                    break;
                case ErrorType.CURRENT_BELTATO_VERSION_INCORRECT:
                    // The only type that swaps the confirm button for the link button. Since the
                    // link listener does not call Hide, this popup stays open unless the
                    // onClickHyperlink callback closes it.
                    _hyperLinkButton.gameObject.SetActive(true);
                    _confirmButton.gameObject.SetActive(false);
                    _popupHeader.text = "Wrong Version";
                    _popupText.text = "Your Beltato is not updated.\n Please download the latest version.";
                    break;
                case ErrorType.TIME_OUT:
                    _popupHeader.text = "Time Out";
                    _popupText.text = "The request takes too long to process, it is timed out by Beltato. If it should not be timed out, please contact Beltato support.";
                    break;
                case ErrorType.ERROR:
                    _popupHeader.text = "Error";
                    _popupText.text = "The request finished with an unexpected error. If this persists, please contact Beltato support.";
                    break;
                case ErrorType.INTERNAL_SERVER_ERROR:
                    _popupHeader.text = "Internal Server Error";
                    // statusCode is nullable: 500 gives "Error 500.", and a null value
                    // interpolates as an empty string, giving "Error .".
                    _popupText.text = $"The server has encountered a situation it doesn't know how to handle. Error {p_openOptions.statusCode}.";
                    break;
                case ErrorType.COMPETE_NO_CONNECTION:
                    _popupHeader.text = "No Connection";
                    _popupText.text = "BELTATO requires an internet connection to be able to display and update your portfolios.\nPlease try again when you are able to connect to the internet.";
                    break;
                case ErrorType.NO_CONNECTION:
                    _popupHeader.text = "No Connection";
                    _popupText.text = "Please connect to the internet, to access the app.";
                    break;
                case ErrorType.INVALID_FIELD_VALUE:
                    _popupHeader.text = "Error";
                    // The text comes from the caller through the (type, message) constructor; the
                    // other constructors leave message null.
                    _popupText.text = p_openOptions.message;
                    break;
                case ErrorType.SUBSCRIPTION_REGION_NOT_AVAILABLE:
                    _popupHeader.text = "Subscribe for full access";
                    _popupText.text = "We have enabled subscription plans via the BELTATO App. Please download the App in an iOS/Android/Mac device and subscribe to a quarterly or an annual plan!";
                    break;
            }
        }
        
        /// <summary>
        /// Moves the header and text to the serialized positions for the layout with or without the
        /// icon; the early return keeps the second pair from overwriting the first.
        /// </summary>
        private void HandlePopupConfiguration(bool p_hasImage)
        {
            if (p_hasImage)
            {
                _popupHeader.transform.localPosition = _popupHeaderPositionWithImage;
                _popupText.transform.localPosition = _popupTextPositionWithImage;
                return;
            }

            _popupHeader.transform.localPosition = _popupHeaderPositionWithoutImage;
            _popupText.transform.localPosition = _popupTextPositionWithoutImage;
        }
    }
}
