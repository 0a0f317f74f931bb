using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZENLANIX;
using UnityEngine;

/** Model contains the data and business logic for the slot machine.
 * It holds the state of the machine while it is running (bets, free spins, spin results). */
public class SlotMachineModel
{
	public const int REELS_POOL_SIZE = 5;		// amount of reel models to pre-allocate as a pool
	public const int MIDDLE_REEL_IDX = 2;		// 2 = 0 based index in the middle of 0, 1, 2, 3, 4
	public const int FREE_SPINS = 5;			// amount of free spins
	public const int MINIGAME_PLAYS = 1;		// amount of bonus games
	public const int MAX_TOTAL_SYMBOLS = 30;	// max number of total symbols across all visible reels ( 5 reels * 6 symbols == 30)
	private const bool _betAmountDependsOnLevel = true;
	
	#region Properties
	
	public double[] _betAmounts { get; private set; }
	public List<CustomMechanics> _customMechanics { get; private set; }

	// Shortcuts
	public SlotReelModel.ReelConfigId _reelConfigId { get { return _themeConfig._reelConfigId; } }
	public string _id { get { return _themeConfig==null? null : _themeConfig._id; } }
	
	/** Should we communicate bonus counts? **/
	public void OnBonusGamePlayed(int totalBonusGamesPlayed)
	{
		if(_onBonusGamePlayed != null) _onBonusGamePlayed(totalBonusGamesPlayed);
	}
	
	/** Should we communicate spins? **/
	public void OnSlotMachineSpin(int totalSpins)
	{
		if(_onSlotMachineSpin != null) _onSlotMachineSpin(totalSpins);
	}

	/** Should we communicate regular wins? **/
	public void OnSlotMachineWinRegular(int totalRegularWins)
	{
		if(_onSlotMachineWinRegular != null) _onSlotMachineWinRegular(totalRegularWins);
	}

	/** Should we communicate big wins? **/
	public void OnSlotMachineWinBig(int totalBigWins)
	{
		if(_onSlotMachineWinBig != null) _onSlotMachineWinBig(totalBigWins);
	}

	/** Should we communicate scatter wins? **/
	public void OnSlotMachineWinScatter(int totalScatterWins)
	{
		if(_onSlotMachineWinScatter != null) _onSlotMachineWinScatter(totalScatterWins);
	}

	/** Depending on if we're in free spinning mode, get the appropriate scatter win count threshold. **/
	public int _scatterWinCount
	{
		get
		{
			return _isFreeSpinning ? _themeConfig._scatterWinCountFreeSpins : _themeConfig._scatterWinCount;
		}
	}
	
	#endregion

	#region Methods
	
	public SlotMachineModel(Brain brain, SlotMachine machine)
	{
		_brain = brain;
		_view = machine;
		Init();
	}

	/** Initialize all the model classes **/
	private void Init()
	{
		_brain._slotMachineModel = this;
		
		_spinResolver = new SlotMachineSpinResolverModel(_brain);
		_brain._slotMachineSpinResolverModel = _spinResolver;
		
		_creditBalance = _brain._credits;
		_xp = _brain._xp;
		
		_symbolCollectionManagerModel = _view._symbolCollectionManager._model;
		_symbolCollectionManagerModel._slotMachineModel = this;

		_tdm = _brain._tdm;
		
		DataPersister.instance.AddOnDataLoadedCallback(DataPersisterOnDataLoaded);
		_brain.CreatedSlotMachineModel(this);

		_xp._onLevelIncreased += _xp__onLevelIncreased;
		
		// create enough reels to handle the reel configuration with the most amount of reels
		_reelsPool = new SlotReelModel[REELS_POOL_SIZE];
		for (int i = 0; i < REELS_POOL_SIZE; i++)
		{
			_reelsPool[i] = new SlotReelModel(i, _brain);
		}

		// We no longer associate the reels with a particular config by default because during the roulette wheel animation we can have multiple reel configurations.
		// When we win the free spins or scatters we retain the normal config so we can drop out of the roulette wheel properly.
	}

	private void DataPersisterOnDataLoaded(PersistedData data)
	{
		_data = data;
		_numSpins = data.numSpins;
	}

	#endregion

	#region Game Logic Methods

	/** Cuz we need to view update free spins from mechanics **/
	public void SetFreeSpins(int freeSpins) {
		// Also writes the current summary, so a summary must exist before a mechanic calls this.
		_numFreeSpins = freeSpins;
		_currentSpinResultSummary._freeSpins = freeSpins;
	}

	/** This method checks if the player has enough coins to spin (if needed) or has free spins. */
	public bool CanSpin()
	{
		return _numFreeSpins > 0 || !CheckForOutOfCoins();
	}
	
	/** This method checks if the player has no coins so it can trigger the no coins dialog. */
	public bool CheckForOutOfCoins()
	{
		// Uses the persisted coin count; reading the bet amount here may clamp the bet index as a
		// side effect.
		return _data.numCoins < GetBetAmount();
	}

