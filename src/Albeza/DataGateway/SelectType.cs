namespace Albeza.DataGateway
{
    /// <summary>
    /// How selected columns are read: as they are (NONE), their MAX, or a COUNT of the rows.
    /// </summary>
    public enum SelectType
    {
        NONE,
        MAX,
        COUNT
    }
}
