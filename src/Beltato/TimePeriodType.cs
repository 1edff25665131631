namespace Beltato
{
    /// <summary>
    /// The part of a card's time line: the analysis period, the trading period after it, or both.
    /// </summary>
    public enum TimePeriodType
    {
        ANALYSIS,
        TRADING,
        FULL,
        NONE
    }
}
