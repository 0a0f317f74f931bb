// Stand-in for HOTween's PlugVector3Path: a Vector3 property follows a path through the given points,
// in straight segments (at an even speed) or along a smooth curve through them.
using System;
using UnityEngine;

namespace Holoville.HOTween.Plugins
{
	public class PlugVector3Path
	{
		readonly Vector3[] _points;
		readonly PathType _pathType;

		public PlugVector3Path(Vector3[] p_path, PathType p_type)
		{
			_points = p_path;
			_pathType = p_type;
		}

		/// <summary>The point a fraction t (0..1) of the way along the path.</summary>
		internal Vector3 GetPoint(float t)
		{
			t = Math.Max(0f, Math.Min(1f, t));
			int segments = _points.Length - 1;
			if (segments <= 0)
				return _points[0];
			return _pathType == PathType.Linear ? Linear(t) : Curved(t, segments);
		}

		Vector3 Linear(float t)
		{
			float total = 0f;
			for (int i = 0; i < _points.Length - 1; i++)
				total += Vector3.Distance(_points[i], _points[i + 1]);
			float left = t * total;
			for (int i = 0; i < _points.Length - 1; i++)
			{
				float length = Vector3.Distance(_points[i], _points[i + 1]);
				if (left <= length && length > 0f)
					return _points[i] + (_points[i + 1] - _points[i]) * (left / length);
				left -= length;
			}
			return _points[_points.Length - 1];
		}

		/// <summary>A Catmull-Rom curve through the points, one equal share of t per segment.</summary>
		Vector3 Curved(float t, int segments)
		{
			float u = t * segments;
			int i = Math.Min((int)u, segments - 1);
			float s = u - i;
			Vector3 p1 = _points[i];
			Vector3 p2 = _points[i + 1];
			Vector3 p0 = i > 0 ? _points[i - 1] : p1;
			Vector3 p3 = i + 2 < _points.Length ? _points[i + 2] : p2;
			return 0.5f * (2f * p1 + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (s * s) + (3f * p1 - p0 - 3f * p2 + p3) * (s * s * s));
		}
	}
}
