/*
 * Factory that creates a new asynchronous asset loader for type T.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IAsyncAssetLoaderFactory<T> where T : Object
    {
        IAsyncAssetLoader<T> Create();
    }
}
