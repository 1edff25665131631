/*
 * Shared asset loader contract: set the paths, read the loaded resources and progress state, and
 * reset the index.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IAssetLoader<T> where T : Object
    {
        T[] loadedResources { get; }
        AssetLoaderState state { get; }

        void ResetLoadIndex();

        void SetAssetPathsToLoad(string[] p_resourcesLoadPaths);
    }
}
