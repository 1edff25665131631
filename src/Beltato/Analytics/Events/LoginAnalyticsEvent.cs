/*
 * Analytics event "Login" built from explicitly passed user details, version and environment, then
 * extended with the device model and operating system reported by Unity's SystemInfo.
 */
using UnityEngine;

namespace Beltato.Analytics.Events {
    public class LoginAnalyticsEvent : BaseAnalyticsEvent {
        protected override string _eventName { get; } = "Login";

        public LoginAnalyticsEvent(string p_userEmailValue, string p_userGroupValue, string p_userTeamValue, string p_appVersion, string p_environment) : base(p_userEmailValue, p_userGroupValue, p_userTeamValue, p_appVersion, p_environment) { 
            AddEventField(AnalyticsFieldEventsType.DEVICE, SystemInfo.deviceModel);
            AddEventField(AnalyticsFieldEventsType.OS, SystemInfo.operatingSystem);
        }
    }
}