	public void DisableFreeSpinMode()
	{
		// Free spin mode ends only once no spins remain.
		if (_isFreeSpinning && _numFreeSpins <= 0)
		{
			_isFreeSpinning = false;
		}
	}

	/** This method is called when the player has free spins to take. */
	public bool EnableFreeSpinMode()
	{
		if (_numFreeSpins <= 0 || _isFreeSpinning)
		{
			return false;
		}
		
		_isFreeSpinning = true;
		
		// Only fills the bet when none was recorded; free spins pay on _lastBetAmount, so an
		// existing value must be kept.
		if(_lastBetAmount == 0)	// In case we don't have the last bet amount playing game, store bet amount in case needed later
		{
			_lastBetAmount = GetBetAmount();
		}
		_freeSpinTournamentPoints = 0;
		_freeSpinCnt = 0;
		_freeSpinReTriggers = 0;

		// The spin that triggered free spins is carried into the bonus total and then cleared from
		// the summary so it is not counted twice.
		_freeSpinPayout = _currentSpinResultSummary._totalPayout;
		if (TournamentDataManager.instance.GuamStyleTournamentPoints())
		{
			_freeSpinPayout *= TournamentDataManager.instance.GetTournamentPointsRatioGuam();
		}

		_currentSpinResultSummary._totalPayout = 0;
		return true;
	}

	/** This method substract the credits from the user balance, chainging the amount of coins on the hud. */
	public bool PayCreditsToSpin()
	{
		if(!_isFreeSpinning)
		{
			// The bet is stored before credits are deducted, and payouts, experience and
			// tournament points for this spin all use it. Free spins skip the charge and consume
			// one stored spin.
			_lastBetAmount = GetBetAmount();
			_creditBalance.AddCredits(-_lastBetAmount, true);
			return true;
		}
		else
		{
			--_numFreeSpins;
			++_freeSpinCnt;
		}
		return false;
	}

	/** Adds one to the spin count. */
	public void IncrementSpinCounter()
	{
		_numSpins++;
		OnSlotMachineSpin(_numSpins);
	}

	/** Adds the experience from the bet amount to the experience model. */
	public double AddExperience()
	{
		float starAmount = GetExpStarAmount();
		_lastBetAmountXp = _xp.AddExperienceFromBetAmount(_lastBetAmount, 1);
		_xp._view.AddExperienceToView( _lastBetAmountXp );
		
		return _lastBetAmountXp;
	}

	/** Normalize the bet index on the bet amounts count to get a value between 0 and 1. 
	 * Used for the experience stars **/
	public float GetExpStarAmount()
	{
		// Index over last index gives 0..1; with 5 bet amounts, index 2 gives 0.5. A single amount
		// divides by zero.
		float starAmount = _currentBetAmountIndex / (_betAmounts.Length-1f);
		return starAmount;
	}

	/** Current bet amount cuz we're are going to use this in a lot of places **/
	public double GetBetAmount(bool dropToLowestIfOutOfRange=false)
	{
		// With no bet amounts a fixed 100 is returned so spinning still has a cost.
		if (_betAmounts == null || _betAmounts.Length == 0)
		{
			ZENLANIX.Debug.LogWarning("GetBetAmount: bet amounts are null or empty! returning 100");
			return 100;
		}

		// Out-of-range indexes are clamped and written back, so this getter can change the stored
		// bet index and then saves view data.
		if (_currentBetAmountIndex < 0)
			_currentBetAmountIndex = 0;
		else if (_currentBetAmountIndex >= _betAmounts.Length)
		{
			if (dropToLowestIfOutOfRange)
				_currentBetAmountIndex = 0;
			else
				_currentBetAmountIndex = _betAmounts.Length-1;
		}

		double amount = GetBetAmountForIndex(_currentBetAmountIndex);
		_view.SaveData();

		return amount;
	}
	
	public double GetBetAmountForIndex(int betIndex)
	{
		if (_betAmounts == null || _betAmounts.Length == 0)
		{
			ZENLANIX.Debug.LogWarning("GetBetAmount: bet amounts are null or empty! returning 100");
			return 100;
		}

		double amount = 0;

		if (betIndex < 0)
		{
			betIndex = 0;
			amount = _betAmounts[betIndex];
		}
		else if (betIndex >= _betAmounts.Length)
		{
			betIndex = _betAmounts.Length-1;
			amount = _betAmounts[betIndex];
		}
		else
		{
			amount = _betAmounts[betIndex];
		}

		return amount;
	}
	public int _currentBetAmountIndex {get { return __currentBetAmountIndex; } set { __currentBetAmountIndex = value; }}
	public double _minBetAmount { get { return _betAmounts.Length>0 ? _betAmounts[0] : 100; }}
	public double _maxBetAmount { get { return _betAmounts.Length>0 ? _betAmounts[_betAmounts.Length-1] : 100; }}

	public bool IsMaxBetIndex()
	{
		return _currentBetAmountIndex == _betAmounts.Length-1;								
	}

