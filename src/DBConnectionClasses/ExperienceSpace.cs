/*
 * Settings for one scenario and level: starting cash, timers, frequencies, currency, region,
 * participation mode, and separate analysis and trading windows. Ints default to zero and dates to
 * DateTime.MinValue.
 */
using System;

namespace DBConnectionClasses
{
    public class ExperienceSpace
    {
        public int scenario { get; set; }
        public int level { get; set; }
        public int analysisFrequency { get; set; }
        public int tradingFrequency { get; set; }
        public int initialCash { get; set; }
        public int analysisTimer { get; set; }
        public int tradingTimer { get; set; }
        /// <summary>
        /// tileMultiplier is a float here, while IncomeStatement holds a member of the same name as
        /// an int.
        /// </summary>
        public float tileMultiplier { get; set; }
        public string baseCurrency { get; set; }
        public string region { get; set; }
        public string participationMode { get; set; }
        public DateTime analysisStartDate { get; set; }
        public DateTime analysisEndDate { get; set; }
        public DateTime tradingStartDate { get; set; }
        public DateTime tradingEndDate { get; set; }
    }
}
