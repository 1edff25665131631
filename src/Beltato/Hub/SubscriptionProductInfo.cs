namespace Beltato.Hub
{
    /// <summary>
    /// What one subscription product view shows. The prices are already formatted for the
    /// product's currency.
    /// </summary>
    public class SubscriptionProductInfo
    {
        public string productID;
        public string productName;
        public SubscriptionPeriodType periodType;
        public int interval;
        public string isoCurrencyCode;
        public string finalPrice;
        public bool hasDiscount;
        public string fullPrice;
        public bool showPriceMonth;
        public string priceMonth;
    }
}
