/*
 * Coordinates the user panel's sub-controllers through show and hide. Show refreshes the user
 * info, activates the panel, and enables the sound, refresh and learn-more controls at once. The
 * back, sign-out and profile inputs are wired only after the show animation ends. Hide drops all
 * inputs first, then deactivates the panel and stops the refresh animation once the hide animation
 * finishes. isShowing changes as soon as either call starts, not when its animation ends.
 */
using System;
using UnityEngine;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class UserPanelController : IUserPanelController
    {
        private readonly IUserInfoDisplayUpdater _infoDisplayController;
        private readonly ISubscriptionLearnMoreButtonController _learnMoreButtonController;
        private readonly ISoundSettingsController _soundSettingsController;
        private readonly IRefreshButtonController _refreshButtonController;
        private readonly IUserProfileButtonController _userProfileButtonController;
        private readonly IButtonClickable _buttonBack;
        private readonly ISignOutButtonController _signOutButtonController;
        private readonly IGameObject _panelGameObject;
        private readonly IPanelDisplayAnimationController _displayAnimationController;

        public event Action onBack;

        public bool isShowing { get; private set; }

        public UserPanelController(IUserInfoDisplayUpdater p_infoDisplayController, ISubscriptionLearnMoreButtonController p_learnMoreButtonController, ISoundSettingsController p_soundSettingsController, IRefreshButtonController p_refreshButtonController, IUserProfileButtonController p_userProfileButtonController, IButtonClickable p_buttonBack, ISignOutButtonController p_signOutButtonController, IGameObject p_panelGameObject, IPanelDisplayAnimationController p_displayAnimationController)
        {
            this._infoDisplayController = p_infoDisplayController;
            this._learnMoreButtonController = p_learnMoreButtonController;
            this._soundSettingsController = p_soundSettingsController;
            this._refreshButtonController = p_refreshButtonController;
            this._userProfileButtonController = p_userProfileButtonController;
            this._buttonBack = p_buttonBack;
            this._signOutButtonController = p_signOutButtonController;
            this._panelGameObject = p_panelGameObject;
            this._displayAnimationController = p_displayAnimationController;

            this.isShowing = false;
        }

        public void Show(Action p_callback = null)
        {
            this.isShowing = true;

            this._infoDisplayController.Update();
            this._panelGameObject.SetActive(true);

            this._soundSettingsController.Enable();
            this._refreshButtonController.Enable();
            this._learnMoreButtonController.Enable();

            // Back, sign-out and profile inputs stay inactive until the slide-in finishes. The
            // caller's callback runs after they are wired.
            this._displayAnimationController.Show(() =>
            {
                this.EnablePanelInputs();
                p_callback?.Invoke();
            });
        }

        public void Hide(Action p_callback = null)
        {
            this.isShowing = false;

            // Inputs are dropped before the animation starts, so nothing responds while the panel
            // slides out.
            this.DisablePanelInputs();

            this._displayAnimationController.Hide(() =>
            {
                // Deactivation and stopping the refresh animation wait until the panel has
                // finished moving.
                this._panelGameObject.SetActive(false);

                this._refreshButtonController.DisableAnimation();
                p_callback?.Invoke();
            });
        }

        private void EnablePanelInputs()
        {
            // onBack is bound to the button at this moment. It must already have a subscriber, or
            // this throws, and handlers added later are not reached by the button.
            this._buttonBack.onClick.AddListener(this.onBack.Invoke);
            this._signOutButtonController.Enable();

            // Removing the handler before adding it keeps exactly one subscription across repeated
            // shows.
            this._signOutButtonController.onSignOutRequest -= DisablePanelInputs;
            this._signOutButtonController.onSignOutRequest += DisablePanelInputs;

            this._userProfileButtonController.Enable();
        }

        /// <summary>
        /// Hide calls this, and so does a sign-out click, which raises its event before signing
        /// out. In both cases every panel input is turned off.
        /// </summary>
        private void DisablePanelInputs()
        {
            this._buttonBack.onClick.RemoveAllListeners();
            this._soundSettingsController.Disable();
            this._refreshButtonController.DisableInput();
            this._signOutButtonController.Disable();
            this._userProfileButtonController.Disable();
            this._learnMoreButtonController.Disable();

            // The handler unsubscribes itself, so it runs at most once for each EnablePanelInputs
            // call.
            this._signOutButtonController.onSignOutRequest -= DisablePanelInputs;
        }
    }
}
