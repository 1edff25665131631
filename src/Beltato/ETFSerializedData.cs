/*
 * Serialized ETF state: adds the render mode to the predefined-security data and carries it
 * through Clone and CopySecuritySerializedData. Data built from a value object takes the mode from
 * the ETF VO. Pagination data always gets GENERAL. In GENERAL mode, the security color is replaced
 * by the portfolio color for the current mode.
 */
using System.Collections.Generic;

namespace Beltato
{
	public class ETFSerializedData : PredefinedSecuritySerializedData
	{
		#region Variables
		
		public ETFRenderMode renderMode;

		#endregion
		
		#region Public methods

		public override object Clone()
		{
			ETFSerializedData clone = new ETFSerializedData();
			clone.CopySecuritySerializedData(this);
			clone.renderMode = renderMode;

			return clone;
		}
		
		public override void CopySecuritySerializedData(SecuritySerializedData p_securitySerializedData)
		{
			base.CopySecuritySerializedData(p_securitySerializedData);
			// The source must itself be ETF data, since the cast throws for any other type.
			ETFSerializedData etfSerializedData = (ETFSerializedData) p_securitySerializedData;
			
			renderMode = etfSerializedData.renderMode;
		}
		
		protected override object[] InitializeDataWithVO(TimePeriodVO p_timePeriod, List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			base.InitializeDataWithVO(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
			
			// Expects the first data argument to be the ETF value object.
			Backend.VO.ETFVO etfVO = (Backend.VO.ETFVO)(p_dataArgs[0]);
			renderMode = etfVO.renderMode;

			if (renderMode == ETFRenderMode.GENERAL)
			{
				securityColor = PortfolioColors.GetColorByMode();
			}
			
			return p_dataArgs;
		}

		protected override object[] InitializeDataWithPageData(TimePeriodVO p_timePeriod,
			List<DataRequestType> p_listDataRequestType, DataContainerType p_dataContainerType, params object[] p_dataArgs)
		{
			base.InitializeDataWithPageData(p_timePeriod, p_listDataRequestType, p_dataContainerType, p_dataArgs);
			
			PredefinedSecurityPaginationObject predefinedSecurityRepoPageData = (PredefinedSecurityPaginationObject) p_dataArgs[0];
			
			// Page data carries no render mode, so GENERAL and its portfolio color are forced.
			renderMode = ETFRenderMode.GENERAL;
			securityColor = PortfolioColors.GetColorByMode();
				
			return p_dataArgs;
		}
		
		#endregion
	}
}
