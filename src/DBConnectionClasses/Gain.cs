/*
 * Records price and currency gains for a lot and sequence number at an as-of date, with
 * sharesClosed as a float.
 */
using System;

namespace DBConnectionClasses
{
    public class Gain
    {
        public int lotNumber { get; set; }
        public int seqNumber { get; set; }
        public float priceGain { get; set; }
        public float fxGain { get; set; }
        public float sharesClosed { get; set; }
        public DateTime asOfDate { get; set; }
        public DateTime lastUpdated { get; set; }
    }
}
