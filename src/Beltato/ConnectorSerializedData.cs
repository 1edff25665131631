/*
 * Holds the stored settings for one connector line: its connector type, the business objects it
 * joins (each as a type plus unique ID), and its line colour and width. InitializeData fills the
 * list, colour and width from a positional argument array. Clone and RecalculateData are virtual
 * with empty or null bodies here. CopyConnectorSerializedData copies every field from another
 * instance, building a new list that holds the same info objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Albeza.TweenService;

namespace Beltato
{
    public class ConnectedBusinessObjectInfo
    {
        public BusinessObject.BusinessObjectType businessObjectType;
        public string businessObjectUniqueID;

        public ConnectedBusinessObjectInfo()
        {
        }

        public ConnectedBusinessObjectInfo(BusinessObject.BusinessObjectType p_businessObjectType, string p_businessObjectUniqueID)
        {
            businessObjectType = p_businessObjectType;
            businessObjectUniqueID = p_businessObjectUniqueID;
        }
    }

    public abstract class ConnectorSerializedData : ICloneable
    {
        public Connector.ConnectorType connectorType;
        public List<ConnectedBusinessObjectInfo> listConnectedBusinessObjectsInformation;
        public Color lineColor;
        public float lineWidth;

        public virtual void InitializeData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
            // p_dataArgs must hold at least three entries in this order: the list, a Color and a
            // float. Fewer entries throw IndexOutOfRangeException, and a boxed double or int in
            // slot 2 makes the float unbox throw InvalidCastException. The list is stored by
            // reference, not copied.
            listConnectedBusinessObjectsInformation = (List<ConnectedBusinessObjectInfo>)p_dataArgs[0];
            lineColor = (Color)p_dataArgs[1];
            lineWidth = (float)p_dataArgs[2];
        }

        public virtual void RecalculateData(TimePeriodVO p_timePeriodVO, DataContainerType p_dataContainerType, params object[] p_dataArgs)
        {
        }

        public virtual object Clone()
        {
            return null;
        }

        public void CopyConnectorSerializedData(ConnectorSerializedData p_connectorSerializedData)
        {
            connectorType = p_connectorSerializedData.connectorType;
            // The new list copies only references, so both instances share the same
            // ConnectedBusinessObjectInfo objects. A null source list makes the List constructor
            // throw ArgumentNullException.
            listConnectedBusinessObjectsInformation = new List<ConnectedBusinessObjectInfo>(p_connectorSerializedData.listConnectedBusinessObjectsInformation);
            lineColor = p_connectorSerializedData.lineColor;
            lineWidth = p_connectorSerializedData.lineWidth;
        }
    }
}
