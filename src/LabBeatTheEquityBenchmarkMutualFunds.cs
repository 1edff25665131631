/// <summary>
/// Runs the equity benchmark lab unchanged; it declares no members of its own.
/// </summary>
public class LabBeatTheEquityBenchmarkMutualFunds : LabBeatTheEquityBenchmark
{
}
