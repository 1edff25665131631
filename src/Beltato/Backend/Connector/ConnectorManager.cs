using Beltato.Backend.Connector.External;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Entry point to every connector: BeltatoAPI for the server's API, Beltato for its website
    /// and files, External for the connection status. Each provider is created on first access.
    /// </summary>
    public static class ConnectorManager
    {
        private static BeltatoAPIProvider _beltatoAPI;
        public static BeltatoAPIProvider BeltatoAPI
        {
            get
            {
                if (_beltatoAPI == null)
                {
                    _beltatoAPI = new BeltatoAPIProvider();
                }

                return _beltatoAPI;
            }
        }

        private static BeltatoProvider _beltato;
        public static BeltatoProvider Beltato
        {
            get
            {
                if (_beltato == null)
                {
                    _beltato = new BeltatoProvider();
                }

                return _beltato;
            }
        }

        private static ExternalProvider _external;
        public static ExternalProvider External
        {
            get
            {
                if (_external == null)
                {
                    _external = new ExternalProvider();
                }

                return _external;
            }
        }
    }
}
