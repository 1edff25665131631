/// <summary>
/// A lab of the experiment module: ExperimentStrategy picks one per level, takes its steps and its
/// ETF render mode, and cleans it up on Deactivate.
/// </summary>
public interface ILabExperiment
{
    Beltato.ETFRenderMode etfMode { get; }

    Beltato.Strategy.StrategyStep GetStepByType(Beltato.Strategy.StepType stepType);

    void Clean();
}
