// Stand-in for the Unity engine: UnityEngine.SceneManagement. Scenes are not written: loading a scene
// (at the end of the frame, as Unity does) unloads what isn't DontDestroyOnLoad and creates the scene's
// root object with the component that EngineLoop.RegisterScene names for it.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		readonly string _name;
		readonly int _buildIndex;

		internal Scene(string p_name, int p_buildIndex)
		{
			_name = p_name;
			_buildIndex = p_buildIndex;
		}

		public string name
		{
			get { return _name; }
		}
	}

	public static class SceneManager
	{
		internal static Scene s_activeScene = new Scene("", -1);

		public static void LoadScene(string sceneName, LoadSceneMode mode)
		{
			EngineLoop.QueueSceneLoad(sceneName, mode);
		}

		public static Scene GetActiveScene()
		{
			return s_activeScene;
		}
	}
}
