/*
 * Asks the backend how many pages a full refresh would download across the table names in
 * _arrayRefreshModels. For each table it builds one entry per composite index, holding the index,
 * the user's region and the date and time range from that table's last refresh to now, then sends
 * the whole map in one request. The total arrives as a float through the success callback.
 */
using System;
using System.Collections.Generic;
using Beltato.Backend.Connector;
using DBConnectionClasses;
using UnityEngine;

namespace Beltato.Models
{
	public class TotalPagesRefreshModel : BaseModelProvider
	{
		public override void AInitialize()
		{
			base.AInitialize();
		}

		private Dictionary<string, List<Dictionary<string, string>>> InitializeDictRefreshModels(string[] p_compositeIndexes)
		{
			Dictionary<string, List<Dictionary<string, string>>> __dict = new Dictionary<string, List<Dictionary<string, string>>>();
			
			for (int i = 0; i < _arrayRefreshModels.Length; i++)
			{
				List<Dictionary<string, string>> __listValue = new List<Dictionary<string, string>>();
				for (int j = 0; j < p_compositeIndexes.Length; j++)
				{
					Dictionary<string, string> __dictCompositeIndexValue = new Dictionary<string, string>();
					__dictCompositeIndexValue.Add("index", p_compositeIndexes[j]);
					__dictCompositeIndexValue.Add("region", BeltatoBackend.instance.UserManager.User.region);
					
					// Splitting on the space yields the date part first and the time part second;
					// the first goes to iniDate and endDate, the second to iniTime and endTime,
					// with the end values taken from the current time in the same pattern.
					string[] __splitDate = GetLastRefreshDateAndHour(_arrayRefreshModels[i]).ToString("yyyy-MM-dd HH:mm:ss").Split(' ');
					// The current time is read once per entry, so entries built across a second
					// boundary can carry different end times.
					string[] __endSplitDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss").Split(' ');
					
					for (int j_date = 0; j_date < __splitDate.Length; j_date++)
					{
						if (j_date == 0)
						{
							__dictCompositeIndexValue.Add("iniDate", __splitDate[j_date]);
							__dictCompositeIndexValue.Add("endDate", __endSplitDate[j_date]);
						}
						else
						{
							__dictCompositeIndexValue.Add("iniTime", __splitDate[j_date]);
							__dictCompositeIndexValue.Add("endTime", __endSplitDate[j_date]);
						}
					}
					
					__listValue.Add(__dictCompositeIndexValue);
				}
				
				// Dictionary.Add throws if the table list holds a duplicate name.
				__dict.Add(_arrayRefreshModels[i], __listValue);
			}
			
			return __dict;
		}
		
		public void GetRefreshModelTotalPagesToDownload(string[] p_compositeIndexes, Action<float> p_callbackSuccess, Action p_callbackFailed)
		{
			ConnectorManager.BeltatoAPI.Data.TotalPagesRefresh.GetTotalPages(InitializeDictRefreshModels(p_compositeIndexes), (p_source, p_eventArgs) =>
			{
				if (p_eventArgs.IsSuccess)
				{
					p_callbackSuccess?.Invoke(p_eventArgs.TotalPages);
				}
				else
				{
					p_callbackFailed?.Invoke();
				}
			});
		}
		
		private string[] _arrayRefreshModels = {"BalanceSheet", "CompositeIndex", "EquityHistory", "IncomeStatement", "Security", "Xignite_CyrivexlRange", "SecurityFilter"};
	}
}
