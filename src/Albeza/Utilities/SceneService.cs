/*
 * Passes scene loads straight to SceneManager, by default as a single load that clears all
 * modules.
 */
namespace Albeza.Utilities
{
    public class SceneService : ISceneService
    {
        public void LoadScene(string p_sceneName, LoadSceneMode p_loadMode = LoadSceneMode.SINGLE, bool p_clearAllModules = true)
        {
            SceneManager.LoadScene(p_sceneName, p_loadMode, p_clearAllModules);
        }
    }
}
