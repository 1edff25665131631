namespace Beltato.Backend.Connector.ResponseObject
{
    /// <summary>
    /// The portfolio filter a card had in the sandbox.
    /// </summary>
    public class PortfolioFilterState
    {
    }
}
