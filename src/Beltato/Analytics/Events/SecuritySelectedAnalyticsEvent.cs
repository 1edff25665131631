/*
 * Analytics event "Security Selected" that adds the security type and current mode to the common
 * fields taken from the current user.
 */
namespace Beltato.Analytics.Events {
    public class SecuritySelectedAnalyticsEvent : BaseAnalyticsEvent {
        protected override string _eventName { get; } = "Security Selected";

        public SecuritySelectedAnalyticsEvent(string p_securityType, string p_currentModeTypeValue) : base() {
            AddEventField(AnalyticsFieldEventsType.SECURITY_TYPE, p_securityType);
            AddEventField(AnalyticsFieldEventsType.CURRENT_MODE_TYPE, p_currentModeTypeValue);
        }
    }
}
