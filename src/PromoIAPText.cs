/*
 * Fills the {0}, {1} and {2} placeholders of a TextMeshPro label with the price, the coin amount
 * and the percent bonus of the promo's first IAP package. Awake caches the text and the package,
 * and Update re-renders the label each frame.
 */
using TMPro;
using UnityEngine;
using Debug = FC.Debug;

[RequireComponent(typeof(TextMeshProUGUI))]
public class PromoIAPText : MonoBehaviour
{
    public Promo _promo;

    protected TextMeshProUGUI _text;
    protected IAPPackageData _package;

    private string _originalText;
    private int _tempAmount = -1;
    /// <summary>
    /// Starts at -1 so the first UpdateLabel call with any other amount renders the text.
    /// </summary>
    private int _currentAmount = -1;

    private void Awake()
    {

        if (_promo == null)
        {
            Debug.LogError("No promo referened in " + gameObject.name);
        }
        _text = GetComponent<TextMeshProUGUI>();
        _originalText = _text.text;
        _package = _promo._iapPackageDatas[0];

        if (_package == null)
        {
            Debug.LogError("Promo does not contain an iAP package!");
        }
    }

    void Start()
    {
        _originalText = _text.text;
    }

    void Update()
    {
        UpdateLabel();
    }

    void UpdateLabel()
    {
        if (!Brain.instance.isActiveAndEnabled) { return; }//dodging teardown stuff

        int amount = (int)_package.FinalCoinAmount(Brain.instance._vipManagerModel);

        // Only a change in the coin amount triggers a rewrite; price and bonus are refreshed just
        // at that point.
        if (amount != _currentAmount)
        {
            _text.text = _originalText
                .Replace("{0}", _package.dollarPrice.ToString())
                .Replace("{1}", amount.ToString())
                .Replace("{2}", _package.percentBonus.ToString());
            _currentAmount = amount;
        }
    }
}
