namespace Beltato
{
    /// <summary>
    /// GENERAL draws every ETF with one containable; SPECIALIZED picks one by market type.
    /// </summary>
    public enum ETFRenderMode
    {
        GENERAL,
        SPECIALIZED
    }
}
