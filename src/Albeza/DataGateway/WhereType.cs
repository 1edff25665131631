namespace Albeza.DataGateway
{
    /// <summary>
    /// How a WHERE condition compares its column with its value.
    /// </summary>
    public enum WhereType
    {
        EQUAL
    }
}
