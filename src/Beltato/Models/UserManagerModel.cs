/*
 * Adapts the user manager's refresh to the model callbacks. DataRequest starts a refresh for the
 * current user's email, passes onUpdate through, and raises onCompleted with the local device time
 * or raises onFailed. StopDataRequest stops the refresh before running the base stop.
 */
using Beltato.Backend.Connector;
using UnityEngine;

namespace Beltato.Models
{
    public class UserManagerModel : ConnectionModel
    {
        public override void AInitialize() { }

        public override void DataRequest(object[] p_params)
        {
            BeltatoBackend.instance.UserManager.StartRefresh(BeltatoBackend.instance.UserManager.User.email, onUpdate,
                () =>
                {
                    onCompleted?.Invoke(1, System.DateTime.Now);
                },
                () =>
                {
                    onFailed?.Invoke(null);
                });
        }

        public override void StopDataRequest()
        {
            BeltatoBackend.instance.UserManager.StopRefresh();

            base.StopDataRequest();
        }
    }
}
