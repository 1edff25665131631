/*
 * Slides a panel horizontally. Show tweens its x position from wherever it currently is to 0, and
 * Hide tweens it to minus the panel width. Both use linear easing over a fixed duration and write
 * each step through SetPanelXPosition. For a width of 800, the hidden position is -800 and the
 * shown position is 0.
 */
using System;

using Albeza.TweenService;
using Albeza.Utilities;

namespace Beltato.Hub
{
	public class LeftToRightDisplayAnimationController : IPanelDisplayAnimationController
	{
        private IPosition2D _panelPosition;
        private ITweenService _tweenService;
        private float _panelWidth;
        private float _animationDuration;

        public LeftToRightDisplayAnimationController(IPosition2D p_panelPosition, ITweenService p_tweenService, float p_panelWidth, float p_animationDuration)
        {
            _panelPosition = p_panelPosition;
            _tweenService = p_tweenService;
            _panelWidth = p_panelWidth;
            _animationDuration = p_animationDuration;
        }

        public void Show(Action p_callback = null)
        {
            _tweenService.StartNewTween(
			    _panelPosition.x, 
			    0f, 
                _animationDuration, 
			    EaseType.LINEAR, 
			    SetPanelXPosition, 
                p_callback
            );
        }

        public void Hide(Action p_callback = null)
        {
		    _tweenService.StartNewTween(
		        _panelPosition.x, 
		        -_panelWidth, 
                _animationDuration, 
		        EaseType.LINEAR, 
		        SetPanelXPosition, 
		        p_callback
            );
        }

        private void SetPanelXPosition(float p_value)
        {
            _panelPosition.x = p_value;
        }
    }
}
