using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The gift inbox: one row per unclaimed gift of FreeGiftManager, with what it gives. Tapping a row
/// claims its gift: it leaves the inbox, its treasure prize is given, it is marked claimed (reported to the
/// server) and the game is saved. The list follows the manager's updates while the window is open.
/// </summary>
public class GiftBoxWindow : FullScreenWindow
{
	public static GiftBoxWindow instance;

	public UnityEngine.UI.Button _giftRowPrefab;
	public Transform _rowsRoot;
	public GameObject _noGiftsText;

	private List<GameObject> _rows = new List<GameObject>();

	public override void Awake()
	{
		instance = this;
		base.Awake();
	}

	public override void Start()
	{
		base.Start();

		FreeGiftManager.instance._onFreeGiftsListUpdated += BuildList;
		FreeGiftManager.instance._onFreeGiftRemoved += OnGiftRemoved;
		BuildList();

		DoneLoading();
	}

	void OnDestroy()
	{
		if (FreeGiftManager.instance != null)
		{
			FreeGiftManager.instance._onFreeGiftsListUpdated -= BuildList;
			FreeGiftManager.instance._onFreeGiftRemoved -= OnGiftRemoved;
		}
	}

	private void OnGiftRemoved(string giftGuid)
	{
		BuildList();
	}

	private void BuildList()
	{
		for (int i = 0; i < _rows.Count; i++)
		{
			Destroy(_rows[i]);
		}
		_rows.Clear();

		foreach (FreeGifts gift in FreeGiftManager.instance._freeGifts.Values)
		{
			if (!gift.claimed)
			{
				AddRow(gift);
			}
		}

		_noGiftsText.SetActive(_rows.Count == 0);
	}

	private void AddRow(FreeGifts gift)
	{
		Transform row = Utils.InstantiateAsChild(_giftRowPrefab.transform, _rowsRoot);
		row.gameObject.SetActive(true);
		_rows.Add(row.gameObject);

		row.GetComponentInChildren<TextBoxProxy>().text = DescribeGift(gift);

		row.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => ClaimGift(gift));
	}

	private static string DescribeGift(FreeGifts gift)
	{
		string prize = string.Format("{0:N0} {1}", gift.quantity, TreasurePrize.GetNameForPrize((TreasurePrizeType)gift.prizeId, gift.quantity));
		string from = string.IsNullOrEmpty(gift.senderFirstName) ? string.Empty : " from " + gift.senderFirstName;
		if (string.IsNullOrEmpty(gift.giftDescription))
		{
			return prize + from;
		}
		return gift.giftDescription + from + ": " + prize;
	}

	/// <summary>
	/// Gives a gift's prize once: a gift already claimed or no longer claimable is left alone.
	/// </summary>
	public void ClaimGift(FreeGifts gift)
	{
		if (!FreeGiftManager.instance.IsGiftClaimable(gift, true))
		{
			return;
		}

		FC.Debug.Log("GiftBoxWindow.ClaimGift: " + gift);
		FreeGiftManager.instance.ClaimFreeGift(gift);
		// Given as a treasure prize, so the balances on screen follow (coin spew, stars, keys).
		TreasurePrize prize = TreasurePrizeDefinitions.instance._prizeDict[(TreasurePrizeType)gift.prizeId];
		prize._quantity = gift.quantity;
		prize.GivePrize(null, SyncType.ModelView);
		gift.ClaimGiftComplete(true);
		DataPersister.instance.SaveData(true);

		BuildList();
	}
}
