using System.Collections.Generic;

namespace Beltato.Hub
{
    /// <summary>
    /// Prices from the server's product data: full_price is the list price and discount the amount
    /// taken off it.
    /// </summary>
    public class ServerSubscriptionPricingStrategy : ISubscriptionPricingStrategy
    {
        public decimal GetFinalPrice(IAPConnector.StoreSpecificDefinition p_data)
        {
            return p_data.localizedPrice - p_data.discount;
        }

        /// <summary>
        /// The final price spread over the months of the period, e.g. 60 for 1 year gives 5.
        /// </summary>
        public decimal GetPriceMonth(IAPConnector.StoreSpecificDefinition p_data)
        {
            return GetFinalPrice(p_data) / StatsCalculator.GetNumberOfMonthsForPeriod(p_data.subscriptionPeriod, p_data.interval);
        }

        public void SetProductsDiscountInfo(List<SubscriptionProductCreationData> __listCreationData)
        {
            for (int i = 0; i < __listCreationData.Count; i++)
            {
                __listCreationData[i].hasDiscount = __listCreationData[i].data.discount > 0;
                __listCreationData[i].fullPrice = __listCreationData[i].data.localizedPrice;
            }
        }
    }
}
