/*
 * Shows and hides the user profile screen. Showing turns the canvas group on, refreshes the
 * displayed info, enables the save button and input fields, then plays the show animation. Hiding
 * disables saving and input at once but turns the canvas off only after the hide animation
 * finishes, so the panel stays visible while it animates out.
 */
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class UserProfileScreenController : IMenuScreenController
    {
        /// <summary>
        /// Set only by EnableCanvas, so it stays true during the hide animation until its
        /// completion callback runs.
        /// </summary>
        public bool isShowing { get; private set; }

        private readonly ICanvasGroup _canvasGroup;
        private readonly IPanelDisplayAnimationController _displayAnimationController;
        private readonly IUserProfileSaveButtonController _saveButtonController;
        private readonly IUserInfoDisplayUpdater _infoDisplayUpdater;
        private readonly SelectableSwitcher _inputFieldsSwitcher;

        public UserProfileScreenController(ICanvasGroup p_canvasGroup,
                                           IPanelDisplayAnimationController p_displayAnimationController,
                                           IUserProfileSaveButtonController p_saveButtonController,
                                           IUserInfoDisplayUpdater p_infoDisplayUpdater,
                                           SelectableSwitcher p_inputFieldsSwitcher)
        {
            _canvasGroup = p_canvasGroup;
            _displayAnimationController = p_displayAnimationController;
            _saveButtonController = p_saveButtonController;
            _infoDisplayUpdater = p_infoDisplayUpdater;
            _inputFieldsSwitcher = p_inputFieldsSwitcher;

            isShowing = false;
        }

        public void Show()
        {
            EnableCanvas(true);
            // Filling the fields before the save controller subscribes means change events from
            // that fill, if any are raised, do not turn on the save button.
            _infoDisplayUpdater.Update();
            _saveButtonController.Enable();
            _inputFieldsSwitcher.Enable();
            _displayAnimationController.Show(null);
        }

        public void Hide()
        {
            _saveButtonController.Disable();
            _inputFieldsSwitcher.Disable();
            // Passing the canvas switch as the completion callback keeps the panel drawn until the
            // animation ends.
            _displayAnimationController.Hide(() => EnableCanvas(false));
        }

        private void EnableCanvas(bool p_enabled)
        {
            isShowing = p_enabled;
            _canvasGroup.alpha = p_enabled ? 1 : 0;
            _canvasGroup.interactable = p_enabled;
            _canvasGroup.blockRaycasts = p_enabled;
        }
    }
}
