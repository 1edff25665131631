/*
 * Holds a security's descriptive fields and ratio values and is keyed by CUSIP through
 * GetUniqueID. Unlike the other security page objects, it has no per-date data.
 */
namespace Beltato
{
    public struct EquityRatioPaginationObject : IBusinessObjectPaginationObject
    {
        /// Key Values
        public string cusip;
        public string sector;
        public string symbol;
        public string companyName;
        public string securityColorHex;

        /// Values for computations & performances
        public float slope;
        public float correlation;
        public float bookToMarket;
        public float earningsToPrice;
        public float accrual;

        public string GetUniqueID()
        {
            return cusip;
        }
    }
}
