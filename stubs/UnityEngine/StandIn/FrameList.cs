// Part of the Unity stand-in: what a plug-in moves every frame (the tweens of HOTween and DOTween). The
// list is advanced once a frame, after Update, by the simulated clock, and emptied when the player is
// reset, as a plug-in's hidden driver object would be.
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	public sealed class FrameList<T>
	{
		readonly List<T> _items = new List<T>();
		readonly Action<T, float> _advance;

		public FrameList(Action<T, float> advance)
		{
			_advance = advance;
			Player.AfterUpdate += Advance;
			Player.Resetting += _items.Clear;
		}

		public List<T> Items { get { return _items; } }

		public void Add(T item) { _items.Add(item); }

		public void Remove(T item) { _items.Remove(item); }

		void Advance()
		{
			foreach (T item in _items.ToArray())
			{
				try
				{
					_advance(item, Time.deltaTime);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
