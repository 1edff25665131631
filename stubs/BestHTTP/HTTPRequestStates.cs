// Stand-in for Best HTTP (the game's HTTP client library): the states a request goes through.
namespace BestHTTP
{
    public enum HTTPRequestStates
    {
        Initial,
        Processing,
        /// <summary>A reply came, whatever its status code.</summary>
        Finished,
        /// <summary>No reply: Exception says why.</summary>
        Error,
        Aborted,
        /// <summary>The connection was not open within ConnectTimeout.</summary>
        ConnectionTimedOut,
        /// <summary>The whole request took longer than the request timeout.</summary>
        TimedOut
    }
}
