using System;
using UnityEngine;

/// <summary>
/// The board mini-game of PeterPan themes. The admin options force its next square or its jackpot game.
/// </summary>
public class PeterPanMiniGame : MiniGameBase
{
	public static PeterPanMiniGame instance;

	/// <summary>Debug: the next move lands on a square of this type.</summary>
	[NonSerialized]
	public BoardGameMoveLocation.BOARD_GAME_MOVE_TYPES _dbgForceType;
	/// <summary>Debug: the next move starts the jackpot game.</summary>
	[NonSerialized]
	public bool _testJackpotGame;

	protected override void Awake()
	{
		base.Awake();
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}
}
