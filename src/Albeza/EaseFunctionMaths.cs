namespace Albeza
{
    /// <summary>
    /// Eased interpolation outside a tween: the same curves that Tween applies to its progress.
    /// </summary>
    public static class EaseFunctionMaths
    {
        /// <summary>
        /// The value between p_start and p_end at progress p_value (0 to 1), eased by p_easeType.
        /// </summary>
        public static float GetTransaction(float p_start, float p_end, float p_value, EaseType p_easeType)
        {
            return p_start + (p_end - p_start) * Tween.GetEaseFunction(p_easeType)(p_value);
        }
    }
}
