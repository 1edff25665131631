/*
 * Sends game performance results to the "userPerformance" endpoint and reads them back.
 * AddUserPerformance posts one session's summary metrics and gets back the play attempt number and
 * the server's last-updated time. AddPortfolioPerformance posts a per-date series of portfolio
 * risk and return points for the same scenario, level and date played. CheckUserPerformanceDetails
 * fetches the records for an email and timestamp and rebuilds them through
 * ConvertJsonNodeToListUserPerformanceObject. All three use REQUIRED and the USER_PERFORMANCE tag,
 * and report to the handler with null as sender.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Beltato.Backend.Request;
using BestHTTP;
using SimpleJSON;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// A failed request leaves PlayAttempt at -1 and LastUpdated at DateTime.MinValue, as set in
    /// AddUserPerformance's callback.
    /// </summary>
    public class OnAddUserPerformanceFinishEventArgs : OnConnectFinishEventArgs
    {
        public int PlayAttempt { get; private set; } 

        public DateTime LastUpdated { get; private set; } 

        public OnAddUserPerformanceFinishEventArgs(RequestErrorType p_requestError, int p_playAttempt, DateTime p_lastUpdated) : base(p_requestError)
        {
            PlayAttempt = p_playAttempt;
            LastUpdated = p_lastUpdated;
        }
    }
    
    /// <summary>
    /// The list is null when the request failed.
    /// </summary>
    public class OnCheckUserPerformanceDetailsFinishEventArgs : OnConnectFinishEventArgs
    {
        public List<UserPerformanceObject> ListUserPerformance { get; private set; } 

        public OnCheckUserPerformanceDetailsFinishEventArgs(RequestErrorType p_requestError, List<UserPerformanceObject> p_listUserPerformance) : base(p_requestError)
        {
            ListUserPerformance = p_listUserPerformance;
        }
    }

    public class UserPerformanceConnector : BaseBeltatoAPIConnector
    {
        public enum TagType
        {
            USER_PERFORMANCE,
        }

        public UserPerformanceConnector() : base()
        {
            // Every URL below starts with GetBaseURL() for this endpoint.
            this._urlEndpoint = "userPerformance";
        }

        /// <summary>
        /// Numbers are sent as strings in the invariant culture, so 0.5 is sent as "0.5" whatever the
        /// device's culture.
        /// </summary>
        public void AddUserPerformance(UserPerformanceVO p_userPerformanceVO, EventHandler<OnAddUserPerformanceFinishEventArgs> p_callbackFinish)
        {
            // Every value goes into the body as a JSON string, including scenario, level and
            // portfolioID, which use plain ToString().
            JSONClass __JSONBody = new JSONClass();
            // The "userID" key carries the user's email.
            __JSONBody["userID"] = p_userPerformanceVO.userEmail;
            __JSONBody["scenario"] = p_userPerformanceVO.scenario.ToString();
            __JSONBody["level"] = p_userPerformanceVO.level.ToString();
            // Dates use FORMAT_DATE from the base connector, the same format
            // AddPortfolioPerformance uses.
            __JSONBody["datePlayed"] = p_userPerformanceVO.datePlayed.ToString(FORMAT_DATE);
            __JSONBody["portfolioID"] = p_userPerformanceVO.portfolioID.ToString();
            __JSONBody["portfolioCumulativeReturn"] = p_userPerformanceVO.portfolioCumulativeReturn.ToString(CultureInfo.InvariantCulture);
            __JSONBody["portfolioGain"] = p_userPerformanceVO.portfolioGain.ToString(CultureInfo.InvariantCulture);
            __JSONBody["portfolioPeriodicReturn"] = p_userPerformanceVO.portfolioPeriodicReturn.ToString(CultureInfo.InvariantCulture);
            __JSONBody["portfolioRisk"] = p_userPerformanceVO.portfolioRisk.ToString(CultureInfo.InvariantCulture);
            __JSONBody["portfolioSharpeRatio"] = p_userPerformanceVO.portfolioSharpeRatio.ToString(CultureInfo.InvariantCulture);
            __JSONBody["benchmarkCumulativeReturn"] = p_userPerformanceVO.benchmarkCumulativeReturn.ToString(CultureInfo.InvariantCulture);
            __JSONBody["benchmarkGain"] = p_userPerformanceVO.benchmarkGain.ToString(CultureInfo.InvariantCulture);
            __JSONBody["benchmarkPeriodicReturn"] = p_userPerformanceVO.benchmarkPeriodicReturn.ToString(CultureInfo.InvariantCulture);
            __JSONBody["benchmarkRisk"] = p_userPerformanceVO.benchmarkRisk.ToString(CultureInfo.InvariantCulture);
            __JSONBody["benchmarkSharpeRatio"] = p_userPerformanceVO.benchmarkSharpeRatio.ToString(CultureInfo.InvariantCulture);
            __JSONBody["alpha"] = p_userPerformanceVO.alpha.ToString(CultureInfo.InvariantCulture);
            __JSONBody["beta"] = p_userPerformanceVO.beta.ToString(CultureInfo.InvariantCulture);
            // The server keys differ from the field names here: "marketCap" takes
            // portfolioMarketValue and "initialCash" takes portfolioInitialCash.
            __JSONBody["marketCap"] = p_userPerformanceVO.portfolioMarketValue.ToString(CultureInfo.InvariantCulture);
            __JSONBody["initialCash"] = p_userPerformanceVO.portfolioInitialCash.ToString(CultureInfo.InvariantCulture);
            // These two are assigned without ToString, relying on their conversion to a JSON node.
            // The read side parses playMode back with Enum.Parse into ModeType.
            __JSONBody["compositeIndex"] = p_userPerformanceVO.compositeIndex;
            __JSONBody["playMode"] = p_userPerformanceVO.playMode;

            // The body is sent as serialized JSON text with POST to the endpoint root.
            StartRequest(HTTPMethods.Post, RequestProcessType.REQUIRED, (int)TagType.USER_PERFORMANCE, GetBaseURL() + "/", __JSONBody.ToString(),
                delegate (object p_source, OnRequestFinishEventArgs p_eventArgs)
                {
                    // These defaults reach the handler unchanged when the request fails.
                    int __playAttempt = -1;
                    DateTime __lastUpdated = DateTime.MinValue;
                    
                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        JSONNode __data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                        __playAttempt = __data["playAttempt"].AsInt;
                        // If lastUpdated doesn't parse, DateTime.Parse throws inside the callback,
                        // so the handler below is not reached.
                        __lastUpdated = DateTime.Parse(__data["lastUpdated"]);
                    }

                    if(p_callbackFinish != null)
                    {
                        p_callbackFinish(null, new OnAddUserPerformanceFinishEventArgs(p_eventArgs.Error, __playAttempt, __lastUpdated));
                    }

                });
        }

        public void AddPortfolioPerformance(UserPerformanceVO p_userPerformance, List<PortfolioVO.PortfolioRiskReturn> p_listPortfolioRiskReturn, EventHandler<OnConnectFinishEventArgs> p_callbackFinish)
        {
            JSONClass __JSONBody = new JSONClass();
            __JSONBody["userID"] = p_userPerformance.userEmail;
            __JSONBody["scenario"] = p_userPerformance.scenario.ToString();
            __JSONBody["level"] = p_userPerformance.level.ToString();
            __JSONBody["datePlayed"] = p_userPerformance.datePlayed.ToString(FORMAT_DATE);
            
            // Starts an empty array. Each index i is then filled by assigning its keys, giving one
            // object per list entry in list order. An empty list sends an empty array.
            __JSONBody["portfolio"] = new JSONArray();
            for (int i = 0; i < p_listPortfolioRiskReturn.Count; i++)
            {
                __JSONBody["portfolio"][i]["asOfDate"] = p_listPortfolioRiskReturn[i].asOfDate.ToString(FORMAT_DATE);
                __JSONBody["portfolio"][i]["capitalAppreciation"] =  p_listPortfolioRiskReturn[i].capitalAppreciation.ToString(CultureInfo.InvariantCulture);
                __JSONBody["portfolio"][i]["cumulativeTotalReturn"] = p_listPortfolioRiskReturn[i].cumulativeTotalReturn.ToString(CultureInfo.InvariantCulture);
                __JSONBody["portfolio"][i]["periodicTotalReturn"] = p_listPortfolioRiskReturn[i].periodicTotalReturn.ToString(CultureInfo.InvariantCulture);
                __JSONBody["portfolio"][i]["marketCap"] =  p_listPortfolioRiskReturn[i].marketCap.ToString(CultureInfo.InvariantCulture);
                __JSONBody["portfolio"][i]["risk"] = p_listPortfolioRiskReturn[i].risk.ToString(CultureInfo.InvariantCulture);
                __JSONBody["portfolio"][i]["cumulativeRealizedGain"] =  p_listPortfolioRiskReturn[i].cumulativeRealizedGain.ToString(CultureInfo.InvariantCulture);
                __JSONBody["portfolio"][i]["totalBookValue"] =  p_listPortfolioRiskReturn[i].totalBookValue.ToString(CultureInfo.InvariantCulture);
            }
            

            // Posts to "/registerPortfolio". The handler receives only the error, with no parsed
            // data.
            StartRequest(HTTPMethods.Post, RequestProcessType.REQUIRED, (int)TagType.USER_PERFORMANCE, GetBaseURL() + "/registerPortfolio", __JSONBody.ToString(),
                delegate (object p_source, OnRequestFinishEventArgs p_eventArgs)
                {
                    p_callbackFinish?.Invoke(null, new OnConnectFinishEventArgs(p_eventArgs.Error));
                });
        }
        
        public void CheckUserPerformanceDetails(string p_userEmail, DateTime p_lastUpdated, EventHandler<OnCheckUserPerformanceDetailsFinishEventArgs> p_callbackFinish)
        {
            // The format's slash splits the timestamp into a date segment and a time segment, with
            // hyphens instead of colons in the time. The invariant culture keeps the digits and
            // separators the same on every device.
            StartRequest(HTTPMethods.Get, RequestProcessType.REQUIRED, (int)TagType.USER_PERFORMANCE, GetBaseURL() + "/" + p_userEmail + "/" + p_lastUpdated.ToString("yyyy-MM-dd/HH-mm-ss", CultureInfo.InvariantCulture), null,
                delegate (object p_source, OnRequestFinishEventArgs p_eventArgs)
                {
                    // Stays null on failure, so an empty list always means success with no
                    // records.
                    List<UserPerformanceObject> __results = null;

                    if (p_eventArgs.Error == RequestErrorType.NONE)
                    {
                        JSONNode __data = JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"];
                        __results = ConvertJsonNodeToListUserPerformanceObject(__data);

                    }

                    p_callbackFinish?.Invoke(null, new OnCheckUserPerformanceDetailsFinishEventArgs(p_eventArgs.Error, __results));
                    

                });
        }
        
        /// <summary>
        /// Builds one UserPerformanceObject per element of the data array, in order. An empty array
        /// gives an empty list.
        /// </summary>
        private List<UserPerformanceObject> ConvertJsonNodeToListUserPerformanceObject(JSONNode p_jsonData)
        {
            List<UserPerformanceObject> __result = new List<UserPerformanceObject>();
            for (int i = 0; i < p_jsonData.Count; i++)
            {
                string __userRegistrationID = p_jsonData[i]["userRegistrationID"]; 
                string userEmail = p_jsonData[i]["userID"];
                string __compositeIndex = p_jsonData[i]["compositeIndex"];
                // This Enum.Parse overload is case-sensitive and throws for a name not in
                // ModeType, which aborts the whole conversion.
                ModeType __playMode = (ModeType)Enum.Parse(typeof(ModeType),p_jsonData[i]["playMode"]);
                int __scenario = p_jsonData[i]["scenario"].AsInt; 
                int __level = p_jsonData[i]["level"].AsInt; 
                int __playAttempt = p_jsonData[i]["playAttempt"].AsInt; 
                int __portfolioID = p_jsonData[i]["portfolioID"].AsInt; 
                // Metrics are read as float, except cash, which is read as double.
                float __marketCap = p_jsonData[i]["marketCap"].AsFloat; 
                float __initialCash = p_jsonData[i]["initialCash"].AsFloat; 
                
                float __portfolioCumulativeReturn = p_jsonData[i]["portfolioCumulativeReturn"].AsFloat; 
                float __portfolioGain = p_jsonData[i]["portfolioGain"].AsFloat; 
                float __portfolioPeriodicReturn = p_jsonData[i]["portfolioPeriodicReturn"].AsFloat; 
                float __portfolioRisk = p_jsonData[i]["portfolioRisk"].AsFloat; 
                float __portfolioSharpeRatio = p_jsonData[i]["portfolioSharpeRatio"].AsFloat;
                
                float __benchmarkCumulativeReturn = p_jsonData[i]["benchmarkCumulativeReturn"].AsFloat; 
                float __benchmarkGain = p_jsonData[i]["benchmarkGain"].AsFloat; 
                float __benchmarkPeriodicReturn = p_jsonData[i]["benchmarkPeriodicReturn"].AsFloat; 
                float __benchmarkRisk = p_jsonData[i]["benchmarkRisk"].AsFloat; 
                float __benchmarkSharpeRatio = p_jsonData[i]["benchmarkSharpeRatio"].AsFloat;
                
                float __alpha =  p_jsonData[i]["alpha"].AsFloat; 
                float __beta =  p_jsonData[i]["beta"].AsFloat; 
                // treynorRatio and informationRatio are read here but are not among the fields
                // AddUserPerformance sends.
                float __treynorRatio =  p_jsonData[i]["treynorRatio"].AsFloat;
                float __informationRatio =  p_jsonData[i]["informationRatio"].AsFloat;
                double __cash =  p_jsonData[i]["cash"].AsDouble;

                // Both timestamps go through DateTime.Parse, which throws on text it can't read.
                DateTime __lastUpdated = DateTime.Parse(p_jsonData[i]["lastUpdated"]);
                DateTime __datePlayed = DateTime.Parse(p_jsonData[i]["datePlayed"]);
                
                // Arguments are positional and risk comes first, unlike the read order above, so
                // any reordering must match the constructors' parameter order.
                PortfolioPerformanceObject __portfolioPerformanceObject = new PortfolioPerformanceObject(__portfolioRisk, __portfolioCumulativeReturn, __portfolioPeriodicReturn, __portfolioGain, __portfolioSharpeRatio, __marketCap, __initialCash);
                BenchmarkObject __benchmarkObject = new BenchmarkObject(__benchmarkRisk, __benchmarkCumulativeReturn, __benchmarkPeriodicReturn, __benchmarkGain, __benchmarkSharpeRatio);
                
                // The remaining per-record values are passed positionally, so their order must
                // match UserPerformanceObject's constructor.
                __result.Add(new UserPerformanceObject(__userRegistrationID, userEmail, __compositeIndex, __playMode, __scenario, __level, __playAttempt, __portfolioID, __portfolioPerformanceObject,
                    __benchmarkObject, __alpha, __beta, __treynorRatio, __informationRatio, __cash, __lastUpdated, __datePlayed));
            }

            return __result;
        }
    }
}
