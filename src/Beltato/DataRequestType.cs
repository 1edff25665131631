namespace Beltato
{
    /// <summary>
    /// The kinds of data a card asks its business objects to compute.
    /// </summary>
    public enum DataRequestType
    {
        PRICE_DATA,
        FINALCIAL_DATA,
        BESTFIT_DATA,
        ACCRUAL_DATA
    }
}
