/*
 * Asks the server how many pages a refresh will take. GetTotalPages turns a map of model names to
 * property dictionaries into a JSON body and POSTs it to the endpoint. The per-key page counts in
 * the reply are then summed into a single total, which is passed back in
 * OnGetTotalPagesFinishEventArgs.
 */
using Beltato.Backend.Request;
using SimpleJSON;
using System;
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Pairs a request error code with the summed page count.
    /// </summary>
    public class OnGetTotalPagesFinishEventArgs : OnConnectFinishEventArgs
    {
        public int TotalPages { get; private set; }

        public OnGetTotalPagesFinishEventArgs(RequestErrorType p_requestError, int p_totalPages) : base(p_requestError)
        {
            this.TotalPages = p_totalPages;
        }
    }

    public class TotalPagesRefreshConnector : DataConnector
    {
        public TotalPagesRefreshConnector() : base()
        {
            _urlEndpoint = "totalPagesRefresh";
        }

        /// <summary>
        /// Each key becomes an array holding one object at index 0, and the properties of every
        /// dictionary in that key's list are merged into that object. A later dictionary therefore
        /// replaces an earlier one's value for a repeated property. For example,
        /// {security:[{date:a},{page:b}]} is sent as {"security":[{"date":"a","page":"b"}]}, and an
        /// empty list sends one empty object.
        /// </summary>
        public void GetTotalPages(Dictionary<string, List<Dictionary<string, string>>> p_dictRefreshModels, EventHandler<OnGetTotalPagesFinishEventArgs> p_callbackFinish)
        {
            JSONClass json = new JSONClass();
            
            foreach (string key in p_dictRefreshModels.Keys)
            {
                JSONArray jsonArray = new JSONArray();
                JSONClass jsonModels = new JSONClass();
                for(int i = 0; i < p_dictRefreshModels[key].Count; i++)
                {
                    foreach(string propertyKey in p_dictRefreshModels[key][i].Keys)
                    {
                        jsonModels[propertyKey] = p_dictRefreshModels[key][i][propertyKey];
                    }
                }
                jsonArray[0] = jsonModels;
                json[key] = jsonArray;
            }

            StartRequest(BestHTTP.HTTPMethods.Post, RequestProcessType.PARALLEL, 0, GetBaseURL(false) + "/", json.ToString(), (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                int totalPages = 0;
                // On error, totalPages stays 0.
                if (p_eventArgs.Error == RequestErrorType.None)
                {
                    totalPages = ConvertJsonDataToRefreshTotalPages(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                }
                p_callbackFinish?.Invoke(null, new OnGetTotalPagesFinishEventArgs(p_eventArgs.Error, totalPages));
            });
        }

        /// <summary>
        /// Adds AsInt of every value in data; for example, {security:3,toc:2} gives 5, and a
        /// non-numeric value adds 0.
        /// </summary>
        int ConvertJsonDataToRefreshTotalPages(JSONNode p_jsonData)
        {
            int totalPages = 0;
            foreach(string key in p_jsonData.Keys)
            {
                totalPages += p_jsonData[key].AsInt;
            }
            return totalPages;
        }
    }
}
