/*
 * Carries a portfolio's cash, gain, value and long/short totals plus its closed flag. It is keyed
 * by portfolioID through GetUniqueID and has no per-date series.
 */
namespace Beltato
{
    public struct PortfolioModifyPaginationObject : IBusinessObjectPaginationObject
    {
        /// Key Values
        public string portfolioID;

        /// Values for computations & performances
        public float currentCash;
        public float initialCash;
        public float unallocatedCash;
        public float cumulativeRealizedGain;
        public float bookValue;
        public float marketCap;
        public float totalLong;
        public float totalShort;
        public bool isClosed;

        public string GetUniqueID()
        {
            return portfolioID;
        }
    }
}
