namespace Beltato
{
    /// <summary>
    /// The regions of the data and of the user profiles, parsed from their names.
    /// </summary>
    public enum CountryCode
    {
        NA,
        IN
    }
}
