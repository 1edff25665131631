// Stand-in for the Unity engine: UnityEngine.Rendering.OnDemandRendering. Every frame renders; the
// interval the game asks for is kept and gives the frame rate it would render at.
namespace UnityEngine.Rendering
{
    public static class OnDemandRendering
    {
        private static int s_renderFrameInterval = 1;

        public static int renderFrameInterval
        {
            get { return s_renderFrameInterval; }
            set { s_renderFrameInterval = value < 1 ? 1 : value; }
        }

        public static bool willCurrentFrameRender
        {
            get { return Time.frameCount % s_renderFrameInterval == 0; }
        }

        public static int effectiveRenderFrameRate
        {
            get { return Application.targetFrameRate > 0 ? Application.targetFrameRate / s_renderFrameInterval : 60 / s_renderFrameInterval; }
        }
    }
}
