/*
 * Connector data for a group connector. InitializeData tags the type as GROUP_CONNECTOR and passes
 * every argument unchanged to the base class. RecalculateData does nothing, and Clone copies only
 * the base connector fields through CopyConnectorSerializedData.
 */
using System;

namespace Beltato
{
    public class GroupConnectorSerializedData : ConnectorSerializedData
    {
        public override void InitializeData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            connectorType = Connector.ConnectorType.GROUP_CONNECTOR;

            base.InitializeData(p_timePeriodVO, p_dataContainerType, p_dataArgs);
        }

        public override void RecalculateData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            
        }

        public override System.Object Clone()
        {
            var l_return = new GroupConnectorSerializedData();
            l_return.CopyConnectorSerializedData(this);
            return l_return;
        }
    }
}
