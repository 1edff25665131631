namespace Beltato
{
    /// <summary>
    /// The axis that points are sorted by before they are split into groups.
    /// </summary>
    public enum GroupSortOrder
    {
        X,
        Y
    }
}
