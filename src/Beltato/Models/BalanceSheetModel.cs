/*
 * Keeps the local balance sheet table in step with the server for the user's region. DataRequest
 * reads the table's last refresh time, has the server list rows to delete, and removes them
 * through DeleteWrongTableData. It then walks every page of every composite index entry in order,
 * saving each page before it asks for the next. After the last page of the last entry it stores
 * the server's current time as the new refresh time. Progress goes out through onUpdate, success
 * through onCompleted and failure through onFailed.
 */
using System;
using Beltato.Backend.Connector;
using DBConnectionClasses;
using SimpleJSON;
using Albeza;
using Albeza.DataGateway;

namespace Beltato.Models
{
    /// <summary>
    /// Differs from the composite index model by paging over two levels: each composite index entry
    /// has its own run of pages.
    /// </summary>
    public class BalanceSheetModel : RefreshModel
	{

        #region Public Functions
        public override void AInitialize()
        {
            base.AInitialize();

            _tableName = "BalanceSheet";
            // Match columns given to the gateway's insert-or-update, so an incoming row is treated
            // as the same record as a stored one when all five values agree.
            _arrayWhereKeys = new string[] { "symbol", "asOfDate", "reportDate", "reportType", "YYYYQ" };
        }

        public override void DataRequest(object[] p_params = null)
        {
            // Comes back as DateTime.MinValue when no LastRefreshDate row exists for this table
            // and region, so the first run asks from the earliest possible time.
            DateTime __lastRefreshDateFromTalbe = GetLastRefreshDateAndHour(_tableName);
            DateTime __currentDateRef = DateTime.Now;
            string __lastRefreshDate = __lastRefreshDateFromTalbe.ToString(_dateFormat);
            string __currentDate = __currentDateRef.ToString(_dateFormat);

            int __startingPageIndex = 0;
            int __startingCompositeIndexIndex = 0;
            // Resumes a stopped run. The layout is the one GetPageAndSaveData passes to onFailed:
            // page index first, composite index position second, both boxed ints.
            if (p_params != null)
            {
                __startingPageIndex = (int)p_params[0];
                __startingCompositeIndexIndex = (int)p_params[1];
            }

            // Only these hour-precision strings reach the server. The space becomes "/" and colons
            // become "-", so a time part 14:05:09 is sent as 14-05-09.
            __lastRefreshDate = __lastRefreshDateFromTalbe.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");
            __currentDate = __currentDateRef.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");

            // Stale rows are deleted before any paging starts, so the pages saved afterwards are
            // never removed by this pass.
            CheckForDeletedData(BeltatoBackend.instance.UserManager.User.region, __lastRefreshDate,
                () =>
                {
                    GetPageAndSaveData(__startingCompositeIndexIndex, __startingPageIndex, __lastRefreshDate, __currentDate);
                }
            );
        }

        public override void SetArrayCompositeIndex(string[] p_arrayCompositeIndex)
        {
            _arrayCompositeIndex = p_arrayCompositeIndex;
        }
        #endregion

        #region Private Functions
        protected override void CheckForDeletedData(string p_region, string p_lastRefreshDateString, Action p_callbackFinish)
        {
            ConnectorManager.BeltatoAPI.Data.BalanceSheet.CheckForDeletedData(p_region, p_lastRefreshDateString, (p_source, p_eventArgs) =>
            {
                if (!p_eventArgs.IsSuccess)
                {
                    // A failure here reports position {0, 0}, so a retry through DataRequest
                    // starts from the first page of the first entry.
                    onFailed?.Invoke(new object[] { 0, 0 });
                    return;
                }
                DeleteWrongTableData(p_eventArgs.ListDataToDelete, p_callbackFinish);
            });
        }

        private void GetPageAndSaveData(int p_compositeIndexIndex, int p_pageIndex, string p_lastRefreshDateString, string p_currentDateString)
        {
            // _arrayCompositeIndex must already hold at least p_compositeIndexIndex + 1 entries,
            // either the default from DatabaseModel or a set from SetArrayCompositeIndex.
            ConnectorManager.BeltatoAPI.Data.BalanceSheet.GetData(_arrayCompositeIndex[p_compositeIndexIndex], p_pageIndex, p_lastRefreshDateString, p_currentDateString,
                (p_source, p_eventArgs) =>
                {
                    if (p_eventArgs.IsSuccess)
                    {
                        InsertAndUpdatePageDataAsync<BalanceSheet>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, (bool dataChanged) =>
                        {
                            // In case it's the last page of the last composite index amount
                            if (p_pageIndex >= p_eventArgs.TotalPages - 1)
                            {
                                // In case it's also the last possible composite index amount
                                if (p_compositeIndexIndex >= _arrayCompositeIndex.Length - 1)
                                {
                                    // With TotalPages 0, page 0 still passes the check above (0 >=
                                    // -1), so the run ends without reporting a page that was never
                                    // received.
                                    if (p_eventArgs.TotalPages != 0)
                                    {
                                        onUpdate?.Invoke(p_pageIndex + 1);
                                    }

                                    // The refresh time is written only once every page of every
                                    // entry is saved. A run that fails partway leaves the old time
                                    // in place.
                                    UpdateLastRefreshDateForTable(p_eventArgs.ServerCurrentTime, () =>
                                    {
                                        onCompleted?.Invoke(p_eventArgs.TotalPages, p_eventArgs.ServerCurrentTime);
                                    });
                                }
                                else
                                {
                                    onUpdate?.Invoke(p_pageIndex + 1);
                                    // With two entries and 3 pages each, the order is entry 0
                                    // pages 0, 1, 2, then entry 1 pages 0, 1, 2. onUpdate restarts
                                    // at 1 for each entry.
                                    GetPageAndSaveData(p_compositeIndexIndex + 1, 0, p_lastRefreshDateString, p_currentDateString);
                                }
                            }
                            else
                            {
                                onUpdate?.Invoke(p_pageIndex + 1);
                                GetPageAndSaveData(p_compositeIndexIndex, p_pageIndex + 1, p_lastRefreshDateString, p_currentDateString);
                            }
                        });
                    }
                    else
                    {
                        // The failed position goes out in the layout DataRequest reads back, so
                        // passing this array to DataRequest retries the same page.
                        onFailed?.Invoke(new object[] { p_pageIndex, p_compositeIndexIndex });
                    }
                }
            );
        }
        #endregion
    }
}
