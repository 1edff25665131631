/*
 * Has the same scenario, level, timer, frequency, cash, currency, region, participation-mode and
 * date-window members as ExperienceSpace, and no others.
 */
using System;

namespace DBConnectionClasses
{
    public class IncomeStatement
    {
        public int scenario { get; set; }
        public int level { get; set; }
        public int analysisTimer { get; set; }
        public int tradingTimer { get; set; }
        /// <summary>
        /// tileMultiplier is an int here but a float in ExperienceSpace, so copying between the two
        /// needs a conversion.
        /// </summary>
        public int tileMultiplier { get; set; }
        public int analysisFrequency { get; set; }
        public int tradingFrequency { get; set; }
        public int initialCash { get; set; }
        public string baseCurrency { get; set; }
        public string region { get; set; }
        public string participationMode { get; set; }
        public DateTime analysisStartDate { get; set; }
        public DateTime analysisEndDate { get; set; }
        public DateTime tradingStartDate { get; set; }
        public DateTime tradingEndDate { get; set; }
    }
}
