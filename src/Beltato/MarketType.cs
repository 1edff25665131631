namespace Beltato
{
    /// <summary>
    /// Market of a security, parsed from its snake-cased market name. The value indexes the
    /// containable prefabs of an ETF, and EQUITY is what an unknown name leaves.
    /// </summary>
    public enum MarketType
    {
        EQUITY,
        ETF,
        COMMODITY,
        CASH
    }
}
