/*
 * Builds an ETF card's visual. It picks a containable prefab by render mode, instantiates it under
 * the container and initializes it with the market type. In specialized mode it places the symbol
 * and return texts around the shape itself; otherwise it uses the base layout. Both steps read the
 * render mode from the ETF serialized data.
 */
using UnityEngine;

namespace Beltato
{
	public class ETF : AContainerBO
	{
		#region Fields
		
		[SerializeField] 
		protected BaseContainable _generalContainable;

		#endregion
		
		#region Protected methods
		
		protected override void InitializeContainer(BusinessObjectSerializedData p_businessObjectData)
		{
			// A direct cast, so data of any other type throws an InvalidCastException here.
			ETFSerializedData securityData = (ETFSerializedData) p_businessObjectData;

			switch (securityData.renderMode)
			{
				case ETFRenderMode.GENERAL:

					_currentContainable = Instantiate(_generalContainable, _container);
					break;
				case ETFRenderMode.SPECIALIZED:
					// The market type's integer value indexes _containables, so the enum order
					// must match the order of the serialized prefab array.
					_currentContainable = Instantiate(_containables[(int)securityData.marketType], _container);
					break;
			}
			
			_currentContainable.AInitialize(securityData.marketType);
		}

		protected override void UpdateTextsPositions()
		{
			ETFSerializedData securityData = GetETFSerializedData();
			if (securityData.renderMode == ETFRenderMode.GENERAL)
			{
				base.UpdateTextsPositions();
				return;
			}
			
				// Symbol text goes to the shape's bottom edge and return text to its top edge,
				// keeping z. For example, a y scale of 0.8 gives -0.4 and 0.4.
				symbolText.transform.localPosition = new Vector3(0.0f, -shapeRenderer.transform.localScale.y / 2f - 0f,
					symbolText.transform.localPosition.z);
				returnText.transform.localPosition = new Vector3(0.0f, shapeRenderer.transform.localScale.y / 2f + 0f,
					returnText.transform.localPosition.z);
		}
		
		#endregion
		
		#region Public methods
		
		public override SecurityType GetSecurityType()
		{
			return SecurityType.ETF;
		}
		
		public ETFSerializedData GetETFSerializedData()
		{
			return _businessObjectData as ETFSerializedData;
		}
		
		#endregion
	}
}
