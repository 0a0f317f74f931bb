/*
 * Places bonus overlay symbols on the final reel board after each spin and pays out their value:
 * XP stars, or tournament symbols when tournament gems are active. Once spin results are
 * post-processed, a weighted bag picks how many to place. PlaceOverlaySymbols marks unsuitable
 * cells and scatters the overlays at random, and HandleOverlaySymbols turns the count into XP or
 * tournament points. The placement is copied into each view reel. As the reels cycle,
 * OnCycleSymbol attaches overlay objects to final-board symbols and adds at most one decorative
 * passing overlay per reel per spin. Per-reel state lives in ReelConfig entries indexed like
 * _slotMachine._reels, and OnSpinStart resets it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CustomOverlaySymbols : CustomMechanics
{
    /// <summary>
    /// Per-reel state for the passing overlay: the symbolsToPass count at which it appears, the
    /// overlay object, the reel symbol it is parented to, and the symbol value it shows.
    /// </summary>
    private class ReelConfig
    {
        public int _passingOverlaySymbolPos;
        public SlotReelSymbol _passingOverlaySymbol;
        public SlotReelSymbol _passingOverlaySymbolParent;
        public SymbolValue _passingOverlaySymbolValue;
    }

    private const int _MAX_SYMBOLS = 5;

    /// <summary>
    /// Weighted bag of overlay counts 0 to 4. InitPrizeBag rebuilds it before every placement, so
    /// each spin draws from a fresh bag.
    /// </summary>
    private URandom.ShuffleBagCollection<int> _prizeBag;

    private SlotMachine _slotMachine;

    private List<ReelConfig> _reelConfigs;
	
	/// <summary>
	/// Relative weights indexed by overlay count. InitPrizeBag reads indices 0 through _MAX_SYMBOLS
	/// - 1, so count 0 gets weight 400 and count 4 gets 15.
	/// </summary>
	private int[] weights = {400, 310, 215, 50, 15, 10};

    /// <summary>
    /// Optional filter consulted for each candidate cell; returning false rejects that reel and
    /// row. A filter that rejects every cell makes the placement loop run until its 1000-try cap.
    /// </summary>
    public System.Func<int /*reelIndex*/, int /*symbolIndex*/, bool> ShouldPlaceOverlaySymbols;

    protected override void Init()
    {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
        _slotMachine = _model._view;
        _slotMachine.OnSpinStart += OnSpinStart;
        _reelConfigs = new List<ReelConfig>();
        // One ReelConfig is added per view reel in the same order, so _reelConfigs[i] belongs to
        // reel i. OnCycleSymbol, OnSpinStart and AddOverlaySymbol all rely on that indexing.
        foreach (var reel in _slotMachine._reels)
        {
            reel.OnCycleSymbol += OnCycleSymbol;
            var reelConfig = new ReelConfig();
            // The passing overlay's value is fixed here at load time, while PlaceOverlaySymbols
            // re-checks the tournament flag on every spin for final-board overlays.
            if(TournamentDataManager.instance.ShouldGiveTournamentGemsOnReels())
                reelConfig._passingOverlaySymbolValue = SymbolValue.Tournament_Symbol;
            else
                reelConfig._passingOverlaySymbolValue = SymbolValue.Xp_Star;
            _reelConfigs.Add(reelConfig);
        }
    }

    public override void Unload()
    {
        // Removes the same handlers Init added, so the mechanic stops reacting to spins and symbol
        // cycling after unload.
        _slotMachine.OnSpinStart -= OnSpinStart;
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
        foreach (var reel in _slotMachine._reels)
        {
            reel.OnCycleSymbol -= OnCycleSymbol;
        }
    }

    private void InitPrizeBag()
    {
        _prizeBag = new URandom.ShuffleBagCollection<int>(_model._brain._secureRnd._rand);
        for (int i = 0; i < _MAX_SYMBOLS; ++i)
        {
            _prizeBag.Add(i, weights[i]);
        }
    }

    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
    {
        ModelOnSpinReels();
    }

    private void ModelOnSpinReels()
    {
        _model.LogAction("--------------------------------");
        _model.LogAction("CustomOverlaySymbols.ModelOnSpinReels is called");
        // Rebuilt before each placement so the bag starts from the same weighted contents every
        // spin.
        InitPrizeBag();

        if (GameSettings.instance._useCustomOverlayExpStars || TournamentDataManager.instance.ShouldGiveTournamentGemsOnReels())
        {
            var overlaySymbolCount = PlaceOverlaySymbols();
            HandleOverlaySymbols(overlaySymbolCount);
        }
        else
        {
            // With overlays disabled, a zero count still runs placement, which writes an all-None
            // grid into every reel's _finalOverlaySymbols. It also resets the stored star totals,
            // so overlays from an earlier spin do not carry over.
            PlaceOverlaySymbols(0);
            HandleOverlaySymbols(0);    
        }
    }

    private int PlaceOverlaySymbols(int numSymbolsOverride = -1)
    {
        // The bag is drawn even when an override is given; the override then replaces the drawn
        // count.
        var numOverlaySymbolsToPlace = _prizeBag.Next();

        if (numSymbolsOverride >= 0)
            numOverlaySymbolsToPlace = numSymbolsOverride;

        _model.LogAction("PlaceOverlaySymbols is called");
        _model.LogActionFormat("Generating {0} exp stars.", numOverlaySymbolsToPlace.ToString());

        var symbolsOnFinalBoard = _model._symbolCollectionManagerModel._finalBoard;
        var numSymbolsPerReel = _model._reels[0]._numSymbolsVisible;
        var numReels = _model._numReels;
        // Both grids are indexed [reel, row] like the final board: the first holds the chosen
        // overlay value per cell (default 0), the second records why a cell is unsuitable.
        var overlayPlacementOnFinalBoard = new SymbolValue[numReels, numSymbolsPerReel];
        var replacementTypeOnFinalBoard = new OverlayReplacementType[numReels, numSymbolsPerReel];
        var numSuitableReplacements = 0;

        //Check for special symbols
        for (int reel = 0; reel < numReels; ++reel)
        {
            for (int symbol = 0; symbol < numSymbolsPerReel; ++symbol)
            {
                // Special, empty (value 0) and tall-symbol cells are marked Special, and the
                // placement loop never accepts a Special cell.
                if (Symbol.IsSpecialSymbol(symbolsOnFinalBoard[reel, symbol]._symbolValue) ||
                    (int)symbolsOnFinalBoard[reel, symbol]._symbolValue == 0 || //if empty
                    symbolsOnFinalBoard[reel, symbol]._tallSymbolPosition != -1) //if tall symbol
                {
                    replacementTypeOnFinalBoard[reel, symbol] = OverlayReplacementType.Special;
                    ++numSuitableReplacements;
                }
            }
        }

        //Check for payline symbols
        var spinResults = _model.GetSpinResults(symbolsOnFinalBoard);
        for (int paylineIndex = 0; paylineIndex < spinResults.Count; ++paylineIndex)
        {
            var numDataPoints = spinResults[paylineIndex]._reelPositions.Length;
            for (int results = 0; results < numDataPoints; ++results)
            {
                var reel = spinResults[paylineIndex]._reelPositions[results];
                var symbol = spinResults[paylineIndex]._symbolPositions[results];
                // Cells already marked Special keep that mark, and a cell on several winning
                // paylines is counted only once.
                if (replacementTypeOnFinalBoard[reel, symbol] == OverlayReplacementType.None)
                {
                    replacementTypeOnFinalBoard[reel, symbol] = OverlayReplacementType.Payline;
                    ++numSuitableReplacements;
                }
            }
        }

        //Check to see whether we have enough symbols for replacement
        var numPossibleReplacements = numReels * numSymbolsPerReel;
        // Compares the count with the unmarked cells. For example, 5 reels of 3 rows give 15
        // cells; with 4 Special and 3 Payline marks, 8 stay free, so placing 4 overlays is true
        // and placing 9 is false.
        var enoughLocationsForReplacement = numOverlaySymbolsToPlace <= numPossibleReplacements - numSuitableReplacements;

        var overlayStarValue = SymbolValue.None;
        if(TournamentDataManager.instance.ShouldGiveTournamentGemsOnReels())
            overlayStarValue = SymbolValue.Tournament_Symbol;
        else
            overlayStarValue = SymbolValue.Xp_Star;

        //Start placing symbols in the spot based on replacement type
        for (int numReplacements = 0; numReplacements < numOverlaySymbolsToPlace; ++numReplacements)
        {
            int randomReel, randomSymbol;

            //Try to find a random spot to place overlay symbol
            //Places it on special symbols if there're not enough locations available
            int loopCount = 0;
            // A try is rejected in four cases: the cell has any mark while enough unmarked cells
            // exist; the cell is marked Special when they don't (Payline cells become usable
            // then); the filter refuses the cell; or the cell already holds an overlay.
            bool isInvalidLocation;
            do
            {
                randomReel = (int)_model._brain._secureRnd.Range(0, numReels - 1);
                randomSymbol = (int)_model._brain._secureRnd.Range(0, numSymbolsPerReel - 1);
                ++loopCount;
                //Exit loop if too many loop to avoid hanging game. 
                if (loopCount >= 1000)
                {
                    if (!_model.SimulatorRunning())
                        FC.Debug.Log("Error when determining random placement of exp stars. Breaking to avoid infinite loop.");
                    break;
                }

                //Exit loop based on different conditions
                if (enoughLocationsForReplacement)
                    isInvalidLocation = replacementTypeOnFinalBoard[randomReel, randomSymbol] != OverlayReplacementType.None; //suitable location is valid
                else
                    isInvalidLocation = replacementTypeOnFinalBoard[randomReel, randomSymbol] == OverlayReplacementType.Special; //empty symbol can be overlayed

                if (ShouldPlaceOverlaySymbols != null)
                {
                    bool shouldPlace = ShouldPlaceOverlaySymbols(randomReel, randomSymbol);
                    if (!shouldPlace)
                        isInvalidLocation = true;
                }
            } while (isInvalidLocation || (int)overlayPlacementOnFinalBoard[randomReel, randomSymbol] != 0); //check if current spot is valid on both ends

            overlayPlacementOnFinalBoard[randomReel, randomSymbol] = overlayStarValue;
        }

        //Store data in reels for UI animation
        for (int reelId = 0; reelId < numReels; ++reelId)
        {
            for (var symbolId = 0; symbolId < numSymbolsPerReel; ++symbolId)
            {
                // Copies every cell, including the 0 value, so cells without an overlay on this
                // spin are reset in the view reel.
                _slotMachine._reels[reelId]._finalOverlaySymbols[symbolId] = overlayPlacementOnFinalBoard[reelId, symbolId];
            }
        }
        // Returns the intended count, which HandleOverlaySymbols uses to size the reward.
        return numOverlaySymbolsToPlace;
    }

    private void HandleOverlaySymbols(int overlaySymbolCount)
    {
        if (overlaySymbolCount > 0)
        {
            var xpAdded = 0.0;
            if(TournamentDataManager.instance.ShouldGiveTournamentGemsOnReels())
            {
                // Tournament points are a fixed per-gem amount times the count; for example, 3
                // gems at 50 points each give 150.
                var amountOfPoints = TournamentDataManager.instance.GetReelTournamentPointAmount() * overlaySymbolCount;
                xpAdded = amountOfPoints;
                // During free spins the amount is only logged and stored in _lastBetAmountStarsXp
                // below; it is not added to the spin summary's _tournamentPoints.
                if(_model._isFreeSpinning)
                    _model.LogActionFormat ("HandleOverlaySymbols: tournament points given to freespin credie balance: {0}", xpAdded.ToString());
                else
                {
                    _model.LogActionFormat ("HandleOverlaySymbols: tournament points given: {0}", xpAdded.ToString());
                    SlotMachine.instance._model._currentSpinResultSummary._tournamentPoints += xpAdded;
                }
            }
            else
            {
                // Each star is worth 20% of the last bet, scaled by the VIP XP multiplier. For
                // example, a bet of 100 with 3 stars and multiplier 1.5 gives 100 × 0.2 × 3 × 1.5
                // = 90 XP.
                xpAdded = _model._lastBetAmount * 0.2 * overlaySymbolCount * _brain._vipManagerModel.GetCurrentXpMultiplier();
                _model.LogActionFormat("HandleOverlaySymbols: xp {0} -> {1}", _model._xp._expAmount.ToString(), (_model._xp._expAmount + xpAdded).ToString());
                _model._xp.AddExperienceRaw(xpAdded);
            }
            // These totals feed AddOverlaySymbol, which labels each final overlay with the
            // per-star share.
            _model._amountStarsXp = overlaySymbolCount;
            _model._lastBetAmountStarsXp = xpAdded;
        }
        else
        {
            _model._lastBetAmountStarsXp = 0.0;
            _model._amountStarsXp = 0;
        }
    }

    private void OnCycleSymbol(int reelId, SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
        var reel = _slotMachine._reels[reelId];
        var reelModel = reel._model;
        var reelConfig = _reelConfigs[reelId];

        //If the cycled symbol is a parent of the overlay symbol, remove the overlay symbol
        if (symbol == reelConfig._passingOverlaySymbolParent)
        {
            // The overlay is only hidden, not cleared. _passingOverlaySymbol stays non-null, so
            // the check below adds no second passing overlay on this reel until OnSpinStart
            // destroys it.
            reelConfig._passingOverlaySymbol.gameObject.SetActive(false);
            reelConfig._passingOverlaySymbolParent = null;
        }

        //Add overlay symbol on final board symbols
        if (newSprite._overlaySymbol != 0 && reel.IsFinalBoardSymbol())
        {
            AddOverlaySymbol(newSprite._overlaySymbol, symbol, true, reelModel);
        }

        //Add passing overlay symbol if we haven't cycled a final board symbol
        if (reelModel.symbolsToPass == reelConfig._passingOverlaySymbolPos &&
            reelConfig._passingOverlaySymbol == null && !reel.IsFinalBoardSymbol())
        {
            // Reached when the reel's symbolsToPass count hits the chosen position on a non-final
            // symbol and no passing overlay exists yet. A special symbol shifts the stored
            // position down by one before the overlay is added on it.
            if (Symbol.IsSpecialSymbol(newSprite._symbolValue))
                reelConfig._passingOverlaySymbolPos--;

            AddOverlaySymbol(reelConfig._passingOverlaySymbolValue, symbol, false, reelModel);
        }
    }

    private void OnSpinStart()
    {
        //Make sure to clear overlay symbol that is on the reel
        for (int i = 0; i < _slotMachine._model._numReels; ++i)
        {
            var reelModel = _slotMachine._reels[i]._model;
            var reelConfig = _reelConfigs[i];

            if (reelConfig._passingOverlaySymbol != null)
            {
                // Destroyed rather than hidden, so once destruction completes, Unity's null check
                // on _passingOverlaySymbol passes and a new passing overlay can appear.
                Object.Destroy(reelConfig._passingOverlaySymbol.gameObject);
                reelConfig._passingOverlaySymbolParent = null;
            }
            // Integer Random.Range excludes its maximum, so with 3 visible symbols and
            // symbolsToPass of 20, the passing overlay appears at a count from 5 to 19.
            reelConfig._passingOverlaySymbolPos = UnityEngine.Random.Range(reelModel._numSymbolsVisible + 2, reelModel.symbolsToPass);
        }
    }

    /// <summary>
    /// Builds an overlay from the shared symbol prefab and parents it to the given reel symbol. On
    /// the final board it is labelled with the per-star reward; otherwise it is registered in the
    /// reel's ReelConfig as the passing overlay, with its text hidden.
    /// </summary>
    private void AddOverlaySymbol(SymbolValue overlaySymbolValue, SlotReelSymbol parentSymbol, bool isFinalSymbol, SlotReelModel reelModel)
    {
        var reelConfig = _reelConfigs[reelModel._reelId];

        //Create overlay symbol object
        var overlaySymbol = Object.Instantiate<SlotReelSymbol>(_slotMachine._symbolPrefab);
        var spriteId = _slotMachine._symbolCollectionManager._model.GetSpriteIdForSymbolId(overlaySymbolValue);
        if (overlaySymbol._spriteArt != null)
            overlaySymbol._spriteArt.sprite = spriteId._sprite;

        //Set up necessary transform values
        overlaySymbol.gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
        overlaySymbol.name = string.Format("overlay on {0}", parentSymbol._symbolValue.ToString());
        // Parenting to the reel symbol makes the overlay move with that symbol as the reel cycles.
        overlaySymbol._t.parent = parentSymbol._t;
        overlaySymbol._t.localScale = Vector3.one;
        overlaySymbol._symbolValue = overlaySymbolValue;

        //Offset z so that it will be above the parent symbol
        var offsetToOverlay = -100.0f;
        overlaySymbol._t.localPosition = new Vector3(0.0f, 0.0f, parentSymbol._t.localPosition.z + offsetToOverlay);

        if (isFinalSymbol)
        {
            var animationComponent = overlaySymbol.gameObject.AddComponent<CustomOverlayAnimations>();
            animationComponent._reelId = reelModel._reelId;
            // Shows each star's rounded share of the reward; for example, 90 XP over 3 stars shows
            // 30. With a zero count the raw total is shown instead, avoiding a division by zero.
            if (_slotMachine._model._amountStarsXp > 0)
                overlaySymbol.SetExpText(System.Math.Round(_slotMachine._model._lastBetAmountStarsXp / _slotMachine._model._amountStarsXp));
            else
                overlaySymbol.SetExpText(_slotMachine._model._lastBetAmountStarsXp);
        }
        else
        {
            reelConfig._passingOverlaySymbol = overlaySymbol;
            reelConfig._passingOverlaySymbolParent = parentSymbol;
            overlaySymbol.HideText();
        }
        
        // On 4-row reels the overlay shrinks to 0.75 while its text is scaled 1.2 locally, so the
        // text ends up at 0.9 of the parent's size.
        if (reelModel._numSymbolsVisible == 4)
        {
            overlaySymbol._t.localScale = new Vector3(0.75f, 0.75f, 1.0f);
            overlaySymbol._text.transform.localScale = new Vector3(1.2f, 1.2f, 1.0f);
        }
    }
}
