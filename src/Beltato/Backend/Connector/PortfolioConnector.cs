/*
 * Sends portfolio requests to server paths under the connector's base URL and turns the JSON
 * replies into pagination objects that are handed back through callbacks. Each public method packs
 * its arguments into a small params struct of strings, with dates in FORMAT_DATE and numbers and
 * enums as text. It then starts the request with StartRequest and, in the completion lambda, reads
 * response.data as the result only when Error is NONE; otherwise it reports an error with no data.
 * The private converters walk the JSON keys. ConvertJSONNodeToPageRequestData is shared by
 * Paginate, Preview and the compete-entrance converter, and ConvertJSONNodeToPortfolioPageData
 * calls itself for child portfolios. Every callback is invoked with null as its sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beltato.Backend.Request;
using BestHTTP;
using SimpleJSON;
using UnityEngine;
using Albeza;

namespace Beltato.Backend.Connector
{
	/// <summary>
	/// Simulation or portfolio
    /// </summary>
    public class PortfolioConnector : CompeteConnector
	{
        /// <summary>
        /// Stores "portfolio" in the inherited _urlEndpoint after the base constructor has run;
        /// each request below appends a fixed path such as "/close" or "/add" to GetBaseURL().
        /// </summary>
        public PortfolioConnector() : base()
        {
            _urlEndpoint = "portfolio";
        }
        #region Request
        /// <summary>
        /// Asks the server to run calculateRecursion for one portfolio on one date. The reply body
        /// is never read, so the callback only learns whether the request failed.
        /// </summary>
        public void CalculateRecursion(string p_portfolioID, DateTime p_date, EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            // The date is sent as text in FORMAT_DATE, the same format every request in this class
            // uses for dates.
            var data = new CalculateRecursionParams()
            {
                portfolioID = p_portfolioID,
                date = p_date.ToString(FORMAT_DATE)
            };

            // POST with process type USER_GET and tag 0; the lambda runs when the request
            // finishes.
            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 0, GetBaseURL() + "/calculateRecursion", data,
                (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    // Only the request error is forwarded; the sender is null here, as in every
                    // callback this class invokes.
                    p_callbackFinish?.Invoke(null, new OnConnectFinishEventArgs(p_eventArgs.Error));
                }
            );
        }

        /// <summary>
        /// Request portfolio close
        /// </summary>
        /// <param name="p_portfolioID"></param>
        /// <param name="p_date"></param>
        /// <param name="p_callbackFinish"></param>
        public void Close(string p_portfolioID, DateTime p_date, EventHandler<OnCloseFinishEventArgs> p_callbackFinish)
        {
            // Body for the close request: the portfolio ID and the close date in FORMAT_DATE.
            var data = new CloseParams()
            {
                portfolioID = p_portfolioID,
                date = p_date.ToString(FORMAT_DATE)
            };

            // Sent as PUT. The completion lambda pairs the request error with a
            // CloseTransactionErrorType, so callers can tell a market-open or date-mismatch
            // refusal apart from other outcomes.
            StartRequest(HTTPMethods.Put, RequestProcessType.USER_GET, 0, GetBaseURL() + "/close", data, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                // Stays null unless Error is NONE, so every error path hands the callback null
                // data.
                List<PortfolioModifyPaginationObject> result = null;
                // Reads the editor field simulateMarketOpen through a delegate. When that delegate
                // receives true, it reports ERROR with ERROR_MARKET_OPEN and no data, separately
                // from the handling of the server reply below.
                EditorDataManager.GetField<bool>("simulateMarketOpen", delegate(bool p_value)
                {
                    if (p_value == true)
                    {
                        p_callbackFinish?.Invoke(null, new OnCloseFinishEventArgs(RequestErrorType.ERROR, OnCloseFinishEventArgs.CloseTransactionErrorType.ERROR_MARKET_OPEN, null));
                    }
                 });
                // On success, the modified portfolios come from response.data and are parsed the
                // same way as in Modify.
                if (p_eventArgs.Error == RequestErrorType.NONE)
                {
                    result = ConvertModifyResponseToListPortfolioModifyPageData(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                }
                else if (p_eventArgs.Error == RequestErrorType.FORBIDDEN_ERROR)
                {
                    // A forbidden reply counts as market-open only when a body exists and its
                    // response.error_code is "403". The Response null check comes first because
                    // the parse needs dataAsString. Any other forbidden reply falls through to the
                    // final invoke with CloseTransactionErrorType.NONE.
                    if (p_eventArgs.Response != null && JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["error_code"].Value == "403")
                    {
                        p_callbackFinish?.Invoke(null, new OnCloseFinishEventArgs(RequestErrorType.FORBIDDEN_ERROR, OnCloseFinishEventArgs.CloseTransactionErrorType.ERROR_MARKET_OPEN, null));
                        return;
                    }
                }
                else if (p_eventArgs.Error == RequestErrorType.ERROR)
                {
                    // A generic error is refined only when response.data is exactly
                    // "PORTFOLIO_DATE_MISMATCH". The early return keeps the final invoke below
                    // from reporting the same failure again.
                    if (p_eventArgs.Response != null && JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"].Value == "PORTFOLIO_DATE_MISMATCH")
                    {
                        p_callbackFinish?.Invoke(null, new OnCloseFinishEventArgs(RequestErrorType.ERROR, OnCloseFinishEventArgs.CloseTransactionErrorType.PORTFOLIO_DATE_MISMATCH, null));
                        return;
                    }
                }
                // Reached on success and on every error not matched above. The subtype is NONE,
                // and result is null unless Error was NONE.
                p_callbackFinish?.Invoke(null, new OnCloseFinishEventArgs(p_eventArgs.Error, OnCloseFinishEventArgs.CloseTransactionErrorType.NONE, result));
            }
            );
        }
        
        /// <summary>
        /// Request new portfolio
        /// </summary>
        /// <param name="p_userEmail"></param>
        /// <param name="p_portfolioType"></param>
        /// <param name="p_initialCash"></param>
        /// <param name="p_strategyType"></param>
        /// <param name="p_creationDate"></param>
        /// <param name="p_callbackFinish"></param>
        public void Create(string p_userEmail, PortfolioType p_portfolioType, int p_initialCash, StrategyType p_strategyType, DateTime p_creationDate, EventHandler<OnCreateFinishEventArgs> p_callbackFinish)
        {
            // Body for /add. STRATEGY_SUB is sent as "SUBPORTFOLIO", the same text
            // ConvertJSONNodeToPortfolioPageData maps back to STRATEGY_SUB; any other type goes by
            // its enum name, e.g. MASTER as "MASTER". The initial cash is sent as decimal text and
            // the inception date in FORMAT_DATE.
            var data = new CreateParams()
            {
                email = p_userEmail,
                type = p_portfolioType==PortfolioType.STRATEGY_SUB?"SUBPORTFOLIO":p_portfolioType.ToString(),
                initialCash = p_initialCash.ToString(),
                strategy = p_strategyType.ToString(),
                inceptionDate = p_creationDate.ToString(FORMAT_DATE)
            };

            // POST. The completion lambda returns the new portfolio ID on success and ERROR with a
            // null ID otherwise.
            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 0, GetBaseURL() + "/add", data, 
                (object p_sender, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    bool hasError = p_eventArgs.Error != RequestErrorType.NONE;
                    // Stays empty on failure; the error path below passes null rather than this
                    // value.
                    string portfolioID = string.Empty;
                    if (hasError == false)
                    {
                        // The server answers with a sentence in response.data. Removing "Portfolio
                        // " and " created" leaves the ID, e.g. "Portfolio 42 created" becomes
                        // "42".
                        portfolioID = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"].Value;
                        portfolioID = portfolioID.Replace("Portfolio ", "");
                        portfolioID = portfolioID.Replace(" created", "");
                        // The return keeps the error branch below from running after a success.
                        p_callbackFinish?.Invoke(null, new OnCreateFinishEventArgs(p_eventArgs.Error, portfolioID));
                        return;
                    }
                    // Always true at this point, since the success path has already returned.
                    if (hasError == true)
                    {
                        // Switches on response.data as an error reason when a body exists; with no
                        // body it switches on an empty string, which lands in default. Each branch
                        // reports ERROR with a null ID, so the callback sees ERROR even when
                        // p_eventArgs.Error held another failure value.
                        switch (p_eventArgs.Response != null ? JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"].Value : string.Empty)
                        {
                            case "PORTFOLIO_DATE_MISMATCH":
                                p_callbackFinish?.Invoke(null, new OnCreateFinishEventArgs(RequestErrorType.ERROR, null));
                                break;
                            case "MARKET_IS_OPEN":
                                p_callbackFinish?.Invoke(null, new OnCreateFinishEventArgs(RequestErrorType.ERROR, null));
                                break;
                            default:
                                p_callbackFinish?.Invoke(null, new OnCreateFinishEventArgs(RequestErrorType.ERROR, null));
                                break;
                        }
                    }
                }
            );
        }
        /// <summary>
        /// Request go into compete
        /// </summary>
        /// <param name="p_userEmail"></param>
        /// <param name="p_asOfDate"></param>
        /// <param name="p_daysPerPage"></param>
        /// <param name="p_callbackFinish"></param>
        public void Enter(string p_userEmail, DateTime p_asOfDate, int p_daysPerPage, EventHandler<OnEnterFinishEventArgs> p_callbackFinish)
        {
            // Body for /competeEntrance: the user email, the as-of date in FORMAT_DATE and the
            // page size as text.
            var data = new EnterParams()
            {
                email = p_userEmail,
                asOfDate = p_asOfDate.ToString(FORMAT_DATE),
                daysPerPage = p_daysPerPage.ToString()
            };

            // POST with process type USER_GET and tag 0.
            StartRequest(HTTPMethods.Post, RequestProcessType.USER_GET, 0, GetBaseURL() + "/competeEntrance", data, 
                (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    // Stays null on any error, so callers must check the error before using the
                    // entrance data.
                    CompeteEntrancePaginationObject result = null;
                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        // The reply's data node holds trade dates, default equities and a first
                        // pagination block, which are split out by
                        // ConvertJSONNodeToCompeteEntranceData.
                        result = ConvertJSONNodeToCompeteEntranceData(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                    }

                    p_callbackFinish?.Invoke(null, new OnEnterFinishEventArgs(p_eventArgs.Error, result));
                }
            );
        }
        /// <summary>
        /// Request portfolio setting modification
        /// </summary>
        /// <param name="p_portfolioID"></param>
        /// <param name="p_initialCash"></param>
        /// <param name="p_date"></param>
        /// <param name="p_startPeriodDate"></param>
        /// <param name="p_endPeriodDate"></param>
        /// <param name="p_datesPerPage"></param>
        /// <param name="p_analysisFrequencyType"></param>
        /// <param name="p_callbackFinish"></param>
        public void Modify(string p_portfolioID, int p_initialCash, DateTime p_date, DateTime p_startPeriodDate, DateTime p_endPeriodDate, int p_datesPerPage, AnalysisFrequencyType p_analysisFrequencyType, EventHandler<OnModifyFinishEventArgs> p_callbackFinish)
        {
            // Body for /modify. The frequency is sent as the AnalysisFrequencyType name in lower
            // case, the cash and page size as decimal text, and the three dates in FORMAT_DATE.
            var data = new ModifyPortfolioDataParams()
            {
                portfolioID = p_portfolioID,
                initialCash = p_initialCash.ToString(),
                date = p_date.ToString(FORMAT_DATE),
                startDate = p_startPeriodDate.ToString(FORMAT_DATE),
                endDate = p_endPeriodDate.ToString(FORMAT_DATE),
                daysPerPage = p_datesPerPage.ToString(),
                frequency = p_analysisFrequencyType.ToString().ToLower()
            };

            // PUT with process type USER_GET and tag 0.
            StartRequest(HTTPMethods.Put, RequestProcessType.USER_GET, 0, GetBaseURL() + "/modify", data, 
                (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    List<PortfolioModifyPaginationObject> result = null;
                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        // One PortfolioModifyPaginationObject is built for this portfolio and for
                        // each parent and child entry in the reply.
                        result = ConvertModifyResponseToListPortfolioModifyPageData(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                    }
                    // The callback gets the request error as is, with a null list on failure.
                    p_callbackFinish?.Invoke(null, new OnModifyFinishEventArgs(p_eventArgs.Error, result));
                }
            );
        }
        /// <summary>
        /// Request paginated porfolio data
        /// </summary>
        /// <param name="p_process"></param>
        /// <param name="p_tag"></param>
        /// <param name="p_portfolioID"></param>
        /// <param name="p_periodStartDate"></param>
        /// <param name="p_periodEndDate"></param>
        /// <param name="p_datesPerPage"></param>
        /// <param name="p_page"></param>
        /// <param name="p_analysisFrequency"></param>
        /// <param name="p_callbackFinish"></param>
        public void Paginate(RequestProcessType p_process, TagType p_tag, string p_portfolioID, DateTime p_periodStartDate, DateTime p_periodEndDate, int p_datesPerPage, int p_page, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnPaginateFinishEventArgs> p_callbackFinish)
        {
            // Typed as object because either of two params structs is chosen below, and both go to
            // the same StartRequest call.
            object dataToSend = null;
            // An ID containing "@" is treated as a user email and sent in the email field instead
            // of portfolioID. Both bodies carry the same end date, start date, page size, page
            // index and lower-case frequency.
            if (p_portfolioID.Contains("@"))
            {
                dataToSend = new PaginatedDataWithEmailParams()
                {
                    endDate = p_periodEndDate.ToString(FORMAT_DATE),
                    daysPerPage = p_datesPerPage.ToString(),
                    page = p_page.ToString(),
                    email = p_portfolioID,
                    startDate = p_periodStartDate.ToString(FORMAT_DATE),
                    frequency = p_analysisFrequency.ToString().ToLower()
                };
            }
            else
            {
                dataToSend = new PaginatedDataParams()
                {
                    endDate = p_periodEndDate.ToString(FORMAT_DATE),
                    daysPerPage = p_datesPerPage.ToString(),
                    page = p_page.ToString(),
                    portfolioID = p_portfolioID,
                    startDate = p_periodStartDate.ToString(FORMAT_DATE),
                    frequency = p_analysisFrequency.ToString().ToLower()
                };
            }
            // Unlike the other requests, the caller picks the process type and the tag, and the
            // tag is passed on as its int value.
            StartRequest(HTTPMethods.Post, p_process, (int)p_tag, GetBaseURL() + "/paginatedData", dataToSend,
            (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                CompetePaginationObject result = null;
                if (p_eventArgs.Error == RequestErrorType.NONE)
                {
                    // A successful reply is parsed by ConvertJSONNodeToPageRequestData; on failure
                    // the callback gets null data.
                    result = ConvertJSONNodeToPageRequestData(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                }
                p_callbackFinish?.Invoke(null, new OnPaginateFinishEventArgs(p_eventArgs.Error, result));
            }
            );
        }
        /// <summary>
        /// Request paginated portfolio data
        /// </summary>
        /// <param name="p_process"></param>
        /// <param name="p_tag"></param>
        /// <param name="p_portfolioID"></param>
        /// <param name="p_periodEndDate"></param>
        /// <param name="p_datesPerPage"></param>
        /// <param name="p_page"></param>
        /// <param name="p_analysisFrequency"></param>
        /// <param name="p_callbackFinish"></param>
        public void Paginate(RequestProcessType p_process, TagType p_tag, string p_portfolioID, DateTime p_periodEndDate, int p_datesPerPage, int p_page, AnalysisFrequencyType p_analysisFrequency, EventHandler<OnPaginateFinishEventArgs> p_callbackFinish)
        {
            // Same request as the overload above, except that the body leaves out the start date.
            object dataToSend = null;
            // The "@" test again selects the email form of the body.
            if (p_portfolioID.Contains("@"))
            {
                dataToSend = new PaginatedDataWithEmailWithoutStartDateParams()
                {
                    endDate = p_periodEndDate.ToString(FORMAT_DATE),
                    daysPerPage = p_datesPerPage.ToString(),
                    page = p_page.ToString(),
                    email = p_portfolioID,
                    frequency = p_analysisFrequency.ToString().ToLower()
                };
            }
            else
            {
                dataToSend = new PaginatedDataWithoutStartDateParams()
                {
                    endDate = p_periodEndDate.ToString(FORMAT_DATE),
                    daysPerPage = p_datesPerPage.ToString(),
                    page = p_page.ToString(),
                    portfolioID = p_portfolioID,
                    frequency = p_analysisFrequency.ToString().ToLower()
                };
            }
            // Same endpoint, process-type and tag handling, and parsing as the overload that takes
            // a start date.
            StartRequest(HTTPMethods.Post, p_process, (int)p_tag, GetBaseURL() + "/paginatedData", dataToSend,
            (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                CompetePaginationObject result = null;
                if (p_eventArgs.Error == RequestErrorType.NONE)
                {
                    // Parsed on success only; null data is passed with any error.
                    result = ConvertJSONNodeToPageRequestData(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                }
                p_callbackFinish?.Invoke(null, new OnPaginateFinishEventArgs(p_eventArgs.Error, result));
            }
            );
        }
        /// <summary>
        /// Request portfolio preview
        /// </summary>
        /// <param name="p_userEmail"></param>
        /// <param name="p_strategyType"></param>
        /// <param name="p_creationDate"></param>
        /// <param name="p_callbackFinish"></param>
        public void Preview(string p_userEmail, StrategyType p_strategyType, DateTime p_creationDate, EventHandler<OnPaginateFinishEventArgs> p_callbackFinish)
        {
            // Body for /preview: the user email, the strategy enum name and the inception date in
            // FORMAT_DATE.
            var data = new PreviewParams()
            {
                email = p_userEmail,
                strategy = p_strategyType.ToString(),
                inceptionDate = p_creationDate.ToString(FORMAT_DATE)
            };

            // Uses process type REQUIRED rather than USER_GET. A successful reply has the same
            // pagination layout as /paginatedData and is parsed by the same converter.
            StartRequest(HTTPMethods.Post, RequestProcessType.REQUIRED, 0, GetBaseURL() + "/preview", data, (object p_source, OnRequestFinishEventArgs p_eventArgs) =>
            {
                CompetePaginationObject result = null;
                if (p_eventArgs.Error == RequestErrorType.NONE)
                {
                    result = ConvertJSONNodeToPageRequestData(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                }
                // The callback type is the same one Paginate uses, so preview results can be
                // handled by the same code as paginated pages.
                p_callbackFinish?.Invoke(null, new OnPaginateFinishEventArgs(p_eventArgs.Error, result));
            }
            );
        }
        /// <summary>
        /// Request portfolio reset
        /// </summary>
        /// <param name="p_userEmail"></param>
        /// <param name="p_callbackFinish"></param>
        public void Reset(string p_userEmail, EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            // The only field sent is the user email.
            var data = new ResetMasterParams()
            {
                email = p_userEmail
            };

            // PUT to portfolioMasterReset. As in CalculateRecursion, the reply body is ignored.
            StartRequest(HTTPMethods.Put, RequestProcessType.USER_GET, 0, GetBaseURL() + "/portfolioMasterReset", data,
                (object p_sender, OnRequestFinishEventArgs p_eventArgs) =>
                {
                    // Only the request error reaches the callback.
                    p_callbackFinish?.Invoke(null, new OnConnectFinishEventArgs(p_eventArgs.Error));
                }
            );
        }
        #endregion
        #region JSON conversion
        /// <summary>
        /// Fills a CompeteEntrancePaginationObject by walking the top-level keys of the entrance
        /// reply. Unknown keys are skipped, and a field whose key is absent is not set here.
        /// </summary>
        private CompeteEntrancePaginationObject ConvertJSONNodeToCompeteEntranceData(JSONNode p_node)
        {
            CompeteEntrancePaginationObject result = new CompeteEntrancePaginationObject();

            foreach (string key in p_node.Keys)
            {
                switch (key)
                {
                    case "TradeDates":
                        // The Daily and Weekly date lists are read by
                        // ConvertJSONNodeToTradeDatesPageData.
                        result.tradeDates = ConvertJSONNodeToTradeDatesPageData(p_node[key]);
                        break;
                    case "EquitiesDefaultData":
                        // A fresh list is made for this key, and each array element becomes a
                        // PredefinedSecurityPaginationObject through
                        // ConvertJSONNodeToEquityPageData.
                        result.listDefaultEquities = new List<PredefinedSecurityPaginationObject>();
                        for (int i = 0; i < p_node[key].Count; i++)
                        {
                            result.listDefaultEquities.Add(ConvertJSONNodeToEquityPageData(p_node[key][i]));
                        }
                        break;
                    case "PaginationData":
                        // This embedded block has the same layout as a /paginatedData reply.
                        result.pageRequestData = ConvertJSONNodeToPageRequestData(p_node[key]);
                        break;
                }
            }
            return result;
        }
        /// <summary>
        /// Converts a pagination block into a CompetePaginationObject by dispatching on each key
        /// present; keys not listed are ignored.
        /// </summary>
        private CompetePaginationObject ConvertJSONNodeToPageRequestData(JSONNode p_node)
        {
            CompetePaginationObject result = new CompetePaginationObject();
            // Created before the loop, so this list is never null, even when no portfolio keys
            // arrive. The other lists below are created only when their key is present.
            result.listPortfolioPageData = new List<PortfolioPaginationObject>();
            // JSON key order decides list order. For example, with thisPortfolioData before
            // childPortfoliosData holding two items, listPortfolioPageData ends up with three
            // entries, this portfolio first.
            foreach (string key in p_node.Keys)
            {
                switch (key)
                {
                    case "totalPages":
                        // The page index and total page count come back as numbers and are read
                        // with AsInt.
                        result.totalPages = p_node[key].AsInt;
                        break;
                    case "page":
                        result.pageIndex = p_node[key].AsInt;
                        break;
                    case "pageStartDate":
                        // DateTime.Parse throws FormatException on text it cannot read, which ends
                        // the whole conversion with an exception.
                        result.startPageRangeDate = DateTime.Parse(p_node[key]);
                        break;
                    case "pageEndDate":
                        result.endPageRangeDate = DateTime.Parse(p_node[key]);
                        break;
                    case "pageInitialStep":
                        // The page's first and last step are read alongside its start and end
                        // dates.
                        result.startPageRangeStep = p_node[key].AsInt;
                        break;
                    case "pageFinalStep":
                        result.endPageRangeStep = p_node[key].AsInt;
                        break;
                    case "startPeriodDate":
                        result.startPeriodDate = DateTime.Parse(p_node[key]);
                        break;
                    case "endPeriodDate":
                        result.endPeriodDate = DateTime.Parse(p_node[key]);
                        break;
                    case "calculated":
                        // AsBool turns the calculated flag into a bool.
                        result.calculated = p_node[key].AsBool;
                        break;
                    case "thisPortfolioData":
                        // This portfolio, its parents and its children all go into one flat list.
                        // Each entry's own portfolioType and parentPortfolioID are what tell them
                        // apart.
                        result.listPortfolioPageData.Add(ConvertJSONNodeToPortfolioPageData(p_node[key]));
                        break;
                    case "parentPortfoliosData":
                    // Both arrays share one loop, and each element is converted on its own.
                    case "childPortfoliosData":
                        for (int i = 0; i < p_node[key].Count; i++)
                        {
                            result.listPortfolioPageData.Add(ConvertJSONNodeToPortfolioPageData(p_node[key][i]));
                        }
                        break;
                    case "compositeIndexData":
                        // The list is recreated whenever this key is met, with one entry per array
                        // element.
                        result.listCompositeIndexPageData = new List<CompositeIndexPaginationObject>();
                        for (int i = 0; i < p_node[key].Count; i++)
                        {
                            result.listCompositeIndexPageData.Add(ConvertJSONNodeToCompositeIndexPageData(p_node[key][i]));
                        }
                        break;
                    case "equityData":
                        // Equities go through the same converter used for the entrance reply's
                        // default equities.
                        result.listSecurityPageData = new List<PredefinedSecurityPaginationObject>();
                        for (int i = 0; i < p_node[key].Count; i++)
                        {
                            result.listSecurityPageData.Add(ConvertJSONNodeToEquityPageData(p_node[key][i]));
                        }
                        break;
                    case "equityPairData":
                        // Each element of the equity pair array is converted by
                        // ConvertJSONNodeToEquityPairPageData.
                        result.listEquityPairPageData = new List<EquityPairPaginationObject>();
                        for (int i = 0; i < p_node[key].Count; i++)
                        {
                            result.listEquityPairPageData.Add(ConvertJSONNodeToEquityPairPageData(p_node[key][i]));
                        }
                        break;
                    case "securityGroupData":
                        // Each element of the security group array is converted by
                        // ConvertJSONNodeToSecurityGroupPageData.
                        result.listSecurityGroupPageData = new List<SecurityGroupPaginationObject>();
                        for (int i = 0; i < p_node[key].Count; i++)
                        {
                            result.listSecurityGroupPageData.Add(ConvertJSONNodeToSecurityGroupPageData(p_node[key][i]));
                        }
                        break;
                    case "positionData":
                        // Each element of the position array is converted by
                        // ConvertJSONNodeToPositionPageData.
                        result.listPositionPageData = new List<PositionPaginationObject>();
                        for (int i = 0; i < p_node[key].Count; i++)
                        {
                            result.listPositionPageData.Add(ConvertJSONNodeToPositionPageData(p_node[key][i]));
                        }
                        break;
                }

            }
            return result;
        }
        /// <summary>
        /// Builds one PortfolioPaginationObject from a portfolio node. Most optional keys are
        /// checked with Keys.Contains, so absent values leave fields unset, while portfolioID,
        /// parentPortfolioID and portfolioType are read without a check. The method calls itself
        /// for childPortfoliosData, so nested children are converted at every level the JSON
        /// contains.
        /// </summary>
        private PortfolioPaginationObject ConvertJSONNodeToPortfolioPageData(JSONNode p_node)
        {
            PortfolioPaginationObject result = new PortfolioPaginationObject();
            result.portfolioID = p_node["portfolioID"];
            result.parentPortfolioID = p_node["parentPortfolioID"];
            // Defaults to false; only a readable closeDate can set it to true below.
            result.isClosed = false;
            if (p_node.Keys.Contains("investmentStrategy"))
            {
                string invesmentStrategy = p_node["investmentStrategy"];
                // Enum.Parse needs the exact StrategyType member name and throws ArgumentException
                // on any other text.
                result.investmentStrategy = (StrategyType)Enum.Parse(typeof(StrategyType), invesmentStrategy);
            }

            if (p_node.Keys.Contains("tradedFlag"))
            {
                // Any non-zero number means true: 0 gives false, while 1 or 2 give true.
                result.tradedFlag = p_node["tradedFlag"].AsInt==0?false:true;
            }
            if (p_node.Keys.Contains("showAsSub"))
            {
                result.showAsSub = p_node["showAsSub"].AsInt == 0 ? false : true;
            }

            string type = p_node["portfolioType"];
            // The reverse of the mapping in Create. An unknown or missing type leaves
            // portfolioType unassigned here.
            switch (type)
            {
                case "SUBPORTFOLIO":
                    result.portfolioType = PortfolioType.STRATEGY_SUB;
                    break;
                case "MASTER":
                    result.portfolioType = PortfolioType.MASTER;
                    break;
                case "STRATEGY":
                    result.portfolioType = PortfolioType.STRATEGY;
                    break;
            }
            if (p_node.Keys.Contains("closeDate"))
            {
                // TryParse, unlike the Parse calls, tolerates unreadable text, and the flag then
                // stays false. A date equal to DateTime.MinValue also counts as not closed; any
                // other readable date marks the portfolio closed.
                if (DateTime.TryParse(p_node["closeDate"], out var closeDate))
                {
                    result.isClosed = closeDate != DateTime.MinValue;
                }
            }
            if (p_node.Keys.Contains("inceptionDate"))
            {
                result.inceptionDate = DateTime.Parse(p_node["inceptionDate"]);
            }
            if (p_node.Keys.Contains("asOfDate"))
            {
                result.asOfDate = DateTime.Parse(p_node["asOfDate"]);
            }
            if (p_node.Keys.Contains("childPortfolioIDs"))
            {
                result.listChildPortfoliosID = new List<string>();
                // Each array element is added as the ID string of one child portfolio.
                for (int i = 0; i < p_node["childPortfolioIDs"].Count; i++)
                {
                    result.listChildPortfoliosID.Add(p_node["childPortfolioIDs"][i]);
                }
            }
            if (p_node.Keys.Contains("portfoliosAmount"))
            {
                // The value is an array of objects, each of which may hold counts for several
                // strategies. Each of the five known strategy keys adds an entry, and other keys
                // are ignored. Dictionary.Add throws ArgumentException if a strategy appears in
                // two elements, and int.Parse throws on text that is not an integer.
                result.dictPortfoliosAmount = new Dictionary<StrategyType, int>();
                for (int i = 0; i < p_node["portfoliosAmount"].Count; i++)
                {
                    JSONNode temp = p_node["portfoliosAmount"][i];
                    if (temp.Keys.Contains("AD_HOC"))
                    {
                       result.dictPortfoliosAmount.Add(StrategyType.AD_HOC, int.Parse(temp["AD_HOC"]));
                    }
                    if (temp.Keys.Contains("MOMENTUM"))
                    {
                       result.dictPortfoliosAmount.Add(StrategyType.MOMENTUM, int.Parse(temp["MOMENTUM"]));
                    }
                    if (temp.Keys.Contains("PAIRS_TRADING"))
                    {
                       result.dictPortfoliosAmount.Add(StrategyType.PAIRS_TRADING, int.Parse(temp["PAIRS_TRADING"]));
                    }
                    if (temp.Keys.Contains("VALUE_INVESTING"))
                    {
                       result.dictPortfoliosAmount.Add(StrategyType.VALUE_INVESTING, int.Parse(temp["VALUE_INVESTING"]));
                    }
                    if (temp.Keys.Contains("ACCRUAL"))
                    {
                       result.dictPortfoliosAmount.Add(StrategyType.ACCRUAL, int.Parse(temp["ACCRUAL"]));
                    }
                }
            }
            // Analysis and trading dates are read only for STRATEGY_SUB, which is why
            // portfolioType must be assigned above before this check.
            if (result.portfolioType == PortfolioType.STRATEGY_SUB)
            {
                if (p_node.Keys.Contains("analysisStartDate"))
                {
                    result.analysisStartDate = DateTime.Parse(p_node["analysisStartDate"]);
                }
                if (p_node.Keys.Contains("analysisEndDate"))
                {
                    result.analysisEndDate = DateTime.Parse(p_node["analysisEndDate"]);
                }
                if (p_node.Keys.Contains("tradingStartDate"))
                {
                    result.tradingStartDate = DateTime.Parse(p_node["tradingStartDate"]);
                }
                if (p_node.Keys.Contains("tradingEndDate"))
                {
                    result.tradingEndDate = DateTime.Parse(p_node["tradingEndDate"]);
                }
            }
            // Children are converted by this same method, so each child gets its own nested
            // children and per-date data.
            if (p_node.Keys.Contains("childPortfoliosData"))
            {
                result.listChildPortfoliosPageData = new List<PortfolioPaginationObject>();
                for (int i = 0; i < p_node["childPortfoliosData"].Count; i++)
                {
                    JSONNode node = p_node["childPortfoliosData"][i];
                    PortfolioPaginationObject childPage = ConvertJSONNodeToPortfolioPageData(node);
                    result.listChildPortfoliosPageData.Add(childPage);
                }
            }
            // Always created, so callers get an empty dictionary rather than null when perDateData
            // is missing.
            result.dictDataPerDate = new Dictionary<DateTime, PortfolioPaginationObject.PerDateData>();
            if (p_node.Keys.Contains("perDateData"))
            {
                for (int i = 0; i < p_node["perDateData"].Count; i++)
                {
                    JSONNode node = p_node["perDateData"][i];
                    PortfolioPaginationObject.PerDateData dateData = new PortfolioPaginationObject.PerDateData();
                    // Several JSON names differ from the field names: risk goes to cumulativeRisk,
                    // cash to currentCash, and portfolioNumber to subPortfolioNumber.
                    dateData.stepInPeriod = node["stepInPeriod"].AsInt;
                    dateData.cumulativeReturn = node["cumulativeReturn"].AsFloat;
                    dateData.cumulativeRisk = node["risk"].AsFloat;
                    dateData.currentCash = node["cash"].AsFloat;
                    dateData.initialCash = node["initialCash"].AsFloat;
                    dateData.totalGains = node["totalGains"].AsFloat;
                    dateData.realizedGains = node["realizedGains"].AsFloat;
                    dateData.unrealizedGains = node["unrealizedGains"].AsFloat;
                    dateData.bookValue = node["bookValue"].AsFloat;
                    dateData.periodReturn = node["periodReturn"].AsFloat;
                    dateData.marketValue = node["marketValue"].AsFloat;
                    dateData.periodicTotalGains = node["periodicTotalGains"].AsFloat;
                    dateData.sharpeRatio = node["sharpeRatio"].AsFloat;
                    dateData.averagePeriodicReturns = node["averagePeriodicReturns"].AsFloat;
                    dateData.benchmarkReturn = node["benchmarkReturn"].AsFloat;
                    dateData.alpha = node["alpha"].AsFloat;
                    dateData.beta = node["beta"].AsFloat;
                    dateData.subPortfolioNumber = node["portfolioNumber"].AsInt;
                    dateData.totalLong = node["totalLong"].AsFloat;
                    dateData.totalShort = node["totalShort"].AsFloat;
                    dateData.unallocatedCash = node["unallocatedCash"].AsFloat;
                    // Keyed by the parsed date; two entries with the same date make Dictionary.Add
                    // throw ArgumentException.
                    result.dictDataPerDate.Add(DateTime.Parse(node["date"]), dateData);
                }
            }
            return result;
        }
        /// <summary>
        /// Converts one composite index node. Unlike the portfolio converter, it reads perDateData
        /// without a presence check and always creates the dictionary.
        /// </summary>
        private CompositeIndexPaginationObject ConvertJSONNodeToCompositeIndexPageData(JSONNode p_node)
        {
            CompositeIndexPaginationObject result = new CompositeIndexPaginationObject();
            result.code = p_node["code"];
            result.dictDataPerDate = new Dictionary<DateTime, CompositeIndexPaginationObject.PerDateData>();
            for (int i = 0; i < p_node["perDateData"].Count; i++)
            {
                JSONNode node = p_node["perDateData"][i];
                CompositeIndexPaginationObject.PerDateData dateData = new CompositeIndexPaginationObject.PerDateData();
                // The date is parsed twice, once for asOfDate and once as the dictionary key, so
                // both hold the same value.
                dateData.asOfDate = DateTime.Parse(node["date"]);
                dateData.stepInPeriod = node["stepInPeriod"].AsInt;
                dateData.cumulativeReturn = node["cumulativeReturn"].AsFloat;
                // The JSON name risk maps to cumulativeRisk, the same renaming used for
                // portfolios.
                dateData.cumulativeRisk = node["risk"].AsFloat;
                dateData.averagePeriodicReturn = node["averagePeriodicReturn"].AsFloat;
                dateData.gain = node["gain"].AsFloat;
                dateData.sharpeRatio = node["sharpeRatio"].AsFloat;
                // A repeated date makes Dictionary.Add throw ArgumentException.
                result.dictDataPerDate.Add(DateTime.Parse(node["date"]), dateData);
            }
            return result;
        }
        /// <summary>
        /// Reads the Daily and Weekly date arrays. A list stays null when its key is absent, and
        /// each element must be text that DateTime.Parse accepts.
        /// </summary>
        private TradeDatesPaginationObject ConvertJSONNodeToTradeDatesPageData(JSONNode p_node)
        {
            TradeDatesPaginationObject result = new TradeDatesPaginationObject();
            if (p_node.Keys.Contains("Daily"))
            {
                result.listDailyDates = new List<DateTime>();
                for (int i = 0; i < p_node["Daily"].Count; i++)
                {
                    result.listDailyDates.Add(DateTime.Parse(p_node["Daily"][i]));
                }
            }
            if (p_node.Keys.Contains("Weekly"))
            {
                result.listWeeklyDates = new List<DateTime>();
                for (int i = 0; i < p_node["Weekly"].Count; i++)
                {
                    result.listWeeklyDates.Add(DateTime.Parse(p_node["Weekly"][i]));
                }
            }
            return result;
        }
        /// <summary>
        /// Flattens a modify or close reply into a single list, one entry per portfolio, each built
        /// by ConvertJSONNodeToPortfolioModifyPageData. List order follows JSON key order, and a
        /// node without the three keys yields an empty list.
        /// </summary>
        private List<PortfolioModifyPaginationObject> ConvertModifyResponseToListPortfolioModifyPageData(JSONNode p_node)
        {
            List<PortfolioModifyPaginationObject> result = new List<PortfolioModifyPaginationObject>();
            foreach (string key in p_node.Keys)
            {
                switch (key)
                {
                    case "thisPortfolioData":
                        result.Add(ConvertJSONNodeToPortfolioModifyPageData(p_node[key]));
                        break;
                    case "childPortfoliosData":
                    case "parentPortfoliosData":
                        for (int i = 0; i < p_node[key].Count; i++)
                        {
                            result.Add(ConvertJSONNodeToPortfolioModifyPageData(p_node[key][i]));
                        }
                        break;
                }
            }
            return result;
        }
        #endregion
        #region Params
        /// <summary>
        /// Request bodies. Every field is a string because each request method formats its values
        /// before filling them in: dates with FORMAT_DATE, numbers with ToString, and enums by
        /// name. This one is for calculateRecursion.
        /// </summary>
        internal struct CalculateRecursionParams
        {
            public string portfolioID;
            public string date;
        }
        /// <summary>
        /// Body for close; date is the close date.
        /// </summary>
        internal struct CloseParams
        {
            public string portfolioID;
            public string date;
        }
        /// <summary>
        /// type holds "SUBPORTFOLIO" for STRATEGY_SUB and the enum name otherwise.
        /// </summary>
        internal struct CreateParams
        {
            public string email;
            public string type;
            public string initialCash;
            public string strategy;
            public string inceptionDate;
        }
        /// <summary>
        /// daysPerPage is the page size as decimal text.
        /// </summary>
        internal struct EnterParams
        {
            public string email;
            public string asOfDate;
            public string daysPerPage;
        }
        /// <summary>
        /// frequency holds the AnalysisFrequencyType name in lower case.
        /// </summary>
        internal struct ModifyPortfolioDataParams
        {
            public string portfolioID;
            public string initialCash;
            public string date;
            public string startDate;
            public string endDate;
            public string daysPerPage;
            public string frequency;
        }
        /// <summary>
        /// Used by the Paginate overload with a start date when the ID has no "@".
        /// </summary>
        internal struct PaginatedDataParams
        {
            public string endDate;
            public string daysPerPage;
            public string page;
            public string portfolioID;
            public string startDate;
            public string frequency;
        }
        /// <summary>
        /// Used by the same overload when the ID contains "@"; email carries that ID.
        /// </summary>
        internal struct PaginatedDataWithEmailParams
        {
            public string endDate;
            public string daysPerPage;
            public string page;
            public string email;
            public string startDate;
            public string frequency;
        }
        /// <summary>
        /// Used by the Paginate overload without a start date when the ID contains "@".
        /// </summary>
        internal struct PaginatedDataWithEmailWithoutStartDateParams
        {
            public string endDate;
            public string daysPerPage;
            public string page;
            public string email;
            public string frequency;
        }
        /// <summary>
        /// Used by the overload without a start date when the ID has no "@".
        /// </summary>
        internal struct PaginatedDataWithoutStartDateParams
        {
            public string endDate;
            public string daysPerPage;
            public string page;
            public string portfolioID;
            public string frequency;
        }
        /// <summary>
        /// Body for preview; strategy is the StrategyType name.
        /// </summary>
        internal struct PreviewParams
        {
            public string email;
            public string strategy;
            public string inceptionDate;
        }
        /// <summary>
        /// Body for portfolioMasterReset, which needs only the user email.
        /// </summary>
        internal struct ResetMasterParams
        {
            public string email;
        }
        #endregion
    }
}