	/// <summary>
	/// This method sets up the reels for a given slot machine theme config so the algorithm handle the correct reels configuration.
	/// </summary>
	/// <param name="reelConfigId">Reel configuration identifier (e.g. 3x5, 23432, 3x3).</param>
	internal void SetupReelsForConfig(SlotReelModel.ReelConfigId reelConfigId)
	{
		// The lookup uses the reelConfigId argument; a config missing from
		// the dictionary throws.
		var vlist = _symbolsPerReelConfig[reelConfigId];
		
		_numReels = vlist.Length;		// setup required amount of reel models
		// The rest of the reel models in the pool should be ignored and not set up as the model loops over _numReels.
		
		_reels = new SlotReelModel[_numReels];
		for (int i = 0; i < _numReels; i++)
		{
			_reels[i] = _reelsPool[i];
		}

		_spinResolver._numReels = _numReels;
		// The resolver gets the first reel's symbol count only, so uneven layouts like 2,3,4,3,2
		// report 2.
		_spinResolver._numVisibleSymbolsPerReel = vlist[0];
		for(int i=0; i < _numReels; ++i)
		{
			if (i < _numReels)
			{
				int numSymbolsForReel = vlist[i];
				var reel = _reels[i];
			
				reel._numSymbolsVisible = numSymbolsForReel;
				// Two hidden symbols, one above and one below the visible area, are kept per reel:
				// a 3-row reel holds 5.
				reel._numSymbols = reel._numSymbolsVisible + 2;	// two extra for the top and the bottom
			}
		}
	}

	public void _xp__onLevelIncreased(int xpLevel)
	{
		_maxNormalBetIndex = _betAmounts.Length -1;
	} // _xp__onLevelIncreased

	public void LoadSlotMachine()
	{
		CustomMechanicsLoad();
		_view.LoadSlotMachine();

		_xp__onLevelIncreased(_data.xpLevel);
	}

	public void UnloadSlotMachine()
	{
		CustomMechanicsUnload();
		_view.UnloadSlotMachine();
	}

	/// <summary>
	/// This method updates the bet amounts according to the player experience.
	/// </summary>
	public void UpdateBetAmounts(bool nextLevel=false)
	{
		int level = _brain._pd.xpLevel;
		if (nextLevel)
		{
			level++; // Pretend we've leveled up
		}
		var betAmounts = BetAmountManager.GetBetAmountsForLevel (level);
		if(betAmounts != null)
		{
			_betAmounts = betAmounts;
		}
	}
	
	/** Init each new spin (free or normal) **/
	public void InitSpin()
	{
		_symbolCollectionManagerModel._forcedWin = false;			// reset force win
		_readyForLevelUp = false;									// reset ready for level up
		SpinLoggerReset();
	}
	
	public void TryForceWins()
	{
		// A forced win asked for (the admin commands) shapes this spin's board.
		ActivateOverridedForcedWin();
	}
	
	/** Request new symbol collection at the start of every spin so server can try to force symbols for the spin **/
	public void PrepareSpin()
	{
		_symbolCollectionManagerModel.NewSpin();
	}

	/** Lazy load a specific custom mechanic **/
	public T GetCustomMechanics<T>() where T : CustomMechanics
	{
		T mechanics = (T) _customMechanics.Find(m => m is T);
		if(mechanics == null)
		{
			ZENLANIX.Debug.Log("Mechanics not found " + typeof(T));
		}
		return mechanics;
	}
	public CustomMechanics GetCustomMechanics(string name)
	{
		CustomMechanics mechanics = _customMechanics.Find(m => m.GetType().Name == name);
		if(mechanics == null)
		{
			ZENLANIX.Debug.Log("Mechanics not found " + name);
		}
		return mechanics;
	}
	
	/** This method load a determined custom machanics container.
	 * Note that the machanics themselves have their executionOrder so they don't need to be called in a particular order here. */
	public void CustomMechanicsLoad()
	{
		_customMechanics = new List<CustomMechanics>();
		
		//..find/init the array of them
		if (_themeConfig._customMechanicsContainer != null)
		{
			// Instantiate the mechanics container so we can free memory when needed (e.g. **_customMechanics.Clear()**)
			_mechanicsContainer = GameObject.Instantiate(_themeConfig._customMechanicsContainer) as GameObject;
			_mechanicsContainer.transform.parent = _view.transform;

			// loop through and anything that has the CustomMechanics script
			// and add it to our list
			var found = _mechanicsContainer.GetComponentsInChildren<CustomMechanics>();
			foreach (var mech in found)
			{
				_customMechanics.Add(mech);
			}
		}
		
		// sort the array so we have an ordered list of mechanics to use
		// The CustomMechanics.executionOrder property determines the execution order.
		_customMechanics.Sort((s1, s2) =>
		            {
						if (s1.executionOrder > s2.executionOrder)
	         				return 1;
		    			else if (s1.executionOrder < s2.executionOrder)
	        				return -1;
	   					else
	        				return 0;
					});
		
		// The secure random source is locked while mechanics initialise, so their Init and
		// LateInit do not draw from it and change the spin sequence.
		_brain._lockSecureRndUsage = true;
		foreach(var mech in _customMechanics)
		{
			mech.Init(_brain);
			ZENLANIX.Debug.LogFormat("Found custom mechanics: {0} order={1}", mech.GetType(), mech.executionOrder);
		}
		
		// LateInit runs only after every mechanic has had Init, so a mechanic may rely on others
		// being initialised.
		foreach(var mech in _customMechanics)
		{
			mech.LateInit();
		}
		_brain._lockSecureRndUsage = false;
	}
	
