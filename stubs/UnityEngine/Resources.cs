// Stand-in for the Unity engine: Resources (a text asset is the file Application.dataPath/Resources/
// <path>.txt or .json; a prefab is a blank object with the game's component named as the path's last
// part, its references blank placeholders as in a scene, or a bare blank object where the last part
// names no component; there is no other asset) and JsonUtility
// (handed on to System.Text.Json with public fields).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();

		public static Object Load(string path)
		{
			foreach (string extension in new[] { ".txt", ".json" })
			{
				string file = Path.Combine(Application.dataPath, "Resources", path + extension);
				if (File.Exists(file))
					return new TextAsset(File.ReadAllText(file));
			}
			if (s_prefabs.TryGetValue(path, out GameObject l_prefab))
				return l_prefab;
			string l_name = Path.GetFileName(path);
			Type l_type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Object).Assembly)
				.SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
				.FirstOrDefault(t => t.Name == l_name && !t.IsAbstract && typeof(Component).IsAssignableFrom(t));
			if (l_type != null) return s_prefabs[path] = EngineLoop.CreatePrefab(l_type);
			var l_blank = new GameObject(l_name);
			GameObject.s_all.Remove(l_blank);
			return s_prefabs[path] = l_blank;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path) as T;
		}

		public static void UnloadUnusedAssets()
		{
		}
	}

	public static class JsonUtility
	{
		static readonly JsonSerializerOptions s_options = new JsonSerializerOptions { IncludeFields = true };

		public static T FromJson<T>(string json)
		{
			return JsonSerializer.Deserialize<T>(json, s_options);
		}

		public static string ToJson(object obj)
		{
			return JsonSerializer.Serialize(obj, obj.GetType(), s_options);
		}
	}
}
