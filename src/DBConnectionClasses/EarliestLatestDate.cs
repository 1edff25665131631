/*
 * Holds a date span for one frequency type and country code, and nothing here checks the order of
 * the two dates.
 */
using System;

namespace DBConnectionClasses
{
    public class EarliestLatestDate
    {
        public DateTime earliestDate { get; set; }
        public DateTime latestDate { get; set; }
        public string analysisFrequencyType { get; set; }
        public string countryCode { get; set; }
    }
}
