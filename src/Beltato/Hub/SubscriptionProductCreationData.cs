namespace Beltato.Hub
{
    /// <summary>
    /// One product while the product list is built: the store data and the prices worked out for
    /// it by the pricing strategy.
    /// </summary>
    public class SubscriptionProductCreationData
    {
        public IAPConnector.StoreSpecificDefinition data;
        public bool showPriceMonth;
        public decimal priceMonth;
        public bool hasDiscount;
        public decimal fullPrice;
    }
}
