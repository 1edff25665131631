/*
 * Shows a lesson entry whose icon follows its completion state. UpdateCompletionState writes the
 * new state into the element data and its tocVO, then redraws the icon. The redraw reads
 * GetTOCElementState, which reports COMPLETED once the lesson is finished. A click sends the
 * strategy type, level and tocVO.
 */
namespace Beltato {
    using UnityEngine;

    public class LessonsTOCElement : BaseTOCElement {

        public void UpdateCompletionState(TOCVO.TOCVOStateType p_tocVOStateType) {
            LessonsTOCElementData lessonsData = this.Data as LessonsTOCElementData;
            // Only FINISHED counts as complete; any other state clears the flag.
            lessonsData.isComplete = (p_tocVOStateType == TOCVO.TOCVOStateType.FINISHED);
            if (lessonsData.tocVO != null) {
                lessonsData.tocVO.completionState = p_tocVOStateType;
            }
            // Must run after the flag is set, because the icon is derived from it.
            this.UpdateImageIcon(this.GetTOCElementState());
        }

        protected override bool CanShowHighlightBackground(bool p_isOn) {
            // The highlight background shows when the element is on, or whenever it has a positive
            // height.
            return (p_isOn || this.Data.height > 0);
        }

        protected override OnClickTOCElementArgs GenerateOnClickTOCElementArgs() {
            LessonsTOCElementData lessonsData = this.Data as LessonsTOCElementData;
            return new OnClickTOCElementArgs(this.CurrentMenuTab, new ClickedLessonsResponse(lessonsData.strategyType, lessonsData.level, lessonsData.tocVO));
        }

        protected override TOCElementType GetSpecificTOCElementState() {
            LessonsTOCElementData lessonsTOCElementData = this.Data as LessonsTOCElementData;
            return (lessonsTOCElementData.isComplete) ? TOCElementType.COMPLETED : base.GetSpecificTOCElementState();
        }
    }
}
