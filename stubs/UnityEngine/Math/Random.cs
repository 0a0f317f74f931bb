// Stands in for Unity's Random (UnityEngine.Random).
using System;

namespace UnityEngine
{
	/// <summary>Unity's global random source, backed by one System.Random.</summary>
	public static class Random
	{
		static readonly System.Random _rand = new System.Random();

		/// <summary>A float in [0, 1], both ends included.</summary>
		public static float value
		{
			get { return (float)(_rand.Next(0, int.MaxValue) / (double)(int.MaxValue - 1)); }
		}

		/// <summary>An int in [min, max); min when max equals min. If max is below min, one in (max, min].</summary>
		public static int Range(int min, int max)
		{
			if (max > min)
				return min + (int)(_rand.NextInt64((long)max - min));
			if (max < min)
				return max + 1 + (int)(_rand.NextInt64((long)min - max));
			return min;
		}

		/// <summary>A float in [min, max], both ends included.</summary>
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		/// <summary>A point evenly spread over the disc of radius 1.</summary>
		public static Vector2 insideUnitCircle
		{
			get
			{
				double angle = _rand.NextDouble() * 2.0 * Math.PI;
				double radius = Math.Sqrt(_rand.NextDouble());
				return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
			}
		}
	}
}
