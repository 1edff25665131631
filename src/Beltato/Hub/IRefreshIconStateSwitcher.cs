/*
 * Sets the refresh icon to a given RefreshIconStateType value.
 */
namespace Beltato.Hub
{
    public interface IRefreshIconStateSwitcher
    {
        void SetState(RefreshIconStateType p_stateType);
    }
}
