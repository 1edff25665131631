/*
 * Computes decimal final and monthly prices from a store product definition and takes per-product
 * discount data through SetProductsDiscountInfo.
 */
using System.Collections.Generic;

namespace Beltato.Hub
{
    public interface ISubscriptionPricingStrategy
    {
        decimal GetFinalPrice(IAPConnector.StoreSpecificDefinition p_data);
        decimal GetPriceMonth(IAPConnector.StoreSpecificDefinition p_data);

        void SetProductsDiscountInfo(List<SubscriptionProductCreationData> __listCreationData);
    }
}
