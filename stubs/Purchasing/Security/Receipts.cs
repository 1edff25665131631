// Stand-in for Unity IAP's receipt validation (UnityEngine.Purchasing.Security): the receipt types,
// which the game names but never fills (its validators return null).
namespace UnityEngine.Purchasing.Security
{
    public interface IPurchaseReceipt
    {
    }

    public class AppleReceipt : IPurchaseReceipt
    {
    }

    public class GooglePlayReceipt : IPurchaseReceipt
    {
    }
}
