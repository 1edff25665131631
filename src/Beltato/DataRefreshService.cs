/*
 * Refreshes a set of table models one after another. It first fetches the composite index for the
 * user's region and gives that index to every table. It can then reset each table's last refresh
 * date to DateTime.MinValue, asks for the total number of pages, and requests table 0. Each
 * finished table adds its pages to a running count and starts the next one, and the last table
 * sets DONE, writes through the EquityDAO and calls the caller's callback. Any failed step sets
 * ERROR and is retried on the shared retry timer.
 */
using Beltato.Models;
using System;
using System.Collections.Generic;
using Albeza;
using Albeza.TimerService;
using UnityEngine;

namespace Beltato
{
	public class DataRefreshService : BaseDataService
	{
		/// <summary>
		/// Holds only the callback from the most recent StartDataService; each start replaces it
		/// rather than adding to it.
		/// </summary>
		private event Action onRefreshDatabaseFinish;
		public event Action<RefreshStateType> onRefreshStateChange;

		private CompositeIndexPerRegionModel _compositeIndexPerRegionModel;
		private TotalPagesRefreshModel _totalPagesRefreshModel;

		public RefreshStateType state { get; private set; }

		/// <summary>
		/// Index in _listOfModels of the table being refreshed now; a failed table is retried at
		/// this same index.
		/// </summary>
		private int _currentProcessIndex = 0;

		private EquityDAO _equityDAO;

		/// <summary>
		/// One timer serves every retry and the delay before table 0; StartDataService and CleanUp
		/// cancel it.
		/// </summary>
		private TimerService _retryTimer;

		public DataRefreshService(EquityDAO p_equityDAO)
		{
			_equityDAO = p_equityDAO;
		}

		public override void AInitialize(List<ConnectionModel> p_listModels)
		{
			_compositeIndexPerRegionModel = new CompositeIndexPerRegionModel();
			_totalPagesRefreshModel = new TotalPagesRefreshModel();

			_retryTimer = new TimerService();

			_compositeIndexPerRegionModel.AInitialize();
			_totalPagesRefreshModel.AInitialize();

			base.AInitialize(p_listModels);
		}

		private void RefreshTable(int p_tableIndex, object[] p_params)
		{
			AlbezaDebug.Log(DebugTagType.DB_REFRESH, "Refreshing Table: " + _listOfModels[p_tableIndex].GetType().Name);
			_listOfModels[p_tableIndex].DataRequest(p_params);
		}

		public void ApplicationQuitHandler()
		{
			for (int i = 0; i < _listOfModels.Count; i++)
			{
				_listOfModels[i].ApplicationQuitHandler();
			}
		}

		/// <summary>
		/// With p_fromTheStart, every table's last refresh date is set to DateTime.MinValue, one
		/// table at a time, before the refresh starts.
		/// </summary>
		public void StartDataService(Action p_callbackSuccess, bool p_fromTheStart = false)
		{
			AlbezaDebug.Log(DebugTagType.DB_REFRESH, "Started RefreshDatabase");

			base.StartDataService();

			// Cancels any retry still pending from an earlier run before the new run begins.
			_retryTimer.CancelTimer();

			onRefreshDatabaseFinish = p_callbackSuccess;

			ChangeState(RefreshStateType.IN_PROGRESS);

			HandleCompositeIndexPerRegion(() =>
			{
				// The tables need the region's index before any of them is requested, which is why
				// this runs only after the composite index request completes.
				UpdateCompositeIndexInTableModelsForRefresh();

				if (p_fromTheStart)
				{
					DateTime dateMin = DateTime.MinValue;

					UpdateTablesLastRefreshDatesTo(dateMin, StartRefreshProcess);
				}
				else
				{
					StartRefreshProcess();
				}
			});
		}

		private void ChangeState(RefreshStateType p_state)
		{
			// State is set before listeners run, so a handler that reads state sees the new value.
			state = p_state;
			onRefreshStateChange?.Invoke(p_state);
		}

		public void ClearRefreshEvents()
		{
			onRefreshDatabaseFinish = null;
			onRefreshStateChange = null;
		}

		private void StartRefreshProcess()
		{
			GetRefreshTotalPagesToDownload(() =>
			{
				// Once the page total arrives, processes are stopped for a 3 delay on the retry
				// timer, then resumed with table 0.
				StopProcesses();
				_retryTimer.StartNewTimer(3f, () =>
				{
					ResumeProcesses();
					RunRefreshProcess(0, null);
				});
			});
		}

		private void GetRefreshTotalPagesToDownload(Action p_callbackFinish)
		{
			// On failure this same request is retried every 10 with the same callback and no
			// limit, going to ERROR and then back to IN_PROGRESS each time.
			_totalPagesRefreshModel.GetRefreshModelTotalPagesToDownload(_compositeIndexPerRegionModel.GetCompositeIndexPerRegion(BeltatoBackend.instance.UserManager.User.region), (p_totalPagesToDownload) =>
			{
				_totalPages = p_totalPagesToDownload;
				p_callbackFinish?.Invoke();

			}, () =>
			{
				ChangeState(RefreshStateType.ERROR);
				_retryTimer.StartNewTimer(10f, () =>
				{
					ChangeState(RefreshStateType.IN_PROGRESS);
					GetRefreshTotalPagesToDownload(p_callbackFinish);
				});
			});
		}

