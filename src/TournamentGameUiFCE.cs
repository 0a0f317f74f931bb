using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The tournament strip beside the reels while a machine's tournament is played: the leading
/// players and the player's own row (TournamentSlotUi), the prize pool, the player count and the
/// time left. It sets ending mode in the last minute and ends the tournament when the time runs
/// out; a tap on it opens the ranking screen.
/// </summary>
public class TournamentGameUiFCE : MonoBehaviour, IPointerClickHandler
{
	public static TournamentGameUiFCE instance;

	private const double ENDING_MODE_SECONDS = 60;

	/// <summary>
	/// The strip's container: shown on machines that have a tournament.
	/// </summary>
	public Transform _tournamentParent;
	public Vector3 _tournamentReelsPos;
	public Vector3 _normalReelPos;

	public TournamentSlotUi _slotPrefab;
	public Transform _slotsRoot;
	public int _numSlots = 4;
	public TextBoxProxy _timeText;
	public TextBoxProxy _prizePoolText;
	public TextBoxProxy _playersText;

	private List<TournamentSlotUi> _slots = new List<TournamentSlotUi>();
	private TournamentSlotUi _playerSlot;
	private DateTime _endTime = DateTime.MinValue;
	private bool _endingModeSet;
	private bool _endRequested;

	private void Awake()
	{
		instance = this;
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void Update()
	{
		if (TournamentDataManager._data == null || _endTime == DateTime.MinValue || _endRequested)
		{
			return;
		}

		TimeSpan left = _endTime - DateTime.Now;
		if (left.TotalSeconds <= 0)
		{
			_timeText.text = "00:00";
			_endRequested = true;
			TournamentDataManager.instance.EndTournament(true);
			return;
		}

		_timeText.text = left.TotalHours >= 1 ? string.Format("{0}:{1:D2}:{2:D2}", (int)left.TotalHours, left.Minutes, left.Seconds) : string.Format("{0:D2}:{1:D2}", left.Minutes, left.Seconds);
		if (!_endingModeSet && left.TotalSeconds <= ENDING_MODE_SECONDS)
		{
			_endingModeSet = true;
			TournamentDataManager.instance.SetTournamentEndingMode();
		}
	}

	/// <summary>
	/// With null (the tournament was just joined) the strip starts over from the tournament's own
	/// data; with a response it shows the response's ranks, pool and player count.
	/// </summary>
	public void UpdateUi(LeaderboardResponse response)
	{
		if (response == null)
		{
			Tournament data = TournamentDataManager._data;
			ClearSlots(0);
			_endTime = data.endTime;
			_endingModeSet = false;
			_endRequested = false;
			_prizePoolText.text = data.prizePool.ToString("N0");
			_playersText.text = data.numPlayers.ToString("N0");
			return;
		}

		_prizePoolText.text = response.p.ToString("N0");
		_playersText.text = response.c.ToString("N0");

		List<LeaderboardRank> shown = ChooseRanks(response.r);
		_playerSlot = null;
		for (int i = 0; i < shown.Count; i++)
		{
			if (i == _slots.Count)
			{
				TournamentSlotUi created = Instantiate(_slotPrefab);
				created.transform.SetParent(_slotsRoot, false);
				_slots.Add(created);
			}

			TournamentSlotUi slot = _slots[i];
			slot.SetData(shown[i], i);
			slot.transform.SetSiblingIndex(i);
			slot.transform.localPosition = new Vector3(0f, -i * slot.GetHeight(), -1f);
			if (shown[i].IsCurrentPlayer())
			{
				_playerSlot = slot;
			}
		}
		ClearSlots(shown.Count);
	}

	/// <summary>
	/// The top _numSlots ranks; when the player is below them, the last row is the player's.
	/// </summary>
	private List<LeaderboardRank> ChooseRanks(List<LeaderboardRank> ranks)
	{
		List<LeaderboardRank> sorted = new List<LeaderboardRank>(ranks);
		sorted.Sort((a, b) => a.r.CompareTo(b.r));

		int playerIndex = sorted.FindIndex(rank => rank.IsCurrentPlayer());
		if (sorted.Count <= _numSlots || playerIndex < _numSlots)
		{
			return sorted.GetRange(0, Mathf.Min(_numSlots, sorted.Count));
		}

		List<LeaderboardRank> shown = sorted.GetRange(0, _numSlots - 1);
		shown.Add(sorted[playerIndex]);
		return shown;
	}

	/// <summary>
	/// Removes the rows from index keep on.
	/// </summary>
	private void ClearSlots(int keep)
	{
		for (int i = _slots.Count - 1; i >= keep; i--)
		{
			if (_slots[i] == _playerSlot)
			{
				_playerSlot = null;
			}
			Destroy(_slots[i].gameObject);
			_slots.RemoveAt(i);
		}
	}

	public void UpdatePlayerScore(double score)
	{
		if (_playerSlot != null)
		{
			_playerSlot.SetScore(score);
		}
	}

	/// <summary>
	/// The server's end time, when it is earlier than the one known.
	/// </summary>
	public void UpdateTime(DateTime endTime)
	{
		_endTime = endTime;
	}

	/// <summary>
	/// Where flying tournament points land: the player's row, or the strip while it has none.
	/// </summary>
	public Transform GetPointsHitTransform()
	{
		return _playerSlot != null ? _playerSlot.GetPointsHitTransform() : _slotsRoot;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (TournamentDataManager._data != null)
		{
			TournamentDataManager.instance.ShowRankingScreen();
		}
	}

	/// <summary>
	/// The tournament is over or left: the strip empties and stops counting down.
	/// </summary>
	public static void EndTournament()
	{
		if (instance == null)
		{
			return;
		}
		instance.ClearSlots(0);
		instance._endTime = DateTime.MinValue;
		instance._timeText.text = string.Empty;
	}

	/// <summary>
	/// The address of a social profile picture, square or large.
	/// </summary>
	public static string GetFacebookPicFilename(string fbId, bool large)
	{
		return string.Format("https://graph.social.example/{0}/picture?type={1}", fbId, large ? "large" : "square");
	}
}
