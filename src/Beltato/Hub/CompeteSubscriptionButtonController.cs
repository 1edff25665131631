using Albeza.Utilities;
using Beltato.Backend.Internal;
using Beltato.Static.Popup;

namespace Beltato.Hub
{
    /// <summary>
    /// The subscription button of the compete master portfolio card. It is shown only to users
    /// without a compete feature and opens the subscription screen, or an error where no product
    /// is offered in the user's region.
    /// </summary>
    public class CompeteSubscriptionButtonController : ICompeteSubscriptionButtonController
    {
        private readonly IButtonFingerGesture _button;
        private readonly IGameObject _buttonGameObject;
        private readonly IPremiumFeaturesController _premiumFeaturesController;
        private readonly CompeteSubscriptionScreenController _subscriptionScreen;
        private readonly IIAPProductsBucket _productsBucket;
        private readonly IErrorPopup _errorPopup;

        public CompeteSubscriptionButtonController(IButtonFingerGesture p_button, IGameObject p_buttonGameObject,
            IPremiumFeaturesController p_premiumFeaturesController, CompeteSubscriptionScreenController p_subscriptionScreen,
            ISubscriptionPurchaseController p_purchaseController, IIAPProductsBucket p_productsBucket, IErrorPopup p_errorPopup)
        {
            _button = p_button;
            _buttonGameObject = p_buttonGameObject;
            _premiumFeaturesController = p_premiumFeaturesController;
            _subscriptionScreen = p_subscriptionScreen;
            _productsBucket = p_productsBucket;
            _errorPopup = p_errorPopup;

            // A bought subscription makes the button pointless for the rest of the session.
            p_purchaseController.onPurchaseSuccess += Hide;
        }

        public void Show()
        {
            _buttonGameObject.SetActive(!_premiumFeaturesController.IsAnyCompeteFeatureEnabled());
        }

        public void Hide()
        {
            DisableInput();
            _buttonGameObject.SetActive(false);
        }

        /// <summary>
        /// Removes before adding, so the button keeps one handler.
        /// </summary>
        public void EnableInput()
        {
            _button.onClick -= HandleButtonClick;
            _button.onClick += HandleButtonClick;
        }

        public void DisableInput()
        {
            _button.onClick -= HandleButtonClick;
        }

        private void HandleButtonClick(FingerUpEvent p_fingerUpEvent)
        {
            if (_productsBucket.IsEmpty())
            {
                _errorPopup.Show(new ErrorPopupOpenOptions(ErrorType.SUBSCRIPTION_REGION_NOT_AVAILABLE));
                return;
            }

            _subscriptionScreen.Show();
        }
    }
}
