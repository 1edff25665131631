/*
 * Toggles a menu screen from a button. Each click shows the screen when it reports not showing and
 * hides it otherwise, and disabling both drops the click listener and hides the screen.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class UserProfileButtonController : IUserProfileButtonController
    {
        private readonly IButton _button;
        private readonly IMenuScreenController _screenController;

        public UserProfileButtonController(IButton p_button, IMenuScreenController p_screenController)
        {
            _button = p_button;
            _screenController = p_screenController;
        }

        public void Enable()
        {
            _button.onClick.AddListener(HandleButtonClick);
        }

        private void HandleButtonClick()
        {
            // Relies on the screen's own isShowing flag, so the toggle follows whatever state the
            // screen reports.
            if (!_screenController.isShowing)
            {
                _screenController.Show();
            }
            else
            {
                _screenController.Hide();
            }
        }

        /// <summary>
        /// Hides the screen as well, so disabling never leaves it open without a way to close it.
        /// </summary>
        public void Disable()
        {
            _button.onClick.RemoveAllListeners();
            _screenController.Hide();
        }
    }
}
