/*
 * Loads the table of contents for the current user's region from the remote API and stores it in
 * the local "TOC" table. DataRequest starts GetPageAndSaveData. Its callback empties the table and
 * hands the result nodes to InsertAndUpdatePageDataAsync, keyed on "id". It then records the
 * server time as the table's last refresh before raising onUpdate and onCompleted. A failed
 * request raises onFailed instead. TreatPageDataDict flattens each entry and its "children" array
 * into one list of string rows.
 */
using Beltato.Backend.Connector;
using SimpleJSON;
using System.Collections.Generic;
using Albeza.DataGateway;
namespace Beltato.Models
{
    public class TOCModel : SyncModel
    {
        #region Variables
        private readonly string _childrenKey = "children";
        #endregion
        #region Implemented methods

        /// <summary>
        /// Sets the table name and key columns that GetPageAndSaveData reads for its delete and
        /// insert, so it must run before DataRequest.
        /// </summary>
        public override void AInitialize()
        {
            base.AInitialize();

            _tableName = "TOC";

            _arrayWhereKeys = new[] { "id" };
        }

        public override void DataRequest(object[] p_params = null)
        {
            GetPageAndSaveData(BeltatoBackend.instance.UserManager.User.region);
        }
        #endregion
        #region Main methods
        private void GetPageAndSaveData(string p_region)
        {
            ConnectorManager.BeltatoAPI.Data.TOC.GetData(p_region, (p_source, p_eventArgs) =>
            {
                if (p_eventArgs.IsSuccess)
                {
                    //cleaning data before insert to avoid conflict
                    DeleteDataFromTable(new SqliteDelete(this._tableName));

                    //calls method that will translate dictionary to actual insert/update to the table.
                    this.InsertAndUpdatePageDataAsync<DBConnectionClasses.TOC>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys,
                        (a) =>
                        {
                            UpdateLastRefreshDateForTable(p_eventArgs.ServerCurrentTime, () =>
                            {
                                onUpdate?.Invoke(1);
                                // Completion is reported with the server's current time, not the
                                // device clock.
                                onCompleted?.Invoke(1, p_eventArgs.ServerCurrentTime);
                            });

                        });
                }
                else
                {
                    this.onFailed?.Invoke(null);
                }
            });
        }
        #endregion
        #region Overriden methods

        protected override List<Dictionary<string, string>> TreatPageDataDict(JSONNode p_pageDataJSON)
        {
            List<Dictionary<string, string>> listDictData = new List<Dictionary<string, string>>();

            for (int i = 0; i < p_pageDataJSON.Count; i++)
            {
                Dictionary<string, string> dictData = new Dictionary<string, string>();
                foreach (string currKey in p_pageDataJSON[i].Keys)
                {
                    // A "children" array is not stored as a column. Its items become separate
                    // rows, appended before the parent's row because the parent is only added
                    // after its keys are walked. For example, {id:1, children:[{id:2},{id:3}]}
                    // yields rows id 2, id 3, then id 1.
                    if (currKey == _childrenKey)
                        AddDataDictChild(p_pageDataJSON[i][currKey], listDictData);
                    else
                        dictData.Add(currKey, p_pageDataJSON[i][currKey]);
                }
                listDictData.Add(dictData);
            }
            return listDictData;
        }

        private void AddDataDictChild(JSONNode p_child, List<Dictionary<string, string>> P_listDictData)
        {
            for (int i = 0; i < p_child.Count; i++)
            {
                Dictionary<string, string> dictData = new Dictionary<string, string>();
                foreach (string currKey in p_child[i].Keys)
                    dictData.Add(currKey, p_child[i][currKey]);

                P_listDictData.Add(dictData);
            }
        }
        #endregion
    }
}
