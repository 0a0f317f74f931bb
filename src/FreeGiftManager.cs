using System;
using System.Collections.Generic;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// The player's gift inbox. Gifts come from the server's gift list (RemoteSaves.GetFreeGifts): coins
/// or XP sent by admins, friends or progressive wins; tournament results come the same way and are
/// handed to the tournament manager. Gifts made on the client only wait in the save
/// (pendingClientGifts). A claimed gift leaves the inbox, goes into the save's claimed list and is
/// claimed on the server, so it is never offered again.
/// </summary>
public class FreeGiftManager : MonoBehaviour
{
	public static FreeGiftManager instance;

	/// <summary>
	/// True once the inbox has been set up after the game fully loaded; gift checks wait for it.
	/// </summary>
	public static bool Ready
	{
		get { return instance != null && instance._initialized; }
	}

	/// <summary>The gifts waiting in the inbox, by gift guid.</summary>
	public Dictionary<string, FreeGifts> _freeGifts = new Dictionary<string, FreeGifts>();

	/// <summary>
	/// Gift guids whose claim has been sent to the server; RemoteSaves drops each a while after the
	/// server confirmed it. A gift in here is not offered again even if a gift list still has it.
	/// </summary>
	public HashSet<string> _claimedGiftsOnServer = new HashSet<string>();

	public event Action _onFreeGiftsListUpdated;
	public event Action<string> _onFreeGiftRemoved;

	private event Action<Dictionary<string, TournamentUserScore>> _onGotTournamentGifts;

	private bool _initialized;

	private void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Sets up the inbox once the game is fully loaded: the client-only gifts kept in the save come
	/// back, then the server's list is asked for.
	/// </summary>
	public void Init()
	{
		DataPersister.instance.RemoveOnDataLoadedCallback(OnDataLoaded);
		DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);

		PersistedData pd = DataPersister.instance._data;
		foreach (FreeGifts gift in GetPendingClientGifts(pd))
		{
			if (!_freeGifts.ContainsKey(gift.giftGuid))
			{
				_freeGifts.Add(gift.giftGuid, gift);
			}
		}

		_initialized = true;
		FC.Debug.Log("FreeGiftManager.Init: " + _freeGifts.Count + " gifts waiting");

