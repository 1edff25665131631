/*
 * Keeps the local composite index table in step with the server for the user's region. It uses the
 * same refresh cycle as the balance sheet model but over a single run of pages: read the last
 * refresh time, delete the rows the server marks as wrong, then fetch and save pages one at a
 * time. After the last page it stores the server time as the new refresh time. Dates are sent in
 * date-only form.
 */
using System;
using Beltato.Backend.Connector;
using DBConnectionClasses;
using SimpleJSON;
using Albeza;
using Albeza.DataGateway;

namespace Beltato.Models
{
    public class CompositeIndexModel : RefreshModel
	{

        #region Public Functions
        public override void AInitialize()
        {
            base.AInitialize();

            _tableName = "CompositeIndex";
            // Match columns for the insert-or-update, so an incoming row replaces a stored one
            // with the same code, date and frequency.
            _arrayWhereKeys = new string[] { "code", "date", "frequency" };
        }

        public override void DataRequest(object[] p_params = null)
        {
            // Unlike the balance sheet model, this request uses day precision. Rows from earlier
            // the same day are asked for again on the next run.
            string __lastRefreshDate = GetLastRefreshDateAndHour(_tableName).ToString(_dateFormat);
            string __currentDate = DateTime.Now.ToString(_dateFormat);
            int __startingPageIndex = 0;
            if (p_params != null)
            {
                // The resume position is the single page index this model puts in its onFailed
                // array.
                __startingPageIndex = (int)p_params[0];
            }

            CheckForDeletedData(BeltatoBackend.instance.UserManager.User.region, __lastRefreshDate,
                () =>
                {
                    GetPageAndSaveData(__startingPageIndex, __lastRefreshDate, __currentDate);
                });
        }

        /// <summary>
        /// Left empty because this model pages over the whole table rather than per composite index
        /// entry.
        /// </summary>
        public override void SetArrayCompositeIndex(string[] p_arrayCompositeIndex)
        {
        }
        #endregion

        #region Private Functions
        protected override void CheckForDeletedData(string p_region, string p_lastRefreshDateString, Action p_callbackFinish)
        {
            ConnectorManager.BeltatoAPI.Data.CompositeIndex.CheckForDeletedData(p_region, p_lastRefreshDateString, (p_source, p_eventArgs) =>
            {
                if (!p_eventArgs.IsSuccess)
                {
                    // A failure while checking for deleted rows reports page 0, so a retry starts
                    // from the beginning.
                    onFailed?.Invoke(new object[] { 0 });
                    return;
                }
                DeleteWrongTableData(p_eventArgs.ListDataToDelete, p_callbackFinish);
            });
        }

        private void GetPageAndSaveData(int p_pageIndex, string p_lastRefreshDateString, string p_currentDateString)
        {
            ConnectorManager.BeltatoAPI.Data.CompositeIndex.GetData(p_pageIndex, p_lastRefreshDateString, p_currentDateString,

                (p_source, p_eventArgs) =>
                {
                    if (p_eventArgs.IsSuccess)
                    {
                        InsertAndUpdatePageDataAsync<CompositeIndex>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, (bool dataChanged) =>
                        {
                            // With TotalPages 2, page 0 reports 1 and fetches page 1. Page 1
                            // reports 2, stores the refresh time, then calls onCompleted(2, server
                            // time). With TotalPages 0 the first page ends the run and onUpdate is
                            // not called.
                            if (p_pageIndex >= p_eventArgs.TotalPages - 1)
                            {
                                if (p_eventArgs.TotalPages != 0)
                                {
                                    onUpdate?.Invoke(p_pageIndex + 1);
                                }

                                UpdateLastRefreshDateForTable(p_eventArgs.ServerCurrentTime, () =>
                                {
                                    onCompleted?.Invoke(p_eventArgs.TotalPages, p_eventArgs.ServerCurrentTime);
                                });
                            }
                            else
                            {
                                onUpdate?.Invoke(p_pageIndex + 1);
                                GetPageAndSaveData(p_pageIndex + 1, p_lastRefreshDateString, p_currentDateString);
                            }
                        });
                    }
                    else
                    {
                        // The failed page goes out in the layout DataRequest reads back, so
                        // passing it to DataRequest retries that page.
                        onFailed?.Invoke(new object[] { p_pageIndex });
                    }
                });
        }
        #endregion
    }
}
