/*
 * Anything whose text string can be both read and written.
 */
namespace Albeza.Utilities
{
    public interface IText
    {
        string text { get; set; }
    }
}
