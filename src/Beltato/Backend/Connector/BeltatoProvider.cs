/*
 * Exposes registration, file download and website connectors as lazily built properties. On first
 * read each getter creates its connector and passes it to AddConnector, and every later read
 * returns that instance. A connector nobody reads is never created or registered.
 */
namespace Beltato.Backend.Connector
{
    public class BeltatoProvider : BaseConnectorProvider
    {
        private RegisterNewConnector _registerNew;
        public RegisterNewConnector RegisterNew
        {
            get
            {
                // The null field marks first access; only then is the connector built and
                // registered, so registration happens once per property.
                if (_registerNew == null)
                {
                    _registerNew = new RegisterNewConnector();
                    AddConnector(_registerNew);
                }

                return _registerNew;
            }
        }

        //FileStream

        private FileStreamConnector _fileStreamConnector;
        /// <summary>
        /// The lowercase property names here and below stand as they are; callers refer to them by
        /// these exact names.
        /// </summary>
        public FileStreamConnector fileStreamConnector
        {
            get
            {
                if (_fileStreamConnector == null)
                {
                    _fileStreamConnector = new FileStreamConnector();
                    AddConnector(_fileStreamConnector);
                }

                return _fileStreamConnector;
            }
        }

        //Website

        private WebsiteConnector _websiteConnector;
        public WebsiteConnector websiteConnector
        {
            get
            {
                if (_websiteConnector == null)
                {
                    _websiteConnector = new WebsiteConnector();
                    AddConnector(_websiteConnector);
                }

                return _websiteConnector;
            }
        }
    }
}
