/*
 * Holds a finished request's HTTP status code and its body, both as text and as raw bytes; the
 * fields stay public and mutable after construction.
 */
using System;

namespace Beltato.Backend.Request
{
    public class WebRequestResponse
    {
        public Int32 httpStatus;
        public String dataAsString;
        public Byte[] dataAsBytes;

        public WebRequestResponse(int p_httpStatus, string p_dataAsString, byte[] p_dataAsBytes)
        {
            httpStatus = p_httpStatus;
            dataAsString = p_dataAsString;
            dataAsBytes = p_dataAsBytes;
        }
    }
}
