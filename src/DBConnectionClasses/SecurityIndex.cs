/*
 * Gives one security's percentage and weight inside the composite index named by compositeCode.
 */
namespace DBConnectionClasses
{
    public class SecurityIndex
    {
        public float percentage { get; set; }
        public float weight { get; set; }
        public string compositeCode { get; set; }
        public string cusip { get; set; }
        public string symbol { get; set; }
    }
}
