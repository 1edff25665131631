/*
 * Shows a learn-more button and its spacing only when the user's subscription passes the validator
 * and its type has a support page. Otherwise both are hidden. When the button is shown, a click
 * opens the learn-more page for the subscription type and the user's region. Disable clears the
 * click listeners but leaves visibility unchanged.
 */
using UnityEngine;
using Beltato.Backend.Connector;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class SubscriptionLearnMoreButtonController : ISubscriptionLearnMoreButtonController
    {
        private readonly IButton _button;
        private readonly IGameObject _spacing;
        private readonly IUserInfoProvider _infoProvider;
        private readonly IWebsiteConnector _websiteConnector;
        private readonly ISubscriptionValidator _subscriptionValidator;
        private readonly IUILayout _verticalLayout;

        public SubscriptionLearnMoreButtonController(IButton p_button, IGameObject p_spacing, IUserInfoProvider p_infoProvider, IWebsiteConnector p_websiteConnector, ISubscriptionValidator p_subscriptionValidator)
        {
            this._button = p_button;
            this._spacing = p_spacing;
            this._infoProvider = p_infoProvider;
            this._websiteConnector = p_websiteConnector;
            this._subscriptionValidator = p_subscriptionValidator;
        }

        public void Enable()
        {
            // Don't show the button if subscription is expired or not supported in platform
            if (!this._subscriptionValidator.Validate(this._infoProvider.User.SubscriptionData) || !HasSubscriptionSupportURL())
            {
                _button.SetActive(false);
                _spacing.SetActive(false);
            }
            // Subscription is active for a supported platform
            else
            {
                _button.SetActive(true);
                _spacing.SetActive(true);

                // The listener is added only when the button is shown, so a hidden button gets no
                // handler.
                this._button.onClick.AddListener(HandleButtonClick);
            }
        }

        public void Disable()
        {
            this._button.onClick.RemoveAllListeners();
        }

        private void HandleButtonClick()
        {
            // The type is checked again at click time, so a click does nothing if the type no
            // longer matches.
            if (HasSubscriptionSupportURL())
            {
                this._websiteConnector.OpenSubscriptionLearnMoreURL(this._infoProvider.User.SubscriptionData.type, this._infoProvider.User.region);
            }
        }

        private bool HasSubscriptionSupportURL()
        {
            string subscriptionType = this._infoProvider.User.SubscriptionData.type;
            // The match is exact and case-sensitive, so "Apple" or a null type returns false.
            if (subscriptionType == "apple"
                || subscriptionType == "mac"
                || subscriptionType == "google")
            {
                return true;
            }

            return false;
        }
    }
}
