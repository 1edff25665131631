/*
 * Read-only width and height, plus a call to recalculate the layout.
 */
namespace Albeza.Utilities
{
    public interface IRectTransform
    {
        void RecalculateLayout();
        float width { get; }
        float height { get; }
    }
}
