// Stand-in for the Unity engine: PlayerPrefs, kept as lines "key<TAB>type<TAB>value" in the file
// PlayerPrefs.txt under Application.persistentDataPath (read at first use, written at each Save and Set).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string s_loadedFrom;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values != null && s_loadedFrom == FilePath) return s_values;
				s_loadedFrom = FilePath;
				s_values = new Dictionary<string, object>();
				if (File.Exists(s_loadedFrom))
					foreach (string l_line in File.ReadAllLines(s_loadedFrom))
					{
						string[] l_parts = l_line.Split('\t');
						if (l_parts.Length != 3) continue;
						string l_value = Unescape(l_parts[2]);
						s_values[Unescape(l_parts[0])] = l_parts[1] == "i" ? int.Parse(l_value, CultureInfo.InvariantCulture) : (object)l_value;
					}
				return s_values;
			}
		}

		static string Escape(string p_text)
		{
			return p_text.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		static string Unescape(string p_text)
		{
			var l_result = new System.Text.StringBuilder();
			for (int i = 0; i < p_text.Length; i++)
			{
				if (p_text[i] != '\\' || i + 1 == p_text.Length) { l_result.Append(p_text[i]); continue; }
				char l_next = p_text[++i];
				l_result.Append(l_next == 't' ? '\t' : l_next == 'n' ? '\n' : l_next == 'r' ? '\r' : l_next);
			}
			return l_result.ToString();
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
			// Each SetInt, SetString and DeleteKey writes the whole file at once in this stub,
			// whereas Unity keeps changes in memory and writes them to disk on Save or when the
			// application quits.
			Save();
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			return Values.TryGetValue(key, out object l_value) && l_value is int l_int ? l_int : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value ?? "";
			Save();
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			return Values.TryGetValue(key, out object l_value) && l_value is string l_text ? l_text : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
			Save();
		}

		public static void Save()
		{
			File.WriteAllLines(FilePath, Values.Select(p => Escape(p.Key) + "\t" + (p.Value is int ? "i" : "s") + "\t"
				+ Escape(System.Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
		}
	}
}
