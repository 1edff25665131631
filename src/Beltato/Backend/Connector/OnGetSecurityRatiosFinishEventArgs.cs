/*
 * Carries the result of a security-ratios request: the request error goes to the
 * OnConnectFinishEventArgs base, and the list of ratio pages is stored as given.
 */
using Beltato.Backend.Request;
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    public class OnGetSecurityRatiosFinishEventArgs: OnConnectFinishEventArgs
    {
        public OnGetSecurityRatiosFinishEventArgs(RequestErrorType p_requestError, List<EquityRatioPaginationObject> p_listSecurityRatioPageData):base(p_requestError)
        {
            ListSecurityRatioPageData = p_listSecurityRatioPageData;
        }

        public List<EquityRatioPaginationObject> ListSecurityRatioPageData { get; private set; }
    }
}
