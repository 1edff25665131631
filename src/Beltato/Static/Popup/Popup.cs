/*
 * Base for fading modal popups: Show activates the object and fades it in, and Hide fades it out
 * and then deactivates it, with input disabled while either fade runs. _isHidden changes only in
 * AnimationFinished, so it reflects the last completed fade, not one in progress.
 */
using UnityEngine.UI;
using System;
using UnityEngine;
using Beltato.Optimization.Render;
using Albeza.TweenService;


namespace Beltato.Static.Popup
{
    public abstract class Popup<T> : MonoBehaviour where T : PopupOpenOptions
    {
        const float BACKGROUND_ALPHA_PERCENTAGE = 0.7f;
        const float ANIMATION_DURATION = 0.3f;
    
        /// <summary>
        /// Starts true to match a popup that has not been shown yet.
        /// </summary>
        bool _isHidden = true;
    
        public enum AnimationType
        {
            OPEN,
            CLOSE
        }
    
        [UnityEngine.Header("Popup")]
        [SerializeField] protected Image _background;
        [SerializeField] protected CanvasGroup _canvas;
        
        private ITweenService _animationTweenService;
    
        protected bool IsHidden
        {
            get { return _isHidden; }
        }

        /// <summary>
        /// The options and finish callback are not used here; subclasses read the options, and the
        /// callback reaches callers only through Hide.
        /// </summary>
        public virtual void Show(T p_openOptions, Action p_callbackFinish = null)
        {
            Activate(true);
            EnableInputs(false);
        
            // Passing null means nothing runs for the caller when the open fade ends.
            StartAnimation(AnimationType.OPEN, () => AnimationFinished(AnimationType.OPEN, null));
        }

        public virtual void Hide(Action p_callbackFinish = null)
        {
            EnableInputs(false);
        
            StartAnimation(AnimationType.CLOSE, () => AnimationFinished(AnimationType.CLOSE, p_callbackFinish));
        }

        protected void Activate(bool p_value)
        {
            gameObject.SetActive(p_value);
        }

        protected void EnableInputs(bool p_value)
        {
            _canvas.interactable = p_value;
        }

        /// <summary>
        /// Runs once per finished fade: OPEN re-enables input, CLOSE deactivates the object, and
        /// then the callback runs.
        /// </summary>
        protected virtual void AnimationFinished(AnimationType p_animationType, Action p_callbackFinish)
        {
            if (p_animationType == AnimationType.OPEN)
            {
                EnableInputs(true);
                _isHidden = false;
            }
            else
            {
                Activate(false);
                _isHidden = true;
            }
        
            p_callbackFinish?.Invoke();
        }

        protected virtual void Animate(float p_progress)
        {
            _canvas.alpha = p_progress;
            // The background reaches 0.7 alpha when fully open; at progress 0.5 the canvas alpha
            // is 0.5 and the background alpha 0.35.
            _background.color = new Color(_background.color.r, _background.color.g, _background.color.b, BACKGROUND_ALPHA_PERCENTAGE * p_progress);
        }

        protected void StartAnimation(AnimationType p_animationType, Action p_callbackFinish)
        {
            if (_animationTweenService == null)
            {
                // The tween service is created on the first animation and reused afterwards.
                _animationTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            }
        
            // Starting from the current alpha lets a Hide during the open fade continue from where
            // it is, but the duration stays 0.3 seconds however far the fade has to go.
            var initValue = _canvas.alpha;
            var finalValue = p_animationType == AnimationType.OPEN ? 1.0f : 0.0f;
            _animationTweenService.StartNewTween(initValue, finalValue, ANIMATION_DURATION, EaseType.LINEAR, Animate, p_callbackFinish);
        }
    }
}
