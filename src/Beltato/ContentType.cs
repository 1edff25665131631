namespace Beltato
{
    /// <summary>
    /// Kind of a table-of-contents entry, stored by the name the server sends.
    /// </summary>
    public enum ContentType
    {
        NONE,
        HEADER,
        LESSON,
        TUTORIAL,
        VIDEO,
        PDF,
        WEBLINK,
        EXPERIMENT,
        SIMULATION,
        COMPETITION,
        STATS,
        LEADERBOARDS
    }
}
