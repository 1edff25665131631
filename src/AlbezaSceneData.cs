/*
 * ScriptableObject asset holding a serialized SceneData list that starts empty.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class AlbezaSceneData : ScriptableObject
{
	public List<SceneData> listScenes = new List<SceneData>();
}
