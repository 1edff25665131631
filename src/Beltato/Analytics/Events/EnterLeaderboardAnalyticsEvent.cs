/*
 * Analytics event named "Enter Leaderboard" that carries only the common user fields.
 */
namespace Beltato.Analytics.Events {
    public class EnterLeaderboardAnalyticsEvent : BaseAnalyticsEvent {
        protected override string _eventName { get; } = "Enter Leaderboard";

        public EnterLeaderboardAnalyticsEvent() : base() {

        }
    }
}
