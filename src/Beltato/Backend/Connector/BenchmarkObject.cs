namespace Beltato.Backend.Connector
{
    /// <summary>
    /// The benchmark's figures beside a portfolio's, in the same order as PortfolioPerformanceObject
    /// takes them.
    /// </summary>
    public class BenchmarkObject
    {
        public BenchmarkObject(float p_risk, float p_cumulativeReturn, float p_periodicReturn, float p_gain, float p_sharpeRatio)
        {
            Risk = p_risk;
            CumulativeReturn = p_cumulativeReturn;
            PeriodicReturn = p_periodicReturn;
            Gain = p_gain;
            SharpeRatio = p_sharpeRatio;
        }

        public float Risk { get; private set; }

        public float CumulativeReturn { get; private set; }

        public float PeriodicReturn { get; private set; }

        public float Gain { get; private set; }

        public float SharpeRatio { get; private set; }
    }
}
