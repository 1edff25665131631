/*
 * Progress states reported by IAssetLoader.state, with NOT_STARTED as the default.
 */
namespace Albeza.Utilities
{
    public enum AssetLoaderState
    {
        NOT_STARTED,
        IN_PROGRESS,
        DONE
    }
}
