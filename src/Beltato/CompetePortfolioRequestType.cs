namespace Beltato
{
    /// <summary>
    /// Which of the portfolio snapshot requests has answered.
    /// </summary>
    public enum CompetePortfolioRequestType
    {
        RISK_RETURN_FLAT_DATA,
        SNAPSHOT_EQUITY_AND_RISK_RETURN,
        INCEPTION_DATE
    }
}
