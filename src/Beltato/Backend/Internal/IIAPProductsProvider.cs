namespace Beltato.Backend.Internal
{
    /// <summary>
    /// Read side of the store products: the subscription products loaded from the server.
    /// </summary>
    public interface IIAPProductsProvider : IDataStructProvider<IAPConnector.StoreSpecificDefinition>
    {
    }

    /// <summary>
    /// Write side of the store products, filled by ServerInitializeProductsModel and cleared on
    /// sign-out.
    /// </summary>
    public interface IIAPProductsBucket : IDataStructBucket<IAPConnector.StoreSpecificDefinition>
    {
    }
}
