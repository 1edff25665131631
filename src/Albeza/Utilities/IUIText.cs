/*
 * UI text that combines position, color and text with alpha and an enabled flag.
 */
namespace Albeza.Utilities
{
    public interface IUIText : IPosition2D, IColor, IText
    {
        float alpha { get; set; }

        bool enabled { get; set; }
    }
}
