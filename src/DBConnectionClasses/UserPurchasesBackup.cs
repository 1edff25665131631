/*
 * Keeps one purchase record for an email: product, store type and the raw receipt payload string.
 */
namespace DBConnectionClasses
{
    public class UserPurchasesBackup
    {
        public string email { get; set; }
        public string product { get; set; }
        public string storeType { get; set; }
        public string receiptPayload { get; set; }
    }
}
