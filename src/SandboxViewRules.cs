/// <summary>
/// Two enums of options: which sandbox states are accessible, and which group handlers are enabled.
/// </summary>
public class SandboxViewRules
{
    public enum AccessibleSandboxStates
    {
        ALL_STATES,
        CREATE_GROUPS,
        CONNECT_PAIRS,
        DRAGDROP_VALUES
    }

    public enum EnabledGroupHandlers
    {
        HORIZONTAL,
        COMBINED,
        VERTICAL,
        NONE
    }
}
