namespace Beltato.Backend.Connector.ResponseObject
{
    /// <summary>
    /// The stage of grouping securities that a step is entered at.
    /// </summary>
    public enum GroupingSecuritiesStageType
    {
        CUSTOM_ANALYSIS
    }
}
