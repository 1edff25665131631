/*
 * Shows a question popup whose header, question and button labels are chosen by an AskType.
 * Instance clones the popup prefab from Resources under the PopupManager's transform on first read
 * and reuses that single copy afterwards. Show wires the buttons and sets the texts and the OK
 * button colours for the type. It then lets the base popup run its open sequence, during which
 * Animate scales the canvas along an inspector curve. OK passes the finish callback to Hide, while
 * NO passes the options' NO callback and is visible only when that callback is set.
 */
namespace Beltato.Static.Popup
{
    using UnityEngine;
    using UnityEngine.UI;

    public class AskPopup : Popup<AskPopupOpenOptions>
    {
        private const string ASK_POPUP_RESOURCE_PATH = "Beltato/Static/AskPopup";
        private static AskPopup _instance;
        public static AskPopup Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Resources.Load returns an Object, so the clone is cast to GameObject to
                    // reach its AskPopup component. PopupManager.instance must already exist on
                    // first access.
                    _instance = (Instantiate(Resources.Load(ASK_POPUP_RESOURCE_PATH), PopupManager.instance.transform)
                        as GameObject).GetComponent<AskPopup>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Inspector references; _openAnimation maps open progress to the canvas scale.
        /// </summary>
        [Header("Ask Popup")]
        [SerializeField] private AnimationCurve _openAnimation;
        [SerializeField] private Text _headerText;
        [SerializeField] private Text _questionText;
        [SerializeField] private Text _buttonOKText;
        [SerializeField] private Text _buttonNOText;
        [SerializeField] private Button _buttonOK;
        [SerializeField] private Button _buttonNO;
        [SerializeField] private Image _buttonOKOutline;

        public override void Show(AskPopupOpenOptions p_openOptions, System.Action p_callbackFinish = null)
        {
            // Buttons, texts and colours are set before base.Show, so the popup opens already
            // showing this request's content.
            ListenButtonEvents(p_openOptions, p_callbackFinish);
            UpdateForAskType(p_openOptions.AskType);
            base.Show(p_openOptions, p_callbackFinish);
        }

        protected override void Animate(float p_progress)
        {
            // Scales only x and y by the curve value at p_progress; a curve reading 0.5 gives half
            // size while z stays 1.
            var l_value = _openAnimation.Evaluate(p_progress);
            _canvas.gameObject.transform.localScale = new Vector3(l_value, l_value, 1);
            base.Animate(p_progress);
        }

        private void ListenButtonEvents(AskPopupOpenOptions p_openOptions, System.Action p_callbackFinish)
        {
            // Clearing first matters because the single instance is reused. Without it, callbacks
            // from earlier requests would also fire on a click.
            _buttonOK.onClick.RemoveAllListeners();
            _buttonNO.onClick.RemoveAllListeners();
            // OK always hides the popup. Its callback is the same p_callbackFinish that is also
            // handed to base.Show.
            _buttonOK.onClick.AddListener(() =>
            {
                Hide(p_callbackFinish);
            });
            _buttonNO.onClick.AddListener(() =>
            {
                Hide(p_openOptions.CallbackClickNO);
            });
            // Visibility depends only on the NO callback, not on the label. A type with an empty
            // NO label still shows a blank NO button if a callback is supplied.
            _buttonNO.gameObject.SetActive(p_openOptions.CallbackClickNO != null);
        }

