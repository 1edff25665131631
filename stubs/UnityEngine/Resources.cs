// Stand-in for the Unity engine: Resources (a text asset is the file Application.dataPath/Resources/
// <path>.txt or .json; there is no other asset: Load finds nothing else) and JsonUtility (handed on to
// System.Text.Json with public fields).
using System;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			foreach (string extension in new[] { ".txt", ".json" })
			{
				string file = Path.Combine(Application.dataPath, "Resources", path + extension);
				if (File.Exists(file))
					return new TextAsset(File.ReadAllText(file));
			}
			return null;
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
