/*
 * Analytics event "Investment Confirmed" that, after the base constructor adds the current user's
 * common fields, records the investment type, position type and current mode as extra fields.
 */
namespace Beltato.Analytics.Events {
    public class InvestmentConfirmedAnalyticsEvent : BaseAnalyticsEvent {
        protected override string _eventName { get; } = "Investment Confirmed";

        public InvestmentConfirmedAnalyticsEvent(string p_investmentType, string p_positionType, string p_currentModeTypeValue) : base() {
            AddEventField(AnalyticsFieldEventsType.INVESTMENT_TYPE, p_investmentType);
            AddEventField(AnalyticsFieldEventsType.POSITION_TYPE, p_positionType);
            AddEventField(AnalyticsFieldEventsType.CURRENT_MODE_TYPE, p_currentModeTypeValue);
        }
    }
}
