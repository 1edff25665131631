/*
 * Base for info card panels, holding shared header references, an open flag and lifecycle Action
 * hooks. At this level Open and Close only play the pop sound. Enable switches whether the close
 * button can be clicked. SetAlpha fades the background, the close button image and the name text
 * while keeping their RGB.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Beltato
{
    public class UIInfoCard : MonoBehaviour
    {
        public Action onButtonCancel;
        public Action onStartOpenInfoCard;
        public Action onFinishOpenInfoCard;
        public Action onStartCloseInfoCard;
        public Action onFinishCloseInfoCard;

        [Header("UI Input Shield")] [SerializeField]
        protected Image _inputShield;
        [Header("Header Texts")] [SerializeField]
        protected Image _background;
        [SerializeField] protected Button _closeButton;
        [SerializeField] protected Text _infoCardName;

        protected const float ANIMATION_DURATION = 0.7f;
        /// <summary>
        /// Nothing in this class sets it, so GetIsOpened reports whatever a subclass stores.
        /// </summary>
        protected bool _isOpened;

        public virtual void Enable(bool p_isEnable)
        {
            _closeButton.interactable = p_isEnable;
        }

        public bool GetIsOpened()
        {
            return _isOpened;
        }

        /// <summary>
        /// Returns the name of the UIInfoCard. Useful to distinguish beween different UIInfoCards.
        /// </summary>
        public string GetUIInfoCardName()
        {
            return _infoCardName.text;
        }

        public virtual void Open(LeaderboardMember p_leaderboardsMember)
        {
            AudioManager.instance.PlayPop();
        }

        public virtual void Close(bool p_isCancel = false)
        {
            AudioManager.instance.PlayPop();
        }

        public virtual void SetAlpha(float p_alpha)
        {
            // Each Color is a struct copy that is edited and then assigned back. The input shield
            // is left untouched.
            Color color = _background.color;
            color.a = p_alpha;
            _background.color = color;

            Color closeButtonColor = _closeButton.image.color;
            closeButtonColor.a = p_alpha;
            _closeButton.image.color = closeButtonColor;

            Color infoCardNameColor = _infoCardName.color;
            infoCardNameColor.a = p_alpha;
            _infoCardName.color = infoCardNameColor;
        }
    }
}
