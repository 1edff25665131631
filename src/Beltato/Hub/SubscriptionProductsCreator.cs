/*
 * Builds one product view for each IAP product from the provider. It first collects creation data
 * holding each plan's per-month price and whether to show it, then sorts that data with the
 * highest per-month price first. Next it lets the pricing strategy read the sorted list, and
 * finally it creates views through the factory and fills them. After sorting, the last view is the
 * one with the lowest per-month price, and it is marked best value. The products array stays null
 * until CreateProducts builds views, and each later build replaces it with new views.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Internal;

namespace Beltato.Hub
{
	public class SubscriptionProductsCreator : ISubscriptionProductsCreator
	{
		public ISubscriptionProductView[] products { get { return _products; } }

		private ISubscriptionProductView[] _products;
		private readonly ISubscriptionProductFactory _factory;
		private readonly IIAPProductsProvider _productsProvider;
		private readonly ISubscriptionPricingStrategy _pricingStrategy;

		public SubscriptionProductsCreator(ISubscriptionProductFactory p_factory, IIAPProductsProvider p_productsProvider, ISubscriptionPricingStrategy p_pricingStrategy)
		{
			_factory = p_factory;
			_productsProvider = p_productsProvider;
			_pricingStrategy = p_pricingStrategy;
		}

		public void SetProductsSkinForMode(ModeType p_mode)
		{
			// Called before any products exist, this returns without doing anything.
			if (_products == null)
			{
				return;
			}
			
			for (var i = 0; i < _products.Length; i++)
			{
				_products[i].SetMode(p_mode);
			}
		}

		public void CreateProducts()
		{
			// A null or empty product list returns early and leaves the products array as it was,
			// which is null on the first call.
			if (_productsProvider.products == null ||
			    _productsProvider.products.Count <= 0)
			{
				return;
			}
			
			var listCreationData = new List<SubscriptionProductCreationData>(_productsProvider.products.Count);
			PopulateProductsCreationDataList(listCreationData);
			OrderCreationByPriceMonthDesc(listCreationData);
			// The strategy runs after sorting, so it receives the list in descending per-month
			// order. The hasDiscount and fullPrice values read below come from this creation data.
			_pricingStrategy.SetProductsDiscountInfo(listCreationData);
			CreateProductViewObjects(listCreationData);
		}

		private void PopulateProductsCreationDataList(
			List<SubscriptionProductCreationData> p_listCreationData)
		{
			for (var i = 0; i < _productsProvider.products.Count; i++)
			{
				var data = new SubscriptionProductCreationData();
				data.data = _productsProvider.products[i];
				p_listCreationData.Add(data);

				// Relies on SubscriptionPeriodType values rising with period length. A 3-month or
				// yearly plan shows a monthly price. Every plan gets its priceMonth, by which the
				// plans are sorted.
				data.showPriceMonth = (int)data.data.subscriptionPeriod > (int)SubscriptionPeriodType.MONTHLY ||
				                      (data.data.subscriptionPeriod == SubscriptionPeriodType.MONTHLY &&
				                       data.data.interval > 1);

				data.priceMonth = _pricingStrategy.GetPriceMonth(data.data);
			}
		}

		private void OrderCreationByPriceMonthDesc(List<SubscriptionProductCreationData> p_listCreationData)
		{
			p_listCreationData.Sort((SubscriptionProductCreationData a, SubscriptionProductCreationData b) =>
			{
				// Comparing b to a sorts descending, for example 10, 8, 5. List.Sort is unstable,
				// so equal prices may swap order.
				return b.priceMonth.CompareTo(a.priceMonth);
			});
		}

		private void CreateProductViewObjects(List<SubscriptionProductCreationData> p_listCreationData)
		{
			// One array slot per creation entry, in sorted order.
			_products = new ISubscriptionProductView[p_listCreationData.Count];

			for (var i = 0; i < p_listCreationData.Count; i++)
			{
				var data = p_listCreationData[i].data;
				var view = _factory.Create();

				view.SetInfo(new SubscriptionProductInfo()
				{
					productName = data.label,
					finalPrice = _pricingStrategy.GetFinalPrice(data).FormatCurrency(data.isoCurrencyCode),
					periodType = data.subscriptionPeriod,
					interval = data.interval,
					productID = data.storeIndependentID,
					isoCurrencyCode = data.isoCurrencyCode,
					hasDiscount = p_listCreationData[i].hasDiscount,
					fullPrice = p_listCreationData[i].fullPrice.FormatCurrency(data.isoCurrencyCode),
					showPriceMonth = p_listCreationData[i].showPriceMonth,
					priceMonth = p_listCreationData[i].priceMonth.FormatCurrency(data.isoCurrencyCode)
				});
				
				// For plans sorted 10, 8, 5 per month, index 2 (the 5) is marked best value. A
				// single plan is always best value.
				var isBestValue = i == p_listCreationData.Count - 1;
				view.SetBestValueDisplay(isBestValue);
				_products[i] = view;
			}
		}
	}
}
