/*
 * Serves as the base for the app's data connectors. Subclasses set an endpoint name, build request
 * URLs from GetBaseURL and pass the raw reply text to one of three protected parsers here. Each
 * parser reads the reply's top-level response object, takes its dateTime as the timestamp, and
 * wraps the data, error code and timestamp in event args. When the request reports an error, a
 * parser skips parsing and returns null data with DateTime.MinValue. CheckForDeletedData is the
 * only request method defined here and is shared by every subclass.
 */
using Beltato.Backend.Request;
using SimpleJSON;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato.Backend.Connector 
{
    public abstract class DataConnector : BaseBeltatoAPIConnector 
    {
        public enum TagType
        {
            DATA_REFRESH
        }

        public DataConnector() : base() { }

        /// <summary>
        /// Requests the records deleted in a region since p_lastRefreshDate; the URL is
        /// base/getDeleted/{region}/{lastRefreshDate}.
        /// </summary>
        public virtual void CheckForDeletedData(string p_region, string p_lastRefreshDate, EventHandler<OnCheckForDeletedDataFinishEventArgs> p_callbackFinish)
        {
            string url = GetBaseURL(false) + "/getDeleted/" + p_region + "/" + p_lastRefreshDate;
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.PARALLEL, 0, url, null, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                p_callbackFinish?.Invoke(null, CreateOnCheckForDeletedDataFinishEventArgs(p_eventArgs.Error, p_eventArgs.Response));
            });
        }

        /// <summary>
        /// Expects a reply shaped like {response:{data:...,dateTime:...}}. DateTime.Parse throws if
        /// dateTime is absent or not a date, so a success reply without it throws inside the
        /// request callback.
        /// </summary>
        protected OnGetDataFinishEventArgs CreateGetDataFinishEventArgs(RequestErrorType p_error, string p_responseData)
        {
            JSONNode jsonData = null;
            DateTime timestamp = DateTime.MinValue;

            if(p_error == RequestErrorType.None)
            {
                JSONNode responseObject = JSON.Parse(p_responseData)["response"];
                
                jsonData = responseObject["data"];
                timestamp = DateTime.Parse(responseObject["dateTime"].Value);
            }
            
            return new OnGetDataFinishEventArgs(p_error, jsonData, timestamp);
        }

        /// <summary>
        /// This is the paged variant: data holds results plus a totalPages count, and SimpleJSON's
        /// AsInt reads a missing or non-numeric totalPages as 0.
        /// </summary>
        protected OnGetRefreshDataFinishEventArgs CreateGetRefreshDataFinishEventArgs(RequestErrorType p_error, string p_responseData)
        {
            DateTime timestamp = DateTime.MinValue;
            JSONNode jsonData = null;
            int totalPages = 0;

            if (p_error == RequestErrorType.None)
            {
                JSONNode responseObject = JSON.Parse(p_responseData)["response"];
                timestamp = DateTime.Parse(responseObject["dateTime"].Value);
                jsonData = responseObject["data"]["results"];
                totalPages = responseObject["data"]["totalPages"].AsInt;
            }

            return new OnGetRefreshDataFinishEventArgs(p_error, jsonData, totalPages, timestamp);
        }

        /// <summary>
        /// Each element of response.data becomes a flat string-to-string dictionary, one per
        /// deleted record; for example, [{guid:"a"}] gives one dictionary with the key guid. An
        /// empty data array gives an empty list, so null appears only when the request failed.
        /// </summary>
        protected OnCheckForDeletedDataFinishEventArgs CreateOnCheckForDeletedDataFinishEventArgs(RequestErrorType p_requestError, WebRequestResponse p_response)
        {
            List<Dictionary<string, string>> deletedDataGuids = null;
            DateTime timestamp = DateTime.MinValue;

            if (p_requestError == RequestErrorType.None)
            {
                JSONNode responseObject = JSON.Parse(p_response.dataAsString)["response"];
                timestamp = DateTime.Parse(responseObject["dateTime"].Value);
                deletedDataGuids = new List<Dictionary<string, string>>();

                for (int i = 0; i < responseObject["data"].Count; i++)
                {
                    Dictionary<string, string> deletedDataGuidData = new Dictionary<string, string>();
                    JSONNode deletedDataJSON = responseObject["data"][i];
                    foreach (string key in deletedDataJSON.Keys)
                    {
                        deletedDataGuidData.Add(key, (string)deletedDataJSON[key]);
                    }
                    deletedDataGuids.Add(deletedDataGuidData);
                }
            }

            return new OnCheckForDeletedDataFinishEventArgs(p_requestError, deletedDataGuids, timestamp);
        }
    }
}
