namespace Beltato
{
    /// <summary>
    /// Spacing of the trade dates. The names are written to the database and sent to the server
    /// (lower-cased).
    /// </summary>
    public enum AnalysisFrequencyType
    {
        DAILY,
        WEEKLY,
        MONTHLY,
        QUARTERLY,
        YEARLY
    }
}
