/*
 * Records one play attempt's results, keeping portfolio and benchmark return, gain, risk and
 * Sharpe ratio side by side with alpha and beta.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
	public class UserPerformanceVO
	{
		public int Id;
		public string userEmail;
		public int scenario;
		public int level;
		/// <summary>
		/// Defaults to an empty string rather than null, unlike the other string fields.
		/// </summary>
		public string compositeIndex = "";
		public DateTime datePlayed;
		public int playAttempt;
		public int portfolioID;
        public float portfolioInitialCash;
        public float portfolioCumulativeReturn;
		public float portfolioGain;
		public float portfolioPeriodicReturn;
		public float portfolioRisk;
		public float portfolioSharpeRatio;
		public float portfolioMarketValue;
		public float benchmarkCumulativeReturn;
		public float benchmarkGain;
		public float benchmarkPeriodicReturn;
		public float benchmarkRisk;
		public float benchmarkSharpeRatio;
		public float alpha;
		public float beta;
		public DateTime lastUpdated;
		public string playMode;
		/// <summary>
		/// An int flag rather than a bool; nothing in this class sets it.
		/// </summary>
		public int sentToServer;
		public UserPerformanceVO()
		{
		}
	}
}