	/** UNLOAD - This method unloads a particular custom mechanic */
	internal void CustomMechanicsUnload()
	{
		foreach(var mech in _customMechanics)
		{
			if (mech!=null)
			{
				mech.Unload();
			}
		}
		if (_mechanicsContainer!=null)
			UnityEngine.Object.Destroy(_mechanicsContainer);
	}

	/// <summary>
	/// This method converts the final board symbols (the reels) into a string.
	/// </summary>
	/// <returns>A string representing the final board.</returns>
	private string FinalBoardToString()
	{
		var finalBoard = _symbolCollectionManagerModel._finalBoard;
		if (finalBoard == null)
			return "null";

		// Get the string representing the symbol.
		// Create a string that has the string representing the final board.

		var foo = new StringBuilder();
		int padSize = 12;
		foo.AppendLine("--------------------------------");
		for (int iy=0; iy < finalBoard.GetLength(1); ++iy)
		{
			for (int ix=0; ix < finalBoard.GetLength(0); ++ix)
			{
				var v = finalBoard[ix,iy]._symbolValue.ToString();
				int len = v.Length;
				int padCnt = padSize - len;
				foo.Append(v);
				while(padCnt > 0)
				{
					foo.Append(" ");
					padCnt--;
				}
				foo.Append(" ");
			}
			foo.Append("\n");
		}
		foo.Append("--------------------------------");
		return foo.ToString();
	}

	/// <summary>
	/// This method gets the spin results.
	/// </summary>
	/// <param name="board">The final board where is each reel symbol.</param>
	/// <returns>The paylines that is on the spin results.</returns>
	internal List<PaylineResult> GetSpinResults(SymbolSpriteData[,] board)
	{
		if (_themeConfig._use1024Paylines)
		{
			return _spinResolver.ProcessSpinResultWaysToPay(board);
		}
		return _spinResolver.ProcessSpinResult(board);
	}

	/// <summary>
	/// This method handles the special symbols defined by the rules of the current theme.
	/// </summary>
	/// <param name="value">Special symbol value.</param>
	public void HandleSpecialSymbol(ref SymbolValue value)
	{
		if(OnReelSpecialSymbol != null)
		{
			OnReelSpecialSymbol(ref value);
		}
	}

	/// <summary>
	/// This method is called when the reels must spin (a spin has just begun).
	/// </summary>
	public void GenerateFinalBoard()
	{
		// Reset flags
		PrepareSpin();

		if(OnBeforeFinalBoardGeneration != null)
		{
			OnBeforeFinalBoardGeneration();
		}

		for (int i = 0; i < _reels.Length; i++)
		{
			if (!_themeConfig._useSlotDesignerTuning)
			{
				_symbolCollectionManagerModel.LoadNewSymbolCollectionFromReelsData(_brain._secureRnd, _spinResolver._reels[0], i, true);

				_symbolCollectionManagerModel.LoadNewSymbolCollectionFromReelsData(_brain._rnd, _spinResolver._spinningReels[0], i, false);

				bool fakeTightlyPickRandomSymbolsForVisibleAreaOfReel = true;
				if (fakeTightlyPickRandomSymbolsForVisibleAreaOfReel)
				{
					for (int j = 0; j < _reels[0]._numSymbolsVisible; ++j)
					{
						_symbolCollectionManagerModel.GetRandomSymbolIdForFinalBoard(i);
					}

				}
			}
			else
			{
				_symbolCollectionManagerModel.LoadSymbolCollectionFromSlotDesignerReelData(_brain._secureRnd, _spinResolver._reelsOrder[i], _spinResolver._reelsOrderWeights[i], _spinResolver._reelsOrderFreeSpins[i], _spinResolver._reelsOrderFreeSpinsWeights[i], i, _themeConfig._tallSymbolHeight);
				_symbolCollectionManagerModel.GenerateFinalBoardSymbols(i);
			}
		}
	}

