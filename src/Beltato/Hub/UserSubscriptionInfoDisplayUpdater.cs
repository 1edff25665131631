/*
 * Shows the user's subscription tier on the profile screen, as an updater layered over another
 * display updater whose work runs first. The subscription validator decides between a basic view
 * and a premium view. In the premium view, the subscription type string is mapped to a store name;
 * a known store adds an end date line and a billing-store line with its spacer, while an unknown
 * or empty type shows only the premium label and checkmark.
 */
using System;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class UserSubscriptionInfoDisplayUpdater : IUserInfoDisplayUpdater
    {
        private readonly IUserInfoDisplayUpdater _base;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly ISubscriptionValidator _subscriptionValidator;

        private readonly IUIText _textBasicSubscription;
        private readonly IUIText _textPremiumSubscription;
        private readonly IUIText _textSubscriptionEndDate;
        private readonly IUIImage _imagePremiumCheckmark;
        private readonly IGameObject _spacingSubscriptionStore;
        private readonly IUIText _textSubscriptionStore;

        public UserSubscriptionInfoDisplayUpdater(IUserInfoDisplayUpdater p_base,
                                                  IUserInfoProvider p_userInfoProvider,
                                                  ISubscriptionValidator p_subscriptionValidator,
                                                  IUIText p_textBasicSubscription,
                                                  IUIText p_textPremiumSubscription,
                                                  IUIText p_textSubscriptionEndDate,
                                                  IUIImage p_imagePremiumCheckmark,
                                                  IUIText p_textSubscriptionStore,
                                                  IGameObject p_spacingSubscriptionStore)
        {
            _base = p_base;
            _userInfoProvider = p_userInfoProvider;
            _subscriptionValidator = p_subscriptionValidator;

            _textBasicSubscription = p_textBasicSubscription;
            _textPremiumSubscription = p_textPremiumSubscription;
            _textSubscriptionEndDate = p_textSubscriptionEndDate;
            _imagePremiumCheckmark = p_imagePremiumCheckmark;
            _textSubscriptionStore = p_textSubscriptionStore;
            _spacingSubscriptionStore = p_spacingSubscriptionStore;
        }

        public void Update()
        {
            _base.Update();

            // The validator's answer alone picks the branch; an invalid subscription is treated as
            // basic.
            if (_subscriptionValidator.Validate(_userInfoProvider.User.SubscriptionData))
            {
                ShowPremiumSubscriptionInfo();
            }
            else
            {
                ShowBasicSubscriptionInfo();
            }
        }

        /// <summary>
        /// Turns off every premium element so nothing from an earlier premium display remains.
        /// </summary>
        private void ShowBasicSubscriptionInfo()
        {
            _textBasicSubscription.enabled = true;
            _textPremiumSubscription.enabled = false;
            _imagePremiumCheckmark.SetActive(false);
            _textSubscriptionEndDate.enabled = false;
            _textSubscriptionStore.enabled = false;
            _spacingSubscriptionStore.SetActive(false);
        }

        private void ShowPremiumSubscriptionInfo()
        {
            _textPremiumSubscription.enabled = true;
            _imagePremiumCheckmark.SetActive(true);
            // An empty store name means the type is not one of the mapped stores, so no end date
            // or billing line is shown.
            if(String.IsNullOrEmpty(GetStoreByType(_userInfoProvider.User.SubscriptionData.type))){
                _textSubscriptionEndDate.enabled = false;
                _textSubscriptionStore.enabled = false;
                _spacingSubscriptionStore.SetActive(false);
            }else {
                _textSubscriptionEndDate.enabled = true;
                // Formats as abbreviated month, day without a leading zero and four-digit year,
                // using the current culture's month names.
                _textSubscriptionEndDate.text = " through " + _userInfoProvider.User.SubscriptionData.expirationDate.ToString("MMM d, yyyy");
                _textSubscriptionStore.enabled = true;
                // The store name is looked up a second time here, giving the same result as the
                // check above.
                _textSubscriptionStore.text = "Your subscription is billed through " + GetStoreByType(_userInfoProvider.User.SubscriptionData.type);
                _spacingSubscriptionStore.SetActive(true);
            }
            // Cleared last so the basic label is off in both premium branches.
            _textBasicSubscription.enabled = false;
        }

        /// <summary>
        /// Maps "apple", "mac" and "google" to store names; any other value, including null,
        /// returns an empty string, which the caller reads as no known store.
        /// </summary>
        private string GetStoreByType(string p_type){
            switch(p_type){
                case "apple":
                    return "App Store";
                case "mac":
                    return "iTunes";
                case "google":
                    return "Google Play";
                default: 
                    return "";
            }
        }
    }
}
