/*
 * Posts one transaction for a security in a portfolio and turns the server's reply into a single
 * result object. On success it builds the transaction's page data, including a one-entry per-date
 * record at the transaction date, and collects modify data for this portfolio and its parent
 * portfolios. On a forbidden reply it maps the server's reason text to AddTransactionErrorType.
 * When the editor field simulateMarketOpen is true, the handler reports a market-open error.
 */
using Beltato.Backend.Request;
using BestHTTP;
using System;
using System.Linq;
using System.Collections.Generic;
using SimpleJSON;
using Albeza;
using static Beltato.Backend.Connector.PortfolioTransactionConnector;


namespace Beltato.Backend.Connector
{
    public class OnAddTransactionFinishEventArgs : OnConnectFinishEventArgs
    {
        /// <summary>
        /// Reasons a transaction add can be refused. NONE goes with every outcome that is not a
        /// mapped forbidden reply or the simulation, including other request errors.
        /// </summary>
        public enum AddTransactionErrorType
        {
            NONE,
            ERROR_MARKET_OPEN,
            DATE_MISMATCH,
            TRANSACTION_GREATER_THAN_TAXLOTS_VALUE,
            TRANSACTION_DIRECTION_MISMATCH,
            TAXLOT_ALREADY_ADDED
        }

        /// <summary>
        /// Carries the mapped refusal reason; it is NONE unless a forbidden reply or the
        /// market-open simulation supplied one.
        /// </summary>
        public AddTransactionErrorType _addTransactionErrorType;
        public OnAddTransactionFinishEventArgs(Request.RequestErrorType p_requestError, AddTransactionErrorType p_transactionErrorType, TransactionPaginationObject p_transactionPageData, List<PortfolioModifyPaginationObject> p_listPortfolioModifyPageData) : base(p_requestError)
        {
            _addTransactionErrorType = p_transactionErrorType;
            TransactionPageData = p_transactionPageData;
            ListPortfolioModifyPageData = p_listPortfolioModifyPageData;
        }

        public TransactionPaginationObject TransactionPageData { get; private set; }
        public List<PortfolioModifyPaginationObject> ListPortfolioModifyPageData { get; private set; }
    }

    public class PortfolioTransactionConnector : CompeteConnector
    {
        /// <summary>
        /// Body for Add: enums are sent by their member names, the value as decimal text and the
        /// date through FORMAT_DATE.
        /// </summary>
        internal struct AddParams
        {
            public string portfolioID;
            public string securityType;
            public string cusip;
            public string transactionType;
            public string transactionValue;
            public string date;
        }

        public PortfolioTransactionConnector()
        {
            _urlEndpoint = "transaction";
        }

