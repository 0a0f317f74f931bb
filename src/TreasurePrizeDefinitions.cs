/*
 * Builds a map from prize type to prize definition, for lookup through the static instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class TreasurePrizeDefinitions : MonoBehaviour
{
	public static TreasurePrizeDefinitions instance;

	public TreasurePrize[] _prizeDefinitions;
	public Dictionary<TreasurePrizeType, TreasurePrize> _prizeDict = new Dictionary<TreasurePrizeType, TreasurePrize>();

	public void LoadPrizes()
	{
		instance = this;
		
		foreach (TreasurePrize prize in _prizeDefinitions)
		{
			// The listed definitions go in first. Add throws if two of them share a type.
			_prizeDict.Add(prize._type, prize);
		}

		TreasurePrize[] prizes = GetComponentsInChildren<TreasurePrize>(true);
		foreach (TreasurePrize prize in prizes)
		{
			// Child prizes, inactive ones included, only fill types the list didn't already cover.
			if (!_prizeDict.ContainsKey(prize._type))
			{
				_prizeDict.Add(prize._type, prize);
			}
		}

		FC.Debug.Log("loaded " + _prizeDict.Count + " prizes");
	}
}
