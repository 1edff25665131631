/*
 * Static entry points that build one analytics event object per user action and send it
 * immediately. LoginEvent passes the user's email, group, team, the common platform version and
 * the current environment itself through the five-argument event constructor. Every other method
 * relies on the event's parameterless constructor to read those values from the backend's current
 * user.
 */
using Beltato.Analytics.Events;

namespace Beltato.Analytics {
    public static class AnalyticsManager {

        //LOGIN
        public static void LoginEvent(string p_userEmail,string p_groupTeam, string p_userTeam) {
            LoginAnalyticsEvent loginEvent = new LoginAnalyticsEvent(p_userEmail,p_groupTeam,p_userTeam, CurrentPlataformVersion.commonVersion, EnvironmentVariables.currentEnvironment.ToString());
            loginEvent.Send();
        }
        
        public static void EnterMarketEvent() {
            EnterMarketAnalyticsEvent enterMarketEvent = new EnterMarketAnalyticsEvent();
            enterMarketEvent.Send();
        }
        
        public static void EnterLeaderboardEvent() {
            EnterLeaderboardAnalyticsEvent enterLeaderboardEvent = new EnterLeaderboardAnalyticsEvent();
            enterLeaderboardEvent.Send();
        }
        
        public static void SecuritySelectedEvent(string p_securityType) {
            // Selection and investment events also record BeltatoBackend.instance.CurrentMode as a
            // string, so the mode in effect at send time is logged.
            SecuritySelectedAnalyticsEvent securitySelectedEvent = new SecuritySelectedAnalyticsEvent(p_securityType, BeltatoBackend.instance.CurrentMode.ToString());
            securitySelectedEvent.Send();        }


        public static void PortfolioSelectedEvent(string p_strategy) {
            PortfolioSelectedAnalyticsEvent portfolioSelectedEvent = new PortfolioSelectedAnalyticsEvent(p_strategy, BeltatoBackend.instance.CurrentMode.ToString());
            portfolioSelectedEvent.Send();
        }
        
        public static void InvestmentConfirmedEvent(string p_investmentType, string p_positionType) {
            InvestmentConfirmedAnalyticsEvent investmentConfirmedEvent = new InvestmentConfirmedAnalyticsEvent(p_investmentType, p_positionType, BeltatoBackend.instance.CurrentMode.ToString());
            investmentConfirmedEvent.Send();        }
    }

    
}
