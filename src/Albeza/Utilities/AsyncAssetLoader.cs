using System;
using UnityEngine;

namespace Albeza.Utilities
{
	public class AsyncAssetLoader<T> : IAsyncAssetLoader<T> where T : UnityEngine.Object
	{
		public T[] loadedResources { get; private set; }

		public AssetLoaderState state { get; private set; }

		private int _waitFrames;

		private readonly IAsyncAssetLoadService _assetLoadService;
		private readonly Albeza.TimerService.ITimerService             _timerService;
		
		private string[] _resourcesLoadPaths;
		private int _loadIndex;
		private Action<T[]> _callbackComplete;
		/// <summary>
		/// Each load request captures this value; bumping it makes pending completions be ignored.
		/// </summary>
		private int _currentAsyncID;

		public AsyncAssetLoader(IAsyncAssetLoadService p_assetLoadService, Albeza.TimerService.ITimerService p_timerService)
		{
			_assetLoadService = p_assetLoadService;
			_timerService = p_timerService;

			state = AssetLoaderState.NOT_STARTED;
		}

		// Set target resource paths to load.
		public void SetAssetPathsToLoad(string[] p_resourcesLoadPaths)
		{
			_resourcesLoadPaths = p_resourcesLoadPaths;
			// Initialize loadedResources.
			loadedResources = new T[_resourcesLoadPaths.Length];
			// Loading starts again from the first path; a finished loader can load again.
			ResetLoadIndex();
			if (state == AssetLoaderState.DONE)
			{
				state = AssetLoaderState.NOT_STARTED;
			}
		}

		// Load target resources one by one.
		public void LoadAssetsAsync(int p_waitFrames = 0, Action<T[]> p_callbackComplete = null)
		{
			// Once DONE, returns the stored results without loading again.
			if (state == AssetLoaderState.DONE)
			{
				// Invoke completion callback and return.
				if (p_callbackComplete != null)
				{
					p_callbackComplete.Invoke(loadedResources);
				}
				return;
			}

			if (_resourcesLoadPaths == null)
			{
				Debug.LogError("No resource paths to load! Use SetResourcePathsToLoad function first!");
				return;
			}

			// Cancel loading process first.
			CancelResourcesLoadInternal();

			// Set frames to wait.
			_waitFrames = p_waitFrames;

			state = AssetLoaderState.IN_PROGRESS;

			int asyncID = _currentAsyncID;
			// Requests only the asset at _loadIndex; the rest are chained from
			// HandleResourceLoadCompleted. The index is kept, so a restart resumes unless
			// ResetLoadIndex is called.
			_assetLoadService.LoadAssetAsync<T>(_resourcesLoadPaths[_loadIndex], (T p_asset) => HandleResourceLoadCompleted(p_asset, asyncID));
			_callbackComplete = p_callbackComplete;
		}

		public void CancelAssetsLoad()
		{
			// Invalidates the ID captured by any pending load so its completion is dropped.
			_currentAsyncID++;
			ResetLoadIndex();
			CancelResourcesLoadInternal();
		}

		// Set next load index to 0.
		public void ResetLoadIndex()
		{
			_loadIndex = 0;
		}

		private void HandleResourceLoadCompleted(T p_asset, int p_asyncID)
		{
			// Discards results that arrive after a cancel or when no load is running.
			if (state != AssetLoaderState.IN_PROGRESS || p_asyncID != _currentAsyncID)
				return;

			loadedResources[_loadIndex] = p_asset;
			_loadIndex++;

			// With 3 paths, completing index 2 makes _loadIndex 3, which ends loading.
			if (_loadIndex <= _resourcesLoadPaths.Length - 1)
			{
				// Load next resource.
				if (_waitFrames > 0)
				{
					// Load next recource with give frames.
					_timerService.StartNewTimer(_waitFrames, HandleLoadNextResources);
				}
				else
				{
					// Load next recource immediately.
					HandleLoadNextResources();
				}
			}
			else
			{
				// All resources loaded. Invoke callback.
				state = AssetLoaderState.DONE;
				// Paths are cleared, but the results stay in loadedResources.
				_resourcesLoadPaths = null;
				if (_callbackComplete != null)
				{
					_callbackComplete.Invoke(loadedResources);
				}
			}
		}

		private void HandleLoadNextResources()
		{
			// Goes back through LoadAssetsAsync, which cancels the timer and marks IN_PROGRESS
			// before requesting the next index.
			LoadAssetsAsync(_waitFrames, _callbackComplete);
		}

		private void CancelResourcesLoadInternal()
		{
			state = AssetLoaderState.NOT_STARTED;
			_timerService.CancelTimer();
		}
	}
}
