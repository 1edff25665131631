/*
 * PDF view enums; PageSwitchType's values act as steps, so (int)NEXT added to page 3 gives 4.
 */
namespace Beltato.PDFContent.View
{
    public enum FadeType
    {
        FADE_OUT = 0,
        FADE_IN = 1
    }

    public enum PDFViewStateType
    {
        LOADING,
        PAGE,
        THUMBNAILS
    }

    public enum PageSwitchType
    {
        PREVIOUS = -1,
        NEXT = 1
    }
}
