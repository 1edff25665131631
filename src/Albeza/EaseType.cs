// The callers name this enum three ways: Albeza.EaseType, Albeza.TweenService.EaseType and plain
// EaseType from files that import neither namespace; the global alias lets every one of them see it.
global using EaseType = Albeza.EaseType;

namespace Albeza
{
    /// <summary>
    /// Easing curve of a tween; Tween.Evaluate turns a 0-1 progress into the eased 0-1 value.
    /// </summary>
    public enum EaseType
    {
        LINEAR,
        QUAD_IN,
        QUAD_OUT,
        QUAD_IN_OUT,
        CUBIC_IN,
        CUBIC_OUT,
        CUBIC_IN_OUT,
        QUART_IN_OUT,
        SINE_OUT,
        BOUNCE_OUT,
        ELASTIC_OUT,
        SPRING
    }
}
