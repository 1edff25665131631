namespace Beltato
{
    /// <summary>
    /// The server environment a build runs against: production or release candidate.
    /// </summary>
    public enum EnvironmentType
    {
        PROD,
        RC
    }
}