	/// <summary>
	/// This function calculates the spin results.
	/// </summary>
	/// <returns>The spin result summary.</returns>
	/// <param name="results">Paylines results.</param>
	public SpinResultSummary GetSpinResultSummary(List<PaylineResult> results)
	{
		// Note about total payout: This is the amount won by an individual spin, e.g. 142 credits.

		SpinResultSummary summary = new SpinResultSummary();

		// Traverse the payout results, accumulate payout and capture mini-game wins.
		foreach (var result in results)
		{
			if(result._payOut > 0f)
			{
				double amt = result._payOut*_lastBetAmount;
				// Payout is bet times line multiplier, so floating error can leave 149.99999 for a
				// 1.5x line on a 100 bet; when the float is approximately whole it snaps to 150.
				int amtRound = Mathf.RoundToInt((float)amt);	// Snap the payout to the whole amount when it is approximately whole.
				if (Mathf.Approximately((float)amt, amtRound))
				{
					amt = (double)amtRound;
				}
				summary._totalPayout += amt;
			}

			if(result._symbol == SymbolValue.Hi_Scatter)
			{
				if (!result._awardPayoutOnly)
				{
					summary._freeSpinsPaylines.Add(result);
					// Each scatter beyond the threshold adds one spin: with a threshold of 3 and 5
					// scatters, 5 + 2 = 7 free spins. The threshold depends on whether free
					// spinning is active.
					int extraWins = Mathf.Max(result._symbolPositions.Length-_scatterWinCount, 0);
					summary._freeSpins += FREE_SPINS + extraWins;
					_brain._pd.scatterMatches++;
				}
			}

			if(result._symbol == SymbolValue.Hi_Bonus)
			{
				if (!result._awardPayoutOnly)
				{
					summary._minigamePaylines.Add(result);
					summary._minigamePlays++;		// one minigame play per winning bonus line
				}

			}
			else if(result._symbol == SymbolValue.Xp_Star)
			{
				if (!result._awardPayoutOnly)
				{
					summary._bonusXp = result;
				}
			}
		}

		if (TournamentDataManager.instance.IsBettingInTournament())
		{
			if (TournamentDataManager._data.bigWinPoints > 0)
			{
				if (_isFreeSpinning)
				{
					// This is *before* we add any new free spin wins so the formula works.
					summary._totalPayout = summary._totalPayout * TournamentDataManager.instance.GetTournamentPointsRatioGuam();
				}
				else
				{
					// non-bonus game points
					summary._tournamentPoints = TournamentDataManagerModel.GetNormalPointsForBet(_lastBetAmount);
				}
			}
			else
			{
				summary._tournamentPoints = summary._totalPayout * TournamentDataManager.instance.GetTournamentPointRatio();
			}
			summary._tournamentKey = TournamentDataManager._data.key;
		}
		
		return summary;
	}
	
