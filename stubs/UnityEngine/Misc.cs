// Stand-in for the Unity engine: AnimationCurve (linear between its keys) with Keyframe,
// and MissingReferenceException.
using System;

namespace UnityEngine
{
	public struct Keyframe
	{
		public float time { get; set; }
		public float value { get; set; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		// A curve with no keys (nothing set it, as a scene would) hands the value on unchanged.
		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return time;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					float l_span = keys[i].time - keys[i - 1].time;
					float l_t = l_span > 0f ? (time - keys[i - 1].time) / l_span : 1f;
					return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * l_t;
				}
			return keys[keys.Length - 1].value;
		}
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message)
		{
		}
	}
}
