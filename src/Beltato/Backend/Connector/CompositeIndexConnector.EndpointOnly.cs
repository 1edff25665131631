
/*
 * Points a DataConnector at the compositeIndex endpoint, so callers use only the request methods
 * it inherits.
 */
using Beltato.Backend.Request;
using Beltato.Backend.Crypto;

namespace Beltato.Backend.Connector
{
    public class CompositeIndexConnector : DataConnector
    {
        public CompositeIndexConnector() : base()
        {
            _urlEndpoint = "compositeIndex";
        }
    }
}
