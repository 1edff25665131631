/*
 * Single setter for a blur radius given as a float.
 */
namespace Beltato.Hub
{
    public interface IBlurRadiusSet
    {
        void SetBlurRadius(float p_value);
    }
}
