/*
 * Runs one sync across the connection models and reports it through three callbacks. Sync stores
 * its handlers in fields, and StartDataService sends each model a request. The listeners attached
 * once per model at initialization call whichever handlers the latest Sync stored. A failure stops
 * every model and raises onRequestResync once the connection returns.
 */
using System;
using Beltato.Models;

namespace Beltato {
    public class SyncDataService : BaseDataService {
        private Action _onProcessFinished;
        private Action _onProcessFailed;
        private Action<float> _onProcessProgress;
        private int _processesFinished = 0;
        private int _totalSyncProccesses = 0;

        public event Action onRequestResync;

        /// p_callbackProgress is the progress of data refresh
        public void Sync(Action<float> p_callbackProgress, Action p_callbackFinish, Action p_callbackFail) {
            _processesFinished = 0;
            _totalSyncProccesses = 0;        

            // Reported progress is the number of finished processes plus the given fraction,
            // divided by the total: with 4 models and 1 finished, passing 0 gives 0.25.
            _onProcessProgress = (p_currentRefreshProgress) => {
                p_callbackProgress?.Invoke((_processesFinished + p_currentRefreshProgress) / _totalSyncProccesses);
            };

            _onProcessFinished = () => {
                _processesFinished++;
                _onProcessProgress(0);

                if(_processesFinished >= _totalSyncProccesses) {
                    p_callbackFinish?.Invoke();
                }
            };

            _onProcessFailed = () => {
                StopProcesses();
                // Removing the handler before adding it keeps a single subscription, even when
                // failure handling runs again in a later sync.
                DataManager.instance.External.onInternetConnectionSuccess -= OnConnectionSuccess;
                DataManager.instance.External.onInternetConnectionSuccess += OnConnectionSuccess;
                BeltatoBackend.instance.InAppPurchaseManager.CacheLocalValidatedPremiumFeatures(BeltatoBackend.instance.UserManager.User.email, p_callbackFail);
                // Clearing the handler makes any later failure in this sync do nothing until Sync
                // runs again.
                _onProcessFailed = null;
            };

            StartDataService();
        }

        protected override void StartDataService() {
            base.StartDataService();
            ResumeProcesses();
            // This total is set before any request goes out, so a model that completes at once is
            // counted against the right total.
            _totalSyncProccesses = _listOfModels.Count;
            RunSyncProcesses();
        }

        protected override void ListenTableModelEvents(ConnectionModel p_tableModel) {
            p_tableModel.onCompleted += (p_tableTotalPages, p_serverCurrentTime) => {
                _onProcessFinished?.Invoke();
                _totalNumberOfPagesFromLoadedTables += p_tableTotalPages;
            };

            p_tableModel.onFailed += (p_params) => {
                _onProcessFailed?.Invoke();
            };

            p_tableModel.onUpdate += (p_numberOfDownloadedPages) => {
                currentProgress = (p_numberOfDownloadedPages + _totalNumberOfPagesFromLoadedTables) / _totalPages;
            };
        }

        private void RunSyncProcesses() {
            for(int i = 0; i < _listOfModels.Count; i++) {
                _listOfModels[i].DataRequest(null);
            }
        }

        private void OnConnectionSuccess() {
            DataManager.instance.External.onInternetConnectionSuccess -= OnConnectionSuccess;
            onRequestResync?.Invoke();
        }
    }
}
