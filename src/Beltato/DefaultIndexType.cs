namespace Beltato
{
    /// <summary>
    /// The benchmark index of a region: the Dow for NA, the Nifty 50 for IN.
    /// </summary>
    public enum DefaultIndexType
    {
        DOW,
        NIFTY50
    }
}
