/*
 * Tag-filtered wrapper around Unity's console logging. AInitialize caches whether the game runs in
 * the editor, fills a per-LogType table of default stack-trace modes, and loads one DebugData
 * entry per DebugTagType: NONE is built in code and the rest are read from JSON text resources.
 * Each tagged public call looks up its entry, drops the message if the entry is null or disabled
 * for the current environment, and hands it to a DebugMessage overload. That overload prefixes the
 * tag in brackets, sets Unity's stack-trace mode for the message's LogType on the main thread,
 * writes the message, then restores the table's default. AInitialize must run before any logging.
 */
using System.Collections.Generic;
using UnityEngine;
using CalraRia;

public class AlbezaDebug
{
    /// <summary>
    /// Folder inside a Resources directory that holds one text asset per tag; LoadDebugData appends
    /// the tag name to it.
    /// </summary>
    private const string _debugDataPath = "AlbezaEditorData/DebugData/";

    /// <summary>
    /// Captured once in AInitialize; decides whether enabledInEditor or enalbedInBuild gates each
    /// tagged message.
    /// </summary>
    private static bool _isEditor;
    /// <summary>
    /// Stack-trace mode restored after each message, keyed by LogType. Only Log, Warning and Error
    /// get entries, so those are the only types SetDefaultStackTracingForLogType accepts.
    /// </summary>
    private static Dictionary<LogType, StackTraceLogType> _dictDefaultStackTraceForlogType;
    /// <summary>
    /// One entry per DebugTagType value. An entry is null when its resource is absent or
    /// unparseable, which silently mutes that tag.
    /// </summary>
    private static Dictionary<DebugTagType, DebugData> _dictDebugData;

    /// <summary>
    /// Lower-case names so that ToString yields a Unity rich-text color name, e.g. red becomes
    /// &lt;color=red&gt;.
    /// </summary>
    public enum DebugColor
    {
        aqua,
        black,
        brown,
        cyan,
        darkblue,
        fuchsia,
        green,
        grey,
        lightblue,
        lime,
        magenta,
        maroon,
        navy,
        olive,
        orange,
        purple,
        red,
        silver,
        teal,
        white,
        yellow
    }

    /// <summary>
    /// Calling this again reloads tag data and also resets any defaults set through
    /// SetDefaultStackTracingForLogType back to ScriptOnly.
    /// </summary>
    public static void AInitialize()
    {
        _isEditor = Application.isEditor;
        InitializeDefaultStackTraceDictionary();
        InitializeDebugDataDictionary();
    }

    private static void InitializeDefaultStackTraceDictionary()
    {
        _dictDefaultStackTraceForlogType = new Dictionary<LogType, StackTraceLogType>();

        _dictDefaultStackTraceForlogType.Add(LogType.Log, StackTraceLogType.ScriptOnly);
        _dictDefaultStackTraceForlogType.Add(LogType.Warning, StackTraceLogType.ScriptOnly);
        _dictDefaultStackTraceForlogType.Add(LogType.Error, StackTraceLogType.ScriptOnly);
    }

    private static void InitializeDebugDataDictionary()
    {
        _dictDebugData = new Dictionary<DebugTagType, DebugData>();
        // Every enum value gets a key here even when loading yields null, so lookups for these
        // values find the key and the callers' null check decides what happens.
        DebugTagType[] debugTags = System.Linq.Enumerable.ToArray(ExtensionMethods.GetEnumeratorValues<DebugTagType>());
        for (int i = 0; i < debugTags.Length; i++)
        {
            _dictDebugData.Add(debugTags[i], LoadDebugData(debugTags[i]));
        }
    }

