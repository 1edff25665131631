/*
 * Points a DataConnector at the balanceSheet endpoint and adds no request methods of its own.
 */
using Beltato.Backend.Request;

namespace Beltato.Backend.Connector
{
    public class BalanceSheetConnector : DataConnector
    {
        public BalanceSheetConnector() : base()
        {
            _urlEndpoint = "balanceSheet";
        }
    }
}
