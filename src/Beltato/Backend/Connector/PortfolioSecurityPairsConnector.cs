/*
 * Works with pairs of securities. CheckAllPossible posts a period and a security list and reads
 * back candidate pairs. Save posts the chosen pairs for a portfolio and reads back the stored pair
 * data. Both run under USER_GET, parse the body only when the request reports no error, and
 * convert every element with ConvertJSONNodeToEquityPairPageData, so both hand back the same page
 * object type. On error the callback gets a null list.
 */
using BestHTTP;
using SimpleJSON;
using System;
using System.Collections.Generic;
using static Beltato.Backend.Connector.PortfolioSecurityPairsConnector;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Result of CheckAllPossible: the request error and the candidate pairs, which are null when
    /// the request failed.
    /// </summary>
    public class OnCheckAllPossibleFinishEventArgs : OnConnectFinishEventArgs
    {

        public OnCheckAllPossibleFinishEventArgs(Request.RequestErrorType p_requestError, List<EquityPairPaginationObject> p_listSecurityPairsPageData) : base(p_requestError)
        {
            ListSecurityPairsPageData = p_listSecurityPairsPageData;
        }

        public List<EquityPairPaginationObject> ListSecurityPairsPageData { get; private set; }
    }

    /// <summary>
    /// Result of Save, holding the same fields as the check result.
    /// </summary>
    public class OnSaveSecurityPairsFinishEventArgs : OnConnectFinishEventArgs
    {

        public OnSaveSecurityPairsFinishEventArgs(Request.RequestErrorType p_requestError, List<EquityPairPaginationObject> p_listSecurityPairsPageData) : base(p_requestError)
        {
            ListSecurityPairsPageData = p_listSecurityPairsPageData;
        }

        public List<EquityPairPaginationObject> ListSecurityPairsPageData { get; private set; }
    }

    public class PortfolioSecurityPairsConnector : CompeteConnector
    {
        /// <summary>
        /// Body for CheckAllPossible: the period as FORMAT_DATE strings and the security IDs as
        /// given.
        /// </summary>
        internal struct CheckAllPossibleParams
        {
            public string startDate;
            public string endDate;
            public List<string> equities;
        }

        public PortfolioSecurityPairsConnector()
        {
            _urlEndpoint = "portfolioPairs";
        }


        public void CheckAllPossible(List<string> p_listSecurityID, DateTime p_periodStartDate, DateTime p_periodEndDate, EventHandler<OnCheckAllPossibleFinishEventArgs> p_callbackFinish)
        {
            CheckAllPossibleParams param = new CheckAllPossibleParams
            {
                equities = p_listSecurityID,
                startDate = p_periodStartDate.ToString(FORMAT_DATE),
                endDate = p_periodEndDate.ToString(FORMAT_DATE)
            };

            // The struct goes to StartRequest as the body, while Save sends prebuilt JSON text.
            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 0, $"{GetBaseURL()}/allPossible", param, (p_source, p_eventArgs) =>
            {
                List<EquityPairPaginationObject> listSecurityPairsPageData = null;
                if (p_eventArgs.Error == Request.RequestErrorType.NONE)
                {
                    listSecurityPairsPageData = new List<EquityPairPaginationObject>();
                    var nodeResults = JSON.Parse(p_eventArgs.Response.dataAsString);
                    // Candidate pairs are read directly from response.data, while Save reads them
                    // from response.data.equityPairData.
                    var nodeEquityData = nodeResults["response"]["data"];
                    for (var i = 0; i < nodeEquityData.Count; ++i)
                    {
                        listSecurityPairsPageData.Add(ConvertJSONNodeToEquityPairPageData(nodeEquityData[i]));
                    }
                }
                p_callbackFinish?.Invoke(null, new OnCheckAllPossibleFinishEventArgs(p_eventArgs.Error, listSecurityPairsPageData));
            });
        }

        public void Save(string p_portfolioID, List<List<string>> p_listSecurityPairs, EventHandler<OnSaveSecurityPairsFinishEventArgs> p_callbackFinish)
        {
            string jsonParam = ConvertSecurityPairsSaveParamsToJson(p_portfolioID, p_listSecurityPairs);

            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 0, $"{GetBaseURL()}/save", jsonParam, (p_source, p_eventArgs) =>
            {
                List<EquityPairPaginationObject> listSecurityPairsPageData = null;
                if (p_eventArgs.Error == Request.RequestErrorType.NONE)
                {
                    listSecurityPairsPageData = new List<EquityPairPaginationObject>();
                    var nodeResutls = JSON.Parse(p_eventArgs.Response.dataAsString);
                    var nodeEquityData = nodeResutls["response"]["data"]["equityPairData"];
                    for (var i = 0; i < nodeEquityData.Count; ++i)
                    {
                        listSecurityPairsPageData.Add(ConvertJSONNodeToEquityPairPageData(nodeEquityData[i]));
                    }

                }
                p_callbackFinish?.Invoke(null, new OnSaveSecurityPairsFinishEventArgs(p_eventArgs.Error, listSecurityPairsPageData));
            });
        }

        #region Custom method

        /// <summary>
        /// Concatenates the body by hand, with portfolioID unquoted. Each inner list must hold at
        /// least two entries, because indexes 0 and 1 are read and a shorter list throws
        /// ArgumentOutOfRangeException; entries after the second are ignored. Example: ID 42 with
        /// [[A, B], [C, D]] gives {"portfolioID":42,"pairs":[{"symbol1": "A","symbol2":
        /// "B"},{"symbol1": "C","symbol2": "D"}]}.
        /// </summary>
        private string ConvertSecurityPairsSaveParamsToJson(string p_portfolioID, List<List<string>> p_listSecurityPairs)
        {
            string strToReturn = "{\"portfolioID\":" + p_portfolioID + ",";
            strToReturn += "\"pairs\":[";

            for (int i = 0; i < p_listSecurityPairs.Count; i++)
            {
                strToReturn += "{";
                strToReturn += "\"symbol1\": \"" + p_listSecurityPairs[i][0] + "\",";
                strToReturn += "\"symbol2\": \"" + p_listSecurityPairs[i][1] + "\"";

                // Only the last pair closes without a comma, and an empty list produces
                // "pairs":[].
                if (i < p_listSecurityPairs.Count - 1)
                {
                    strToReturn += "},";
                }
                else
                {
                    strToReturn += "}";
                }
            }


            strToReturn += "]}";
            return strToReturn;
        }

        #endregion
    }
}
