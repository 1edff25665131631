using UnityEngine;

namespace Beltato.Backend.Request
{
    /// <summary>
    /// NONE is the default value and means no error.
    /// </summary>
    public enum RequestErrorType
    {
        NONE,
        None = NONE, // the name DataConnector and three other connectors read
        ABORTED,
        CONNECTION_TIMED_OUT,
        TIMED_OUT,
        CONNECTION_REFUSED,
        ERROR,
        INTERNAL_SERVER_ERROR,
        FORBIDDEN_ERROR,
        INVALID_FIELD_VALUE
    }
}
