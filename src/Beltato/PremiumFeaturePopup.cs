/*
 * Drives a premium-feature purchase popup: it shows the popup, loads a product's label,
 * description and price from the in-app purchase manager, and runs the purchase when the
 * subscription button is clicked. AInitialize must run first because it creates the tween service
 * and wires both buttons. ShowPopup requests product data asynchronously, and
 * HandleProductResponse later fills the texts or shows an error. Showing and hiding fade the
 * canvas group and a black backdrop together, and hiding deactivates the object only when the
 * fade-out ends. Outside listeners learn the outcome through onHide, onWaitEnterExit,
 * onSubscriptionFinished and onSubscriptionFailed.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Albeza;
using Albeza.TweenService;

using Beltato.Backend.Connector;
using Beltato.Optimization.Render;
using Beltato.Static.Popup;

namespace Beltato
{
    public class PremiumFeaturePopup : MonoBehaviour
    {
        #region OBJECTS

        public Text headerText;
        public Text descripionText;
        public Text purchaseButtonText;
        public CanvasGroup popupBackgroundCanvasGroup;
        public Image backgroundImage;
        public Button subscriptionButton;
        public Button cancelButton;

        public event Action onHide;

        public event Action onSubscriptionFinished;

        /// <summary>
        /// Invoked once when a purchase starts and once when it returns, so listeners see it as an
        /// enter/exit pair.
        /// </summary>
        public event Action onWaitEnterExit;

        public event Action onSubscriptionFailed;

        private ITweenService _popupAnimationTweenService;
        #endregion

        #region PRIVATE

        /// <summary>
        /// Peak alpha of the black backdrop, applied when the fade progress reaches 1.
        /// </summary>
        private float _targetBackgroundAlphaPercentage = 0.7f;
        private float _animationDuration = 0.3f;

        /// <summary>
        /// Set to the requested feature id in ShowPopup.
        /// </summary>
        private string _premiumFeatureId;
        /// <summary>
        /// Product name used for the purchase; it is set only by SetFeatureSubscriptionPopupText.
        /// </summary>
        private string _premiumProduct;

        #endregion

        #region METHODS

        public void AInitialize()
        {
            _popupAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            // Clearing the listeners first keeps handlers from piling up if AInitialize is called
            // more than once.
            subscriptionButton.onClick.RemoveAllListeners();
            cancelButton.onClick.RemoveAllListeners();

            subscriptionButton.onClick.AddListener(() => OnSubscriptionButtonClick());
            cancelButton.onClick.AddListener(() => HidePopup());

            ClearContents();
        }

        public void ShowPopup(string p_premiumFeatureId)
        {
            ClearContents();

            // An empty id returns after clearing and leaves the popup in whatever active state it
            // had.
            if (string.IsNullOrEmpty(p_premiumFeatureId))
            {
                return;
            }
            else if (!DataManager.instance.External.IsConnected || !BeltatoBackend.instance.InAppPurchaseManager.Initialized())
            {
                // With no connection, or with an uninitialized purchase manager, only the error
                // popup is shown and no product request is made.
                ErrorPopup.Instance.Show(new ErrorPopupOpenOptions(ErrorType.ERROR), null);
                return;
            }

            _premiumFeatureId = p_premiumFeatureId;

            LoadProductData(p_premiumFeatureId);

            ActivateDeactivateFeatureSubscriptionPopup(true);

            EnableInputs();

            StartBackgroundFadeToVisibleAnimation();

            // The indicator stays on until HandleProductResponse, HidePopup or ClearContents stops
            // it.
            PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO, false, 0f, "", false);
        }

		private void LoadProductData(string p_senderId)
		{
			BeltatoBackend.instance.InAppPurchaseManager.GetProductData(p_senderId, HandleProductResponse);
		}

		private void HandleProductResponse(ProductData? p_productResponse)
		{
            // A null response means the product could not be loaded, so the error text replaces
            // the product text.
            if (p_productResponse.HasValue)
            {
                SetFeatureSubscriptionPopupText(p_productResponse.Value);
            }
            else
            {
                HandleError();
            }

            PersistentStaticCanvas.instance.StopLoadingIndicator(false);
        }

        private void HidePopup()
        {
            // The object is deactivated and onHide fires only when this fade finishes, not right
            // away.
            StartBackgroundFadeToInvisibleAnimation();

            PersistentStaticCanvas.instance.StopLoadingIndicator(false);

            // Aborts pending product requests so a late response does not refill a popup that is
            // closing.
            BeltatoBackend.instance.InAppPurchaseManager.AbortProductRequests();
        }

        private void ActivateDeactivateFeatureSubscriptionPopup(bool p_value)
        {
            gameObject.SetActive(p_value);
        }

        private void StartBackgroundFadeToVisibleAnimation()
        {
            // Each step sets the canvas group alpha to the progress and the backdrop alpha to 0.7
            // times it; at progress 0.5 the panel is at 0.5 and the backdrop at 0.35.
            _popupAnimationTweenService.StartNewTween(
                0f, 1f, _animationDuration, EaseType.LINEAR,
                (float p_value) => 
                {
                    var l_color = Color.black;

                    var l_alphaValue = _targetBackgroundAlphaPercentage * p_value / 1f;

                    l_color.a = l_alphaValue;
                    
                    popupBackgroundCanvasGroup.alpha = p_value;
                    backgroundImage.color = l_color;
                },
                () =>
                {
                    // The popup becomes interactable only after the fade-in completes.
                    popupBackgroundCanvasGroup.interactable = true;
                },
                TweenLoopType.NONE, UpdateTimeType.UPDATE);
            
        }

        private void StartBackgroundFadeToInvisibleAnimation()
        {
            // Interaction is cut off before the fade starts, so nothing can be clicked while the
            // popup closes.
            popupBackgroundCanvasGroup.interactable = false;

            _popupAnimationTweenService.StartNewTween(
                1f, 0f, _animationDuration, EaseType.LINEAR,
                (float p_value) =>
                {
                    var l_color = Color.black;

                    var l_alphaValue = _targetBackgroundAlphaPercentage * p_value / 1f;

                    l_color.a = l_alphaValue;

                    popupBackgroundCanvasGroup.alpha = p_value;
                    backgroundImage.color = l_color;
                },
                () => 
                {
                    onHide?.Invoke();
                    ActivateDeactivateFeatureSubscriptionPopup(false); 
                },
                TweenLoopType.NONE, UpdateTimeType.UPDATE);
            
        }

        private void ClearContents()
        {
            PersistentStaticCanvas.instance.StopLoadingIndicator(false);
            headerText.text = "";
            descripionText.text = "";
            purchaseButtonText.text = "";
            // The subscription button stays hidden until product data arrives, so a purchase
            // cannot start before _premiumProduct is set.
            subscriptionButton.gameObject.SetActive(false);
        }

        private void EnableInputs()
        {
            cancelButton.interactable = true;
            subscriptionButton.interactable = true;
        }

        private void DisableInputs()
        {
            cancelButton.interactable = false;
            subscriptionButton.interactable = false;
        }

        private void OnSubscriptionButtonClick()
        {
            DisableInputs();

            // Marks the start of the wait; the callback below invokes it again when the purchase
            // returns.
            onWaitEnterExit?.Invoke();

            BeltatoBackend.instance.InAppPurchaseManager.BuyProduct(BeltatoBackend.instance.UserManager.User.email, _premiumProduct, (object p_source, OnBuyProductFinish p_eventArgs) => 
            {
                onWaitEnterExit?.Invoke();
                // The popup closes whatever the outcome, and then exactly one of the success or
                // failure events fires.
                HidePopup();

                if (p_eventArgs.IsSuccess)
                {
                    onSubscriptionFinished?.Invoke();
                }
                else
                {
                    onSubscriptionFailed?.Invoke();
                }
            });
        }

        private void HandleError()
        {
            // Clearing leaves the subscription button hidden, so the cancel button is the only way
            // out of the error state.
            ClearContents();
            headerText.text = "ERROR";
            descripionText.text = "Error loading product. Try again in a few seconds.";
        }

        private void SetFeatureSubscriptionPopupText(ProductData p_data)
        {
            headerText.text = p_data.label;
            descripionText.text = p_data.description;
            _premiumProduct = p_data.productName;
            // The button caption shows the store's localized price for the product, not a value
            // from ProductData.
            purchaseButtonText.text = BeltatoBackend.instance.InAppPurchaseManager.GetProductLocalizedPrice(p_data.productName);

            subscriptionButton.gameObject.SetActive(true);
        }

        #endregion
    }
}
