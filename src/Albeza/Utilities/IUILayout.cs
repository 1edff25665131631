namespace Albeza.Utilities
{
    /// <summary>
    /// Rebuilds the layout immediately instead of waiting for the next frame.
    /// </summary>
    public interface IUILayout
    {
        /// <summary>
        /// Recalcula o layout a partir da atualização do layout atual
        /// </summary>
        void ForceRebuildLayoutImmediate();
    }
}
