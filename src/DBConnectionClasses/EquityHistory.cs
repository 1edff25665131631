/*
 * Price history for one security on one date, keyed by cusip and symbol. Prices and returns are
 * floats, while both volumes are doubles.
 */
using System;

namespace DBConnectionClasses
{
    public class EquityHistory
    {
        public float closingPrice { get; set; }
        public float adjustedReturn { get; set; }
        public float adjustedPrice { get; set; }
        public double volume { get; set; }
        public double adjustedVolume { get; set; }
        public string cusip { get; set; }
        public string symbol { get; set; }
        public string userField1 { get; set; }
        public string countryCode { get; set; }
        public DateTime date { get; set; }
    }
}
