/*
 * Opens purchase and subscription FAQ pages in the system browser, with paths built on the
 * connector's base URL and the product, platform and region values inserted as path segments.
 */
using System;
using Beltato.Backend.Internal;
using UnityEngine;

namespace Beltato.Backend.Connector
{
    public class WebsiteConnector : BaseBeltatoConnector, IWebsiteConnector, IInAppPurchaseController
    {
        public void BuyProduct(string p_userEmail, string p_productId, EventHandler<OnBuyProductFinish> p_callbackFinish)
        {
            Application.OpenURL(GetBaseURL(false) + "/restricted/purchase/" + p_productId);
            // Success is reported right after the page is opened; the outcome of the purchase
            // itself is not waited for.
            p_callbackFinish?.Invoke(this, new OnBuyProductFinish(true));
        }

        public void OpenSubscriptionLearnMoreURL(string p_platform, string p_region)
        {
            Application.OpenURL(GetBaseURL(false) + "/restricted/subscriptionFaq/" + p_platform + "/" + p_region);
        }
    }
}
