/*
 * Adds portfolio-specific inputs, such as the time period, card objects and connectors, to the
 * shared info-card attributes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Beltato
{
	public class PortfolioInfoCardAttributes : InfoCardAttributes
	{
		public TimePeriodVO timePeriodVO;
		public List<CompositeIndexSerializedData> listCompositeIndexData;
		public List<BusinessObject> listAllCardBusinessObject;
		public List<Connector> listAllCardConnectors;
		public FormType formType;
	}
}
