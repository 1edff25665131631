/*
 * Extends the base info card attributes with an edit flag, time settings, benchmark index data and
 * master portfolio data that the strategy card reads when it opens.
 */
using UnityEngine;

namespace Beltato
{
    public class CompetePortfolioInfoCardAttributes : BaseCompetePortfolioInfoCardAttributes
    {
        public bool                     canEditContents;
        public AnalysisFrequencyType    analysisFrequencyType;
        public TimePeriodVO             timePeriodVO;
        public CompositeIndexSerializedData benchmarkCompositeIndexData;
        public PortfolioSerializedData      masterPortfolioData;
    }
}
