/*
 * Converts a JSON string into an object of the requested type.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IJsonDeserializer
    {
        T FromJson<T>(string p_json);
    }
}
