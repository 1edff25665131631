/*
 * Fades a canvas group while driving a blur radius along with its alpha. Show tweens alpha from
 * its current value to 1 and Hide tweens it to 0, both linearly over a fixed duration. Every tween
 * step passes through SetAlpha, which keeps blur and alpha moving together and hands the optional
 * callback to the tween service.
 */
using System;

using UnityEngine;

using Albeza.TweenService;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class CompeteSubscriptionScreenAnimationController : IPanelDisplayAnimationController
    {
        private readonly ICanvasGroup _canvas;
        private readonly IBlurRadiusSet _blur;
        private ITweenService _tweenService;
        private float _animationDuration;

        public CompeteSubscriptionScreenAnimationController(ICanvasGroup p_canvas, IBlurRadiusSet p_blur, ITweenService p_tweenService, float p_animationDuration)
        {
            _canvas = p_canvas;
            _blur = p_blur;
            _tweenService = p_tweenService;
            _animationDuration = p_animationDuration;
        }

        public void Show(System.Action p_callback = null)
        {
            _tweenService.StartNewTween(
                _canvas.alpha,
                1f,
                _animationDuration,
                EaseType.LINEAR,
                SetAlpha,
                p_callback
            );
        }

        public void Hide(System.Action p_callback = null)
        {
            _tweenService.StartNewTween(
                    _canvas.alpha,
                    0f,
                    _animationDuration,
                    EaseType.LINEAR,
                    SetAlpha,
                    p_callback
                );
        }

        /// <summary>
        /// The blur radius is the alpha scaled by ten, so a fully shown screen gets radius 10 and a
        /// half-faded one gets radius 5.
        /// </summary>
        private void SetAlpha(float p_value)
        {
            _blur.SetBlurRadius(p_value * 10f);
            _canvas.alpha = p_value;
        }
    }
}
