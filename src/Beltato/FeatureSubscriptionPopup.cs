/*
 * Shows a modal popup offering one premium product. ShowPopup fills in the header, description and
 * localized price for a product id, activates the object and fades it in. The subscribe button
 * then starts a purchase through the backend's in-app purchase manager. Both fades drive two
 * things from one tween value: the canvas group alpha follows it directly, and a black background
 * image follows it scaled to a 0.7 ceiling. AInitialize must run before ShowPopup, because it
 * creates the tween service both fades use and wires the two buttons. Hiding ends with onHide and
 * deactivation of the object once the fade-out completes.
 */
#region Includes

using System;
using Beltato.Optimization.Render;
using UnityEngine;
using UnityEngine.UI;
using Albeza.TweenService;

using Debug = UnityEngine.Debug;

#endregion

namespace Beltato 
{
	public class FeatureSubscriptionPopup : MonoBehaviour
	{
		#region Public Vars

		public Text headerText;
		public Text descripionText;
		public Text purchaseButtonText;
		/// <summary>
		/// Controls both the whole popup's fade and whether it takes input; it becomes interactable
		/// only after the fade-in ends, and stops being interactable before the fade-out starts.
		/// </summary>
		public CanvasGroup popupBackgroundCanvasGroup;
		public Image backgroundImage;
		public Button subscriptionButton;
		public Button cancelButton;

		#endregion

		#region Private Vars

		private ITweenService _popupAnimationTweenService;
		/// <summary>
		/// Highest alpha the black background reaches when fully shown. The fades scale it by the
		/// tween value, so at full visibility the background alpha is 0.7, not 1.
		/// </summary>
		private float _targetBackgroundAlphaPercentage = 0.7f;
		private float _animationDuration = 0.3f;
		/// <summary>
		/// Product id from the last ShowPopup call. The purchase request sends it, so a click buys
		/// whatever product was last shown.
		/// </summary>
		private string _premiumFeature;

		#endregion
		
		#region Events

		/// <summary>
		/// Raised after the fade-out finishes, just before the object is deactivated. On the
		/// purchase path it therefore arrives after onSubscriptionFinished or onSubscriptionFailed.
		/// </summary>
		public event Action onHide;
		public event Action onSubscriptionFinished;
		/// <summary>
		/// Raised twice per purchase attempt: once before the request is sent, and once when its
		/// result arrives, before success or failure is handled.
		/// </summary>
		public event Action onWaitEnterExit;
		public event Action onSubscriptionFailed;
		
		#endregion

		#region Public Methods
		
		public void AInitialize()
		{
			// Each popup gets its own tween service from the shared factory. Both fade methods
			// depend on it, so ShowPopup needs this method to have run first.
			_popupAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

			subscriptionButton.onClick.AddListener(()=>OnSubscriptionButtonClick());
			cancelButton.onClick.AddListener(()=> HidePopup());
			
		}
		
		public void ShowPopup(string p_premiumFeature)
		{
			// Stored before anything else so that a subscribe click purchases this id.
			_premiumFeature = p_premiumFeature;
            SetFeatureSubscriptionPopupText(p_premiumFeature);
			// The object is activated before the fade starts so the tween's updates are visible.
			// EnableInputs then re-enables the buttons that a previous purchase click disabled.
			ActivateDeactivateFeatureSubscriptionPopup(true);
			EnableInputs();
			StartBackgroundFadeToVisibleAnimation();
		}
		
		private void HidePopup()
		{
			StartBackgroundFadeToInvisibleAnimation();
		}
		
		#endregion

		#region Private Methods
		
		private void ActivateDeactivateFeatureSubscriptionPopup(bool p_value)
		{
			this.gameObject.SetActive(p_value);
		}
			
		private void StartBackgroundFadeToVisibleAnimation()
		{			
			_popupAnimationTweenService.StartNewTween(0.0f, 
				1.0f, 
				_animationDuration, 
				EaseType.LINEAR, 
				(p_value)=>
				{
					Color color = Color.black;
					// Dividing by 1.0 leaves the value unchanged. At tween value 0.5 the
					// background alpha is 0.7 * 0.5 = 0.35, while the canvas group alpha is 0.5.
					float a = _targetBackgroundAlphaPercentage * p_value / 1.0f;
					color.a = a;
					popupBackgroundCanvasGroup.alpha = p_value;
					backgroundImage.color = color;
				}, 
				() =>
				{	
					// Input opens only once the popup is fully visible, so the buttons are not
					// interactable during the fade-in.
					popupBackgroundCanvasGroup.interactable = true;
				});
		}

