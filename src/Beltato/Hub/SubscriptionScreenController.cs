/*
 * Runs the subscription screen. SetInfo and SetMode only store the feature and mode, and Show
 * applies them. Show turns on the canvas, updates the banner and description, creates products on
 * the first call, rebuilds the layout, applies skins and starts the show animation with
 * EnablePurchase as its callback. A successful purchase calls Hide, which disables purchasing and
 * animates out before turning the canvas off.
 */
using UnityEngine;
using Albeza.Utilities;

namespace Beltato.Hub
{
	public class SubscriptionScreenController : ISubscriptionScreenController, IMenuScreenController
	{
		public bool isShowing { get; private set; }

		private readonly ICanvasGroup _canvasGroup;
		private readonly IPanelDisplayAnimationController _displayAnimationController;
		private readonly IUILayout _verticalLayout;
		private readonly ISubscriptionScreenInfoController _bannerController;
		private readonly ISubscriptionScreenInfoController _descriptionController;
		private readonly ISubscriptionProductsCreator _productsCreator;
		private readonly ISubscriptionPurchaseController _purchaseController;
		private readonly IPremiumSubscriptionButtonController _premiumSubscriptionButton;
		private readonly IModeSkinSchemeService _skinSchemeService;

		private TOCVO _tocVO;
		private bool _hasCreatedProducts;
		private ModeType _mode;

		public SubscriptionScreenController(
			ICanvasGroup p_canvasGroup,
			IPanelDisplayAnimationController p_displayAnimationController,
			IUILayout p_verticalLayout,
			ISubscriptionScreenInfoController p_bannerController,
			ISubscriptionScreenInfoController p_descriptionController,
			ISubscriptionProductsCreator p_productsCreator,
			ISubscriptionPurchaseController p_purchaseController,
			IPremiumSubscriptionButtonController p_premiumSubscriptionButton,
			IModeSkinSchemeService p_colorSchemeService)
		{
			_canvasGroup = p_canvasGroup;
			_displayAnimationController = p_displayAnimationController;
			_verticalLayout = p_verticalLayout;
			_bannerController = p_bannerController;
			_descriptionController = p_descriptionController;
			_productsCreator = p_productsCreator;
			_purchaseController = p_purchaseController;
			_premiumSubscriptionButton = p_premiumSubscriptionButton;
			_skinSchemeService = p_colorSchemeService;
			isShowing = false;
		}

		public void Show()
		{
			EnableCanvas(true);
			// A null info object and a null feature both end up as "default" after the next line.
			// The log prints the value from before that substitution.
			var feature = _tocVO != null ? _tocVO.feature : null;
			UnityEngine.Debug.Log("Subscription Screen Controller " + feature);
			feature = feature == null ? "default" : feature;
			_bannerController.Update(feature);
			_descriptionController.Update(feature);

			// Products are created only on the first Show, and later calls reuse them. The flag is
			// set even when CreateProducts returned early for an empty list, so there is no retry.
			if (!_hasCreatedProducts)
			{
				_productsCreator.CreateProducts();
				_hasCreatedProducts = true;
			}

			for (var i = 0; i < 2; i++)
			{
				_verticalLayout.ForceRebuildLayoutImmediate();
			}
			
			// Uses the mode from the last SetMode call, or the default ModeType value if SetMode
			// was never called.
			_skinSchemeService.Apply(_mode);
			_productsCreator.SetProductsSkinForMode(_mode);
			_displayAnimationController.Show(EnablePurchase);
		}


		private void EnablePurchase()
		{
			_purchaseController.Enable();
			// Removing before adding keeps exactly one Hide subscription however many times
			// EnablePurchase runs.
			_purchaseController.onPurchaseSuccess -= Hide;
			_purchaseController.onPurchaseSuccess += Hide;
			_premiumSubscriptionButton.Enable();
		}

		public void Hide()
		{
			// Unsubscribes first so a further success event cannot call Hide again.
			_purchaseController.onPurchaseSuccess -= Hide;
			_purchaseController.Disable();
			_purchaseController.Disable();
			// isShowing and input stay enabled until this callback calls EnableCanvas(false).
			_displayAnimationController.Hide(() =>
			{
				EnableCanvas(false);
			});
		}

		private void EnableCanvas(bool p_enabled)
		{
			// Show sets isShowing to true before its animation starts.
			isShowing = p_enabled;
			_canvasGroup.interactable = p_enabled;
			_canvasGroup.interactable = p_enabled;
			_canvasGroup.blockRaycasts = p_enabled;
		}

		public void SetInfo(TOCVO p_tocVO)
		{
			_tocVO = p_tocVO;
		}

		public bool IsShowingWithSameInfo(TOCVO p_tocVO)
		{
			if (!isShowing)
			{
				return false;
			}
			
			// Only the feature strings are compared. If the screen was opened with a null feature,
			// it displays as "default" but does not match a request for "default".
			return _tocVO?.feature == p_tocVO?.feature;
		}

		public void SetMode(ModeType p_mode)
		{
			// The mode is only stored here and takes effect on the next Show.
			_mode = p_mode;
		}
	}
}
