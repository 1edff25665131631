// Stand-in for Best HTTP (the game's HTTP client library): the reply to a request.
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        internal HTTPResponse(int p_statusCode, byte[] p_data)
        {
            StatusCode = p_statusCode;
            Data = p_data;
        }

        public int StatusCode { get; private set; }

        /// <summary>True for a 2xx status code.</summary>
        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }

        /// <summary>The body as it came.</summary>
        public byte[] Data { get; private set; }

        /// <summary>The body read as UTF-8 text.</summary>
        public string DataAsText
        {
            get { return Data == null ? null : Encoding.UTF8.GetString(Data); }
        }
    }
}
