/*
 * Outline-circle highlight that, when enabled, shrinks from three times its size to normal over
 * one second and can then pulse between scale 1 and 1.25 until disabled. Enable creates fresh
 * start and pulse tween services. Disable cancels both and restores the scale, so it expects
 * Enable to have run first. Rendering size and position reach the background image's material as
 * shader vectors.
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
    /// Class Id: HintCircleOutline
    /// Circle that only shows the outline, used for drawing a highlight
    /// </summary>
    
    public class HintCircleOutline : Hint
    {
        public Image backgroundImage;
        private ITweenService _startAnimationTweenService;
        private ITweenService _pulseAnimationTweenService;
        
        public override void Enable(params object[] p_args)
        {
            _startAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _pulseAnimationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            
            //Start circle size: 300% of the current size (bigger)
            backgroundImage.transform.localScale = new Vector3(3f, 3f, 1);
            UpdateGraphicsRenderingSize(new Vector3(99999, 99999, 99999));
            UpdateGraphicsRenderingPosition(Vector3.zero);
            StartCircleHintAnimation(() =>
            {
                // Pulsing starts only when the first argument is true; a first argument that is
                // not a bool makes the cast throw.
                if (p_args != null && p_args.Length != 0 && (bool) p_args[0])
                {
                    PulseOut();
                }
            });
        }

        public void UpdateGraphicsRenderingSize(Vector3 p_size)
        {
            backgroundImage.material.SetVector("_CardLocalScale", new Vector4(p_size.x, p_size.y, 1, 1));
        }

        public void UpdateGraphicsRenderingPosition(Vector3 p_position)
        {
            backgroundImage.material.SetVector("_TransformLocalPosition", new Vector4(p_position.x, p_position.y, p_position.z, 1));
            // The hint's own transform scale is sent along with the position so the material gets
            // both together.
            backgroundImage.material.SetVector("_TransformLocalScale", new Vector4(transform.localScale.x, transform.localScale.y, transform.localScale.z, 1));
        }

        public override void Disable()
        {
            _startAnimationTweenService.CancelTween();
            _pulseAnimationTweenService.CancelTween();
            
            // Resets x and y scale to 1 after the tweens are cancelled, so a cancelled animation
            // does not leave the circle enlarged.
            backgroundImage.transform.localScale = Vector2.one; 
        }

        public override void SetColor(HintManager.HintColorsStruct p_hintColor)
        {
            backgroundImage.color = p_hintColor.colorBackground;
        }

        public override void SetAlpha(float p_alpha)
        {
            canvasGroup.alpha = p_alpha;
        }

        /// <summary>
        /// Maps the tween value 0 to 1 linearly from scale 3 down to 1; a value of 0.5 gives 2.
        /// </summary>
        private void StartCircleHintAnimation(Action p_callbackFinish = null)
        {
            float _startSize = 3f;
            _startAnimationTweenService.StartNewTween(0,1, 1f, EaseType.LINEAR, 
                (float p_value) => 
                { 
                    float __value = _startSize * (1f - p_value) + 1f * p_value;
                    backgroundImage.transform.localScale = new Vector3(__value, __value, 1f);
                }, 
                p_callbackFinish, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }
        
        
        /// <summary>
        /// PulseIn shrinks from 1.25 to 1 and PulseOut grows from 1 to 1.25, each over 0.5 s. Each
        /// one waits a frame after finishing and starts the other, so the pulse loops until Disable
        /// cancels the tween.
        /// </summary>
        private void PulseIn(Action p_callbackFinish = null)
        {
            float _pulseSize = 1.25f;
            _pulseAnimationTweenService.StartNewTween(_pulseSize, 1f, 0.5f, EaseType.LINEAR, 
                (float p_value) => 
                {
                    backgroundImage.transform.localScale = new Vector3(p_value, p_value, 1);
                }, 
                () =>
                {
                    Timer.WaitFrames(1, () => {PulseOut();});
                }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }
        
        private void PulseOut()
        {
            float _pulseSize = 1.25f;
            _pulseAnimationTweenService.StartNewTween(1, _pulseSize, 0.5f, EaseType.LINEAR, 
                (float p_value) => 
                {
                    backgroundImage.transform.localScale = new Vector3(p_value, p_value, 1);
                }, 
                () =>
                {
                    Timer.WaitFrames(1, () => {PulseIn();});
                }, TweenLoopType.NONE, UpdateTimeType.UPDATE);
        }
    }
}
