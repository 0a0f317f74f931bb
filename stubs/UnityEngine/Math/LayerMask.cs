// Stands in for Unity's LayerMask.
using System;

namespace UnityEngine
{
	/// <summary>The project's fixed table of layer names.</summary>
	public struct LayerMask
	{
		static readonly string[] _names = new string[32];

		static LayerMask()
		{
			_names[0] = "Default";
			_names[1] = "TransparentFX";
			_names[2] = "Ignore Raycast";
			_names[4] = "Water";
			_names[5] = "UI";
			_names[8] = "Symbols";
			_names[9] = "svUI";
			_names[10] = "Reels";
			_names[11] = "ReelsOverlay";
			_names[12] = "OffScreenSymbols";
			_names[13] = "Treasure";
		}

		/// <summary>The layer's index, or -1 for an unknown name.</summary>
		public static int NameToLayer(string layerName)
		{
			if (layerName == null)
				return -1;
			return Array.IndexOf(_names, layerName);
		}
	}
}
