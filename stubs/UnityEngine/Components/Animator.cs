// Stand-in for UnityEngine.Animator: keeps the state it was told to play (per layer); no animation
// clips run here.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int _fullPathHash;

		public int fullPathHash { get { return _fullPathHash; } }
	}

	public class Animator : Behaviour
	{
		const string BaseLayer = "Base Layer";

		[SerializeField] string m_DefaultState = "";
		[NonSerialized] readonly Dictionary<int, int> _layers = new Dictionary<int, int>();

		/// <summary>The state's hash, from its name (a full path "Layer.State" or a state of the base layer).</summary>
		public static int StringToHash(string name)
		{
			// FNV-1a: the same name always gives the same hash.
			unchecked
			{
				uint h = 2166136261;
				foreach (char c in name)
					h = (h ^ c) * 16777619;
				return (int)h;
			}
		}

		static int FullPathHash(string stateName)
		{
			return StringToHash(stateName.Contains(".") ? stateName : BaseLayer + "." + stateName);
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			Play(FullPathHash(stateName), layer, normalizedTime);
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			_layers[Math.Max(0, layer)] = stateNameHash;
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (!_layers.TryGetValue(layerIndex, out int hash))
				hash = FullPathHash(m_DefaultState);
			return new AnimatorStateInfo { _fullPathHash = hash };
		}
	}
}
