/*
 * Connects a button to the subscription learn-more page for this platform's subscription type and
 * the user's region. Enable adds the click handler only when a platform type exists, and Disable
 * removes every click listener. The platform lookup returns null, so Enable adds no listener.
 */
using UnityEngine;
using Beltato.Backend.Connector;

namespace Beltato.Hub
{
    public class PremiumSubscriptionButtonController : IPremiumSubscriptionButtonController
    {
        private readonly IButton _button;
        private readonly IUserInfoProvider _infoProvider;
        private readonly IWebsiteConnector _websiteConnector;

        public PremiumSubscriptionButtonController(IButton p_button, IUserInfoProvider p_infoProvider, IWebsiteConnector p_websiteConnector)
        {
            this._button = p_button;
            this._infoProvider = p_infoProvider;
            this._websiteConnector = p_websiteConnector;
        }

        public void Enable()
        {
            // Only open the premium support URL if the platform has a subscription type
            if (GetSubscriptionTypeForPlatform() != null)
            {
                this._button.onClick.AddListener(HandleButtonClick);
            }
        }

        public void Disable()
        {
            // This also removes any listeners that other code added to the same button.
            this._button.onClick.RemoveAllListeners();
        }

        private void HandleButtonClick()
        {
            // The platform type is looked up again at click time rather than being kept from
            // Enable.
            this._websiteConnector.OpenSubscriptionLearnMoreURL(GetSubscriptionTypeForPlatform(), this._infoProvider.User.region);
        }

        private string GetSubscriptionTypeForPlatform()
        {
            //Not supported
            return null;
        }
    }
}
