using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for labs: maps each step type to a factory that builds a new step object whenever it
/// is requested.
/// </summary>
public abstract class LabExperimentBase : ILabExperiment
{
    protected delegate Beltato.Strategy.StrategyStep StrategyStepDelegate();
    protected Dictionary<Beltato.Strategy.StepType, StrategyStepDelegate> _dictSteps;
    protected abstract void InitializeSteps();

    public virtual Beltato.ETFRenderMode etfMode => Beltato.ETFRenderMode.SPECIALIZED;

    public LabExperimentBase()
    {
        _dictSteps = new Dictionary<Beltato.Strategy.StepType, StrategyStepDelegate>();
        // A virtual call from the constructor runs before subclass field initializers, so
        // InitializeSteps can rely only on _dictSteps.
        InitializeSteps();
    }

    public Beltato.Strategy.StrategyStep GetStepByType(Beltato.Strategy.StepType stepType)
    {
        // The indexer throws KeyNotFoundException for a step type that was never registered; it
        // never returns null for such a type.
        return _dictSteps[stepType]?.Invoke();
    }

    public virtual void Clean()
    {
    }

}