    /// <summary>
    /// Untagged overloads use the NONE entry and skip both the null check and the enabled checks,
    /// so they log in the editor and in builds alike.
    /// </summary>
    public static void Log(object p_debugMessage, UnityEngine.Object p_contextObject = null)
    {
        DebugData debugData = GetDebugData(DebugTagType.NONE);

        // ToString is called on the message, so a null message throws before anything is logged.
        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_debugMessage.ToString(), p_contextObject);
    }

    /// <summary>
    /// The message is a format string filled from args by Unity's LogFormat, e.g. Log("hp={0}", 5)
    /// prints [NONE] hp=5.
    /// </summary>
    public static void Log(string p_debugMessage, params object[] args)
    {
        DebugData debugData = GetDebugData(DebugTagType.NONE);

        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_debugMessage, null, args);
    }

    public static void LogLogFormat(string p_debugMessage, UnityEngine.Object p_contextObject, params object[] args)
    {
        DebugData debugData = GetDebugData(DebugTagType.NONE);

        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_debugMessage, p_contextObject, args);
    }

    /// <summary>
    /// The tagged overloads share this gate: a null entry (unknown tag or missing resource), or a
    /// flag turned off for the current environment, returns without output.
    /// </summary>
    public static void LogFormat(DebugTagType p_debugTagType, string p_debugMessage, params object[] args)
    {
        DebugData debugData = GetDebugData(p_debugTagType);

        if (debugData == null)
        {
            return;
        }

        // Only one of these two checks can apply, because _isEditor selects which flag matters.
        if (_isEditor && !debugData.enabledInEditor)
        {
            return;
        }

        if (!_isEditor && !debugData.enalbedInBuild)
        {
            return;
        }

        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_debugMessage, null, args);
    }

    public static void LogLogFormat(DebugTagType p_debugTagType, string p_debugMessage, UnityEngine.Object p_contextObject, params object[] args)
    {
        DebugData debugData = GetDebugData(p_debugTagType);

        if (debugData == null)
        {
            return;
        }

        if (_isEditor && !debugData.enabledInEditor)
        {
            return;
        }

        if (!_isEditor && !debugData.enalbedInBuild)
        {
            return;
        }

        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_debugMessage, p_contextObject, args);
    }

    public static void Log(DebugTagType p_debugTagType, object p_debugMessage)
    {
        DebugData debugData = GetDebugData(p_debugTagType);

        if (debugData == null)
        {
            return;
        }

        if (_isEditor && !debugData.enabledInEditor)
        {
            return;
        }

        if (!_isEditor && !debugData.enalbedInBuild)
        {
            return;
        }

        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_debugMessage.ToString(), null);
    }

    /// <summary>
    /// The color wraps only the message, not the tag: DebugColor.red with "hit" under a tag X gives
    /// [X] &lt;color=red&gt;hit&lt;/color&gt;.
    /// </summary>
    public static void Log(DebugTagType p_debugTagType, DebugColor p_color, object p_debugMessage)
    {
        DebugData debugData = GetDebugData(p_debugTagType);

        if (debugData == null)
        {
            return;
        }

        if (_isEditor && !debugData.enabledInEditor)
        {
            return;
        }

        if (!_isEditor && !debugData.enalbedInBuild)
        {
            return;
        }

        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_color, p_debugMessage.ToString(), null);
    }

    public static void Log(DebugTagType p_debugTagType, object p_debugMessage, UnityEngine.Object p_contextObject)
    {
        DebugData debugData = GetDebugData(p_debugTagType);

        if (debugData == null)
        {
            return;
        }

        if (_isEditor && !debugData.enabledInEditor)
        {
            return;
        }

        if (!_isEditor && !debugData.enalbedInBuild)
        {
            return;
        }

        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_debugMessage.ToString(), p_contextObject);
    }

    public static void Log(DebugTagType p_debugTagType, DebugColor p_color, object p_debugMessage, UnityEngine.Object p_contextObject)
    {
        DebugData debugData = GetDebugData(p_debugTagType);

        if (debugData == null)
        {
            return;
        }

        if (_isEditor && !debugData.enabledInEditor)
        {
            return;
        }

        if (!_isEditor && !debugData.enalbedInBuild)
        {
            return;
        }

        DebugMessage(debugData.useStackTracing, debugData.logType, debugData.debugTag, p_color, p_debugMessage.ToString(), p_contextObject);
    }

    /// <summary>
    /// Warnings and errors ignore the entry's logType and force their own level, but the enabled
    /// flags and the stack-trace choice still come from the entry.
    /// </summary>
    public static void LogWarning(DebugTagType p_debugTagType, object p_debugMessage, UnityEngine.Object p_contextObject = null)
    {
        DebugData debugData = GetDebugData(p_debugTagType);

        if (debugData == null)
        {
            return;
        }

        if (_isEditor && !debugData.enabledInEditor)
        {
            return;
        }

        if (!_isEditor && !debugData.enalbedInBuild)
        {
            return;
        }

        DebugMessage(debugData.useStackTracing, LogType.Warning, debugData.debugTag, p_debugMessage.ToString(), p_contextObject);
    }

    public static void LogError(DebugTagType p_debugTagType, object p_debugMessage, UnityEngine.Object p_contextObject = null)
    {
        DebugData debugData = GetDebugData(p_debugTagType);

        if (debugData == null)
        {
            return;
        }

        if (_isEditor && !debugData.enabledInEditor)
        {
            return;
        }

        if (!_isEditor && !debugData.enalbedInBuild)
        {
            return;
        }

        DebugMessage(debugData.useStackTracing, LogType.Error, debugData.debugTag, p_debugMessage.ToString(), p_contextObject);
    }

    /// <summary>
    /// Only Error, Log and Warning are written; any other logType read from a data file produces no
    /// output.
    /// </summary>
    private static void DebugMessage(bool p_useST, LogType p_logType, string p_tag, string p_message, UnityEngine.Object p_contextObject)
    {
        // The global stack-trace setting is changed only on the main thread; from other threads
        // the message goes out with whatever setting is in force.
        if (GameCore.instance.IsMainThread())
        {
            StackTraceLogType stackTraceLogType = p_useST ? StackTraceLogType.ScriptOnly : StackTraceLogType.None;

            // The setting is global per LogType, so it is applied for this message only and undone
            // by UseDefaultStackTracingForLogType below.
            Application.SetStackTraceLogType(p_logType, stackTraceLogType);
        }

        switch (p_logType)
        {
            case LogType.Error:
                // Produces "[tag] message"; the context object lets the Unity console highlight
                // that object when the entry is selected.
                UnityEngine.Debug.LogError(string.Format("[{0}] {1}", p_tag, p_message), p_contextObject);
                break;
            case LogType.Log:
                UnityEngine.Debug.Log(string.Format("[{0}] {1}", p_tag, p_message), p_contextObject);
                break;
            case LogType.Warning:
                UnityEngine.Debug.LogWarning(string.Format("[{0}] {1}", p_tag, p_message), p_contextObject);
                break;
        }

        UseDefaultStackTracingForLogType(p_logType);
    }

    /// <summary>
    /// The tag prefix and message are joined first and the result becomes the format string, so the
    /// tag text must not contain braces, which would be read as placeholders.
    /// </summary>
    private static void DebugMessage(bool p_useST, LogType p_logType, string p_tag, string p_message, UnityEngine.Object p_contextObject, params object[] args)
    {
        if (GameCore.instance.IsMainThread())
        {
            StackTraceLogType stackTraceLogType = p_useST ? StackTraceLogType.ScriptOnly : StackTraceLogType.None;

            Application.SetStackTraceLogType(p_logType, stackTraceLogType);
        }

        switch (p_logType)
        {
            case LogType.Error:
                UnityEngine.Debug.LogErrorFormat(p_contextObject, string.Format("[{0}] {1}", p_tag, p_message), args);
                break;
            case LogType.Log:
                UnityEngine.Debug.LogFormat(p_contextObject, string.Format("[{0}] {1}", p_tag, p_message), args);
                break;
            case LogType.Warning:
                UnityEngine.Debug.LogWarningFormat(p_contextObject, string.Format("[{0}] {1}", p_tag, p_message), args);
                break;
        }

        UseDefaultStackTracingForLogType(p_logType);
    }

    private static void DebugMessage(bool p_useST, LogType p_logType, string p_tag, DebugColor p_color, string p_message, UnityEngine.Object p_contextObject)
    {
        if (GameCore.instance.IsMainThread())
        {
            StackTraceLogType stackTraceLogType = p_useST ? StackTraceLogType.ScriptOnly : StackTraceLogType.None;

            Application.SetStackTraceLogType(p_logType, stackTraceLogType);
        }

        switch (p_logType)
        {
            case LogType.Error:
                UnityEngine.Debug.LogError(string.Format("[{0}] <color={1}>{2}</color>", p_tag, p_color, p_message));
                break;
            case LogType.Log:
                UnityEngine.Debug.Log(string.Format("[{0}] <color={1}>{2}</color>", p_tag, p_color, p_message));
                break;
            case LogType.Warning:
                UnityEngine.Debug.LogWarning(string.Format("[{0}] <color={1}>{2}</color>", p_tag, p_color, p_message));
                break;
        }

        UseDefaultStackTracingForLogType(p_logType);
    }

    private static void DebugMessage(bool p_useST, LogType p_logType, string p_tag, DebugColor p_color, string p_message, UnityEngine.Object p_contextObject, params object[] args)
    {
        if (GameCore.instance.IsMainThread())
        {
            StackTraceLogType stackTraceLogType = p_useST ? StackTraceLogType.ScriptOnly : StackTraceLogType.None;

            Application.SetStackTraceLogType(p_logType, stackTraceLogType);
        }

        switch (p_logType)
        {
            case LogType.Error:
                UnityEngine.Debug.LogErrorFormat(p_contextObject, string.Format("[{0}] <color={1}>{2}</color>", p_tag, p_color, p_message), args);
                break;
            case LogType.Log:
                UnityEngine.Debug.LogFormat(p_contextObject, string.Format("[{0}] <color={1}>{2}</color>", p_tag, p_color, p_message), args);
                break;
            case LogType.Warning:
                UnityEngine.Debug.LogWarningFormat(p_contextObject, string.Format("[{0}] <color={1}>{2}</color>", p_tag, p_color, p_message), args);
                break;
        }

        UseDefaultStackTracingForLogType(p_logType);
    }

    /// <summary>
    /// After logging an error, returns null when called before AInitialize or for a value missing
    /// from the table. A key that holds null is returned with no message.
    /// </summary>
    private static DebugData GetDebugData(DebugTagType p_debugTagType)
    {
        if (_dictDebugData == null || !_dictDebugData.ContainsKey(p_debugTagType))
        {
            UnityEngine.Debug.LogError("DebugTagType \"" + p_debugTagType + "\" does not exist");
            return null;
        }
        return _dictDebugData[p_debugTagType];
    }

    private static DebugData LoadDebugData(DebugTagType p_debugTagType)
    {
        // NONE needs no resource: it is enabled in both editor and build and logs at LogType.Log.
        if (p_debugTagType == DebugTagType.NONE)
        {
            return new DebugData()
            {
                debugTag = DebugTagType.NONE.ToString(),
                enabledInEditor = true,
                enalbedInBuild = true,
                logType = LogType.Log
            };
        }

		// The path is relative to a Resources folder and has no extension: a tag named X loads
		// AlbezaEditorData/DebugData/X.json or X.txt.
		TextAsset data = Resources.Load<TextAsset>(_debugDataPath + p_debugTagType.ToString());
        // Missing or invalid resources yield null rather than a default entry, so the tag stays in
        // the table but every call made with it is dropped.
        if (data == null)
        {
            Debug.LogWarning("Albeza Debug: Tag " + p_debugTagType.ToString() + " don't exist");
            return null;
        }
		DebugData newDebugData = JsonUtility.FromJson<DebugData>(data.text);
        if(newDebugData == null)
        {
            Debug.LogWarning("Albeza Debug: Tag " + p_debugTagType.ToString() + " json not valid");
            return null;
        }

        return newDebugData;
    }

    /// <summary>
    /// Indexes the table directly, so it relies on AInitialize having run and on p_logType being
    /// one of the table's three keys.
    /// </summary>
    private static void UseDefaultStackTracingForLogType(LogType p_logType)
    {
        if (GameCore.instance.IsMainThread())
        {
            Application.SetStackTraceLogType(p_logType, _dictDefaultStackTraceForlogType[p_logType]);
        }
    }

    /// <summary>
    /// Changes the mode restored after each message of this type. The mode used while a message is
    /// written still comes from the tag's useStackTracing.
    /// </summary>
    public static void SetDefaultStackTracingForLogType(LogType p_logType, StackTraceLogType p_stLogType)
    {
        // Requires AInitialize, which creates this table.
        if (!_dictDefaultStackTraceForlogType.ContainsKey(p_logType))
        {
            UnityEngine.Debug.LogFormat("LogType: \"{0}\" not suported.", p_logType);
            return;
        }

        _dictDefaultStackTraceForlogType[p_logType] = p_stLogType;
    }
}
