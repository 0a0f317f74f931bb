/*
 * Fills one paytable page by picking one of several inspector-assigned layout variants and passing
 * it the page's data. Awake gathers the variants into a list and hides them; SetData records the
 * paytable, shows only the variant whose _layout matches and calls its SetData with the loose
 * argument array; SetCaption stores the texts and forwards them to the variant made current. Each
 * nested variant unpacks that array by position and type, logging an error and returning on a
 * mismatch, and the static helpers build symbol descriptions from symbol hints, the symbol value
 * and the slot machine's theme and mechanics.
 */
using System.Collections.Generic;
using FC;
using UnityEngine;
using UnityEngine.UI;


public class PaytablePage : MonoBehaviour {

    /// <summary>
    /// Cached transform, set in Awake.
    /// </summary>
    [HideInInspector]
    public Transform          _t;

    /// <summary>
    /// Set by SetData before the chosen layout runs, so layouts such as the custom page can reach
    /// it.
    /// </summary>
    public Paytable          _paytable { get; private set; }
    /// <summary>
    /// The active layout's enum value and object; both keep their previous values if SetData finds
    /// no match.
    /// </summary>
    public Layout        _currentLayout;
    public BaseLayout    _currentLayoutGO;

    /// <summary>
    /// Last texts passed to SetCaption; kept even when no layout is current yet.
    /// </summary>
    [HideInInspector]
    public string        _captionText = string.Empty;
    [HideInInspector]
    public string        _detailsText = string.Empty;

    public TextBoxProxy _caption;
    public TextBoxProxy _details;

    /// <summary>
    /// Each variant is a serializable plain class filled in the inspector; its _layout value
    /// decides which SetData request it answers.
    /// </summary>
    public LayoutSymbols                _layoutSymbols;
    public LayoutTallSymbols            _layoutTallSymbols;
    public LayoutTallSymbols            _layoutTallSymbolsFull;
    public LayoutTallSymbolAndSymbols   _layoutTallSymbolAndSymbols;
    public LayoutSymbolWithDescription  _layoutSymbolWithDescription;
    public LayoutTallSymbolWithDescription  _layoutTallSymbolWithDescription;
    public LayoutExpandingSymbol        _layoutExpandingSymbol;
    public LayoutPaylines               _layoutPaylines;
    public LayoutPaylines1024           _layoutPaylines1024;
    public LayoutCustomPage             _layoutCustomPage;
    public LayoutTournament _layoutTournament;

    
    /// <summary>
    /// All variants in one list so Awake and SetData treat them alike; if two variants share a
    /// _layout value, both are shown and filled and the later one becomes current.
    /// </summary>
    List<BaseLayout>     _layouts = new List<BaseLayout>();

