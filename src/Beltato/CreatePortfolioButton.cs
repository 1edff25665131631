/*
 * A tappable strategy button with three states: activated, deactivated and hidden. AInitialize
 * must run first; it creates two tween services, one for the background and one for the icon, and
 * hooks the ButtonFingerGesture on the same object so its presses are re-raised through
 * onButtonPressed with the serialized strategy type. SetCurrentState records the state, then
 * either tweens toward that state's color pair or drops alpha to zero when hidden, and it switches
 * the input collider on or off. SetAlpha reads the recorded state to pick its base colors, so set
 * the state before fading.
 */
using System;
using Beltato.Optimization.Render;
using TMPro;
using Albeza.TweenService;
using UnityEngine;

namespace Beltato
{
    public class CreatePortfolioButton : MonoBehaviour
    {
        #region Public states
        public enum CreatePortfolioButtonState
        {
            ACTIVATED,
            DEACTIVATED,
            HIDDEN
        }
        #endregion

        #region Private properties
        [SerializeField]
        private StrategyType _strategyType;
       
        /// <summary>
        /// Starts deactivated, so a SetAlpha call before any SetCurrentState uses the deactivated
        /// colors.
        /// </summary>
        private CreatePortfolioButtonState _currentState = CreatePortfolioButtonState.DEACTIVATED;

        /// <summary>
        /// Raised for each finger-up press from the gesture component, with this button's strategy
        /// type attached so one subscriber can tell the buttons apart.
        /// </summary>
        public Action<FingerUpEvent, StrategyType> onButtonPressed;

        protected ButtonFingerGesture _inputListener;

        [SerializeField]
        private MeshRenderer _iconRenderer;

        [SerializeField]
        private TextMeshPro _nameRenderer;

        [SerializeField]
        private MeshRenderer _backgroundRenderer;

        [SerializeField]
        private Color _activatedColor; 
        
        [SerializeField]
        private Color _deactivatedColor; 
        
        [SerializeField]
        private Color _activatedIconColor; 
        
        [SerializeField]
        private Color _deactivatedIconColor;

        /// <summary>
        /// Separate services let the background and icon tweens run at the same time; SetAlpha
        /// cancels both.
        /// </summary>
        private ITweenService _colorTweenService;
        private ITweenService _colorIconTweenService;
        #endregion

        #region Public API
        public void AInitialize()
        {
            _colorTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();
            _colorIconTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            // SetCurrentState calls this component on every branch, so any button whose state is
            // set needs a ButtonFingerGesture on its object.
            _inputListener = GetComponent<ButtonFingerGesture>();
            if (_inputListener != null)
            {
                _inputListener.AInitialize();
                _inputListener.onButtonPress += HandleOnButtonPress;
            }
        }

        public CreatePortfolioButtonState GetCurrentState()
        {
            return _currentState;
        }

        public void SetCurrentState(CreatePortfolioButtonState p_state)
        {
            _currentState = p_state;
            // For HIDDEN the new state is stored before SetAlpha runs, so SetAlpha takes its
            // default branch: the materials keep their current RGB and only alpha goes to 0.
            switch (p_state)
            {
                case CreatePortfolioButtonState.ACTIVATED:
                    InterpolateButtonColors(_activatedColor, _activatedIconColor);
                    _inputListener.EnableInputCollider();
                    break;
                
                case CreatePortfolioButtonState.DEACTIVATED:
                    InterpolateButtonColors(_deactivatedColor, _deactivatedIconColor);
                    _inputListener.DisableInputCollider();
                    break;
                
                case CreatePortfolioButtonState.HIDDEN:
                    SetAlpha(0f);
                    _inputListener.DisableInputCollider();
                    break;
                
                default:
                    break;
            }
        }

        public void SetAlpha(float p_alpha)
        {
            // Running tweens are stopped first because their callbacks write _Color on each update
            // and would overwrite the alpha set below.
            _colorTweenService.CancelTween();
            _colorIconTweenService.CancelTween();
            Color rendererColor = _activatedColor, iconColor = _deactivatedIconColor;
            switch (_currentState)
            {
                case CreatePortfolioButtonState.ACTIVATED:
                    _backgroundRenderer.material.color = _activatedColor;
                    _iconRenderer.material.color = _activatedIconColor;
                    rendererColor = _activatedColor;
                    iconColor = _activatedIconColor;
                    break;

                case CreatePortfolioButtonState.DEACTIVATED:
                    _backgroundRenderer.material.color = _deactivatedColor;
                    _iconRenderer.material.color = _deactivatedIconColor;
                    rendererColor = _deactivatedColor;
                    iconColor = _deactivatedIconColor;
                    break;
                default:
                    break;
            }

            Color col = _backgroundRenderer.material.color;
            // Alpha is capped by the base color's own alpha, so a fade never makes the button more
            // opaque than configured: with p_alpha 1 and an activated color alpha of 0.8, the
            // background gets 0.8.
            col.a = Mathf.Clamp(p_alpha, 0f, rendererColor.a);
            _backgroundRenderer.material.SetColor("_Color", col);
            col = _iconRenderer.material.color;
            col.a = Mathf.Clamp(p_alpha, 0f, iconColor.a);
            _iconRenderer.material.SetColor("_Color", col);
            // The name text keeps its RGB and takes p_alpha unclamped.
            _nameRenderer.color = new Color(_nameRenderer.color.r, _nameRenderer.color.g, _nameRenderer.color.b, p_alpha);
        }

        public StrategyType GetStrategyType()
        {
            return _strategyType;
        }
        #endregion

        #region Private methods

        private void InterpolateButtonColors(Color p_rendererColor, Color p_iconColor)
        {
            Color col = _backgroundRenderer.material.color;
            // The tween starts from the material's current color, so a state change during a fade
            // continues from what is on screen. It runs for a duration of 0.5 with cubic ease-out.
            _colorTweenService.StartNewTween(col, p_rendererColor, 0.5f, EaseType.CUBIC_OUT, (Color p_value) => {
                _backgroundRenderer.material.SetColor("_Color", p_value);
            }, null);
            col = _iconRenderer.material.color;
            _colorIconTweenService.StartNewTween(col, p_iconColor, 0.5f, EaseType.CUBIC_OUT, (Color p_value) => {
                _iconRenderer.material.SetColor("_Color", p_value);
            }, null);
        }
        private void HandleOnButtonPress(FingerUpEvent p_event)
        {
            if (onButtonPressed != null)
                onButtonPressed(p_event, _strategyType);
        }
        #endregion
    }
}
