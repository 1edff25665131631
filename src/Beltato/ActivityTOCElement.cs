/*
 * A table-of-contents row whose click reports its data's activity type, tagged with the current
 * mode tab.
 */
namespace Beltato {
	public class ActivityTOCElement : BaseTOCElement {
		protected override OnClickTOCElementArgs GenerateOnClickTOCElementArgs () {
			return new OnClickTOCElementArgs(CurrentMenuTab, new ClickedActivityResponse((Data as ActivityTOCElementData).activityType));
		}
	}
}
