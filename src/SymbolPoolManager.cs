using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pools the custom symbol art (SymbolAnimation prefabs) of the loaded theme, so reel cells can show
/// and hide it while the reels spin without instantiating it again each time.
/// </summary>
public static class SymbolPoolManager
{
	static GameObject _root;
	static Dictionary<SymbolAnimation, Stack<SymbolAnimation>> _free = new Dictionary<SymbolAnimation, Stack<SymbolAnimation>>();
	static Dictionary<SymbolAnimation, SymbolAnimation> _prefabOf = new Dictionary<SymbolAnimation, SymbolAnimation>();

	/// <summary>
	/// Starts afresh for a theme: the old pools go, and each prefab gets its pool the first time
	/// it is asked for.
	/// </summary>
	public static void CreatePools(SlotMachineThemeConfig themeConfig)
	{
		DestroyPools();
		_root = new GameObject("symbol pools");
		_root.SetActive(false);
		Object.DontDestroyOnLoad(_root);
	}

	/// <summary>
	/// Destroys every pooled instance and every instance still in use.
	/// </summary>
	public static void DestroyPools()
	{
		foreach (SymbolAnimation instance in _prefabOf.Keys)
		{
			if (instance != null)
			{
				Object.Destroy(instance.gameObject);
			}
		}
		_prefabOf.Clear();
		_free.Clear();
		if (_root != null)
		{
			Object.Destroy(_root);
			_root = null;
		}
	}

	/// <summary>
	/// An instance of the prefab, from its pool when one is free.
	/// </summary>
	public static SymbolAnimation Get(SymbolAnimation prefab)
	{
		AddPool(prefab);
		Stack<SymbolAnimation> free = _free[prefab];
		SymbolAnimation instance = free.Count > 0 ? free.Pop() : null;
		if (instance == null)
		{
			instance = Object.Instantiate(prefab);
			instance.name = prefab.name;
			_prefabOf[instance] = prefab;
		}
		instance.gameObject.SetActive(true);
		return instance;
	}

	/// <summary>
	/// Hands an instance back to its pool (an instance from no pool is destroyed).
	/// </summary>
	public static void Release(SymbolAnimation instance)
	{
		SymbolAnimation prefab;
		if (!_prefabOf.TryGetValue(instance, out prefab) || _root == null)
		{
			_prefabOf.Remove(instance);
			Object.Destroy(instance.gameObject);
			return;
		}
		instance._t.SetParent(_root.transform, false);
		instance.gameObject.SetActive(false);
		_free[prefab].Push(instance);
	}

	static void AddPool(SymbolAnimation prefab)
	{
		if (prefab != null && !_free.ContainsKey(prefab))
		{
			_free.Add(prefab, new Stack<SymbolAnimation>());
		}
	}
}
