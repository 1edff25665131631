/// <summary>
/// Three enums of options: how dates are shown, whether activation switches to the graph view, and
/// how cards are selected.
/// </summary>
public class TimePerspectiveViewRules
{
    public enum ShowDatesRules
    {
        SHOWS_AS_AE,
        SHOWS_AS_AE_TE
    }

    public enum ChangeToGraphViewOnActivationRules
    {
        CHANGE,
        DONT_CHANGE
    }

    public enum CardSelectionRules
    {
        SELECT_AS_AE,
        SELECT_AS_AE_TE,
        SELECT_AS,
        SELECT_AE,
        NO_SELECTION
    }
}
