/*
 * Abstract connector base whose constructor sets the URL prefix to "api".
 */
namespace Beltato.Backend.Connector
{
    public abstract class BaseBeltatoAPIConnector : BaseBeltatoConnector
    {
        public BaseBeltatoAPIConnector()
        {
            _urlPrefix = "api";
        }
    }
}