        private void UpdateForAskType(AskType p_askPopupType)
        {
            // There is no default branch, so an unlisted AskType keeps the texts from the previous
            // request on the reused instance; the colour update still runs.
            switch (p_askPopupType)
            {
                // The OK button, wired to the finish callback, carries the skip choice here, and
                // NO carries the choice to continue.
                case AskType.CONTINUE_ON_TUTORIAL:
                    _headerText.text = "WELCOME BACK!";
                    _questionText.text = "Would you like to continue playing the introductory module, or would you like to skip directly to the hub?";
                    _buttonOKText.text = "Skip";
                    _buttonNOText.text = "Keep Playing";
                    break;

                case AskType.CONTINUE_ON_STRATEGY:
                    _headerText.text = "Are you sure you want to exit?";
                    _questionText.text = "You will be returned to the hub. Are you sure?";
                    _buttonOKText.text = "Yes, quit";
                    _buttonNOText.text = "No, back to lab";
                    break;

                case AskType.CONTINUE_ON_COMPETE_STRATEGY:
                    _headerText.text = "Are you sure you want to exit?";
                    _questionText.text = "You will be returned to the hub.";
                    _buttonOKText.text = "Yes";
                    _buttonNOText.text = "No";
                    break;

                // Info-only types clear the NO label. Whether the NO button appears still depends
                // only on CallbackClickNO.
                case AskType.EDIT_WHEN_MARKET_IS_OPEN:
                    _headerText.text = "Transaction Failed";
                    _questionText.text = "You are not allowed to place transactions, outside of the trading window. The trading window, will start as soon as the market price for the current date is updated.";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;

                // This NO label offers a second action, returning to present day, which appears
                // only when CallbackClickNO is given.
                case AskType.EDIT_HISTORICAL_DATA:
                    _headerText.text = "Historical data can't be changed";
                    _questionText.text = "You're looking at past data, so you can't make changes. If you'd like to edit this value, you need to return to present day.";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "Go to present day";
                    break;
                case AskType.STRATEGY_HAS_GROUPS:
                    _headerText.text = "Security data can't be changed";
                    _questionText.text = "You've groups created, so you can't manage securities.";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;

                // Each of these message blocks is shared by two types, so both types show
                // identical wording.
                case AskType.PORTFOLIO_HAS_TRANSACTION_PAIRS:
                case AskType.PAIRS_TRADING_ALREADY_TRADED:
                    _headerText.text = "Trading data can't be changed";
                    _questionText.text = "You've commited transactions, so you can't manage pairs.";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;

                case AskType.PORTFOLIO_HAS_TRANSACTION_GROUP:
                case AskType.LS_ALREADY_TRADED:
                    _headerText.text = "Trading data can't be changed";
                    _questionText.text = "You've commited transactions, so you can't manage groups.";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;

                case AskType.EDIT_CLOSED_PORTFOLIO:
                    _headerText.text = "Closed portfolio can't be edited";
                    _questionText.text = "You've closed this portfolio, so you can't make changes.";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;

                case AskType.PORTFOLIO_CLOSE_WHEN_MARKET_IS_OPEN:
                    _headerText.text = "Close Portfolio Failed";
                    _questionText.text = "You are not allowed to close your portfolio, outside of the trading window. The trading window, will start as soon as the market price for the current date is updated.";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;
                case AskType.DATE_MISMATCH_ERROR:
                    _headerText.text = "Transaction Failed";
                    _questionText.text = "We are unable to process your transaction due to a date mismatch error. Try again when date is current";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;
	            case AskType.TRANSACTION_GREATER_THAN_TAXLOTS_VALUE:
                    _headerText.text = "Transaction Failed";
                    _questionText.text = "We are unable to process your transaction due to TRANSACTION_GREATER_THAN_TAXLOTS error. Restart app and try again";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;
                case AskType.TRANSACTION_DIRECTION_MISMATCH:
                    _headerText.text = "Transaction Failed";
                    _questionText.text = "We are unable to process your transaction due to TRANSACTION_DIRECTION_MISMATCH error. Restart app and try again";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;
                case AskType.TAXLOT_ALREADY_ADDED:
                    _headerText.text = "Transaction Failed";
                    _questionText.text = "We are unable to process your transaction due to TAXLOT_ALREADY_ADDED error";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;
                case AskType.EDIT_BLACKBOX_PORTFOLIO:
                    _headerText.text = "Blackbox portfolio can't be edited";
                    _questionText.text = "You've created a  blackbox portfolio, so you can't make changes.";
                    _buttonOKText.text = "Ok";
                    _buttonNOText.text = "";
                    break;

                // Select none sits on OK, the finish-callback button, and Cancel sits on NO.
                case AskType.GRIDVIEW_DROPDOWN_FILTER_LOCKED:
                    _headerText.text = "Filter will have no effect";
                    _questionText.text = "Selected stocks always remain on screen, so changing the filters will have no effect. Would you like to select none so you can see the filtered results?";
                    _buttonOKText.text = "Select none";
                    _buttonNOText.text = "Cancel";
                    break;

                case AskType.CURRENT_BELTATO_VERSION_INCORRECT:
                    _headerText.text = "New version available";
                    _questionText.text = "You need the latest version to use this app. Would you like to update now?";
                    _buttonOKText.text = "Update";
                    _buttonNOText.text = "Cancel";
                    break;

                // Only OK is labelled. The restart its text announces has to come from the
                // callback the caller passes, since nothing here restarts the app.
                case AskType.ENVIRONMENT_CHANGED:
                    _headerText.text = "Environment Changed!";
                    _questionText.text = "This version environment has been changed on the server. "
                        + "Beltato will now restart to use the new environment data!";
                    _buttonOKText.text = "Restart";
                    _buttonNOText.text = "";
                    break;

                case AskType.CONFIRM_STRATEGY_CHANGE:
                    _headerText.text = "You're leaving the current Strategy.";
                    _questionText.text = "Do you want to exit the current Strategy?";
                    _buttonOKText.text = "Yes";
                    _buttonNOText.text = "No";
                    break;

                case AskType.EXIT_COMPETE:
                    _headerText.text = "Are you sure you want to exit?";
                    _questionText.text = "You are leaving Manage Portfolio mode.";
                    _buttonOKText.text = "Yes";
                    _buttonNOText.text = "No";
                    break;

                case AskType.CONTINUE_ON_LOST_PROGRESS:
                    _headerText.text = "Are you sure you want to exit?";
                    _questionText.text = "You may lose your progress if you leave in the middle of the experiment.";
                    _buttonOKText.text = "Yes";
                    _buttonNOText.text = "No";
                    break;
            }
            // Colours are set for every type, including any the switch does not list.
            UpdatePopuptButtonsColor(p_askPopupType);
        }

        private void UpdatePopuptButtonsColor(AskType p_askPopupType)
        {
            // These five types (leaving progress, strategy or compete mode, a new version, an
            // environment change) get a red OK with white text and no outline. Every other type
            // gets a white OK with black text and the outline shown.
            if (p_askPopupType == AskType.CONTINUE_ON_LOST_PROGRESS ||
                p_askPopupType == AskType.CURRENT_BELTATO_VERSION_INCORRECT ||
                p_askPopupType == AskType.ENVIRONMENT_CHANGED ||
                p_askPopupType == AskType.CONTINUE_ON_STRATEGY ||
                p_askPopupType == AskType.EXIT_COMPETE)
            {
                _buttonOK.image.color = Color.red;
                _buttonOKText.color = Color.white;
                _buttonOKOutline.gameObject.SetActive(false);
            }
            else
            {
                _buttonOK.image.color = Color.white;
                _buttonOKText.color = Color.black;
                _buttonOKOutline.gameObject.SetActive(true);
            }
        }
    }
}
