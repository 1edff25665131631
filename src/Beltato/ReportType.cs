namespace Beltato
{
    /// <summary>
    /// Reporting period of financial statements, matched by name in the database.
    /// </summary>
    public enum ReportType
    {
        QUARTERLY,
        SEMIANNUAL
    }
}
