using UnityEngine;

namespace Beltato
{
    /// <summary>
    /// A request for a portfolio's data over a range of steps: x is the first step and y the
    /// number of steps, at one analysis frequency.
    /// </summary>
    public class PaginationRequestData
    {
        public Vector2Int stepRange;
        public AnalysisFrequencyType analysisFrequencyType;
        public string portfolioID;

        public PaginationRequestData(Vector2Int p_stepRange, AnalysisFrequencyType p_analysisFrequencyType, string p_portfolioID)
        {
            stepRange = p_stepRange;
            analysisFrequencyType = p_analysisFrequencyType;
            portfolioID = p_portfolioID;
        }
    }
}
