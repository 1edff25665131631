/*
 * Carries one composite index's paged results: a code, which GetUniqueID returns as the key, and
 * per-date figures stored by date.
 */
using System;
using System.Collections.Generic;

namespace Beltato
{
    public struct CompositeIndexPaginationObject : IBusinessObjectPaginationObject
    {
        public string code;

        public Dictionary<DateTime, PerDateData> dictDataPerDate;

        public string GetUniqueID()
        {
            return code;
        }

        /// <summary>
        /// Because this is a struct, an entry read out of the dictionary is a copy, so changing it
        /// leaves the stored entry unchanged.
        /// </summary>
        public struct PerDateData
        {
            public DateTime asOfDate;
            public int stepInPeriod; 		   /// don't include
            public float cumulativeReturn;
            public float cumulativeRisk;
            public float averagePeriodicReturn;
            public float gain;
            public float sharpeRatio; 		   /// don't include
        }
    }
}
