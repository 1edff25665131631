/*
 * Four option values, F1 to F4, with F1 as the default.
 */
namespace CalraRia
{
    public enum FiedDataOptionType
    {
        F1,
        F2,
        F3,
        F4
    }
}
