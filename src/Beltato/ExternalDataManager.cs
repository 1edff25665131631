/*
 * A Unity singleton that owns the database refresh service and the hint model and tracks internet
 * connection status. AInitialize sets the static instance and builds the refresh service with
 * eight table models, and their list order is the order they are refreshed in. The refresh state
 * and its change event are forwarded straight to that service. Connection status comes from
 * SetIsConnected or from a continuous check that can be started once, and each report raises
 * either the success event or the lost event.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Beltato.Models;
using Beltato.Backend.Connector;

namespace Beltato
{
    public class ExternalDataManager : MonoBehaviour, IDataRefreshService, IConnectionEventsSender
    {
        private static ExternalDataManager _instance;

        public static ExternalDataManager instance
        {
            get
            {
                if (_instance == null)
                {
                    // The instance is built as the scenes build it: DataManager's AInitialize adds
                    // this component to its object and initializes it, which sets the instance.
                    new GameObject(typeof(DataManager).Name, typeof(DataManager)).GetComponent<DataManager>().AInitialize();
                }
                return _instance;
            }
        }

        public EnvironmentManager EnvironmentManager;

        private DataRefreshService _dataRefreshManager;

        private HintModel _hintModel;

        public RefreshStateType state
        {
            get { return _dataRefreshManager.state; }
        }

        public bool IsConnected { get; private set; }

		public event Action onInternetConnectionSuccess;
        public event Action onInternetConnectionLost;
        /// <summary>
        /// Subscriptions go straight onto the refresh service's event, so AInitialize must run
        /// first, and the service's ClearRefreshEvents also drops them.
        /// </summary>
        public event Action<RefreshStateType> onRefreshStateChange
		{
			add
			{
				_dataRefreshManager.onRefreshStateChange += value;
			}
			remove
			{
				_dataRefreshManager.onRefreshStateChange -= value;
			}
		}

		/// <summary>
		/// Set only by StartPoolingForInternetConnection and never reset here, so only the first
		/// call starts a check.
		/// </summary>
		private bool _isCheckingConnectionStatus = false;
       
        public void AInitialize(EquityDAO p_equityDAO)
        {
            // Set first so that the instance getter returns this object from here on.
            _instance = this;
            _dataRefreshManager = new DataRefreshService(p_equityDAO);
            _hintModel = new HintModel();
            EnvironmentManager = new EnvironmentManager();

			_hintModel.AInitialize();
            // CompositeIndexModel is refreshed first and SecurityFilterModel last; when
            // SecurityFilterModel finishes, the refresh ends.
            _dataRefreshManager.AInitialize(new List<ConnectionModel>()
            {
                new CompositeIndexModel(),
                new BalanceSheetModel(),
                new EquityHistoryModel(),
                new IncomeStatementModel(),
                new SecurityIndexModel(),
                new SecurityModel(),
                new XigniteCyrivexlRangeModel(),
                new SecurityFilterModel()
            });
		}
        
        public void StartDataRefreshAsync()
        {
			// Passes no completion callback and resets no dates, so callers learn of completion
			// when onRefreshStateChange reaches DONE.
			_dataRefreshManager.StartDataService(null);

		}

        public void ApplicationQuitHandler()
        {
            _dataRefreshManager.ApplicationQuitHandler();
        }

        public void CancelDatabaseRefresh()
        {
            // Only stops the service's processes; this call changes neither the state nor any
            // event subscription.
            _dataRefreshManager.StopProcesses();
        }

        public void LoadAllHints(string p_region, Action<Dictionary<string, HintVO>> p_callbackFinish = null)
        {
            _hintModel.LoadAllHints(p_region, p_callbackFinish);
        }

        public void SetIsConnected(bool p_isConnected)
        {
            ChangeConnectionStatus(p_isConnected);
        }

        public void StartPoolingForInternetConnection()
        {
            if (_isCheckingConnectionStatus)
            {
                return;
            }

            _isCheckingConnectionStatus = true;

            // Every check result goes through ChangeConnectionStatus with its IsSuccess flag.
            ConnectorManager.External.ConnectionStatus.StartContinuousCheckConnectionStatus
            ((p_source, p_eventArgs) =>
            {
                ChangeConnectionStatus(p_eventArgs.IsSuccess);
            });
        }

        private void ChangeConnectionStatus(bool p_isConnected)
        {
            // The new value is not compared with the old one, so a repeated status raises its
            // event again.
            IsConnected = p_isConnected;
            
            if (IsConnected)
            {
                onInternetConnectionSuccess?.Invoke();
            }
            else
            {
                onInternetConnectionLost?.Invoke();
            }
        }
        
        public void ClearConnectionEvents()
        {
            onInternetConnectionLost = null;
            onInternetConnectionSuccess = null;
		}

        public void CleanUp()
        {
            _dataRefreshManager.CleanUp();
            ClearConnectionEvents();
        }
    }

}
