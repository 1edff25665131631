/*
 * Two-dimensional position with x and y that can be read and written.
 */
namespace Albeza.Utilities
{
    public interface IPosition2D
    {
        float x { get; set; }
        float y { get; set; }
    }
}
