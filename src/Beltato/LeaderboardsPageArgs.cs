/*
 * Carries two on/off flags, for percentile and for all groups, set once through the constructor.
 */
namespace Beltato
{
    public class LeaderboardsPageArgs
    {
        public bool percentileIsOn;
        public bool allGroupsIsOn;

        public LeaderboardsPageArgs(bool p_percentileIsOn, bool p_allGroupsIsOn)
        {
            percentileIsOn = p_percentileIsOn;
            allGroupsIsOn = p_allGroupsIsOn;
        }
    }
}
