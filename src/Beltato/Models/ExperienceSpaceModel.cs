/*
 * Fetches the whole ExperienceSpace data set in one request and upserts it into the local table
 * keyed by scenario, level and region. After the rows are stored, the table's refresh time is set
 * from the server clock, and only then are progress and completion each reported as a single page.
 */
using Beltato.Backend.Connector;
using DBConnectionClasses;

namespace Beltato.Models
{
    public class ExperienceSpaceModel : SyncModel
    {
        public override void AInitialize()
        {
            base.AInitialize();
            _tableName = "ExperienceSpace";
            _arrayWhereKeys = new string[] {"scenario", "level", "region"};
        }

        public override void DataRequest(object[] p_params)
        {
            GetPageAndSaveData();
        }
        
        private void GetPageAndSaveData()
        {
            ConnectorManager.BeltatoAPI.Data.ExperienceSpace.GetData((p_source, p_eventArgs) =>
            {
                if (p_eventArgs.IsSuccess)
                {
                    InsertAndUpdatePageDataAsync<DBConnectionClasses.ExperienceSpace>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, p_isSuccess =>
                    {
                        UpdateLastRefreshDateForTable(p_eventArgs.ServerCurrentTime, () =>
                        {
                            onUpdate?.Invoke(1);
                            onCompleted?.Invoke(1, p_eventArgs.ServerCurrentTime);
                        });
                    });
                }
                else
                {
                    // Null rather than a position, since there is no page to resume from.
                    onFailed?.Invoke((object[]) null);
                }
            });
        }
    }
}
