/*
 * Updates the screen info for one feature name string.
 */
namespace Beltato.Hub
{
    public interface ISubscriptionScreenInfoController
    {
        void Update(string p_feature);
    }
}