	/// <summary>
	/// Generates and applies the final board. The main method to call to do a spin.
	/// </summary>
	public void GenerateAndApplyFinalBoard()
	{
		_view._prevNumFreeSpins = _numFreeSpins;

		if (!SimulatorRunning())
		{
			LogAction("GenerateAndApplyFinalBoard is called");
			LogActionFormat("Starting xp: ({0}, {1})", _xp._expAmount.ToString(), _xp._expLevel.ToString());
		}

		var experienceAwarded = AddExperience();

		if (!SimulatorRunning())
		{
			LogActionFormat("Updated xp to ({0}, {1})", _xp._expAmount.ToString(), _xp._expLevel.ToString());
			LogActionFormat("Rnd before GenerateFinalBoard :: {0}", _brain._secureRnd.Range(0, 100).ToString());
		}

		GenerateFinalBoard();

		if (!SimulatorRunning())
		{
			LogActionFormat("Rnd after GenerateFinalBoard :: {0}", _brain._secureRnd.Range(0, 100).ToString());
		}

		if(OnSpinReels != null)
		{
			OnSpinReels();
		}

		if (!SimulatorRunning())
		{
			LogAction(FinalBoardToString());
		}

		_currentPaylineResults = GetSpinResults(_symbolCollectionManagerModel._finalBoard);

		if(OnPreProcessSpinResults != null)
		{
			OnPreProcessSpinResults(_currentPaylineResults);
		}

		// The summary is built only from payline results after pre-process handlers run, so those
		// handlers can still change the lines that pay. Experience from the bet is added
		// afterwards because the summary starts with zero experience.
		_currentSpinResultSummary = GetSpinResultSummary(_currentPaylineResults);
		_currentSpinResultSummary._totalXp += experienceAwarded;

		if(OnPostProcessSpinResults != null)
		{
			OnPostProcessSpinResults(_currentPaylineResults, _currentSpinResultSummary);
		}
		
		if (_currentSpinResultSummary != null && _currentSpinResultSummary._bonusXp != null)
		{
			var xp = _currentSpinResultSummary._bonusXp._count * _lastBetAmountXp;
			if (!SimulatorRunning())
			{
				LogActionFormat("_currentSpinResultSummary._bonusXp != null, so adding {0} xp", xp.ToString());
			}

			_xp.AddExperienceRaw(xp, false);
			_currentSpinResultSummary._totalXp += xp;
		}

		HandleBigWin();

		if (!SimulatorRunning())
		{
			LogActionFormat("_currentSpinResultSummary._totalPayout = {0}", _currentSpinResultSummary._totalPayout.ToString());
		}

		if(_currentSpinResultSummary._totalPayout > 0)
		{
			// In the Guam points style, credits are paid only when the spin is not free spinning
			// and did not just award free spins, so winnings inside a bonus round are held in
			// _freeSpinPayout instead.
			if (!TournamentDataManager.instance.GuamStyleTournamentPoints()	// in the Guam tournament style, credits are only awarded outside of a free spin bonus game
				 || !_isFreeSpinning && _currentSpinResultSummary._freeSpins <= 0)
			{
				_creditBalance.AddCredits(_currentSpinResultSummary._totalPayout);
			}

			if(_gotBigWin)
			{
				_brain._pd.bigWins++;
				OnSlotMachineWinBig(_brain._pd.bigWins);
				
				if (TournamentDataManager.instance.GuamStyleTournamentPoints()	// non-bonus game points for Guam '15
					&& !_isFreeSpinning)	// don't award big win points if we are in the Guam tournament style and we are in a free spin bonus game
				{
					_currentSpinResultSummary._tournamentPoints += TournamentDataManagerModel.GetBigWinPointsForBet(_lastBetAmount);
				}
			}
			else
			{
				_brain._pd.wins++;
				OnSlotMachineWinRegular(_brain._pd.wins);
			}
			
			if(_isFreeSpinning)
			{
				_view._lastFreeSpinPayout = _freeSpinPayout;
				_freeSpinPayout += _currentSpinResultSummary._totalPayout;
				_freeSpinXp += _currentSpinResultSummary._totalXp;
				_freeSpinTournamentPoints += _currentSpinResultSummary._tournamentPoints;
			}
		}

		// Points count only while the summary's tournament key stays valid or a progressive
		// tournament is running.
		if(!string.IsNullOrEmpty(_currentSpinResultSummary._tournamentKey) && TournamentDataManager.instance.IsTournamentKeyStillValid(_currentSpinResultSummary._tournamentKey)
			|| TournamentDataManager.instance.ProgressiveTournamentActive())
		{
			if(_currentSpinResultSummary._tournamentPoints > 0)
			{
				// Add big win bonus points.
				TournamentDataManager.instance.AddPointsToModel(_currentSpinResultSummary._tournamentPoints);
			}
			
			// Progressive tournaments only count the bet score for spins at or above their minimum
			// bet.
			if (!TournamentDataManager._data.IsProgressiveTournament()
				|| _lastBetAmount >= TournamentDataManager._data.minBetAmount)	// progressive only counts these spins
			{
				// Add spin bet amount points.
				TournamentDataManager.instance.AddBetScore(_lastBetAmount);
			}
		}

		if(_currentSpinResultSummary._freeSpins > 0)
		{
			// scatterMatches is also incremented per scatter line while the summary is built, so
			// one scatter spin can raise it more than once.
			_brain._pd.scatterMatches++;
			OnSlotMachineWinScatter(_brain._pd.scatterMatches);

			_numFreeSpins += _currentSpinResultSummary._freeSpins;
			_freeSpinReTriggers++;
		}
	}

	private void HandleBigWin()
	{
		_gotBigWin = false;
		var tmp = TournamentDataManager.instance.CheckPointsToCoinsGuam(_currentSpinResultSummary._totalPayout);
		// The payout is first converted by CheckPointsToCoinsGuam and compared to bet times the
		// theme's big win wager: a 100 bet with wager 20 needs 2000.
		if (tmp >= bigWinAmount)
		{
			_gotBigWin = true;
		}
	}

	public double bigWinBonusXpAmount
	{
		get { return _lastBetAmountXp; }
	}
	
	public double bigWinAmount
	{
		get { return _lastBetAmount * _themeConfig._bigWinWager; }
	}

	/// <summary>
	/// This method overrides the next spin result based on the object parameters.
	/// </summary>
	/// <returns><c>true</c>, if forced win override was activated, <c>false</c> otherwise.</returns>
	public bool ActivateOverridedForcedWin()
	{
		// The override applies to a single spin and is cleared even when it was null.
		var res = ActivateOverridedForcedWin(_nextSpinForcedWinOverride);
		_nextSpinForcedWinOverride = null;
		return res;
	}

	public bool ActivateOverridedForcedWin(ForcedWinOverride forcedWinOverride)
	{
		if (forcedWinOverride == null)
		{
			return false;
		}

		_symbolCollectionManagerModel.ForceWin(forcedWinOverride);
		
		return true;
	}
	
