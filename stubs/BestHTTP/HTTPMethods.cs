// Stand-in for Best HTTP (the game's HTTP client library): the request methods the game sends.
namespace BestHTTP
{
    public enum HTTPMethods
    {
        Get,
        Post,
        Put,
        Delete
    }
}
