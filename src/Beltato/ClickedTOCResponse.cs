/*
 * Empty abstract base type for click results carried in OnClickTOCElementArgs.
 */
namespace Beltato {
	public abstract class ClickedTOCResponse {
		#region Constructors
		protected ClickedTOCResponse () {

		}
		#endregion
	}
}
