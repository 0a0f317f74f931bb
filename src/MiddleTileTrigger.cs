using UnityEngine;

/// <summary>
/// Tracks which tile sits in the centre, which InstantiateTileQueue uses as the origin for its
/// outward search.
/// </summary>
public class MiddleTileTrigger : MonoBehaviour
{
	//on trigger, the tile entering becomes the centered theme of the lobby.
	//the lobby loads the themes around the centered one sequentially

	void OnTriggerEnter2D(Collider2D other)
	{

		UITileNew uiTile = other.GetComponent<UITileNew>();

		if(uiTile != null)
		{
			// Colliders without a UITileNew are ignored.
			UILobby.instance._currentCenteredTheme = uiTile._siblingIndex;
		}

	}
}
