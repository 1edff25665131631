/*
 * Two field edit states, RENAMING or SETTING_VALUES, with RENAMING as the default.
 */
namespace CalraRia
{
    public enum FieldEditState
    {
        RENAMING,
        SETTING_VALUES,
    }
}
