/*
 * Runs a whack-a-mole bonus round: targets pop up at random, a tap launches a ball, and a ball
 * that reaches a still-visible target pays coins. Setup happens on the first Update. It builds
 * targets from WhackAMoleTargetConfig children, reads the payout table and draws the round's hit
 * limit from the weights config. After the countdown, a target is shown about every 0.4 to 1.0
 * seconds and rolled as hittable or not; clicks on unhittable targets hide them before the ball
 * lands. Reaching the hit limit hides the remaining hittable targets and ends the round.
 */
using UnityEngine;
using System;
using System.Collections.Generic;



public class WhackAMoleGame : MiniGameBase
{
	public static WhackAMoleGame instance;

	public float _ballAnimationTime;
	public Transform _ballStart;
	public TextAsset _configWeights;
	public TextAsset _configPayout;
	/// <summary>
	/// Until this many targets have been shown, _earlyChanceToHit applies instead of _chanceToHit.
	/// </summary>
	public int _numTargetsMustSee;
	/// <summary>
	/// When assigned, this replaces any setup passed to SetGameSetup.
	/// </summary>
	public GameObject _testGameSetup;
	public float _chanceToHit;
	public float _earlyChanceToHit;
	/// <summary>
	/// Show durations in seconds: unhittable targets stay up 2.8 to 6.9 seconds, hittable ones 8.5
	/// to 11.5 seconds.
	/// </summary>
	private float _minShowTimeNoHit = 2.8f;
	private float _maxShowTimeNoHit = 6.9f;
	private float _minShowTimeHit = 8.5f;
	private float _maxShowTimeHit = 11.5f;
	public GameObject _hitParticlesPrefab;
	public CountdownAnimator _countdown;
	public Transform _backgroundRoot;

	private GameObject _ballPrefab;
	private GameObject _targetPrefab;
	private GameObject _gameSetupPrefab;
	
	private List<WhackAMoleTarget> _targets = new List<WhackAMoleTarget>();
	private float _timeBetweenTargetShow = 0.7f;
	private bool _isGameIntitialized;
	private bool _isGameStarted;
	private WhackAMoleTargetConfig[] _targetsConfigs;
	private Dictionary<int, float> _payoutTable = new Dictionary<int, float>();
	private int _numTargetsSeen;
	private int _targetsHit;
	/// <summary>
	/// Running total paid this round, so each hit pays only the rise in the cumulative multiplier.
	/// </summary>
	private int _coinsPayed;
	private float _timeBetweenTargetShowElapsed;
	/// <summary>
	/// Drawn once per round from _configWeights; reaching it ends the round.
	/// </summary>
	private int _numTargetsToHit;
	/// <summary>
	/// Holds the target indices used to pick which target shows next.
	/// </summary>
	private URandom.ShuffleBagCollection<int> _targetsShuffleBag;

	public void SetGameSetup(GameObject setup)
	{
		_gameSetupPrefab = setup;
	}

	protected override void Awake()
	{
		// Skipped outside play mode, so instance is only set at runtime.
		if(!Application.isPlaying)
			return;
		instance = this;

		base.Awake();
	}

	protected override void Start()
	{
		if(!Application.isPlaying)
			return;
		if(_testGameSetup != null) {
			_gameSetupPrefab = _testGameSetup;
		}
		base.Start();
	}