        /// <param name="p_stepInPeriod">Used to create additional perf data (used by proforma)</param>
        public void Add(string p_portfolioID, Security.SecurityType p_securityType, string p_cusip, int p_stepInPeriod, TransactionType p_transactionType, int p_transactionValue, DateTime p_transactionDate, EventHandler<OnAddTransactionFinishEventArgs> p_callbackFinish)
        {
            // p_stepInPeriod is not sent to the server; it is only stored on the per-date record
            // built from the reply.
            AddParams param = new AddParams
            {
                portfolioID = p_portfolioID,
                cusip = p_cusip,
                securityType = p_securityType.ToString(),
                transactionType = p_transactionType.ToString(),
                transactionValue = p_transactionValue.ToString(),
                date = p_transactionDate.ToString(FORMAT_DATE)
            };

            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 0, $"{GetBaseURL()}/add", param, (p_source, p_eventArgs) =>
            {
                // transactionPageData starts as an empty object and reaches the callback on every
                // path, even when nothing is filled in; the modify list stays null unless the
                // request succeeded.
                TransactionPaginationObject transactionPageData = new TransactionPaginationObject();
                List<PortfolioModifyPaginationObject> listPortfolioModifyPageData = null;

                // When the editor field simulateMarketOpen reads true, the callback receives
                // FORBIDDEN_ERROR with ERROR_MARKET_OPEN and the still-empty page data.
                EditorDataManager.GetField<bool>("simulateMarketOpen", (bool p_value) =>
                {
                    // Check if the editor var is set to true, to simulate the market to be open
                    if (p_value)
                    {
                        p_callbackFinish?.Invoke(null, new OnAddTransactionFinishEventArgs(Request.RequestErrorType.FORBIDDEN_ERROR, OnAddTransactionFinishEventArgs.AddTransactionErrorType.ERROR_MARKET_OPEN, transactionPageData, listPortfolioModifyPageData));
                        return;
                    }
                });

                if (p_eventArgs.Error == Request.RequestErrorType.NONE)
                {
                    listPortfolioModifyPageData = new List<PortfolioModifyPaginationObject>();
                    // The success payload sits under response.data, and a NONE error is taken to
                    // mean the body is present.
                    var nodeData = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                    if (nodeData != null)
                    {
                        // Only the exact state text POSITION_OPEN marks the position open; any
                        // other value, or none, means closed.
                        transactionPageData.isPositionOpen = nodeData["state"].Value == "POSITION_OPEN";
                        // DateTime.Parse uses the current culture and throws FormatException when
                        // the text is not a recognisable date.
                        transactionPageData.transactionDate = DateTime.Parse(nodeData["transactionDate"]);
                        
                        // Each optional section is converted only when its key is present in the
                        // data object.
                        if (nodeData.Keys.Contains("positionData"))
                        {
                            transactionPageData.positionPageData = ConvertJSONNodeToPositionPageData(nodeData["positionData"]);

                            // Seeds the position's per-date history with one entry keyed by the
                            // transaction date. Book value, risk and total gain start at 0, return
                            // and unrealized gain come from the converted position, and isClosed
                            // is the inverse of isPositionOpen. Example: a POSITION_OPEN reply
                            // gives one entry at that date with isClosed false and stepInPeriod
                            // equal to the argument.
                            transactionPageData.positionPageData.dictDataPerDate = new Dictionary<DateTime, PositionPaginationObject.PerDateData>();
                            PositionPaginationObject.PerDateData t_perDatedata = new PositionPaginationObject.PerDateData();
                            t_perDatedata.asOfDate = transactionPageData.transactionDate;
                            t_perDatedata.bookValue = 0;
                            t_perDatedata.cumulativeReturn = transactionPageData.positionPageData.cumulativeReturn;
                            t_perDatedata.cumulativeRisk = 0;
                            t_perDatedata.cumulativeTotalGain = 0;
                            t_perDatedata.unrealizedGain = transactionPageData.positionPageData.unrealizedGain;
                            t_perDatedata.positionType = transactionPageData.positionPageData.inceptionPositionType;
                            t_perDatedata.isClosed = !transactionPageData.isPositionOpen;
                            t_perDatedata.stepInPeriod = p_stepInPeriod;
                            // Dictionary.Add throws on a duplicate key, but this dictionary is new
                            // and holds only this entry.
                            transactionPageData.positionPageData.dictDataPerDate.Add(t_perDatedata.asOfDate, t_perDatedata);
                        }
                        // This portfolio's modify data, when present, goes first in the list,
                        // followed by each parent portfolio in server order.
                        if (nodeData.Keys.Contains("thisPortfolioData"))
                        {
                            listPortfolioModifyPageData.Add(ConvertJSONNodeToPortfolioModifyPageData(nodeData["thisPortfolioData"]));
                        }
                        if (nodeData.Keys.Contains("parentPortfoliosData"))
                        {
                            var nodeParentPortfoliosData = nodeData["parentPortfoliosData"];
                            for (var i = 0; i < nodeParentPortfoliosData.Count; ++i)
                            {
                                listPortfolioModifyPageData.Add(ConvertJSONNodeToPortfolioModifyPageData(nodeParentPortfoliosData[i]));
                            }
                        }
                    }
                }
                else if (p_eventArgs.Error == Request.RequestErrorType.FORBIDDEN_ERROR && p_eventArgs.Response != null)
                {
                    // A forbidden reply with a body carries its reason as a plain string under
                    // response.data. Each known reason maps to one AddTransactionErrorType and
                    // returns before the final callback.
                    switch(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"].Value)
                    {
                        // Only a date mismatch is reported with RequestErrorType.ERROR; every
                        // other reason keeps FORBIDDEN_ERROR.
                        case "PORTFOLIO_DATE_MISMATCH":
                            {
                                p_callbackFinish?.Invoke(null, new OnAddTransactionFinishEventArgs(Request.RequestErrorType.ERROR, OnAddTransactionFinishEventArgs.AddTransactionErrorType.DATE_MISMATCH, transactionPageData, listPortfolioModifyPageData));
                            }
                            return;
                        case "MARKET_IS_OPEN":
                            {
                                p_callbackFinish?.Invoke(null, new OnAddTransactionFinishEventArgs(Request.RequestErrorType.FORBIDDEN_ERROR, OnAddTransactionFinishEventArgs.AddTransactionErrorType.ERROR_MARKET_OPEN, transactionPageData, listPortfolioModifyPageData));
                            }
                            return;
                        case "TRANSACTION_DIRECTION_MISMATCH":
                            {
                                p_callbackFinish?.Invoke(null, new OnAddTransactionFinishEventArgs(Request.RequestErrorType.FORBIDDEN_ERROR, OnAddTransactionFinishEventArgs.AddTransactionErrorType.TRANSACTION_DIRECTION_MISMATCH, transactionPageData, listPortfolioModifyPageData));
                            }
                            return;
                        case "TAXLOT_ALREADY_ADDED":
                            {
                                p_callbackFinish?.Invoke(null, new OnAddTransactionFinishEventArgs(Request.RequestErrorType.FORBIDDEN_ERROR, OnAddTransactionFinishEventArgs.AddTransactionErrorType.TAXLOT_ALREADY_ADDED, transactionPageData, listPortfolioModifyPageData));
                            }
                            return;
                        case "TRANSACTION_GREATER_THAN_TAXLOTS_VALUE":
                            {
                                p_callbackFinish?.Invoke(null, new OnAddTransactionFinishEventArgs(Request.RequestErrorType.FORBIDDEN_ERROR, OnAddTransactionFinishEventArgs.AddTransactionErrorType.TRANSACTION_GREATER_THAN_TAXLOTS_VALUE, transactionPageData, listPortfolioModifyPageData));
                            }
                            return;
                        // Any unrecognised reason text, including an empty one, is reported as
                        // ERROR_MARKET_OPEN.
                        default:
                            {
                                p_callbackFinish?.Invoke(null, new OnAddTransactionFinishEventArgs(Request.RequestErrorType.FORBIDDEN_ERROR, OnAddTransactionFinishEventArgs.AddTransactionErrorType.ERROR_MARKET_OPEN, transactionPageData, listPortfolioModifyPageData));
                            }
                            return;
                    }
                }
                
                // Reached on success, on any error other than FORBIDDEN_ERROR, and on
                // FORBIDDEN_ERROR without a response; the request error passes through with
                // AddTransactionErrorType NONE.
                p_callbackFinish?.Invoke(null, new OnAddTransactionFinishEventArgs(p_eventArgs.Error, OnAddTransactionFinishEventArgs.AddTransactionErrorType.NONE, transactionPageData, listPortfolioModifyPageData));
            });
        }
    }
}