		private void HandleCompositeIndexPerRegion(Action p_callbackFinish)
		{
			AlbezaDebug.Log(DebugTagType.DB_REFRESH, "HandleCompositeIndexPerRegion");

			// Handlers are added on every call, so earlier ones are cleared first; the failure
			// handler sends the request again, and only onCompleted moves on.
			_compositeIndexPerRegionModel.ClearEvents();
			_compositeIndexPerRegionModel.onFailed += (args) =>
			{
				ChangeState(RefreshStateType.ERROR);
				_retryTimer.StartNewTimer(10f, () =>
				{
					ChangeState(RefreshStateType.IN_PROGRESS);
					_compositeIndexPerRegionModel.DataRequest(null);
				});
			};

			_compositeIndexPerRegionModel.onCompleted += (a, b) =>
			{
				p_callbackFinish?.Invoke();
			};

			_compositeIndexPerRegionModel.DataRequest(null);
		}

		private void UpdateTablesLastRefreshDatesTo(DateTime p_dateTime, Action p_finishCallback)
		{
			RecursivelyUpdateTablesLastRefreshDateTo(0, _listOfModels, p_dateTime, p_finishCallback);
		}

		private void RecursivelyUpdateTablesLastRefreshDateTo(int p_currentRefreshModelIndex, List<ConnectionModel> p_listRefreshModel, DateTime p_dateTime, Action p_finishCallback)
		{
			// Each next update starts only from the previous table's callback; with an empty list
			// the finish callback runs at once.
			if (p_currentRefreshModelIndex <= p_listRefreshModel.Count - 1)
			{
				((RefreshModel)p_listRefreshModel[p_currentRefreshModelIndex]).UpdateTableLastRefreshDateTo(p_dateTime, () =>
				{
					RecursivelyUpdateTablesLastRefreshDateTo(p_currentRefreshModelIndex + 1, p_listRefreshModel, p_dateTime, p_finishCallback);
				});
			}
			else
			{
				p_finishCallback?.Invoke();
			}
		}

		public void UpdateCompositeIndexInTableModelsForRefresh()
		{
			AlbezaDebug.Log(DebugTagType.DB_REFRESH, "UpdateCompositeIndexInTableModelsForRefresh");

			string[] indexesRange = _compositeIndexPerRegionModel.GetCompositeIndexPerRegion(BeltatoBackend.instance.UserManager.User.region);
			// Every model must be a RefreshModel, or the cast throws InvalidCastException.
			for (int i = 0; i < _listOfModels.Count; i++)
			{
				((RefreshModel)_listOfModels[i]).SetArrayCompositeIndex(indexesRange);
			}
		}

		protected override void ListenTableModelEvents(ConnectionModel p_model)
		{
			p_model.onCompleted += (p_tableTotalPages, p_serverCurrentTime) =>
			{
				// Pages of finished tables build up here so that progress in the next table starts
				// from them.
				_totalNumberOfPagesFromLoadedTables += p_tableTotalPages;
				RunNextRefreshProcess();
			};

			p_model.onFailed += (p_params) =>
			{
				ChangeState(RefreshStateType.ERROR);
				_retryTimer.StartNewTimer(10f, () =>
				{
					ChangeState(RefreshStateType.IN_PROGRESS);
					// The failed table is requested again with the parameters its failure
					// reported.
					RunRefreshProcess(_currentProcessIndex, p_params);
				});
			};

			// Progress is the pages of finished tables plus this table's pages, over the total: 40
			// done earlier and 10 here, out of 200, gives 50 over 200.
			p_model.onUpdate += (p_numberOfDownloadedPages) =>
			{
				//calculate current progress of refresh
				currentProgress = (p_numberOfDownloadedPages + _totalNumberOfPagesFromLoadedTables) / _totalPages;
			};
		}

		private void RunNextRefreshProcess()
		{
			// With eight models the indices run 0 to 7; when index 7 completes, 7 < 7 is false and
			// the refresh ends.
			if (_currentProcessIndex < _listOfModels.Count - 1)
			{
				RunRefreshProcess(_currentProcessIndex + 1, null);
			}
			else
			{
				RefreshDatabaseFinished();
			}
		}

		private void RunRefreshProcess(int p_processIndex, object[] p_params = null)
		{
			_currentProcessIndex = p_processIndex;
			RefreshTable(_currentProcessIndex, p_params);
		}

		private void RefreshDatabaseFinished()
		{
			AlbezaDebug.Log(DebugTagType.DB_REFRESH, "Refresh Database Finished!");
			// DONE is announced before the DAO insert and before the start callback runs.
			ChangeState(RefreshStateType.DONE);
			_equityDAO.InsertDataOnEarliestLatestDate();
			onRefreshDatabaseFinish?.Invoke();
		}

		/// <summary>
		/// Removes every listener of both events, cancels pending retries and stops processes,
		/// leaving the service idle until StartDataService runs again.
		/// </summary>
		public void CleanUp()
		{
			ClearRefreshEvents();
			_retryTimer.CancelTimer();
			StopProcesses();
		}
	}
}
