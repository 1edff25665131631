/*
 * Drives a hub refresh button from a data refresh service. The controller mirrors the service's
 * state onto a refresh icon, both at enable time and on every state-change event, by mapping
 * refresh states to icon states. A click asks the service to refresh again only when it is in the
 * error state. Input and animation are shut down by two separate calls, so a caller can stop
 * listening without resetting the icon, or the reverse.
 */
using UnityEngine;
using UnityEngine.UI;
using Albeza.Utilities;

namespace Beltato.Hub
{
    public class RefreshButtonController : IRefreshButtonController
    {
        private readonly IRefreshIconStateSwitcher _iconStateSwitcher;
        private readonly IDataRefreshService _dataRefreshService;
        private readonly IButton _refreshButton;

        public RefreshButtonController(IRefreshIconStateSwitcher p_iconStateSwitcher,
                                       IDataRefreshService p_dataRefreshService,
                                       IButton p_refreshButton)
        {
            _iconStateSwitcher = p_iconStateSwitcher;
            _dataRefreshService = p_dataRefreshService;
            _refreshButton = p_refreshButton;
        }

        public void Enable()
        {
            // Sets the icon from the current state first, so it is right before any change event
            // arrives.
            _iconStateSwitcher.SetState(GetIconState(_dataRefreshService.state));
            // Removing before adding keeps a repeated Enable from subscribing the handler twice.
            _dataRefreshService.onRefreshStateChange -= HandleRefreshStateChange;
            _dataRefreshService.onRefreshStateChange += HandleRefreshStateChange;
            _refreshButton.onClick.AddListener(HandleOnClick);
        }
        
        private void HandleRefreshStateChange(RefreshStateType p_refreshServiceState)
        {
            _iconStateSwitcher.SetState(GetIconState(p_refreshServiceState));
        }

        private RefreshIconStateType GetIconState(RefreshStateType p_refreshServiceState)
        {
            switch (p_refreshServiceState)
            {
                case RefreshStateType.TODO:
                case RefreshStateType.DONE:
                    return RefreshIconStateType.ENABLED;
                case RefreshStateType.IN_PROGRESS:
                    return RefreshIconStateType.IN_PROGRESS;
                case RefreshStateType.ERROR:
                    return RefreshIconStateType.ERROR;
            }

            return RefreshIconStateType.ENABLED;
        }


        private void HandleOnClick()
        {
            if (_dataRefreshService.state == RefreshStateType.ERROR)
            {
                _dataRefreshService.StartDataRefreshAsync();
            }
        }

        public void DisableInput()
        {
            _dataRefreshService.onRefreshStateChange -= HandleRefreshStateChange;
            _refreshButton.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Forces the plain icon whatever the service state is.
        /// </summary>
        public void DisableAnimation()
        {
            _iconStateSwitcher.SetState(RefreshIconStateType.ENABLED);
        }
    }
}
