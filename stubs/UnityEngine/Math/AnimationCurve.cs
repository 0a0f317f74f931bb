// Stands in for Unity's AnimationCurve.
using System;

namespace UnityEngine
{
	/// <summary>
	/// A curve through keyframes, evaluated like Unity: cubic Hermite between neighbouring keys using
	/// their tangents (an infinite tangent holds the left key's value), clamped to the first and last
	/// key outside them. No keys gives 0.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		/// <summary>The keys, sorted by time.</summary>
		[SerializeField]
		Keyframe[] _keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			_keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone();
			Array.Sort(_keys, (p, q) => p.time.CompareTo(q.time));
		}

		public AnimationCurve()
		{
			_keys = new Keyframe[0];
		}

		/// <summary>A straight line from (timeStart, valueStart) to (timeEnd, valueEnd), built as Unity builds it.</summary>
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
				return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(
				new Keyframe(timeStart, valueStart, 0f, tangent),
				new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public float Evaluate(float time)
		{
			Keyframe[] k = _keys;
			if (k.Length == 0)
				return 0f;
			if (time <= k[0].time)
				return k[0].value;
			int last = k.Length - 1;
			if (time >= k[last].time)
				return k[last].value;

			int i = 0;
			while (time >= k[i + 1].time)
				i++;
			Keyframe a = k[i];
			Keyframe b = k[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f)
				return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
				return a.value;

			float t = (time - a.time) / dt;
			float t2 = t * t;
			float t3 = t2 * t;
			float m0 = a.outTangent * dt;
			float m1 = b.inTangent * dt;
			return (2f * t3 - 3f * t2 + 1f) * a.value
				+ (t3 - 2f * t2 + t) * m0
				+ (-2f * t3 + 3f * t2) * b.value
				+ (t3 - t2) * m1;
		}
	}
}
