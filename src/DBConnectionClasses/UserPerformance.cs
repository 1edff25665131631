using System;

namespace DBConnectionClasses
{
    /// <summary>
    /// Records one play attempt by a user for a scenario and level. It holds three scores, cash,
    /// and the portfolio's cumulative and periodic return, gain, risk and Sharpe ratio beside the
    /// same figures for a benchmark. Alpha, beta, Treynor and information ratios and the composite
    /// index code complete the record.
    /// </summary>
    public class UserPerformance
    {
        public int ID { get; set; }
        public string userID { get; set; }
        public int scenario { get; set; }
        public int level { get; set; }
        public DateTime datePlayed { get; set; }
        public int playAttempt { get; set; }
        public float qScore { get; set; }
        public float aScore { get; set; }
        public float tScore { get; set; }
        public float cash { get; set; }
        public int portfolioID { get; set; }
        public float portfolioCumulativeReturn { get; set; }
        public float portfolioGain { get; set; }
        public float portfolioPeriodicReturn { get; set; }
        public float portfolioRisk { get; set; }
        public float portfolioSharpeRatio { get; set; }
        public float benchmarkCumulativeReturn { get; set; }
        public float benchmarkGain { get; set; }
        public float benchmarkPeriodicReturn { get; set; }
        public float benchmarkRisk { get; set; }
        public float benchmarkSharpeRatio { get; set; }
        public float alpha { get; set; }
        public float beta { get; set; }
        public float treynorRatio { get; set; }
        public float informationRatio { get; set; }
        public string compositeIndex { get; set; }
        public DateTime lastUpdated { get; set; }
        public string playMode { get; set; }
        /// <summary>
        /// A new instance starts with sentToServer false, so every fresh record reads as unsent
        /// until the flag is set.
        /// </summary>
        public bool sentToServer { get; set; }
    }
}
