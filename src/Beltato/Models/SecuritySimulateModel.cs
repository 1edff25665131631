/*
 * Updates the SimulateSecurities data for the user's region: a deletion check removes rows the
 * server marks as gone, then one request returns the full region set, which is upserted by cusip
 * and symbol. The refresh time is then taken from the server, and both progress and completion
 * report one page. Any failure calls onFailed with null, since a single request leaves nothing to
 * resume.
 */
using System;
using Beltato.Backend.Connector;
using DBConnectionClasses;

namespace Beltato.Models
{
    public class SecuritySimulateModel : SyncModel
    {
        public override void AInitialize()
        {
            base.AInitialize();
            _tableName = "SimulateSecurities";
            _arrayWhereKeys = new string[] {"cusip", "symbol"};
        }

        public override void DataRequest(object[] p_params)
        {
            // Unlike the paged models, this sends the last refresh time in _dateFormat, without
            // the slash and dash substitution.
            string __lastRefreshDate = GetLastRefreshDateAndHour(_tableName).ToString(_dateFormat);

            CheckForDeletedData(BeltatoBackend.instance.UserManager.User.region, __lastRefreshDate, () =>
            {
                // The region is read again here, when the deletion check finishes.
                GetPageAndSaveData(BeltatoBackend.instance.UserManager.User.region);
            });
        }

        private void GetPageAndSaveData(string p_region)
        {
            ConnectorManager.BeltatoAPI.Data.SecuritySimulate.GetData(p_region, (p_source, p_eventArgs) =>
            {
                if (p_eventArgs.IsSuccess)
                {
                    InsertAndUpdatePageDataAsync<DBConnectionClasses.SimulateSecurities>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, p_isSuccess =>
                    {
                        UpdateLastRefreshDateForTable(p_eventArgs.ServerCurrentTime, () =>
                        {
                            // Progress is reported only after the refresh time is saved.
                            onUpdate?.Invoke(1);
                            onCompleted?.Invoke(1, p_eventArgs.ServerCurrentTime);
                        });
                    });
                }
                else
                {
                    onFailed?.Invoke((object[]) null);
                }
            });
        }

        protected override void CheckForDeletedData(string p_region, string p_lastRefreshDateString, Action p_callbackFinish)
        {
            ConnectorManager.BeltatoAPI.Data.SecuritySimulate.CheckForDeletedData(p_region, p_lastRefreshDateString, (p_source, p_eventArgs) =>
            {
                if (!p_eventArgs.IsSuccess)
                {
                    onFailed?.Invoke((object[]) null);
                    return;
                }
                DeleteWrongTableData(p_eventArgs.ListDataToDelete, p_callbackFinish);
            });
        }
    }
}
