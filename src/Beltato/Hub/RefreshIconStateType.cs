/*
 * The refresh button's states; RefreshIconStateSwitcher shows one icon for each.
 */
namespace Beltato.Hub
{
    public enum RefreshIconStateType
    {
        ENABLED,
        IN_PROGRESS,
        ERROR
    }
}
