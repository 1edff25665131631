/*
 * Extends IAssetLoader with asynchronous loading, an optional frame wait, a completion callback,
 * and cancellation.
 */
using System;

using UnityEngine;

namespace Albeza.Utilities
{
    public interface IAsyncAssetLoader<T> : IAssetLoader<T>
        where T : UnityEngine.Object
    {
        void LoadAssetsAsync(int p_waitFrames = 0, Action<T[]> p_callbackComplete = null);

        void CancelAssetsLoad();
    }
}
