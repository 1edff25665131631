/*
 * Exposes Unity's static OnDemandRendering state through an instance interface. Only
 * renderFrameInterval can be set; the effective rate and the will-render flag are read-only.
 */
using UnityEngine.Rendering;

namespace Albeza.Utilities.Unity
{
    public class OnDemandRenderingService : IOnDemandRenderingService
    {
        public int effectiveRenderFrameRate
        {
            get => OnDemandRendering.effectiveRenderFrameRate;
        }

        public int renderFrameInterval
        {
            get => OnDemandRendering.renderFrameInterval;
            // Setting this changes the global interval, so it affects every holder of this
            // service.
            set => OnDemandRendering.renderFrameInterval = value;
        }

        public bool willCurrentFrameRender
        {
            get => OnDemandRendering.willCurrentFrameRender;
        }
    }
}
