// Stands in for Unity's Bounds.
using System;

namespace UnityEngine
{
	/// <summary>An axis-aligned box from its center and its full size.</summary>
	public struct Bounds
	{
		public Vector3 center;
		public Vector3 size;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public override string ToString()
		{
			return "Center: " + center + ", Extents: " + size * 0.5f;
		}
	}
}
