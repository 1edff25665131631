namespace Albeza.Utilities
{
    /// <summary>
    /// Call this after layout changes so that sizes can be read in the same frame.
    /// </summary>
    public interface ICanvasService
    {
        /// <summary>
        /// Forces the rebuild of the UI canvases.
        /// Call this after every alteration of the RectTransform or children.
        /// </summary>
        void ForceUpdateCanvases();
    }
}
