/*
 * Rotation exposed as three float components, x, y and z, that can be written.
 */
namespace Albeza.Utilities
{
    public interface IRotation
    {
        float x { get; set; }
        float y { get; set; }
        float z { get; set; }
    }
}
