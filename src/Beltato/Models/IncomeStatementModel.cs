/*
 * Refreshes the local IncomeStatement table: once the server-listed deletions since the last
 * refresh are applied, changed statements are fetched page by page for each composite index in
 * turn and upserted on symbol, asOfDate, reportDate, reportType and YYYYQ. Requests are chained
 * through callbacks, so only one page is in flight at a time. The last page of the last index
 * stamps the table with the server time and raises onCompleted; a failure hands onFailed the page
 * and index to resume from.
 */
using System;
using Beltato.Backend.Connector;
using DBConnectionClasses;
namespace Beltato.Models
{
    public class IncomeStatementModel : RefreshModel
    {
        public override void AInitialize()
        {
            base.AInitialize();
            _tableName = "IncomeStatement";
			_arrayWhereKeys = new string[] {"symbol", "asOfDate", "reportDate", "reportType", "YYYYQ"};
        }

		public override void DataRequest(object[] p_params = null)
		{
			DateTime lastRefreshDate = GetLastRefreshDateAndHour(_tableName);
			DateTime currentDate = DateTime.Now;
			string __lastRefreshDate = lastRefreshDate.ToString(_dateFormat);
			string __currentDate = currentDate.ToString(_dateFormat);
			int __startingPageIndex = 0;
            int __startingCompositeIndexIndex = 0;
            
			if (p_params != null)
			{
				// The pair comes from onFailed: page first, then composite index position.
				__startingPageIndex = (int) p_params[0];
                __startingCompositeIndexIndex = (int) p_params[1];
			}
			
			// Only these slash- and dash-separated hour-level strings are sent; the _dateFormat
			// values above are replaced.
			__lastRefreshDate = lastRefreshDate.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");
			__currentDate = currentDate.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");
			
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
	        ConnectorManager.BeltatoAPI.Data.IncomeStatement.CheckForDeletedData(p_region, p_lastRefreshDateString, (p_source, p_eventArgs) =>
	        {
		        if (!p_eventArgs.IsSuccess)
		        {
			        // A failed deletion check has stored no page yet, so the retry position is
			        // page 0 of index 0.
			        onFailed?.Invoke(new object[] { 0, 0 });
			        return;
		        }
		        DeleteWrongTableData(p_eventArgs.ListDataToDelete, p_callbackFinish);
	        });
        }
        
		private void GetPageAndSaveData(int p_compositeIndexIndex, int p_pageIndex, string p_lastRefreshDateString, string p_currentDateString)
		{
            ConnectorManager.BeltatoAPI.Data.IncomeStatement.GetData(_arrayCompositeIndex[p_compositeIndexIndex], p_pageIndex, p_lastRefreshDateString, p_currentDateString, (p_source, p_eventArgs) =>
            {
                if (p_eventArgs.IsSuccess)
                {
                    InsertAndUpdatePageDataAsync<DBConnectionClasses.IncomeStatement>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, p_isSuccess =>
                    {
                        // The last page of an index is TotalPages - 1; with TotalPages 4 on index
                        // 0 of 3, page 3 reports 4 and requests index 1 at page 0.
                        if (p_pageIndex >= p_eventArgs.TotalPages - 1)
						{
                            if (p_compositeIndexIndex >= _arrayCompositeIndex.Length - 1)
                            {
							    // Progress is skipped when the final index returned no pages.
							    if (p_eventArgs.TotalPages != 0)
                                    onUpdate?.Invoke(p_pageIndex + 1);

							    UpdateLastRefreshDateForTable(p_eventArgs.ServerCurrentTime, () =>
							    {
								    // The page count passed on is that of the final index, not a
								    // total over all indexes.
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
