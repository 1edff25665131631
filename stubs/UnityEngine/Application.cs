// Stand-in for the Unity engine: Application (paths are folders of this machine, settable with
// EngineLoop.SetPaths; Quit ends EngineLoop.Run; OpenURL only logs), RuntimePlatform, Screen,
// Resolution, SystemInfo and QualitySettings (plain values).
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		IPhonePlayer = 8,
		LinuxPlayer = 13
	}

	public static class Application
	{
		internal static string s_dataPath = Path.Combine(AppContext.BaseDirectory, "Data");
		internal static string s_streamingAssetsPath;
		internal static string s_persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Beltato");

		public static string dataPath
		{
			get { return s_dataPath; }
		}

		public static string streamingAssetsPath
		{
			get { return s_streamingAssetsPath ?? Path.Combine(s_dataPath, "StreamingAssets"); }
		}

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
		}

		public static RuntimePlatform platform
		{
			get { return RuntimePlatform.LinuxPlayer; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static int targetFrameRate { get; set; } = -1;

		public static void Quit()
		{
			EngineLoop.quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}

		/// <summary>
		/// This stub does nothing here, while Unity sets which stack traces its log writes for that
		/// log type.
		/// </summary>
		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType)
		{
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1920;

		public static int height { get; private set; } = 1080;

		public static bool fullScreen { get; set; }

		/// <summary>
		/// Fixed at 1920 by 1080 in this stub and untouched by SetResolution, unlike Unity, which
		/// gives the display's current resolution.
		/// </summary>
		public static Resolution currentResolution
		{
			get { return new Resolution { width = 1920, height = 1080 }; }
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SystemInfo
	{
		public static string operatingSystem
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static string deviceModel
		{
			get { return Environment.MachineName; }
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}
}
