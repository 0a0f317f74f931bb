using UnityEngine;

/// <summary>
/// Plays a landing effect over the theme's fly-by symbols (bonus and scatter by default) as each
/// reel stops.
/// </summary>
public class SymbolLandAnimation : MonoBehaviour
{
	public GameObject _effectPrefab;
	public float _effectLifetime = 1f;

	SlotMachine _slotMachine;

	void Awake()
	{
		_slotMachine = SlotMachine.instance;
		_slotMachine.OnReelStop += OnReelStop;
	}

	void OnDestroy()
	{
		_slotMachine.OnReelStop -= OnReelStop;
	}

	void OnReelStop(int reelId)
	{
		if (_slotMachine._didQuickStop)
		{
			return;
		}
		SlotReelDistance reel = _slotMachine._reels[reelId];
		for (int row = 0; row < reel._model._numSymbolsVisible; row++)
		{
			SymbolValue symbol = _slotMachine.GetFinalBoardSymbolData(reelId, row)._symbolValue;
			if (_slotMachine._themeConfig.IsFlyBySymbol(symbol))
			{
				SlotReelSymbol holder = reel._symbolsFromTopToBottom[row + 1];
				GameObject fx = Instantiate(_effectPrefab) as GameObject;
				fx.transform.SetParent(holder._t, false);
				fx.transform.localPosition = new Vector3(0f, 0f, -1f);
				fx.layer = holder.gameObject.layer;
				Destroy(fx, _effectLifetime);
			}
		}
	}
}
