/*
 * Text hint whose side arrow bobs horizontally while the background stretches with it. Enable
 * reads a Vector2 direction and a float pulse offset from its arguments, picks the right or left
 * arrow sprite and starts a loop. In that loop PulseRight and PulseLeft each tween the arrow's
 * anchor X by the offset, then call each other. Disable cancels the tween and drops the service,
 * so the hint needs a new Enable to animate again.
 */
using Beltato.Optimization.Render;
using System;
using UnityEngine;
using UnityEngine.UI;
using Albeza;
using Albeza.TweenService;

namespace Beltato
{
    /// <summary>
    /// Class Id: HintRectangleHorizontalArrow
    /// Hint box with a horizontal arrow and horizontal movement
    /// </summary>

    public class HintRectangleHorizontalArrow : TextHint
    {
        /// <summary>
        /// Seconds for each one-way pulse.
        /// </summary>
        private const float _pulseDuration = 0.8f;
        
        [SerializeField] private Sprite _arrowRight;
        [SerializeField] private Sprite _arrowLeft;
        
        private ITweenService _animationTweenService;
        private Vector2 _direction;
        private float _offsetPulseAnimation;
        
        public Image backgroundImage;

        public Image horizontalArrowImage;

        public override void Enable(params object[] p_args)
        {
            // The tween service is created before the argument checks, so it exists even when
            // Enable returns early. At least two arguments are required. The exact type checks
            // reject a double or any other numeric type in the second slot.
            _animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            // See that the parameters are correct or break
            if (p_args[0].GetType() != typeof(Vector2))
            {
                Debug.LogError("p_args[0] is not a Vector2");
                return;
            }
            if (p_args[1].GetType() != typeof(Single))
            {
                Debug.LogError("p_args[1] is not a float");
                return;
            }
            
            // Set params
            _direction = (Vector2)p_args[0];
            _offsetPulseAnimation = (Single)p_args[1];
            
            // Check if the vector is to the right or left
            if (_direction == Vector2.right)
            {
                // Only an exact Vector2.right direction reaches here; any other value falls
                // through to the left sprite.
                horizontalArrowImage.sprite = _arrowRight;
            }
            else
            {
                horizontalArrowImage.sprite = _arrowLeft;
            }
            
            // Start movement
            StartAnimation();
        }

        public override void Disable()
        {
            _animationTweenService.CancelTween();
            _animationTweenService = null;
        }

        public override void SetColor(HintManager.HintColorsStruct p_hintColor)
        {
            backgroundImage.color = p_hintColor.colorBackground;
            horizontalArrowImage.color = p_hintColor.colorBackground;
            hintText.color = p_hintColor.colorText;
        }
        
        public override void SetAlpha(float p_alpha)
        {
            canvasGroup.alpha = p_alpha;
        }
        
        /// <summary>
        /// Each pulse starts from the arrow's current anchor X, so a pair of pulses returns to
        /// where it began: anchor 0.9 with offset 0.05 goes right to 0.95, then left back to 0.9.
        /// </summary>
        public void PulseLeft()
        {
            float _minValue = horizontalArrowImage.rectTransform.anchorMin.x;
            float _maxValue = _minValue - _offsetPulseAnimation;
            _animationTweenService.StartNewTween(_minValue, _maxValue, _pulseDuration, EaseType.QUAD_IN_OUT,
                (float p_value) =>
                {
                    horizontalArrowImage.rectTransform.anchorMin = new Vector2(p_value, horizontalArrowImage.rectTransform.anchorMin.y);
                    horizontalArrowImage.rectTransform.anchorMax = new Vector2(p_value, horizontalArrowImage.rectTransform.anchorMax.y);
                    
                    //Increase backgroundImage width according to arrow direction
                    if (_direction == Vector2.left)
                    {
                        // For a left-pointing hint the background's left edge follows the arrow;
                        // otherwise its right edge does, so the box grows on the arrow's side.
                        backgroundImage.rectTransform.anchorMin = new Vector2(p_value, backgroundImage.rectTransform.anchorMin.y);
                    }
                    else
                    {
                        backgroundImage.rectTransform.anchorMax = new Vector2(p_value, backgroundImage.rectTransform.anchorMax.y);
                    }
                },
                PulseRight, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }
        
        public void PulseRight()
        {
            float _minValue = horizontalArrowImage.rectTransform.anchorMin.x;
            float _maxValue = _minValue + _offsetPulseAnimation;
            _animationTweenService.StartNewTween(_minValue, _maxValue, _pulseDuration, EaseType.QUAD_IN_OUT,
                (float p_value) =>
                {
                    horizontalArrowImage.rectTransform.anchorMin = new Vector2(p_value, horizontalArrowImage.rectTransform.anchorMin.y);
                    horizontalArrowImage.rectTransform.anchorMax = new Vector2(p_value, horizontalArrowImage.rectTransform.anchorMax.y);
                    
                    //Increase backgroundImage width according to arrow direction
                    if (_direction == Vector2.left)
                    {
                        backgroundImage.rectTransform.anchorMin = new Vector2(p_value, backgroundImage.rectTransform.anchorMin.y);
                    }
                    else
                    {
                        backgroundImage.rectTransform.anchorMax = new Vector2(p_value, backgroundImage.rectTransform.anchorMax.y);
                    }
                },
                PulseLeft, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }

        /// <summary>
        /// Cancels any running tween first, then starts toward the pointing side, so a right hint
        /// moves right first and a left hint moves left first.
        /// </summary>
        public void StartAnimation()
        {
            _animationTweenService.CancelTween();
            
            if (_direction == Vector2.right)
            {
                PulseRight();
            }
            else
            {
                PulseLeft(); 
            }
        }
    }
}
