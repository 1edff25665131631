namespace Beltato
{
	public abstract partial class View
	{
		//-------------------------------------
		// Enums
		//-------------------------------------
		#region Enumerations
		public enum ViewType { NONE, FRONT_VIEW, TIME_PERSPECTIVE_VIEW, REALM_PERSPECTIVE_VIEW, GRAPH_VIEW, SANDBOX_VIEW }
		#endregion
	}
}
