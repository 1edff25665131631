/*
 * Base for stats page states: setup, activate and deactivate with an immediate option, and an
 * optional per-frame hook.
 */
using UnityEngine;

public abstract class StatsPageState: MonoBehaviour
{
    public abstract void Initialize();

    public abstract void Activate(bool p_immediately);

    public abstract void Deactivate(bool p_immediately);

    public virtual void OnUpdate() { }
}
