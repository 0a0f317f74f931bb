using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Drives one reel as a cylinder of pooled symbol slots. Init must supply the geometry before Start
/// runs. Start builds the pool, spawns _numSymbols slots and sets the position to 0. Each change to
/// ReelPosition places every spawned slot on the circle. A slot that leaves the angle window
/// returns to the pool and is replaced by a new slot, which alternates between blank and a random
/// test sprite.
/// </summary>
public class Reel3dController : MonoBehaviour
{
		public GameObject _reelSlotPrefab;
		public Transform _reelSlotRoot;

		float _symbolDistance;
		float _radius;
		float _zOffset;
		int _numSymbols;
		int _poolSize;
		int _symbolOffset;
		Sprite _nextSpawn;
		
		List<Reel3dSymbolSlot> _symbolPool;
		List<Reel3dSymbolSlot> _symbolPoolSpawned;

		int _dirMod;

		float _reelPosition;
		public float ReelPosition
		{
				get
				{
						return _reelPosition;
				}
				private set
				{
						// Moving toward lower positions sets _dirMod to 1, which is the case for a
						// positive MoveBySymbols distance.
						_dirMod = value - _reelPosition < 0 ? 1 : -1;
						_reelPosition = value;
						UpdateReelPosition ();
				}
		}

		public Sprite[] _testSprite;
		/// <summary>
		/// Static, so it is shared by all reels; each Start flips it, giving neighbouring reels
		/// opposite blank phases.
		/// </summary>
		static bool temp = false;
		bool _blank = false;

		void SetRandomSprite()
		{
				_blank = !_blank;
				// A null sprite produces an inactive slot, which leaves a gap on the reel.
				SetNextSprite (_blank ? null : _testSprite [Random.Range (0, _testSprite.Length)]);
		}

		void Start ()
		{
				_symbolPool = new List<Reel3dSymbolSlot> ();
				_symbolPoolSpawned = new List<Reel3dSymbolSlot> ();
				_dirMod = 1;

				SetupPool ();

				for (int i = 0; i < _numSymbols; i++)
				{
						SetRandomSprite();
						SpawnSlot (GetNextSprite());
				}

				//start at first position
				ReelPosition = 0f;
				_blank = temp;
				temp = !temp;
		}

		public void Init (float slotDistance, float radius, float zOffset, int numSlots, int slotOffset, int poolSize)
		{
				_symbolDistance = slotDistance;
				_radius = radius;
				_zOffset = zOffset;
				_numSymbols = numSlots;
				_symbolOffset = slotOffset;
				_poolSize = poolSize;
		}


		//Pool
		void SetupPool ()
		{
				for (int i = 0; i < _poolSize; i++)
				{
						AddSlotToPool ();
				}
		}

		void AddSlotToPool ()
		{
				var slot = Instantiate (_reelSlotPrefab).GetComponent<Reel3dSymbolSlot> ();
				slot.Init ();
				slot.transform.SetParent (_reelSlotRoot, false);
				slot.gameObject.SetActive (false);
				_symbolPool.Add (slot);
		}

		void SpawnSlot (Sprite sprite)
		{
				if (_symbolPool.Count == 0)
				{
						ZENLANIX.Debug.Log ("Reel3dController: extending symbol pool size");
						AddSlotToPool ();
				}

				var s = _symbolPool [0];
				_symbolPool.RemoveAt (0);
				s.gameObject.SetActive (sprite != null);
				// When moving forward, the new slot is appended after the last one: with offset 1
				// and 3 spawned, its id is 2. Otherwise it enters at the front id, -offset.
				s._id = _dirMod > 0 ? -_symbolOffset + _symbolPoolSpawned.Count : -_symbolOffset;
				s.SetSprite (sprite);
				_symbolPoolSpawned.Add (s);
		}

		void DespawnSlot (Reel3dSymbolSlot slot)
		{
				slot.gameObject.SetActive (false);
				_symbolPool.Add (slot);
				_symbolPoolSpawned.Remove (slot);

				foreach (var s in _symbolPoolSpawned)
				{
						// Shifting every id by _dirMod while adding _symbolDistance*_dirMod to the
						// position keeps pos = position + id*distance unchanged for the remaining
						// slots.
						s._id -= _dirMod;
				}

				_reelPosition += _symbolDistance * _dirMod;
		}

		void UpdateReelPosition ()
		{
				for (int i = 0; i < _symbolPoolSpawned.Count; i++)
				{
						var s = _symbolPoolSpawned [i];
						// Positions are angles in degrees, because SetRotation converts with
						// Deg2Rad, so _symbolDistance is degrees per symbol.
						float pos = ReelPosition + s._id * _symbolDistance;

						if (CheckForDespawn (pos))
						{
								SetRandomSprite();
								DespawnSlot (s);
								SpawnSlot (GetNextSprite());
						}
						else
						{
								s.SetRotation (pos, _radius, _zOffset);
						}
				}
		}

		public void SetNextSprite (Sprite sprite)
		{
				_nextSpawn = sprite;
		}
		Sprite GetNextSprite ()
		{
				return _nextSpawn;
		}

		bool CheckForDespawn (float pos)
		{
				// With offset 1, 5 symbols and 30 degrees per symbol, slots are kept between -30
				// and 120 degrees.
				bool despawn = (pos < -_symbolOffset * _symbolDistance
						|| pos > (-_symbolOffset + _numSymbols) * _symbolDistance);
				return despawn;
		}

		//--------------
		// transition
		//--------------
		public void MoveBySymbols (float distance)
		{
				// Distance is measured in symbols; a positive distance lowers the position.
				ReelPosition -= distance * _symbolDistance;
		}
}
