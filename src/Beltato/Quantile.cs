namespace Beltato
{
    /// <summary>
    /// The number of groups a sandbox axis is split into; the value is that number.
    /// </summary>
    public enum Quantile
    {
        NONE = 0,
        UNO = 1,
        MEDIAN = 2,
        TERCILE = 3,
        QUARTILE = 4,
        QUINTILE = 5,
        DECILE = 10
    }
}
