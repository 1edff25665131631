namespace Beltato
{
    /// <summary>
    /// Open/close long, open/close short; stored and sent by name.
    /// </summary>
    public enum TransactionType
    {
        OL,
        CL,
        OS,
        CS
    }
}
