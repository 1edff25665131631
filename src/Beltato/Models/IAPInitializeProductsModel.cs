/*
 * Reports completion at once with the local time, without any request; stopping it also halts the
 * in-app purchase manager's refresh before the base stop runs.
 */
using System;
namespace Beltato.Models
{
    using Backend.Connector;
    
    public class IAPInitializeProductsModel : ConnectionModel
    {
        public override void AInitialize()
        {
            
        }

        public override void DataRequest(object[] p_params)
        {
            onCompleted?.Invoke(1, DateTime.Now);
        }

        public override void StopDataRequest()
        {
            BeltatoBackend.instance.InAppPurchaseManager.StopRefresh();
            base.StopDataRequest();
        }
    }
}
