/*
 * Prompt for the bonus chest. When the daily gift is ready it opens the daily bonus window;
 * otherwise it claims the hourly bonus directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PromptBonusChestWindow : FullScreenWindow
{
	public Transform _coinSpew;
	
	public override void Start()
	{
		base.Start();
		
		DoneLoading();
	}
	
	public void CheckClose()
	{
        if (this == null || gameObject == null) { return; }
		StartCoroutine(CheckAutoClose());
	}
	
	public IEnumerator CheckAutoClose()
	{
		// Waits frame by frame until Bonus stops collecting, then closes unless the window was
		// destroyed meanwhile.
		while( Bonus.instance._CollectingBonus )
		{
			yield return null;
		}
		
       if (this == null || gameObject == null)
        {
            yield break;
        }
        CloseButtonOnClick();
	}
	
	public void GoToLobbyClicked()
	{
		CloseButtonOnClick();
		UiManager.instance.ShowLobby();
	}
	
	public void CollectGift()
	{
		if( DailyGiftController.instance._IsGiftReady )
		{
			// daily and hourly bonus
            UiManager.instance.ShowDailyBonusWindow();
		}
		else 
		{
			// hourly bonus only
			Bonus.instance.GetBonus(_coinSpew, CoinSpewType.Normal, CheckClose);
		}

		CloseButtonOnClick();
	}
}
