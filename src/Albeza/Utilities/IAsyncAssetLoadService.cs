/*
 * Loads Unity assets asynchronously, either every asset under a label into a list or one asset by
 * key, through callbacks.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace Albeza.Utilities
{
    public interface IAsyncAssetLoadService
    {
        void LoadAssetsAsync<T>(string p_label, Action<IList<T>> p_callback) where T : UnityEngine.Object;

        void LoadAssetAsync<T>(string p_key, Action<T> p_callback) where T : UnityEngine.Object;
    }
}
