/*
 * A Connector subclass that adds nothing and initializes only through the base Connector.
 */
namespace Beltato
{
    public class GroupConnector : Connector
    {
        public override void AInitialize(ConnectorSerializedData p_connectorData, params object[] p_dataArgs)
        {
            base.AInitialize(p_connectorData, p_dataArgs);
        }
    }
}
