using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small helpers shared by the cards, forms and info cards.
/// </summary>
public static class AUtilities
{
    /// <summary>
    /// Maps p_value from [p_min, p_max] onto [p_newMin, p_newMax] linearly, e.g. 5 in 0..10 onto
    /// -2..2 gives 0. Values outside the range map outside the new range.
    /// </summary>
    public static float GetRelativeNewPosition(float p_value, float p_min, float p_max, float p_newMin, float p_newMax)
    {
        return p_newMin + (p_value - p_min) / (p_max - p_min) * (p_newMax - p_newMin);
    }

    /// <summary>
    /// As GetRelativeNewPosition, kept inside [p_newMin, p_newMax].
    /// </summary>
    public static float GetRelativeNewPositionWithClamp(float p_value, float p_min, float p_max, float p_newMin, float p_newMax)
    {
        return Mathf.Clamp(GetRelativeNewPosition(p_value, p_min, p_max, p_newMin, p_newMax), Mathf.Min(p_newMin, p_newMax), Mathf.Max(p_newMin, p_newMax));
    }

    public static float GetMaxInList(List<float> p_list)
    {
        float max = p_list[0];
        for (int i = 1; i < p_list.Count; i++)
        {
            max = Mathf.Max(max, p_list[i]);
        }
        return max;
    }

    public static float GetMinInList(List<float> p_list)
    {
        float min = p_list[0];
        for (int i = 1; i < p_list.Count; i++)
        {
            min = Mathf.Min(min, p_list[i]);
        }
        return min;
    }

    /// <summary>
    /// Puts the object and all its children on the named layer. Callable as an extension too.
    /// </summary>
    public static void SetLayerRecursively(this GameObject p_gameObject, string p_layerName)
    {
        int layer = LayerMask.NameToLayer(p_layerName);
        Transform[] transforms = p_gameObject.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < transforms.Length; i++)
        {
            transforms[i].gameObject.layer = layer;
        }
    }
}