	public ForcedWinOverride GetForcedWinForTheme(ForcedWinOverride forcedWin)
	{
		if (_themeConfig._forcedWinOverrides != null)
		{
			for (int i = 0, c = _themeConfig._forcedWinOverrides.Length; i < c; ++i)
			{
				var hint = _themeConfig._forcedWinOverrides[i];
				// The first theme override with the same source type wins.
				if (hint._fromWin == forcedWin._fromWin)
				{
					return hint;
				}
			}
		}

		// Slot themes that are missing a bonus/mini game or scatter don't have them defined in the slot designer UI.
		// Bot doesn't know how to handle this case so we check if the slot machine lacks the bonus or scatter features.
		ForcedWinOverride newForcedWin;
		// Themes without a mini game or scatters turn such forced wins into no win, since they
		// cannot be produced.
		if (forcedWin._fromWin == ForcedWinType.Bonus && !_hasMiniGame)
		{
			newForcedWin = new ForcedWinOverride();
			newForcedWin._fromWin = ForcedWinType.Bonus;
			newForcedWin._toWin = ForcedWinType.None;
			return newForcedWin;
		}
		else if (forcedWin._fromWin == ForcedWinType.Scatter && !_hasScatters)
		{
			newForcedWin = new ForcedWinOverride();
			newForcedWin._fromWin = ForcedWinType.Scatter;
			newForcedWin._toWin = ForcedWinType.None;
			return newForcedWin;
		}

		return forcedWin;
	}

	/// <summary>
	/// Convenience property to indicate if the slot machine has a bonus/mini game.
	/// </summary>
	/// <value><c>true</c> if the slot machine has a bonus/mini game; otherwise, <c>false</c>.</value>
	public bool _hasMiniGame
	{
		get
		{
			var themeConfig = _themeConfig;
			return themeConfig._genericMiniGamePrefab != null;
		}
	}
	
	/// <summary>
	/// Convenience property to indicate if the slot machine has scatters.
	/// </summary>
	/// <value><c>true</c> if the slot machine has scatters; otherwise, <c>false</c>.</value>
	public bool _hasScatters
	{
		get
		{
			var themeConfig = _themeConfig;
			for (int i = 0, c = themeConfig._symbols.Length; i < c; ++i)
			{
				if (themeConfig._symbols[i]._value == SymbolValue.Hi_Scatter)
				{
					return true;
				}
			}
			
			return false;
		}
	}

	/// <summary>
	/// Free spins persist per theme id, so they survive reloads and are kept separately for each
	/// machine.
	/// </summary>
	public int _numFreeSpins
	{
		get
		{
			return GetNumFreeSpins(_brain._pd, _id);
		}
		set
		{
			SetNumFreeSpins(_brain._pd, _id, value);
		}
	}

	private static string NUM_FREE_SPINS_KEY_PREFIX = "num_free_spins_";
	
	private static string NumFreeSpinsKey(string type)
	{
		return NUM_FREE_SPINS_KEY_PREFIX + type;
	}
	
	private static void SetNumFreeSpins(PersistedData pd, string type, int count)
	{
		if (pd.genericKeyValueCollection == null)
		{
			pd.genericKeyValueCollection = new GenericKeyValueCollection();
		}

		var key = NumFreeSpinsKey(type);
		pd.genericKeyValueCollection.Set(key, count);

		// The key is removed once the count reaches zero, so a theme with no free spins leaves no
		// entry.
		if (count == 0)
		{
			pd.genericKeyValueCollection.Remove(key);
		}
	}
	
	private static int GetNumFreeSpins(PersistedData pd, string type)
	{
		int count = 0;

		if (pd.genericKeyValueCollection == null)
		{
			return count;
		}

		pd.genericKeyValueCollection.TryGetInt(NumFreeSpinsKey(type), out count);
		
		return count;
	}
	
	// FreeSpins are stored in PersistentData
	public static void ResetFreeSpins(PersistedData pd)
	{
		if (pd.genericKeyValueCollection == null)
		{
			return;
		}

		// Collect every key starting with NUM_FREE_SPINS_KEY_PREFIX and remove it.
		var keys = new List<string>();
		foreach (var kv in pd.genericKeyValueCollection)
		{
			var key = kv.Key;
			if (key.StartsWith(NUM_FREE_SPINS_KEY_PREFIX))
			{
				keys.Add(key);
			}
		}
			
		// Keys are gathered first and removed afterwards so the collection is not changed while
		// being enumerated.
		keys.Map(key => pd.genericKeyValueCollection.Remove(key));
	}
	
	/// <summary>
	/// This method tests if the simulator is running.
	/// </summary>
	/// <returns><c>true</c>, if the simulator is running, <c>false</c> otherwise.</returns>
	public bool SimulatorRunning()
	{
		return false;
	}
	
	/// <summary>
	/// Logs the action.
	/// </summary>
	/// <param name="msg">Message to log.</param>
	public void LogAction(string msg)
	{
		_spinLogger.AppendLine(msg);
	}

	/// <summary>
	///  Logs the formatted action.
	/// </summary>
	/// <param name="fmt">Format.</param>
	/// <param name="args">Arguments.</param>
	public void LogActionFormat(string fmt, params string[] args)
	{
		_spinLogger.AppendLine(string.Format(fmt, args));
	}

