using System.Collections.Generic;

/// <summary>
/// Repairs applied to a save each time it is loaded.
/// </summary>
public static class FixUser
{
	/// <summary>
	/// Older builds recorded purchased skus with the game id as a prefix (GAME_ID + ".coins1"); the store
	/// now names them without it. The prefix is removed and the counts of skus that become the same
	/// are added together.
	/// </summary>
	public static void RemovePurchasedSkuPrefixes(PersistedData pd)
	{
		if (pd.purchasedSkus == null || pd.purchasedSkus.Count == 0)
		{
			return;
		}

		string prefix = GameConsts.GAME_ID + ".";
		Dictionary<string, int> skus = new Dictionary<string, int>();
		foreach (KeyValuePair<string, int> kv in pd.purchasedSkus)
		{
			string sku = kv.Key.StartsWith(prefix) ? kv.Key.Substring(prefix.Length) : kv.Key;
			int count;
			skus.TryGetValue(sku, out count);
			skus[sku] = count + kv.Value;
		}
		pd.purchasedSkus = skus;
	}

	/// <summary>Free spins left in a machine do not carry over to a new launch.</summary>
	public static void ResetFreeSpins(PersistedData pd)
	{
		SlotMachineModel.ResetFreeSpins(pd);
	}
}
