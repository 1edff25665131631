/*
 * Plain holder for an alert's code, title and message strings, all null until set.
 */
namespace DBConnectionClasses
{
    public class AlertMessage
    {
        public string code { get; set; }
        public string title { get; set; }
        public string message { get; set; }
        public AlertMessage()
        {
        }
    }
}
