/*
 * Sets an idle frame rate and switches active rendering; ActivateForFrames defaults to one frame.
 */
namespace Beltato.Optimization.Render
{
    public interface IRenderFrameRateController
    {
        void SetIdleRenderFrameRate(int p_idleFrameRate);

        void Activate();
        void ActivateForFrames(int p_frames = 1);
        void Deactivate();
    }
}
