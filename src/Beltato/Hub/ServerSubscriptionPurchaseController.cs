using System;
using Beltato.Backend.Connector;
using Beltato.Backend.Internal;

namespace Beltato.Hub
{
    /// <summary>
    /// Buys the product whose view was clicked. The purchase is made outside the app, so after a
    /// purchase the session is signed out and the next sign-in syncs the premium features.
    /// </summary>
    public class ServerSubscriptionPurchaseController : ISubscriptionPurchaseController
    {
        public event Action onPurchaseSuccess;

        private readonly ISubscriptionProductsCreator _productsCreator;
        private readonly IInAppPurchaseController _purchaseController;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly ISignOutService _signOutService;

        public ServerSubscriptionPurchaseController(ISubscriptionProductsCreator p_productsCreator,
            IInAppPurchaseController p_purchaseController, IUserInfoProvider p_userInfoProvider,
            ISignOutService p_signOutService)
        {
            _productsCreator = p_productsCreator;
            _purchaseController = p_purchaseController;
            _userInfoProvider = p_userInfoProvider;
            _signOutService = p_signOutService;
        }

        /// <summary>
        /// Disables first, so each product view keeps a single handler.
        /// </summary>
        public void Enable()
        {
            Disable();
            ForEachProduct(p_view => p_view.onPurchaseButtonClick += HandlePurchaseButtonClick);
        }

        public void Disable()
        {
            ForEachProduct(p_view => p_view.onPurchaseButtonClick -= HandlePurchaseButtonClick);
        }

        private void ForEachProduct(Action<ISubscriptionProductView> p_action)
        {
            // Products are null until the screen has created them.
            if (_productsCreator.products == null)
            {
                return;
            }

            for (int i = 0; i < _productsCreator.products.Length; i++)
            {
                p_action(_productsCreator.products[i]);
            }
        }

        private void HandlePurchaseButtonClick(string p_productID)
        {
            _purchaseController.BuyProduct(_userInfoProvider.User.email, p_productID, (p_sender, p_result) =>
            {
                if (!p_result.IsSuccess)
                {
                    return;
                }

                onPurchaseSuccess?.Invoke();
                _signOutService.SignOut();
            });
        }
    }
}
