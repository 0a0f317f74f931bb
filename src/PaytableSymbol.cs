/*
 * Builds one symbol tile for the paytable: LoadSymbol first draws the symbol, either as an
 * instantiated animation prefab or by copying a sprite, then fills or hides the payout lines,
 * optionally moves the payout panel under the symbol, and finally sets the background. Payout
 * values come from the symbol's hints, the spin resolver's payout table or the scatter payout
 * mechanics.
 */
using FC;
using UnityEngine;
using UnityEngine.UI;


public class PaytableSymbol : MonoBehaviour {

    public Transform    _symbolPosition;
    public tk2dSprite _symbol;
    public Image      _background;

    public Transform    _panelPayouts;
    public TextBoxProxy _line1;
    public TextBoxProxy _line2;
    public TextBoxProxy _line3;
    public TextBoxProxy _line4;

    /// <summary>
    /// Scales for animation prefabs: X3 for tall or expanding symbols of height 3, X2 for other
    /// tall or expanding symbols, X1 for normal ones.
    /// </summary>
    public Vector3 _tallSymbolScaleX3                   = new Vector3(1f, 1f, 1f);
    public Vector3 _tallSymbolScaleX2                   = new Vector3(1f, 1f, 1f);
    public Vector3 _symbolScaleX1                       = new Vector3(1f, 1f, 1f);
    
    public void LoadSymbol(Symbol symbol, bool showBackground = true, bool showExpandedView = false, bool showPayouts = true, bool ignoreScale = false, bool showPayoutsUnder = false) {
        SetSymbolView(symbol, showExpandedView, ignoreScale);

        if (showPayouts) {
            SetPayouts(symbol);    
            if (showPayoutsUnder) {
                SetPayoutPosUnder(symbol);
            }
        }
        else {
            _panelPayouts.gameObject.SetActive(false);
            _background.enabled = false;
        }

        // Runs last, so showBackground wins over the disabling done when payouts are hidden.
        if (_background != null) {
            _background.enabled = showBackground;
        }
    }

    private void SetPayouts(Symbol symbol) {
        var sm              = SlotMachine.instance;
        var spinResolver    = sm._spinResolver;
        var multiplier      = sm._themeConfig._use1024Paylines ? 1 : 1;
        float[] payouts     = null;

        // Precedence: non-empty custom hint payouts, then the payout table; for the scatter both
        // are replaced by the scatter mechanics' multipliers.
        if (symbol._paytableHints._customPayouts != null && symbol._paytableHints._customPayouts.Length > 0) {
            payouts = symbol._paytableHints._customPayouts;
        }

        if (payouts == null && spinResolver._payoutTable.ContainsPayout(symbol._value)) {
            payouts = spinResolver._payoutTable.GetPayout(symbol._value)._payouts;
        }

        if (symbol._value == SymbolValue.Hi_Scatter) {
            var scatterPayout = SlotMachine.instance._model.GetCustomMechanics<CustomScatterPayout>();
            payouts = new[] {scatterPayout._payoutMultiplier, scatterPayout._payoutMultiplierX2, scatterPayout._payoutMultiplierX3, scatterPayout._payoutMultiplierX4, scatterPayout._payoutMultiplierX5 };
        }

        // The index is count minus one, so payouts[4] is the five-of-a-kind value, and the panel
        // is hidden when it is not positive. Example: {0, 0, 5, 20, 100} shows "5: 100", "4: 20",
        // "3: 5" and hides the two-count line.
        if (payouts == null || payouts[4] <= 0) {
            _panelPayouts.gameObject.SetActive(false);
            _background.enabled = false;
            return;
        }

        _line1.text = string.Format("5: {0}", payouts[4]*multiplier);
        _line2.text = string.Format("4: {0}", payouts[3]*multiplier);
        _line3.text = string.Format("3: {0}", payouts[2]*multiplier);

        if (payouts[1] > 0) {
            _line4.gameObject.SetActive(true);
            _line4.text = string.Format("2: {0}", payouts[1]*multiplier);
        }
        else {
            _line4.gameObject.SetActive(false);
        }
    }


    private void SetPayoutPosUnder(Symbol symbol) {

        var panelRt         = _panelPayouts.GetComponent<RectTransform>();
        var symbolRT        = _symbolPosition.GetComponent<RectTransform>();
            panelRt.anchorMin    = symbolRT.anchorMin;
            panelRt.anchorMax    = symbolRT.anchorMax;
            panelRt.pivot        = symbolRT.pivot;

        // Anchors and pivot were copied from the symbol first so both positions share one frame.
        // Example: height 200 and panel height 100 give offset 166, the symbol at y 66 and the
        // panel at y -116.
        var heightOffset        = symbol._paytableHints._customPayoutOffestHeight;
        var height              = heightOffset > 0 ? heightOffset : symbolRT.sizeDelta.y;
        var offset              = ((height + panelRt.sizeDelta.y) / 2) + 16;

        symbolRT.anchoredPosition   = new Vector2(symbolRT.anchoredPosition.x, offset - (height / 2));
        panelRt.anchoredPosition    = new Vector2(symbolRT.anchoredPosition.x, -offset + (panelRt.sizeDelta.y / 2));
        panelRt.sizeDelta           = new Vector2(symbolRT.sizeDelta.x, panelRt.sizeDelta.y);
    }

    private void SetSymbolView(Symbol symbol, bool showExpandedView, bool ignoreScale) {
        // A custom animation hides the tk2d sprite; the static prefab is preferred over the
        // animated one, and the expanded view overrides both.
        if (symbol._useCustomAnimationForSprite) {
            _symbol.gameObject.SetActive(false);
            var anim     = symbol._symbolStatic != null ? symbol._symbolStatic : symbol._symbolAnimation;
                if (showExpandedView) {
                    anim = symbol._expandingSymbolAnimation;
                }
            var pt       = Object.Instantiate(anim);
            if (pt != null) {
                pt.name = "paytable-animation";
                HelperMethods.ChangeLayer(pt.gameObject, Layers.uiLayerMask, true);
                
                pt._t.SetParent(_symbolPosition, false);
                pt._t.localPosition = new Vector3(0, 0, -30f);

                if (!ignoreScale) {
                    pt._t.localScale    = symbol._paytableHints._isTallSymbol || symbol._paytableHints._isExpandingSymbol ? symbol._paytableHints._symbolHeight == 3 ? _tallSymbolScaleX3 : _tallSymbolScaleX2 : _symbolScaleX1;
                } else {
                    pt._t.localScale = new Vector3(1, 1, 1);
                }
            }
        }
        else {
            // Sprite path: the expanded view copies the expanding frame, otherwise the normal
            // sprite, and here ignoreScale means 0.8 instead of 0.7 rather than unit scale.
            if (showExpandedView) {
                Utils.CopyStyleSprite(symbol._expandingAnimationFrame, _symbol, false);
            } else {
                Utils.CopyStyleSprite(symbol._sprite, _symbol, false);
            }
            if (_symbol != null) {
                if (ignoreScale) {
                    _symbol.transform.localScale = new Vector3(0.8f, 0.8f, 1f);
                } else {
                    _symbol.transform.localScale = new Vector3(0.7f, 0.7f, 1f);
                }
                
            }
        }
    }
}
