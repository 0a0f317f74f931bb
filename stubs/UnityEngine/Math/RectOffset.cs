// Stands in for Unity's RectOffset.
using System;

namespace UnityEngine
{
	/// <summary>Padding on the four sides of a rectangle, in whole units.</summary>
	[Serializable]
	public class RectOffset
	{
		public int left;
		public int right;
		public int top;
		public int bottom;

		public RectOffset()
		{
		}

		public override string ToString()
		{
			return string.Format("RectOffset (l:{0} r:{1} t:{2} b:{3})", left, right, top, bottom);
		}
	}
}
