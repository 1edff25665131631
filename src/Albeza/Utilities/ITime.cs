/*
 * Time source: real time since startup, game time, and a time scale that can be adjusted.
 */
namespace Albeza.Utilities
{
    public interface ITime
    {
        float realtimeSinceStartup { get; }

        float time { get; }

        float timeScale { get; set; }
    }
}
