using System;
using UnityEngine;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// One result of a play attempt: which challenge and attempt it was, plus the portfolio figures
    /// and risk ratios.
    /// </summary>
    public class UserPerformanceObject
    {
        /// <summary>
        /// Of the number arguments, only p_cash is a double; the rest are floats or ints. Keep the
        /// order: swapped floats still compile.
        /// </summary>
        public UserPerformanceObject(string p_userRegistrationID, string p_userID, string p_compositeIndex, ModeType p_playMode, int p_scenario, int p_level, int p_playAttempt, int p_portfolioID, PortfolioPerformanceObject p_portfolioPerformance, BenchmarkObject p_benchmark, float p_alpha, float p_beta, float p_treynorRatio, float p_informationRatio, double p_cash, DateTime p_lastUpdated, DateTime p_datePlayed)
        {
            UserRegistrationID = p_userRegistrationID;
            // The parameter named p_userID is stored as UserEmail, so whatever the caller passes
            // as the user id shows up under this name.
            UserEmail = p_userID;
            CompositeIndex = p_compositeIndex;
            PlayMode = p_playMode;
            Scenario = p_scenario;
            Level = p_level;
            PlayAttempt = p_playAttempt;
            PortfolioID = p_portfolioID;
            // PortfolioPerformance and Benchmark are public fields, not read-only properties, so
            // code outside can replace them after construction.
            PortfolioPerformance = p_portfolioPerformance;
            Benchmark = p_benchmark;
            Alpha = p_alpha;
            Beta = p_beta;
            TreynorRatio = p_treynorRatio;
            InformationRatio = p_informationRatio;
            Cash = p_cash;
            LastUpdated = p_lastUpdated;
            DatePlayed = p_datePlayed;
        }

        /// <summary>
        /// User play attempt id
        /// </summary>
        public string UserRegistrationID
        {
            get;
            private set;
        }

        /// <summary>
        /// User email
        /// </summary>
        public string UserEmail
        {
            get;
            private set;
        }

        /// <summary>
        /// Composite index name
        /// </summary>
        public string CompositeIndex
        {
            get;
            private set;
        }
        /// <summary>
        /// Mode type
        /// </summary>
        public ModeType PlayMode
        {
            get;
            private set;
        }

        /// <summary>
        /// Challenge scenario
        /// </summary>
        public int Scenario
        {
            get;
            private set;
        }

        /// <summary>
        /// Challenge level
        /// </summary>
        public int Level
        {
            get;
            private set;
        }

        /// <summary>
        /// User play attempt
        /// </summary>
        public int PlayAttempt
        {
            get;
            private set;
        }

        /// <summary>
        /// User portfolio id
        /// </summary>
        public int PortfolioID
        {
            get;
            private set;
        }

        /// <summary>
        /// User portfolio performance
        /// </summary>
        public PortfolioPerformanceObject PortfolioPerformance;

        /// <summary>
        /// User portfolio benchmark
        /// </summary>
        public BenchmarkObject Benchmark;

        /// <summary>
        /// User portfolio alpha
        /// </summary>
        public float Alpha
        {
            get;
            private set;
        }

        /// <summary>
        /// User portfolio beta
        /// </summary>
        public float Beta
        {
            get;
            private set;
        }

        /// <summary>
        /// User portfolio Treynor Ratio
        /// </summary>
        public float TreynorRatio
        {
            get;
            private set;
        }

        /// <summary>
        /// User portfolio Information Ratio
        /// </summary>
        public float InformationRatio
        {
            get;
            private set;
        }

        /// <summary>
        /// User cash
        /// </summary>
        public double Cash
        {
            get;
            private set;
        }

        /// <summary>
        /// Play date
        /// </summary>
        public DateTime DatePlayed
        {
            get;
            private set;
        }

        /// <summary>
        /// Last update
        /// </summary>
        public DateTime LastUpdated
        {
            get;
            private set;
        }


    }
}
