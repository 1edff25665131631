/*
 * Loads the table linking composite indexes to regions in one request, without pages, refresh
 * dates or deletions. It also reads back the composite index names stored for a region.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using DBConnectionClasses;
using SimpleJSON;
using Albeza;
using Albeza.DataGateway;

namespace Beltato.Models
{
    public class CompositeIndexPerRegionModel : RefreshModel
	{

        #region Public Functions
        public override void AInitialize()
        {
            base.AInitialize();

            _tableName = "CompositeIndexPerRegion";
            _arrayWhereKeys = new string[] { "compositeIndex", "region" };
        }

        public override void DataRequest(object[] p_params = null)
        {
            ConnectorManager.BeltatoAPI.Data.CompositeIndexPerRegion.GetData((p_source, p_eventArgs) =>
            {
                if (p_eventArgs.IsSuccess)
                {
					InsertAndUpdatePageDataAsync<CompositeIndexPerRegion>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, (bool dataChanged) =>
	                {
						if (onCompleted != null)
						{
							// Completion is reported as one page with the device's local time,
							// since this response has no server time or page count to pass on.
							onCompleted(1, DateTime.Now);
						}
	                });
				}
                else
                {
                    // A null position means there is nothing to resume, so a retry is a full
                    // DataRequest.
                    onFailed?.Invoke(null);
                }
            });
        }

        /// <summary>
        /// Runs synchronously on the calling thread. The result is a plain string array, the shape
        /// SetArrayCompositeIndex accepts.
        /// </summary>
        public string[] GetCompositeIndexPerRegion(string p_region)
        {
            SqliteSelect selectCompositeIndex = new SqliteSelect(_tableName);
            selectCompositeIndex.AddSqliteKey("region", SelectType.NONE);
            selectCompositeIndex.AddSqliteKey("compositeIndex", SelectType.NONE);
            selectCompositeIndex.AddSqliteWhere("region", p_region, WhereType.EQUAL);
            List<Dictionary<string, string>> __listDatas = SelectDataFromTable(selectCompositeIndex);

            List<string> __listArray = new List<string>();
            for(int i = 0; i < __listDatas.Count; i++)
            {
                __listArray.Add(__listDatas[i]["compositeIndex"]);
            }

            return __listArray.ToArray();
        }
        #endregion
    }
}
