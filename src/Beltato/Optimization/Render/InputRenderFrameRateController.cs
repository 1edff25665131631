/*
 * Raises the render rate for a short burst whenever the user acts. Once enabled, every mouse
 * button down, up or hold event, and the keyboard detector's callback registered for KeyCode.None,
 * each ask the render controller for three full-rate frames. Disable undoes every subscription
 * that Enable makes.
 */
using Albeza.Utilities;

namespace Beltato.Optimization.Render {
    public class InputRenderFrameRateController : IInputRenderFrameRateController {

        private readonly IRenderFrameRateController _renderFrameRateController;
        private readonly IMouseClickEventListener _mouse;
        private readonly IKeyboardInputDetector _keyboard;

        public InputRenderFrameRateController(IRenderFrameRateController p_renderFrameRateController,
                              IMouseClickEventListener p_mouse,
                              IKeyboardInputDetector p_keyboard) {

            _renderFrameRateController = p_renderFrameRateController;
            _mouse = p_mouse;
            _keyboard = p_keyboard;
        }

        /// <summary>
        /// Each handler is removed before it is added, so calling Enable twice still leaves one
        /// subscription per event; removing a handler that was never added does nothing.
        /// </summary>
        public void Enable() {
            _mouse.onButtonDown -= ActivateRenderFrameRate;
            _mouse.onButtonDown += ActivateRenderFrameRate;
            _mouse.onButtonUp -= ActivateRenderFrameRate;
            _mouse.onButtonUp += ActivateRenderFrameRate;
            _mouse.onButtonHold -= ActivateRenderFrameRate;
            _mouse.onButtonHold += ActivateRenderFrameRate;
            _keyboard.StopListeningToKey(UnityEngine.KeyCode.None, ActivateRenderFrameRate);
            _keyboard.ListenToKey(UnityEngine.KeyCode.None, ActivateRenderFrameRate);
        }

        public void Disable() {
            _mouse.onButtonDown -= ActivateRenderFrameRate;
            _mouse.onButtonUp -= ActivateRenderFrameRate;
            _mouse.onButtonHold -= ActivateRenderFrameRate;
            _keyboard.StopListeningToKey(UnityEngine.KeyCode.None, ActivateRenderFrameRate);
        }

        private void ActivateRenderFrameRate() {
            _renderFrameRateController.ActivateForFrames(3);
        }
    }
}
