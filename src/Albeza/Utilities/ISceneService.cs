/*
 * Loads a scene by name; by default it uses single mode and clears all modules.
 */
namespace Albeza.Utilities
{
    public interface ISceneService
    {
        void LoadScene(string p_sceneName, LoadSceneMode p_loadMode = LoadSceneMode.SINGLE, bool p_clearAllModules = true);
    }
}
