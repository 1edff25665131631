using System;
using System.Collections.Generic;
using UnityEngine;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Groups the past-performance results of one simulation run. The list is stored as passed, not
    /// copied, so later changes by the caller show through here.
    /// </summary>
    public class PastPerformanceSimulationObject
    {
        /// <summary>
        /// No checks are made; a null list is kept as null and callers must test for it before
        /// iterating.
        /// </summary>
        public PastPerformanceSimulationObject(float p_perGroup, List<PastPerformancePortfolioObject> p_listPastPerformancePortfolio)
        {
            PerGroup = p_perGroup;
            ListPastPerformancePortfolio = p_listPastPerformancePortfolio;
        }

        /// <summary>
        /// Percentage Per Group
        /// </summary>
        public float PerGroup { get; private set; }

        /// <summary>
        /// List of all trading days past performance
        /// </summary>
        public List<PastPerformancePortfolioObject> ListPastPerformancePortfolio { get; private set; }
    }

    /// <summary>
    /// One entry of the simulation: the portfolio's figures and its benchmark, both as of the
    /// analysis end date.
    /// </summary>
    public class PastPerformancePortfolioObject
    {
        /// <summary>
        /// The performance and benchmark objects are kept by reference, so shared instances stay
        /// shared.
        /// </summary>
        public PastPerformancePortfolioObject(PortfolioPerformanceObject p_portfolioPerformance, BenchmarkObject p_benchmark, DateTime p_analysisEndDate)
        {
            Performance = p_portfolioPerformance;
            Benchmark = p_benchmark;
            AnalysisEndDate = p_analysisEndDate;
        }

        /// <summary>
        /// Portfolio Performance
        /// </summary>
        public PortfolioPerformanceObject Performance { get; private set; }

        /// <summary>
        /// Portfolio Benchmark
        /// </summary>
        public BenchmarkObject Benchmark { get; private set; }

        /// <summary>
        /// End date of analysis
        /// </summary>
        public DateTime AnalysisEndDate { get; private set; }
    }

    /// <summary>
    /// Holds the figures for one portfolio at one point in time. All values are taken as given,
    /// with no range or unit checks.
    /// </summary>
    public class PortfolioPerformanceObject
    {
        /// <summary>
        /// The argument order matters: seven floats sit side by side, so swapping two (for example
        /// risk and gain) still compiles and gives silently wrong data.
        /// </summary>
        public PortfolioPerformanceObject(float p_risk, float p_cumulativeReturn, float p_periodicReturn, float p_gain, float p_sharpeRatio, float p_marketCap, float p_initialCash)
        {
            Risk = p_risk;
            CumulativeReturn = p_cumulativeReturn;
            PeriodicReturn = p_periodicReturn;
            Gain = p_gain;
            SharpeRatio = p_sharpeRatio;
            MarketCap = p_marketCap;
            InitialCash = p_initialCash;
        }

        /// <summary>
        /// Portfolio Risk
        /// </summary>
        public float Risk { get; private set; }

        /// <summary>
        /// Portflio Cummulative return
        /// </summary>
        public float CumulativeReturn { get; private set; }

        /// <summary>
        /// Periodioc Return
        /// </summary>
        public float PeriodicReturn { get; private set; }

        /// <summary>
        /// Portfolio Gain
        /// </summary>
        public float Gain { get; private set; }

        /// <summary>
        /// Portfolio Sharpe Ratio
        /// </summary>
        public float SharpeRatio { get; private set; }

        /// <summary>
        /// Market Cap
        /// </summary>
        public float MarketCap { get; private set; }

        /// <summary>
        /// Portfolio Initial Cash
        /// </summary>
        public float InitialCash { get; private set; }
    }
}
