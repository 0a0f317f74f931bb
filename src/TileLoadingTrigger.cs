/*
 * Starts loading art for non-promo lobby tiles whose colliders enter this box, and clears them
 * when they leave. With _addToQueue set, it only flags tiles for UILobby's queue; _onlyLoadTiles
 * skips the clearing on exit, and _active false makes both events do nothing.
 */
using UnityEngine;

[RequireComponent (typeof(BoxCollider2D))]
public class TileLoadingTrigger : MonoBehaviour
{
	public bool _addToQueue;
	public bool _onlyLoadTiles; //only load the tiles, don't load promos or remove anything
	public bool _active = true;

	public void SetWidth(float width)
	{
		BoxCollider2D coll = GetComponent<BoxCollider2D>();

		// Only the width changes; the collider keeps its height.
		coll.size = new Vector2(width, coll.size.y);
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if(!_active){ return; }

		UITileNew uiTile = other.GetComponent<UITileNew>();

		if(uiTile != null && !uiTile._isPromo) 
		{
			if(_addToQueue)
			{
				uiTile._addToQueue = true;
			}
			else if(uiTile._loadingCor == null)
			{
				// Storing the coroutine means a tile that re-enters, or is reached by the lobby
				// queue, is not started again while one is stored.
				uiTile._loadingCor = uiTile.StartCoroutine(uiTile.SetThemeTileArt());
			}
		}
	}

	void OnTriggerExit2D(Collider2D other)
	{
		if(!_active){ return; }

		UITileNew uiTile = other.GetComponent<UITileNew>();

		if(uiTile != null && !uiTile._isPromo && !_onlyLoadTiles)
		{
			uiTile.ClearTile(false);
		}
	}


}
