using System.Collections.Generic;

namespace Beltato.Backend.Connector.ResponseObject
{
    /// <summary>
    /// The security groups of a sandbox, kept as they stand.
    /// </summary>
    public static class SandboxHistoricCollectionState
    {
        /// <summary>
        /// The data of every security group now on the sandbox's main card.
        /// </summary>
        public static List<SecurityGroupSerializedData> GenerateCurrentSecurityGroupsHistory(SandboxView p_sandboxView)
        {
            var __listSecurityGroupsData = new List<SecurityGroupSerializedData>();
            foreach (Security __security in p_sandboxView.GetMainCard().GetBusinessObjectListByType<Security>(BusinessObject.BusinessObjectType.SECURITY))
            {
                if (__security.GetSecurityType() == Security.SecurityType.SECURITY_GROUP)
                {
                    __listSecurityGroupsData.Add(((SecurityGroup)__security).GetSecurityGroupData());
                }
            }
            return __listSecurityGroupsData;
        }
    }
}
