namespace Beltato
{
    /// <summary>
    /// What a TOC element needs: a connection (ONLINE), or nothing (ANY); OFFLINE is the menu's own
    /// state without one.
    /// </summary>
    public enum ConnectionMode
    {
        ONLINE,
        OFFLINE,
        ANY
    }
}
