/*
 * Connects a button to sign-out. Enable subscribes the click handler, and Disable removes every
 * click listener. A click raises onSignOutRequest and then calls the sign-out service.
 */
using System;
using UnityEngine;

namespace Beltato.Hub
{
    public class SignOutButtonController : ISignOutButtonController
    {
        private readonly IButton _button;
        private readonly ISignOutService _signOutService;

        public event Action onSignOutRequest;

        public SignOutButtonController(IButton p_button, ISignOutService p_signOutService)
        {
            this._button = p_button;
            this._signOutService = p_signOutService;
        }

        public void Enable()
        {
            this._button.onClick.AddListener(HandleSignOutButtonClick);
        }

        public void Disable()
        {
            this._button.onClick.RemoveAllListeners();
        }

        private void HandleSignOutButtonClick()
        {
            // Listeners run before the sign-out starts, so UserPanelController can turn off its
            // inputs first.
            this.onSignOutRequest?.Invoke();
            this._signOutService.SignOut();
        }
    }
}
