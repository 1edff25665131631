/*
 * Refreshes the Security table: it asks the backend which rows were removed since the last
 * refresh, deletes them, then pages through changed rows between the last refresh and now,
 * upserting by cusip and symbol. Paging runs over a single sequence with no composite index, so a
 * failure reports just the page. When the last page is stored, the refresh time is set from the
 * server time before onCompleted fires.
 */
using System;
using System.Globalization;
using Beltato.Backend.Connector;
using DBConnectionClasses;
namespace Beltato.Models
{
	public class SecurityModel : RefreshModel
	{
		public override void AInitialize()
		{
			base.AInitialize();
			_tableName = "Security";
			_arrayWhereKeys = new string[] { "cusip", "symbol" };
		}
		
		public override void DataRequest(object[] p_params = null)
		{
			DateTime lastRefreshDate = GetLastRefreshDateAndHour(_tableName);
			DateTime currentDate = DateTime.Now;
			string __lastRefreshDate = lastRefreshDate.ToString(_dateFormat);
			string __currentDate = currentDate.ToString(_dateFormat);
			int __startingPageIndex = 0;

			// Only element 0 is read: the page to resume from.
			if (p_params != null)
			{
				__startingPageIndex = (int) p_params[0];
			}
			
			__lastRefreshDate = lastRefreshDate.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");
			__currentDate = currentDate.ToString(_dateHourFormat).Replace(" ", "/").Replace(":", "-");

			
			// The deletion check gets the last refresh time in a fixed yyyy-MM-dd/HH-mm-ss pattern
			// with invariant culture, independent of _dateHourFormat and the current culture,
			// while paging uses the strings built above.
			CheckForDeletedData(BeltatoBackend.instance.UserManager.User.region,
				lastRefreshDate.ToString("yyyy-MM-dd/HH-mm-ss", CultureInfo.InvariantCulture), () =>
				{
					GetPageAndSaveData(__startingPageIndex, __lastRefreshDate, __currentDate);
				});
		}
		
		public override void SetArrayCompositeIndex(string[] p_arrayCompositeIndex)
		{
			// Security table does not need p_arrayCompositeIndex because the indexes are indeed there.
		}

		protected override void CheckForDeletedData(string p_region, string p_lastRefreshDateString, Action p_callbackFinish)
		{
			ConnectorManager.BeltatoAPI.Data.Security.CheckForDeletedData(p_region, p_lastRefreshDateString, (p_source, p_eventArgs) =>
			{
				if (!p_eventArgs.IsSuccess)
				{
					// Nothing is stored yet, so a retry starts at page 0.
					onFailed?.Invoke(new object[] { 0 });
					return;
				}
				DeleteWrongTableData(p_eventArgs.ListDataToDelete, p_callbackFinish);
			});
		}
		
		private void GetPageAndSaveData(int p_pageIndex, string p_lastRefreshDateString, string p_currentDateString)
		{
			ConnectorManager.BeltatoAPI.Data.Security.GetData(p_pageIndex, p_lastRefreshDateString, p_currentDateString, (p_source, p_eventArgs) =>
			{
				if (p_eventArgs.IsSuccess)
				{
					InsertAndUpdatePageDataAsync<DBConnectionClasses.Security>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, p_isSuccess =>
					{
						// TotalPages 0 counts as the last page: no progress is reported, but the
						// refresh time is still updated.
						if (p_pageIndex >= p_eventArgs.TotalPages - 1)
						{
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
							GetPageAndSaveData(p_pageIndex + 1, p_lastRefreshDateString, p_currentDateString);
						}
					});
				}
				else
				{
					onFailed?.Invoke(new object[] { p_pageIndex });
				}
			});
		}
	}
}
