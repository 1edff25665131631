// Stand-in for the Unity engine: Coroutine and the yield instructions that the code waits on.
// EngineLoop steps the coroutines; a Coroutine also records what it waits for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour _owner;
		internal readonly IEnumerator _routine;
		internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		internal string _methodName;
		internal bool _done;
		internal Coroutine _waitingFor;
		WaitUntil _until;
		float _resumeTime;
		int _resumeFrame;

		internal Coroutine(MonoBehaviour p_owner, IEnumerator p_routine)
		{
			_owner = p_owner;
			_routine = p_routine;
			_stack.Push(p_routine);
		}

		// What the routine yielded: a Coroutine, WaitForSeconds, WaitUntil; anything else waits one frame.
		internal void Wait(object p_yielded)
		{
			_waitingFor = p_yielded as Coroutine;
			_until = p_yielded as WaitUntil;
			_resumeTime = p_yielded is WaitForSeconds l_wait ? Time.time + l_wait._seconds : 0f;
			_resumeFrame = Time.frameCount + 1;
		}

		internal bool Ready()
		{
			if (Time.frameCount < _resumeFrame) return false;
			if (_waitingFor != null) return _waitingFor._done;
			if (_until != null) return _until._predicate();
			return Time.time >= _resumeTime;
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float _seconds;

		public WaitForSeconds(float seconds)
		{
			_seconds = seconds;
		}
	}

	public sealed class WaitUntil
	{
		internal readonly Func<bool> _predicate;

		public WaitUntil(Func<bool> predicate)
		{
			_predicate = predicate;
		}
	}
}
