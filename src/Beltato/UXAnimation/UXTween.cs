using UnityEngine;

namespace Beltato.UXTween
{
    public enum EaseType
    {
        Linear,
        EaseOutQuart
    }

    /// <summary>
    /// The ease curves of the UX animations, each taking a progress from 0 to 1.
    /// </summary>
    public static class EaseFunctions
    {
        public static float Evaluate(EaseType p_easeType, float p_progress)
        {
            float t = Mathf.Clamp01(p_progress);
            switch (p_easeType)
            {
                case EaseType.EaseOutQuart:
                    return 1f - Mathf.Pow(1f - t, 4f);
                default:
                    return t;
            }
        }
    }
}
