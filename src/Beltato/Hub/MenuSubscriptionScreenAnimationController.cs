/*
 * Wraps another display animation and keeps the canvas visible while that animation runs. Show
 * sets alpha to 1 before the wrapped Show starts. Hide waits for the wrapped Hide to finish, then
 * sets alpha to 0, and only after that calls the caller's callback.
 */
using System;

using Albeza.TweenService;
using Albeza.Utilities;

namespace Beltato.Hub
{
	public class MenuSubscriptionScreenAnimationController : IPanelDisplayAnimationController
	{
        private IPosition2D _panelPosition;
        private ITweenService _tweenService;
        private float _panelWidth;
        private float _animationDuration;

        private readonly IPanelDisplayAnimationController _base;
        private readonly ICanvasGroup _canvas;

        public MenuSubscriptionScreenAnimationController(IPanelDisplayAnimationController p_base, ICanvasGroup p_canvas)
        {
            _base = p_base;
            _canvas = p_canvas;
        }

        public void Show(Action p_callback = null)
        {
            _canvas.alpha = 1f;
            _base.Show(p_callback);
        }

        public void Hide(Action p_callback = null)
        {
            _base.Hide(()=> {
                _canvas.alpha = 0f;
                p_callback?.Invoke();
            });
        }
    }
}
