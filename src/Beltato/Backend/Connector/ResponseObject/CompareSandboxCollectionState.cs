namespace Beltato.Backend.Connector.ResponseObject
{
    /// <summary>
    /// The portfolio comparison a card had in the sandbox.
    /// </summary>
    public class CompareSandboxCollectionState
    {
    }
}
