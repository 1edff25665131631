/*
 * Runs the stats page as a small state machine with two views: a table view and a spatial view.
 * Show enables the page and asks the backend for the current user's performance list for the given
 * mode. When the list arrives, it stores it, subscribes to both views' switch events and enters
 * the table view immediately. After that, the table view's spatial button switches to the spatial
 * view with one strategy's records, and the spatial view's table button switches back with an
 * animation. Init must run once before Show, and OnUpdate forwards per-frame ticks to whichever
 * view is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Yield = System.Collections.IEnumerator;

namespace Beltato
{
    public class StatsPageManager : MonoBehaviour
    {
        public enum StatsPageStateType
        {
            DISABLED,
            TABLE_VIEW,
            SPATIAL_VIEW
        }

        // Inspector Data
        [SerializeField]
        private StatsPageTableView _tableView;

        [SerializeField]
        private StatsPageSpatialView _spatialView;

        // Variables
        private List<UserPerformanceVO> _listUserPerformanceVO = new List<UserPerformanceVO>();

        /// <summary>
        /// The active view, or null while the page is disabled or still waiting for data.
        /// </summary>
        private StatsPageState _currentState;

        private ModeType _mode;

        // Methods
        public void Init()
        {
            this._tableView.Initialize();
            this._spatialView.Initialize();
        }

        private void Activate(ModeType p_mode)
        {
            // The background color is set for COMPETE whatever mode was passed in.
            CameraManager.instance.SetBackgroundColorByMode(ModeType.COMPETE, true);
            
            _mode = p_mode;
            // The list arrives through a callback, so subscriptions and the table view start only
            // once loading finishes. Until then, _currentState remains null and OnUpdate does
            // nothing.
            LoadData(_mode, (List<UserPerformanceVO> p_listUserPerformanceVO) =>
            {
                this._listUserPerformanceVO = p_listUserPerformanceVO;
                
                ListenToTableViewEvents();
                ListenToSpatialViewEvents();

                ActivateTableView(true);
            });
        }

        /// <summary>
        /// This parameterless overload matches the Action signature of onButtonTableViewClick, so
        /// returning from the spatial view always animates.
        /// </summary>
        private void ActivateTableView()
        {
            ActivateTableView(false);
        }

        private void ActivateTableView(bool p_immediate)
        {
            ChangeState(StatsPageStateType.TABLE_VIEW, p_immediate);

            // Data is handed to the table view after ChangeState has activated it.
            this._tableView.SetupData(this._mode, this._listUserPerformanceVO);
        }

        private void ActivateSpatialView(List<UserPerformanceVO> p_listUserPerformanceVO, string p_strategyText, StrategyType p_strategyType)
        {
            // Activate runs before SetupData here, and the spatial view depends on that order:
            // Activate creates the list that SetupData fills.
            ChangeState(StatsPageStateType.SPATIAL_VIEW);

            this._spatialView.SetupData(p_listUserPerformanceVO, p_strategyText, p_strategyType);
        }

        private void Deactivate()
        {
            // Uses immediate transitions so the active view snaps off without a tween before Hide
            // disables the page.
            ChangeState(StatsPageStateType.DISABLED, true);

            // Each completed load adds one subscription per view, and these calls remove them.
            // Show and Hide therefore need to alternate to keep each handler registered once.
            StopListenToTableViewEvents();
            StopListenToSpatialViewEvents();

            this._currentState?.Deactivate(true);
            this._currentState = null;
        }

        public void Show(ModeType p_mode)
        {
            this.gameObject.SetActive(true);

            Activate(p_mode);
        }

        public void Hide(Action p_callbackFinish = null)
        {
            Deactivate();

            this.gameObject.SetActive(false);

            // The callback runs synchronously after the page has been disabled.
            if (p_callbackFinish != null)
            {
                p_callbackFinish();
            }
        }

        private void LoadData(ModeType p_mode, Action<List<UserPerformanceVO>> p_callbackFinish = null)
        {
            // The request uses the logged-in user's email. The callback is passed straight
            // through, so it runs whenever the backend finishes.
            BeltatoBackend.instance.UserManager.GetListUserPerformance(BeltatoBackend.instance.UserManager.User.email, p_mode, p_callbackFinish);
        }

        /// <summary>
        /// The old state is always deactivated first, with the same immediate flag the new state
        /// uses. Requesting the current state again therefore deactivates it and then reactivates
        /// it. DISABLED leaves no active state.
        /// </summary>
        private void ChangeState(StatsPageStateType p_stateType, bool p_initialize = false)
        {
            this._currentState?.Deactivate(p_initialize);
            this._currentState = null;

            switch (p_stateType)
            {
                case StatsPageStateType.TABLE_VIEW:
                    this._currentState = this._tableView;
                    break;

                case StatsPageStateType.SPATIAL_VIEW:
                    this._currentState = this._spatialView;
                    break;

                case StatsPageStateType.DISABLED:
                    this._currentState = null;
                    break;
            }

            this._currentState?.Activate(p_initialize);
        }

        public void OnUpdate()
        {
            this._currentState?.OnUpdate();
        }

        // LISTENERS
        public void ListenToTableViewEvents()
        {
            // The handler's signature matches the table view's event arguments: the records, the
            // strategy label and the strategy type.
            this._tableView.onButtonSpatialViewClick += ActivateSpatialView;
        }

        public void StopListenToTableViewEvents()
        {
            this._tableView.onButtonSpatialViewClick -= ActivateSpatialView;
        }

        public void ListenToSpatialViewEvents()
        {
            this._spatialView.onButtonTableViewClick += ActivateTableView;
        }

        public void StopListenToSpatialViewEvents()
        {
            this._spatialView.onButtonTableViewClick -= ActivateTableView;
        }
    }
}
