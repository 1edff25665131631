/*
 * Base class for analytics events: it collects named fields in a dictionary and hands them to
 * Unity Analytics as a custom event. A constructor fills the five common fields, either from
 * explicit arguments or from the backend's current user. Subclass constructors then add their own
 * fields with AddEventField, and Send checks that the common fields exist before dispatching under
 * the subclass's _eventName.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Albeza;

namespace Beltato.Analytics.Events {
    public abstract class BaseAnalyticsEvent {
        protected abstract string _eventName { get; }
        
        protected string _userEmailKey { get; }
        protected string _userTeamKey { get; }

        private Dictionary<string, object> _eventData;


        public BaseAnalyticsEvent(string p_userEmailValue, string p_userGroupValue, string p_userTeamValue, string p_appVersion, string p_environment) {
            _eventData = new Dictionary<string, object>();
            
            AddEventField(AnalyticsFieldEventsType.EMAIL, p_userEmailValue);
            AddEventField(AnalyticsFieldEventsType.USER_GROUP, p_userGroupValue);
            AddEventField(AnalyticsFieldEventsType.USER_TEAM, p_userTeamValue);
            AddEventField(AnalyticsFieldEventsType.APP_VERSION, p_appVersion);
            AddEventField(AnalyticsFieldEventsType.ENVIRONMENT, p_environment);

        }

        public BaseAnalyticsEvent() {
            _eventData = new Dictionary<string, object>();
            
            // With no logged-in user none of the five common fields are added, so a later Send
            // logs an error instead of sending.
            UserProfileVO l_user = BeltatoBackend.instance.UserManager.User;
            if (l_user != null) {
                AddEventField(AnalyticsFieldEventsType.EMAIL, l_user.email);
                AddEventField(AnalyticsFieldEventsType.USER_GROUP, l_user.userGroup);
                AddEventField(AnalyticsFieldEventsType.USER_TEAM, l_user.userTeam);
                AddEventField(AnalyticsFieldEventsType.APP_VERSION, CurrentPlataformVersion.commonVersion);
                AddEventField(AnalyticsFieldEventsType.ENVIRONMENT, EnvironmentVariables.currentEnvironment);
            }
        }
        
        public void Send() {
            // The field dump to the console only happens when the analyticsEvents editor setting
            // comes back true; the send below does not depend on it.
            EditorDataManager.GetField<bool>("analyticsEvents", (bool p_value) => {
                if (p_value) {
                    string l_toPrint = "";
                    foreach (var l_pair in _eventData) {
                        l_toPrint += "\n" + l_pair.ToString();
                    }
                    
                    Debug.Log($"<analytics> {_eventName} event data: {l_toPrint}");
                }
            });
            // Keys are compared in lowercase form, the same form AddEventField stores.
            if (_eventData.ContainsKey(EventFieldType(AnalyticsFieldEventsType.EMAIL)) &&
                _eventData.ContainsKey(EventFieldType(AnalyticsFieldEventsType.USER_GROUP)) &&
                _eventData.ContainsKey(EventFieldType(AnalyticsFieldEventsType.USER_TEAM)) && 
                _eventData.ContainsKey(EventFieldType(AnalyticsFieldEventsType.APP_VERSION)) &&
                _eventData.ContainsKey(EventFieldType(AnalyticsFieldEventsType.ENVIRONMENT))) {
                
                UnityEngine.Analytics.Analytics.CustomEvent(_eventName, _eventData);
            }
            else {
                Debug.LogError($"<analytics> {_eventName} ERROR: {" must contain email, user_group, user_team and app_version"}" );
            }
        }

        public void AddEventField(AnalyticsFieldEventsType p_key, object p_value) {
            // Dictionary.Add throws if the same field type is added twice, so each field may
            // appear at most once per event.
            _eventData.Add(EventFieldType(p_key), p_value);
        }

        private string EventFieldType(AnalyticsFieldEventsType p_type) {
            // For example USER_GROUP becomes the key "user_group".
            return p_type.ToString().ToLower();
        }
    }
}
