/*
 * Stores and fetches per-user TOC completion state on the backend's userToc endpoint. AddUserTOC
 * posts one entry as a hand-built JSON object and passes back the server's timestamp for it.
 * CheckUserTOCDetails requests entries by email and last-updated time and turns the returned array
 * into UserTOCObject items. Both methods use RequestProcessType.REQUIRED and report through the
 * two event-args classes declared here, each of which adds its result to the base error status.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BestHTTP;
using SimpleJSON;
using UnityEngine;
using Beltato.Backend.Request;

namespace Beltato.Backend.Connector
{
    public class OnAddUserTOCFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnAddUserTOCFinishEventArgs(RequestErrorType p_requestError, DateTime p_lastUpdated) : base(p_requestError)
        {
            LastUpdated = p_lastUpdated; 
        }

        /// <summary>
        /// DateTime.MinValue when the request failed.
        /// </summary>
        public DateTime LastUpdated { get; private set; }
    }

    public class OnCheckUserTOCDetailsFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnCheckUserTOCDetailsFinishEventArgs(RequestErrorType p_requestErrorType,
                                                    List<UserTOCObject> p_listUserTOC)
            : base(p_requestErrorType)
        {
            ListUserTOC = p_listUserTOC;
        }

        /// <summary>
        /// Null when the request failed; an empty list when the server returned an empty array.
        /// </summary>
        public List<UserTOCObject> ListUserTOC { get; private set; }
    }
    
    public class UserTOCConnector : BaseBeltatoAPIConnector
    {
        // keys only for more understandable messages when dealing with the response "metadata" returned by the server
        public enum TagType
        {
            USER_TOC = 0
        }

        /// <summary>
        /// Sets endpoint
        /// </summary>
        public UserTOCConnector()
        {
            _urlEndpoint = "userToc";
        }

        /// <summary>
        /// Calls server to add user's TOC state
        /// </summary>
        /// <param name="p_userTOCVO"></param>
        /// <param name="p_callbackFinish"></param>
        public void AddUserTOC(UserTOCVO p_userTOCVO, EventHandler<OnAddUserTOCFinishEventArgs> p_callbackFinish)
        {
            // Every value is stored as a JSON string, so tocID and completionState are sent as
            // their ToString() text.
            var parameters = new JSONClass();
            parameters["email"] = p_userTOCVO.userEmail;
            parameters["toc_id"] = p_userTOCVO.tocID.ToString();
            parameters["completionState"] = p_userTOCVO.completionState.ToString();
            // Uses the invariant culture's default DateTime format, so the text sent does not depend
            // on the device locale.
            parameters["lastUpdated"] = p_userTOCVO.lastUpdated.ToString(CultureInfo.InvariantCulture);

            // The body is the serialized JSON text rather than a params struct.
            StartRequest(
                HTTPMethods.Post,
                RequestProcessType.REQUIRED,
                
                0,

                GetBaseURL(false) + "/",
                parameters.ToString(),

                (p_source, p_eventArgs) =>
                {
                    DateTime lastUpdated = DateTime.MinValue;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        var response = JSON.Parse(p_eventArgs.Response.dataAsString)["response"];

                        // When a new entry is created, data holds this confirmation text and the
                        // time is in response.dateTime. Otherwise data is an object whose
                        // dat_added holds the stored time. DateTime.Parse uses the current culture
                        // and throws FormatException on text it cannot read.
                        if ((string) response["data"] == "The resource has been created")
                        {
                            lastUpdated = DateTime.Parse((string) response["dateTime"]);
                        }
                        else
                        {
                            lastUpdated = DateTime.Parse((string) response["data"]["dat_added"]);
                        }
                    }

                    p_callbackFinish?.Invoke(null, new OnAddUserTOCFinishEventArgs(p_eventArgs.Error, lastUpdated));
                }
            );
        }
        
        /// <summary>
        /// Calls server to check user's TOC state
        /// </summary>
        /// <param name="p_userEmail">User's email from database</param>
        /// <param name="p_lastUpdated">User's TOC last updated time from database</param>
        /// <param name="p_callbackFinish"></param>
        public void CheckUserTOCDetails(string p_userEmail,
            DateTime p_lastUpdated,
            EventHandler<OnCheckUserTOCDetailsFinishEventArgs> p_callbackFinish)
        {
            // lastUpdated becomes two path segments in the form yyyy-MM-dd/HH-mm-ss, date then
            // time, with hyphens in place of colons and invariant digits.
            StartRequest(
                HTTPMethods.Get,
                RequestProcessType.REQUIRED,
                
                0,

                GetBaseURL(false) + "/" + p_userEmail + "/" + p_lastUpdated.ToString("yyyy-MM-dd/HH-mm-ss", CultureInfo.InvariantCulture),
                null,
                
                (p_source, p_eventArgs) =>
                {
                    List<UserTOCObject> listUserTOC = null;
                        
                    if(p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        var data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                        listUserTOC = ConvertJsonNodeToListUserTOCObject(data);
                    }

                    p_callbackFinish?.Invoke(null, new OnCheckUserTOCDetailsFinishEventArgs(p_eventArgs.Error, listUserTOC));
                });
        }


        private List<UserTOCObject> ConvertJsonNodeToListUserTOCObject(JSONNode p_jsonData)
        {
            var list = new List<UserTOCObject>();
     
            // Count is 0 for an empty array, which gives an empty list. Enum.Parse throws
            // ArgumentException when completionState is not a name or number of TOCVOStateType,
            // and DateTime.Parse on dat_added uses the current culture.
            for (var i = 0; i < p_jsonData.Count; i++)
            {
                var nodeIndex = p_jsonData[i];
                
                list.Add( new UserTOCObject( 
                    (string) nodeIndex["email"], 
                    nodeIndex["toc_id"].AsInt, 
                    DateTime.Parse((string) nodeIndex["dat_added"]), 
                    (TOCVO.TOCVOStateType) Enum.Parse(typeof(TOCVO.TOCVOStateType), (string) nodeIndex["completionState"])));
            }

            return list;
        }
    }
}
