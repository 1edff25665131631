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
        // A step type the lab does not register gives null, so ExperimentStrategy.CreateStep
        // falls back to the learn strategy's own step for it.
        StrategyStepDelegate l_createStep;
        return _dictSteps.TryGetValue(stepType, out l_createStep) ? l_createStep?.Invoke() : null;
    }

    public virtual void Clean()
    {
    }

}
