/*
 * Names the fields attached to analytics events; EMAIL is 0, so an unset value reads as EMAIL.
 */
namespace Beltato.Analytics.Events
{
    public enum AnalyticsFieldEventsType
    {
        EMAIL,
        USER_GROUP,
        USER_TEAM,
        APP_VERSION,
        ENVIRONMENT,
        DEVICE,
        OS,
        BUSINESS_OBJECT_TYPE,
        CURRENT_MODE_TYPE,
        SECURITY_TYPE,
        PORTFOLIO_TYPE,
        INVESTMENT_TYPE,
        POSITION_TYPE,
        TIME_SPENT
    }
}
