/*
 * Defines two event-args types that pair a request error code with a list of PremiumFeatureVO
 * products: one for adding a purchase and one for a check. Both take the list in the constructor
 * and expose it through a private setter.
 */
using Beltato.Backend.Request;
using System.Collections.Generic;

namespace Beltato.Backend.Connector
{
    public class OnAddPurchaseFinishEventArgs : OnConnectFinishEventArgs
    {
        public List<PremiumFeatureVO> ListProducts { get; private set; }

        public OnAddPurchaseFinishEventArgs(RequestErrorType p_requestError, List<PremiumFeatureVO> p_listProducts) : base(p_requestError)
        {
            ListProducts = p_listProducts;
        }
    }
    
    public class OnCheckFinishEventArgs : OnConnectFinishEventArgs
    {
        public List<PremiumFeatureVO> ListProducts { get; private set; }

        public OnCheckFinishEventArgs(RequestErrorType p_requestError, List<PremiumFeatureVO> p_listProducts) : base(p_requestError)
        {
            ListProducts = p_listProducts;
        }
    }
}