		CheckForGifts(true);
	}

	/// <summary>
	/// Every save (a new one, or one downloaded later) gets the claimed list the claims go into.
	/// </summary>
	private void OnDataLoaded(PersistedData pd)
	{
		if (pd.claimedGifts == null)
		{
			pd.claimedGifts = new List<string>();
		}
	}

	public void AddGotTournamentGiftsCallback(Action<Dictionary<string, TournamentUserScore>> cb)
	{
		_onGotTournamentGifts -= cb;
		_onGotTournamentGifts += cb;
	}

	/// <summary>
	/// Asks the server for the player's gifts; without force, at most every ten minutes.
	/// </summary>
	public void CheckForGifts(bool force)
	{
		RemoteSaves.instance.GetFreeGifts(GotFreeGifts, force);
	}

	/// <summary>
	/// The server's current list: new claimable gifts join the inbox, server gifts it no longer
	/// lists leave it, and tournament results go to the tournament manager.
	/// </summary>
	private void GotFreeGifts(FreeGiftResponse response)
	{
		HashSet<string> onServer = new HashSet<string>();
		if (response.freeGifts != null)
		{
			foreach (FreeGifts gift in response.freeGifts)
			{
				if (gift == null || string.IsNullOrEmpty(gift.giftGuid))
				{
					continue;
				}
				onServer.Add(gift.giftGuid);

				if (gift.isTournament || _freeGifts.ContainsKey(gift.giftGuid) || !IsGiftClaimable(gift, false))
				{
					continue;
				}
				_freeGifts.Add(gift.giftGuid, gift);
			}
		}

		List<string> gone = new List<string>();
		foreach (KeyValuePair<string, FreeGifts> kvp in _freeGifts)
		{
			if (!kvp.Value.isClientOnly && !onServer.Contains(kvp.Key))
			{
				gone.Add(kvp.Key);
			}
		}
		foreach (string giftGuid in gone)
		{
			RemoveGift(giftGuid);
		}

		FC.Debug.Log("FreeGiftManager.GotFreeGifts: " + _freeGifts.Count + " gifts waiting");
		if (_onFreeGiftsListUpdated != null)
		{
			_onFreeGiftsListUpdated();
		}

		Dictionary<string, TournamentUserScore> tournamentResults = response.ParseTournamentUserScore();
		if (tournamentResults != null && tournamentResults.Count > 0 && _onGotTournamentGifts != null)
		{
			_onGotTournamentGifts(tournamentResults);
		}
	}

	/// <summary>
	/// A gift can be claimed when it is the player's own, not claimed already (locally or on the
	/// way to the server). logReason logs why not.
	/// </summary>
	public bool IsGiftClaimable(FreeGifts gift, bool logReason)
	{
		string reason = null;
		if (gift == null)
		{
			reason = "no gift";
		}
		else if (gift.claimed)
		{
			reason = "already claimed";
		}
		else if (!string.IsNullOrEmpty(gift.guid) && gift.guid != DataPersister.instance._data.guid)
		{
			reason = "for another player (" + gift.guid + ")";
		}
		else if (DataPersister.instance._data.claimedGifts != null && DataPersister.instance._data.claimedGifts.Contains(gift.giftGuid))
		{
			reason = "claimed in the save";
		}
		else if (_claimedGiftsOnServer.Contains(gift.giftGuid))
		{
			reason = "claim on the way to the server";
		}

		if (reason != null && logReason)
		{
			FC.Debug.LogWarning("FreeGiftManager: gift not claimable, " + reason + ": " + gift);
		}
		return reason == null;
	}

	/// <summary>
	/// Takes a gift out of the inbox for claiming. The caller pays the prize and then calls the
	/// gift's ClaimGiftComplete, which records the claim.
	/// </summary>
	public void ClaimFreeGift(FreeGifts gift)
	{
		FC.Debug.Log("FreeGiftManager.ClaimFreeGift: " + gift);
		RemoveGift(gift.giftGuid);
	}

	/// <summary>
	/// A tournament gift has been claimed: it leaves the inbox if it was there.
	/// </summary>
	public void ClaimTournamentGift(FreeGifts gift)
	{
		RemoveGift(gift.giftGuid);
	}

	/// <summary>
	/// A client-only gift has been claimed: it leaves the inbox and the save's pending list.
	/// </summary>
	public void RemovePendingClientGift(FreeGifts gift)
	{
		PersistedData pd = DataPersister.instance._data;
		List<FreeGifts> pending = GetPendingClientGifts(pd);
		pending.RemoveAll(g => g.giftGuid == gift.giftGuid);
		pd.pendingClientGifts = pending.Count > 0 ? JsonWriter.Serialize(pending) : null;

		RemoveGift(gift.giftGuid);
	}

	/// <summary>
	/// Tells the server the gift is claimed (with the amount, for progressive wins), and keeps it out
	/// of the inbox until the server has it.
	/// </summary>
	public void ClaimFreeGiftOnServer(string giftGuid, ulong quantity)
	{
		_claimedGiftsOnServer.Add(giftGuid);
		RemoteSaves.instance.ClaimFreeGift(giftGuid, quantity);
	}

	private void RemoveGift(string giftGuid)
	{
		if (giftGuid == null || !_freeGifts.Remove(giftGuid))
		{
			return;
		}

		if (_onFreeGiftRemoved != null)
		{
			_onFreeGiftRemoved(giftGuid);
		}
	}

	private static List<FreeGifts> GetPendingClientGifts(PersistedData pd)
	{
		if (string.IsNullOrEmpty(pd.pendingClientGifts))
		{
			return new List<FreeGifts>();
		}

		List<FreeGifts> pending = HelperMethods.ParseJson<List<FreeGifts>>(pd.pendingClientGifts);
		return pending ?? new List<FreeGifts>();
	}
}
