/*
 * Ties a security, given by cusip and symbol, to a scenario, level and region.
 */
namespace DBConnectionClasses
{
    public class SecurityFilter
    {
        public int scenario { get; set; }
        public int level { get; set; }
        public string cusip { get; set; }
        public string region { get; set; }
        public string symbol { get; set; }
    }
}
