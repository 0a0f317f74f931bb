/*
 * Plays fly-in wild animations when CustomRandomSymbols has changed symbols on a spin. When the
 * reels stop and the mechanic has triggered, it places the wild animation entry over the middle of
 * reel 2. It then flies one wild to each changed cell from a left or right spawn point, with
 * staggered delays, and sets the machine's processing delay so wins wait for them. Every wild it
 * spawns is kept in _instances and destroyed at the next spin start or when this component is
 * destroyed; landing effects are not tracked.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class CustomSymbolStopAnimation : MonoBehaviour
{
	[System.Serializable]
	public class AnimationEntry
	{
		public SymbolValue _symbolValue;
		public Transform _animation;
	}

	/// <summary>
	/// Only entries for Hi_Wild are used, in OnReelsStopped.
	/// </summary>
	public List<AnimationEntry> _animations = new List<AnimationEntry>();

	// Whale specific
	public Transform _wild;
	public FCSoundClip _wildLand;
	public FCSoundClip _whaleAnimSound;
	public Transform _landFx;
	public Transform _leftSpawn;
	public Transform _rightSpawn;

	/// <summary>
	/// Null if the mechanic is absent, and then OnReelsStopped does nothing.
	/// </summary>
	CustomRandomSymbols _mechanics;	// component with changedsymbols
	SlotMachine _slotMachine;
	List<Transform> _instances = new List<Transform>();

	private void Awake()
	{
		_slotMachine = SlotMachine.instance;
		_mechanics = _slotMachine._model.GetCustomMechanics<CustomRandomSymbols>();
		_slotMachine.OnSpinStart += OnSpinStart;
		_slotMachine.OnReelsStopped += OnReelsStopped;
	}

	private void OnDestroy()
	{
		_slotMachine.OnSpinStart -= OnSpinStart;
		_slotMachine.OnReelsStopped -= OnReelsStopped;

		foreach (Transform t in _instances)
		{
			if (t != null)
			{
				Destroy(t.gameObject);
			}
		}
		_instances.Clear();
	}

	private void OnReelsStopped ()
	{
		// WHALE SPECIFIC
		if (_mechanics != null && _mechanics._triggered)
		{
			foreach (AnimationEntry animationEntry in _animations)
			{
				if (animationEntry._symbolValue == SymbolValue.Hi_Wild)
				{
					// Parented to reel 2's symbol at index 1, but placed at the reel's own
					// position with z set to -100.
					Transform parent = _slotMachine._reels[2]._symbolsFromTopToBottom[1].transform;
					Transform wild = Utils.InstantiateAsChild(animationEntry._animation, parent);
					Vector3 middle = _slotMachine._reels[2]._t.position;
					middle.z = -100;
					wild.position = middle;
					_instances.Add(wild);
				}
			}

			AudioPlayer.instance.PlaySoundEffect(_whaleAnimSound, 0f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);

			// count grows reel by reel, then row by row, and each wild gets the next count, so
			// delays grow left to right.
			int count = 0;
			for (int r = 0; r < _slotMachine._model._numReels; r++)
			{
				SlotReelDistance reel = _slotMachine._reels[r];
				for (int i = 0; i < reel._model._numSymbolsVisible; i++)
				{
					CustomRandomSymbols.ChangedSymbol symbol = _mechanics._changedSymbols[r, i];
					if (symbol != null)
					{
						Animate(r, i, count);
						count++;
					}
				}
			}
			// Example: 3 changed cells give 1.5 + 2.5 = 4s; the third wild starts at 0.2 + 1.0 =
			// 1.2s and lands 0.3s later.
			_slotMachine._processingDelay = (count * 0.5f) + 2.5f;	// delay first win


			for (int r = 0; r < _slotMachine._model._numReels; r++)
			{
				SlotReelDistance reel = _slotMachine._reels[r];
				for (int i = 0; i < reel._model._numSymbolsVisible; i++)
				{
					// Visible row i maps to index i + 1, the same offset Animate uses.
					SlotReelSymbol symbol = reel._symbolsFromTopToBottom[i+1];

					// only stop expansion animaition on the center reel
					if (r == 2 && _mechanics != null && _mechanics._triggered)
					{
						// Reel 2's symbols are hidden and stop animating, leaving only the wild
						// animation placed there.
						symbol._playSymbolAnimations = false;
						symbol.HideSymbol(0);
					}

					CustomRandomSymbols.ChangedSymbol changedSymbol = _mechanics._changedSymbols[r, i];
					if (changedSymbol != null)
					{
						// Changed cells are flagged on the symbol itself.
						symbol._wasModifiedDuringExpanding = true;
					}
				}
			}
		}
	} // end OnReelsStopped

	private void OnSpinStart()
	{
		foreach (Transform t in _instances)
		{
			if (t != null)
			{
				// Destroyed with a 0.5s delay rather than at once.
				Destroy(t.gameObject, 0.5f);
			}
		}
		_instances.Clear();
	}

	private void Animate(int reelId, int index, int wildNumber = 0)
	{
		SlotReelDistance reel = _slotMachine._reels[reelId];
		Transform parent = _slotMachine._reels[reelId]._symbolsFromTopToBottom[index + 1].transform;
		Transform wild = Utils.InstantiateAsChild(_wild, parent);
		_instances.Add(wild);
		wild.gameObject.SetActive(false);
		// Example: with _numSymbols 5 and index 0, the position entry used is 5 - 0 - 2 = 3.
		Vector3 middle = reel._t.position + _slotMachine._allSymbolPositions[reelId, (reel._model._numSymbols - index) - 2];
		middle.z -= 200;
		// Reels 0 and 1 launch from the left spawn, all others from the right.
		Vector3 start = reelId < 2 ? _leftSpawn.position : _rightSpawn.position;
		start.z = middle.z;
		Vector3[] waypoints = new Vector3[] { start, middle };

		HOTween.To(wild, 0.3f,
			new TweenParms().Prop("position", new Holoville.HOTween.Plugins.PlugVector3Path(waypoints, PathType.Linear))
			.Ease(EaseType.EaseOutCirc)
			.OnStart(() => {
				// Stays hidden through the delay and appears only when the tween starts.
				wild.gameObject.SetActive(true);
			})
			.OnComplete(() =>
			{
				AudioPlayer.instance.PlaySoundEffect(_wildLand, 1.6f, 1f, null, null, 0f, 1f, 0f, null, AudioPlayer.SoundGroup.Important);
				Instantiate(_landFx, wild.position, Quaternion.identity);
			})
			.Delay(0.2f + (wildNumber * 0.5f)));
	}
}
