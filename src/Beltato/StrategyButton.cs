/*
 * Controls one strategy button in a menu: its lock icon, its overall transparency, an animated
 * progress fill and whether it takes input. Initialize must be called before any animated progress
 * update, because it creates the tween service the animation uses. The locked state is not stored
 * anywhere else; it is read from whether the lock icon's GameObject is active, and EnableInputs
 * reads it to keep locked buttons non-interactive. The name, strategy, highlight and progress
 * images are optional and null-checked, while the lock icon image and the button are used
 * directly.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using Albeza;
using Albeza.TweenService;

using Beltato.Optimization.Render;

namespace Beltato
{
    public class StrategyButton : MonoBehaviour
    {
        #region OBJECTS

        [SerializeField] StrategyType _strategyType;
        [SerializeField] Text _strategyName;

        [SerializeField] Image _strategyImage;
        [SerializeField] Image _progressHighlightImage;
        [SerializeField] Image _progressImage;
        [SerializeField] Image _lockedIconImage;

        [SerializeField] LockedIcon _lockedIcons;
        [SerializeField] Button _button;
        #endregion

        #region METHODS

        public void Initialize()
        {
            _progressTweenService = RenderFrameRateServiceLocator.instance.tweenServiceFactory.Create();

            // Progress always starts empty, so the first animated update grows from 0.
            if (_progressImage != null)
            {
                _progressImage.fillAmount = 0f;
            }
        }

        public void EnableStrategyButton(bool p_value)
        {
            gameObject.SetActive(p_value);
        }

        public void ActivateDeactivateLockedIcon(bool p_isActive)
        {
            _lockedIconImage.gameObject.SetActive(p_isActive);
        }

        /// <summary>
        /// Each color keeps its RGB and takes the new alpha. The lock icon image is not
        /// null-checked, so it must be assigned.
        /// </summary>
        public void SetButtonAlpha(float p_alpha)
        {
            if (_strategyName != null)
            {
                _strategyName.color = new Color(
                _strategyName.color.r,
                _strategyName.color.g,
                _strategyName.color.b,
                p_alpha);
            }
            
            if (_strategyImage != null)
			{
                _strategyImage.color = new Color(
                _strategyImage.color.r,
                _strategyImage.color.g,
                _strategyImage.color.b,
                p_alpha);
            }
            
            if (_progressHighlightImage != null)
            {
                _progressHighlightImage.color = new Color(
                _progressHighlightImage.color.r,
                _progressHighlightImage.color.g,
                _progressHighlightImage.color.b,
                p_alpha);
            }

            if (_progressImage != null)
            {
                _progressImage.color = new Color(
                _progressImage.color.r,
                _progressImage.color.g,
                _progressImage.color.b,
                p_alpha);
            }

            _lockedIconImage.color = new Color(
                _lockedIconImage.color.r,
                _lockedIconImage.color.g,
                _lockedIconImage.color.b,
                p_alpha);
        }

        public void SetProgressImageFillAmount(float p_fillAmount, bool p_withAnimation = true)
        {
            // Progress is shown only when both the highlight and the progress image are assigned;
            // otherwise the call does nothing.
            if (_progressHighlightImage == null || _progressImage == null)
            {
                return;
            }

            // An exact 0 hides the progress image and leaves its fill amount unchanged.
            if (p_fillAmount == 0f)
            {
                _progressImage.gameObject.SetActive(false);
                return;
            }

            _progressImage.gameObject.SetActive(true);
            
            if (!p_withAnimation)
            {
                _progressImage.fillAmount = p_fillAmount;
                return;
            }

            // The tween runs inside a Timer.WaitSeconds callback with 1.25, and the start value is
            // read when that callback runs. For example, a fill of 0.2 at that moment and a target
            // of 0.6 bounce from 0.2 to 0.6 over 1.1 seconds.
            Timer.WaitSeconds(1.25f, () => 
            {
                var l_fill = _progressImage.fillAmount;

                _progressTweenService.StartNewTween(l_fill, p_fillAmount, 1.1f, EaseType.BOUNCE_OUT,
                    (float p_value) =>
                    {
                        _progressImage.fillAmount = p_value;
                    },
                    null,
                    TweenLoopType.NONE, UpdateTimeType.UPDATE);
            });
        }


        /// <summary>
        /// While a tween is running, this returns the interim fill, not the target.
        /// </summary>
        public float GetProgressCurrentFillAmount()
        {
            if (_progressImage == null)
            {
                return 0f;
            }

            return _progressImage.fillAmount;
        }

        public void EnableDisableStrategyButton(bool p_value)
        {
            this.gameObject.SetActive(p_value);
        }

        /// <summary>
        /// The lock icon's own active flag is the lock state, so ActivateDeactivateLockedIcon is
        /// what locks and unlocks the button.
        /// </summary>
        public bool GetIsLocked()
        {
            return _lockedIconImage.gameObject.activeSelf;
        }

        public StrategyType GetStrategyType()
        {
            return _strategyType;
        }

        /// <summary>
        /// LEARN and SIMULATE always swap the sprite. COMPETE swaps it only when a compete sprite
        /// is assigned, and any other mode keeps the current sprite.
        /// </summary>
        public void ChangeLockIconToMode(ModeType p_mode)
        {
            if (p_mode == ModeType.LEARN)
            {
                _lockedIconImage.sprite = _lockedIcons.learnIcon;
                return;
            }

            if (p_mode == ModeType.SIMULATE)
            {
                _lockedIconImage.sprite = _lockedIcons.simulateIcon;
                return;
            }

            if (p_mode == ModeType.COMPETE && _lockedIcons.competeIcon != null)
            {
                _lockedIconImage.sprite = _lockedIcons.competeIcon;
            }
        }

        /// <summary>
        /// A locked button stays non-interactive whatever value is passed. The lock is read at call
        /// time, so unlocking later needs another call here.
        /// </summary>
        public void EnableInputs(bool p_value)
        {
            if (GetIsLocked())
            {
                _button.interactable = false;
            }
            else
            {
                _button.interactable = p_value;
            }
        }

        public bool GetInteractable()
        {
            return _button.interactable;
        }

        public void SetColorBlock(ColorBlock p_colorBlock)
        {
            _button.colors = p_colorBlock;
        }

        public ColorBlock GetColorBlock()
        {
            return _button.colors;
        }

        #endregion

        #region SUPPORT METHODS

        /// <summary>
        /// Serializable so the three sprites can be assigned per mode in the inspector.
        /// </summary>
        [Serializable]
        internal struct LockedIcon
        {
            public Sprite learnIcon;
            public Sprite simulateIcon;
            public Sprite competeIcon;
        }

        #endregion

        #region PRIVATE

        /// <summary>
        /// Created in Initialize and used only by the animated path of SetProgressImageFillAmount.
        /// </summary>
        private ITweenService _progressTweenService;

        #endregion
    }
}
