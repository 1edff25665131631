using System;
using System.Collections.Generic;

namespace Beltato
{
    /// <summary>
    /// Cached pages of a composite index, nested like the other caches: frequency, then period
    /// start date, then date.
    /// </summary>
    public struct CompositeIndexCache
    {
        public string code;

        public Dictionary<AnalysisFrequencyType, Dictionary<DateTime, Dictionary<DateTime, PeriodicPerDateData>>> dictPeriodicPerDateData;

        public struct PeriodicPerDateData
        {
            public int stepInPeriod;
            public float cumulativeReturn;
            public float cumulativeRisk;
            public float averagePeriodicReturn;
            public float gain;
            public float sharpeRatio;
        }
    }
}
