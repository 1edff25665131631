/*
 * Brings the local EquityHistory table up to date with the backend. DataRequest first has the
 * server list rows removed since the last refresh and deletes them locally, and only then pages
 * through changed rows between the last refresh and now, one composite index after another. Each
 * page is upserted on symbol and date before the next request is sent. After the last page of the
 * last index, the table's refresh time is set from the server clock and onCompleted fires; a
 * failure reports a resume position through onFailed.
 */
using System;
using Beltato.Backend.Connector;
using DBConnectionClasses;

namespace Beltato.Models
{
    public class EquityHistoryModel : RefreshModel
    {
        public override void AInitialize()
        {
            base.AInitialize();
            _tableName = "EquityHistory";
            _arrayWhereKeys = new string[] { "symbol", "date" };
        }
        
        public override void DataRequest(object[] p_params = null)
        {
            DateTime lastRefreshDate = GetLastRefreshDateAndHour(_tableName);
            DateTime currentDate = DateTime.Now;
            string __lastRefreshDate = lastRefreshDate.ToString(_dateFormat);
            string __currentDate = currentDate.ToString(_dateFormat);
            int __startingPageIndex = 0;
            int __startingCompositeIndexIndex = 0;
            
            // On retry p_params carries what onFailed reported: the page in element 0 and the
            // composite index position in element 1.
            if (p_params != null)
            {
                __startingPageIndex = (int) p_params[0];
                __startingCompositeIndexIndex = (int) p_params[1];
            }
            
            // The server receives the hour-level time with spaces turned into slashes and colons
            // into dashes, so neither character reaches the request.
            __lastRefreshDate = lastRefreshDate.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");
            __currentDate = currentDate.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");
            
            // Paging starts only inside the deletion callback, so stale rows are removed before
            // new pages are written.
            CheckForDeletedData(BeltatoBackend.instance.UserManager.User.region, __lastRefreshDate, () =>
            {
                GetPageAndSaveData(__startingCompositeIndexIndex, __startingPageIndex, __lastRefreshDate, __currentDate);
            });
        }

        public override void SetArrayCompositeIndex(string[] p_arrayCompositeIndex)
        {
            _arrayCompositeIndex = p_arrayCompositeIndex;
        }

        protected override void CheckForDeletedData(string p_region, string p_lastRefreshDateString, Action p_callbackFinish)
        {
            ConnectorManager.BeltatoAPI.Data.EquityHistory.CheckForDeletedData(p_region, p_lastRefreshDateString, (p_source, p_eventArgs) =>
            {
                if (!p_eventArgs.IsSuccess)
                {
                    // Nothing has been fetched yet, so a retry starts from the first page of the first index.
                    onFailed?.Invoke(new object[] { 0, 0 });
                    return;
                }
                DeleteWrongTableData(p_eventArgs.ListDataToDelete, p_callbackFinish);
            });
        }
        
        private void GetPageAndSaveData(int p_compositeIndexIndex, int p_pageIndex, string p_lastRefreshDateString, string p_currentDateString)
        {
            // _arrayCompositeIndex must have been set through SetArrayCompositeIndex with an
            // element at this position.
            ConnectorManager.BeltatoAPI.Data.EquityHistory.GetData(_arrayCompositeIndex[p_compositeIndexIndex], p_pageIndex, p_lastRefreshDateString, p_currentDateString, (p_source, p_eventArgs) =>
            {
                if (p_eventArgs.IsSuccess)
                {
                    InsertAndUpdatePageDataAsync<DBConnectionClasses.EquityHistory>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, p_isSuccess =>
                    {
                        // Example with two indexes of 3 pages each: pages 0 and 1 report 1 and 2
                        // and fetch on, page 2 reports 3 and moves to index 1 at page 0, and page
                        // 2 there ends the run; TotalPages 0 also passes this test.
                        if (p_pageIndex >= p_eventArgs.TotalPages - 1)
                        {
                            if (p_compositeIndexIndex >= _arrayCompositeIndex.Length - 1)
                            {
                                // An empty final index reports no progress but still updates the
                                // refresh time.
                                if (p_eventArgs.TotalPages != 0)
                                    onUpdate?.Invoke(p_pageIndex + 1);

                                UpdateLastRefreshDateForTable(p_eventArgs.ServerCurrentTime, () =>
                                {
                                    onCompleted?.Invoke(p_eventArgs.TotalPages, p_eventArgs.ServerCurrentTime);
                                });
                            }
                            else
                            {
                                onUpdate?.Invoke(p_pageIndex + 1);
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
                    onFailed?.Invoke(new object[] { p_pageIndex, p_compositeIndexIndex });
                }
            });
        }
    }
}
