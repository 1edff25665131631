/*
 * Turns a left mouse press followed by a release within half a second into a tap that invokes the
 * subscribed handlers. Subclasses must call OnTap each frame so it sees both the press and the
 * release.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using Albeza;

namespace Beltato
{
	public abstract class AView : MonoBehaviour, IViewEvents
	{
		private Action _onTap;

		private TimerNode _timerCancelTap;

		private bool _canReleaseToTap;

		protected void OnTap()
		{
			if (Input.GetMouseButtonDown(0))
			{
				_canReleaseToTap = true;
				_timerCancelTap?.Cancel();
				_timerCancelTap = Timer.WaitSeconds(0.5f, () =>
				{
					// Unity's null check skips the write if the timer fires after this component
					// was destroyed.
					if (this != null)
					{
						_canReleaseToTap = false;
					}
				});
			}
			else if (Input.GetMouseButtonUp(0) && _canReleaseToTap)
			{
				_canReleaseToTap = false;
				_timerCancelTap?.Cancel();
				_onTap?.Invoke();
			}
		}

		public void SubscribeOnTap(Action p_action)
		{
			// Removing first keeps the same handler from being added twice.
			UnSubscribeOnTap(p_action);
			_onTap += p_action;
		}

		public void UnSubscribeOnTap(Action p_action)
		{
			_onTap -= p_action;
		}

		public void UnSubscribeAllOnTap()
		{
			_timerCancelTap?.Cancel();
			_onTap = null;
		}
	}
}
