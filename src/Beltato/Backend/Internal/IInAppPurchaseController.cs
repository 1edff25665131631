/*
 * Single purchase entry point: buys a product ID for a user e-mail and reports through an
 * EventHandler.
 */
using Beltato.Backend.Connector;
using System;

namespace Beltato.Backend.Internal
{
    public interface IInAppPurchaseController
    {
        void BuyProduct(string p_userEmail, string p_productId, EventHandler<OnBuyProductFinish> p_callbackFinish);
    }
}
