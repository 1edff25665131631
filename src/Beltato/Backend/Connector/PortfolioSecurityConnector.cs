/*
 * Sends a portfolio's securities to the backend and reads back per-security data, and fetches
 * ratio figures for a portfolio's securities. Each completion handler parses the JSON body only
 * when the request reports no error, walks the array under response.data.equityData and converts
 * every element into a page object in server order. On any error the list stays null. Each request
 * calls the caller's callback once, with a null sender.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using SimpleJSON;
using Albeza;
using static Beltato.Backend.Connector.PortfolioSecurityConnector;

/// <summary>
/// Named args to OnSaveSecurityFinishEventArgs filled out in the callback
/// </summary>
namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Result of Save: the request error and the converted securities, which are null when the
    /// request failed.
    /// </summary>
    public class OnSaveSecurityFinishEventArgs : OnConnectFinishEventArgs
    {
        public OnSaveSecurityFinishEventArgs(Request.RequestErrorType p_requestError, List<PredefinedSecurityPaginationObject> p_listSecurities) : base(p_requestError)
        {
            ListSecurityPageData = p_listSecurities;
        }

        public List<PredefinedSecurityPaginationObject> ListSecurityPageData { get; private set; }
    }

    public class PortfolioSecurityConnector : CompeteConnector
    {
        /// <summary>
        /// Request body for Save; every value is already formatted as a string, with the three
        /// dates going through FORMAT_DATE.
        /// </summary>
        internal struct SaveSecuritiesParams
        {
            public string portfolioID;
            public List<string> securities;
            public string startDate;
            public string endDate;
            public string daysPerPage;
            public string asOfDate;
            public string frequency;
        }

        public PortfolioSecurityConnector()
        {
            _urlEndpoint = "portfolioSecurity";
        }

        //api_portfolioSecurity_getRatios_get
        public void GetRatios(RequestProcessType p_process, string p_portfolioID, EventHandler<OnGetSecurityRatiosFinishEventArgs> p_callbackFinish)
        {
            // The caller chooses the process type here, while Save always uses USER_GET.
            StartRequest(HTTPMethods.Get, p_process, 0, $"{GetBaseURL()}/getRatios/{p_portfolioID}", null, (p_source, p_eventArgs) =>
            {
                List<EquityRatioPaginationObject> listSecurityPageData = null;
                if (p_eventArgs.Error == Request.RequestErrorType.NONE)
                {
                    listSecurityPageData = new List<EquityRatioPaginationObject>();
                    // A NONE error is taken to mean a response body is present; the ratio entries
                    // sit under response.data.equityData.
                    var nodeEquityData = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]["equityData"];
                    for(var i = 0; i < nodeEquityData.Count; ++i)
                    {
                        listSecurityPageData.Add(ConvertJSONNodeToEquityRatioPageData(nodeEquityData[i]));
                    }
                }
                p_callbackFinish?.Invoke(null, new OnGetSecurityRatiosFinishEventArgs(p_eventArgs.Error, listSecurityPageData));
            });
        }

        public void Save(string p_portfolioID, List<string> p_listSecuritiesID, DateTime p_date, DateTime p_startPeriodDate, DateTime p_endPeriodDate, int p_datesPerPage, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnSaveSecurityFinishEventArgs> p_callbackFinish)
        {
            // The frequency is sent as the lowercased enum member name and days per page as
            // decimal text, so 30 becomes "30".
            SaveSecuritiesParams param = new SaveSecuritiesParams
            {
                portfolioID = p_portfolioID,
                securities = p_listSecuritiesID,
                asOfDate = p_date.ToString(FORMAT_DATE),
                startDate = p_startPeriodDate.ToString(FORMAT_DATE), 
                endDate = p_endPeriodDate.ToString(FORMAT_DATE),
                daysPerPage = p_datesPerPage.ToString(),
                frequency = p_analysisFrequency.ToString().ToLower()
            };

            // The POST runs under USER_GET, with the struct handed to StartRequest as the body.
            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 0, $"{GetBaseURL()}/save", param, (p_source, p_eventArgs) =>
            {
                List<PredefinedSecurityPaginationObject> listSecurityPageData = null;
                if (p_eventArgs.Error == Request.RequestErrorType.NONE)
                {
                    listSecurityPageData = new List<PredefinedSecurityPaginationObject>();
                    // Each element under response.data.equityData goes through
                    // ConvertJSONNodeToEquityPageData and is added in server order.
                    var node = JSON.Parse(p_eventArgs.Response.dataAsString);
                    var nodeEquityData = node["response"]["data"]["equityData"];
                    for (var i = 0; i < nodeEquityData.Count; ++i)
                    {
                        listSecurityPageData.Add(ConvertJSONNodeToEquityPageData(nodeEquityData[i]));
                    }
                }
                p_callbackFinish?.Invoke(null, new OnSaveSecurityFinishEventArgs(p_eventArgs.Error, listSecurityPageData));
            });
        }

        #region Custom serialization methods

        /// <summary>
        /// Copies the identifiers and the colour string as text and reads the five numeric figures
        /// with AsFloat, so a missing or non-numeric field gives 0 instead of throwing.
        /// </summary>
        private EquityRatioPaginationObject ConvertJSONNodeToEquityRatioPageData(JSONNode p_node)
        {
            EquityRatioPaginationObject data = new EquityRatioPaginationObject();
            data.cusip = p_node["cusip"];
            data.sector = p_node["sector"];
            data.symbol = p_node["symbol"];
            data.companyName = p_node["companyName"];
            // The JSON key securityColor is stored in the field securityColorHex.
            data.securityColorHex = p_node["securityColor"];

            data.slope = p_node["slope"].AsFloat;
            data.correlation = p_node["correlation"].AsFloat;
            data.accrual = p_node["accrual"].AsFloat;
            data.bookToMarket = p_node["bookToMarket"].AsFloat;
            data.earningsToPrice = p_node["earningsToPrice"].AsFloat;

            return data;
        }

        #endregion
    }
}
