/*
 * One index reading: price and change values are floats, volume is a double, and date defaults to
 * DateTime.MinValue.
 */
using System;

namespace DBConnectionClasses
{
    public class CompositeIndex
    {
        public float price { get; set; }
        public float changeFromYesterday { get; set; }
        public float percentageChange { get; set; }
        public double volume { get; set; }
        public string code { get; set; }
        public string frequency { get; set; }
        public DateTime date { get; set; }
    }
}
