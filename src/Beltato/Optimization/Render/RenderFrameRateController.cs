/*
 * Switches rendering between every frame and a reduced idle rate. Activate renders every frame;
 * ActivateForFrames also starts a timer that calls Deactivate; Deactivate cancels the timer and
 * returns to the idle interval.
 */
using Albeza.TimerService;
using Albeza.Utilities.Unity;

namespace Beltato.Optimization.Render {
    public class RenderFrameRateController : IRenderFrameRateController {

        private readonly IOnDemandRenderingService _onDemandRenderingService;
        private readonly IFrameRateService _frameRateService;
        private readonly ITimerService _timerService;

        private int _idleFrameRate;
        private int _activeFrameRate;

        public RenderFrameRateController(IOnDemandRenderingService p_onDemandRenderingService,
                                         IFrameRateService p_frameRateService,
                                         ITimerService p_timerService) {

            _onDemandRenderingService = p_onDemandRenderingService;
            _frameRateService = p_frameRateService;
            _timerService = p_timerService;

        }

        public void Activate() {
            _onDemandRenderingService.renderFrameInterval = 1;
        }

        public void ActivateForFrames(int p_frames = 1) {
            Activate();
            _timerService.StartNewTimer(p_frames, Deactivate);
        }

        public void Deactivate() {
            _timerService.CancelTimer();
            // The interval comes from integer division, so SetIdleRenderFrameRate must have set a
            // nonzero rate first. With targetFrameRate 60 and idle 10 the interval is 6, and an
            // idle rate of 7 gives 60/7 = 8.
            _onDemandRenderingService.renderFrameInterval = _frameRateService.targetFrameRate / _idleFrameRate;
        }

        public void SetIdleRenderFrameRate(int p_idleFrameRate) {
            _idleFrameRate = p_idleFrameRate;
        }
    }
}
