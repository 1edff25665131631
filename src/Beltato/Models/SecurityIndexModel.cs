/*
 * Pages through the SecurityIndex table from the backend, upserting rows keyed by composite code
 * and cusip, one page after another until TotalPages is reached. There is no deletion check and no
 * date range. It also clears all three callbacks itself in ClearEvents.
 */
using Beltato.Backend.Connector;
using DBConnectionClasses;

namespace Beltato.Models
{
	public class SecurityIndexModel : RefreshModel
	{
		public override void AInitialize()
		{
			base.AInitialize();
			_tableName = "SecurityIndex";
			_arrayWhereKeys = new string[] {"compositeCode", "cusip"};
		}
		
		public override void DataRequest(object[] p_params = null)
		{
            int startingPageIndex = 0;

            // A retry resumes from the page in element 0.
            if (p_params != null)
            {
                startingPageIndex = (int)p_params[0];
            }

            GetPageAndSaveData(startingPageIndex);
        }

        public override void SetArrayCompositeIndex(string[] p_arrayCompositeIndex)
        {
			// SecurityIndex table does not need p_arrayCompositeIndex because the indexes are indeed there.
        }

		private void GetPageAndSaveData(int p_pageIndex)
		{
			ConnectorManager.BeltatoAPI.Data.SecurityIndex.GetData(p_pageIndex, (p_source, p_eventArgs) =>
			{
				if (p_eventArgs.IsSuccess)
				{
					InsertAndUpdatePageDataAsync<DBConnectionClasses.SecurityIndex>(p_eventArgs.NodeResults, _tableName, _arrayWhereKeys, p_isSuccess =>
					{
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
					// Only the failing page is reported, matching what DataRequest reads back.
					onFailed?.Invoke(new object[] { p_pageIndex });
				}
			});
		}

        public override void ClearEvents()
        {
            // A page callback still in flight afterwards finds the delegates null and reports
            // nothing, though it still goes on to request the next page.
            onCompleted = null;
            onFailed = null;
            onUpdate = null;
        }
    }
}
