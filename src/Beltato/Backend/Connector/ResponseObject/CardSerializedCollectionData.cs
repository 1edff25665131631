using System.Collections.Generic;

namespace Beltato.Backend.Connector.ResponseObject
{
    /// <summary>
    /// The sandbox collection a card holds when the player leaves the sandbox for the front view.
    /// </summary>
    public class CardSerializedCollectionData
    {
        public List<SecurityGroupSerializedData> generatedSecurityGroupsHistory;
        public PortfolioFilterState filterState;
        public List<SecurityGroup> startingSecurityGroups;
        public CompareSandboxCollectionState comparePortfolioState;
        public object groupRule;
    }
}
