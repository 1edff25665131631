// Stand-in for the Unity engine: Debug writes the messages to the console (warnings and errors to
// standard error), with LogType and StackTraceLogType.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3
	}

	public enum StackTraceLogType
	{
		None,
		ScriptOnly
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Out.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Error.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine("Error: " + message);
		}

		/// <summary>
		/// The context is ignored here; Unity uses it to highlight that object in the Editor.
		/// </summary>
		public static void Log(object message, Object context)
		{
			Log(message);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogException(Exception exception)
		{
			Console.Error.WriteLine("Exception: " + exception);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarningFormat(string format, params object[] args)
		{
			LogWarning(string.Format(format, args));
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogFormat(Object context, string format, params object[] args)
		{
			LogFormat(format, args);
		}

		public static void LogWarningFormat(Object context, string format, params object[] args)
		{
			LogWarningFormat(format, args);
		}

		public static void LogErrorFormat(Object context, string format, params object[] args)
		{
			LogErrorFormat(format, args);
		}

		/// <summary>
		/// Does nothing in this stub; in the Unity Editor it pauses play.
		/// </summary>
		public static void Break()
		{
		}
	}
}
