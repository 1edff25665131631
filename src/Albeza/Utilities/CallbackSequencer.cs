/*
 * Runs registered callbacks strictly one after another. Each callback receives a continuation, and
 * the next callback starts only when that continuation is invoked. After the last one, the
 * optional end callback runs.
 */
using System;
using System.Collections.Generic;

namespace Albeza.Utilities
{
	public class CallbackSequencer : ICallbackSequencer
	{
		private List<Action<Action>> _listCallbacks = new List<Action<Action>>();

		private int _index = -1;
		private Action _executionEndCallback;

		public void AddCallback(Action<Action> p_callback)
		{
			_listCallbacks.Add(p_callback);
		}

		public void Execute(bool p_fromStart = true, Action p_executionEndCallback = null)
		{
			if (p_fromStart)
				_index = -1;

			_executionEndCallback = p_executionEndCallback;

			ExecuteInternal();
		}

		private void ExecuteInternal()
		{
			_index++;
			// When finished, the index is parked at Count - 1, so a later Execute(false) runs only
			// callbacks added since.
			if (_index < _listCallbacks.Count && _listCallbacks.Count > 0)
			{
				_listCallbacks[_index].Invoke(ExecuteInternal);
			}
			else
			{
				// execution finished
				_index = _listCallbacks.Count - 1;
				_executionEndCallback?.Invoke();
			}
		}
	}
}