	private void Update()
	{
		// This block runs once, on the first frame. The setup must be instantiated before
		// CreateTargets because the target and ball prefabs come from it.
		if (!_isGameIntitialized) {
			// Initalize game
			_isGameIntitialized = true;
			if (_gameSetupPrefab != null) {
				GameObject gameSetupObject = GameObject.Instantiate(_gameSetupPrefab) as GameObject;
				gameSetupObject.transform.parent = _backgroundRoot;
				gameSetupObject.transform.localPosition = Vector3.zero;
				WhackAMoleSetup gameSetup = gameSetupObject.GetComponent<WhackAMoleSetup>();
				_ballPrefab = gameSetup._ballPrefab;
				_targetPrefab = gameSetup._targetPrefab;
			}
			else {
				ZENLANIX.Debug.LogError("Setup for Whack-A-Mole game not set");
			}

			if(_countdown == null) {
				_countdown = GetComponent<CountdownAnimator>();
			}
			if(_countdown != null) {
				_countdown.OnCountdownComplete += OnCountdownComplete;
			}

			CreateTargets();
			ReadPayoutTable();
			_numTargetsToHit = ReadNumberCanBeHit();

			if(_countdown != null) {
				_countdown.Animate();
			}
		}

		if (_isGameStarted) {
			if (!_endingGame) {
				_timeBetweenTargetShowElapsed += Time.deltaTime;
				if (_timeBetweenTargetShowElapsed >= _timeBetweenTargetShow) {
					if (ShowNextTarget()) {
						// After a show, elapsed restarts at -0.3 to 0.3, so with the 0.7 second
						// interval the next show comes 0.4 to 1.0 seconds later.
						_timeBetweenTargetShowElapsed = UnityEngine.Random.Range(-0.3f, 0.3f);
					}
				}
			}
		}

		// Check if get enough hit
		if (_targetsHit >= _numTargetsToHit) {
			// Targets that are still hittable are locked out: one with a ball in flight hides at
			// once, the others after 0.5 to 2 seconds.
			for (int i = 0; i < _targets.Count; i++) {
				if (_targets[i]._canBeHit) {
					_targets[i]._canBeHit = false;
					if (_targets[i]._ball != null) {
						_targets[i].Hide();
					}
					else {
						_targets[i].Hide(UnityEngine.Random.Range(0.5f, 2.0f));
					}
				}
			}
			StartCoroutine(EndGame(2.5f));
		}
	}

	void FixedUpdate()
	{
	}

	protected override void AfterShow()
	{
	}

	////////////////////////////////////////////////////////////////////////////////////////////////


	private void CreateTargets()
	{
		if(_targetPrefab == null) {
			ZENLANIX.Debug.LogError("Target prefab is null");
			return;
		}

		// One target is spawned per config found under this object; it takes the config's parent
		// and transform as its resting pose.
		_targetsConfigs = GetComponentsInChildren<WhackAMoleTargetConfig>();
		for(int i = 0; i < _targetsConfigs.Length; i++) {
			WhackAMoleTargetConfig config = _targetsConfigs[i];
			GameObject tgo = GameObject.Instantiate(_targetPrefab) as GameObject;
			if(tgo != null) {
				WhackAMoleTarget target = tgo.GetComponent<WhackAMoleTarget>();
				if(target != null) {
					target.transform.parent = config.transform.parent;
					target.transform.position = config.transform.position;
					target.transform.rotation = config.transform.rotation;
					target.transform.localScale = config.transform.localScale;
					target.InitWithConfig(config);
					target.OnClick += TargetOnClick;
					target.OnHide += TargetOnHide;
					_targets.Add(target);
				}
			}
		}

		// Fill shuffle bag
		_targetsShuffleBag = new URandom.ShuffleBagCollection<int>(Brain.instance._secureRnd._rand);
		// The bag holds each target index once.
		for(int i = 0; i < _targets.Count; i++)
			_targetsShuffleBag.Add(i);
	}

	bool ShowNextTarget()
	{
		// Tries at most as many draws as there are targets. If every draw lands on a visible
		// target or one with a ball, nothing is shown this time. The method returns true either
		// way, so the interval timer always resets.
		for(int i = 0; i < _targets.Count; i++) {
			WhackAMoleTarget target = _targets[ _targetsShuffleBag.Next() ];
			if(!target.isVisible && target._ball == null) {
				_numTargetsSeen++;

				// One roll decides hittability. With _numTargetsMustSee 5, the first four targets
				// shown use the early chance and the fifth onward use _chanceToHit.
				float chance = UnityEngine.Random.Range(0.0f, 1.0f);

				if (_numTargetsSeen >= _numTargetsMustSee) {
					target._canBeHit = chance <= _chanceToHit ? true : false;
				}
				else {
					target._canBeHit = chance <= _earlyChanceToHit ? true : false;
				}

				target.Show(TargetShowTime(target._canBeHit));
				break;
			}
		}
		return true;
	}

