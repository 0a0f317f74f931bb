using UnityEngine;

/// <summary>
/// A square of a board mini-game and what landing on it does.
/// </summary>
public class BoardGameMoveLocation : MonoBehaviour
{
	public enum BOARD_GAME_MOVE_TYPES
	{
		EXTRA_MOVE,
		TREASURE_BONUS,
		COLLECT_CANNON_BALLS,
		FREE_SPINS
	}
}
