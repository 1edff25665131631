/*
 * Wraps another screen fade service so rendering stays at full rate while a fade runs. FadeScreen
 * starts the base fade with its own completion handler, plus a coroutine that renews a two-frame
 * activation every frame. When that handler runs, it stops the coroutine and forwards the caller's
 * callback.
 */
using System;
using System.Collections;
using UnityEngine;
using Albeza;
using Albeza.Utilities;

namespace Beltato.Optimization.Render {
    public class RenderFrameRateScreenFadeService : IScreenFadeService {

        private readonly IScreenFadeService _base;
        private readonly IRenderFrameRateController _renderFrameRateController;
        private readonly ICoroutineService _coroutineService;

        /// <summary>
        /// Holds one fade's state at a time: a second FadeScreen before the first ends replaces the
        /// callback and the coroutine stored here.
        /// </summary>
        private Action _callback;
        private bool _isActive;
        private Coroutine _coroutine;

        public RenderFrameRateScreenFadeService(IScreenFadeService p_base,
                                                IRenderFrameRateController p_renderFrameRateController,
                                                ICoroutineService p_coroutineService) {

            _base = p_base;
            _renderFrameRateController = p_renderFrameRateController;
            _coroutineService = p_coroutineService;
        }

        public void FadeScreen(FadeScreenType p_fadeType, float p_duration, EaseType p_curve = EaseType.LINEAR, Action p_callback = null) {
            _isActive = true;
            _callback = p_callback;
            _base.FadeScreen(p_fadeType, p_duration, p_curve, HandleCallback);
            // The coroutine starts after the base fade. If that fade already completed
            // synchronously, _isActive is false and the coroutine's loop ends at once.
            _coroutine = _coroutineService.StartCoroutine(RenderFrameRateCoroutine());
        }

        private void HandleCallback() {
            _isActive = false;
            // Stops only the coroutine started by this fade; the shared service's others go on.
            _coroutineService.StopCorroutine(_coroutine);
            _callback?.Invoke();
        }

        private IEnumerator RenderFrameRateCoroutine() {
            while (_isActive) {
                _renderFrameRateController.ActivateForFrames(2);
                yield return 0;
            }
        }
    }
}
