/*
 * Connector data for a transaction connector. It tags the type as TRANSACTION_CONNECTOR, forwards
 * its arguments unchanged to the base initialization, recalculates nothing and clones only the
 * base fields.
 */
using System;

namespace Beltato
{
    public class TransactionConnectorSerializedData : ConnectorSerializedData
    {
        public override void InitializeData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            connectorType = Connector.ConnectorType.TRANSACTION_CONNECTOR;

            base.InitializeData(p_timePeriodVO, p_dataContainerType, p_dataArgs);
        }

        public override void RecalculateData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        { }

        /// <summary>
        /// Scans the connected business objects in order and returns the unique ID of the first
        /// POSITION entry. If there is no such entry, or the list is empty, it returns an empty
        /// string.
        /// </summary>
        public string GetConnectedPositionUniqueID()
        {
            for (int i = 0; i < listConnectedBusinessObjectsInformation.Count; i++)
            {
                if (listConnectedBusinessObjectsInformation[i].businessObjectType == BusinessObject.BusinessObjectType.POSITION)
                {
                    return listConnectedBusinessObjectsInformation[i].businessObjectUniqueID;
                }
            }
            return "";
        }

        public override System.Object Clone()
        {
            var l_return = new TransactionConnectorSerializedData();
            l_return.CopyConnectorSerializedData(this);
            return l_return;
        }
    }
}
