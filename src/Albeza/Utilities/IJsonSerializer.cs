/*
 * Converts any object into a JSON string.
 */
using UnityEngine;

namespace Albeza.Utilities
{
    public interface IJsonSerializer
    {
        string ToJson(object p_obj);
    }
}
