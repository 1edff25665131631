/*
 * Stores product definitions for the store through DataStructProvider, adding nothing of its own.
 */
namespace Beltato.Backend.Internal
{
    public class ServerProductsProvider :
        DataStructProvider<IAPConnector.StoreSpecificDefinition>, IIAPProductsBucket, IIAPProductsProvider
    {
        
    }
}
