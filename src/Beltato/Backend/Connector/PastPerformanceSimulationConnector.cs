/*
 * Fetches a past-performance simulation for a strategy and region and turns the reply into a
 * PastPerformanceSimulationObject. CheckPastPerformanceSimulation issues a GET to getStrategy
 * under the pastPerformanceSimulation endpoint. On success, the response.data node goes through
 * the converter. The handler then receives the request error together with the result, which is
 * null when the request failed.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Request;
using SimpleJSON;

namespace Beltato.Backend.Connector
{
    public class OnCheckPastPerformanceSimulationFinishEventArgs : OnConnectFinishEventArgs
    {
        public PastPerformanceSimulationObject PastPerformanceSimulation { get; private set; }

        public OnCheckPastPerformanceSimulationFinishEventArgs(RequestErrorType p_requestError, PastPerformanceSimulationObject p_pastPerformanceSimulation) : base(p_requestError)
        {
            PastPerformanceSimulation = p_pastPerformanceSimulation;
        }
    }

    public class PastPerformanceSimulationConnector : CompeteConnector
    {
        public PastPerformanceSimulationConnector()
            : base()
        {
            _urlEndpoint = "pastPerformanceSimulation";
        }

        public void CheckPastPerformanceSimulation(StrategyType p_strategyType, string p_region, EventHandler<OnCheckPastPerformanceSimulationFinishEventArgs> p_callbackFinish)
        {
            // The path has the form getStrategy/{strategy}/{region}, where the strategy is the
            // enum member's name as ToString returns it.
            StartRequest(BestHTTP.HTTPMethods.Get, RequestProcessType.USER_GET, 0, GetBaseURL(false) + "/getStrategy/" + p_strategyType.ToString() + "/" + p_region, null, (p_source, p_eventArgs) =>
            {
                PastPerformanceSimulationObject pastPerformanceSimulation = null;
                if (p_eventArgs.Error == RequestErrorType.NONE)
                {
                    pastPerformanceSimulation = ConvertJSONNodeToPastPerformanceSimulationObject(JSON.Parse(p_eventArgs.Response.dataAsString)["response"]["data"]);
                }
                if (p_callbackFinish != null)
                {
                    p_callbackFinish(null, new OnCheckPastPerformanceSimulationFinishEventArgs(p_eventArgs.Error, pastPerformanceSimulation));
                }
            });
        }

        /// <summary>
        /// Each element of results becomes one portfolio entry, kept in array order, and perGroup
        /// is read as a float into the simulation object. analysisEndDate is parsed with
        /// DateTime.Parse, so a missing or malformed value throws and fails the whole conversion.
        /// </summary>
        private PastPerformanceSimulationObject ConvertJSONNodeToPastPerformanceSimulationObject(JSONNode p_jsonData)
        {
            List<PastPerformancePortfolioObject> listPortfolios = new List<PastPerformancePortfolioObject>();
            for (int i = 0; i < p_jsonData["results"].Count; i++)
            {
                JSONNode resultNode = p_jsonData["results"][i];

                // The benchmark is built from the same risk, return, periodic return, gain and
                // Sharpe ratio fields as the portfolio, so both hold the same figures.
                PortfolioPerformanceObject performance = new PortfolioPerformanceObject(resultNode["risk"].AsFloat, resultNode["return"].AsFloat, resultNode["periodicReturn"].AsFloat, resultNode["gain"].AsFloat, resultNode["sharpeRatio"].AsFloat, resultNode["marketCap"].AsFloat, resultNode["initialCash"].AsFloat);
                BenchmarkObject benchmark = new BenchmarkObject(resultNode["risk"].AsFloat, resultNode["return"].AsFloat, resultNode["periodicReturn"].AsFloat, resultNode["gain"].AsFloat, resultNode["sharpeRatio"].AsFloat);
                DateTime analysisEndDate = DateTime.Parse((string)resultNode["analysisEndDate"]);

                listPortfolios.Add(new PastPerformancePortfolioObject(performance, benchmark, analysisEndDate));
            }

            return new PastPerformanceSimulationObject(p_jsonData["perGroup"].AsFloat, listPortfolios);
        }
    }
}
