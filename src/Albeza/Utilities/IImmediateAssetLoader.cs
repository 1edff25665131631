using UnityEngine;

namespace Albeza.Utilities
{
    /// <summary>
    /// Synchronous variant of the asset loader.
    /// </summary>
    public interface IImmediateAssetLoader<T> : IAssetLoader<T>
        where T : Object
    {
        /// <returns>O array de recursos que foram carregados</returns>
        T[] LoadResourcesImmediate();
    }
}
