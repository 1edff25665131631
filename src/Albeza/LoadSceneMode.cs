
/*
 * Load modes with ADDITIVE as 0, the reverse of Unity's own LoadSceneMode numbering, so convert by
 * name rather than by cast.
 */
namespace Albeza
{
	public enum LoadSceneMode : int
	{
		ADDITIVE,
		SINGLE
	}
}
