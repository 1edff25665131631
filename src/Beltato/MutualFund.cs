/*
 * Mutual fund card: it always instantiates the first containable prefab under the container. The
 * fund's market type then drives that prefab's look.
 */
using UnityEngine;

namespace Beltato
{
	public class MutualFund : AContainerBO
	{
		#region Protected methods

		protected override void InitializeContainer(BusinessObjectSerializedData p_businessObjectData)
		{
			_currentContainable = Instantiate(_containables[0], _container);
			
			// The as cast yields null for other data types, which would fail on the next line.
			PredefinedSecuritySerializedData predefinedSecurityData = p_businessObjectData as PredefinedSecuritySerializedData;
			_currentContainable.AInitialize(predefinedSecurityData.marketType);
		}
		
		#endregion
		
		#region Public methods

		public override SecurityType GetSecurityType()
		{
			return SecurityType.MUTUAL_FUNDS;
		}
		
		public MutualFundSerializedData GetMFSerializedData()
		{
			return _businessObjectData as MutualFundSerializedData;
		}
		
		#endregion
	}
}
