/*
 * Analytics event "Portfolio Selected" that adds the chosen strategy as the portfolio type and the
 * current mode to the current user's common fields.
 */
namespace Beltato.Analytics.Events {
    public class PortfolioSelectedAnalyticsEvent : BaseAnalyticsEvent {
        protected override string _eventName { get; } = "Portfolio Selected";

        public PortfolioSelectedAnalyticsEvent(string p_strategy, string p_currentModeTypeValue) : base() {
            AddEventField(AnalyticsFieldEventsType.PORTFOLIO_TYPE, p_strategy);
            AddEventField(AnalyticsFieldEventsType.CURRENT_MODE_TYPE, p_currentModeTypeValue);
        }
    }
}
