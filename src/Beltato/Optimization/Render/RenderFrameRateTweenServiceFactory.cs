/*
 * Creates tween services that all share one render controller. Each Create wraps a new
 * TweenService in a RenderFrameRateTweenService, so callers never share a base tween or its stored
 * callbacks.
 */
using Albeza.TweenService;

namespace Beltato.Optimization.Render {
    public class RenderFrameRateTweenServiceFactory : ITweenServiceFactory {

        private readonly IRenderFrameRateController _renderFrameRateController;

        public RenderFrameRateTweenServiceFactory(IRenderFrameRateController p_renderFrameRateController) {
            _renderFrameRateController = p_renderFrameRateController;
        }

        public ITweenService Create() {
            return new RenderFrameRateTweenService(new TweenService(), _renderFrameRateController);
        }
    }
}
