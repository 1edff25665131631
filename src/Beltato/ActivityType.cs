/*
 * Lists the activities that can be named, with NONE as the value for none.
 */
namespace Beltato
{
    public enum ActivityType
    {
        NONE,
        STATS_PAGE,
        LEADERBOARDS
    }
}
