/*
 * Mutual fund data: value-object initialization tags the security type as mutual funds. Every
 * InitializeData call then overwrites the security color with the portfolio color for the current
 * mode.
 */
using System.Collections.Generic;

namespace Beltato
{
	public class MutualFundSerializedData : PredefinedSecuritySerializedData
	{
		#region Protected methods

		protected override object[] InitializeDataWithVO(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			base.InitializeDataWithVO(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
			
			securityType = Security.SecurityType.MUTUAL_FUNDS;
			
			return p_dataArgs;
		}
		
		#endregion
		
		#region Public methods

		public override void InitializeData(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType,
			params object[] p_dataArgs)
		{
			base.InitializeData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
			
			// Runs after the base call, so it replaces any color assigned during base
			// initialization.
			securityColor = PortfolioColors.GetColorByMode();
		}
		
		#endregion
	}
}