	private bool TargetCanBeHit(int index)
	{
		if (_endingGame) return false;
		return true;
	}
	
	private float TargetShowTime(bool canBeHit)
	{
		float showTime = canBeHit ? UnityEngine.Random.Range(_minShowTimeHit, _maxShowTimeHit) : UnityEngine.Random.Range(_minShowTimeNoHit, _maxShowTimeNoHit);
		return showTime;
	}
	
	private void OnCountdownComplete(CountdownAnimator sender)
	{
		_isGameStarted = true;
	}
	
	private void TargetOnClick(WhackAMoleTarget target)
	{
		// Clicks on a target that is already hit, or that has a ball on the way, are ignored, so a
		// target has at most one ball at a time.
		if(target.IsHit() || target._ball != null) 
			return;
		if(_ballPrefab == null) {
			ZENLANIX.Debug.LogError("Ball prefab is null");
			return;
		}

		GameObject ballObject = GameObject.Instantiate(_ballPrefab) as GameObject;
		if(ballObject != null) {
			// The ball starts at _ballStart's local position under the same parent.
			ballObject.transform.parent = _ballStart.transform.parent;
			ballObject.transform.localPosition = _ballStart.transform.localPosition;

			WhackAMoleBall ball = ballObject.GetComponent<WhackAMoleBall>();
			if(ball != null) {
				ball.OnArrive += BallOnArrive;
				ball.Animate(target, _ballAnimationTime);
			}
		}

		// Within two hits of the limit, and before enough targets have been shown, a click cannot
		// score. Example: with 5 allowed hits and 3 made, a target clicked while fewer than
		// _numTargetsMustSee have shown turns unhittable.
		if ((_targetsHit >= (_numTargetsToHit - 2)) && (_numTargetsSeen < _numTargetsMustSee)) {
			target._canBeHit = false;
		}

		// Target can not be hit
		if (!target._canBeHit) {
			// Hides the target after 20 to 70 percent of the ball's flight, so the ball arrives at
			// a hidden target and counts as a miss. Example: with a 1 second flight, the target
			// hides 0.2 to 0.7 seconds after the click.
			target.Hide(UnityEngine.Random.Range(_ballAnimationTime * 0.2f, _ballAnimationTime * 0.7f));
		}
	}
	
	private void TargetOnHide(WhackAMoleTarget target)
	{
	}
	
	private void BallOnArrive(WhackAMoleBall ball)
	{
		// Test if target is visivle
		if(ball.target.isVisible) {
			OnTargetHit(ball.target, ball);
		}
		else {
			OnTargetMissed(ball.target);
		}
	}
	
	private void OnTargetHit(WhackAMoleTarget target, WhackAMoleBall ball)
	{
		// Prevents paying twice for the same target.
		if(target.IsHit()) {
			return;
		}

		_targetsHit++;
		// Multipliers are cumulative: each hit pays the current multiplier times the last bet,
		// minus what was already paid. With the default table and a 1000 bet, hit 1 pays 100, hit
		// 2 pays 500 - 100 = 400 and hit 3 pays 1000 - 500 = 500. The running total is truncated
		// to whole coins.
		double numCoins = (PayoutMultiplier(_targetsHit) * SlotMachine.instance._model._lastBetAmount) - _coinsPayed;
		_coinsPayed += (int)numCoins;

		AddCoins(numCoins);

		// Hiding with hit set marks the target as hit immediately and plays its hit sprite.
		target.Hide(0, true);

		if(_hitParticlesPrefab != null) {
			// Particles spawn 30 units along z from the ball and are scaled like the target.
			GameObject go = GameObject.Instantiate(_hitParticlesPrefab, ball.transform.position + new Vector3(0, 0, 30f), Quaternion.identity) as GameObject;
			if(go != null)
			{
				go.transform.parent = transform;
				go.transform.localScale = target.transform.localScale;
			}
		}
	}
	
