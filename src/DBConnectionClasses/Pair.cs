/*
 * Names two symbols as a pair between an effective date and an end date.
 */
using System;

namespace DBConnectionClasses
{
    public class Pair
    {
        public DateTime effectiveDate { get; set; }
        public DateTime endDate { get; set; }
        public string symbol1 { get; set; }
        public string symbol2 { get; set; }
    }
}
