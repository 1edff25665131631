/*
 * Passes each abort call on to every connector and nested provider added to it, in the order they
 * were added; a nested provider then passes it to its own list, so one call on a top provider
 * reaches the whole tree. Only subclasses can register, through the protected Add methods.
 */
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    /// <summary>
    /// Base of the providers: holds the connectors and nested providers registered with it, so an
    /// abort on the provider reaches every one of them.
    /// </summary>
    public abstract class BaseConnectorProvider : IRequestAbortController
    {
        /// <summary>
        /// Nothing stops an entry from being added twice; the second pass then finds no kept
        /// requests left in that connector to abort.
        /// </summary>
        private readonly List<IRequestAbortController> _listConnectors = new List<IRequestAbortController>();

        protected void AddConnector(BaseConnector p_connector)
        {
            _listConnectors.Add(p_connector);
        }

        protected void AddConnectorProvider(BaseConnectorProvider p_connectorProvider)
        {
            _listConnectors.Add(p_connectorProvider);
        }

        public void AbortAllRequests()
        {
            for (int i = 0; i < _listConnectors.Count; i++)
            {
                _listConnectors[i].AbortAllRequests();
            }
        }

        public void AbortRequestProcess(RequestProcessType p_requestProcessType)
        {
            for (int i = 0; i < _listConnectors.Count; i++)
            {
                _listConnectors[i].AbortRequestProcess(p_requestProcessType);
            }
        }

        public void AbortRequestProcess(RequestProcessType p_requestProcessType, int p_tag)
        {
            for (int i = 0; i < _listConnectors.Count; i++)
            {
                _listConnectors[i].AbortRequestProcess(p_requestProcessType, p_tag);
            }
        }
    }
}