	private void OnTargetMissed(WhackAMoleTarget target)
	{
	}

	private void AddCoins(double coins)
	{
		// Credits the coins through _totalCoinsCreditBalance as a Normal giver, not an in-app
		// purchase.
		_totalCoinsCreditBalance.AddCredits(coins, true, false, CreditBalanceModel.Giver.Normal);
	}

	int ReadNumberCanBeHit()
	{
		int numCanBeHit;
		string configText = _configWeights.text;
		// Each line "value count" or "value,count" adds value to the bag count times, so counts
		// act as weights; lines without exactly two fields are skipped. Example: "3,4" and "5,1"
		// make 3 come up four times in five.
		if (configText != null)
		{
			int lineNumber = 0;

			URandom.ShuffleBagCollection<int> shuffleBag = new URandom.ShuffleBagCollection<int>(Brain.instance._secureRnd._rand);

			// Split into lines
			string[] lines = configText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string line in lines)
			{
				// Split into values
				string[] values = line.Split(new[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);
				if (values.Length == 2)
				{
					int value = Int32.Parse(values[0]);
					int count = Int32.Parse(values[1]);
					for (int i = 0; i < count; i++) {
						shuffleBag.Add(value);
					}
				}
				lineNumber++;
			}

			// roll a bunch of times
			for (int j = 0; j < 25; j++) {
				shuffleBag.Next();
			}

			// The value drawn after 25 discarded draws becomes the hit limit; a null config text
			// gives 3.
			numCanBeHit = shuffleBag.Next();
		}
		else {
			numCanBeHit = 3;
		}

		return numCanBeHit;
	}
	
	void ReadPayoutTable()
	{
		string configText = _configPayout.text;
		// Lines are "hitNum payout" or "hitNum,payout", parsed in the invariant culture; later
		// duplicates overwrite earlier ones and malformed lines are skipped.
		if (configText == null) return;

		// Split into lines
		string[] lines = configText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string line in lines) {
			// Split into values
			string[] values = line.Split(new[] { " ", "," }, StringSplitOptions.RemoveEmptyEntries);
			if (values.Length == 2) {
				int hitNum = Int32.Parse(values[0]);
				float payout = float.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture);

				if (_payoutTable.ContainsKey(hitNum)) {
					_payoutTable[hitNum] = payout;
				}
				else {
					_payoutTable.Add(hitNum, payout);
				}
			}
		}
	}
	
	float PayoutMultiplier(int hitNum)
	{
		// Hit counts missing from the table fall back to the built-in multipliers for hits 1 to 8
		// and log an error each time; hits beyond 8 get a multiplier of 0.
		if (_payoutTable.ContainsKey(hitNum)) {
			return _payoutTable[hitNum];
		}
		else {     
			ZENLANIX.Debug.LogError("Payout table not loaded, using default values");
     		switch (hitNum) {
     			case (1):
     				return 0.1f;
     			case (2):
     				return 0.5f;
     			case (3):
     				return 1.0f;
     			case (4):
     				return 2.0f;
     			case (5):
     				return 3.0f;
				case (6):
					return 5.0f;
				case (7):
					return 10.0f;
				case (8):
					return 20.0f;
     			default:
     				return 0.0f;
     		}
		}
	}

	////////////////////////////////////////////////////////////////////////////////////////////////

	private struct ShowTargetQueueEntry
	{
		public int _index;
		public WhackAMoleTarget _target;
		public ShowTargetQueueEntry(int index, WhackAMoleTarget tg)
		{
			_index = index;
			_target = tg;
		}
	}
}
