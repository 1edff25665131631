/// <summary>
/// An on/off switch: onToggle reports each change the user makes, TurnOn and TurnOff set it from
/// code without raising it.
/// </summary>
public interface IToggleSwitch
{
    event System.Action<bool> onToggle;

    void TurnOn();
    void TurnOff();
}
