/*
 * On-demand rendering settings: the effective frame rate, the frame interval, and whether the
 * current frame renders.
 */
namespace Albeza.Utilities.Unity
{
    public interface IOnDemandRenderingService
    {

        int effectiveRenderFrameRate { get; }

        int renderFrameInterval { get; set; }

        bool willCurrentFrameRender { get; }
    }
}
