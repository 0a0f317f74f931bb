// Stand-in for the URandom library's shuffle bag (URandom.ShuffleBagCollection<T>): a weighted draw
// without replacement on a given generator; when every item has been drawn, the bag is full again.
using System.Collections.Generic;
using NPack;

namespace URandom
{
	public class ShuffleBagCollection<T>
	{
		readonly MersenneTwister _rand;
		// Every item as many times as its weight; the first _left entries are still in the bag.
		readonly List<T> _data = new List<T>();
		int _left;

		public ShuffleBagCollection(MersenneTwister rand)
		{
			_rand = rand;
		}

		/// <summary>All the draws the bag holds when full (the sum of the weights).</summary>
		public int Size
		{
			get { return _data.Count; }
		}

		/// <summary>Puts the item in the bag weight times (none for a weight below 1).</summary>
		public void Add(T item, int weight = 1)
		{
			for (int i = 0; i < weight; i++)
			{
				_data.Add(item);
				// A new item is at once among the ones still to draw.
				Swap(_data.Count - 1, _left);
				_left++;
			}
		}

		/// <summary>Draws one item at random from those left, so each comes out as often as its
		/// weight in every round; an empty bag gives default(T).</summary>
		public T Next()
		{
			if (_data.Count == 0)
			{
				return default(T);
			}
			if (_left == 0)
			{
				_left = _data.Count;
			}
			int pick = _rand.Next(_left);
			_left--;
			Swap(pick, _left);
			return _data[_left];
		}

		void Swap(int a, int b)
		{
			T tmp = _data[a];
			_data[a] = _data[b];
			_data[b] = tmp;
		}
	}
}
