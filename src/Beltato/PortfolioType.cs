namespace Beltato
{
    /// <summary>
    /// Stored by name in the Portfolio table. The server's SUBPORTFOLIO is STRATEGY_SUB.
    /// </summary>
    public enum PortfolioType
    {
        BLANK,
        MASTER,
        STRATEGY,
        STRATEGY_SUB,
        GAME,
        SIMULATION,
        COMPETITION,
        ACTUAL
    }
}
