/*
 * Two-dimensional local scale with x and y components that can be written.
 */
namespace Albeza.Utilities
{
    public interface ILocalScale2D
    {
        float x { get; set; }
        float y { get; set; }
    }
}
