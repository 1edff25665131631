/*
 * Static access point for the shared tween factory and render controller. Constructing one sets
 * the static instance, so the most recently built locator wins. Reading instance before any
 * locator is built logs an error and returns null.
 */
using UnityEngine;

namespace Beltato.Optimization.Render {
    public class RenderFrameRateServiceLocator {
        public readonly ITweenServiceFactory tweenServiceFactory;
        public readonly IRenderFrameRateController renderFrameRateController;

        private static RenderFrameRateServiceLocator _instance;

        public static RenderFrameRateServiceLocator instance {
            get {
                if (_instance == null) {
                    Debug.LogError("Instance was not created. Use this class constructor to build the instance.");
                    return null;
                }
                return _instance;
            }
        }

        public RenderFrameRateServiceLocator(ITweenServiceFactory p_tweenServiceFactory,
                                             IRenderFrameRateController p_renderFrameRateController) {

            tweenServiceFactory = p_tweenServiceFactory;
            renderFrameRateController = p_renderFrameRateController;

            _instance = this;
        }
    }
}
