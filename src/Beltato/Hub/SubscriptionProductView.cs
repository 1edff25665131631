/*
 * A Unity card for one subscription plan. SetInfo fills the period, final price, an optional
 * struck-through original price, the per-month price and the button label, then rebuilds the price
 * layout. SetBestValueDisplay switches between the default frame and the best-value frame.
 * Subscribing to onPurchaseButtonClick wires the button, so a click raises the event with the
 * product ID stored by the last SetInfo. SetMode passes the mode to whatever skin service
 * SetSkinSchemeService supplied, and does nothing if none was set.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato.Hub
{
	public class SubscriptionProductView : MonoBehaviour, ISubscriptionProductView
	{
		[Header("Best Value Display")]
		[SerializeField]
		private Image _imageDefaultFrame;

		[SerializeField]
		private Image _imageBestValueFrame;

		[SerializeField]
		private GameObject _bestValueDisplay;

		[Header("Product Info")]
		[SerializeField]
		private RectTransform _priceLayout;

		[SerializeField]
		private TMPro.TextMeshProUGUI _textPeriod;

		[SerializeField]
		private TMPro.TextMeshProUGUI _textFinalPrice;

		[SerializeField]
		private TMPro.TextMeshProUGUI _textOriginalPrice;

		[SerializeField]
		private Image _imageOriginalPriceStrikethrough;

		[SerializeField]
		private GameObject originalPriceSpacing;

		[SerializeField]
		private TMPro.TextMeshProUGUI _textPriceMonth;

		[SerializeField]
		private TMPro.TextMeshProUGUI _textButton;

		[SerializeField]
		private Button _button;

		public ModeColorSkinSchemeProvider colorSchemeProvider;

		/// <summary>
		/// Each add clears every listener on the button and then adds the one handler again, so the
		/// button calls the handler once however many subscribers join. Remove leaves the button
		/// listener in place, and with no subscribers left a click invokes nothing.
		/// </summary>
		public event Action<string> onPurchaseButtonClick
		{
			add
			{
				_onPurchaseButtonClick += value;
				_button.onClick.RemoveAllListeners();
				_button.onClick.AddListener(HandlePurchaseButtonClick);
			}
			remove
			{
				_onPurchaseButtonClick -= value;
			}
		}

		private event Action<string> _onPurchaseButtonClick;

		private string _productID;

		private string _currencySymbol = "$";

		private IModeSkinSchemeService _skinSchemeService;

		public void SetSkinSchemeService(IModeSkinSchemeService p_skinSchemeService)
		{
			_skinSchemeService = p_skinSchemeService;
		}

		public void SetInfo(SubscriptionProductInfo p_info)
		{
			_currencySymbol = BeltatoBackend.instance.UserManager.GetCurrencySymbol();
			// For interval 3 and MONTHLY this gives "3 months for".
			_textPeriod.text = p_info.interval + " " + GetPeriodText(p_info.periodType, p_info.interval) + " for";
			_textFinalPrice.text = p_info.finalPrice;
			
			if (p_info.hasDiscount)
			{
				SetOriginalPriceActive(true);
				_textOriginalPrice.text = p_info.fullPrice;
			}
			else
			{
				SetOriginalPriceActive(false);
			}

			_textPriceMonth.text = p_info.priceMonth + " per month";
			_textButton.text = p_info.productName.ToUpper();
			_productID = p_info.productID;
			// Rebuilds at once so the price row fits the new texts and the shown or hidden
			// original price before the next frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate(_priceLayout);
		}

		private string GetPeriodText(SubscriptionPeriodType p_period, int p_interval)
		{
			// Only intervals above 1 take the plural, so 1 and 0 both give "day". An unknown
			// period gives an empty word, for example "2  for".
			string s = (p_interval > 1) ? "s" : "";
			switch (p_period)
			{
				case SubscriptionPeriodType.DAILY:	 return "day" + s;
				case SubscriptionPeriodType.WEEKLY:	 return "week" + s;
				case SubscriptionPeriodType.MONTHLY: return "month" + s;
				case SubscriptionPeriodType.YEARLY:	 return "year" + s;
				default: return "";
			}
		}

		/// <summary>
		/// The default frame is shown exactly when the best-value frame is hidden.
		/// </summary>
		public void SetBestValueDisplay(bool p_enabled)
		{
			(_imageDefaultFrame as UnityEngine.Component).gameObject.SetActive(!p_enabled);
			(_imageBestValueFrame as UnityEngine.Component).gameObject.SetActive(p_enabled);
			_bestValueDisplay.gameObject.SetActive(p_enabled);
		}

		public void SetMode(ModeType p_mode)
		{
			_skinSchemeService?.Apply(p_mode);
		}

		/// <summary>
		/// The original price text, its strikethrough and its spacing are always shown or hidden
		/// together.
		/// </summary>
		private void SetOriginalPriceActive(bool p_active)
		{
			(_textOriginalPrice as UnityEngine.Component).gameObject.SetActive(p_active);
			(_imageOriginalPriceStrikethrough as UnityEngine.Component).gameObject.SetActive(p_active);
			originalPriceSpacing.SetActive(p_active);
		}

		private void HandlePurchaseButtonClick()
		{
			// The ID is null until SetInfo has run.
			_onPurchaseButtonClick?.Invoke(_productID);
		}
	}
}
