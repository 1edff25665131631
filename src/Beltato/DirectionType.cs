namespace Beltato
{
    /// <summary>
    /// Direction of a position or tax lot; stored and sent by name.
    /// </summary>
    public enum DirectionType
    {
        LONG,
        SHORT
    }
}
