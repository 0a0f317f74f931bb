/*
 * Builds a scrolling list of ages, highlights the row nearest the scroll position and sends the
 * player on or to a retry screen depending on the chosen age. Start creates one text row per age
 * from the template text and checks for a saved lockout time. OnScroll turns the content's y
 * position into _currentAge, and the up and down buttons snap the content one row and then call
 * OnScroll again. AgeSelected reads _currentAge. Retry allows one second attempt. A second
 * under-age pick stores a UTC unlock time in DataPersister, which Start checks the next time the
 * screen opens.
 */
using UnityEngine;
using System;

public class AgeGateScreen : FullScreenWindow
{	
	public static AgeGateScreen instance;
	
	/// <summary>
	/// The first row, labelled "17 and below", covers this age and every lower one.
	/// </summary>
	private const int MIN_AGE = 17;
	private const int VALID_GAME_AGE = 18;
	/// <summary>
	/// Exclusive upper bound, so the rows run from 17 to 100, which is 84 rows.
	/// </summary>
	private const int MAX_AGE = 101;
	
	public GameObject _ageBase;
	public tk2dTextMesh _ageText;
	public float _ageSpacing;
	
	public tk2dUIScrollableArea _scrollArea;
	public Transform _content;
	public float _lockSpotOffset;

	public GameObject _retryScreen;
	public tk2dTextMesh _verifyAgeText;
	public tk2dTextMesh _retryText;
	public tk2dTextMesh _timerText;
	public CountdownTimer _countdownTimer;
	public GameObject _retryButton;

	private tk2dTextMesh[] _texts;
	private Color _blueColor;
	private int _currentAge;
	private bool _alreadyRetried = false;

	public override void Awake()
	{
		instance = this;
		// Reads the template's colour before Start hides it and clones it, so OnScroll can restore
		// it as the highlight colour.
		_blueColor = _ageText.color;
		
		base.Awake();
	}
	
	public override void Start()
	{
		_texts = new tk2dTextMesh[MAX_AGE-MIN_AGE];
		int j = 0;
		
		_currentAge = MIN_AGE;

		for (int i = MIN_AGE; i < MAX_AGE; i++)
		{
			tk2dTextMesh text2 = GameObject.Instantiate(_ageText) as tk2dTextMesh;
			text2.gameObject.SetActive(true);
			text2.transform.parent = _ageBase.transform;
			text2.transform.localPosition = Vector3.zero;
			// Each row sits one spacing below the last. With a spacing of 40, age 19 (index 2)
			// sits at y = -80.
			text2.transform.Translate(0, -(_ageSpacing * (i-MIN_AGE)), 0);
			if (i == MIN_AGE) text2.text = MIN_AGE+" and below";
			else text2.text = i.ToString();
			text2.Commit();
			text2.name = i.ToString();

			_texts[j] = text2;
			j++;
		}
		
		_scrollArea.ContentLength = (87f-1) * _ageSpacing;
		_ageText.gameObject.SetActive(false);
		
		OnScroll();
		
		base.Start();
		DoneLoading();

		// DateTime.MinValue means no lockout is stored. A lockout that has already passed is
		// cleared, so the age list can be used again.
		if (DataPersister.instance._log.canSelectAgeAgainTime != DateTime.MinValue)
		{
			if (DataPersister.instance._log.canSelectAgeAgainTime.ToLocalTime() > DateTime.Now)
			{
				ShowRetryScreenWithTimer();
			}
			else
			{
				DataPersister.instance._log.canSelectAgeAgainTime = DateTime.MinValue;
			}
		}
	}
	
	private void OnScroll()
	{
		// Rounds the scroll offset to the nearest row. With a spacing of 40 and y = 65, (65+20)/40
		// = 2.125 gives index 2, which is age 19. The int cast truncates toward zero, so a small
		// negative y such as -30 still maps to index 0.
		int age2 = (int)((_content.localPosition.y + (_ageSpacing/2)) / _ageSpacing);
		int actualAge = age2 + MIN_AGE;
		
		if (actualAge >= MIN_AGE && actualAge < MAX_AGE)
		{
			_currentAge = actualAge;

			for (int i = 0; i < _texts.Length; i++)
			{
				_texts[i].color = new Color(0.55f, 0.55f, 0.55f, 1);
			}
			
			_texts[age2].color = _blueColor;
		}
	}
	
	private void AgeSelected()
	{
		if (_currentAge >= VALID_GAME_AGE)
		{
			Hide();
			DataPersister.instance._log.seenAgeGateScreen = true;
		}
		else
		{
			_retryScreen.gameObject.SetActive(true);

			// Only the second under-age pick after a Retry starts the four-hour lockout. The first
			// pick only shows the retry screen with its button.
			if (_alreadyRetried && DataPersister.instance._log.canSelectAgeAgainTime == DateTime.MinValue)
			{
				DataPersister.instance._log.canSelectAgeAgainTime = DateTime.UtcNow.AddHours(4.0);
				ShowRetryScreenWithTimer();
			}
		}
	}

	private void ShowRetryScreenWithTimer()
	{
		_retryScreen.gameObject.SetActive(true);
		_verifyAgeText.gameObject.SetActive(false);
		_retryText.gameObject.SetActive(true);
		_timerText.gameObject.SetActive(true);
		// Hides the retry button so the player can't leave the screen while the timer view is up.
		_retryButton.gameObject.SetActive(false);
	}
	
	private void Retry()
	{
		// Only the first call does anything, so the player gets a single retry per session of this
		// screen.
		if (!_alreadyRetried)
		{
			_alreadyRetried = true;
			_retryScreen.gameObject.SetActive(false);
		}
	}

	private void Later()
	{
		Application.Quit();
	}

	private void UpButtonPressed()
	{
		if (_currentAge > MIN_AGE)
		{
			// Snaps to the nearest row, then moves up one row. With a spacing of 40 and y = 85,
			// the nearest row is 2, so y becomes 80 - 40 = 40, which is age 18.
			float back = (int)((_content.localPosition.y + (_ageSpacing/2)) / _ageSpacing);
			back *= _ageSpacing;
			back -= (int)(_ageSpacing);
			_content.localPosition = new Vector3(_content.localPosition.x, back, _content.localPosition.z);
			
			OnScroll();
		}
	}

	private void DownButtonPressed()
	{
		// Stops at the last row, age 100.
		if (_currentAge < MAX_AGE-1)
		{
			float down = (int)((_content.localPosition.y + (_ageSpacing/2)) / _ageSpacing);
			down *= _ageSpacing;
			down += _ageSpacing;
			_content.localPosition = new Vector3(_content.localPosition.x, down, _content.localPosition.z);
			
			OnScroll();
		}
	}
}
