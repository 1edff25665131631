namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Base of the connectors that talk to the game's server. URLs are built as
    /// &lt;server URL&gt;[/&lt;_urlPrefix&gt;][/&lt;_urlEndpoint&gt;]; the server URL is the setting
    /// that EnvironmentVariables reads.
    /// </summary>
    public abstract class BaseBeltatoConnector : BaseConnector
    {
        /// <summary>
        /// Format of the dates that requests send and that user and subscription replies hold.
        /// </summary>
        public const string FORMAT_DATE = "yyyy-MM-dd";

        protected string _urlPrefix = string.Empty;

        protected string _urlEndpoint = string.Empty;

        /// <summary>
        /// No trailing slash: callers append "/..." themselves. The connectors call both
        /// GetBaseURL() and GetBaseURL(false) the same way, and the code gives the flag no other
        /// meaning, so both forms build the same URL.
        /// </summary>
        protected string GetBaseURL(bool p_flag = true)
        {
            string __url = EnvironmentVariables.serverURL;

            if (!string.IsNullOrEmpty(_urlPrefix))
            {
                __url += "/" + _urlPrefix;
            }

            if (!string.IsNullOrEmpty(_urlEndpoint))
            {
                __url += "/" + _urlEndpoint;
            }

            return __url;
        }
    }
}
