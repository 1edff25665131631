/*
 * Downloads the SecurityFilter table page by page, with no date range or composite index, and
 * upserts each page keyed by cusip, scenario, level and region. Each page is requested only after
 * the previous one is stored; after the last page, the refresh time comes from the server clock
 * and onCompleted gets the page count.
 */
using Beltato.Backend.Connector;
using DBConnectionClasses;

namespace Beltato.Models
{
    public class SecurityFilterModel : RefreshModel
	{
		public override void AInitialize()
		{
			base.AInitialize();
			_tableName = "SecurityFilter";
			_arrayWhereKeys = new string[] { "cusip", "scenario", "level", "region" };
		}

		public override void DataRequest(object[] p_params)
		{
            int startingPageIndex = 0;

            // A retry passes the page reported by onFailed in element 0.
            if (p_params != null)
            {
                startingPageIndex = (int)p_params[0];
            }

            GetPageAndSaveData(startingPageIndex);
        }

		private void GetPageAndSaveData(int p_pageIndex)
		{
			ConnectorManager.BeltatoAPI.Data.SecurityFilter.GetData(p_pageIndex, (p_source, p_eventArgs) =>
			{
				if (p_eventArgs.IsSuccess)
                {
                    InsertAndUpdatePageDataAsync<DBConnectionClasses.SecurityFilter>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, p_isSuccess =>
                    {
                        // With TotalPages 2 starting at 0, page 0 reports 1 and fetches page 1,
                        // which reports 2 and completes; with TotalPages 0 it completes at once
                        // without progress.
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
                            GetPageAndSaveData(p_pageIndex + 1);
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
