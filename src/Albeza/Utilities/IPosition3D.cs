/*
 * Adds a z component that can be written to IPosition2D, giving three-dimensional positions.
 */
namespace Albeza.Utilities
{
    public interface IPosition3D : IPosition2D
    {
        float z { get; set; }
    }
}
