/*
 * Replaces special reel symbols with weighted random picks, one pick per source symbol shared by
 * the whole board. InitData parses the text asset into one shuffle bag per source symbol. Before
 * each final board is generated, GenerateNewMysts draws a new replacement for each source.
 * OnReelSpecialSymbol swaps any symbol the model passes in for its current pick.
 */
using System.Collections.Generic;
using UnityEngine;
using URandom;

public class CustomSymbolReplacement : CustomMechanics
{
	public TextAsset _SymbolReplacementData;

	/// <summary>
	/// Source to current pick; each source starts at None until the first draw.
	/// </summary>
	private Dictionary<SymbolValue, SymbolValue> _overrideSymbols;
	private Dictionary<SymbolValue, ShuffleBagCollection<SymbolValue>> _shuffleBags;

	protected override void Init()
	{
		InitData(_SymbolReplacementData.text);

		_model.OnBeforeFinalBoardGeneration += ModelOnBoardGeneration;
		_model.OnReelSpecialSymbol += OnReelSpecialSymbol;
	}

	public override void Unload()
	{
		_model.OnBeforeFinalBoardGeneration -= ModelOnBoardGeneration;
		_model.OnReelSpecialSymbol -= OnReelSpecialSymbol;
	}

	private void OnReelSpecialSymbol(ref SymbolValue value)
	{
		value = GetReplacement(value);
	}

	// pick new replacements before the board is generated
	private void ModelOnBoardGeneration()
	{
		GenerateNewMysts();
	}

	public void InitData(string data)
	{
		_overrideSymbols = new Dictionary<SymbolValue, SymbolValue>();
		_shuffleBags = new Dictionary<SymbolValue, ShuffleBagCollection<SymbolValue>>();
		// parse tab separated lines: source, replacement, weight
		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);

		for (int i = 0; i < lines.Length; i++)
		{
			// Lines with fewer than three tab-separated fields are skipped; a non-integer weight
			// makes int.Parse throw.
			string[] split = lines[i].Split(HelperMethods.SPLIT_TAB, System.StringSplitOptions.RemoveEmptyEntries);

			if (split.Length < 3)
			{
				continue;
			}

			SymbolValue source = SlotMachineSpinResolverModel.StringToSymbolValue(split[0]);
			SymbolValue replacement = SlotMachineSpinResolverModel.StringToSymbolValue(split[1]);
			int weight = int.Parse(split[2]);

			// Repeated source lines add more weighted options to the same bag.
			if (!_shuffleBags.ContainsKey(source))
			{
				_shuffleBags.Add(source, new ShuffleBagCollection<SymbolValue>(Brain.instance._rnd._rand));
				_overrideSymbols.Add(source, SymbolValue.None);
			}

			_shuffleBags[source].Add(replacement, weight);
		}
	}

	public void GenerateNewMysts()
	{
		foreach (KeyValuePair<SymbolValue, ShuffleBagCollection<SymbolValue>> kvp in _shuffleBags)
		{
			SymbolValue ret = kvp.Value.Next();
			_overrideSymbols[kvp.Key] = ret;
		}

		// Second pass follows one level of chaining: if A drew B and B is itself a source that
		// drew C, A becomes C.
		foreach (KeyValuePair<SymbolValue, ShuffleBagCollection<SymbolValue>> kvp in _shuffleBags)
		{
			if (_overrideSymbols.ContainsKey(_overrideSymbols[kvp.Key]))
			{
				_overrideSymbols[kvp.Key] = _overrideSymbols[_overrideSymbols[kvp.Key]];
			}
		}
	}

	private SymbolValue GetReplacement(SymbolValue old)
	{
		if (_overrideSymbols.ContainsKey(old))
		{
			return _overrideSymbols[old];
		}
		// Unknown symbols are logged and kept unchanged.
		FC.Debug.LogError("CustomSymbolReplacement.GetReplacement: No Replacement found for " + old);
		return old;
	}
}
