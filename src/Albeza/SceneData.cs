/// <summary>
/// One entry of AlbezaSceneData's scene list.
/// </summary>
[System.Serializable]
public class SceneData
{
}
