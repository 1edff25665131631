/// <summary>
/// Substep indexes of the going-short lab that wait on the info card: first opening it, then
/// closing it with a position.
/// </summary>
public enum InfoCardAction
{
    CLOSE_INFO_CARD = 2,
    GOT_TO_INO_CARD = 3
}
