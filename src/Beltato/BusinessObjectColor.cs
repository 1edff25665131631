namespace Beltato
{
    /// <summary>
    /// Colour of a business object; the value indexes EquityColors' colour table.
    /// </summary>
    public enum BusinessObjectColor
    {
        ORANGE,
        CYAN,
        BROWN,
        BLUE,
        PURPLE,
        YELLOW,
        MAGENTA
    }
}
