/*
 * ILeveragedStep gives a step an ILeverageChecker and returns the step type, so assignments can be
 * chained.
 */
namespace Beltato.Experiments.Steps
{
    public interface ILeverageChecker
    {
        bool IsPositionLeveraged(FrontView p_view, int p_tilesOwned);
    }

    public interface ILeveragedStep
    {
        ExperimentStrategy.FrontViewExperimentStep AssignLeverageChecker(ILeverageChecker p_leverageChecker);
    }
}
