/// <summary>
/// Period unit of a subscription product. The values rise with the period length, which
/// SubscriptionProductsCreator relies on.
/// </summary>
public enum SubscriptionPeriodType
{
    DAILY,
    WEEKLY,
    MONTHLY,
    YEARLY
}
