/*
 * Click payload: the mode tab that was active, plus a type-specific response that may be null.
 */
namespace Beltato {
	public class OnClickTOCElementArgs {
		public ModeType modeType { get; private set; }
		public ClickedTOCResponse response { get; private set; }


		public OnClickTOCElementArgs (ModeType p_menuTab, ClickedTOCResponse p_response) {
			modeType = p_menuTab;
			response = p_response;
		}
	}
}
