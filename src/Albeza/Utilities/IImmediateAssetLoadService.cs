/*
 * Loads Unity assets synchronously by path, either untyped or as type T.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IImmediateAssetLoadService
    {
        Object Load(string p_path);

        T Load<T>(string p_path) where T : Object;
    }
}
