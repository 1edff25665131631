/// <summary>
/// Which transaction TransactionDAO.getTransaction reads: the first, the last, or the one before
/// or after a date.
/// </summary>
public enum ListPosition
{
    FIRST,
    LAST,
    PREVIOUS,
    NEXT
}
