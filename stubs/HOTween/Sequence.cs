// Stand-in for HOTween's Sequence and SequenceParms: tweens played one after another on one clock,
// looped as a whole (each loop starts them again from their start values).
using System.Collections.Generic;
using Holoville.HOTween.Core;

namespace Holoville.HOTween
{
	public class SequenceParms
	{
		internal int _loops = 1;
		internal TweenCallbackSlot _onStepComplete;

		/// <summary>How many times the sequence plays (-1: for ever).</summary>
		public SequenceParms Loops(int p_loops)
		{
			_loops = p_loops;
			return this;
		}

		/// <summary>Called each time the sequence ends a loop.</summary>
		public SequenceParms OnStepComplete(TweenDelegate.TweenCallback p_function)
		{
			_onStepComplete = TweenCallbackSlot.Of(p_function);
			return this;
		}
	}

	public class Sequence : ABSTweenComponent
	{
		struct Item
		{
			public float start;
			public ABSTweenComponent tween;
		}

		readonly List<Item> _items = new List<Item>();

		/// <summary>An empty sequence, paused until Play.</summary>
		public Sequence(SequenceParms p_parms)
		{
			_loops = p_parms._loops;
			_onStepComplete = p_parms._onStepComplete;
			_paused = true;
			TweenRunner.Add(this);
		}

		/// <summary>Adds the tween after the ones already in; from now on the sequence plays it.</summary>
		public void Append(ABSTweenComponent p_twMember)
		{
			TweenRunner.Remove(p_twMember);
			p_twMember._owner = this;
			_items.Add(new Item { start = _duration, tween = p_twMember });
			_duration += p_twMember.FullDuration;
		}

		internal override void Apply(float loopTime)
		{
			foreach (Item item in _items)
			{
				ABSTweenComponent tween = item.tween;
				if (tween._killed || tween._complete || tween.TargetGone())
					continue;
				// At the loop's end every member finishes, whatever rounding the start times carry.
				float time = loopTime >= _duration ? tween.FullDuration : loopTime - item.start;
				if (time >= 0f)
					tween.GoTo(time);
			}
		}

		internal override void BeginLoop()
		{
			RewindValues();
		}

		internal override void RewindValues()
		{
			// Last to first, so a value two members tween ends at the first one's start.
			for (int i = _items.Count - 1; i >= 0; i--)
				_items[i].tween.Rewind();
		}

		internal override void KillChildren()
		{
			foreach (Item item in _items)
				item.tween.Kill();
		}
	}
}
