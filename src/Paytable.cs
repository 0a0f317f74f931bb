/*
 * Builds a paged pay table window for the current slot machine each time it is shown. BeforeShow
 * sorts the machine's visible symbols into buckets using their paytable hints and numeric value.
 * It then creates pages in a fixed order: theme custom pages, symbol grids, special symbols,
 * whole-screen and expanding symbols, paylines, and an optional tournament page. Every page comes
 * from CreatePage, which appends it to _pages, so creation order is also navigation order.
 * SyncShowPage activates one page and copies that page's captions into the shared header.
 * SetPageToLayout can be called before the pages exist; the request is stored and replayed once
 * BeforeShow finishes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Paytable : FullScreenWindow
{
    /// <summary>
    /// Theme-supplied content for one custom page; if any entry sets _singlePage, the generated
    /// symbol and payline pages are not built.
    /// </summary>
    [Serializable]
    public class CustomPageInfo
    {
        public string _captionText;
        public string _detailsText;
        public Sprite _sprite;
        public bool _singlePage;
    }
    
    public PaytablePage _pagePrefab;
    public PaytableSymbol _symbolPrefab;
    public PaytablePayline _paylinePrefab;
    
    public Transform _backButton;
    public Transform _forwardButton;
    /// <summary>
    /// When true, high symbols get no grid page; instead each wild, bonus and scatter symbol gets
    /// its own description page.
    /// </summary>
    public bool _oneSpecialSymbolPerPage = true;
    /// <summary>
    /// Used as a modulo divisor when paging paylines, so it must be positive.
    /// </summary>
    public int _maxNumberOfPaylinesPerPage = 30;
    /// <summary>
    /// Tall and regular symbol page sizes are also modulo divisors and must be positive.
    /// </summary>
    public int _tallSymbolsPerPage = 2;
    public int _symbolsPerPage = 6;
    public Canvas _canvas;
    public RectTransform _panelMain;
    public Transform _rootPages;
    public TextBoxProxy _caption;
    public TextBoxProxy _captionDetails;
    /// <summary>
    /// When true, the window opens with no transition and no open/close sounds; AfterShow turns the
    /// sounds back on.
    /// </summary>
    public bool _themeStart = false;
    
    /// <summary>
    /// May contain the tokens replaced by FormatWaysToPayText.
    /// </summary>
    [Multiline]
    public string _waysToPayText = "Playing ways to pay machine.";
    public string _defaultCaptionText = "PAY TABLE";
    private List<PaytablePage> _pages = new List<PaytablePage>();
    /// <summary>
    /// Starts at -1 so the first SyncShowPage call never matches it and take the early return.
    /// </summary>
    private int _currentPage = -1;
    [HideInInspector]
    public bool _doneLoading;
    /// <summary>
    /// Index shown at the end of BeforeShow; SetPageToLayout overwrites it when it finds a matching
    /// page.
    /// </summary>
    private int _startPage = 0;
    
    /// <summary>
    /// Holds a SetPageToLayout request made before pages were built; only the most recent request
    /// is kept.
    /// </summary>
    Action _setStartPage;
    bool _isSetup = false;
    private SlotMachine _slotMachine;
    
    /// <summary>
    /// Hides the base class's static instance; Awake assigns it.
    /// </summary>
    public new static Paytable instance;
    public override void Awake()
    {
        instance = this;
        
        base.Awake();

        _slotMachine = SlotMachine.instance;
        
        _expandFromPosition = null;
        
        if(_canvas != null)
        {
            _canvas.worldCamera = CameraLocator.instance._ui;
        }
    }
    
    public override void Start()
    {
        // Set before base.Start runs, so classic mode slides in and out.
        if(GameSettings.instance._isClassic)
        {
            _transitionIn = TransitionType.slide;
            _transitionOut = TransitionType.slide;
        }

        base.Start();

        DoneLoading();
    }
    
    protected override void BeforeShow()
    {
        base.BeforeShow();
        
        if(_slotMachine == null)
        {
            FC.Debug.LogError("SlotMachine is null.");
            return;
        }
        
        // Stays false until AfterShow confirms the window is actually shown.
        _doneLoading = false;

        List<Symbol> symbols = new List<Symbol>(_slotMachine._symbolCollectionManager._model._symbols);
        
        List<Symbol> wholeScreenSymbols = new List<Symbol>();
        List<Symbol> tallSymbols = new List<Symbol>();
        List<Symbol> highSymbols = new List<Symbol>();
        List<Symbol> lowSymbols = new List<Symbol>();
        List<Symbol> specialSymbols = new List<Symbol>();
        List<Symbol> midSymbols = new List<Symbol>();
        List<Symbol> miniSymbols = new List<Symbol>();
    
        // Hidden symbols are skipped. Expanding symbols go only to specialSymbols. Whole-screen
        // symbols go to their own list, and also into a grid only if their _duplicateInAllList
        // hint is set. Each remaining symbol goes to tall if it is tall. Otherwise its numeric
        // value picks the list: 7 or less goes to mid or mini by the _isMidSymbol hint, 8 to 14
        // goes to mid, and above 14 goes to high. For example, a non-tall symbol with value 10
        // lands in midSymbols.
        foreach(Symbol symbol in symbols)
        {
            if(symbol._paytableHints._hidden)
            {
                continue;
            }
            
            // Despite its name, a true value here keeps the symbol out of the grid lists below.
            bool duplicateInAllList = false;

            if(symbol._paytableHints._isExpandingSymbol)
            {
                specialSymbols.Add(symbol);
                duplicateInAllList = true;
            }

            if(symbol._paytableHints._wholeScreen && !duplicateInAllList)
            {
                wholeScreenSymbols.Add(symbol);
                
                if(symbol._paytableHints._duplicateInAllList)
                {
                    duplicateInAllList = false;
                }
                else
                {
                    duplicateInAllList = true;
                }
            }

            if(!duplicateInAllList)
            {
                if(symbol._paytableHints._isTallSymbol)
                {
                    tallSymbols.Add(symbol);
                }
                else if((int)symbol._value <= 7)
                {
                    if(symbol._paytableHints._isMidSymbol)
                    {
                        midSymbols.Add(symbol);
                    }
                    else
                    {
                        miniSymbols.Add(symbol);
                    }
                }
                else if((int)symbol._value <= 14)
                {
                    midSymbols.Add(symbol);
                }
                else
                {
                    highSymbols.Add(symbol);
                }
            }
        }
        // SymbolSort orders by descending value, so higher-valued symbols appear first on each
        // page.
        wholeScreenSymbols.Sort(SymbolSort);
        tallSymbols.Sort(SymbolSort);
        highSymbols.Sort(SymbolSort);
        midSymbols.Sort(SymbolSort);
        miniSymbols.Sort(SymbolSort);
        
        bool skipOtherPages = false;
        
        // Custom pages come first and can set skipOtherPages to suppress everything generated
        // below except the tournament page.
        CreateThemeSpecificPages(ref skipOtherPages);

        if(!skipOtherPages)
        {
            if(!_oneSpecialSymbolPerPage)
            {
                CreateSymbolsPages(highSymbols);
            }
            
            CreateTallSymbolsPages(tallSymbols);
            CreateSymbolsPages(midSymbols);
            CreateSymbolsPages(miniSymbols);
            
            if(_oneSpecialSymbolPerPage)
            {
                // Receives the full symbol list rather than a bucket; the method filters out
                // hidden and expanding symbols itself.
                CreateSpecialSymbolsPages(symbols);
            }
            
            CreateWholeScreenSymbolsPages(wholeScreenSymbols);
            CreateExpandingSymbolsPages(specialSymbols);
            CreatePaylinesPages();
        }
        // Checked outside the skip block, so a tournament page can follow even a single custom
        // page.
        if(TournamentDataManager.instance.TournamentActive(true) && !TournamentDataManager.instance.ProgressiveTournamentActive())
		{
			CreateTournamentPage();
        }

        // Must be set before the stored request runs, otherwise SetPageToLayout would just defer
        // itself again.
        _isSetup = true;

        if(_setStartPage != null)
        {
            _setStartPage();
        }
        // If the deferred request already showed this index, SyncShowPage returns immediately.
        SyncShowPage(_startPage);
        
        if(_themeStart == true)
        {
            _transitionIn = TransitionType.none;
            _playOpenCloseSounds = false;
        }
    }

    protected override void AfterShow()
    {
        base.AfterShow();

        _playOpenCloseSounds = true;

        // The reels and the off-screen animation root are hidden behind the full-screen pay table;
        // Hide reactivates both.
        if(_shown)
        {
            _slotMachine._uiManagerSlotMachine._reels.gameObject.SetActive(false);
            OffScreenCameras.instance._animationsRoot.gameObject.SetActive(false);
            _doneLoading = true;
        }
    }
    
    public override void Hide(bool overrideAdvance = false, bool runPendingActions = true)
    {
        base.Hide(overrideAdvance, runPendingActions);

        _slotMachine._uiManagerSlotMachine._reels.gameObject.SetActive(true);
        OffScreenCameras.instance._animationsRoot.gameObject.SetActive(true);
        // Reactivation happens after base.Hide, and the UI manager is told the pay table closed.
        UiManager.instance.PaytableClosed();
    }

    /// <summary>
    /// Creates one CustomPage layout page per theme entry; every entry is still built even when one
    /// of them sets the skip flag.
    /// </summary>
    void CreateThemeSpecificPages(ref bool skipOtherPages)
    {
        CustomPageInfo[] pages = _slotMachine._themeConfig._paytablePages;
        if(pages == null || pages.Length == 0)
        {
            return;
        }
        
        foreach(var page in pages)
        {
            if(page._singlePage)
            {
                skipOtherPages = true;
            }
            
            PaytablePage paytablePage = CreatePage();
            paytablePage.SetData(this, PaytablePage.Layout.CustomPage, page);
            paytablePage.SetCaption(page._captionText, page._detailsText);
        }
    }

    /// <summary>
    /// Splits symbols into consecutive pages of _symbolsPerPage. With 14 symbols and 6 per page, it
    /// flushes at i = 5, 11 and 13, which gives pages of 6, 6 and 2. The shared list is cleared
    /// after each flush.
    /// </summary>
    void CreateSymbolsPages(List<Symbol> symbols)
    {
        if(symbols.Count == 0)
        {
            return;
        }

        List<Symbol> pageSymbols = new List<Symbol>();
        for(int i = 0; i < symbols.Count; i++)
        {
            pageSymbols.Add(symbols[i]);
            if((i + 1) % _symbolsPerPage == 0  || i == symbols.Count - 1)
            {
                if(pageSymbols.Count > 0)
                {
                    PaytablePage page = CreatePage();
                    page.SetData(this, PaytablePage.Layout.Symbols, pageSymbols, _symbolPrefab);
                    SetSymbolsCaption(page);

                    pageSymbols.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Same chunking as CreateSymbolsPages but with _tallSymbolsPerPage. Themes whose tall symbols
    /// span more than 2 rows use the full-height layout.
    /// </summary>
    void CreateTallSymbolsPages(List<Symbol> symbols)
    {
        List<Symbol> pageSymbols = new List<Symbol>();
        for(int i = 0; i < symbols.Count; i++)
        {
            pageSymbols.Add(symbols[i]);
            if((i + 1) % _tallSymbolsPerPage == 0  || i == symbols.Count - 1)
            {
                if(pageSymbols.Count > 0)
                {
                    PaytablePage page = CreatePage();
                    if(_slotMachine._themeConfig._tallSymbolHeight > 2)
                    {
                        page.SetData(this, PaytablePage.Layout.TallSymbolsFull, pageSymbols, _symbolPrefab);
                    }
                    else
                    {
                        page.SetData(this, PaytablePage.Layout.TallSymbols, pageSymbols, _symbolPrefab);
                    }
                    SetSymbolsCaption(page);

                    pageSymbols.Clear();
                }
            }
        }
    }
    
    /// <summary>
    /// Checks the tournament state again, so this method adds a page only while a tournament is
    /// active.
    /// </summary>
    void CreateTournamentPage()
    {
        if(TournamentDataManager.instance.TournamentActive(true))
        {
            PaytablePage page = CreatePage();
            
            string tournamentTitle = "TOURNAMENT BONUS!";
            string tournamentDesc = "Bet BIG for a chance to win extra BONUS coins and BONUS experience!";
            
            page.SetData(this, PaytablePage.Layout.Tournament);
            page.SetCaption(tournamentTitle, tournamentDesc);
        }
    }

    /// <summary>
    /// Line-based games report the spin resolver's payline count. Ways-to-pay games report 243 for
    /// the 3x5 reel layout and 1024 for any other layout.
    /// </summary>
    void SetSymbolsCaption(PaytablePage page)
    {
        string captionDetails;
        if(!_slotMachine._themeConfig._use1024Paylines)
        {
            captionDetails = string.Format("This game plays {0} lines.", 
                SlotMachine.instance._spinResolver._payLines.Count
            );
        }
        else
        {
            int numPaylines = (_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5) ? 243 : 1024;
            captionDetails = string.Format("This game plays {0} ways.", numPaylines);
        }
        page.SetCaption(_defaultCaptionText, captionDetails);
    }
    
    /// <summary>
    /// One page per expanding symbol, each with a fixed description.
    /// </summary>
    void CreateExpandingSymbolsPages(List<Symbol> symbols)
    {
        for(int i = 0; i < symbols.Count; i++)
        {
            PaytablePage page = CreatePage();
            Symbol symbol = symbols[i];
            page.SetData(this, PaytablePage.Layout.ExpandingSymbol, symbol, _symbolPrefab);
            page.SetCaption(GetSymbolCaption(symbol), "Chance to EXPAND making its entire reel WILD!");
        }
    }
    
    /// <summary>
    /// One description page per whole-screen symbol; tall symbols use the tall variant of the
    /// layout.
    /// </summary>
    void CreateWholeScreenSymbolsPages(List<Symbol> symbols)
    {
        foreach(var symbol in symbols)
        {
            PaytablePage page = CreatePage();
            if(symbol._paytableHints._isTallSymbol)
            {
                page.SetData(this, PaytablePage.Layout.TallSymbolWithDescription, symbol, _symbolPrefab);
            }
            else
            {
                page.SetData(this, PaytablePage.Layout.SymbolWithDescription, symbol, _symbolPrefab);
            }
            page.SetCaption(GetSymbolCaption(symbol), GetSymbolCaptionDetails(symbol));
        }
    }
    
    /// <summary>
    /// Only wild, bonus and scatter symbols produce a page; symbolOfInterest is just the current
    /// symbol when its value matches one of these.
    /// </summary>
    void CreateSpecialSymbolsPages(List<Symbol> symbols)
    {
        foreach(var symbol in symbols)
        {
            if(symbol._paytableHints._hidden)
            {
                continue;
            }
            
            Symbol symbolOfInterest = null;

            if(symbol._paytableHints._isExpandingSymbol)
            {
                continue;
            }
                
            switch(symbol._value)
            {
                case SymbolValue.Hi_Wild:
                symbolOfInterest = symbol;
                break;

                case SymbolValue.Hi_Bonus:
                symbolOfInterest = symbol;
                break;

                case SymbolValue.Hi_Scatter:
                symbolOfInterest = symbol;
                break;
            }
            
            if(symbolOfInterest != null)
            {
                PaytablePage page = CreatePage();
                if(symbolOfInterest._paytableHints._isTallSymbol)
                {
                    page.SetData(this, PaytablePage.Layout.TallSymbolWithDescription, symbol, _symbolPrefab);
                }
                else
                {
                    page.SetData(this, PaytablePage.Layout.SymbolWithDescription, symbol, _symbolPrefab);
                }
                page.SetCaption(GetSymbolCaption(symbol), GetSymbolCaptionDetails(symbol));
            }
        }
    }
    
    /// <summary>
    /// A ways-to-pay game gets a single page. Otherwise paylines are chunked by
    /// _maxNumberOfPaylinesPerPage, and each page receives the index of its first line. With 50
    /// lines and 30 per page, the flush at i = 29 gives 29 / 30 * 30 = 0, and the flush at i = 49
    /// gives 30.
    /// </summary>
    void CreatePaylinesPages()
    {
        if(_slotMachine._themeConfig._use1024Paylines)
        {
            PaytablePage page = CreatePage();
            page.SetData(this, PaytablePage.Layout.Paylines1024, FormatWaysToPayText(_waysToPayText));
            
            int numPaylines = (_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5) ? 243 : 1024;
            page.SetCaption(string.Format("{0} WAYS TO WIN", numPaylines), string.Empty);
        }
        else
        {
            List<int[]> pagePaylines = new List<int[]>();
            List<int[]> paylines = SlotMachine.instance._spinResolver._payLines;
            int paylinesCount = paylines.Count;
            for(int i = 0; i < paylinesCount; i++)
            {   
                int[] payline = paylines[i];
                pagePaylines.Add(payline);
                
                if((i + 1) % _maxNumberOfPaylinesPerPage == 0 || i == paylinesCount - 1)
                {
                    PaytablePage page = CreatePage();
                    page.SetData(this, PaytablePage.Layout.Paylines, pagePaylines, i / _maxNumberOfPaylinesPerPage * _maxNumberOfPaylinesPerPage,
                        _slotMachine._themeConfig._reelConfigId, _paylinePrefab);
                    // The details line appears only when at least one special symbol exists, so
                    // %SPECIAL% never expands to an empty name.
                    string paylinesDetails = GetSpecialSymbolNames() != string.Empty ? FormatWaysToPayText("All pays left to right except %SPECIAL% which pay ANY.") : string.Empty;
                    page.SetCaption(string.Format("{0} PAY LINES", paylinesCount), paylinesDetails);
    
                    pagePaylines.Clear();
                }
            }   
        }
    }
    
    /// <summary>
    /// A non-empty _caption hint always wins. Otherwise bonus and scatter symbols get fixed
    /// captions. A wild named something other than WILD becomes, for example, "WILD DRAGON". A wild
    /// named WILD falls through to "WILD SYMBOL", as does any other symbol.
    /// </summary>
    string GetSymbolCaption(Symbol symbol)
    {
        if(symbol._paytableHints._caption != string.Empty)
        {
            return symbol._paytableHints._caption;
        }
        
        switch(symbol._value)
        {
            case SymbolValue.Hi_Bonus:
                return GetBonusGameName().ToUpper() + " BONUS";
                
            case SymbolValue.Hi_Scatter:
                return "FREE SPINS";
            
            case SymbolValue.Hi_Wild:
                if(symbol._name.ToUpper() != "WILD")
                {
                    return "WILD " + symbol._name.ToUpper();
                }
                break;
        }

        return (symbol._name + " symbol").ToUpper();
    }
    
    /// <summary>
    /// A non-empty _captionDetails hint wins. Otherwise the text depends on the symbol value and,
    /// for bonus symbols, on the theme's bonus game type. Symbols that are not bonus, scatter or
    /// wild get an empty string, which hides the details box.
    /// </summary>
    string GetSymbolCaptionDetails(Symbol symbol)
    {
        if(symbol._paytableHints._captionDetails != string.Empty)
        {
            return symbol._paytableHints._captionDetails;
        }
        
        switch(symbol._value)
        {
            case SymbolValue.Hi_Bonus:
                switch(_slotMachine._themeConfig._bonusGameType)
                {
                    case SlotMachineBonusGameType.OldBonus:
                    case SlotMachineBonusGameType.Pachinko:
                        return "WIN BIG with 10 FREE Pachinko Balls!";
                    case SlotMachineBonusGameType.ProgressivePick:
                        return "Find the PRIZE to WIN BIG!";
                    default:
                        return "WIN BIG with the " + _slotMachine._themeConfig._name + " BONUS GAME!";
                }
                
            case SymbolValue.Hi_Scatter:
                return "Go for BIG WINS with " + GetFreeSpinsAmount() + " FREE SPINS!";

            case SymbolValue.Hi_Wild:
                return "Substitutes for ALL symbols except " + GetBonusAndScatterNames() + ".";
        }
        
        return string.Empty;
    }
    
    /// <summary>
    /// Pachinko and OldBonus themes return "pachinko". Other themes use the mini-game prefab's name
    /// if it is non-empty, and fall back to the theme name.
    /// </summary>
    public static string GetBonusGameName()
    {
        var slotMachine = SlotMachine.instance;
        if(slotMachine._themeConfig._bonusGameType == SlotMachineBonusGameType.Pachinko || slotMachine._themeConfig._bonusGameType == SlotMachineBonusGameType.OldBonus)
        {
            return "pachinko";
        }
        
        MiniGameBase miniGame = slotMachine._themeConfig._genericMiniGamePrefab.GetComponent<MiniGameBase>();
        if(miniGame != null && miniGame._name != string.Empty)
        {
            return miniGame._name;
        }
        
        return slotMachine._themeConfig._name;
    }

    /// <summary>
    /// Without custom free-spin mechanics this returns "5". If the on5 and on2 amounts differ, the
    /// on5 amount is shown as a maximum, such as "up to 20". Otherwise the shared amount is
    /// returned.
    /// </summary>
    public static string GetFreeSpinsAmount()
    {
        SlotMachine slotMachine = SlotMachine.instance;
        CustomFreeSpins customFreeSpins = slotMachine._model.GetCustomMechanics<CustomFreeSpins>();

        if(customFreeSpins == null)
        {
            return 5.ToString();
        }
        
        if(customFreeSpins._on5Amount != customFreeSpins._on2Amount)
        {
            // simply return on5Amount, its serves as max number of freespins.
            return "up to " + customFreeSpins._on5Amount;
		}
        
        return customFreeSpins._on2Amount.ToString();
    }
    
    /// <summary>
    /// Parents the new page under _rootPages without keeping its world position, then resets scale
    /// and position. The page is appended to _pages, which fixes its place in navigation.
    /// </summary>
    PaytablePage CreatePage()
    {
        PaytablePage page = (PaytablePage) Instantiate(_pagePrefab);
        page._t.SetParent(_rootPages, false);
        page._t.localScale = Vector3.one;
        page._t.localPosition = Vector3.zero;
        _pages.Add(page);
        
        return page;
    }

    /// <summary>
    /// Activates only the page at pageIndex and deactivates every other page. The header shows the
    /// captions stored on that page. _currentPage changes only when the index matches an existing
    /// page.
    /// </summary>
    void SyncShowPage(int pageIndex)
    {
        if(_currentPage == pageIndex)
        {
            return;
        }

        pageIndex = Mathf.Clamp(pageIndex, 0, _pages.Count);
        for(int i = 0; i < _pages.Count; i++)
        {
            if(i == pageIndex)
            {
                _pages[i].gameObject.SetActive(true);
                
                SetCaption(_pages[i]._captionText, _pages[i]._detailsText);
                
                _currentPage = pageIndex;
            }
            else
            {
                _pages[i].gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Hides the back button on the first page and the forward button on the last page.
    /// </summary>
    void SyncButtonsState()
    {
        _backButton.gameObject.SetActive(_currentPage != 0);
        _forwardButton.gameObject.SetActive(_currentPage != _pages.Count - 1);
    }

    /// <summary>
    /// Each text box is optional. An empty caption falls back to _defaultCaptionText, and empty
    /// details hide the details box entirely.
    /// </summary>
    public void SetCaption(string caption, string details)
    {
        if(_caption != null)
        {
            _caption.text = caption != string.Empty ? caption : _defaultCaptionText;
        }
        
        if(_captionDetails != null)
        {
            if(details != string.Empty)
            {
                _captionDetails.gameObject.SetActive(true);
                _captionDetails.text = details;
            }
            else
            {
                _captionDetails.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Wraps around: going back from page 0 of 5 pages shows page 4.
    /// </summary>
    public void BackOnClick()
    {
        int pageIndex = _currentPage - 1;
        if(pageIndex < 0)
        {
            pageIndex = _pages.Count - 1;
        }
        SyncShowPage(pageIndex);
    }

    /// <summary>
    /// Wraps around: going forward from the last page shows page 0.
    /// </summary>
    public void ForwardOnClick()
    {
        int pageIndex = _currentPage + 1;
        if(pageIndex > _pages.Count - 1)
        {
            pageIndex = 0;
        }
        SyncShowPage(pageIndex);
    }
    
    /// <summary>
    /// Finds the page with the given layout after skipping numPageSkips earlier matches;
    /// numPageSkips = 1 selects the second such page. Before setup the call is stored in
    /// _setStartPage and replayed from BeforeShow.
    /// </summary>
    public void SetPageToLayout(PaytablePage.Layout layout, int numPageSkips)
    {
        if(!_isSetup)
        {
            _setStartPage = () => 
            {
                SetPageToLayout(layout, numPageSkips);
            };
            return;
        }
        
        for(int i = 0; i < _pages.Count; i++)
        {
            // Because of short-circuit evaluation, the counter is decremented only on pages whose
            // layout matches.
            if(_pages[i]._currentLayout == layout && numPageSkips-- == 0)
            {
                _startPage = i;
                SyncShowPage(i);
                return;
            }
        }
        
        FC.Debug.LogError("Paytable.SetPageToLayout Error: page not found");
    }

    /// <summary>
    /// Comparison for List.Sort that puts larger symbol values first; equal values compare as 0.
    /// </summary>
    int SymbolSort(Symbol x, Symbol y)
    {
        if(x._value > y._value)
        {
            return -1;
        }
        
        if(x._value < y._value)
        {
            return 1;
        }
        
        return 0;
    }

    string FormatWaysToPayText(string input)
    {   // FORMAT TOKENS:
        // %MIN_BET%
        // %PAYLINES_LITERAL%
        // %SPECIAL%
        // %BASEBET%

        string waysToPayText = input;
        // Every replacement runs even when the token is absent. "N0" formats the minimum bet with
        // group separators and no decimals, using the current culture.
        waysToPayText = waysToPayText.Replace("%MIN_BET%", _slotMachine._model._minBetAmount.ToString("N0"));
        waysToPayText = waysToPayText.Replace("%PAYLINES_LITERAL%", GetNumberOfPaylinesLiteral());
        waysToPayText = waysToPayText.Replace("%SPECIAL%", GetSpecialSymbolNames());
        waysToPayText = waysToPayText.Replace("%BASEBET%", GetBaseBet());
        
        return waysToPayText;
    }

    /// <summary>
    /// Returns words only for ways-to-pay games on 3x5 or 4x5 reels; any other case removes the
    /// token.
    /// </summary>
    string GetNumberOfPaylinesLiteral()
    {
        if(_slotMachine._themeConfig._use1024Paylines)
        {
            if(_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5)
            {
                return "two hundred and forty-three";
            }
            else if(_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config4x5)
            {
                return "one thousand and twenty-four";
            }
        }

        return string.Empty;
    }
    
    /// <summary>
    /// The base bet text is 30 for 3x5 and 40 for 4x5 in ways-to-pay games, and empty otherwise.
    /// </summary>
    string GetBaseBet()
    {
        if(_slotMachine._themeConfig._use1024Paylines)
        {
            if(_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config3x5)
            {
                return 30.ToString();
            }
            else if(_slotMachine._themeConfig._reelConfigId == SlotReelModel.ReelConfigId.Config4x5)
            {
                return 40.ToString();
            }
        }

        return string.Empty;
    }

    /// <summary>
    /// Names are joined with " &amp; ", ordered first by the types array and then by symbol list
    /// order, so the result might read "BONUS &amp; SCATTER". Hidden symbols are included, and
    /// every symbol of a matching type is added.
    /// </summary>
    string GetSpecialSymbolNames()
    {
        List<Symbol> symbols = new List<Symbol>(_slotMachine._symbolCollectionManager._model._symbols);
        SymbolValue[] types = new SymbolValue[] 
        { 
            SymbolValue.Hi_Bonus, 
            SymbolValue.Hi_Scatter, 
            SymbolValue.Hi_Special1, 
            SymbolValue.Xp_Star, 
            SymbolValue.Tournament_Symbol 
        };
        
        string result = string.Empty;
        foreach(SymbolValue type in types)
        {
            foreach(Symbol symbol in symbols)
            {
                if(symbol._value == type)
                {
                    if(result != string.Empty)
                    {
                        result += " & ";
                    }
                    result += symbol._name.ToUpper();   
                }
            }
        }

        return result;
    }
    
    /// <summary>
    /// Same joining as GetSpecialSymbolNames, but limited to bonus and scatter symbols; wild
    /// details use it to list the exclusions.
    /// </summary>
    public static string GetBonusAndScatterNames()
    {
        List<Symbol> symbols = new List<Symbol>(SlotMachine.instance._symbolCollectionManager._model._symbols);
        SymbolValue[] types = new SymbolValue[]
        {
            SymbolValue.Hi_Bonus,
            SymbolValue.Hi_Scatter
        };
        
        string result = string.Empty;
        foreach(SymbolValue type in types)
        {
            foreach(Symbol symbol in symbols)
            {
                if(symbol._value == type)
                {
                    if(result != string.Empty)
                    {
                        result += " & ";
                    }
                    result += symbol._name.ToUpper();   
                }
            }
        }

        return result;
    }
}
