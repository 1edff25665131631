using System;

namespace DBConnectionClasses
{
    /// <summary>
    /// A cyrivexl range row with shares outstanding; here YYYYQ is a string, not the int used
    /// elsewhere.
    /// </summary>
    public class Xignite_CyrivexlRange
    {
        public int ID { get; set; }
        public double sharesOutstanding { get; set; }
        public string symbol { get; set; }
        public string cyrivexlType { get; set; }
        public string reportType { get; set; }
        public string YYYYQ { get; set; }
        public DateTime date { get; set; }
    }
}
