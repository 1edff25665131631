/*
 * Saves a portfolio's named groups of securities and returns the server's per-group data. Save
 * first builds the JSON body by hand with ConvertSecurityGroupSaveParamsToJson and posts it under
 * USER_GET. On success it walks response.data.securityGroupData and converts each element. On
 * failure the callback gets a null list.
 */
using BestHTTP;
using SimpleJSON;
using System;
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Result of a group save: the request error plus the converted group data, which is null
    /// unless the request succeeded.
    /// </summary>
    public class OnSaveSecurityGroupFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnSaveSecurityGroupFinishEventArgs(Request.RequestErrorType p_requestError, List<SecurityGroupPaginationObject> p_listSecurityGroupPageData) : base(p_requestError)
        {
            ListSecurityGroupPageData = p_listSecurityGroupPageData;
        }

        public List<SecurityGroupPaginationObject> ListSecurityGroupPageData { get; private set; }
    }

    public class PortfolioSecurityGroupConnector : CompeteConnector
    {
        public PortfolioSecurityGroupConnector()
        {
            _urlEndpoint = "securityGroup";
        }

        public void Save(string p_portfolioID, Dictionary<string, List<string>> p_dictSecurityGroupsID, DateTime p_creationDate, DateTime p_date, DateTime p_periodStartDate, DateTime p_periodEndDate, int p_daysPerPage, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnSaveSecurityGroupFinishEventArgs> p_callbackFinish)
        {
            // The body is a prebuilt JSON string, not a params struct.
            string jsonParam = ConvertSecurityGroupSaveParamsToJson(p_portfolioID, p_dictSecurityGroupsID, p_creationDate, p_date, p_periodStartDate, p_periodEndDate, p_daysPerPage, p_analysisFrequency);

            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 0, $"{GetBaseURL()}/save", jsonParam, (p_source, p_eventArgs) =>
            {
                List<SecurityGroupPaginationObject> listSecurityGroupPageData = null;
                if (p_eventArgs.Error == Request.RequestErrorType.NONE)
                {
                    listSecurityGroupPageData = new List<SecurityGroupPaginationObject>();
                    // Each element under response.data.securityGroupData becomes one
                    // SecurityGroupPaginationObject through
                    // ConvertJSONNodeToSecurityGroupPageData, in server order.
                    var nodeResutls = JSON.Parse(p_eventArgs.Response.dataAsString);
                    var nodeSecurityGroupData = nodeResutls["response"]["data"]["securityGroupData"];
                    for (var i = 0; i < nodeSecurityGroupData.Count; ++i)
                    {
                        listSecurityGroupPageData.Add(ConvertJSONNodeToSecurityGroupPageData(nodeSecurityGroupData[i]));
                    }
                }
                p_callbackFinish?.Invoke(null, new OnSaveSecurityGroupFinishEventArgs(p_eventArgs.Error, listSecurityGroupPageData));
            });
        }

        #region Custom method

        /// <summary>
        /// Builds the JSON text by concatenation, with portfolioID written without quotes so it
        /// lands as a bare value. Example: ID 42 with {Tech: [A, B]} gives
        /// {"portfolioID":42,"groups":[{ "groupName" : "Tech","equities" : ["A","B"]}], followed by
        /// the dates, daysPerPage and frequency fields.
        /// </summary>
        private string ConvertSecurityGroupSaveParamsToJson(string p_portfolioID, Dictionary<string, List<string>> p_dictSecurityGroupsID, DateTime p_creationDate, DateTime p_date, DateTime p_periodStartDate, DateTime p_periodEndDate, int p_daysPerPage, AnalysisFrequencyType p_analysisFrequency)
        {
            string strToReturn = "{\"portfolioID\":" + p_portfolioID + ",";
            strToReturn += "\"groups\":[";

            int count = 0;
            // count records the position in the dictionary so that only the last group closes
            // without a trailing comma; groups appear in the dictionary's enumeration order.
            foreach (KeyValuePair<string, List<string>> pair in p_dictSecurityGroupsID)
            {
                strToReturn += "{ \"groupName\" : \"" + pair.Key + "\",";
                strToReturn += "\"equities\" : [";

                // The closing bracket of "equities" is written after the elements, so a
                // group with an empty list still gets a closed array.
                for (int i = 0; i < pair.Value.Count; i++)
                {
                    // Every equity except the last gets a trailing comma.
                    if (i < pair.Value.Count - 1)
                    {
                        strToReturn += $"\"{pair.Value[i]}\",";
                    }
                    else
                    {
                        strToReturn += $"\"{pair.Value[i]}\"";
                    }
                }

                strToReturn += "]";

                if (count < p_dictSecurityGroupsID.Count - 1)
                {
                    strToReturn += "},";
                }
                else
                {
                    strToReturn += "}";
                }

                count++;
            }

            // With an empty dictionary the loop never runs, which leaves "groups":[].
            strToReturn += "],";
            // The dates use FORMAT_DATE, and daysPerPage is sent as a quoted string, so 30 becomes
            // "30".
            strToReturn += "\"creationDate\":" + "\"" + p_creationDate.ToString(FORMAT_DATE) + "\",";
            strToReturn += "\"startDate\":" + "\"" + p_periodStartDate.ToString(FORMAT_DATE) + "\",";
            strToReturn += "\"endDate\":" + "\"" + p_periodEndDate.ToString(FORMAT_DATE) + "\",";
            strToReturn += "\"asOfDate\":" + "\"" + p_date.ToString(FORMAT_DATE) + "\",";
            strToReturn += "\"daysPerPage\":" + "\"" + p_daysPerPage.ToString() + "\",";
            // The lowercased frequency name closes the object, so no trailing comma follows it.
            strToReturn += "\"frequency\":\"" + p_analysisFrequency.ToString().ToLower() + "\"}";

            return strToReturn;
        }

        #endregion
    }
}
