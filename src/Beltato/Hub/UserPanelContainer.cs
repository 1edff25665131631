/*
 * Holds the inspector references that the user panel's controllers are built from, along with the
 * panel's animation settings. On Awake it shifts the panel position's x left by the panel's own
 * width.
 */
using Albeza.Utilities;
using UnityEngine;

namespace Beltato.Hub
{
    public class UserPanelContainer : MonoBehaviour
    {
        public ModeColorSkinSchemeProvider colorSchemeProvider;

        [Header("Screen Animation")]
        public RectTransformOffsetPosition2D panelPosition;
        /// <summary>
        /// The width is read from the RectTransform on every access, so it follows layout changes.
        /// A missing RectTransform makes this throw.
        /// </summary>
        public float panelWidth { get { return this.GetComponent<RectTransform>().rect.width; } }
        public float showAnimationDuration = 0.25f;

        [Header("DI Components")]
        public GameObjectComponent panelGameObject;
        public DefaultUIButton buttonBack;
        public DefaultUIText textUserName;
        public DefaultUIText textUserEmail;
        public DefaultUIText textBasicSubscription;
        public DefaultUIText textPremiumSubscription;
        public DefaultUIImage imagePremiumCheckmark;
        public DefaultUIText textUserSubscriptionEnd;
        public DefaultUIText textUserSubscriptionStore;
        public GameObjectComponent spacingUserSubscriptionStore;
        public DefaultUIButton buttonLearnMore;
        public GameObjectComponent spacingLearnMore;
        public DefaultUIButton buttonSignOut;
        public ToggleSwitch toggleSoundEffects;
        public DefaultUIButton buttonUserProfile;
        public DefaultUIButton buttonRefresh;
        public RefreshIconStateSwitcher refreshIconStateSwitcher;

        private void Awake()
        {
            // For example, a panel 400 wide starts with x = -400.
            this.panelPosition.x = -this.panelWidth;
        }
    }
}
