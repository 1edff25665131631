/*
 * Fades a canvas group in or out by tweening its alpha linearly over a fixed duration. Show
 * targets 1 and Hide targets 0, and both start from the alpha read at the moment of the call
 * rather than from a fixed end value. The tween service drives each step through SetAlpha and
 * receives the optional callback unchanged.
 */
using System;

using UnityEngine;

using Albeza.TweenService;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class AlphaDisplayAnimationController : IPanelDisplayAnimationController
    {
        private readonly ICanvasGroup _canvas;
        private ITweenService _tweenService;
        private float _animationDuration;

        public AlphaDisplayAnimationController(ICanvasGroup p_canvas, ITweenService p_tweenService, float p_animationDuration)
        {
            _canvas = p_canvas;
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
        /// Per-step setter that the tween service calls with each interpolated value between the
        /// starting alpha and the target.
        /// </summary>
        private void SetAlpha(float p_value)
        {
            Debug.Log("SetAlpha: " + p_value);
            _canvas.alpha = p_value;
        }
    }
}
