/*
 * Serializable per-tag debug settings (build and editor switches, stack tracing, log type),
 * gathered into a list held by a ScriptableObject asset.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class DebugData
{
    public bool enalbedInBuild;
    public string debugTag;
    public bool enabledInEditor = true;
    public bool useStackTracing = true;
    public LogType logType = LogType.Log;
}

[System.Serializable]
public class AlbezaDebugData : ScriptableObject
{
	public List<DebugData> listDebugData;
}
