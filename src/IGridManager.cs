/// <summary>
/// A tile grid of an info card; the interfaces below are the views that its users ask for.
/// </summary>
public interface IGridManager
{
}

public interface IGridManagerEvents : IGridManager
{
    void SubscribeTilesChanged(System.Action<int, int> p_action);
    void UnSubscribeTilesChanged(System.Action<int, int> p_action);
}

public interface IGridManagerElementsAcessor : IGridManager
{
    UnityEngine.Vector3 CursorPosition { get; }
}
