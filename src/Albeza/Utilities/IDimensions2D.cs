/*
 * Width and height as floats, both of which can be read and written.
 */
namespace Albeza.Utilities
{
    public interface IDimensions2D
    {
        float width { get; set; }
        float height { get; set; }
    }
}
