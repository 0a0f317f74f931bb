using System;
using UnityEngine;

/// <summary>
/// The XP bar in the top bar: it makes the XP model (ExpManagerModel, Brain._xp), feeds it the
/// tuning (the XP table) and the save, and shows the XP the player has seen arrive so far. XP is
/// added to the model at once; the bar catches up as the stars that carry it land (or at once when
/// the model adds it to the view). When the model has enough XP for the next level, the level-up
/// runs through SpewManager's jackpot mode: the prizes are given, the level goes up, the bar resets.
/// </summary>
public class ExpManager : MonoBehaviour
{
	public static ExpManager instance;

	[NonSerialized] public ExpManagerModel _model;

	/// <summary>Where the XP stars fly to.</summary>
	public Transform _starT;
	/// <summary>Where stars start when no start is given (the spin button, set by the machine UI).</summary>
	public Transform _starSpewOrigin;

	public ProgressBar _progressBar;
	public TextBoxProxy _levelText;

	/// <summary>The XP the bar shows, towards _nextExpAmountView.</summary>
	private double _expAmountView;
	/// <summary>The XP the bar's level needs.</summary>
	[NonSerialized] public double _nextExpAmountView;
	/// <summary>How full the bar is, 0 to 1.</summary>
	[NonSerialized] public float _levelUpPercent;

	private int _levelView;
	private bool _isLevelingUp;
	private PersistedData _loadedData;

	private void Awake()
	{
		instance = this;

		_model = new ExpManagerModel(this);
		Brain.instance._xp = _model;
	}

	private void Start()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(OnGotTuningData);
		DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
	}

	#region Data
	/// <summary>
	/// The XP table comes with the tuning; the save can only be read into the model once the table is
	/// there, since the XP needed for the saved level is looked up in it.
	/// </summary>
	private void OnGotTuningData(TuningData data)
	{
		_model.LoadTuningData(data);
		if (_loadedData != null)
		{
			_model.RestoreFromDataPersister(_loadedData);
			ResetBar(false);
		}
	}

	private void OnDataLoaded(PersistedData data)
	{
		_loadedData = data;
		if (_model._expLevels != null)
		{
			_model.RestoreFromDataPersister(data);
			ResetBar(false);
		}
	}
	#endregion

	#region Level up
	public bool IsLevelingUp()
	{
		return _isLevelingUp;
	}

	public bool WillLevelUp()
	{
		return _model.WillLevelUp();
	}

	/// <summary>
	/// Called by the model when the player has the XP for the next level and may level up now.
	/// </summary>
	public void ActivateJackpot()
	{
		if (_isLevelingUp)
		{
			return;
		}

		FC.Debug.Log("ExpManager.ActivateJackpot: level " + _model._expLevel + " -> " + (_model._expLevel + 1));
		_isLevelingUp = true;
		SpewManager.instance.ActivateJackpotMode(OnJackpotPrizeGiven, OnJackpotStart, null);
	}

	private void OnJackpotStart()
	{
		// the bar shows full while the level-up runs
		SetView(_nextExpAmountView, _nextExpAmountView);
	}

	/// <summary>
	/// The prizes for the level just reached are given (they are picked for the current level), so
	/// the level goes up now.
	/// </summary>
	private void OnJackpotPrizeGiven()
	{
		_model.IncrementLevel();
	}

	/// <summary>
	/// Called by the model after its level went up.
	/// </summary>
	public void IncrementLevel()
	{
		_levelView = _model._expLevel;
		UpdateLevelText();
	}

	/// <summary>
	/// Sets the bar to the model's XP and level, and ends a level-up. isItJackpot is not used: every
	/// caller passes false.
	/// </summary>
	public void ResetBar(bool isItJackpot)
	{
		_isLevelingUp = false;
		_levelView = _model._expLevel;
		UpdateLevelText();
		SetView(_model._expAmount, _model._nextExpAmount);
	}
	#endregion

	#region View
	/// <summary>
	/// XP that has arrived on screen (a star landing, or a spin's XP): the bar moves up, to full at
	/// most until the level-up resets it.
	/// </summary>
	public void AddExperienceToView(double xp)
	{
		SetView(_expAmountView + xp, _nextExpAmountView);
	}

	/// <summary>
	/// Shows XP flying to the bar as stars from fromTarget (or the star origin), carrying
	/// betXp × xpMultiplier, without adding it to the model (the caller already has). stars is the
	/// size of the burst (0 to 1 makes 3 to 8 stars); spread and radius are how high the stars rise
	/// (least and most); the z offsets move the start and the end along their forward axes.
	/// </summary>
	public void AddFakeExperienceWithSpewingStars(double betXp, Transform fromTarget, float stars,
		bool fromBonusXpMsg = false, double xpMultiplier = 1.0, bool noCurve = false,
		float spread = 70f, float radius = 250f, bool fromSpin = false,
		float zOffsetStart = 0f, float zOffsetEnd = 0f)
	{
		Transform from = fromTarget != null ? fromTarget : _starSpewOrigin;
		SpewManager.instance.SpewFakeStars(stars, from, _starT, null, null, null, fromBonusXpMsg,
			betXp * xpMultiplier, noCurve, spread, radius, fromSpin, zOffsetStart, zOffsetEnd);
	}

	private void SetView(double expAmount, double nextExpAmount)
	{
		_nextExpAmountView = nextExpAmount;
		_expAmountView = nextExpAmount > 0.0 ? Math.Min(expAmount, nextExpAmount) : expAmount;
		_levelUpPercent = nextExpAmount > 0.0 ? Mathf.Clamp01((float)(_expAmountView / nextExpAmount)) : 0f;

		if (_progressBar != null)
		{
			_progressBar.SetValue(_levelUpPercent);
		}
	}

	private void UpdateLevelText()
	{
		if (_levelText != null)
		{
			_levelText.text = _levelView.ToString("N0");
		}
	}
	#endregion
}
