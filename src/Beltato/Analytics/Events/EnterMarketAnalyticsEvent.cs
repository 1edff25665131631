/*
 * Analytics event named "Enter Market" carrying only the common user fields.
 */
namespace Beltato.Analytics.Events {
    public class EnterMarketAnalyticsEvent : BaseAnalyticsEvent {
        protected override string _eventName { get; }  = "Enter Market";

        public EnterMarketAnalyticsEvent() : base() {

        }
    }
}
