/*
 * Records when a named table was last refreshed for a region, under a serial number.
 */
using System;

namespace DBConnectionClasses
{
    public class LastRefreshDate
    {
        public int serial { get; set; }
        public string tableName { get; set; }
        public string region { get; set; }
        public DateTime refreshDate { get; set; }
    }
}