	/// <summary>
	///  Convenience method to log secured random tests.
	/// </summary>
	/// <param name="descr">Descr.</param>
	public void LogSecureRandomTest(string descr)
	{
		var msg = String.Format("{0}: {1}", descr, _brain._secureRnd.Range(0,100).ToString());
		LogAction(msg);
	}

	public void SpinLoggerReset()
	{
		// Clearing length reuses the builder buffer between spins.
		_spinLogger.Length = 0;
	}

	public string SpinLoggerRead()
	{
		return _spinLogger.ToString();
	}

	public void SpinLoggerPrint()
	{
	}

	#endregion

	#region Temp

	public delegate void ReelSpecialSymbol(ref SymbolValue value);
	public event ReelSpecialSymbol OnReelSpecialSymbol;
	public event Action OnSpinReels;
	public event Action OnBeforeFinalBoardGeneration;
	public event Action<List<PaylineResult>> OnPreProcessSpinResults;	// before xp award, free spins, etc
	public event Action<List<PaylineResult>, SpinResultSummary> OnPostProcessSpinResults;
	public event Action<SlotMachineSpinResolverModel.RawSpinResults> OnBeforeDetermineBestResultOnPayline;

	public void InvokeDetermineBestResultOnPayline(SlotMachineSpinResolverModel.RawSpinResults rawSpinResults)
	{
		if (OnBeforeDetermineBestResultOnPayline != null)
		{
			OnBeforeDetermineBestResultOnPayline(rawSpinResults);
		}
	}
	
	public event Action<int> _onBonusGamePlayed;
	public event Action<int> _onSlotMachineSpin;
	public event Action<int> _onSlotMachineWinRegular;
	public event Action<int> _onSlotMachineWinBig;
	public event Action<int> _onSlotMachineWinScatter;
	
	/** Should the machine be running in *FREE* spinning mode? **/
	public bool _isFreeSpinning
	{
		get { return _IsFreeSpinning; }
		// Setting this updates the sleep timeout each time, so assignments have that side effect.
		private set
		{
			_IsFreeSpinning = value;
			
			// Slot machine won't sleep when free spining or auto spinning mode.
			UnityEngine.Screen.sleepTimeout = _IsFreeSpinning || _view._isAutoSpinning ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
		}
	}
	
	private bool _IsFreeSpinning = false;
	
	/** This value is the total number of spins played in the machine **/
	public int _numSpins 
	{
		get { return _brain._pd.numSpins; } 
		set { _brain._pd.numSpins = value; }
	}
	
	public double _lastBetAmount=0;
	public double _lastBetAmountXp=0;
	public double _lastBetAmountStarsXp=0;
	/** cached from SymbolCollectionManagerModel **/
	public int _amountStarsXp=0;
	
	public int __currentBetAmountIndex = 0;
	public int __tournamentBetIndex=-1;
	
	public int _maxNormalBetIndex=0;

	// free spin bonus game totals
	public double _freeSpinPayout;
	public double _freeSpinTournamentPoints;
	public double _freeSpinXp;
	public int _freeSpinCnt;
	public int _freeSpinReTriggers;

	public bool _gotBigWin;
	
	// this will map the reel configuration to the amount of symbols per reel
	public Dictionary<SlotReelModel.ReelConfigId, int[]> _symbolsPerReelConfig = new Dictionary<SlotReelModel.ReelConfigId, int[]> { 
		{ SlotReelModel.ReelConfigId.Config3x5, new int[] { 3, 3, 3, 3, 3 } },  // 3x5 is the default
		{ SlotReelModel.ReelConfigId.Config4x5, new int[] { 4, 4, 4, 4, 4 } },
		{ SlotReelModel.ReelConfigId.Config23432, new int[] { 2, 3, 4, 3, 2 } },
		{ SlotReelModel.ReelConfigId.Config3x3, new int[] { 3, 3, 3 } }
	};
	
	// temporarily used for reel setup
	public int _numReels = 0;

	/** An array of reels **/
	public SlotReelModel[] _reels;
	/** There is always this many reel models, but only 1-5 reel models are actually used depending on spin attributes **/
	public SlotReelModel[] _reelsPool;

	public List<PaylineResult> _currentPaylineResults;
	public SpinResultSummary _currentSpinResultSummary;

	public ForcedWinOverride _nextSpinForcedWinOverride;
	
	public bool _readyForLevelUp = false;
	
	public Brain _brain;
	public ExpManagerModel _xp;
	public CreditBalanceModel _creditBalance; 
	
	public SlotMachineSpinResolverModel _spinResolver;
	public SymbolCollectionManagerModel _symbolCollectionManagerModel;
	
	public SlotMachineThemeConfig _themeConfig;
	public PersistedData _data;
	
	private TournamentDataManager _tdm;
	public SlotMachine _view;	// for now

	public GameObject _mechanicsContainer;    // Instantiated so we can tear it down

	private StringBuilder _spinLogger = new StringBuilder();

	#endregion
}
