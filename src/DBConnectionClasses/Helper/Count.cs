/*
 * Wraps a single integer count in its own class, and the count starts at zero.
 */
namespace DBConnectionClasses.Helper
{
    public class Count
    {
        public int count { get; set; }
    }
}