    void Awake() {
        _t = transform;

        _layouts.Add(_layoutSymbols);
        _layouts.Add(_layoutTallSymbols);
        _layouts.Add(_layoutTallSymbolsFull);
        _layouts.Add(_layoutTallSymbolAndSymbols);
        _layouts.Add(_layoutSymbolWithDescription);
        _layouts.Add(_layoutTallSymbolWithDescription);
        _layouts.Add(_layoutExpandingSymbol);
        _layouts.Add(_layoutPaylines);
        _layouts.Add(_layoutPaylines1024);
        _layouts.Add(_layoutCustomPage);
        _layouts.Add(_layoutTournament);

        foreach (var layout in _layouts) {
            // A variant without a root transform is skipped here and in SetData, so unassigned
            // variants never take part.
            if(layout._t == null) continue;
            layout._t.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// data is passed unchanged to the matching variant, and its expected shape depends on that
    /// variant, for example a symbol list and a PaytableSymbol prefab for Symbols, or a single
    /// string for Paylines1024.
    /// </summary>
    public void SetData(Paytable paytable, Layout layout, params object[] data) {
        _paytable = paytable;
        // Every variant not matching layout is hidden during the same pass.
        foreach (var l in _layouts) {
            if(l._t == null) continue;
            if (l._layout == layout) {
                l._t.gameObject.SetActive(true);
                l.SetData(this, data);
                _currentLayout    = layout;
                _currentLayoutGO = l;
            }
            else {
                l._t.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Only forwarded when a layout is already current, so call this after SetData for the text to
    /// reach the screen.
    /// </summary>
    public void SetCaption(string caption, string details = "") {
        _captionText = caption;
        _detailsText = details;

        if (_currentLayoutGO != null) {
            _currentLayoutGO.SetCaption(caption, details);
        }
    }

    /// <summary>
    /// Builds the description text for a symbol. A non-empty body text hint is returned as it is;
    /// otherwise the text is chosen by symbol value, and any other value falls back to the symbol's
    /// own description.
    /// </summary>
    public static string GenerateBodyText(Symbol symbol) {
        var sm = SlotMachine.instance;

        if (symbol._paytableHints._bodyText != string.Empty) {
            return symbol._paytableHints._bodyText;
        }

        string val = string.Empty;

        switch (symbol._value) {
            case SymbolValue.Hi_Scatter:
                // Example: a symbol named Gem with 10 free spins yields "3+ GEM awards 10 FREE
                // SPINS." followed by a line break.
                val += string.Format("3+ {0} awards {1} FREE SPINS. \n", symbol._name.ToUpper(),Paytable.GetFreeSpinsAmount());

                // The expanding line is added only when the model has ExpandingSymbols mechanics.
                var expandingWild = sm._model.GetCustomMechanics<ExpandingSymbols>();

                if (expandingWild != null) {
                    val += string.Format("WILD SYMBOL always EXPANDS during FREE SPINS!\n");
                }

                val += "FREE SPINS may be retriggered. \nFREE SPINS are played at the same Bet Size which triggered the FREE SPINS.";

                break;
            case SymbolValue.Hi_Wild:

                // The bonus and scatter names fill every {0} in the wild text; the expanding-wild
                // wording is used when the model has ExpandingSymbols mechanics.
                string bonusSymbolName  = Paytable.GetBonusAndScatterNames();
                var    wild             = sm._model.GetCustomMechanics<ExpandingSymbols>();

                if (wild != null) {
                    val += string.Format("This is an EXPANDING WILD symbol.\nHas a chance to EXPAND and turn ALL SYMBOLS on its reel WILD!\nSubstitutes for ALL symbols except {0}. ", bonusSymbolName);
                }
                else {
                    val += string.Format("This is a WILD symbol.\nSubstitutes for ALL symbols except {0}.\nDoes not substitute for {0} to complete winning {0} combinations or activate the FREE SPINS & BONUS GAMES.", bonusSymbolName);
                }

                break;
            case SymbolValue.Hi_Bonus:
                // OldBonus (0, an unset type) is grouped with Pachinko, so a theme with no bonus
                // type still gets the Pachinko text.
                if (sm._themeConfig._bonusGameType == SlotMachineBonusGameType.Pachinko || sm._themeConfig._bonusGameType == SlotMachineBonusGameType.OldBonus) {
                    val += string.Format("3+ {0} awards the PACHINKO BONUS.\nLand each PACHINKO BALL in a BASKET to WIN the corresponding PRIZE!\nWatch out for pegs and other objects which may throw your Pachinko Ball off course.", symbol._name.ToUpper());
                }
                else {
                    // Any other bonus type takes the game name from Paytable.GetBonusGameName and
                    // describes the coin reveal game.
                    val += string.Format("3+ {0} awards the {1} BONUS GAME.\n", symbol._name.ToUpper(), Paytable.GetBonusGameName());
                    val += "TOUCH to reveal COINS and WIN!\n Revealing a SPECIAL PRIZE awards ALL currently hidden COIN PRIZES!\nRevealing something BAD ends the BONUS.\nTotal Bonus Prize is the sum of ALL revealed COINS.";
                }
                break;
            default:
                // use default description
                val += symbol._desc;
                break;
        }
        return val;
    }

    /// <summary>
    /// Returns the caption hint as stored; LayoutSymbolWithDescription hides its caption box when
    /// this is empty.
    /// </summary>
    public static string GenerateSubcaptionText(Symbol symbol) {
        return symbol._paytableHints._captionDetails;
    }

    /// <summary>
    /// Values are numbered implicitly in declaration order, so TallSymbolsFull is 9 though listed
    /// after the paylines; Unity stores serialized enums as numbers, so inserting or reordering
    /// members changes what saved layouts point to.
    /// </summary>
    public enum Layout {
        None = 0,
        Symbols,
        TallSymbols,
        TallSymbolAndSymbols,
        SymbolWithDescription,
        TallSymbolWithDescription,
        ExpandingSymbol,

        Paylines,
        Paylines1024,

        TallSymbolsFull,
        CustomPage,

        Tournament,

        END_ENUM,
    }
    
    /// <summary>
    /// Base for every variant: _layout is the key SetData matches on and _t the object shown or
    /// hidden. The default SetData and SetCaption do nothing, so a variant that does not override
    /// them ignores data or captions.
    /// </summary>
    [System.Serializable]
    public class BaseLayout {

        public Layout         _layout;
        public Transform      _t;

        public virtual void SetData(PaytablePage page, params object[] data) {
        }

        public virtual void SetCaption(string caption, string details = "") {
        }
    }

    [System.Serializable]
    public class LayoutSymbols : BaseLayout {

        public Transform           _root;
        public TextBoxProxy   _caption;

        /// <summary>
        /// Expects exactly two items, a List&lt;Symbol&gt; and a PaytableSymbol prefab; a wrong
        /// count or type logs an error and leaves the root untouched.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 2) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }

            var symbols      = data[0] as List<Symbol>;
            var paytableSymbolPrefab = data[1] as PaytableSymbol;

            if (symbols == null || paytableSymbolPrefab == null) {
                FC.Debug.LogError("Wrong argument type.");
                return;
            }

            foreach (var symbol in symbols) {
                // One tile per symbol, parented without keeping its world position, then reset to
                // unit scale at the local origin.
                var pt = (PaytableSymbol) Object.Instantiate(paytableSymbolPrefab);
                pt.transform.SetParent(_root, false);
                pt.transform.localScale    = Vector3.one;
                pt.transform.localPosition = Vector3.zero;

                pt.LoadSymbol(symbol);
            }
        }

        /// <summary>
        /// Writes the details text, not the caption, into the caption box; every variant below that
        /// overrides this does the same.
        /// </summary>
        public override void SetCaption(string caption, string details = "") {
            if (_caption != null) {
                _caption.text = details;
            }
        }
    }

    [System.Serializable]
    public class LayoutCustomPage : BaseLayout {

        public Transform           _root;

        public Image   _image;
        public Button _closeButton;
        /// <summary>
        /// Expects one Paytable.CustomPageInfo; shows its sprite and, when a close button is
        /// assigned, wires it to the page's paytable, which PaytablePage.SetData has already
        /// stored.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 1) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }

            var info    = data[0] as Paytable.CustomPageInfo;

            if (info == null) {
                FC.Debug.LogError("Wrong argument type.");
                return;
            }
            if(_closeButton != null)
                _closeButton.onClick.AddListener(page._paytable.CloseButtonOnClick);

            SetImage(info._sprite);
        }

        /// <summary>
        /// Does nothing when no image is assigned.
        /// </summary>
        public void SetImage(Sprite sprite) {
            if (_image != null) {
                _image.sprite = sprite;
            }
        }
    }

    [System.Serializable]
    public class LayoutTallSymbols : BaseLayout {

        public Transform           _root;

        public TextBoxProxy        _caption;

        /// <summary>
        /// Same contract as LayoutSymbols: a symbol list and a PaytableSymbol prefab, with one
        /// instance per symbol under _root.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 2) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }

            var symbols                 = data[0] as List<Symbol>;
            var paytableSymbolPrefab    = data[1] as PaytableSymbol;

            if (symbols == null || paytableSymbolPrefab == null) {
                FC.Debug.LogError("Wrong argument type.");
                return;
            }

            foreach (var symbol in symbols) {
                var ps = (PaytableSymbol) Object.Instantiate(paytableSymbolPrefab);
                ps.transform.SetParent(_root, false);
                ps.transform.localScale    = Vector3.one;
                ps.transform.localPosition = Vector3.zero;
                ps.LoadSymbol(symbol);
            }
        }

        public override void SetCaption(string caption, string details = "") {
            if (_caption != null) {
                _caption.text = details;
            }
        }
    }
    
    [System.Serializable]
    public class LayoutTallSymbolAndSymbols : BaseLayout {

        public Transform           _root;

        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 2) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }
        }
    }
    
    [System.Serializable]
    public class LayoutSymbolWithDescription : BaseLayout {
        public Transform           _root;
        public Transform           _pos;
        public TextBoxProxy        _caption;
        public TextBoxProxy        _text;

        /// <summary>
        /// Expects a single Symbol and a PaytableSymbol prefab; shows one tile with optional
        /// payouts placed under it, the generated body text and the subcaption.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 2) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }

            var symbol      = data[0] as Symbol;
            var paytableSymbolPrefab = data[1] as PaytableSymbol;

            if (symbol == null || paytableSymbolPrefab == null) {
                FC.Debug.LogError("Wrong argument type.");
                return;
            }

            var pt = (PaytableSymbol) Object.Instantiate(paytableSymbolPrefab);
            pt.transform.SetParent(_root, false);
            pt.transform.localScale    = Vector3.one;
            pt.transform.localPosition = Vector3.zero;

            // Payouts start hidden for special symbols and are turned on by any of three checks:
            // custom hint payouts, an entry in the payout table, or a scatter when the model has
            // CustomScatterPayout mechanics.
            var showPayouts     = !Symbol.IsSpecialSymbol(symbol._value);

            if (symbol._paytableHints._customPayouts != null && symbol._paytableHints._customPayouts.Length > 0) {
                showPayouts = true;
            }

            if (SlotMachine.instance._model._spinResolver._payoutTable.ContainsPayout(symbol._value)) {
                showPayouts = true;
            }

            if (symbol._value == SymbolValue.Hi_Scatter) {
                var scatterPayout = SlotMachine.instance._model.GetCustomMechanics<CustomScatterPayout>();
                if (scatterPayout != null) {
                    showPayouts = true;
                }
            }

            // No background, normal view, unit scale for animations, and the payout panel placed
            // under the symbol whenever payouts are shown.
            pt.LoadSymbol(symbol, false, false, showPayouts, true, showPayouts);

            if (_text != null) {
                _text.text = GenerateBodyText(symbol);
            }

            // The caption box is hidden rather than left blank when the hint is empty.
            if (_caption != null) {
                var captionText = GenerateSubcaptionText(symbol);
                if (captionText != string.Empty) {
                    _caption.gameObject.SetActive(true);
                    _caption.text = captionText;
                }
                else {
                    _caption.gameObject.SetActive(false);
                }
            }
        }
    }
    
    [System.Serializable]
    public class LayoutTallSymbolWithDescription : BaseLayout {
        
        public Transform           _root;
        public Transform           _pos;
        public TextBoxProxy        _caption;
        public TextBoxProxy        _text;
        
        /// <summary>
        /// Same inputs as LayoutSymbolWithDescription, but the tile shows no background or payouts
        /// and the text is the symbol's raw description rather than GenerateBodyText.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 2) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }
            
            var symbol      = data[0] as Symbol;
            var paytableSymbolPrefab = data[1] as PaytableSymbol;
            
            if (symbol == null || paytableSymbolPrefab == null) {
                FC.Debug.LogError("Wrong argument type.");
                return;
            }
            
            var pt = (PaytableSymbol) Object.Instantiate(paytableSymbolPrefab);

            pt.transform.SetParent(_root, false);
            pt.transform.localScale    = Vector3.one;
            pt.transform.localPosition = Vector3.zero;

            pt.LoadSymbol(symbol, false, false, false);
            _text.text = symbol._desc;
        }
        
        public override void SetCaption(string caption, string details = "") {
            if (_caption != null) {
                _caption.text = details;
            }
        }
    }
    
    [System.Serializable]
    public class LayoutExpandingSymbol : BaseLayout {

        public Transform           _rootExpanded;
        public Transform           _rootNormal;

        public TextBoxProxy        _text;
        public TextBoxProxy        _caption;
        
        /// <summary>
        /// Expects a Symbol and a PaytableSymbol prefab; both tiles below share one payout
        /// decision, and the text comes from GenerateBodyText.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 2) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }

            var symbol                  = data[0] as Symbol;
            var paytableSymbolPrefab    = data[1] as PaytableSymbol;
            
            if (symbol == null || paytableSymbolPrefab == null) {
                FC.Debug.LogError("Wrong argument type.");
                return;
            }
            // create both symbols for comparison, expanded and normal

            var pt              = (PaytableSymbol) Object.Instantiate(paytableSymbolPrefab);
            var rt              = pt.transform as RectTransform;
                rt.SetParent(_rootExpanded, false);
                rt.localScale    = Vector3.one;
                rt.localPosition = Vector3.zero;
                // A zero sizeDelta makes the tile's size equal to the area between its anchors.
                rt.sizeDelta     = Vector2.zero;

            var showPayouts     = !Symbol.IsSpecialSymbol(symbol._value);

            pt.LoadSymbol(symbol, false, true, showPayouts);

            // normal symbol
            var pt1             = (PaytableSymbol) Object.Instantiate(paytableSymbolPrefab);
            var rt1             = pt1.transform as RectTransform;
                rt1.SetParent(_rootNormal, false);
                rt1.localScale    = Vector3.one;
                rt1.localPosition = Vector3.zero;
                rt1.sizeDelta     = Vector2.zero;

            // Unlike the expanded tile, this one ignores the tall-symbol scales.
            pt1.LoadSymbol(symbol, false, false, showPayouts, true);

            _text.text = GenerateBodyText(symbol);
        }

        public override void SetCaption(string caption, string details = "") {
            if (_caption != null) {
                _caption.text = details;
            }
        }
    }
    
    [System.Serializable]
    public class LayoutPaylines : BaseLayout {

        public Transform           _root;
        public TextBoxProxy   _caption;
        public Color[]             _colors;

        /// <summary>
        /// Expects four items: a List&lt;int[]&gt; of row positions per payline, the starting
        /// payline index as a boxed int, the reel config as a boxed int, and a PaytablePayline
        /// prefab. The two int casts throw instead of logging when those items are missing or of
        /// another type.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 4) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }

            var list        = data[0] as List<int[]>;
            var id          = (int)data[1];
            var reeltype    = (SlotReelModel.ReelConfigId)(int)data[2];
            var prefab      = data[3] as PaytablePayline;
            
            if (list == null || prefab == null) {
                FC.Debug.LogError("Wrong argument type.");
                return;
            }
            
            for (var i = 0; i < list.Count; i++) {
                var index  = list[i];
                // Colours cycle every six paylines and fall back to the first colour when fewer
                // are assigned. Example: id 7 gives colour 1 and the label 8, since the label is
                // one-based.
                var colorID= id % 6;
                var item   = (PaytablePayline)Object.Instantiate(prefab);
                var color  = colorID < _colors.Length ? _colors[colorID] : _colors[0];
                
                item.Set(id + 1, reeltype, index, color);
                item._t.SetParent(_root, false);
                item._t.localScale    = Vector3.one;
                id++;
            }
        }

        public override void SetCaption(string caption, string details = "") {
            if (_caption != null) {
                _caption.text = details;
            }
        }
    }

    [System.Serializable]
    public class LayoutPaylines1024 : BaseLayout {

        public Transform           _root;
        public TextBoxProxy   _caption;
        public TextBoxProxy   _text;

        /// <summary>
        /// Expects a single string, shown as the body text.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            if (data == null || data.Length != 1) {
                FC.Debug.LogError("Wrong arguments.");
                return;
            }

            var text     = data[0] as string;

            if (text == null) {
                FC.Debug.LogError("Wrong argument type.");
                return;
            }

            _text.text    = text;
        }

        public override void SetCaption(string caption, string details = "") {
            if (_caption != null) {
                _caption.text = details;
            }
        }
    }

    [System.Serializable]
    public class LayoutTournament : BaseLayout {
        public Transform _root;
        public TextBoxProxy jackPotValue;
        public TextBoxProxy betDetails;
        public TextBoxProxy betLevel;

        /// <summary>
        /// Ignores data and reads everything from TournamentDataManager; N0 formats numbers with
        /// group separators and no decimals.
        /// </summary>
        public override void SetData(PaytablePage page, params object[] data) {
            jackPotValue.text = TournamentDataManager._data.prizePool.ToString("N0");
            betDetails.text = $"Bet {TournamentDataManager.instance.GetMinBetAmount().ToString("N0")} or higher to gain BONUS diamonds.";
            betLevel.text = $"Must be level {TournamentDataManager._data.GetLockLevel()} to join.";
        }
    }

}
