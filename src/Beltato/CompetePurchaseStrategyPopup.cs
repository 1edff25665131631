/*
 * Shows a purchase popup for a strategy's product. ShowPopup clears old content, starts the
 * loading indicator, requests product data from the in-app purchase manager, and activates and
 * fades the popup in. HandleProductResponse then fills the texts and icon, or shows an error, and
 * stops the indicator. The subscription button starts a purchase and raises onWaitEnterExit when
 * the purchase starts and again when it ends. The callback then hides the popup and reports
 * success with the strategy or failure. Hiding fades out, then raises onHide and deactivates the
 * object, and AInitialize must run first because it creates the tween service both fades use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Beltato.Backend.Connector;
using Albeza;
using Albeza.TweenService;
using Beltato.Optimization.Render;

namespace Beltato {
	public class CompetePurchaseStrategyPopup : MonoBehaviour {
		#region Events
		public event Action onHide;
		public event Action<StrategyType> onSubscriptionFinished;
		public event Action onWaitEnterExit;
		public event Action onSubscriptionFailed;
		#endregion
		#region Serialized Variables
		[Header("Headers")]
		[SerializeField]
		private Text _headerText;
		[SerializeField]
		private Text _expandArsenalHeaderText;
		[SerializeField]
		private Text _expandYourKnowledgeHeaderText;

		[Header("Texts")]
		[SerializeField]
		private Text _descriptionText;
		[SerializeField]
		private Text _purchaseButtonText;
		[SerializeField]
		private Text _expandArsenalText;
		[SerializeField]
		private Text _expandYourKnowledgeText;

		[Header("Images")]
		[SerializeField]
		private CanvasGroup _popupBackgroundCanvasGroup;
		[SerializeField]
		private Image _backgroundImage;
		[SerializeField]
		private Image _strategyImage;
		[SerializeField]
		private Sprite _momentumIconSprite;
		[SerializeField]
		private Sprite _pairsTradingIconSprite;
		[SerializeField]
		private Sprite _accrualIconSprite;
		[SerializeField]
		private Sprite _valueInvestingIconSprite;
		[SerializeField]
		private Sprite _fScoreIconSprite;

		[Header("Buttons")]
		[SerializeField]
		private Button _subscriptionButton;
		[SerializeField]
		private Button _cancelButton;
		#endregion
		#region Variables
		private string _premiumProduct;
		/// <summary>
		/// Peak opacity of the black background at the end of the fade-in: at tween value 0.5 the
		/// alpha is 0.7 * 0.5 = 0.35.
		/// </summary>
		private float _targetBackgroundAlphaPercentage = 0.7f;
		private float _animationDuration = 0.3f;
		private StrategyType _currentStrategyType;
		private ITweenService _popupAnimationTweenService;
		/// <summary>
		/// Builds a new dictionary on every read, so the ContainsKey check and the indexer in
		/// SetFeatureSubscriptionPopupText each build one; AD_HOC uses the F-score icon.
		/// </summary>
		private Dictionary<StrategyType, Sprite> _dictStrategySprites {
			get {
				var dictStrategySprites = new Dictionary<StrategyType, Sprite>();
				dictStrategySprites.Add(StrategyType.AD_HOC, _fScoreIconSprite);
				dictStrategySprites.Add(StrategyType.MOMENTUM, _momentumIconSprite);
				dictStrategySprites.Add(StrategyType.PAIRS_TRADING, _pairsTradingIconSprite);
				dictStrategySprites.Add(StrategyType.ACCRUAL, _accrualIconSprite);
				dictStrategySprites.Add(StrategyType.VALUE_INVESTING, _valueInvestingIconSprite);
				return dictStrategySprites;
			}
		}
		#endregion

		public void AInitialize() {
			_popupAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
			AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "INITIALIZED");
			// Listeners are added without clearing existing ones, so AInitialize must be called
			// once or each click would run the handlers repeatedly.
			_subscriptionButton.onClick.AddListener(() => {
				AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "SubscriptionCliked");
				OnSubscriptionButtonClick();
			});
			_cancelButton.onClick.AddListener(() => {
				AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "Cancel!");
				HidePopup();
			});
		}

		public void ShowPopup(StrategyType p_strategyType, CompeteFeatureProduct p_competeFeature) {
			// ClearContents also stops the loading indicator, which the next line restarts, so the
			// indicator stays on while the new product data loads.
			ClearContents();
			PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO);
			// Must be set before LoadProductData because HandleProductResponse reads it, even if
			// the response arrives synchronously.
			_currentStrategyType = p_strategyType;
			_premiumProduct = p_competeFeature.product;
			LoadProductData(_premiumProduct);
			ActivateDeactivateFeatureSubscriptionPopup(true);
			EnableInputs();
			StartBackgroundFadeToVisibleAnimation();
		}

		private void LoadProductData(string p_senderId) {
			BeltatoBackend.instance.InAppPurchaseManager.GetProductData(p_senderId, HandleProductResponse);
		}

		/// <summary>
		/// A null response shows the error text instead of the product texts; the loading indicator
		/// is stopped in both cases.
		/// </summary>
		private void HandleProductResponse(ProductData? p_productResponse) {
			if (p_productResponse.HasValue) {
				SetFeatureSubscriptionPopupText(_currentStrategyType, p_productResponse.Value.label, p_productResponse.Value.productName, p_productResponse.Value.description);
			} else {
				HandleError();
			}
			PersistentStaticCanvas.instance.StopLoadingIndicator();
		}

		/// <summary>
		/// ClearContents hides the subscription button and the columns, so only the header, the
		/// description and the cancel button remain.
		/// </summary>
		private void HandleError() {
			ClearContents();
			_headerText.text = "ERROR";
			_descriptionText.text = "Error loading product. Try again in a few seconds.";
		}

		private void ClearContents() {
			PersistentStaticCanvas.instance.StopLoadingIndicator();
			_headerText.text = "";
			_descriptionText.text = "";
			_purchaseButtonText.text = "";
			_subscriptionButton.gameObject.SetActive(false);
			SetColumnsActive(false);
		}

		private void SetColumnsActive(bool p_active) {
			_strategyImage.gameObject.SetActive(p_active);
			_expandArsenalHeaderText.gameObject.SetActive(p_active);
			_expandArsenalText.gameObject.SetActive(p_active);
			_expandYourKnowledgeHeaderText.gameObject.SetActive(p_active);
			_expandYourKnowledgeText.gameObject.SetActive(p_active);
		}

		/// <summary>
		/// The popup is deactivated only when the fade-out finishes, not here.
		/// </summary>
		private void HidePopup() {
			StartBackgroundFadeToInvisibleAnimation();
		}

		private void ActivateDeactivateFeatureSubscriptionPopup(bool p_value) {
			gameObject.SetActive(p_value);
		}

		private void StartBackgroundFadeToVisibleAnimation() {
			_popupAnimationTweenService.StartNewTween(
				0,
				1,
				_animationDuration,
				EaseType.LINEAR,
				(float p_value) => {
					var color = Color.black;
					// Dividing by 1 leaves the product unchanged, so the background alpha rises
					// linearly from 0 to 0.7 while the canvas group goes from 0 to 1.
					float a = _targetBackgroundAlphaPercentage * p_value / 1;
					color.a = a;
					_popupBackgroundCanvasGroup.alpha = p_value;
					_backgroundImage.color = color;
				},
				() => {
					// The group becomes interactable only after the fade-in completes, so clicks
					// during the animation are ignored.
					_popupBackgroundCanvasGroup.interactable = true;
				}, TweenLoopType.NONE, UpdateTimeType.UPDATE);
		}

		private void StartBackgroundFadeToInvisibleAnimation() {
			// Disabled before the fade starts so no button can be pressed while the popup fades
			// out.
			_popupBackgroundCanvasGroup.interactable = false;
			_popupAnimationTweenService.StartNewTween(
				1,
				0,
				_animationDuration,
				EaseType.LINEAR,
				(float p_value) => {
					var color = Color.black;
					float a = _targetBackgroundAlphaPercentage * p_value / 1;
					color.a = a;
					_popupBackgroundCanvasGroup.alpha = p_value;
					_backgroundImage.color = color;
				}, () => {
					// onHide is raised while the object is still active, just before deactivation.
					onHide?.Invoke();
					ActivateDeactivateFeatureSubscriptionPopup(false);
				}, TweenLoopType.NONE, UpdateTimeType.UPDATE);
		}

		private void EnableInputs() {
			AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "ENABLED INPUTS");
			_cancelButton.interactable = true;
			_subscriptionButton.interactable = true;
		}

		private void DisableInputs() {
			AlbezaDebug.Log(DebugTagType.COMPETE_INFO_CARD, "DISABLED INPUTS");
			_cancelButton.interactable = false;
			_subscriptionButton.interactable = false;
		}

		private void OnSubscriptionButtonClick() {
			PersistentStaticCanvas.instance.StartLoadingIndicator(PersistentStaticCanvas.ActivityIndicatorType.BELTATO);
			DisableInputs();
			onWaitEnterExit?.Invoke();
			// The completion callback stops the indicator, raises onWaitEnterExit a second time
			// and hides the popup whatever the outcome; only then does it pick the success or the
			// failure event.
			BeltatoBackend.instance.InAppPurchaseManager.BuyProduct(BeltatoBackend.instance.UserManager.User.email, _premiumProduct, (object p_source, OnBuyProductFinish p_eventArgs) => {
				PersistentStaticCanvas.instance.StopLoadingIndicator();
				onWaitEnterExit?.Invoke();
				HidePopup();
				if (p_eventArgs.IsSuccess) {
					onSubscriptionFinished?.Invoke(_currentStrategyType);
				} else {
					onSubscriptionFailed?.Invoke();
				}
			});
		}

		private void SetFeatureSubscriptionPopupText(StrategyType p_strategy, string p_header, string p_product, string p_description) {
			AlbezaDebug.LogWarning(
				DebugTagType.COMPETE_INFO_CARD,
				"Fix texts on CompetePurchaseStrategyPopup.cs:line 199");
			_descriptionText.text = p_description;
			_headerText.text = p_header;
			// Replaces the id from ShowPopup with the response's productName, and this value is
			// what BuyProduct later receives.
			_premiumProduct = p_product;
			_purchaseButtonText.text = BeltatoBackend.instance.InAppPurchaseManager.GetProductLocalizedPrice("momentum_learn_simulate");
			_subscriptionButton.gameObject.SetActive(true);
			SetColumnsActive(true);
			// Strategies with no icon entry hide the image, even though SetColumnsActive just
			// showed it.
			if (_dictStrategySprites.ContainsKey(p_strategy)) {
				_strategyImage.sprite = _dictStrategySprites[p_strategy];
				_strategyImage.gameObject.SetActive(true);
			} else {
				_strategyImage.gameObject.SetActive(false);
			}
		}
	}
}
