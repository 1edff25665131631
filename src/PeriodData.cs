/*
 * Serializable settings for two step ranges, an analysis period and a trading period, each with a
 * state, start and end step and an enabled flag, alongside a total step count.
 */
using Beltato.Static;
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class PeriodData
{
    public int totalSteps;
    public enum PeriodStateType
    {
        SELECTED,
        ACTIVATED,
        DEACTIVATED
    }
    /// <summary>
    /// The two structs have identical fields but are distinct types, so one cannot be assigned to
    /// the other.
    /// </summary>
    [Serializable]
    public struct AnalysisPeriod
    {
        public PeriodStateType state;
        public int startStep;
        public int endStep;
        public bool enabled;
    }
    [Serializable]
    public struct TradingPeriod
    {
        public PeriodStateType state;
        public int startStep;
        public int endStep;
        public bool enabled;
    }
    public AnalysisPeriod analysisPeriod;
    public TradingPeriod tradingPeriod;
    /// <summary>
    /// Zeroes both ranges and the total and marks both periods deactivated; the enabled flags are
    /// left unchanged.
    /// </summary>
    public void ResetSliderData()
    {
        analysisPeriod.state = PeriodStateType.DEACTIVATED;
        analysisPeriod.startStep = 0;
        analysisPeriod.endStep = 0;
        tradingPeriod.state = PeriodStateType.DEACTIVATED;
        tradingPeriod.startStep = 0;
        tradingPeriod.endStep = 0;
        totalSteps = 0;
    }
}
