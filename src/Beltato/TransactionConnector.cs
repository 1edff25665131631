/*
 * A Connector that initializes through the base class and returns its stored data cast to
 * TransactionConnectorSerializedData, or null if the data is another type.
 */
namespace Beltato
{
    public class TransactionConnector : Connector
    {
        public override void AInitialize(ConnectorSerializedData p_connectorData, params object[] p_dataArgs)
        {
            base.AInitialize(p_connectorData, p_dataArgs);
        }

        public TransactionConnectorSerializedData GetData()
        {
            return this._connectorData as TransactionConnectorSerializedData;
        }
    }
}