		private void StartBackgroundFadeToInvisibleAnimation()
		{
			// Closed before the fade-out so neither button can act again while the popup
			// disappears.
			popupBackgroundCanvasGroup.interactable = false;
			
			_popupAnimationTweenService.StartNewTween(1.0f, 
				0.0f, 
				_animationDuration, 
				EaseType.LINEAR, 
				(p_value)=>
					{
						Color color = Color.black;
						float a = _targetBackgroundAlphaPercentage * p_value / 1.0f;
						color.a = a;
						popupBackgroundCanvasGroup.alpha = p_value;
						backgroundImage.color = color;
					}, 
				() =>
				{		
					if(onHide != null)
						onHide();
					// Deactivating last keeps the object visible for the whole fade-out.
					ActivateDeactivateFeatureSubscriptionPopup(false);
				});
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
			Debug.Log("ProductID: " + _premiumFeature);
			// The buttons stay disabled until the next ShowPopup, so a second click cannot start
			// another purchase while this one is pending.
			DisableInputs();
				
			if(onWaitEnterExit != null)
				onWaitEnterExit();
			
			// The result arrives through the callback. The user email is read at click time.
			BeltatoBackend.instance.InAppPurchaseManager.BuyProduct(
				BeltatoBackend.instance.UserManager.User.email, 
				_premiumFeature, 
				(p_source, p_eventArgs)=>
				{
					if(onWaitEnterExit != null)
						onWaitEnterExit();
					
					// Both branches hide the popup first. The matching event is raised right away,
					// while onHide follows only once the fade-out completes.
					if (p_eventArgs.IsSuccess)
					{
						HidePopup();
						
						if(onSubscriptionFinished != null)
							onSubscriptionFinished();
					}
					else
					{
						HidePopup();
						
						if(onSubscriptionFailed != null)
							onSubscriptionFailed();
					}
				});
		}

        private void SetFeatureSubscriptionPopupText(string p_premiumFeature)
        {
            // Each known product id sets the button to that product's localized price and gives it
            // its own header and description. An unknown id falls to default and leaves the texts
            // from the previous popup in place.
            switch (p_premiumFeature)
            {
                case "momentum_learn_simulate":
                    purchaseButtonText.text = BeltatoBackend.instance.InAppPurchaseManager.GetProductLocalizedPrice(p_premiumFeature);
                    headerText.text = "MOMENTUM  STRATEGY";
                    descripionText.text = "Learn how fund managers and traders use past momentum to predict future returns. Learn about how to identify stocks with a positive and negative momentum, how long the momentum effect lasts, before reversion, apply the concept, to spot opportunities on momentum stocks. Get access to the academic research.";
                    break;
                case "pairs_trading_learn_simulate":
                    purchaseButtonText.text = BeltatoBackend.instance.InAppPurchaseManager.GetProductLocalizedPrice(p_premiumFeature);
                    headerText.text = "PAIRS  TRADING  STRATEGY";
                    descripionText.text = "Learn how to exploit relative arbitrage to generate excess returns based on the “Law of One Price”. Learn how to identify similar stock pairs based on historical correlation and industry characteristics and apply rules to spot statistically significant divergence and subsequent convergence signals. Get access to the academic research and simulate the strategy across multiple stock groups and time periods from 2010 onwards.";
                    break;
                case "value_investing_learn_simulate":
                    purchaseButtonText.text = BeltatoBackend.instance.InAppPurchaseManager.GetProductLocalizedPrice(p_premiumFeature);
                    headerText.text = "VALUE  INVESTING  STRATEGY";
                    descripionText.text = "Go behind the market to study the underlying reality of company operations. Learn how to use book value and earnings to identify relative value and trade individual stocks and baskets to add exces return and reduce risk. Get access to the academic research and simulate the strategy across multiple stock groups and time periods from 2010 onwards.";
                    break;
                case "accrual_learn_simulate":
                    purchaseButtonText.text = BeltatoBackend.instance.InAppPurchaseManager.GetProductLocalizedPrice(p_premiumFeature);
                    headerText.text = "ACCRUAL  STRATEGY";
                    descripionText.text = "Understand the concept of quality of earnings and identify stocks with high accrual vs. cashflow components to earnings. Get access to the academic research and simulate the strategy across multiple stock groups and time periods from 2010 onwards.";
                    break;
                case "apply_mode_yearly":
                    purchaseButtonText.text = BeltatoBackend.instance.InAppPurchaseManager.GetProductLocalizedPrice(p_premiumFeature);
                    headerText.text = "APPLY  STRATEGY";
                    descripionText.text = "Run all the investment strategies you learned and simulated in real time in parallel and compare risk-return characteristics to a benchmark or a free from ad-hoc portfolio. Create up to 6 simultaneous sub-portfolios per strategy, compete with others to win prizes, and carry your track record forever.";
                    break;
                default:
                    break;
            }
        }
        
        #endregion
	}
}
