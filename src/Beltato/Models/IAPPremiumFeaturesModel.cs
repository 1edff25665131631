/*
 * Starts the in-app purchase manager's refresh for the signed-in user's email and maps its success
 * and failure callbacks to onCompleted and onFailed.
 */
using System;
namespace Beltato.Models
{
    using Backend.Connector;
    
    public class IAPPremiumFeaturesModel : ConnectionModel
    {
        public override void AInitialize()
        {
            
        }

        public override void DataRequest(object[] p_params)
        {
            // Whatever onUpdate holds at this moment is handed to the manager, which reports
            // progress itself.
            BeltatoBackend.instance.InAppPurchaseManager.StartRefresh(BeltatoBackend.instance.UserManager.User.email, onUpdate, () =>
            {
                onCompleted?.Invoke(1, DateTime.Now);
            }, () =>
            {
                onFailed?.Invoke((object[]) null);
            });
        }

        public override void StopDataRequest()
        {
            BeltatoBackend.instance.InAppPurchaseManager.StopRefresh();
            base.StopDataRequest();
        }
    }
}
