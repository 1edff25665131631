namespace Beltato
{
    /// <summary>
    /// Named values that the data is compared with.
    /// </summary>
    public static class DataSignatures
    {
        public const Security.SecurityType SECURITY_TYPE_STOCK = Security.SecurityType.EQUITY;
    }
}
