/*
 * Single parameterless Update for the user info display.
 */
namespace Beltato.Hub
{
    public interface IUserInfoDisplayUpdater
    {
        void Update();
    }
}
