namespace Beltato.Backend.Connector.External
{
    /// <summary>
    /// Connectors that watch things outside the game's own calls; the connection status is created
    /// and registered on first access.
    /// </summary>
    public class ExternalProvider : BaseConnectorProvider
    {
        private ConnectionStatusConnector _connectionStatus;
        public ConnectionStatusConnector ConnectionStatus
        {
            get
            {
                if (_connectionStatus == null)
                {
                    _connectionStatus = new ConnectionStatusConnector();
                    AddConnector(_connectionStatus);
                }

                return _connectionStatus;
            }
        }
    }
}
