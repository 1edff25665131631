
/*
 * Minimal cache contract with one Clear method and no read side.
 */
namespace Beltato.Backend.Cache
{
    public interface ICache
    {
        void Clear();
    }
}
