/*
 * Keeps the local Xignite_CyrivexlRange table current: rows the server lists for deletion since
 * the last refresh are removed, then changed rows are fetched page by page for each composite
 * index and upserted on symbol, date and YYYYQ. Each request waits for the previous page to be
 * stored. The run ends by stamping the table with the server's time and reporting the page count
 * of the final index.
 */
using System;
using Beltato.Backend.Connector;
using DBConnectionClasses;
namespace Beltato.Models
{
	/// <summary>
	/// Same composite-index paging as EquityHistory, for the Xignite_CyrivexlRange table.
	/// </summary>
	public class XigniteCyrivexlRangeModel : RefreshModel
	{
		public override void AInitialize()
		{
			base.AInitialize();
			_tableName = "Xignite_CyrivexlRange";
			_arrayWhereKeys = new string[] {"symbol", "date", "YYYYQ"};
		}
		
		public override void DataRequest(object[] p_params = null)
		{
			DateTime lastRefreshDate = GetLastRefreshDateAndHour(_tableName);
			DateTime currentDate = DateTime.Now;
			string __lastRefreshDate = lastRefreshDate.ToString(_dateFormat);
			string __currentDate = currentDate.ToString(_dateFormat);
			int __startingPageIndex = 0;
			int __startingCompositeIndexIndex = 0;

			// p_params holds the page first and the composite index position second, the order
			// onFailed reports.
			if (p_params != null)
			{
				__startingPageIndex = (int) p_params[0];
				__startingCompositeIndexIndex = (int) p_params[1];
			}
			
			// These overwrite the _dateFormat strings above; only these hour-level values go to
			// the server.
			__lastRefreshDate = lastRefreshDate.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");
			__currentDate = currentDate.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");

			CheckForDeletedData(BeltatoBackend.instance.UserManager.User.region, __lastRefreshDate, () =>
			{
				GetPageAndSaveData(__startingCompositeIndexIndex, __startingPageIndex, __lastRefreshDate, __currentDate);
			});
		}
		
		public override void SetArrayCompositeIndex(string[] p_arrayCompositeIndex)
		{
			// Must be called with at least one index before DataRequest, since paging reads
			// element 0 or the resume position.
			_arrayCompositeIndex = p_arrayCompositeIndex;
		}

		protected override void CheckForDeletedData(string p_region, string p_lastRefreshDateString, Action p_callbackFinish)
		{
			// The deletion check goes through the SharesOutstanding connector, not the
			// XigniteCyrivexlRange one.
			ConnectorManager.BeltatoAPI.Data.SharesOutstanding.CheckForDeletedData(p_region, p_lastRefreshDateString, (p_source, p_eventArgs) =>
			{
				if (!p_eventArgs.IsSuccess)
				{
					// Failure before any page is stored resumes from page 0 of index 0.
					onFailed?.Invoke(new object[] { 0, 0 });
					return;
				}
				DeleteWrongTableData(p_eventArgs.ListDataToDelete, p_callbackFinish);
			});
		}
		
		private void GetPageAndSaveData(int p_compositeIndexIndex, int p_pageIndex, string p_lastRefreshDateString, string p_currentDateString)
		{
			ConnectorManager.BeltatoAPI.Data.XigniteCyrivexlRange.GetData(_arrayCompositeIndex[p_compositeIndexIndex], p_pageIndex, p_lastRefreshDateString, p_currentDateString, (p_source, p_eventArgs) =>
			{
				if (p_eventArgs.IsSuccess)
				{
					InsertAndUpdatePageDataAsync<DBConnectionClasses.Xignite_CyrivexlRange>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, p_isSuccess =>
					{
						if (p_pageIndex >= p_eventArgs.TotalPages - 1)
						{
							// Page counts reset per index: after the last page of one index, the
							// next index starts at page 0, and progress restarts from 1.
							if (p_compositeIndexIndex >= _arrayCompositeIndex.Length - 1)
							{
								if (p_eventArgs.TotalPages != 0)
									onUpdate?.Invoke(p_pageIndex + 1);

								UpdateLastRefreshDateForTable(p_eventArgs.ServerCurrentTime, () =>
								{
									// onCompleted receives the page count of the final index only.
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
