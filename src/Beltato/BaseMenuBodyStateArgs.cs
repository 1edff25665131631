/*
 * Empty abstract base for arguments passed to a menu body state's Show.
 */
namespace Beltato {
    public abstract class BaseMenuBodyStateArgs {
    }
}
